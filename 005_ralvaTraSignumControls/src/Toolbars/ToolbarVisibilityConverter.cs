/*
 * Turns a dictionary of toolbar-visibility flags into a WPF Visibility for a multi-binding, using
 * the converter parameter as the lookup key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.Toolbars
{
    public class ToolbarVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly one bound value is expected; any other count yields null instead of a
            // Visibility.
            if ((values == null) || (values.Length != 1))
                return null;

            var t_settings = values[0] as Dictionary<string, bool>;
            // A missing dictionary or a missing key falls back to Visible, so toolbars without an
            // entry stay shown.
            if ((t_settings == null) || !t_settings.ContainsKey(((string)parameter)))
                return Visibility.Visible;

            var t_visible = t_settings[((string)parameter)];
            // False gives Collapsed, which also frees the toolbar's layout space.
            return t_visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        { throw new NotSupportedException(); }
    }
}
