/*
 * Turns a width and a flag from a multi-binding into one width: the width is passed through when
 * the flag is false and becomes 0 when it is true, and the conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class LabelBarStateToWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Input with the wrong count, unset or wrongly typed values yields 0.
            if (values.Length != 2 ||
                values[0] == DependencyProperty.UnsetValue ||
                values[1] == DependencyProperty.UnsetValue ||
                !(values[0] is double) ||
                !(values[1] is bool))
                return 0.0;

            return (bool)values[1] ? 0.0 : (double)values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
