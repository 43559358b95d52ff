/*
 * Gives true only for a boxed int above zero. Zero, negatives, null and other types such as long
 * give false. Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    public class CountToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is Int32)) return false;
            return (Int32)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
