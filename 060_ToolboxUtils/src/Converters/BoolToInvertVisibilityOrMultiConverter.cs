using System;
using System.Globalization;
using System.Windows;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// ne montre pas si au moins la valeur est true
    /// </summary>
    public class BoolToInvertVisibilityOrMultiConverter : BoolOrMultiConverter
    {
        /// <inheritdoc />
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The base combines the values with OR, so a single true value is enough to collapse
            // the element.
            bool result = (bool)base.Convert(values, targetType, parameter, culture);

            // Collapsed rather than Hidden, so the element gives up its layout space while any
            // value is true.
            return result ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
