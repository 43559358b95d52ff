using System;
using System.Globalization;
using System.Windows;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// montre si au moins une valeur est true
    /// </summary>
    public class BoolToVisibilityOrMultiConverter : BoolOrMultiConverter
    {
        /// <inheritdoc />
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The base combines the values with OR, so one true value among the bindings is enough
            // to show the element.
            bool result = (bool)base.Convert(values, targetType, parameter, culture);

            return result ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
