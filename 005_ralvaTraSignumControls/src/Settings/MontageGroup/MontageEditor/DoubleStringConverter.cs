/*
 * Two-way converter for a double shown as text. Zero and NaN are displayed as the localized Off
 * string. Blank text, Off, or text that cannot be parsed converts back to NaN.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    public class DoubleStringConverter : IValueConverter
    {
        #region Implementation of IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
            	var stringValue = value.ToString();
            	// The test is done on the ToString text, so a value whose text is exactly "0" or
            	// "NaN" displays as Off.
            	if (stringValue.Equals("0") || stringValue.Equals("NaN"))
            	{
                    return Strings.OffString;
            	}
                return stringValue;
            }
            // A null source leaves the target text unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value as string;
            if (stringValue == null)
            {
                return value;
            }
            // Off is matched case-insensitively, so "off" and "OFF" also give NaN.
            if (stringValue.Equals(string.Empty) || stringValue.Equals(Strings.OffString, StringComparison.InvariantCultureIgnoreCase))
            {
                return double.NaN;
            }
            if (!String.IsNullOrEmpty(stringValue))
            {
                // Half-typed text such as "1." or "-0" returns DoNothing, so the source keeps its
                // old value and the text being typed is not overwritten.
                if (stringValue.EndsWith(",") || stringValue.EndsWith(".") || stringValue.Equals("-0"))
                {
                    return Binding.DoNothing;
                }
                double doubleValue;
                // Parsed with the current culture. Text such as "abc" fails here and falls through
                // to NaN, which Convert then shows as Off.
                if (double.TryParse(stringValue, out doubleValue))
                {
                    return doubleValue;
                }
            }
            return double.NaN;
        }
        #endregion
    }
}
