/*
 * Maps a bool, or a uint where nonzero counts as true, to Visible or Collapsed. A
 * ConverterParameter starting with "neg" in any letter case inverts the result; other value types
 * return UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObbeNor
{
	public class VisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool negate = false;

			var str = parameter as string;
			if (str != null)
			{
				if (str.ToLower().StartsWith("neg"))
				{
					negate = true;
				}
			}

			bool? val = null;

			if (value is bool)
			{
				val = (bool)value;
			}

			if (value is uint)
			{
				val = ((uint)value != 0);
			}

			if (val != null)
			{
				// The value is hidden when it equals negate: true is Visible without negation and
				// Collapsed with it.
				return val == negate ? Visibility.Collapsed : Visibility.Visible;
			}

			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
