using System;
using System.Globalization;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// Provides conversion from log to decimal value
    /// </summary>
    public class LogConverter : IValueConverter
    {
        /// <summary>
        /// permet d'appliquer la convertion en valeur log10
        /// </summary>
        /// <param name="value">valeur à convertir</param>
        /// <param name="targetType">type désiré</param>
        /// <param name="parameter">paramètre supplémentaire</param>
        /// <param name="culture">culture</param>
        /// <returns>object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if(value == null)
                {
                    // Null maps to negative infinity, which is the log of 0.
                    return double.NegativeInfinity;
                }

                // Text that does not parse also gives negative infinity. Math.Log10 gives negative
                // infinity for 0 and NaN for negative inputs.
                if (double.TryParse(value.ToString(), out double result))
                {
                    // This takes the base-10 log, for example 1000 becomes 3 and 0.01 becomes -2.
                    return System.Math.Log10(result);
                }
            }
            catch
            {
                // ignored
            }

            return double.NegativeInfinity;
        }

        /// <summary>
        /// permet d'appliquer la convertion en valeur linéaire à partir d'une valeur log10
        /// </summary>
        /// <param name="value">valeur à convertir</param>
        /// <param name="targetType">type désiré</param>
        /// <param name="parameter">paramètre supplémentaire</param>
        /// <param name="culture">culture</param>
        /// <returns>object</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            InvertLogConverter logConverter = new InvertLogConverter();
            // The reverse direction raises 10 to the value, so 3 goes back to 1000.
            return logConverter.Convert(value, targetType, parameter, culture);
        }
    }
}
