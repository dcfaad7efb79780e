/*
 * Turns a FocusBehavior value into the phrase shown for it by looking it up in a table that the
 * constructor fills. Only OnStart and BeforeEachShot have phrases.
 */
using System;
using System.Windows.Data;
using Timelapse2.Model;
using System.Collections.Generic;

namespace Timelapse2.Helpers.Convertors
{
	public class FocusBehaviorToStringConverter : IValueConverter
	{
		private Dictionary<FocusBehavior, string> properNames;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The cast throws if value is null or not a FocusBehavior, while a value missing from
			// the table throws below instead.
			FocusBehavior fb = (FocusBehavior)value;
			if (properNames.ContainsKey(fb))
			{
				return properNames[fb];
			}
			else
			{
				throw new Exception("Proper name could not be found");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return "not implemented";
		}

		public FocusBehaviorToStringConverter()
		{
			properNames = new Dictionary<FocusBehavior, string>()
			{
				{FocusBehavior.OnStart, "before first shot"},
				{FocusBehavior.BeforeEachShot, "before every shot"}
			};
		}
	}
}
