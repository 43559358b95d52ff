/*
 * Live video source over a remote recorder service. OpenSource connects to the given url, or
 * reuses a channel already set, then starts the service's stream and prepares the reader thread;
 * Start then pushes packets to the decoder through RemoteVideo. Recording commands are forwarded
 * to the service, while pausing and seeking throw.
 */
using System;
using System.ServiceModel;
using System.Threading;
using log4net;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;

namespace Toolbox.VideoControl
{
    /// <summary>
    /// Live video of a remote recorder service at the url given to OpenSource; recording is
    /// controlled on the service, playback controls are not supported.
    /// </summary>
    public class RemoteVideoRecorder<I> : RemoteVideo<I>, IVideoSource where I : class, IVideoRecorderService
    {
        public RemoteVideoRecorder(FFRemoteWrapper ffmpeg, IVideoServiceCallback callback) : base(ffmpeg, callback)
        {
            _logger = LogManager.GetLogger("RemoteVideoRecorder (" + GetHashCode() + ")");
        }

        public void Start() { _Start(); }
        public void Stop() { _Stop(); }
        public bool IsReady() { return _IsReady(); }
        /// <summary>
        /// Pause, Continue, seeking and their queries throw NotImplementedException.
        /// </summary>
        public void Pause() { throw new NotImplementedException(); }
        public void Continue() { throw new NotImplementedException(); }
        public void Continue(double startPos) { throw new NotImplementedException(); }
        public bool IsPause() { throw new NotImplementedException(); }
        /// <summary>
        /// A live stream: StreamPlay reports true and Duration 0.
        /// </summary>
        public bool StreamPlay() { return true; }
        public double Duration() { return 0; }
        public void Seek(double seconds) { throw new NotImplementedException(); }
        public void SetOptimizeSeek(bool enable) { throw new NotImplementedException(); }
        public bool IsOptimizeSeek() { throw new NotImplementedException(); }

        /// <summary>
        /// Connects to the service at url (an empty url keeps the channel set by SetChannel),
        /// starts its stream and prepares the reader thread.
        /// </summary>
        public bool OpenSource(String url, ref int orgWidth, ref int orgHeight, ref int renderWidth, ref int renderHeight)
        {
            try
            {
                // A url builds a new channel through ConnectToService; an empty url stops the
                // current stream but keeps the channel for reuse.
                if (!String.IsNullOrEmpty(url))
                    ConnectToService(new EndpointAddress(url));
                else
                    CloseSource();

                lock (this)
                {
                    // The channel is null when none was ever connected or set; StartStreamingVideo
                    // returning false also ends here.
                    if (_videoClient == null || !_videoClient.StartStreamingVideo())
                    {
                        _logger.Warn("Failed to start streaming video");
                        return false;
                    }
                    _PrepareReading(ref orgWidth, ref orgHeight, ref renderWidth, ref renderHeight);
                    _logger.Info("OpenSource returned: " + orgWidth + "x" + orgHeight + " --> " + renderWidth + "x" + renderHeight);
                }
                return true;
            }
            catch (Exception e)
            {
                // After any failure the channel is dropped, so IsReady stays false until a
                // reconnect or SetChannel.
                _videoClient = null;
                _logger.Error("Error in RemoteVideoRecorder.OpenSource: ", e);
                return false;
            }
        }

        /// <summary>
        /// These three pass recording control straight to the service channel.
        /// </summary>
        public void SaveToVideoFile(String fileName) { _videoClient.SaveToVideoFile(fileName); }
        public void SplitFile(String newFile) { _videoClient.SplitFile(newFile); }
        public void StopVideoSave() { _videoClient.StopVideoSave(); }
    }
}
