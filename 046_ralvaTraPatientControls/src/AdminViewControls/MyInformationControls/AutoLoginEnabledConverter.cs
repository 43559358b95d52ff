/*
 * Enables auto-login only for a mobile connection: Convert casts the bound value to ConnectionType
 * and yields true just for ConnectionType.iAgnosMobile, false for every other type, while
 * converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Controls.AdminViewControls.MyInformationControls
{
    internal class AutoLoginEnabledConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((ConnectionType)value == ConnectionType.iAgnosMobile)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
