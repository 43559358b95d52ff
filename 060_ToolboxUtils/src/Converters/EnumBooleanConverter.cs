using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// permet d'appliquer un enumerateur
    /// </summary>
    public class EnumBooleanConverter : IValueConverter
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
            // The parameter names the enum member that this control stands for, for example one
            // radio button per member.
            if (paramString == null)
                return DependencyProperty.UnsetValue;

            // A bound value that is not a defined member makes the binding use its fallback
            // instead of unchecking every choice.
            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            object paramValue = Enum.Parse(value.GetType(), paramString);
            // The control is checked only when the bound value equals the member named by the
            // parameter.
            return paramValue.Equals(value);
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
                return Binding.DoNothing;
            }

            string paramString = parameter as string;
            if (paramString == null)
                return DependencyProperty.UnsetValue;

            // Unchecking a control leaves the source unchanged, so only the control being checked
            // writes a value.
            if (!(bool)value)
                return Binding.DoNothing;
            // The member name is parsed against the target type, so it must belong to the bound
            // property's enum.
            return Enum.Parse(targetType, paramString);
        }
    }
}
