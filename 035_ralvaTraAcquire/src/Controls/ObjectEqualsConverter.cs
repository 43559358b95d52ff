using System;
using System.Globalization;
using System.Windows.Data;

namespace ralvaTra.Acquire.Controls
{
	/// <summary>
	/// 	Multiple-value converter that converts the first two values to a single boolean value: true if
	///		they are equal (EQUAL operator) and false otherwise
	/// </summary>
	public class ObjectEqualsConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Operator == on object compares references, so two separately boxed equal numbers
			// give false and Equals overrides are not called.
			return values[0] == values[1];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
