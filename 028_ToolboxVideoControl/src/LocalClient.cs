/*
 * Wraps an FFFileWrapper so a local file or an RTSP stream can be driven through the IVideoSource
 * calls. Each public method logs through log4net and forwards to the wrapper inside lock(this), so
 * calls from different threads reach the wrapper one at a time. OpenSource comes first: it records
 * whether the URL is an RTSP stream, opens the source and reports the original and render sizes.
 * Stop later reads the stream flag to decide whether to flush. The service-channel methods throw
 * NotSupportedException.
 */
using System;
using System.ServiceModel;
using log4net;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;

namespace Toolbox.VideoControl
{
    public class LocalClient : IVideoSource
    {
        #region Private Fields

        /// <summary>
        /// The logger name includes this instance's hash code, for example "LocalClient (12345)",
        /// so log lines from several clients can be told apart.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// The wrapper is supplied by the caller rather than created here, and every playback,
        /// recording and audio operation goes through it.
        /// </summary>
        private FFFileWrapper _ffmpeg;

        private bool _streamPlay;

        #endregion //Private Fields

        #region Constructors

        public LocalClient(FFFileWrapper wrapper)
        {
            _logger = LogManager.GetLogger("LocalClient (" + GetHashCode().ToString() + ")");
            _ffmpeg = wrapper;
        }

        #endregion //Constructors

        #region Public Methods

        public bool StreamPlay()
        {
            return _streamPlay;
        }

        public bool OpenSource(string url, ref int orgWidth, ref int orgHeight, ref int renderWidth, ref int renderHeight)
        {
            _logger.Info("OpenSource: " + url);

            lock(this)
            {
                // The flag is assigned before the open attempt, so it reflects the latest URL even
                // when opening fails.
                _streamPlay = url.StartsWith("rtsp");

                if (_ffmpeg.OpenSource(url))
                {
                    // DecodeVideo(0) runs before the size queries, so the dimensions are read
                    // after that decode step.
                    _ffmpeg.DecodeVideo(0);
                    // The ref outputs are written only on success. On failure the caller's values
                    // come back unchanged.
                    _ffmpeg.GetDimensions(ref orgWidth, ref orgHeight);
                    renderWidth     = _ffmpeg.RenderWidth();
                    renderHeight    = _ffmpeg.RenderHeight();

                    _logger.Info("OpenSource returned: " + orgWidth.ToString() + "x" + orgHeight.ToString() + " --> " + renderWidth.ToString() + "x" + renderHeight.ToString());
                    
                    return true;
                }

                _logger.Info("Failed to OpenSource");
                return false;
            }
        }

        public void Start()
        {
            _logger.Info("Start");
            lock(this)
            {
                _ffmpeg.StartEngine();
            }
        }

        public void Stop()
        {
            _logger.Info("Stop");

            lock(this)
            {
                // The engine is stopped before any flush, and both run under the same lock, so no
                // other call can run between them.
                _ffmpeg.StopEngine();

                // Only RTSP sources are flushed after stopping. File sources are just stopped.
                if (_streamPlay)
                {
                    _logger.Info("Flush");
                    _ffmpeg.Flush();
                }
            }
        }

        public void Pause()
        {
            _logger.Info("Pause");

            lock(this)
            {
                _ffmpeg.Pause();
            }
        }

        public void Continue()
        {
            _logger.Info("Continue");

            lock(this)
            {
                _ffmpeg.Continue();
            }
        }

        public void Continue(double seekTo)
        {
            _logger.Info("Continue: " + seekTo.ToString());

            lock(this)
            {
                _ffmpeg.Continue();
            }
        }

        public bool IsPause()
        {
            lock(this)
            {
                // The wrapper is queried and the result logged while the lock is still held.
                bool pause = _ffmpeg.IsPause();

                _logger.Info("IsPause: " + pause.ToString());
                return pause;
            }
        }

        public void CloseSource()
        {
            _logger.Info("CloseSource");

            lock(this)
            {
                _ffmpeg.CloseSource();
            }
        }

        public void SaveToVideoFile(string fileName)
        {
            _logger.Info("SaveToVideoFile: " + fileName);
            lock(this)
            { 
                _ffmpeg.SaveToVideoFile(fileName);
            }
        }

        public void SplitFile(string newFile)
        {
            _logger.Info("SplitFile: " + newFile);
            lock(this)
            { 
                _ffmpeg.SplitFile(newFile);
            }
        }

        public void StopVideoSave()
        {
            _logger.Info("StopVideoSave");
            lock(this)
            { 
                _ffmpeg.StopVideoSave();
            }
        }

        public bool IsReady()
        {
            lock(this)
            {
                return  (_ffmpeg.IsReady());
            }
        }

        public double Duration()
        {
            lock(this)
            {
                double duration = _ffmpeg.GetDuration();

                _logger.Info("Duration: " + duration.ToString());
                return duration;
            }
        }

        public void Seek(double seconds)
        {
            lock(this)
            {
                _ffmpeg.Seek(seconds);
            }
        }

        public void EnableAudio(bool enable)
        {
            _logger.Info("EnableAudio: " + enable.ToString());
            lock(this)
            {
                _ffmpeg.EnableAudio(enable);
            }
        }

        public bool IsAudio()
        {
            bool isAudio = false;

            lock(this)
            {
                // The value is read under the lock and logged after the lock is released.
                isAudio = _ffmpeg.IsAudio();
            }

            _logger.Info("IsAudio: " + isAudio.ToString());
            return isAudio;
        }

        public bool GetAudioFormat(ref int rate, ref int bits, ref int channels)
        {
            bool success = false;

            lock(this)
            {
                // When there is no wrapper, success stays false and rate, bits and channels keep
                // the caller's values, which are still logged.
                if (_ffmpeg != null)
                {
                    success = _ffmpeg.GetAudioFormat(ref rate, ref bits, ref channels);
                }
            }

            _logger.Info("GetAudioFormat: " + success.ToString() + " -- rate: " + rate.ToString() + ", bits: " + bits.ToString() + ", channels: " + channels.ToString());
            return success;
        }

        public bool ConnectToService(EndpointAddress address)
        {
            // A local source has no service endpoint, so this throws on every call.
            throw new NotSupportedException("ConnectToService");
        }

        public void SetOptimizeSeek(bool enable)
        {
            _logger.Info("SetOptimizeSeek: " + enable.ToString());
            lock(this)
            {
                _ffmpeg.SetOptimizeSeek(enable);
            }
        }

        public bool IsOptimizeSeek()
        {
            bool isEnabled = false;

            lock(this)
            {
                isEnabled = _ffmpeg.IsOptimizeSeek();
            }

            _logger.Info("IsOptimizeSeek: " + isEnabled.ToString());
            return isEnabled;
        }

        #endregion //Public Methods

        public void SetChannel<I>(I channel) where I : class, IVideoService
        {
            throw new NotSupportedException("SetChannel");
        }
    }
}
