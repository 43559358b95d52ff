/*
 * Wraps one IVideoPlayer and republishes its events as URL-carrying events and property-change
 * notifications. The constructor subscribes to the player's buffering, open, failure, end and
 * playback events. Open, Play and Seek reset the VideoEnded and IsVideoOpened flags and stop and
 * reopen the player when the URL changes or the video has ended. IsVideoOpened turns true only
 * when the player later raises MediaOpened. After Dispose the player reference is null, and the
 * null-checked getters return fixed fallbacks. The class also implements IVideoPlayer itself, but
 * most of those interface members throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Windows;
using Toolbox.Utils;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels.Video
{
    /// <summary>
    /// Simple controller of video viewmodels
    /// </summary>
    public class SimpleVideoController : NotifyPropertyChanged, IVideoPlayer
    {
        // Members
        private IVideoPlayer _videoPlayer;

        // Fields
        private string _errorString;
        /// <summary>
        /// Indicator for video state
        /// </summary>
        public string ErrorString
        {
            get
            {
                return _errorString;
            }
            set
            {
                // The only writer in this class is the media failure handler; a change
                // notification is raised on every set, even for the same text.
                _errorString = value;
                _SendPropertyChanged("ErrorString");
            }
        }

        /// <summary>
        /// Set from the player's buffering events; it decides whether BufferingProgress reports the
        /// player's figure or a full 100.
        /// </summary>
        private bool _isBuffering;
        public bool IsBuffering
        {
            get { return _isBuffering; }
            private set
            {
                _isBuffering = value;
                _SendPropertyChanged("IsBuffering");
            }
        }
        /// <summary>
        /// Set when the player reports the end of the media and cleared on reopen. It raises no
        /// change notification, so readers must query it.
        /// </summary>
        private bool _videoEnded;
        public bool VideoEnded
        {
            get { return _videoEnded; }
            private set
            {
                _videoEnded = value;
            }
        }

        // Properties
        /// <summary>
        /// Propagator of speed property 
        /// </summary>
        public double RealPlaySpeed
        {
            get
            {
                // Falls back to normal speed, 1.0, when there is no player.
                return _videoPlayer != null ? _videoPlayer.Speed : 1.0;
            }
        }

        // Properties
        /// <summary>
        /// Position of the video
        /// </summary>
        public TimeSpan VideoPosition
        {
            get
            {
                // Falls back to zero when there is no player.
                return _videoPlayer != null ? _videoPlayer.Position : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Propagator of videoplayer.Isplaying 
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _videoPlayer.IsPlaying;
            }
        }
        /// <summary>
        /// Propagator of videoplayer.Buffering
        /// </summary>
        public double BufferingProgress
        {

            get
            {
                if (_videoPlayer == null)
                    return 0;
                
                // When not buffering the result is always 100; while buffering, a player value of
                // 0.25 reports 25.
                return !_isBuffering ? 100.0 : _videoPlayer.BufferingProgress*100.0;
            }
        }
        /// <summary>
        /// Propagator of DownloadProgress 
        /// </summary>
        public double DownloadProgress
        {
            get
            {
                // Passed through unscaled, unlike BufferingProgress.
                return _videoPlayer != null ? _videoPlayer.DownloadProgress : 0.0;
            }
        }
        /// <summary>
        /// Propagator of VideoVolume
        /// </summary>
        public double VideoVolume
        {
            get
            {
                // Falls back to 0.5 when there is no player.
                return _videoPlayer != null ? _videoPlayer.Volume : 0.5;
            }
            set
            {
                // Without a player the value is dropped and no notification is raised.
                if (_videoPlayer != null)
                {
                    _videoPlayer.Volume = value;
                    _SendPropertyChanged("VideoVolume");
                    // IsSoundOn is derived from the volume, so it is notified together with it.
                    _SendPropertyChanged("IsSoundOn");
                }
            }
        }

        public bool IsSoundOn
        {
            // Only a volume of exactly zero counts as muted; without a player the 0.5 fallback
            // reads as sound on.
            get { return VideoVolume != 0; }
        }

        /// <summary>
        /// Propagator of PlaySpeed 
        /// </summary>
        public double PlaySpeed
        {
            get
            {
                return _videoPlayer != null ? _videoPlayer.Speed : 1.0;
            }
            set
            {
                // Without a player the speed is dropped, as with the volume.
                if (_videoPlayer != null)
                {
                    _videoPlayer.Speed = value;
                    _SendPropertyChanged("PlaySpeed");
                }
            }
        }

        /// <summary>
        /// Set true only by the MediaOpened handler, and set false whenever the player is stopped
        /// for a reopen.
        /// </summary>
        public bool IsVideoOpened { get; private set; }

        /// <summary>
        /// Each of these three events passes the player's current URL.
        /// </summary>
        public event Action<string> VideoFilePlaybackStarted;
        public event Action<string> VideoFileOpened;
        public event Action<string> VideoFileEnded;

        /// <summary>
        /// Constructor of SimpleVideoController
        /// Subscribes to events of the IVideoPlayer. 
        /// </summary>
        /// <param name="videoPlayer"></param>
        public SimpleVideoController(IVideoPlayer videoPlayer)
        {
            // The player must not be null, because the subscriptions below dereference it.
            _videoPlayer = videoPlayer;

            // These six subscriptions are the only link from the player to this controller's flags
            // and events.
            _videoPlayer.BufferingEnded += _OnBufferingEnded;
            _videoPlayer.BufferingStarted += _VideoPlayerBufferingStarted;
            _videoPlayer.MediaOpened += _VideoPlayerMediaOpened;
            _videoPlayer.MediaFailed += _VideoPlayerMediaFailed;
            _videoPlayer.MediaEnded += _VideoPlayerMediaEnded;
            _videoPlayer.PlaybackStarted += _VideoPlayerPlaybackStarted;
        }

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (SimpleVideoController));

        #region Public Methods

        /// <summary>
        /// Opens a video file on the Video Player Media
        /// </summary>
        /// <param name="videoUrl"></param>
        public bool Open(string videoUrl)
        {
            // For the same URL nothing is reopened; the opened event is raised again only if the
            // media is already open, and true is returned either way.
            if (_videoPlayer.CurrentUrl == videoUrl)
            {
                if (IsVideoOpened)
                    _SendVideoFileOpened();
                return true;
            }

            _logger.Info("Changing from: " + _videoPlayer.CurrentUrl + " to " + videoUrl);

            // The flags are cleared before the reopen so that the later MediaOpened marks the new
            // file, not the old one, as opened.
            VideoEnded = false;
            IsVideoOpened = false;
            _videoPlayer.Stop();
            // The result comes from the player's Open; the file counts as opened only once
            // MediaOpened arrives.
            return _videoPlayer.Open(videoUrl);
        }

        /// <summary>
        /// Seeks the video to the given position, reopening it if it has ended
        /// </summary>
        public void Seek(TimeSpan videoPosition)
        {
            // Seeking after the end stops and reopens the same URL first, resetting both flags, so
            // the position applies to freshly opened media.
            if (VideoEnded)
            {
                VideoEnded = false;
                IsVideoOpened = false;
                _videoPlayer.Stop();
                _videoPlayer.Open(_videoPlayer.CurrentUrl);
            }
            
            // The position is set right away, even if a reopen above has not yet raised
            // MediaOpened.
            _videoPlayer.Position = videoPosition;
        }

        /// <summary>
        /// Plays video file.
        /// </summary>
        /// <param name="videoUrl"></param>
        /// <param name="pos"></param>
        public void Play(string videoUrl, TimeSpan? pos)
        {
            // A different URL triggers the same reset and reopen as Open, but the result of Open
            // is not checked before playing.
            if (_videoPlayer.CurrentUrl != videoUrl)
            {
                VideoEnded = false;
                IsVideoOpened = false;
                _videoPlayer.Stop();
                _videoPlayer.Open(videoUrl);
                
            }
            _videoPlayer.Play(pos);
        }

        /// <summary>
        /// Pauses the video.
        /// </summary>
        public void Pause()
        {
            _videoPlayer.Pause();
        }

        /// <summary>
        /// Stops the video from playing.
        /// </summary>
        public void Stop()
        {
            _videoPlayer.Stop();
        }

        /// <summary>
        /// Sets the player forwards or backwards frames
        /// </summary>
        /// <param name="units">+1 forwards or -1 backwards.</param>
        /// <returns><see langword="true"/> if the movement was possible, <see langword="false"/> otherwise.</returns>
        public bool Step(int units)
        {
            // Math.Sign reduces any count to -1, 0 or +1 before the cast, so 5 and 1 both step
            // once forward; the player's result is returned.
            return _videoPlayer.Step((StepDirection)Math.Sign(units));
        }
        #endregion

        #region Notify? eventhandlers

        /// <summary>
        /// First receiver of the Buffering ended event.
        /// Propagator of buffering false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void _OnBufferingEnded(object sender, System.Windows.RoutedEventArgs e)
        {

            
                // The property setter raises IsBuffering's notification; BufferingProgress
                // switches back to reporting 100.
                IsBuffering = false;

        }

        /// <summary>
        /// First receiver of the Buffering started event.
        /// Propagator of buffering true
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _VideoPlayerBufferingStarted(object sender, RoutedEventArgs e)
        {
           
                // From here BufferingProgress reports the player's own fraction, scaled to
                // percent.
                IsBuffering = true;
     
        }

        /// <summary>
        /// First receiver of the VideoFileEnded event.
        /// Propagator of VideoFileEnd 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _VideoPlayerMediaEnded(object sender, RoutedEventArgs e)
        {
            // The flag is set before subscribers are called, so they and a later Seek see the
            // video as ended.
            VideoEnded = true;

            if(VideoFileEnded != null)
                VideoFileEnded(_videoPlayer.CurrentUrl);
        }

        /// <summary>
        /// Clears the subscriptions and disposes the video player
        /// </summary>
        public override void Dispose()
        {
            // Subscriber lists are cleared before the player is disposed, so nothing is forwarded
            // during or after disposal.
            VideoFileEnded = null;
            VideoFileOpened = null;
            VideoFilePlaybackStarted = null;
            IsVisibleChanged = null;

            if (_videoPlayer != null)
            {
                // The player reference is cleared afterwards, and null-checked getters then return
                // their fallbacks.
                _videoPlayer.Dispose();
                _videoPlayer = null;
            }
        }

        #endregion Notify* eventhandlers
        #region Private Event Handlers
        /// <summary>
        /// Errorhandler method for the videoplayer 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _VideoPlayerMediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            try
            {
                // The message is kept only if it is non-empty, but the exception is always logged;
                // a null ErrorException throws here and is logged by the catch below.
                if (!String.IsNullOrEmpty(e.ErrorException.Message))
                {
                    ErrorString = e.ErrorException.Message;
                }
                _logger.Error(e.ErrorException);              
                
            }
            catch (Exception exception)
            {
                _logger.Error(exception);              
                
            }
            


        }

        /// <summary>
        /// First receiver of VideoFileOpened
        /// propagator of VideoFileOpened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _VideoPlayerMediaOpened(object sender, RoutedEventArgs e)
        {
            // Forward!
            IsVideoOpened = true;
            // IsVideoOpened is set first, so subscribers to the opened event already see it as
            // true.
            _SendVideoFileOpened();
        }

        /// <summary>
        /// Propagator of VideoPlaybackStarted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void _VideoPlayerPlaybackStarted(object sender, EventArgs eventArgs)
        {
            // Playback start is the only event forwarded asynchronously.
            _SendPlaybackStarted();
        }

        private void _SendPlaybackStarted()
        {
            // The event is queued on the application dispatcher, so subscribers run on the UI
            // thread after this handler returns.
            if (VideoFilePlaybackStarted != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The handler and player are re-read when the queued call runs, because
                    // Dispose may have cleared them in the meantime.
                    var handler = VideoFilePlaybackStarted;
                    if (handler != null && _videoPlayer != null)
                        handler(_videoPlayer.CurrentUrl);
                }));
        }

        private void _SendVideoFileOpened()
        {
            // Raised synchronously on the calling thread, from either MediaOpened or a repeated
            // Open of the same URL.
            if (VideoFileOpened != null)
                VideoFileOpened(_videoPlayer.CurrentUrl);
        }

        #endregion Private eventhandlers

        #region IVideoPlayer

        /// <summary>
        /// The interface Play keeps the current URL and does nothing once the player is gone.
        /// </summary>
        public void Play(TimeSpan? pos)
        {
            if (_videoPlayer == null)
                return;
            _videoPlayer.Play(pos);
        }

        public bool Step(StepDirection direction)
        {
            // Frame stepping goes through Step(int) instead; this interface overload is not
            // supported.
            throw new NotSupportedException();
        }

        public double Speed
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public System.Windows.Size? VideoSizeXY
        {
            get
            {
                // Returns null when there is no player.
                return _videoPlayer != null ? _videoPlayer.VideoSizeXY : (System.Windows.Size?)null;
            }
        }

        public bool IsVisible
        {
            get { throw new NotSupportedException(); }
        }

        public string CurrentUrl
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                // Only the setter is forwarded to the player; reading the URL through this
                // interface throws.
                _videoPlayer.CurrentUrl = value;
            }
        }

        public TimeSpan Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public TimeSpan Duration
        {
            get { throw new NotSupportedException(); }
        }

        public TimeSpan StepSize
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public double Volume
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// These events are declared to satisfy the interface; forwarding to this class's users
        /// goes through the string events above.
        /// </summary>
        public event RoutedEventHandler BufferingEnded;
        public event RoutedEventHandler BufferingStarted;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler MediaOpened;
        public event EventHandler IsVisibleChanged;
        public event EventHandler<Toolbox.Utils.CustomEventArgs.MessageEventArgs> PlayerError;

        /// <summary>
        /// Eventhandling when playbackstarted
        /// </summary>
        public event EventHandler PlaybackStarted;

        #endregion IVideoPlayer
    }
}
