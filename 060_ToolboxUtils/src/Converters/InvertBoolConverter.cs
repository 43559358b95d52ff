using System;
using System.Globalization;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// permet d'inverser une valeur bool
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        /// <summary>
        /// permet d'appliquer la convertion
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
                // Unboxing fails for null or for a non-bool value, and both cases fall through to
                // false.
                return !(bool)value;
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// permet de l'appliquer en inverse
        /// </summary>
        /// <param name="value">valeur à convertir</param>
        /// <param name="targetType">type désiré</param>
        /// <param name="parameter">paramètre supplémentaire</param>
        /// <param name="culture">culture</param>
        /// <returns>object</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The reverse direction also inverts, so a two-way binding round-trips the value.
                return !(bool)value;
            }
            catch
            {
                // ignored
            }

            return false;
        }
    }
}
