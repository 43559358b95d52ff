using ralvaTra.Monitoring.Domain.RC;
using System.ServiceModel;

namespace ralvaTra.Monitoring.Domain
{
    [ServiceContract]
    public interface ICentralMonitorConnector
    {
        [OperationContract]
        ThumbnailSettings GetThumbnailSettings();

        [OperationContract]
        void IAmReady(long handle);

        [OperationContract]
        void Ping();

        [OperationContract]
        void Unpin();

        [OperationContract]
        void Pin();

        [OperationContract]
        void InspectionEvent();

        [OperationContract]
        void UnsuccessfulConnection();

        [OperationContract]
        void PushPackets(byte[] packets);

        [OperationContract]
        int GetCMProcessId();
    }
}
