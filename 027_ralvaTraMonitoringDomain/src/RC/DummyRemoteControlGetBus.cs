/*
 * Stand-alone implementation of the central-monitor calls that needs no pipe. It returns fixed
 * settings that show everything in Full view and a process id of -1. Every other call does
 * nothing.
 */
namespace ralvaTra.Monitoring.Domain.RC
{
    public class DummyRemoteControlGetBus : IRemoteControlGetBus
    {
        public ThumbnailSettings GetThumbnailSettings()
        {
            return new ThumbnailSettings
            {
                ShowVideo = true,
                ShowFenveza = true,
                ShowTrends = true,
                ShowMinimizeButton = true,
                ViewMode = RCViewMode.Full
            };
        }

        public void IAmReady(long handle)
        {
        }

        public int GetCMProcessId()
        {
            // Unlike the WCF implementation, this starts no process-exit monitoring.
            return -1;
        }

        public void Ping()
        {
        }

        public void Unpin()
        {
        }

        public void Pin()
        {
        }

        public void InspectionEvent()
        {
        }

        public void UnsuccessfulConnection()
        {
        }

        public void PushPackets(byte[] packets)
        {
        }
    }
}
