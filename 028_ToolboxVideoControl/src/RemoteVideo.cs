/*
 * Connects to a remote video service over WCF net.tcp and feeds its video packets to a local
 * decoder. ConnectToService builds the channel factory and channel; a subclass's OpenSource asks
 * the service to stream, then _PrepareReading reads the picture sizes and creates the reader
 * thread, which _Start launches. _ReadVideoStream polls the channel while the volatile _running
 * flag is set and pushes each packet to _ffmpeg; _Stop clears the flag and joins the thread.
 * _Start, _Stop and _CloseSource take the instance lock around the flag, the thread reference and
 * the channel, and a finished thread is not restarted, so each new read needs a fresh thread.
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
    /// Base of the video sources served by a remote video service of type I: holds the channel,
    /// and a reader thread hands the service's packets to the FFRemoteWrapper's decoder.
    /// </summary>
    public class RemoteVideo<I> where I : class, IVideoService
    {
        protected ILog _logger;
        protected FFRemoteWrapper _ffmpeg;
        protected IVideoServiceCallback _callback;
        protected I _videoClient;
        /// <summary>
        /// Held as ICommunicationObject so Abort works on either the duplex or the plain factory
        /// that ConnectToService builds.
        /// </summary>
        protected ICommunicationObject _factory;
        protected Thread _remoteVideoThread;
        /// <summary>
        /// Volatile because the reader thread checks it on every pass without taking the lock while
        /// other threads clear it.
        /// </summary>
        protected volatile bool _running;

        public event EventHandler<VideoStreamErrorEventArgs> VideoStreamError;

        public RemoteVideo(FFRemoteWrapper ffmpeg, IVideoServiceCallback callback)
        {
            _logger = LogManager.GetLogger("RemoteVideo (" + GetHashCode() + ")");
            _ffmpeg = ffmpeg;
            _callback = callback;
        }

        //==ConnectToService============================================================================================
        public bool ConnectToService(EndpointAddress address)
        {
            _logger.Info("ConnectToService: " + address.Uri);
            // Stops the reader and the stream on the old channel before the factory that made it
            // is aborted.
            _CloseSource();
            _factory?.Abort();

            // No transport security; sizes just under Int32.MaxValue let video packets far beyond
            // the default 64 KB message limit through.
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = Int32.MaxValue - 1,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue - 1 }
            };
            // A callback needs a duplex factory so the service can call back over the same
            // connection; without one a plain factory is used.
            var factory = _callback != null
                ? new DuplexChannelFactory<I>(new InstanceContext(_callback), binding, address)
                : new ChannelFactory<I>(binding, address);
            _factory = factory;
            _videoClient = factory.CreateChannel();
            // Returns true or throws: creating the factory and channel opens nothing, so
            // connection failures appear on the first service call.
            return true;
        }

        //==Audio=======================================================================================================
        public void EnableAudio(bool enable)
        {
            _videoClient?.EnableAudio(enable);
            _ffmpeg.EnableAudio(enable);
        }

        public bool IsAudio()
        {
            return _videoClient != null && _videoClient.IsAudio();
        }

        public bool GetAudioFormat(ref int rate, ref int bits, ref int channels)
        {
            return _videoClient != null && _videoClient.GetAudioFormat(ref rate, ref bits, ref channels);
        }

        //==Start/Stop==================================================================================================
        protected void _Start()
        {
            _logger.Info("_Start");
            lock (this)
            {
                _running = true;
                // Only a thread that never ran is started, since Start on a started Thread throws;
                // after _Stop the reference is null, so _PrepareReading or Continue must create a
                // new thread first.
                if (_remoteVideoThread != null && _remoteVideoThread.ThreadState == ThreadState.Unstarted)
                    _remoteVideoThread.Start();
            }
        }

        protected void _Stop()
        {
            _logger.Info("_Stop");
            Thread thread;
            lock (this)
            {
                _running = false;
                // The thread is taken out under the lock and joined outside it, so other lock
                // users are not held while the reader finishes its current ReadVideoPacket call.
                thread = _remoteVideoThread;
                _remoteVideoThread = null;
            }
            // Skipping the join on the reader's own thread keeps it from waiting on itself, e.g.
            // when a VideoStreamError handler calls Stop.
            if (thread != null && thread.IsAlive && thread != Thread.CurrentThread)
                thread.Join();
        }

        protected bool _IsReady()
        {
            return _videoClient != null;
        }

        /// <summary>
        /// Once the service streams: the decoder starts, the sizes come from the service and the
        /// reader thread is prepared (Start runs it). Call under the lock.
        /// </summary>
        protected void _PrepareReading(ref int orgWidth, ref int orgHeight, ref int renderWidth, ref int renderHeight)
        {
            _ffmpeg.DecodeVideo(0);
            orgWidth = _videoClient.Width();
            orgHeight = _videoClient.Height();
            renderWidth = _videoClient.RenderWidth();
            renderHeight = _videoClient.RenderHeight();
            _remoteVideoThread = new Thread(_ReadVideoStream) { Name = "ReadVideoStreamThread" };
        }

        /// <summary>
        /// Stops reading and streaming and drops the channel; the channel factory stays open.
        /// </summary>
        protected void _CloseSource()
        {
            _logger.Info("_CloseSource");
            // The reader is stopped first so it no longer calls the channel while the channel is
            // shut down and cleared.
            _Stop();
            lock (this)
            {
                // A failing StopStreamingVideo is only logged, so the channel reference is still
                // dropped.
                try
                {
                    _videoClient?.StopStreamingVideo();
                }
                catch (Exception e)
                {
                    _logger.Error("Error in _CloseSource: ", e);
                }
                _videoClient = null;
            }
        }

        /// <summary>
        /// Keeps the channel, so the same connection opens the next file.
        /// </summary>
        public void CloseSource()
        {
            // _CloseSource nulls the field; restoring it keeps the same channel for the next
            // OpenSource, though its stream has been stopped.
            var client = _videoClient;
            _CloseSource();
            _videoClient = client;
        }

        public void SetChannel<T>(T channel) where T : class, IVideoService
        {
            _videoClient = (I)(IVideoService)channel;
        }

        //==_ReadVideoStream============================================================================================
        protected void _ReadVideoStream()
        {
            _logger.Info("_ReadVideoStream");
            try
            {
                while (_running)
                {
                    // The field is read on every pass, so it must stay set while _running is true;
                    // _CloseSource joins the reader before clearing it.
                    byte[] packet = _videoClient.ReadVideoPacket();
                    // When no packet comes back, a 10 ms sleep keeps the loop from spinning.
                    if (packet != null)
                        _ffmpeg.PushPacket(packet);
                    else
                        Thread.Sleep(10);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _ReadVideoStream: ", e);
                // Any exception ends the loop; the flag is cleared and VideoStreamError is raised
                // on the reader thread.
                _running = false;
                VideoStreamError?.Invoke(this, new VideoStreamErrorEventArgs { Exception = e });
            }
        }
    }
}
