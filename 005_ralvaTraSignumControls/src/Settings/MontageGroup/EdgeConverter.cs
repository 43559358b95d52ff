namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// This class converts one value into other. Specifically used
    /// to convert height of the control into the canvas Y position
    /// or width of the control into canvas X position.
    /// </summary>
    public class EdgeConverter : IValueConverter
    {
        #region Public methods

        /// <summary>
        /// Converts value to other value.
        /// </summary>
        /// <param name="value">Input value to be converted.</param>
        /// <param name="targetType">Target Type.</param>
        /// <param name="parameter">Operation to be performed with value.</param>
        /// <param name="culture"> Culture infromation.</param>
        /// <returns>Result of conversion</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is read through its string form, so XAML may pass a number or a
            // numeric string. Parsing uses the thread's current culture, not the culture argument.
            double x = double.Parse(parameter.ToString());
            // Subtracts the parameter as a margin and clamps at zero. For example, value 100 with
            // parameter 30 gives 70, and value 20 gives 0.
            if (((double)value - x) <= 0)
            {
                return 0;
            }
            else
            {
                return (double)value - x;
            }
        }

        /// <summary>
        /// Converts other value back to value.
        /// </summary>
        /// <param name="value">Input value to be converted.</param>
        /// <param name="targetType">Target Type.</param>
        /// <param name="parameter">Operation to be performed with value.</param>
        /// <param name="culture"> Culture infromation.</param>
        /// <returns>Result of conversion</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)(value) + (int)(parameter);
        }

        #endregion // !Public methods

    }
}
