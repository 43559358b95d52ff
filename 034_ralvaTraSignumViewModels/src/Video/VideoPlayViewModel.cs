/*
 * The view model for one video stream, numbered by StreamNo. It wraps a SimpleVideoController that
 * is created when VideoPlayer is assigned, and it forwards that controller's string events as
 * VideoEventArgs events with this object as sender. Every command and property checks for a
 * missing controller and falls back to a fixed value or does nothing. StartPlay, Paused and
 * Stepping are raised only through the Send methods, so other view models can broadcast requests
 * without this class acting on them. Dispose releases the controller, clears all subscribers and
 * raises Disposed once.
 */
using System;
using System.Windows;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels.Video
{
    public class VideoPlayViewModel : SignumViewModelBase, IDisposable
    {
        /// <summary>
        /// Null until a non-null VideoPlayer is assigned, and set back to null in Dispose.
        /// </summary>
        protected SimpleVideoController _player;

        public event EventHandler<VideoEventArgs> VideoFileEnded;
        public event EventHandler<VideoEventArgs> VideoFileOpened;
        public event EventHandler<VideoEventArgs> VideoFilePlaybackStarted;

        /// <summary>
        /// Carries the URL of the file the forwarded event refers to.
        /// </summary>
        public class VideoEventArgs : EventArgs
        {
            public string VideoUrl { get; private set; }
            public VideoEventArgs(string url)
            {
                VideoUrl = url;
            }
        }

        public VideoPlayViewModel(ReaderStateManager state, PatientStateManager patientState, ushort streamNo) : base(state, patientState)
        {
            // The stream number is fixed at construction and is zero-based, as VideoHeader shows.
            StreamNo = streamNo;
        }

        public event EventHandler StartPlay;
        public event EventHandler Paused;

        /// <summary>
        /// Plays the video for the given url and position
        /// </summary>
        /// <param name="videoFileUrl"></param>
        /// <param name="position"></param>
        public virtual void Play(string videoFileUrl, TimeSpan? position = null)
        {
            // Without a controller the request is ignored.
            if (_player == null)
                return;
            _player.Play(videoFileUrl, position);
        }

        /// <summary>
        /// Pauses the video
        /// </summary>
        public void Pause()
        {
            if(_player == null)
                return;
            _player.Pause();
        }

        public void Stop()
        {
            if (_player == null)
                return;
            _player.Stop();
        }

        ushort _streamNo;
        public ushort StreamNo
        {
            get
            {
                return _streamNo;
            }
            private set
            {
                _streamNo = value;
            }
        }

        public int VideoPlayerVersion
        {
            // The constructor only accepts a ReaderStateManager, which is what makes this cast
            // valid.
            get { return ((ReaderStateManager) State).VideoPlayerVersion; }
        }

        /// <summary>
        /// Opens the video and seeks to the given position
        /// </summary>
        /// <param name="videoUrl"></param>
        /// <param name="videoPosition"></param>
        /// <returns>boolean if video was opened or not</returns>
        public bool SeekVideo(string videoUrl, TimeSpan videoPosition)
        {
            // Without a controller this reports success, so callers carry on as if the seek had
            // worked.
            if (_player == null)
                return true;
            // When the controller refuses to open the file, no seek happens. A true result can
            // mean the open is still pending, and Seek sets the position regardless.
            if (_player.Open(videoUrl) == false)
                return false;
            _player.Seek(videoPosition);
            return true;
        }


        private bool _isVideoAvailable;

        public bool IsVideoAvailable
        {
            get { return _isVideoAvailable; }
            set
            {
                // An unchanged value raises no notification.
                if (value == _isVideoAvailable)
                    return;
                _isVideoAvailable = value;
                _SendPropertyChanged("IsVideoAvailable");
            }
        }

        public string VideoHeader
        {
            // StreamNo 0 is shown as the video string followed by 1.
            get { return string.Format("{0} {1}", Strings.VideoString, (StreamNo+1)); }
        }

        public bool Step(int units)
        {
            // Returns false without a controller; otherwise the controller moves by one frame in
            // the sign's direction.
            return _player != null && _player.Step(units);
        }

        public void SendStep(int unit)
        {
			// This only announces the request to subscribers; it does not move the player.
			if(Stepping != null)
                Stepping(this, new StepEventArgs(unit));
        }

        public event EventHandler<StepEventArgs> Stepping;

		
		
		#region GetCurrentVideoPosition
		/// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
		public double RealPlaySpeed
		{
			get
			{
                if (_player == null)
                    return 0.0;
			    // The fallback here is 0.0, whereas the controller itself falls back to 1.0.
			    return _player.RealPlaySpeed;
			}
		}

		/// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
	    public TimeSpan CurrentVideoPosition
	    {
		    get
		    {
                return _player != null ? _player.VideoPosition : TimeSpan.Zero;
		    }
	    }
        #endregion

        #region IsPlaying
		/// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
        public bool VideoEnded
        {
            get
            {
                // Counts as ended when there is no controller.
                return _player == null || _player.VideoEnded;
            }
        }
        #endregion


        /// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
		public bool IsPlaying
		{
			get
			{
                return _player != null && _player.IsPlaying;
			}
		}

        /// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
	    public string ErrorString
	    {
		    get
		    {
                // Returns null without a controller; otherwise the last media error message.
                return _player == null ? null : _player.ErrorString;
		    }
	    }

        /// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
	    public double BufferingProgress
	    {
		    get
		    {
                // Returns a percentage from 0 to 100, or 0 without a controller.
                return _player == null ? 0 : _player.BufferingProgress;
		    }
	    }

        /// <summary>
        /// Datasource for VideoBarViewModel
        /// </summary>
	    public double DownloadProgress
	    {
		    get
		    {
                return _player == null ? 0 : _player.DownloadProgress;
		    }
	    }

         /// <summary>
        /// getter for play volume
        /// </summary>
        public double VideoVolume
        {
            get
            {
                // Returns 0 without a controller, so IsSoundOn then reads false.
                return _player == null ? 0 : _player.VideoVolume;
            }
            set
            {
                // Check the mediaplayer is set
                if(_player == null)
                    return;
                
                // The controller notifies its own listeners, and this view model raises the same
                // two names for bindings made against it.
                _player.VideoVolume = value;
                _SendPropertyChanged("VideoVolume");
                _SendPropertyChanged("IsSoundOn");
            }
        }
        
        public bool IsSoundOn
        {
            get { return _player != null && _player.IsSoundOn; }
            set
            {
                // Muting saves the current volume and sets it to zero; for example, muting at 0.8
                // saves 0.8, and unmuting restores it.
                if (value == false)
                {
                    _lastVolumeValue = VideoVolume;
                    VideoVolume = 0;
                }
                else
                {
                    // If the saved volume is zero, for instance when the sound was never on,
                    // unmuting uses 0.5.
                    VideoVolume = _lastVolumeValue > 0 ? _lastVolumeValue : 0.5;
                }
            }
        }

        /// <summary>
        /// Written only when muting through IsSoundOn.
        /// </summary>
        private double _lastVolumeValue;

        /// <summary>
        /// Getter for the play speed.
        /// </summary>
        public double PlaySpeed
        {
            get
            {
                return _player == null ? 0.0 : _player.PlaySpeed;
            }
            set
            {
                if (_player == null)
                    return;

                // No notification is raised here for PlaySpeed.
                _player.PlaySpeed = value;
            }
        }

        public bool IsVideoOpen
        {
            // True only after the controller has seen MediaOpened for the current file.
            get { return _player != null && _player.IsVideoOpened; }
        }

        public IVideoPlayer VideoPlayer
        {
            get
            {
                // The getter returns the wrapping controller, not the player that was assigned.
                return _player;
            }
            set
            {
                // A null value is ignored; each non-null value is wrapped in a new controller
                // whose three events are subscribed.
                if(value != null)
                {
                    _player = new SimpleVideoController(value);
                    _player.VideoFilePlaybackStarted += _VideoFilePlaybackStarted;
                    _player.VideoFileOpened += _VideoFileOpened;
                    _player.VideoFileEnded += _VideoFileEnded;
                }
            }
        }

        private void _VideoFilePlaybackStarted(string videoUrl)
        {
            if (VideoFilePlaybackStarted != null)
                VideoFilePlaybackStarted(this, new VideoEventArgs(videoUrl));
        }
        private void _VideoFileOpened(string videoUrl)
        {
            if (VideoFileOpened != null)
                VideoFileOpened(this, new VideoEventArgs(videoUrl));
        }
        private void _VideoFileEnded(string videoUrl)
        {
            if (VideoFileEnded != null)
                VideoFileEnded(this, new VideoEventArgs(videoUrl));
        }

        public event EventHandler Disposed;

        public override void Dispose()
        {
            // The base class is disposed first, then the controller, which also disposes the
            // wrapped player.
            base.Dispose();
            if(_player != null)
            {
                _player.Dispose();
                _player = null;
            }

            // All subscriber lists are cleared so that listeners are released and no further
            // events reach them.
            Paused = null;
            StartPlay = null;
            Stepping = null;
            VideoFileEnded = null;
            VideoFileOpened = null;
            VideoFilePlaybackStarted = null;

            // Disposed is raised and then cleared, so a second Dispose does not raise it again.
            if(Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
                Disposed = null;
            }
        }

        public Size? VideoSizeXY
        {
            get
            {
                // Returns null when there is no controller or no video size.
                return _player != null ? _player.VideoSizeXY : (Size?)null;
            }
        }

        public void SendStartPlay()
        {
            // Only raises the event; playback itself is started by whoever handles it.
            if (StartPlay != null) StartPlay(this, EventArgs.Empty);
        }

        public void SendPause()
        {
            if(Paused != null) Paused(this, EventArgs.Empty);
        }
    }
}
