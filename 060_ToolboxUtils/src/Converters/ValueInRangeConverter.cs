namespace Toolbox.Utils.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Cconvertisseur de valeur double en un intervalle
    /// </summary>
    public class ValueInRangeConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Convertisseur double en un intervalle
        /// </summary>
        /// <param name="value">valeur d'entrée</param>
        /// <param name="targetType">le type de sortie</param>
        /// <param name="parameter">parametre de sortie</param>
        /// <param name="culture">culture</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number = 0;
            try
            {
                // Only a boxed double passes this cast; an int or a string gives false instead of
                // being converted.
                number = (double)value;
            }
            catch (InvalidCastException)
            {
                return false;
            }

            // lower|upper
            string[] borders = (parameter as string).Split('|');
            // The bounds are literals of the XAML parameter, so they are parsed with the invariant
            // culture whatever the machine's or the binding's decimal separator.
            double lower = double.Parse(borders.First(), CultureInfo.InvariantCulture);
            double upper = double.Parse(borders.Last(), CultureInfo.InvariantCulture);

            // The lower bound is inclusive and the upper bound exclusive: 10 is outside "0|10".
            return lower <= number && number < upper;
        }

        /// <summary>
        /// converti une valeure d'un intervale en un double
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods
    }
}
