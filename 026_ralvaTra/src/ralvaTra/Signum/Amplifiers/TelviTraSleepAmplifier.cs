/*
 * Inherits TelviTraAmplifier's behaviour unchanged; it adds only a static logger named for this
 * type, hiding the inherited one.
 */
using ralvaTra.Signum.Data.DataConverters;
using log4net;

namespace ralvaTra.Signum.Amplifiers
{
    class TelviTraSleepAmplifier : TelviTraAmplifier
    {
        #region fields and properties

        protected static new ILog _logger = LogManager.GetLogger(typeof(TelviTraSleepAmplifier));

        #endregion


        #region constructor
        public TelviTraSleepAmplifier()
        {}
        #endregion
    }
}
