// Stand-in for Silverlight's XAML parser behind Application.LoadComponent: elements from the presentation namespace
// and from clr-namespace, property elements, attached properties, x:Name, x:Key resources and StaticResource,
// event attributes wired to the root's methods, {Binding} and item templates.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation",
            "System.Windows.Media.Imaging", "System.Windows.Shapes"
        };

        class Context
        {
            public object Root;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public List<object> Open = new List<object>();
        }

        internal static XElement ReadResource(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream(path.Replace('\\', '/')))
            {
                if (stream == null)
                    throw new IOException("No XAML resource " + path);
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// Unknown types, resources, markup extensions and content come out as
        /// InvalidOperationException here. Silverlight's parser raises XamlParseException for
        /// these.
        /// </summary>
        internal static void Load(object root, XElement element)
        {
            var context = new Context { Root = root };
            var dependencyObject = root as DependencyObject;
            if (dependencyObject != null)
                dependencyObject.Scope = context.Names;
            Fill(root, element, context);
        }

        internal static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                // Only the namespace before any ';' is used, and only assemblies already loaded
                // are searched. An assembly= part is therefore ignored, and a type in an assembly
                // not yet loaded is not found. Silverlight loads the named assembly.
                var full = ns.Substring(14).Split(';')[0] + "." + name.LocalName;
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null)
                    ?? throw new InvalidOperationException("Unknown XAML type " + full);
            }
            var assembly = typeof(XamlLoader).Assembly;
            return PresentationNamespaces.Select(n => assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown XAML type " + name.LocalName);
        }

        static object Create(XElement element, Context context)
        {
            var type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
            {
                var content = element.Elements().First();
                var open = context.Open.ToList();
                return new DataTemplate
                {
                    Factory = () =>
                    {
                        var inner = new Context { Root = context.Root, Open = open };
                        var view = (DependencyObject)Create(content, inner);
                        view.Scope = inner.Names;
                        return view;
                    }
                };
            }
            var created = Activator.CreateInstance(type);
            var dependencyObject = created as DependencyObject;
            if (dependencyObject != null && dependencyObject.Scope == null)
                dependencyObject.Scope = context.Names;
            Fill(created, element, context);
            return created;
        }

        static void Fill(object target, XElement element, Context context)
        {
            context.Open.Add(target);
            var resources = element.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")).ToList();
            foreach (var child in resources)
                SetPropertyElement(target, child, context);
            foreach (var attribute in element.Attributes())
                SetAttribute(target, attribute, context);
            foreach (var child in element.Elements().Except(resources))
            {
                if (child.Name.LocalName.Contains("."))
                    SetPropertyElement(target, child, context);
                else
                    AddContent(target, Create(child, context), child);
            }
            context.Open.Remove(target);
        }

        static void SetAttribute(object target, XAttribute attribute, Context context)
        {
            var name = attribute.Name;
            if (attribute.IsNamespaceDeclaration || name == X + "Class" || name == X + "Key" || (name.Namespace != XNamespace.None && name.Namespace != X && !name.LocalName.Contains(".")))
                return;
            if (name == X + "Name" || name.LocalName == "Name")
            {
                context.Names[attribute.Value] = target;
                if (target is FrameworkElement)
                    ((FrameworkElement)target).Name = attribute.Value;
                return;
            }
            if (name.LocalName.Contains("."))
            {
                var parts = name.LocalName.Split('.');
                var owner = ResolveType((name.Namespace == XNamespace.None ? attribute.Parent.GetDefaultNamespace() : name.Namespace) + parts[0]);
                SetAttached(owner, parts[1], target, Value(attribute.Value, typeof(string), context));
                return;
            }
            var type = target.GetType();
            var evt = type.GetEvent(name.LocalName);
            if (evt != null)
            {
                var handler = context.Root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, context.Root, handler));
                return;
            }
            var property = type.GetProperty(name.LocalName);
            var value = Value(attribute.Value, property == null ? typeof(object) : property.PropertyType, context);
            var binding = value as Binding;
            if (binding != null && target is DependencyObject)
            {
                ((DependencyObject)target).Bindings[name.LocalName] = binding;
                if (name.LocalName == "DataContext")
                    binding.Evaluate((DependencyObject)target, name.LocalName, typeof(object));
            }
            else if (property != null && property.CanWrite)
                property.SetValue(target, value);
            else if (target is DependencyObject)
                ((DependencyObject)target).Values[name.LocalName] = value;
        }

        static void SetAttached(Type owner, string property, object target, object value)
        {
            var setter = owner.GetMethod("Set" + property, BindingFlags.Static | BindingFlags.Public);
            if (setter != null)
                setter.Invoke(null, new[] { target, ConvertTo(value, setter.GetParameters()[1].ParameterType) });
            else if (target is DependencyObject)
                ((DependencyObject)target).Values[owner.Name + "." + property] = value;
        }

        static void SetPropertyElement(object target, XElement element, Context context)
        {
            var parts = element.Name.LocalName.Split('.');
            var owner = ResolveType(element.Name.Namespace + parts[0]);
            var values = element.Elements().Select(e => Create(e, context)).ToList();
            if (!owner.IsInstanceOfType(target))
            {
                SetAttached(owner, parts[1], target, values.FirstOrDefault());
                return;
            }
            var property = target.GetType().GetProperty(parts[1]);
            var current = property.GetValue(target);
            if (current is IDictionary || (current is IList && !(current is Array)))
            {
                foreach (var pair in values.Zip(element.Elements(), (v, e) => new { v, e }))
                    AddContent(current, pair.v, pair.e);
                return;
            }
            var child = values.FirstOrDefault();
            if (child is FrameworkElement && target is FrameworkElement)
                ((FrameworkElement)child).Parent = (FrameworkElement)target;
            property.SetValue(target, child);
        }

        static void AddContent(object target, object child, XElement element)
        {
            var dictionary = target as IDictionary;
            if (dictionary != null)
            {
                dictionary[(string)element.Attribute(X + "Key") ?? (string)element.Attribute(X + "Name")] = child;
                return;
            }
            var list = target as IList;
            if (list != null)
            {
                list.Add(child);
                return;
            }
            var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(ContentPropertyAttribute));
            if (attribute == null)
                throw new InvalidOperationException(target.GetType().Name + " takes no content");
            var property = target.GetType().GetProperty(attribute.Name);
            var current = property.GetValue(target);
            if (current is IList && typeof(IList).IsAssignableFrom(property.PropertyType))
                ((IList)current).Add(child);
            else
                property.SetValue(target, child);
        }

        static object Value(string text, Type type, Context context)
        {
            // Text that starts with the {} escape is converted with the {} still in front.
            // Silverlight strips it, so {}{0} gives {0} there.
            if (!text.StartsWith("{") || text.StartsWith("{}"))
                return ConvertTo(text, type);
            var body = text.Substring(1, text.Length - 2).Trim();
            var space = body.IndexOf(' ');
            var kind = space < 0 ? body : body.Substring(0, space);
            var rest = space < 0 ? "" : body.Substring(space + 1).Trim();
            switch (kind)
            {
                case "x:Null":
                    return null;
                case "StaticResource":
                    return ConvertTo(Resource(rest, context), type);
                case "Binding":
                    var binding = new Binding();
                    foreach (var part in SplitArguments(rest))
                    {
                        var equals = part.IndexOf('=');
                        if (equals < 0)
                        {
                            binding.Path = part;
                            continue;
                        }
                        var key = part.Substring(0, equals).Trim();
                        var value = part.Substring(equals + 1).Trim();
                        // A key that has no property on this Binding, such as ElementName or
                        // RelativeSource, is dropped without notice. Silverlight's Binding has
                        // both and rejects keys it does not know.
                        var property = typeof(Binding).GetProperty(key);
                        if (property != null)
                            property.SetValue(binding, Value(value, property.PropertyType, context));
                    }
                    return binding;
                // Markup extensions other than x:Null, StaticResource and Binding, such as
                // TemplateBinding, end here, whereas Silverlight's parser supports them.
                default:
                    throw new InvalidOperationException("Unknown markup extension " + text);
            }
        }

        static IEnumerable<string> SplitArguments(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                        yield return part;
                    start = i + 1;
                }
                else if (text[i] == '{')
                    depth++;
                else if (text[i] == '}')
                    depth--;
            }
        }

        /// <summary>
        /// A resource of the elements being read, innermost first, then of the application.
        /// </summary>
        static object Resource(string key, Context context)
        {
            foreach (var open in Enumerable.Reverse(context.Open).Concat(new[] { context.Root }))
            {
                var dictionary = open is FrameworkElement ? ((FrameworkElement)open).Resources : open is Application ? ((Application)open).Resources : open as IDictionary;
                if (dictionary != null && dictionary.Contains(key))
                    return dictionary[key];
            }
            if (Application.Current != null && Application.Current.Resources.ContainsKey(key))
                return Application.Current.Resources[key];
            throw new InvalidOperationException("Unknown resource " + key);
        }

        /// <summary>
        /// Converts XAML text and bound values to a property's type.
        /// </summary>
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return string.Format(CultureInfo.InvariantCulture, "{0}", value);
            var text = value as string;
            if (text == null)
                return value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : value;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            // Only TimeSpan text is read here. Silverlight's Duration also accepts Automatic and
            // Forever, which TimeSpan.Parse does not.
            if (type == typeof(System.Windows.Media.Animation.Duration))
                return new System.Windows.Media.Animation.Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (typeof(ImageSource).IsAssignableFrom(type))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            // The name is always looked up in the presentation namespace. A prefixed name such as
            // local:Page is therefore not mapped through the element's xmlns declarations, as
            // Silverlight maps it for TargetType and similar properties.
            if (type == typeof(Type))
                return ResolveType(XName.Get(text, "http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            var numbers = text.Split(',', ' ').Where(s => s.Length > 0).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray;
            if (type == typeof(Thickness))
            {
                var n = numbers();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point))
                return new Point(numbers()[0], numbers()[1]);
            if (type == typeof(Size))
                return new Size(numbers()[0], numbers()[1]);
            if (typeof(Brush).IsAssignableFrom(type))
                return new SolidColorBrush { Color = ParseColor(text) };
            if (type == typeof(Color))
                return ParseColor(text);
            if (type == typeof(double) && text == "Auto")
                return double.NaN;
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return text;
        }

        static Color ParseColor(string text)
        {
            if (!text.StartsWith("#"))
            {
                // Only Black, White and Transparent are known by name, and any other name gets one
                // fixed color. Silverlight reads all of its named colors, such as Red.
                var known = new Dictionary<string, string> { { "Black", "#FF000000" }, { "White", "#FFFFFFFF" }, { "Transparent", "#00FFFFFF" } };
                text = known.ContainsKey(text) ? known[text] : "#FF808080";
            }
            var hex = text.Substring(1);
            if (hex.Length == 6)
                hex = "FF" + hex;
            var v = uint.Parse(hex, NumberStyles.HexNumber);
            return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }
}
