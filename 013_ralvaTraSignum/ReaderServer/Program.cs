/*
 * Runs the reader server as a Windows service, or in the console when the session is interactive
 * or -console is passed; in the console it runs until a line is entered.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using log4net;
using log4net.Config;
using ralvaTra.Server.Logics.Common;
using ralvaTra.Signum.Reader.Server.Logics;

namespace ralvaTra.Signum.Reader.Server
{
    /// <summary>The Signum reader server: ReaderServerLogics as a Windows service, or from the console.</summary>
    internal class ReaderServer : ralvaTraServiceBase
    {
        public ReaderServer()
        {
            // The service controller finds the service by this name, so it must match the
            // installed name.
            ServiceName = "Fenmerio.Signum.Reader.Server";
        }

        protected override void _CreateServerLogics()
        {
            // The base class keeps the logics in _logics.
            _logics = new ReaderServerLogics();
        }
    }

    internal static class Program
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));

        private static void Main(string[] args)
        {
            XmlConfigurator.Configure();
            var service = new ReaderServer();
            // Mono reports no interactive user; -console starts from the console there.
            if (Environment.UserInteractive || args.Contains("-console"))
            {
                _logger.Info("Starting from console");
                service.StartFromConsole();
                // Blocks until a line is read; Stop then runs the service's stop path.
                Console.ReadLine();
                service.Stop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
