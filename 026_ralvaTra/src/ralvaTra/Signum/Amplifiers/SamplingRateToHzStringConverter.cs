using System;
using System.Windows.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Amplifiers
{
    /// <summary>
    /// display converter converting samplingrate into string, including 'Hz'
    /// 
    /// Useful for example in combobox with (textual) display of samplingrates...
    /// </summary>
	public class SamplingRateToHzStringConverter : IValueConverter
	{
		/// <summary>
		/// Returns null for anything that is not a SamplingRate.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter,
							  System.Globalization.CultureInfo culture)
		{
			// convert must be converted to string, return null for non 'us' samplingrates values
			if (!(value is SamplingRate))
				return null;

			var sr = (SamplingRate)value;
			// scenario without the zeroIsOff parameters
			if (!(parameter is string))
				return _AppendHz(sr);

			// Using the zeroIsOff parameter and the sr is 0 
			if ((string)parameter != "ZeroIsOff")
				return _AppendHz(sr);

			// Example: 0 with "ZeroIsOff" gives "Off", and 256 gives "256 Hz".
			if ((double)sr != 0)
				return _AppendHz(sr);

			return "Off";
		}

		private static string _AppendHz(SamplingRate worker)
		{
			return string.Format("{0} Hz", worker);
		}

		/// <summary>
		/// Display converter, convertback not really used, so 1:1 conversion right now
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter,
								  System.Globalization.CultureInfo culture)
		{
			// The value is returned unchanged only when it already has the target type.
			if (value.GetType() == targetType)
				return value;

			throw new NotSupportedException("Unable to convert");
		}
	}
}
