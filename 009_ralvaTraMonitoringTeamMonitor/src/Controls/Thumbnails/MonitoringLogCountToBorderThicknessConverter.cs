/*
 * Turns a boolean into a border thickness: true gives a uniform thickness of 2, and false, null or
 * any non-boolean value gives 0. ConvertBack throws, so it only works for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Monitoring.TeamMonitor.Controls.Thumbnails
{
    public class MonitoringLogCountToBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return new Thickness(2);

            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
