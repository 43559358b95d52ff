/*
 * Hosts DataAccess32 as a WCF service for one exam id and tracks whether the process should keep
 * running. Start opens a ServiceHost on a named-pipe or TCP endpoint, whose address
 * NicOnePipeHelper derives from the exam id, and attaches a ClientTrackerEndpointBehavior to it.
 * IsRunning becomes false when Start fails, when the host faults, or when the tracked client
 * channel closes or faults. The caller polls IsRunning to decide when to exit.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using log4net;
using ralvaTra.Signum.FileFormats.NicOne32;

namespace ralvaTra.Signum.NicOneProxy
{
    class Logics
    {
        private ServiceHost _host;
        private readonly Guid _examId;

        private static ILog _logger = LogManager.GetLogger(typeof(Logics));

        /// <summary>
        /// Written by Start and by the event handlers below, and read by the caller's polling loop.
        /// </summary>
        public bool IsRunning { get; set; }

        public Logics(Guid examId)
        {
            _examId = examId;
        }
        internal void Start(BindingType bindingType = BindingType.NetNamedPipe)
        {
            try
            {
                _logger.Info("Logics.Start");

                // Set before the host is opened so a caller polling right after Start sees true on
                // success; the catch below resets it on any failure.
                IsRunning = true;

                _host = new ServiceHost(typeof(DataAccess32));

                ServiceEndpoint endpoint = null;

                switch (bindingType)
                {
                    case BindingType.NetNamedPipe:
                        endpoint = _host.AddServiceEndpoint(typeof(IDataAccessPipe),
                                                            NicOnePipeHelper.CreateNicOneBinding(false),
                                                            NicOnePipeHelper.GetEndpoint(_examId, "net.pipe").Uri);
                        break;
                    case BindingType.NetTcp:
                        endpoint = _host.AddServiceEndpoint(typeof(IDataAccessPipe),
                                                            NicOnePipeHelper.CreateNicOneBindingTcp(false),
                                                            NicOnePipeHelper.GetEndpoint(_examId, "net.tcp").Uri);
                        break;
                    // Any other binding value gets the same named-pipe setup as NetNamedPipe.
                    default:
                        endpoint = _host.AddServiceEndpoint(typeof(IDataAccessPipe),
                                                                NicOnePipeHelper.CreateNicOneBinding(false),
                                                                NicOnePipeHelper.GetEndpoint(_examId, "net.pipe").Uri);
                        break;
                }

                // create endpoint behavior derived class which will instantiate
                // a custom CLientChannelInitializer which can register for the
                // Channel.Closed event
                ClientTrackerEndpointBehavior trackerBehavior = new ClientTrackerEndpointBehavior();
                // A closed or faulted client ends the service, because the handler clears
                // IsRunning.
                trackerBehavior.ChannelClosed += _ChannelClosed;

                // add new behavior to endpoint behavior collection
                endpoint.Behaviors.Add(trackerBehavior);

                _host.Faulted += new EventHandler(_HostFaulted);

                _host.Open();

                foreach (var ep in _host.Description.Endpoints)
                {
                    _logger.Info("NicOneProxy: Listening @ " + ep.Name + " on " + ep.Address);
                }
            }
            catch (Exception e)
            {
                _logger.Fatal("Can't start proxy: ", e);
                IsRunning = false;
            }
        }

        private void _ChannelClosed(object sender, EventArgs e)
        {
            IsRunning = false;
            // Only logs; the process ends because the caller's loop stops once IsRunning is false.
            _logger.Info("Killing Process");
        }

        private void _HostFaulted(object sender, EventArgs e)
        {
            _logger.Info("Host Faulted!");
            IsRunning = false;
        }

        private void Stop()
        {
            _host.Close();
        }
    }
}
