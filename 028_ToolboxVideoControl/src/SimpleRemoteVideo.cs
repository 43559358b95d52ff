/*
 * Adapts a remote video service client, held in the base RemoteVideo class, to the IVideoSource
 * interface. Start, Stop and IsReady pass straight to the base helpers. OpenSource asks the client
 * to start streaming and calls DecodeVideo(0) on the ffmpeg wrapper. It then reports the original
 * and render dimensions the client gives. The client field is shared state: SetChannel sets it,
 * CloseSource keeps it, and OpenSource clears it when an exception is thrown. SetChannel therefore
 * has to run before OpenSource. Without a client, the call on it throws, is caught by the general
 * handler, and is rethrown.
 */
using System;
using System.Threading;
using log4net;

using Toolbox.VideoService;
using System.ServiceModel;
using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoControl
{
    public class SimpleRemoteVideo<I> : RemoteVideo<I>, IVideoSource where I : class, IVideoService
    {
        //==SimpleRemoteVideo===========================================================================================
        public SimpleRemoteVideo(FFRemoteWrapper ffmpeg, IVideoServiceCallback callback) : base(ffmpeg, callback)
        {
            // The logger name carries the instance hash code, so log lines from several instances
            // can be told apart.
            _logger = LogManager.GetLogger("SimpleRemoteVideo (" + GetHashCode() + ")");
            _logger.Info("SimpleRemoteVideo");
        }

        //==Stop========================================================================================================
        public void Stop()
        {
            _Stop();
        }

        //==Start=======================================================================================================
        public void Start()
        {
            _Start();
        }

        //==IsReady=====================================================================================================
        public bool IsReady()
        {
            return _IsReady();
        }

        #region Pause/continue

        //==Pause=======================================================================================================
        public void Pause()
        {
            throw new NotImplementedException();
        }

        //==Continue====================================================================================================
        public void Continue()
        {
            throw new NotImplementedException();
        }

        //==Continue====================================================================================================
        public void Continue(double seekTo)
        {
            throw new NotImplementedException();
        }

        //==IsPause=====================================================================================================
        public bool IsPause()
        {
            throw new NotImplementedException();
        }

        #endregion

        //==OpenSource==================================================================================================
        public bool OpenSource(String url, ref int orgWidth, ref int orgHeight,
            ref int renderWidth, ref int renderHeight)
        {
            try
            {
                // Closing first lets OpenSource be called again on an open source; CloseSource
                // keeps the client reference so it is still usable just below.
                CloseSource();

                lock (this)
                {
                    //Get image dimensions
                    if (!_videoClient.StartStreamingVideo())
                    {
                        // A false result from the service returns false before any out value is
                        // written, so the caller's ref arguments keep their old values.
                        _logger.Warn("Failed to start streaming video");
                        return false;
                    }

                    _logger.Debug("_ffmpeg.DecodeVideo(0)");
                    _ffmpeg.DecodeVideo(0);

					// Sizes are read only after streaming has started and the decoder has run;
					// original and render size are separate, e.g. 1920x1080 from the source and
					// 960x540 as rendered, logged as "1920x1080 --> 960x540".
					orgWidth = _videoClient.Width();
					orgHeight = _videoClient.Height();
					renderWidth = _videoClient.RenderWidth();
					renderHeight = _videoClient.RenderHeight();

                    //Start Video
					_remoteVideoThread = new Thread(_ReadVideoStream);
                    // The name makes this thread easy to pick out in a debugger or thread list.
                    _remoteVideoThread.Name = "ReadVideoStreamThread";
                        
					_logger.Info("OpenSource returned: " + orgWidth + "x" + orgHeight + " --> " + renderWidth + "x" + renderHeight);
				}
				return true;
            }
            catch (EndpointNotFoundException e)
            {
                // An unreachable endpoint counts as an ordinary failure: the client is dropped,
                // the error logged and false returned after the handlers.
                _videoClient = null;
                _logger.Error("Error in SimpleRemoteVideo.OpenSource: ", e);
            }
            catch (Exception e)
            {
                // Any other error also drops the client, so a later OpenSource needs a new
                // SetChannel, but here the exception goes on to the caller.
                _videoClient = null;
                _logger.Error("Error in SimpleRemoteVideo.OpenSource: ", e);
                throw e;
            }

            return false;
        }

        //==CloseSource=================================================================================================
        public void CloseSource()
        {
            // The client is saved and restored around _CloseSource, so the channel from SetChannel
            // survives closing whatever the base method does to the field.
            I cl = _videoClient;
            _CloseSource();
            _videoClient = cl;
        }

        //==SaveToVideoFile=============================================================================================
        public void SaveToVideoFile(String fileName)
        {
            throw new NotImplementedException();
        }

        //==StopVideoSave===============================================================================================
        public void StopVideoSave()
        {
            throw new NotImplementedException();
        }

        #region File Playback

        //==StreamPlay==================================================================================================
        public bool StreamPlay()
        {
            // Returns true without doing anything; with Duration at 0, the source reports no file
            // length to play through.
            return true;
        }

        //==Duration====================================================================================================
        public double Duration()
        {
            return 0;
        }

        //==Seek========================================================================================================
        public void Seek(double seconds)
        {
            throw new NotImplementedException();
        }

        //==SetOptimizeSeek=============================================================================================
        public void SetOptimizeSeek(bool enable)
        {
            throw new NotImplementedException();
        }

        //==IsOptimizeSeek==============================================================================================
        public bool IsOptimizeSeek()
        {
            throw new NotImplementedException();
        }

        #endregion

        public void SplitFile(String newFile)
        {
            throw new NotImplementedException();
        }

		public void SetChannel<T>(T channel) where T : class, IVideoService
		{
			IVideoService ch = (IVideoService)channel;
			_videoClient = (I)ch;
		}
	}
}
