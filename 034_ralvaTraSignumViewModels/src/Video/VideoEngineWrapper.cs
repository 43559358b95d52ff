using System.IO;
using ralvaTra.Signum.Data;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoControl;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// One video engine of FenmerioVideoPlayViewModel with the parts it was built from and the
    /// video service endpoint it plays from.
    /// </summary>
    public class VideoEngineWrapper
    {
        public FFRemoteWrapper Wrapper { get; set; }
        public VideoEngine Engine { get; set; }
        public RemotePlay Remote { get; set; }
        public ExtendedUri EndPoint { get; set; }

        /// <summary>
        /// Folder of the exam's videos as the video server sees it (VideoSyncInfo.ServerVideoPath).
        /// </summary>
        public string ServerVideoPath { get; set; }

        /// <summary>
        /// The video file this engine has open or is opening.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>Length of the open video (the engine reports seconds); zero without an engine.</summary>
        public System.TimeSpan Duration
        {
            get { return Engine == null ? System.TimeSpan.Zero : System.TimeSpan.FromSeconds(Engine.Duration()); }
        }

        public string GetVideoFilePathOnServer()
        {
            return Path.Combine(ServerVideoPath ?? string.Empty, FileName);
        }
    }
}
