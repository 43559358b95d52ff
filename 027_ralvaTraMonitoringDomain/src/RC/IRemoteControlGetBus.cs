/*
 * Calls from this process to the central monitor, implemented over WCF and as a no-op dummy.
 * PacketsForwarder uses only PushPackets.
 */
namespace ralvaTra.Monitoring.Domain.RC
{
    public interface IRemoteControlGetBus
    {
        ThumbnailSettings GetThumbnailSettings();

        void IAmReady(long handle);

        int GetCMProcessId();

        void Ping();

        void Unpin();

        void Pin();

        void InspectionEvent();

        void UnsuccessfulConnection();

        void PushPackets(byte[] packets);
    }
}
