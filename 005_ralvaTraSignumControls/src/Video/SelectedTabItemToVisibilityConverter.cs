/*
 * Turns an integer selection value into a Visibility for XAML bindings. The result is Visible when
 * the value equals the Remote member of VideoControlSelector.CONTROL_STATUS or the integer given
 * as the string converter parameter, and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.Video
{
    public class SelectedTabItemToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int parameterIndex;
            // A parameter that is not a numeric string, or a value that is not an int, falls
            // through to Collapsed. For example, parameter "2" with value 2 gives Visible, and
            // value 5 gives Collapsed unless 5 is the Remote status.
            if (parameter is string && int.TryParse((string) parameter, out parameterIndex) && value is int)
            {
                return (int) value == (int) Signum.ViewModels.VideoControlSelector.CONTROL_STATUS.Remote || (int) value == parameterIndex ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
