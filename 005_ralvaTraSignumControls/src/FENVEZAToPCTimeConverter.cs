using System;
using System.Windows.Data;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Signum.Controls {
    /// <summary>
    /// Convert FENVEZA time to PC time using the appropriate model in the formatstring part
    /// </summary>
    public class FENVEZAToPCTimeConverter : IMultiValueConverter {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FENVEZAToPCTimeConverter));

        #region IMultiValueConverter Members

        /// <summary>
        /// values[0] is the FENVEZA time (DateTime or parsable string), values[1] the model, values[2]
        /// the format string; with fewer values or no model the source value is shown unchanged.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                if (values.Length < 3 || !(values[1] is IEEGToPCTimeConverter))
                    return values[0];

                var model = values[1] as IEEGToPCTimeConverter;

                DateTime src;
                if (values[0] is DateTime) {
                    src = (DateTime)values[0];
                } else { // Can throw in case it's not a valid date string
                    // Parsed with the current culture, not the binding culture argument.
                    src = DateTime.Parse(values[0].ToString());
                }

                var pcTime = model.FENVEZAToPCTime(src);

                return pcTime.ToString(values[2].ToString());
            } catch (Exception ex) {
                // Errors are logged and the binding gets null, so a bad value shows empty instead
                // of breaking the view.
                _logger.Error(ex);
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }

        #endregion
    }
}
