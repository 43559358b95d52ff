using System;
using System.Globalization;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// Provides conversion for invert  log value
    /// </summary>
    public class InvertLogConverter : IValueConverter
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
                if (value == null)
                {
                    // Null maps to 1, which is 10 to the power 0.
                    return 1;
                }

                // Parsing goes through ToString, so strings and any numeric type are accepted;
                // text that does not parse gives 1.
                if (double.TryParse(value.ToString(), out double result))
                {
                    // This raises 10 to the value, for example 2 becomes 100 and -1 becomes 0.1.
                    return System.Math.Pow(10, result);
                }
            }
            catch
            {
                // ignored
            }

            return 1;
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
            LogConverter logConverter = new LogConverter();
            // The reverse direction takes the log10 of the value, which pairs this converter with
            // LogConverter.
            return logConverter.Convert(value, targetType, parameter, culture);
        }
    }
}
