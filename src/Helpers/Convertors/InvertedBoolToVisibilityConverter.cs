/*
 * Maps a bool to a Visibility, where true hides and false shows by default. Both outcomes are
 * settable properties, and ConvertBack reverses the mapping by comparing against them.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Timelapse2.Helpers.Convertors
{
    public sealed class InvertedBoolToVisibilityConverter : IValueConverter
    {
        public InvertedBoolToVisibilityConverter()
        {
			this.TrueValue = Visibility.Collapsed;
			this.FalseValue = Visibility.Visible;
        }

        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any input that is not a bool, null included, gives null rather than a Visibility.
            if (!(value is bool))
            {
                return null;
            }
            return ((bool)value) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // If TrueValue and FalseValue are set equal, the true branch wins, and a value
            // matching neither gives null.
            if (object.Equals(value, TrueValue))
            {
                return true;
            }
            if (object.Equals(value, FalseValue))
            {
                return false;
            }
            return null;
        }
    }
}
