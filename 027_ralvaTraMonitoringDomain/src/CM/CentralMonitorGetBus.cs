/*
 * WCF client that calls the remote-control contract over a named pipe on this machine. The central
 * monitor side uses it to push thumbnail settings and view modes to the process hosting
 * WcfRemoteControlReceiveBus for the same instance GUID.
 */
using System;
using ralvaTra.Monitoring.Domain.RC;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ralvaTra.Monitoring.Domain.CM
{
    public class CentralMonitorGetBus : ClientBase<IRemoteControlConnector>, IRemoteControlConnector
    {
        public CentralMonitorGetBus(Guid instanceGuid) : base(new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport), new EndpointAddress($@"net.pipe://localhost/RC/{instanceGuid}/{instanceGuid}"))
        {
        }

        public void SetThumbnailSettings(ThumbnailSettings settings)
        {
            Channel.SetThumbnailSettings(settings);
        }

        public void SetViewMode(RCViewMode viewMode)
        {
            Channel.SetViewMode(viewMode);
        }
    }
}
