/*
 * Picks a brush for a schedule item from bound values, where values[0] is a bool that chooses
 * between two color sets. With three values it returns a solid brush from values[1] when true or
 * values[2] when false. With five it returns a top-to-bottom gradient from values[1] and
 * values[2], or from values[3] and values[4]. Any other count throws NotSupportedException, and a
 * first value that is not a bool yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ralvaTra.Patient.CommonUI.ScheduleControls
{
	class ScheduleItemColorConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(values[0] is bool))
			{
				return null;
			}

			// The default stop offsets lie beyond 0 and 1, so only the middle of the ramp is
			// visible; the "Alpha" parameter widens them to -1 and 1.75, which softens the fill
			// even more.
			double start = -.5;
			double end = .75;

			if (parameter != null && parameter.ToString() == "Alpha")
			{
				start = -1;
				end = 1.75;
			}

			if ((bool)values[0])
			{
				if (values.Length == 3)
				{
					return new SolidColorBrush((Color)values[1]);
				}
				else if (values.Length == 5)
				{
					return new LinearGradientBrush(new GradientStopCollection
					{
						new GradientStop((Color) values[1], start),
						new GradientStop((Color) values[2], end)
					}, new Point(0, 0), new Point(0, 1));
				}
			}
			else
			{
				if (values.Length == 3)
				{
					return new SolidColorBrush((Color)values[2]);
				}
				else if (values.Length == 5)
				{
					return new LinearGradientBrush(new GradientStopCollection
					{
						new GradientStop((Color) values[3], start),
						new GradientStop((Color) values[4], end)
					}, new Point(0, 0), new Point(0, 1));
				}
			}

			throw new NotSupportedException();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
