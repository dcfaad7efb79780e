// Stand-in for Silverlight's System.Windows.Data: bindings with Path, Mode, Source and Converter.
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay = 1,
        OneTime,
        TwoWay
    }

    public class Binding
    {
        public Binding() : this(null) { }

        public Binding(string path)
        {
            Path = path;
            Mode = BindingMode.OneWay;
        }

        /// <summary>
        /// Path is a plain dotted string here. In Silverlight it is a PropertyPath.
        /// </summary>
        public string Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        object SourceFor(DependencyObject target, string property)
        {
            if (Source != null)
                return Source;
            var element = target as FrameworkElement;
            if (element == null)
                return null;
            if (property == "DataContext")
                return element.Parent is FrameworkElement ? ((FrameworkElement)element.Parent).DataContext : null;
            return element.DataContext;
        }

        string[] Segments
        {
            get { return string.IsNullOrEmpty(Path) || Path == "." ? new string[0] : Path.Split('.'); }
        }

        /// <summary>
        /// The source's value now; a path that fails gives null, as a binding error does on the phone.
        /// </summary>
        internal object Evaluate(DependencyObject target, string property, Type type)
        {
            try
            {
                object value = SourceFor(target, property);
                foreach (var segment in Segments)
                    value = value == null ? null : value.GetType().GetProperty(segment).GetValue(value);
                if (Converter != null)
                    value = Converter.Convert(value, type, ConverterParameter, CultureInfo.CurrentCulture);
                return XamlLoader.ConvertTo(value, type);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal void Update(DependencyObject target, object value)
        {
            object owner = SourceFor(target, null);
            var segments = Segments;
            for (int i = 0; i < segments.Length - 1 && owner != null; i++)
                owner = owner.GetType().GetProperty(segments[i]).GetValue(owner);
            if (owner == null || segments.Length == 0)
                return;
            PropertyInfo property = owner.GetType().GetProperty(segments[segments.Length - 1]);
            if (Converter != null)
                value = Converter.ConvertBack(value, property.PropertyType, ConverterParameter, CultureInfo.CurrentCulture);
            property.SetValue(owner, XamlLoader.ConvertTo(value, property.PropertyType));
        }
    }
}
