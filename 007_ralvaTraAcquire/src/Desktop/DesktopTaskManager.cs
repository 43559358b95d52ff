using System.ServiceModel;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Desktop.Logics
{
    /// <summary>
    /// Task manager of a workstation with its own desktop server: keeps one streamer channel for
    /// transfers of the desktop server's data and one for transfers to the remote server, each
    /// renewed once faulted.
    /// </summary>
    public class DesktopTaskManager : TaskManager
    {
        private IExamDataStreamer _desktopStreamer;
        private IExamDataStreamer _remoteStreamer;

        public DesktopTaskManager(ClientLogics clientLogics) : base(clientLogics)
        {
        }

        protected IExamDataStreamer _DesktopStreamer => _desktopStreamer = _Usable(_desktopStreamer);

        protected IExamDataStreamer _RemoteStreamer => _remoteStreamer = _Usable(_remoteStreamer);

        private IExamDataStreamer _Usable(IExamDataStreamer streamer)
        {
            return streamer == null || ((ICommunicationObject)streamer).State == CommunicationState.Faulted ? _CreateStreamerNamedPipe() : streamer;
        }
    }
}
