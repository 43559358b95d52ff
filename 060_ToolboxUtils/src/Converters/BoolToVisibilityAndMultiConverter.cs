/*
 * Maps the boolean that the base multi-value converter computes from several bound values to a
 * visibility: Visible when true, Collapsed when false.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// montre si toutes les valeurs sont true
    /// </summary>
    public class BoolToVisibilityAndMultiConverter : BoolAndMultiConverter
    {
        /// <inheritdoc />
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast requires the base result to be a boxed bool; anything else throws
            // InvalidCastException.
            bool result = (bool)base.Convert(values, targetType, parameter, culture);

            // Collapsed, unlike Hidden, also gives up the element's layout space.
            return result ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
