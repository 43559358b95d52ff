/*
 * Exposes the ffmpeg file-server wrapper as a WCF video recorder service; the service behavior
 * makes one instance serve every call and lets calls run concurrently.
 */
using System.ServiceModel;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using log4net;

using System;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// WCF Wrapped ffmpeg utility to display and record video
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VideoWcfService : VideoRecorderService
    {
        private static RecorderBuilder _recorderBuilder;

        private ServerDataReceiver _myReceiver;
        private Guid _RecorderServerID;

        /// <summary>
        /// The wrapper goes to the base recorder service; VideoWcfServiceLogics supplies it as the
        /// only entry of the host's constructor argument array.
        /// </summary>
        public VideoWcfService(FFFileServerWrapper ffmpeg) : base(ffmpeg)
        {
        }

        
       private void InfoManager_InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if(e.InfoType == InfoTypes.RecorderCommandInfo)
            {
                var cmdInfo = e.Info as RecordingCommandInfo;
                var mode = cmdInfo.RecordingCommand.AmplifierMode;
            }
        }
    }
}
