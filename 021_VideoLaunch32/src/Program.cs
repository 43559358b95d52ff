/*
 * Entry point: it adds TLS protocol versions, requires exactly one GUID argument, and starts
 * Logics. It then polls the shared counter every 10 ms and returns once the counter drops to zero.
 */
using log4net;
using System;
using System.Net;
using System.Threading;

namespace VideoLaunch32
{
    class Program
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Program));

        static void Main(string[] args)
        {
            _logger.Info("Starting VideoLaunch32");
            // OR-ing keeps whatever protocols were already enabled and adds TLS 1.1, 1.2 and 1.3.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol.ToString());

            //parse the client instance guid
            Guid instanceId = Guid.Empty;
            // Any other argument count, or an argument that is not a GUID, is logged and ends the
            // process without starting anything.
            if (args.Length != 1 || !Guid.TryParse(args[0], out instanceId))
            {
                _logger.Error("Invalid arguments");
                return;
            }
            _logger.Info("About to Create Logics");
            var logics = new Logics(instanceId);
            _logger.Info("Logics Created");
            logics.Start();
            _logger.Info("Logics has Started ");
            // Exchange writes back the value it read and returns it, which serves as an atomic
            // read; the loop ends once the counter is zero or below.
            while (System.Threading.Interlocked.Exchange(ref Logics.running, Logics.running) > 0)
            {
                Thread.Sleep(10);
            }
            _logger.Info("Closing VideoServiceHost");
        }
    }
}
