/*
 * A StratusConnection bound to port 4446: the constructor passes that port to the base and logs it
 * through this class's own logger.
 */
using log4net;

namespace SybeTix
{
    public class CatchupConnection : StratusConnection
    {
        protected static new ILog _logger = LogManager.GetLogger(typeof(CatchupConnection));

        private static int _catchupPort = 4446;

        public CatchupConnection() : base(_catchupPort)
        {
            _logger.Debug("CatchupConnection contructor. _catchupPort = " + _catchupPort);
        }
    }
}
