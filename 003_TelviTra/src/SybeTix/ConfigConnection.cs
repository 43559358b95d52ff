/*
 * A StratusConnection bound to port 4447, the same default port that
 * StratusAmplifierFileTransferAsync uses.
 */
using log4net;

namespace SybeTix
{
    public class ConfigConnection : StratusConnection
    {
        protected static new ILog _logger = LogManager.GetLogger(typeof(ConfigConnection));

        private static int _observationPort = 4447;

        public ConfigConnection() : base(_observationPort)
        {
        }
    }
}
