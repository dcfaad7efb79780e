/*
 * One-way binding converter that shows a Size as its width and height joined by an x.
 */
namespace Timelapse2.Helpers.Convertors
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    public class SizeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a Size, or the unboxing cast throws; for example, Size(640, 480)
            // yields "640x480".
            var size = (Size)value;
            return string.Format("{0}x{1}", size.Width, size.Height);            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "not implemented";
        }
    }
}
