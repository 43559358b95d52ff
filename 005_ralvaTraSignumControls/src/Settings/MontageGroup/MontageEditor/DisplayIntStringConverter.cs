/*
 * Binding converter between DisplayTypeEnum values and their display strings, in both directions,
 * using the DisplayTypeStrings dictionary.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using static ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor.DisplayTypeNames;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    public class DisplayIntStringConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DisplayTypeEnum, null included, is shown as an empty string.
            if (!(value is DisplayTypeEnum))
            {
                return "";
            }
            return DisplayTypeStrings[(DisplayTypeEnum)value];

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a string falls back to Segments.
            if (!(value is string))
            {
                return DisplayTypeEnum.Segments;
            }

            // Reverse lookup by exact, case-sensitive string equality. With no match,
            // FirstOrDefault yields a default pair, so the key returned is the enum's zero value.
            var result = DisplayTypeStrings.FirstOrDefault(s => s.Value == (string)value);
            return result.Key;
        }
        #endregion
    }
}
