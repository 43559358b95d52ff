/*
 * Declares an internal RemoteControl class holding a static logger, a static lock object and a
 * static ServerDataReceiver field, with an empty constructor.
 */
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    class RemoteControl
    {
        private static ILog _logger = LogManager.GetLogger(typeof(RemoteControl));

        private static readonly object _lock = new object();

        private static ServerDataReceiver _instance;

        public RemoteControl()
        {
        }
    }
}
