/*
 * Keeps one remote video stream displayed. It builds a VideoEngine over an FFRemoteWrapper and a
 * RemoteVideoRecorder and connects it to the net.tcp VideoService at RemoteAcquireServiceHost and
 * the given port. After ConnectVideo, a one-second keep-alive timer rebuilds the whole engine and
 * reconnects on every tick where IsConnectedToVideoStream is false. Stream, decode and frame
 * errors only clear that flag, and the next tick does the recovery. _attempts counts failures, and
 * once a limit is reached, keep-alive and the engine are stopped. _lockThread serializes ticks,
 * stopping and engine disposal, and Dispose stops the timer and tears the engine down on a
 * background task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using ralvaTra.Localization;

using log4net;

using Toolbox.FFWrapperCLI;
using Toolbox.Utils;
using Toolbox.VideoControl;
using Timer = System.Timers.Timer;

namespace ralvaTra.Acquire.ViewModels
{
    public class VideoView : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// A null URI makes the view disabled, and ConnectVideo then does nothing.
        /// </summary>
        private readonly string _uri;
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(VideoView));

        /// <summary>
        /// Read on every connection attempt, so a change takes effect at the next stream rebuild.
        /// </summary>
        public string RemoteAcquireServiceHost { get; set; } = "localhost";
        private readonly int _port;
        /// <summary>
        /// Volatile because timer ticks and the disposal task read it on other threads.
        /// </summary>
        private volatile bool _disposed;

        public string CameraUrl
        {
            get
            {
                return _uri;
            }
        }
        private bool _isConnectedToVideoStream;
        /// <summary>
        /// Cleared by DisconnectVideo, _StopVideo and Dispose. A tick checks it before and after
        /// doing its work, and a tick that finds it false leaves the timer stopped.
        /// </summary>
        private volatile bool _keepAlive;
        private Timer _keepAliveTimer;
        private readonly object _lockThread = new object();
        protected FFRemoteWrapper _ffWrap;
        private RemoteVideoRecorder<Toolbox.VideoService.IVideoRecorderService> _remoteClient;
        protected VideoEngine _engine;
        /// <summary>
        /// The last volume set through VideoVolume. It is reapplied after every stream restart.
        /// </summary>
        private double _lastVideoVolume;
        /// <summary>
        /// The volume saved when sound is muted, used when sound is turned back on.
        /// </summary>
        private double _lastVolumeValue;
        /// <summary>
        /// Set while a tick runs, so a tick that overlaps a running one returns at once.
        /// </summary>
        private volatile bool _isInKeepAlive;
        /// <summary>
        /// Failure counter shared by frame errors and start errors. It goes back to 0 after each
        /// start that throws no exception.
        /// </summary>
        private int _attempts = 0;

        public VideoView(int port, string uri = null)
        {
            _uri = uri;
            Enabled = uri != null;
            _port = port;
            IsConnectedToVideoStream = false;
        }

        /// <summary>
        /// Always tears the previous engine down first, so every restart gets a fresh wrapper,
        /// client and engine. The wrapper is named from the port; port 9000, for example, gives
        /// "Acquire.9000". The event subscriptions made here are removed in _DisposeEngine.
        /// </summary>
        protected virtual void _PrepareEngine(int port)
        {
            _logger.Info("_PrepareEngine: " + port);

            _DisposeEngine();

            _ffWrap = new FFRemoteWrapper("Acquire." + port);
            _remoteClient = new Toolbox.VideoControl.RemoteVideoRecorder<Toolbox.VideoService.IVideoRecorderService>(_ffWrap, null);
            _remoteClient.VideoStreamError += _RemoteClientVideoStreamError;

            VideoOutOfBoundsParams oofParams = new VideoOutOfBoundsParams();
            oofParams.noVideoText = Strings.NoVideoMessage;
            oofParams.notRecordingText = Strings.NOTRECORDINGStringBig;
            oofParams.connectingText = Strings.CameraSwitchInformationString;

            _engine = new VideoEngine(_ffWrap, _remoteClient, oofParams);
            _engine.VideoImageFeed.DecodeError += _DecodeError;
        }

        /// <summary>
        /// Each teardown step has its own try block, so a failure in one step does not skip the
        /// others. The fields are nulled afterwards, and VideoImageFeed is raised so bindings see
        /// null.
        /// </summary>
        protected void _DisposeEngine()
        {
            _logger.Info("_DisposeEngine");

            try
            {
                if (_engine != null)
                {
                    _engine.VideoImageFeed.DecodeError -= _DecodeError;
                    _engine.Stop();
                    _engine.Dispose();
                }
            }
            catch { }

            try
            {
                if (_remoteClient != null)
                {
                    _remoteClient.VideoStreamError -= _RemoteClientVideoStreamError;
                }
            }
            catch { }

            try
            {
                if (_ffWrap != null)
                {
                    _ffWrap.Dispose();
                }
            }
            catch { }
            
            _engine = null;
            _remoteClient = null;
            _ffWrap = null;
            _SendPropertyChanged("VideoImageFeed");
        }

        public bool Enabled { get; private set; }

        /// <summary>
        /// The setter is called from timer, task and error-event threads. For that reason the
        /// command requery is posted to the application dispatcher instead of running inline, and
        /// it is skipped when no Application exists.
        /// </summary>
        public bool IsConnectedToVideoStream
        {
            get { return _isConnectedToVideoStream; }
            set
            {
                _isConnectedToVideoStream = value;
                _SendPropertyChanged("IsConnectedToVideoStream");

                Action action = () =>
                {
                    try
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                };

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(action);
                }
            }
        }

        /// <summary>
        /// Returns null while no engine exists, for example before the first successful tick or
        /// after teardown.
        /// </summary>
        public VideoImageFeed VideoImageFeed
        {
            get
            {
                try
                {
                    if (_engine != null)
                    {
                        return _engine.VideoImageFeed;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Only arms the keep-alive timer. The first connection attempt happens on the first tick,
        /// about one second later.
        /// </summary>
        public void ConnectVideo()
        {
            _logger.Info("ConnectVideo");

            if (!Enabled)
            {
                _logger.Info("ConnectVideo - disabled");
                return;
            }

            _KeepAlive();
        }

        public override void Dispose()
        {
            _logger.Info("Dispose VV");
            _logger.Debug(Environment.StackTrace);

            // Let the timer know that we don't need the video stream any more.
            _StopKeepAlive();           

            // Disposing VideoEngine and so on causes a Thread-Deadlock, a lot of "Thread is being aborted". CPU will start to hit 100%.
            _DisposeVideoEngineAsync();

            // Set after the disposal task is queued. That task waits on _lockThread, so a tick
            // that is already running finishes before the engine is torn down.
            _disposed = true;

            base.Dispose();
        }

        private Task _DisposeVideoEngineAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    lock (_lockThread)
                    {
                        _DisposeEngine();
                    }
                }
                catch { }
            });
        }

        private void _StopKeepAlive()
        {
            _keepAlive = false;

            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Stop();
                _keepAliveTimer.Dispose();
                _keepAliveTimer = null;
            }
        }

        /// <summary>
        /// If no feed exists yet, a background task checks every 250 ms, up to 10 times (about 2.5
        /// s). It applies the value once a feed appears and drops it if none does.
        /// </summary>
        public void SetNotRecordingOverlayMessage(bool value)
        {
            if (VideoImageFeed != null)
            {
                VideoImageFeed.SetNotRecordingOverlayMessage(value);
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    for (int i = 0; i < 10; i++)
                    {
                        Thread.Sleep(250);

                        if (VideoImageFeed != null)
                        {
                            VideoImageFeed.SetNotRecordingOverlayMessage(value);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg = "Problem with setting the boolean variable which controls the not recording video overlay message";
                    _logger.Error(msg + ": ", ex);
                }
            });
        }

        public int GetPort()
        {
            return _port;
        }
        /// <summary>
        /// Stops the timer and the engine but keeps the engine objects. A later ConnectVideo
        /// re-arms the timer, and because the flag is false, the next tick rebuilds the stream.
        /// </summary>
        internal void DisconnectVideo()
        {
            _logger.Info("DisconnectVideo");
            _keepAlive = false;
            _StopVideo();

        }

        protected virtual void _ConnectVideoStream(int port)
        {
            string uri = string.Format("net.tcp://{0}:{1}/VideoService/",RemoteAcquireServiceHost, port);
            
            _logger.Info("_ConnectVideoStream: " + uri);

            if (_engine.PrepareVideoDisplay(uri))
            {
                _engine.Start();
                IsConnectedToVideoStream = true;
            }
            _SendPropertyChanged("VideoImageFeed");
        }

        public double VideoVolume
        {
            get
            {
                // Reads 0 while no engine exists, so IsSoundOn is false in that state.
                return _engine?.GetVolume() ?? 0;
            }
            set
            {
                // Without an engine the value is neither applied nor remembered.
                if (_engine == null)
                {
                    return;
                }

                _engine.SetVolume(value);
                _lastVideoVolume = value;

                _SendPropertyChanged("VideoVolume");
                _SendPropertyChanged("IsSoundOn");
            }
        }

        /// <summary>
        /// Example: at volume 0.8, turning sound off saves 0.8 and sets 0, and turning it on
        /// restores 0.8. If the saved value is 0, turning sound on uses 0.5.
        /// </summary>
        public bool IsSoundOn
        {
            get
            {
                return VideoVolume != 0;
            }
            set
            {
                if (!value)
                {
                    _lastVolumeValue = VideoVolume;
                    VideoVolume = 0;
                    return;
                }

                VideoVolume = _lastVolumeValue > 0 ? _lastVolumeValue : 0.5;
            }
        }

        /// <summary>
        /// The timer is created once and then restarted on each call. After Dispose the call does
        /// nothing.
        /// </summary>
        private void _KeepAlive()
        {
            lock (_lockThread)
            {
                if (_disposed)
                {
                    return;
                }

                _keepAlive = true;

                if (_keepAliveTimer == null)
                {
                    _keepAliveTimer = new Timer(1000) { AutoReset = true };
                    _keepAliveTimer.Elapsed += _KeepAliveTimerElapsed;
                }

                _keepAliveTimer.Start();
            }
        }

        /// <summary>
        /// The timer is stopped at the start of each tick because a stream rebuild can take longer
        /// than the one-second interval. It is started again at the end only if keep-alive is still
        /// wanted, so any early return leaves it stopped.
        /// </summary>
        private void _KeepAliveTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ((Timer)sender).Stop();

                if (_isInKeepAlive)
                {
                    return;
                }

                _isInKeepAlive = true;

                lock (_lockThread)
                {
                    if (!_keepAlive || _disposed)
                    {
                        return;
                    }

                    // May clear the connection flag first, and in that case the stream is rebuilt
                    // on this same tick.
                    _RemoteControlCondition();

                    if (!IsConnectedToVideoStream)
                    {
                        _StartVideo();
                    }

                    // Checked again because _StartVideo can reach _StopVideo through
                    // _CheckAttempts, which clears _keepAlive.
                    if (!_keepAlive || _disposed)
                    {
                        return;
                    }

                    ((Timer)sender).Start();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                _isInKeepAlive = false;
            }
        }

        /// <summary>
        /// Only marks the stream as down. The next keep-alive tick rebuilds it.
        /// </summary>
        private void _RemoteClientVideoStreamError(object sender, Toolbox.VideoService.VideoStreamErrorEventArgs e)
        {
            _logger.Error("_RemoteClientVideoStreamError", e.Exception);
            IsConnectedToVideoStream = false;
        }

        /// <summary>
        /// Handled the same way as a stream error: the flag is cleared, and recovery is left to the
        /// next tick.
        /// </summary>
        private void _DecodeError(object sender, VideoImageFeed.FFExceptionEventArgs e)
        {
            _logger.Error("_DecodeError", e.Exc);
            IsConnectedToVideoStream = false;
        }

        /// <summary>
        /// A frame error counts toward a limit of 7. For example, the seventh count without an
        /// exception-free start in between stops the video and keep-alive.
        /// </summary>
        public void FrameError()
        {
            _logger.Error("VV::FrameError");

            IsConnectedToVideoStream = false;

            _CheckAttempts(7);
        }

        /// <summary>
        /// The steps run in a fixed order: build a fresh engine, clear the flag, connect, then
        /// reapply the remembered volume. _lastVideoVolume starts at 0, so the first stream plays
        /// silent until a volume is set. The counter is reset whenever nothing throws, even if
        /// PrepareVideoDisplay reported failure.
        /// </summary>
        private void _StartVideo()
        {
            _logger.Info("VV::_StartVideo");

            try
            {
                _PrepareEngine(_port);
                IsConnectedToVideoStream = false;

                _ConnectVideoStream(_port);
                VideoVolume = _lastVideoVolume;
                Interlocked.Exchange(ref _attempts, 0);
            }
            catch (Exception ex)
            {
                _logger.Error("Error starting video", ex);

                IsConnectedToVideoStream = false;
                // Start exceptions allow up to 35 counts before giving up. They share the counter
                // with frame errors.
                _CheckAttempts(35);
            }
        }

        /// <summary>
        /// Example: with limit 35 and the counter at 34, this failure makes it 35 and stops the
        /// video. The counter itself is not reset here.
        /// </summary>
        private void _CheckAttempts(int attempts)
        {
            Interlocked.Increment(ref _attempts);

            if (_attempts >= attempts)
            {
                _logger.Error("Video exhausted. Giving up.");
                _StopVideo();
            }
        }

        /// <summary>
        /// Takes _lockThread even when called from inside a tick that already holds it; Monitor
        /// locks are re-entrant, so this does not block. The engine is stopped but not disposed,
        /// and after Dispose the call does nothing.
        /// </summary>
        private void _StopVideo()
        {
            _logger.Info("VV::_StopVideo");

            lock (_lockThread)
            {
                if (_disposed)
                {
                    return;
                }

                _keepAlive = false;

                if (_keepAliveTimer != null)
                {
                    _keepAliveTimer.Stop();
                }

                if (_engine != null)
                {
                    _engine.Stop();
                }

                IsConnectedToVideoStream = false;
            }
        }

        private void _RemoteControlCondition()
        {
            // Applies only to the RemoteControlVideoView subclass. While its video control is
            // inactive, the flag is cleared on every tick.
            RemoteControlVideoView temp = this as RemoteControlVideoView;

            if (temp != null && !temp.IsVideoControlActive)
            {
                IsConnectedToVideoStream = false;
            }
        }
    }
}
