/*
 * Contract for the reverse direction, served by WcfRemoteControlReceiveBus and called by
 * CentralMonitorGetBus.
 */
using System.ServiceModel;

namespace ralvaTra.Monitoring.Domain
{
    [ServiceContract]
    public interface IRemoteControlConnector
    {
        [OperationContract]
        void SetThumbnailSettings(ThumbnailSettings settings);

        [OperationContract]
        void SetViewMode(RCViewMode viewMode);
    }
}
