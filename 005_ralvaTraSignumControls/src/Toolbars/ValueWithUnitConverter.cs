/*
 * Binding converter that yields a ValueWithUnit's numeric Value, or 1 when the source is null or
 * of another type; converting back casts to double and wraps it in a new ValueWithUnit with an
 * empty unit.
 */
using System;
using System.Windows.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Toolbars
{
	class ValueWithUnitConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return 1;
			}

			var valueWithUnit = value as ValueWithUnit;

			if (valueWithUnit == null)
			{
				return 1;
			}

			return valueWithUnit.Value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return new ValueWithUnit((Double)value, "");
		}
	}
}
