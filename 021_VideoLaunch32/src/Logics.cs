/*
 * Hosts ConfigureVideoService on a named-pipe endpoint derived from the instance id and keeps the
 * static running counter that tells Program whether to stay alive. Start raises the counter. A
 * failed start, a host fault and the video service's close and fault handlers each lower it.
 */
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace VideoLaunch32
{
    class Logics
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Logics));
        /// <summary>
        /// Shared across threads and changed only through Interlocked, so concurrent increments and
        /// decrements are not lost.
        /// </summary>
        public static int running = 0;

        private ServiceHost _host;
        private Guid _instanceId;

        public Logics(Guid instanceId)
        {
            _instanceId = instanceId;
        }

        internal void Start()
        {
            try
            {
                _logger.Info("Logics.Start");
                // Incremented before hosting so Program's wait loop sees a positive value; the
                // catch undoes it if the host cannot start.
                System.Threading.Interlocked.Increment(ref running);
                var svc = new ConfigureVideoService(_instanceId);
                _host = new ServiceHost(svc);
                _host.AddServiceEndpoint(typeof(IConfigureVideoService), VideoPipeHelper.CreateVideoBinding("VideoPipeStream", false), VideoPipeHelper.GetEndpoint(_instanceId).Uri);

                _host.Faulted += _HostFaulted;

                _host.Open();

                foreach (ServiceEndpoint endpoint in _host.Description.Endpoints)
                {
                    _logger.Info("VideoLaunch32: Listening @ " + endpoint.Name + " on " + endpoint.Address);
                }
            }
            catch (Exception ex)
            {
                _logger.Fatal("Can't start proxy: ", ex);
                System.Threading.Interlocked.Decrement(ref running);
            }
        }

        private void _HostFaulted(object sender, EventArgs e)
        {
            _logger.Info("Host Faulted!");
            System.Threading.Interlocked.Decrement(ref running);
        }

        private void Stop()
        {
            _host.Close();
        }
    }
}
