/*
 * Picks one of two styles from a bound value: any non-empty string selects AlternativeStyle, and
 * anything else selects DefaultStyle. Deriving from DependencyObject lets both styles be set or
 * bound in XAML as dependency properties on the converter instance. Conversion works in one
 * direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Patient.Controls.PatientViewControls.Converters
{
    public class StringToStyleConverter : DependencyObject, IValueConverter
    {

        public static readonly DependencyProperty DefaultStyleProperty =
           DependencyProperty.Register("DefaultStyle", typeof(Style), typeof(StringToStyleConverter));

        public Style DefaultStyle
        {
            get
            {
                return (Style)GetValue(DefaultStyleProperty);
            }
            set
            {
                SetValue(DefaultStyleProperty, value);
            }
        }

        public static readonly DependencyProperty AlternativeStyleProperty =
           DependencyProperty.Register("AlternativeStyle", typeof(Style), typeof(StringToStyleConverter));

        public Style AlternativeStyle
        {
            get
            {
                return (Style)GetValue(AlternativeStyleProperty);
            }
            set
            {
                SetValue(AlternativeStyleProperty, value);
            }
        }

        /// <summary>
        /// The as cast turns non-strings into null, so 42 gives DefaultStyle; "" also gives
        /// DefaultStyle, while "x" gives AlternativeStyle.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var myString = value as string;

            if (myString != null && !string.IsNullOrEmpty(myString))
            {
                return AlternativeStyle;
            }
            return DefaultStyle;
        }

        /// <summary>
        /// Throws, so the converter cannot serve two-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
