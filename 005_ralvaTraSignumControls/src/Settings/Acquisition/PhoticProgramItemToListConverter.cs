/*
 * Turns a PhoticProgramItem into a single display line for a list; the conversion works one way
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
	public class PhoticProgramItemToListConverter : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is PhoticProgramItem)
			{
				var item = (value as PhoticProgramItem);
				var str = "";
				// Example: Frequency 10, Duration 5, Intensity 3 gives "10 Hz 5 sec. int. 3".
				if (item.Frequency > 0)
				{
					str = string.Format("{0} Hz {1} sec. int. {2}", item.Frequency, item.Duration, item.Intensity);
				}
				else if (item.Duration > 0)
				{
					str = string.Format("Pause {0} sec.", item.Duration);
				}
				else if (item.Frequency == 0 && item.Duration == 0)
				{
					// When both values are zero, the text is "."; other combinations, such as a
					// negative frequency with no positive duration, give an empty string.
					str = ".";
				}
				return str;
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Display text cannot be parsed back into an item, so a two-way binding fails here.
			throw new NotSupportedException();
		}

		#endregion
	}
}
