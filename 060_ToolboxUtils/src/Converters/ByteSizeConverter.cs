using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// convertisseur bytes - octets
    /// </summary>
    public class ByteSizeConverter : IValueConverter
    {
        /// <summary>
        /// Valeur kilo convertion
        /// </summary>
        private const Double Kilo = 1024d;

        /// <summary>
        /// Caractéristiques de convertion
        /// </summary>
        private readonly string[] _magnitudes = { "bytes", "kb", "mb", "gb", "tb", "pb", "eb" };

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
            // Any input is parsed through its ToString, so numeric types and numeric strings both
            // work; text that does not parse gives an empty label.
            if (!double.TryParse(value.ToString(), out double bytes))
                return string.Empty;

            // A value of -1 gives an empty label instead of a size.
            if (bytes == -1)
                return string.Empty;

            // Without a parameter the raw input is passed through unformatted.
            if (parameter == null)
                return value;

            // The parameter is "target|source", for example "auto|kb" or "MB|bytes"; the first
            // part is the unit to show, the optional second part is the unit of the input.
            string[] magnitudes = parameter.ToString().Split('|');
            string actualSize = magnitudes.First();

            if (magnitudes.Length > 1)
            {
                string firstMagnitude = magnitudes[1].ToLower();
                // An unknown source unit gives -1 and causes no scaling; "kb" gives 1, so the
                // input is multiplied by 1024 once.
                int converts = _magnitudes.ToList().IndexOf(firstMagnitude);

                while (converts-- > 0)
                {
                    bytes *= Kilo;
                }
            }

            int i = 0;
            // A named target divides until its unit is reached. With "auto", division continues
            // while the value is still 1024 or more, for example 1536 bytes becomes 1.5 KB.
            while (!(actualSize.Equals("auto", StringComparison.OrdinalIgnoreCase) || actualSize.Equals(_magnitudes[i], StringComparison.OrdinalIgnoreCase)) || (actualSize.Equals("auto", StringComparison.OrdinalIgnoreCase) && bytes >= Kilo))
            {
                bytes /= Kilo;
                i++;
            }

            // The result is rounded to two decimals, and the unit is shown in upper case.
            return $"{Math.Round(bytes, 2)} {_magnitudes[i].ToUpper()}";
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
            throw new NotImplementedException();
        }
    }
}
