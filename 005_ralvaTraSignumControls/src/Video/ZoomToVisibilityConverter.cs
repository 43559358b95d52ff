/*
 * Turns a zoom value into a Visibility: Visible when the value's text parses as a double that is
 * more than 0.01 away from 1 and is not NaN, and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.Video
{
    class ZoomToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double valueAsDouble;
            // The value is formatted and parsed with the current culture, so the round trip is
            // consistent. A null value throws at ToString. For example, 1.005 gives Collapsed and
            // 1.5 gives Visible.
            if (double.TryParse(value.ToString(), out valueAsDouble))
                return (Math.Abs(valueAsDouble - 1) > 0.01 && !Double.IsNaN(valueAsDouble)) ? Visibility.Visible : Visibility.Collapsed;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
