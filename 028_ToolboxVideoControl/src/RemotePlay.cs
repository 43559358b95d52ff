using System;
using System.Threading;
using log4net;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;

namespace Toolbox.VideoControl
{
    /// <summary>
    /// File playback from a remote video play service: the service opens, seeks and streams the
    /// file, and the packets go to the FFRemoteWrapper's decoder. Recording is not supported.
    /// </summary>
    public class RemotePlay : RemoteVideo<IVideoPlayService>, IVideoSource
    {
        private bool _paused;

        public RemotePlay(FFRemoteWrapper ffmpeg) : base(ffmpeg, null)
        {
            _logger = LogManager.GetLogger("RemotePlay (" + GetHashCode() + ")");
        }

        public void Start()
        {
            _paused = false;
            _Start();
        }

        public void Stop()
        {
            _Stop();
        }

        public bool IsReady()
        {
            return _IsReady();
        }

        /// <summary>
        /// Stops the packet reader; the service keeps its position, so Continue goes on from there.
        /// </summary>
        public void Pause()
        {
            _paused = true;
            _Stop();
            _ffmpeg.Pause();
        }

        public void Continue()
        {
            _ffmpeg.Continue();
            _paused = false;
            _remoteVideoThread = new Thread(_ReadVideoStream) { Name = "ReadVideoStreamThread" };
            _Start();
        }

        public void Continue(double seekTo)
        {
            Seek(seekTo);
            Continue();
        }

        public bool IsPause()
        {
            return _paused;
        }

        public bool OpenSource(String url, ref int orgWidth, ref int orgHeight, ref int renderWidth, ref int renderHeight)
        {
            CloseSource();
            lock (this)
            {
                if (!_videoClient.OpenSource(url) || !_videoClient.StartStreamingVideo())
                {
                    _logger.Warn("Failed to open " + url);
                    return false;
                }
                _PrepareReading(ref orgWidth, ref orgHeight, ref renderWidth, ref renderHeight);
            }
            return true;
        }

        public void SaveToVideoFile(String fileName)
        {
            throw new NotSupportedException("SaveToVideoFile");
        }

        public void SplitFile(String newFile)
        {
            throw new NotSupportedException("SplitFile");
        }

        public void StopVideoSave()
        {
            throw new NotSupportedException("StopVideoSave");
        }

        public bool StreamPlay()
        {
            return false;
        }

        public double Duration()
        {
            return _videoClient.Duration();
        }

        public void Seek(double seconds)
        {
            _videoClient.Seek(seconds);
        }

        /// <summary>
        /// Seeking is done by the service, so there is no local seek optimisation to switch.
        /// </summary>
        public void SetOptimizeSeek(bool enable)
        {
        }

        public bool IsOptimizeSeek()
        {
            return false;
        }

        /// <summary>
        /// Keeps the connection to the service alive.
        /// </summary>
        public void Ping()
        {
            _videoClient?.Ping();
        }
    }
}
