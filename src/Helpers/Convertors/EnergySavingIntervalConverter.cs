/*
 * Turns an energy-saving interval in seconds into a display phrase for data binding by looking it
 * up in a four-entry table built in the constructor; any other value throws, and ConvertBack
 * returns a fixed string instead of a number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Microsoft.Phone.Controls;
using Timelapse2.Helpers;

namespace Timelapse2.Helpers.Convertors
{
    public class EnergySavingIntervalConverter : IValueConverter
    {
        Dictionary<int, string> properNames;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast expects an int, so a null or a value of another type throws before
            // the lookup.
            var intValue = (int) value;
            if (properNames.ContainsKey(intValue))
            {
                return properNames[intValue];
            }
            throw new Exception("Proper name could not be found");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "not implemented";
        }

        public EnergySavingIntervalConverter()
        {
            properNames = new Dictionary<int, string>();
            properNames.Add(0, "manually");
            properNames.Add(30, "after 30 seconds");
            properNames.Add(60, "after 1 minute");
            properNames.Add(180, "after 3 minutes");
        }
    }
}
