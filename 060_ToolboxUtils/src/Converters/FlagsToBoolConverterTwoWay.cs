using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// permet de convertir de variables bool en multi variables avec le type enum
    /// </summary>
    public class FlagsToBoolConverterTwoWay : IValueConverter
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
            // 'as' lets us avoid a nested 'if' block
            string paramString = parameter as string;
            // The parameter names the flag to test, for example "Read".
            if (paramString == null)
                return DependencyProperty.UnsetValue;

            // The parameter is parsed against the bound value's own enum type, so its name must
            // belong to that enum.
            object paramValue = Enum.Parse(value.GetType(), paramString);
            // The result is true when every bit of the named flag is set in the bound value.
            return ((Enum)value).HasFlag((Enum)paramValue);
        }

        /// <summary>
        /// permet d'appliquer la convertion en sens inverse
        /// </summary>
        /// <param name="value">valeur à convertir</param>
        /// <param name="targetType">type désiré</param>
        /// <param name="parameter">paramètre supplémentaire</param>
        /// <param name="culture">culture</param>
        /// <returns>object</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                // A null value from the target leaves the source unchanged.
                return Binding.DoNothing;
            }

            string paramString = parameter as string;
            if (paramString == null)
                return DependencyProperty.UnsetValue;

            if (!(bool)value)
            {
                // Unchecking returns the negated flag value, for example flag 4 becomes -4; this
                // assumes the enum is backed by int.
                int paramV = -(int)Enum.Parse(targetType, paramString);
                // A checked box returns just the named flag, not the source value with that flag
                // added.
                return Enum.ToObject(targetType, paramV);
            }
            else
                return Enum.Parse(targetType, paramString);
        }
    }
}
