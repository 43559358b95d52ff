/*
 * Multi-binding converter that turns a label-bar visibility flag and a margin width into a left
 * margin. The result is zero when the bar is shown and the given width on the left when it is
 * hidden. It works one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{

    public class IsLabelBarVisibleToConstanLabelMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Too few inputs, or any unset input, gives an all-zero Thickness instead of a failing
            // cast.
            if (values.Count() < 2 || values.Any(v => v == DependencyProperty.UnsetValue))
                return default(Thickness);

            var isLabelBarVisible = (bool)values[0];
            var constLabelMargin = (double)values[1];

            return isLabelBarVisible ?
                new Thickness(0) :
                new Thickness(constLabelMargin, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
