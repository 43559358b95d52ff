/*
 * Hides an element when its bound text is empty: null, a non-string value or an empty string gives
 * Collapsed, and any other string gives Visible, including whitespace such as " ". Conversion
 * works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Patient.Controls.CommonControls
{
    public class StringIsNullOrEmptyToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string stringValue || string.IsNullOrEmpty(stringValue))
                return Visibility.Collapsed;
            
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
