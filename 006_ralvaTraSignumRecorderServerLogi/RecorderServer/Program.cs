using System;
using System.Linq;
using System.ServiceProcess;
using log4net;
using ralvaTra.Server.Logics.Common;
using ralvaTra.Signum.RecorderServer.Logics;

// log4net reads its settings from the program's app.config.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]

namespace ralvaTra.Signum.RecorderServer
{
    /// <summary>
    /// Windows service that hosts the recorder logic.
    /// </summary>
    internal class RecorderServer : ralvaTraServiceBase
    {
        public RecorderServer()
        {
            ServiceName = "Fenmerio.Recorder.Server";
        }

        protected override void _CreateServerLogics()
        {
            _logics = new RecorderWcfServiceLogics();
        }
    }

    internal static class Program
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// "-console" (or an interactive session) starts from the console and stops on Enter;
        /// otherwise it runs as a Windows service.
        /// </summary>
        private static void Main(string[] args)
        {
            // Logging first, so log4net takes its settings from this program's app.config.
            _logger.Info("Starting recorder service");
            var service = new RecorderServer();
            if (Environment.UserInteractive || args.Contains("-console"))
            {
                service.StartFromConsole();
                Console.ReadLine();
                _logger.Info("Shutting down");
                service.Stop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
