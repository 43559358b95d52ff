using System;
using System.ServiceModel;

namespace ralvaTra.Monitoring.Domain.RC
{
    /// <summary>
    /// Single is required because the ServiceHost is given this existing instance rather than a
    /// type.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WcfRemoteControlReceiveBus : IRemoteControlReceiveBus, IRemoteControlConnector
    {
        private ServiceHost _serviceHost;

        public event EventHandler<ThumbnailSettings> SetThumbnailSettings;

        public event EventHandler<RCViewMode> SetViewMode;

        public WcfRemoteControlReceiveBus(Guid instanceGuid)
        {
            _serviceHost = new ServiceHost(this, new Uri($@"net.pipe://localhost/RC/{instanceGuid}"));
            // The relative address makes the full endpoint .../RC/{guid}/{guid}, matching
            // CentralMonitorGetBus.
            _serviceHost.AddServiceEndpoint(typeof(IRemoteControlConnector), new NetNamedPipeBinding(), instanceGuid.ToString());
            // The host opens inside the constructor, so calls can arrive before anyone subscribes.
            // The null-conditional invokes then drop them.
            _serviceHost.Open();
        }

        void IRemoteControlConnector.SetThumbnailSettings(ThumbnailSettings settings)
        {
            SetThumbnailSettings?.Invoke(this, settings);
        }

        void IRemoteControlConnector.SetViewMode(RCViewMode viewMode)
        {
            SetViewMode?.Invoke(this, viewMode);
        }
    }
}
