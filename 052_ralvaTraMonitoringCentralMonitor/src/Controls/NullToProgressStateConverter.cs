/*
 * One-way binding converter that maps any bound value to a taskbar progress state: null gives
 * None, and anything else gives Indeterminate.
 */
using System;
using System.Windows.Data;
using System.Windows.Shell;

namespace ralvaTra.Monitoring.CentralMonitor.Controls
{
    public class NullToProgressStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return TaskbarItemProgressState.None;
            }
            return TaskbarItemProgressState.Indeterminate;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target binding is supported, so converting back throws.
            throw new NotSupportedException();
        }
    }
}
