/*
 * Maps a TimeSpan to one of three fixed brushes, using 15 and 5 minute thresholds. A value that is
 * not a TimeSpan throws InvalidCastException. Each call creates a new brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    public class TimespanToColorConverter : IValueConverter
    {
        private readonly TimeSpan _yellowLimit = TimeSpan.FromMinutes(15);
        private readonly TimeSpan _orangeLimit = TimeSpan.FromMinutes(5);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan))
                throw new InvalidCastException("value must be Timespan");

            var timespan = (TimeSpan)value;

            // Both comparisons are strict. For example, 20 minutes gives the first brush, 10
            // minutes or exactly 15 the second, and 5 minutes, zero or a negative span the third.
            if (timespan > _yellowLimit)
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC7C7C7"));
            }

            if (timespan > _orangeLimit)
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFF600"));
            }

            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFAE00"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
