// Stand-in for Silverlight's core types (System.Windows): the property system with its bindings, elements,
// the application and its dispatcher, as the phone runs them. Plain: no layout, no drawing.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("Host")]

namespace System.Windows
{
    public class DependencyProperty
    {
        internal string Name;
        internal object DefaultValue;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // Keeps only the name and the default; the property type and owner are ignored. Two
            // properties of the same name therefore share one slot on an object, and registering a
            // name twice is not refused as it is in Silverlight.
            return new DependencyProperty { Name = name, DefaultValue = typeMetadata == null ? null : typeMetadata.DefaultValue };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public class PropertyMetadata
    {
        /// <summary>
        /// Only the default is kept: there is no PropertyChangedCallback, so no code runs when a
        /// value changes.
        /// </summary>
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    /// <summary>
    /// Values are kept by property name; a bound property reads its source each time it is read, and a two-way
    /// binding writes back what is set.
    /// </summary>
    public class DependencyObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly Dictionary<string, Binding> Bindings = new Dictionary<string, Binding>();
        internal Dictionary<string, object> Scope;

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            return GetNamed(dp.Name, dp.DefaultValue, typeof(object));
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            SetNamed(dp.Name, value);
        }

        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            var value = GetNamed(name, defaultValue, typeof(T));
            // Silverlight's SetValue rejects a value of the wrong type. Here any value is stored
            // and this cast falls back to the default, so a Width set through SetValue to the int
            // 100 reads back as NaN.
            return value is T ? (T)value : defaultValue;
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            SetNamed(name, value);
        }

        internal virtual object GetNamed(string name, object defaultValue, Type type)
        {
            Binding binding;
            if (Bindings.TryGetValue(name, out binding))
                return binding.Evaluate(this, name, type) ?? defaultValue;
            object value;
            return Values.TryGetValue(name, out value) ? value : defaultValue;
        }

        internal void SetNamed(string name, object value)
        {
            Binding binding;
            if (Bindings.TryGetValue(name, out binding))
            {
                if (binding.Mode == BindingMode.TwoWay)
                {
                    binding.Update(this, value);
                    return;
                }
                Bindings.Remove(name);
            }
            Values[name] = value;
        }

        internal bool IsBound(string name)
        {
            return Bindings.ContainsKey(name);
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum TextWrapping { Wrap = 1, NoWrap }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static bool operator ==(Thickness a, Thickness b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Thickness a, Thickness b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            return obj is Thickness && ToString() == obj.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Join(",", Left, Top, Right, Bottom);
        }
    }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x; Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && this == (Point)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width; Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get { return Get<Visibility>(); } set { Set(value); } }
        public double Opacity { get { return Get(1.0); } set { Set(value); } }
    }

    public class FrameworkElement : UIElement
    {
        ResourceDictionary resources;

        public event RoutedEventHandler Loaded;

        public string Name { get { return Get<string>(); } set { Set(value); } }
        public DependencyObject Parent { get; internal set; }
        public double Width { get { return Get(double.NaN); } set { Set(value); } }
        public double Height { get { return Get(double.NaN); } set { Set(value); } }
        public Thickness Margin { get { return Get<Thickness>(); } set { Set(value); } }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public object DataContext
        {
            get { return GetNamed("DataContext", null, typeof(object)); }
            set { Set(value); }
        }

        internal override object GetNamed(string name, object defaultValue, Type type)
        {
            if (name == "DataContext" && !IsBound(name) && !Values.ContainsKey(name))
            {
                var parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            return base.GetNamed(name, defaultValue, type);
        }

        public object FindName(string name)
        {
            for (DependencyObject element = this; element != null; element = (element as FrameworkElement) == null ? null : ((FrameworkElement)element).Parent)
            {
                object found;
                if (element.Scope != null && element.Scope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }
    }

    public static class VisualStateManager
    {
        public static bool GoToState(System.Windows.Controls.Control control, string stateName, bool useTransitions)
        {
            // Always true and changes nothing, where Silverlight returns false when the control
            // has no such state.
            return true;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Style : DependencyObject
    {
        public Type TargetType { get; set; }
    }

    public class DataTemplate : DependencyObject
    {
        internal Func<DependencyObject> Factory;

        public DependencyObject LoadContent()
        {
            return Factory();
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            // This is the only theme resource present, a SolidColorBrush made with no colour set,
            // where the phone supplies its whole set of theme resources.
            Resources["PhoneAccentBrush"] = new System.Windows.Media.SolidColorBrush();
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Reads the XAML that the address names ("/Assembly;component/Path.xaml") from the assembly's embedded
        /// resources into the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            XamlLoader.Load(component, XamlLoader.ReadResource(component.GetType().Assembly, parts[1]));
        }

        /// <summary>
        /// Content of the install folder, the folder the program runs in.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = uriResource.OriginalString.TrimStart('/');
            // A relative path resolves against the current directory and a missing file gives
            // null; the content type given is always null.
            return File.Exists(path) ? new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(path)), null) : null;
        }

        internal bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex);
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    /// <summary>
    /// Prints the message and takes the host's next input line as the answer: ok or cancel.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneDevice.Print("MessageBox: " + caption + (caption == "" ? "" : " ") + messageBoxText + (button == MessageBoxButton.OKCancel ? " [ok/cancel]" : " [ok]"));
            var answer = (PhoneDevice.ReadLine() ?? "").Trim().ToLowerInvariant();
            // Anything but "cancel", a blank line or end of input included, counts as OK.
            return answer == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }

    public static class Clipboard
    {
        public static void SetText(string text)
        {
            // Only prints the text; nothing is put on any clipboard.
            PhoneDevice.Print("Clipboard: " + text);
        }
    }

    /// <summary>
    /// Where the stand-in meets the host: the lines it prints, the input lines it takes and the folders it is given.
    /// </summary>
    internal static class PhoneDevice
    {
        internal static Action<string> Output = Console.WriteLine;
        internal static Func<string> Input = Console.ReadLine;
        internal static string StoreFolder = Path.Combine(Path.GetTempPath(), "isostore");
        internal static string CameraFolder;

        internal static void Print(string line)
        {
            Output(line.Replace("\r", "").Replace("\n", " | "));
        }

        internal static string ReadLine()
        {
            return Input();
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            // The content type is dropped and the class has no ContentType property, unlike the
            // Silverlight one.
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
