/*
 * Chooses one entry from a ConverterParameter separated by commas or semicolons. True selects
 * index 0, false index 1, an int or uint its own value, and anything else 0; the index is then
 * clamped into range. Example: with "Off;On;Busy" and value 5, index 5 is clamped to 2, giving
 * "Busy".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObbeNor
{
	public class StringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var items = (parameter as string).Split(new char[] { ',', ';' });
			if (items.Length == 0)
			{
				return null;
			}

			int index = 0;
			if (value is bool)
			{
				if ((bool)value)
				{
					index = 0;
				}
				else
				{
					index = 1;
				}
			}
			else if (value is uint)
			{
				// The unchecked cast wraps large values: 4294967295 becomes -1, which the checks
				// below clamp to 0.
				index = (int)((uint)value);
			}
			else if (value is int)
			{
				index = (int)value;
			}

			if (index >= items.Length)
			{
				index = items.Length - 1;
			}

			if (index < 0)
			{
				index = 0;
			}

			return items[index];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
