/*
 * A MediaElement that publishes an IVideoPlayer through its Player dependency property. On Loaded
 * it sets the volume to 1, creates the nested VideoPlayer adapter if no Player was bound, and
 * applies any position stored earlier by DoVideoPositionHack. The adapter subscribes to the
 * element's media events and re-raises them with itself as the sender, tracks IsPlaying itself,
 * and routes nearly every element access through two helpers. These helpers run the call on the
 * element's dispatcher thread and turn exceptions into no result or a default value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;

namespace ralvaTra.Signum.Controls.Video
{
    public class WPFVideoPlayer : MediaElement
    {
        static WPFVideoPlayer()
        {
            PlayerProperty = DependencyProperty.Register("Player", typeof(IVideoPlayer), typeof(WPFVideoPlayer));
            // The default style key points at MediaElement, so this subclass picks up
            // MediaElement's default style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WPFVideoPlayer), new FrameworkPropertyMetadata(typeof(MediaElement)));
        }
        public static readonly DependencyProperty PlayerProperty;

        public WPFVideoPlayer()
        {
            Loaded += _WPFVideoPlayerLoaded;
        }

        /// <summary>
        /// A pending position set before the element loads; the next Loaded applies it once and
        /// clears the flag.
        /// </summary>
        private bool hackVideo = false;
        private TimeSpan VideoPositionHack;

        /// <summary>
        /// If Loaded has already fired, the position waits until a later Loaded, such as when the
        /// element is added to the tree again.
        /// </summary>
        public void DoVideoPositionHack(TimeSpan position)
        {
            hackVideo = true;
            VideoPositionHack = position;
        }

        private void _WPFVideoPlayerLoaded(object sender, RoutedEventArgs e)
        {
            Volume = 1.0;
            // A Player that was already set through binding or CreatePlayer is kept.
            if (Player == null)
            {
                Player = new VideoPlayer(this);
            }
            if (hackVideo)
            {
                Player.Position = VideoPositionHack;
                hackVideo = false;
            }
        }
        public IVideoPlayer Player
        {
            get { return (IVideoPlayer)GetValue(PlayerProperty); }
            set { SetValue(PlayerProperty, value); }
        }

        /// <summary>
        /// Always creates a new adapter and replaces the current Player with it.
        /// </summary>
        public IVideoPlayer CreatePlayer()
        {
            this.Player = new VideoPlayer(this);
            return this.Player;
        }
        private class VideoPlayer : IVideoPlayer, IDisposable
        {
            #region CTOR
            private MediaElement _element;
            /// <summary>
            /// Handlers are attached here, so every event the element raises is re-raised by this
            /// adapter.
            /// </summary>
            public VideoPlayer(MediaElement element)
            {
                _element = element;
                _element.BufferingEnded += _element_BufferingEnded;
                _element.BufferingStarted += _element_BufferingStarted;
                _element.MediaEnded += _element_MediaEnded;
                _element.MediaOpened += _element_MediaOpened;
                _element.MediaFailed += _element_MediaFailed;
                _element.IsVisibleChanged += _element_IsVisibleChanged;
            }

            private void _element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                if (IsVisibleChanged != null)
                {
                    // The element's property-change details are dropped, and subscribers get empty
                    // EventArgs.
                    IsVisibleChanged(this, new System.EventArgs());
                }
            }

            private void _element_MediaFailed(object sender, ExceptionRoutedEventArgs e)
            {
                if (MediaFailed != null)
                {
                    MediaFailed(this, e);
                }
                // IsPlaying is cleared after the handlers run, so handlers still see it as true.
                IsPlaying = false;
            }

            private void _element_MediaOpened(object sender, RoutedEventArgs e)
            {
                if (MediaOpened != null)
                {
                    MediaOpened(this, e);
                }
            }

            private void _element_MediaEnded(object sender, RoutedEventArgs e)
            {
                if (MediaEnded != null)
                {
                    MediaEnded(this, e);
                }
                // As with failures, MediaEnded subscribers still see IsPlaying as true.
                IsPlaying = false;
            }

            private void _element_BufferingStarted(object sender, RoutedEventArgs e)
            {
                if (BufferingStarted != null)
                {
                    BufferingStarted(this, e);
                }
            }

            private void _element_BufferingEnded(object sender, RoutedEventArgs e)
            {
                if (BufferingEnded != null)
                {
                    BufferingEnded(this, e);
                }
            }
            #endregion

            #region IVideoPlayer implementation

            /// <summary>
            /// Reflects only the calls and events handled here, not the element's internal media
            /// state.
            /// </summary>
            public bool IsPlaying { get; private set; }

            /// <summary>
            /// Calls directly when already on the element's dispatcher thread, and otherwise blocks
            /// on Dispatcher.Invoke. Any exception is swallowed, so callers get no sign that the
            /// call failed.
            /// </summary>
            private void _PerformActionThreadSafe(Action action)
            {
                try
                {
                    if (_element == null)
                        return;
                    if (_element.Dispatcher.CheckAccess())
                    {
                        action();
                    }
                    else
                    {
                        _element.Dispatcher.Invoke(action);
                    }
                }
                catch
                {

                }

            }
            /// <summary>
            /// The struct constraint makes the failure value a plain default, such as false, 0 or
            /// TimeSpan.Zero. That is why Open returns false when _Open throws.
            /// </summary>
            private T _PerformFuncThreadSafe<T>(Func<T> func) where T : struct
            {
                try
                {
                    if (_element == null)
                        return default(T);
                    if (_element.Dispatcher.CheckAccess())
                    {
                        return func();
                    }
                    else
                    {
                        return _element.Dispatcher.Invoke(func);
                    }
                }
                catch
                {
                    return default(T);
                }
            }
            public string CurrentUrl { get; set; }

            /// <summary>
            /// Returns false when there is no element or the url cannot be set, such as a relative
            /// or malformed one. Media errors come later through MediaFailed.
            /// </summary>
            public bool Open(string url)
            {
                return _PerformFuncThreadSafe(() => { _Open(url); return true; });
            }

            private void _Open(string url)
            {
                // Media that is already loaded is closed before the new source is assigned.
                if (_element.HasVideo)
                    _element.Close();

                CurrentUrl = url;
                // new Uri throws on a malformed or relative url; the wrapper turns that into false.
                _element.Source = new Uri(url);
            }

            public void Play(TimeSpan? pos)
            {
                _PerformActionThreadSafe(_Play);
            }

            private void _Play()
            {
                // Capturing the position and restoring it after Play makes playback resume from
                // the current position. The thread then sleeps for 100 ms, on the dispatcher
                // thread, before IsPlaying is set and PlaybackStarted is raised.
                var pos = _element.Position;
                _element.Play();
                _element.Position = pos;
                System.Threading.Thread.Sleep(100);
                IsPlaying = true;
                if (PlaybackStarted != null)
                {
                    PlaybackStarted(this, EventArgs.Empty);
                }
            }

            public void Pause()
            {
                _PerformActionThreadSafe(_Pause);
            }

            private void _Pause()
            {
                _element.Pause();
                IsPlaying = false;
            }

            public void Stop()
            {
                _PerformActionThreadSafe(_Stop);
            }

            private void _Stop()
            {
                // Close after Stop releases the opened media, so Open is needed before playing
                // again.
                _element.Stop();
                _element.Close();
                IsPlaying = false;
            }

            public double Speed
            {
                // Returns 0 if the dispatcher call fails.
                get { return _PerformFuncThreadSafe(() => _element.SpeedRatio); }
                set { _PerformActionThreadSafe(() => _element.SpeedRatio = value); }
            }

            public TimeSpan Position
            {
                get { return _PerformFuncThreadSafe(() => _element.Position); }
                // Play followed by Pause makes the element render the frame at the new position
                // while staying paused; playback then resumes if it was running.
                set
                {
                    _PerformActionThreadSafe(() =>
                    {
                        // Resuming after the frame refresh depends on the adapter's IsPlaying
                        // flag.
                        _element.Position = value;
                        _element.Play();
                        _element.Pause();
                        if (IsPlaying)
                            _element.Play();
                    });
                }
            }

            public TimeSpan Duration
            {
                get
                {
                    return _PerformFuncThreadSafe(() =>
                    {
                        // NaturalDuration has no TimeSpan before the media opens, so Duration
                        // reports zero until then.
                        if (_element.NaturalDuration.HasTimeSpan)
                            return _element.NaturalDuration.TimeSpan;
                        return TimeSpan.Zero;
                    });
                }
            }

            public double Volume
            {
                get { return _PerformFuncThreadSafe(() => _element.Volume); }
                set { _PerformActionThreadSafe(() => _element.Volume = value); }
            }

            public double BufferingProgress
            {
                get { return _PerformFuncThreadSafe(() => _element.BufferingProgress); }
            }

            public event RoutedEventHandler BufferingEnded;

            public event RoutedEventHandler BufferingStarted;

            public event RoutedEventHandler MediaEnded;

            public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

            public event RoutedEventHandler MediaOpened;

            public bool IsVisible
            {
                get { return _PerformFuncThreadSafe(() => _element.IsVisible); }
            }

            public event EventHandler IsVisibleChanged;

            /// <summary>
            /// The step defaults to 40 ms per call to Step.
            /// </summary>
            TimeSpan _step = TimeSpan.FromSeconds(0.04);
            public TimeSpan StepSize
            {
                get { return _step; }
                set { _step = value; }
            }

            public bool Step(StepDirection direction)
            {
                // Mult from Toolbox.Utils scales the step by the direction's integer value; the
                // result goes through the Position setter, so the new frame is rendered.
                var newPos = this.Position + _step.Mult((int)direction);
                this.Position = newPos;
                // Reports true when the new position is at or past either end. While Duration is
                // unknown it is zero, so any non-negative position reports true.
                return newPos >= Duration || newPos <= TimeSpan.Zero;
            }

            #endregion
            #region IDisposable Members

            public void Dispose()
            {

            }

            #endregion


            public event EventHandler<MessageEventArgs> PlayerError;

            public event EventHandler PlaybackStarted;


            public double DownloadProgress
            {
                // Unlike the other members, this reads the element directly without the dispatcher
                // helpers, so it must be called on the element's thread.
                get { return _element.DownloadProgress; }
            }

            public Size? VideoSizeXY
            {
                get
                {
                    // This adapter never reports a video size.
                    return null;
                }


            }
        }
    }

}
