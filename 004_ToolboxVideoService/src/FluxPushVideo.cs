/*
 * Relays video packets to a remote flux video service over WCF. Each connect method closes any
 * previous session, opens the remote channels, copies the source's frame size and audio format to
 * the flux service, then starts a background thread that pulls packets and pushes them on. The
 * RTSP path reads packets from a client of the ffmpeg wrapper; the USB path reads them from a
 * second remote video service. The worker polls AreClients every 2 seconds until a listener
 * exists, forwards packets, and goes back to polling when PushPacket returns false. Fields are
 * shared between callers and the worker under lock(this), and a channel fault or loop exception
 * tears everything down and raises VideoStreamError.
 */
using System;
using System.ServiceModel;
using System.Threading;

using log4net;

using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoService
{
    public class FluxPushVideo
    {
        protected ILog _logger;

        private FFFileServerWrapper _ffmpeg = null;
        /// <summary>
        /// Loop flag the worker reads without the lock; cleared by _StopThread and by a channel
        /// fault to end the loop.
        /// </summary>
        protected bool _running;
        /// <summary>
        /// Set by the connect methods, and nulled by _StopThread and by the worker itself when it
        /// fails.
        /// </summary>
        protected Thread _fluxVideoThread;
        protected IFluxVideoService _fluxVideoService;
        /// <summary>
        /// The flux channel factory, kept so _CloseSource can close it.
        /// </summary>
        protected ICommunicationObject _service;
        protected bool _isUsb;
        protected IVideoService _videoSourceService;
        /// <summary>
        /// The factory behind _videoSourceService, closed separately from the channel's own
        /// Cleanup.
        /// </summary>
        protected ICommunicationObject _videoService;

        /// <summary>
        /// Raised only after teardown, on the worker thread or on the thread reporting the channel
        /// fault.
        /// </summary>
        public event EventHandler<VideoStreamErrorEventArgs> VideoStreamError;

        public FluxPushVideo( FFFileServerWrapper ffmpeg )
        {
            // The hash code in the logger name tells the log lines of several instances apart.
            _logger = LogManager.GetLogger( $"FluxPushVideo ({GetHashCode()})" );
            _ffmpeg = ffmpeg;
        }

        /// <summary>
        /// Stops and joins the worker, closes the ffmpeg source, then closes the factories under
        /// the lock. Each close step catches and logs its own exception, so one failed close does
        /// not stop the rest. The inner _StopThread in _StopVideo finds the thread field already
        /// null and returns at once.
        /// </summary>
        protected void _CloseSource()
        {
            _logger.Info( "_CloseSource" );
            _StopThread();
            _StopVideo();
            lock ( this )
            {
                try
                {
                    if ( _service != null )
                    {
                        _logger.Info( "Closing service" );
                        _service.Close();
                    }
                }
                catch ( Exception exp )
                {
                    _logger.Error( "Service.Close() in CloseSource: ", exp );
                }
                try
                {
                    if ( _videoSourceService != null )
                    {
                        _videoSourceService.Cleanup();
                        _videoSourceService = null;
                    }

                    if ( _videoService != null )
                    {
                        _logger.Info( "Closing Video service" );

                        // The fault handler is removed first, so a fault while closing cannot
                        // re-enter _CloseSource through CommunicationFaultedAsync.
                        _videoService.Faulted -= CommunicationFaultedAsync;
                        _videoService.Close();
                    }

                    _videoService = null;
                }
                catch ( Exception exp )
                {
                    _logger.Error( exp );
                }

                // Outside both try blocks, so these references are dropped even when a close call
                // threw, and IsConnected then reports false.
                _service = null;
                _fluxVideoService = null;
            }
        }

        protected void _StopVideo()
        {
            _logger.Info( "_StopVideo" );
            _StopThread();
            lock ( this )
            {
                _ffmpeg?.CloseSource();
            }
        }

        /// <summary>
        /// The flag and the thread reference are taken under the lock, but the join happens outside
        /// it. The worker takes the same lock on every iteration, so joining while holding it would
        /// deadlock. The wait is capped at 20 seconds; after that the method returns even if the
        /// worker is still running.
        /// </summary>
        protected void _StopThread()
        {
            _logger.Info( "_StopThread" );
            Thread thread = null;
            lock ( this )
            {
                _running = false;
                // A thread that has already exited is not joined.
                if ( _fluxVideoThread != null && _fluxVideoThread.IsAlive )
                {
                    thread = _fluxVideoThread;
                }
                _fluxVideoThread = null;
            }
            if ( thread != null )
            {
                _logger.Info( "Joining flux video thread" );
                thread.Join( 20000 );
                _logger.Info( "Stopped waiting for video thread" );
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single fault subscription when the same
        /// factory is passed again. The factory, not the channel, is stored for closing.
        /// </summary>
        protected IFluxVideoService _OpenRemoteService( ChannelFactory<IFluxVideoService> factory )
        {
            factory.Faulted -= CommunicationFaultedAsync;
            factory.Faulted += CommunicationFaultedAsync;
            IFluxVideoService service = factory.CreateChannel();
            _service = factory;
            return service;
        }

        /// <summary>
        /// Same as the flux overload but for the video source. It opens the factory explicitly and
        /// marks the session as USB.
        /// </summary>
        protected IVideoService _OpenRemoteService( ChannelFactory<IVideoService> factory )
        {
            factory.Faulted -= CommunicationFaultedAsync;
            factory.Faulted += CommunicationFaultedAsync;
            factory.Open();
            IVideoService service = factory.CreateChannel();
            _videoService = factory;
            _isUsb = true;
            return service;
        }

        public void SetChannel<T>( T channel)
        {
        }
        /// <summary>
        /// Shared Faulted handler for both factories. It clears the flag first so the worker loop
        /// ends, tears down, then reports the error.
        /// </summary>
        private void CommunicationFaultedAsync( Object sender, EventArgs e )
        {
            _logger.Error("CommunicationFaultedAsync");
            _running = false;
            _CloseSource();
            if (VideoStreamError != null) VideoStreamError(this, new VideoStreamErrorEventArgs { Exception = new Exception("CommunicationFaulterAsync") });
        }

        /// <summary>
        /// USB worker. Each iteration does one of three things: poll the flux service for
        /// listeners, forward one packet read from the remote source, or sleep 10 ms when no packet
        /// is ready. Flux calls run under the lock so _CloseSource cannot null the service
        /// mid-call. A null service means teardown already ran, and it is turned into an exception
        /// that leaves through the error path.
        /// </summary>
        protected void _PushUSBVideoToFlux()
        {
            _logger.Info( "_PushUSBVideoToFlux" );
            try
            {
                bool gotClients = false;
                while ( _running )
                {
                    if ( !gotClients )
                    {
                        lock ( this )
                        {
                            if ( _fluxVideoService != null )
                            {
                                gotClients = _fluxVideoService.AreClients();
                                if ( !gotClients )
                                {
                                    // Sleeping inside the lock means a concurrent _StopThread or
                                    // _CloseSource can wait up to 2 seconds to get the lock.
                                    Thread.Sleep( 2000 );
                                }
                            }
                            else
                            {
                                throw new Exception( "Flux Video Service unavailable" );
                            }
                        }
                        // Goes back to the _running check, so no packet is read until a listener
                        // exists.
                        continue;
                    }

                    byte[] nextPacket = _videoSourceService.ReadVideoPacket();
                    if ( nextPacket != null )
                    {
                        lock ( this )
                        {
                            if ( _fluxVideoService != null )
                            {
                                // False means no clients remain. The packet is dropped and the
                                // loop returns to polling.
                                if ( !_fluxVideoService.PushPacket( nextPacket ) )
                                {
                                    _logger.Info( "No clients" );
                                    gotClients = false;
                                }
                            }
                            else
                            {
                                throw new Exception( "Flux Video Service unavailable" );
                            }
                        }

                        continue;
                    }

                    Thread.Sleep( 10 );
                }
                // Reached only on a normal exit, after _running turned false.
                _videoSourceService.StopStreamingVideo();
            }
            catch ( Exception exp )
            {
                try
                {
                    _logger.Error( "Error in _PushUSBVideoToFlux: ", exp );
                    // Cleared before _CloseSource so that _StopThread does not try to join the
                    // current thread, which would block for the whole 20-second timeout.
                    _fluxVideoThread = null;
                    if ( _videoSourceService != null )
                    {
                        _videoSourceService.StopStreamingVideo();
                    }
                    _CloseSource();
                    // The outer try keeps any error from teardown or from a handler logged and
                    // inside this thread. An exception escaping a thread would end the process.
                    if ( VideoStreamError != null ) VideoStreamError( this, new VideoStreamErrorEventArgs { Exception = exp } );
                }
                catch ( Exception ex )
                {
                    _logger.Error( ex );
                }
            }
        }

        /// <summary>
        /// RTSP worker with the same polling loop. Packets come from an outgoing client this
        /// session registers with the ffmpeg wrapper; that client is removed on both the normal
        /// exit and the error exit.
        /// </summary>
        protected void _PushVideoToFlux()
        {
            _logger.Info( "_PushVideoToFlux" );
            FFOutgoingWrapper outClient = null;
            try
            {
                // If AddClient throws, outClient stays null and the catch skips RemoveClient.
                outClient = _ffmpeg.AddClient();

                bool gotClients = false;
                while ( _running )
                {
                    if ( !gotClients )
                    {
                        lock ( this )
                        {
                            if ( _fluxVideoService != null )
                            {
                                gotClients = _fluxVideoService.AreClients();
                                if ( !gotClients )
                                {
                                    Thread.Sleep( 2000 );
                                }
                            }
                            else
                            {
                                throw new Exception( "Flux Video Service unavailable" );
                            }
                        }
                        continue;
                    }

                    byte[] nextPacket = outClient.GetNextPacket();
                    if ( nextPacket != null )
                    {
                        lock ( this )
                        {
                            if ( _fluxVideoService != null )
                            {
                                if ( !_fluxVideoService.PushPacket( nextPacket ) )
                                {
                                    gotClients = false;
                                }
                            }
                            else
                            {
                                throw new Exception( "Flux Video Service unavailable" );
                            }
                        }

                        continue;
                    }

                    Thread.Sleep( 10 );
                }

                if ( outClient != null )
                {
                    _ffmpeg.RemoveClient( outClient );
                }
            }
            catch ( Exception exp )
            {
                try
                {
                    _logger.Error( "Error in _PushVideoToFlux: ", exp );
                    _fluxVideoThread = null;
                    if ( outClient != null )
                    {
                        _ffmpeg.RemoveClient( outClient );
                    }
                    outClient = null;
                    _CloseSource();
                    if ( VideoStreamError != null ) VideoStreamError( this, new VideoStreamErrorEventArgs { Exception = exp } );
                }
                catch ( Exception ex )
                {
                    _logger.Error( ex );
                }
            }
        }

        /// <summary>
        /// Only the flux factory is checked up front; a null video factory fails inside the try
        /// instead. Any failure closes the partial session and rethrows; otherwise the method
        /// returns true.
        /// </summary>
        public bool ConnectUSBStreamToFluxVideo( ChannelFactory<IFluxVideoService> channelFactory, ChannelFactory<IVideoService> videoChannelFactory )
        {
            _logger.Info( "ConnectToUSBFluxVideo" );

            if ( channelFactory == null )
            {
                const string err = "Channel not set";
                _logger.Error( err );
                throw new ArgumentException( err );
            }

            try
            {
                _CloseSource();
                lock ( this )
                {
                    _fluxVideoService = _OpenRemoteService( channelFactory );
                    _videoSourceService = _OpenRemoteService( videoChannelFactory );
                    _videoSourceService.StartStreamingVideo();

                    int width = _videoSourceService.Width();
                    int height = _videoSourceService.Height();
                    int renderWidth = _videoSourceService.RenderWidth();
                    int renderHeight = _videoSourceService.RenderHeight();

                    _fluxVideoService.SetDimensions( width, height, renderWidth, renderHeight );

                    // These defaults go in by ref and are forwarded only if GetAudioFormat returns
                    // true; otherwise SetAudioFormat is not called.
                    int sampleRate = 44100;
                    int bits = 16;
                    int channels = 2;
                    if ( _videoSourceService.GetAudioFormat( ref sampleRate, ref bits, ref channels ) )
                    {
                        _fluxVideoService.SetAudioFormat( sampleRate, bits, channels );
                    }

                    _fluxVideoThread = new Thread( _PushUSBVideoToFlux ) { Name = "FluxVideoThread" };
                    // Set before Start so the new loop does not exit at once. The thread starts
                    // while this method still holds the lock, so the worker's first flux call
                    // waits until setup finishes.
                    _running = true;
                    if ( _fluxVideoThread != null && !_fluxVideoThread.IsAlive )
                    {
                        _logger.Info( "Start flux thread" );
                        _fluxVideoThread.Start();
                    }

                    _logger.Info( $"OpenSource returned: {width}x{height} --> {renderWidth}x{renderHeight}" );
                }

                return true;
            }
            catch ( EndpointNotFoundException exp )
            {
                _CloseSource();
                _logger.Error( "Error in ConnectStreamToFluxVideo: ", exp );
                throw exp;
            }
            catch ( Exception exp )
            {
                _CloseSource();
                _logger.Error( "Error in ConnectStreamToFluxVideo: ", exp );
                throw exp;
            }
        }

        /// <summary>
        /// Same sequence as the USB connect, except that the source is the ffmpeg wrapper pointed
        /// at the rtsp string. A false return from StartEngine becomes an exception, and the frame
        /// size is read only after the engine has started.
        /// </summary>
        public bool ConnectStreamToFluxVideo( ChannelFactory<IFluxVideoService> channelFactory, string rtsp )
        {
            _logger.Info( $"ConnectToFluxVideo: rtsp={rtsp}" );

            if ( channelFactory == null )
            {
                const string err = "Channel not set";
                _logger.Error( err );
                throw new ArgumentException( err );
            }

            try
            {
                _CloseSource();
                lock ( this )
                {
                    _fluxVideoService = _OpenRemoteService( channelFactory );
                    _ffmpeg.SetSource( rtsp );
                    if ( !_ffmpeg.StartEngine() )
                    {
                        throw new Exception( "Failed to start FFEngine" );
                    }

                    int width = _ffmpeg.Width();
                    int height = _ffmpeg.Height();
                    int renderWidth = _ffmpeg.RenderWidth();
                    int renderHeight = _ffmpeg.RenderHeight();

                    _fluxVideoService.SetDimensions( width, height, renderWidth, renderHeight );

                    int sampleRate = 44100;
                    int bits = 16;
                    int channels = 2;
                    if ( _ffmpeg.GetAudioFormat( ref sampleRate, ref bits, ref channels ) )
                    {
                        _fluxVideoService.SetAudioFormat( sampleRate, bits, channels );
                    }

                    _fluxVideoThread = new Thread( _PushVideoToFlux ) { Name = "FluxVideoThread" };
                    _running = true;
                    if ( _fluxVideoThread != null && !_fluxVideoThread.IsAlive )
                    {
                        _logger.Info( "Start flux thread" );
                        _fluxVideoThread.Start();
                    }

                    _logger.Info( $"OpenSource returned: {width}x{height} --> {renderWidth}x{renderHeight}" );
                }

                return true;
            }
            catch ( EndpointNotFoundException exp )
            {
                _CloseSource();
                _logger.Error( "Error in ConnectStreamToFluxVideo: ", exp );
                throw exp;
            }
            catch ( Exception exp )
            {
                _CloseSource();
                _logger.Error( "Error in ConnectStreamToFluxVideo: ", exp );
                throw exp;
            }
        }

        public void CloseSource()
        {
            _CloseSource();
        }

        /// <summary>
        /// Because each connect method holds the lock from opening the channel to starting the
        /// thread, a caller never sees a half-built session. A failed connect leaves this false.
        /// </summary>
        public bool IsConnected()
        {
            lock ( this )
            {
                bool isConnected = _fluxVideoService != null;
                _logger.Info( $"IsConnected: {isConnected}" );
                return isConnected;
            }
        }
    }
}
