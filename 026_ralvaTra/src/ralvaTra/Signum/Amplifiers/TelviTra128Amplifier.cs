/*
 * Inherits TelviTra64Amplifier's behaviour unchanged; it adds only a static logger named for this
 * type, hiding the inherited one.
 */
using ralvaTra.Signum.Data.DataConverters;
using log4net;

namespace ralvaTra.Signum.Amplifiers
{
    internal class TelviTra128Amplifier : TelviTra64Amplifier
    {
        #region fields and properties

        protected static new ILog _logger = LogManager.GetLogger(typeof(TelviTra128Amplifier));

        #endregion


        #region constructor
        public TelviTra128Amplifier()
        {}
        #endregion
    }
}
