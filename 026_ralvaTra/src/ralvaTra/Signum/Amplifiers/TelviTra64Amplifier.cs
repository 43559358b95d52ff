/*
 * Inherits TelviTraAmplifier's behaviour unchanged; it adds only a static logger named for this
 * type, hiding the inherited one.
 */
using ralvaTra.Signum.Data.DataConverters;
using log4net;

namespace ralvaTra.Signum.Amplifiers
{
    internal class TelviTra64Amplifier : TelviTraAmplifier
    {
        #region fields and properties

        protected static new ILog _logger = LogManager.GetLogger(typeof(TelviTra64Amplifier));

        #endregion


        #region constructor
        public TelviTra64Amplifier()
        {}
        #endregion
    }
 }
