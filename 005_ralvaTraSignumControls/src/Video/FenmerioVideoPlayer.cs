/*
 * Wraps a VideoEngineWrapper, supplied through the VideoEngine dependency property, in a WPF
 * control that implements IVideoPlayer. Callers never drive the engine directly. Play, Pause and
 * Stop enqueue commands, and the Position setter stores a pending target under _positionLock. A
 * background thread started on Loaded then pauses, seeks and polls the engine. A pending seek is
 * served before any queued command, and IsPlaying is updated on the dispatcher. Mouse handlers
 * forwarded through the internal Do methods draw a selection outline and zoom PART_VideoControl
 * into it, and Dispose stops the thread.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Video;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;
using Toolbox.VideoControl;

namespace ralvaTra.Signum.Controls.Video
{
    public partial class FenmerioVideoPlayer : UserControl, IVideoPlayer, IDisposable
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FenmerioVideoPlayer));

        /// <summary>
        /// Changes are handled in OnPropertyChanged, which copies the value into _wrapper and
        /// points PART_VideoControl at the engine's image feed.
        /// </summary>
        public static readonly DependencyProperty VideoEngineProperty = DependencyProperty.Register("VideoEngine", typeof(VideoEngineWrapper), typeof(FenmerioVideoPlayer));

        bool IVideoPlayer.IsVisible => IsVisible;

        /// <summary>
        /// Start position for the next Play command. The seek thread reads it under _positionLock
        /// when it dequeues Play, so it holds whatever value was last passed to Play at that
        /// moment.
        /// </summary>
        private TimeSpan _playPos = TimeSpan.Zero;

        /// <summary>
        /// Holds Play and Pause requests from any thread, in order. The seek thread takes at most
        /// one per loop pass, and only while no seek target is pending.
        /// </summary>
        private ConcurrentQueue<_NextCommand> _commands;

        private ConcurrentQueue<double> _seekQueue = new ConcurrentQueue<double>();
        /// <summary>
        /// Raised by the Position setter and by a VideoEngine change. The seek thread clears it at
        /// the top of each pass and watches it while polling, abandoning the current seek as soon
        /// as it turns true.
        /// </summary>
        private volatile bool _newSeekSet;
        private Thread _seekThread;
        /// <summary>
        /// Guards _settingPosition between the Position accessors and the seek thread.
        /// </summary>
        private object _positionLock = new object();
        /// <summary>
        /// Cleared by Dispose so the seek loop ends after its current pass.
        /// </summary>
        private volatile bool _running;

        /// <summary>
        /// Set when the DataContext becomes a FenmerioVideoPlayViewModel.
        /// </summary>
        private FenmerioVideoPlayViewModel _kviknavideoPlayerViewModel = null;

        /// <summary>
        /// A plain-field copy of VideoEngine, so the seek thread, _Play and _Pause can read the
        /// engine without touching the dependency property, which belongs to the control's thread.
        /// </summary>
        private VideoEngineWrapper _wrapper;

        /// <summary>
        /// The pending seek target. While it has a value, the Position getter reports it instead of
        /// the engine position, and the seek thread keeps retrying it. It is cleared only after a
        /// seek pass ends with no newer target.
        /// </summary>
        private TimeSpan? _settingPosition;
        /// <summary>
        /// Mouse-down point of a zoom drag, in sender coordinates; null when no drag is active.
        /// </summary>
        private Point? _start;
        /// <summary>
        /// The selection in control coordinates. It is reset to Rect.Empty on mouse down, so a
        /// click without movement does not zoom.
        /// </summary>
        private System.Windows.Rect _selectedArea;
        /// <summary>
        /// The outline popup of the current selection; it is replaced on every mouse move and
        /// closed on release.
        /// </summary>
        private System.Windows.Controls.Primitives.Popup _popup;



        public VideoEngineWrapper VideoEngine
        {
            get { return (VideoEngineWrapper)GetValue(VideoEngineProperty); }
            set
            {
                SetValue(VideoEngineProperty, value);
            }
        }

        /// <summary>
        /// Idle is only the result of a failed dequeue; it is never enqueued.
        /// </summary>
        private enum _NextCommand
        {
            Idle,
            Pause,
            Play
        }

        public FenmerioVideoPlayer()
        {
            InitializeComponent();

            DataContextChanged += FenmerioVideoPlayer_DataContextChanged;
            Loaded += FenmerioVideoPlayer_Loaded;

            _commands = new ConcurrentQueue<_NextCommand>();
        }

        private void FenmerioVideoPlayer_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire again after the control is unloaded and reloaded. This check keeps a
            // single seek thread per instance until Dispose clears the field.
            if (_seekThread == null)
            {
                _seekThread = new Thread(_HandleSeek);
                // As a background thread, it does not keep the process alive if Dispose is never
                // called.
                _seekThread.IsBackground = true;
                _seekThread.Start();
            }
        }

        /// <summary>
        /// The seek loop. Each pass takes either the pending seek target or one queued command. For
        /// a seek, it pauses the engine, seeks, and polls until the position is within 0.05 s,
        /// giving up after about a second.
        /// </summary>
        private void _HandleSeek()
        {
            _running = true;
            while (_running)
            {
                try
                {

                    // Cleared before the target is read, so only requests that arrive after this
                    // point abort the polling below.
                    _newSeekSet = false;

                    // double.MinValue marks "nothing to seek" for the rest of the pass.
                    double seekPos = double.MinValue;

                    _NextCommand cmd = _NextCommand.Idle;
                    bool hasCommand = false;

                    lock (_positionLock)
                    {
                        // A pending seek wins: queued commands stay in the queue until the target
                        // is cleared.
                        if (_settingPosition.HasValue == true)
                        {
                            seekPos = _settingPosition.Value.TotalSeconds;
                        }
                        else
                        {
                            hasCommand = _commands.TryDequeue(out cmd);
                            if (hasCommand == true && cmd == _NextCommand.Play)
                            {
                                seekPos = _playPos.TotalSeconds;
                            }

                        }
                    }

                    if (hasCommand == true)
                    {
                        if (cmd == _NextCommand.Play)
                        {
                            _Play(seekPos);
                            // Play hands its start position to Continue itself, so the sentinel is
                            // restored to skip the seek path below.
                            seekPos = double.MinValue;
                        }
                        else if (cmd == _NextCommand.Pause)
                        {
                            _Pause();
                        }
                    }


                    // Nothing to do, so the loop sleeps 1 ms and polls again.
                    if (seekPos == double.MinValue)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    // A local copy, so Dispose or an engine change that nulls _wrapper mid-pass
                    // does not affect this pass.
                    VideoEngineWrapper engine = _wrapper;

                    if (engine == null)
                    {
                        Thread.Sleep(20);
                        continue;
                    }

                    Toolbox.VideoControl.VideoEngine fenmerioPlayEngine = engine.Engine;

                    // When the engine is not ready, _settingPosition is left set, so the same
                    // target is tried again on the next pass.
                    if (fenmerioPlayEngine == null || fenmerioPlayEngine.IsReady() == false)
                    {
                        continue;
                    }

                    // The do-while condition runs after each miss, and count goes from 0 to 20.
                    // That allows at most 21 position checks, each miss followed by 50 ms of
                    // sleep, about 1.05 s in all.
                    int maxCount = 20;
                    int count = 0;


                    // Pausing first means a seek leaves the video paused at the target; only a
                    // later Play resumes it.
                    fenmerioPlayEngine.Pause();

                    fenmerioPlayEngine.Seek(seekPos);

                    double delta = double.MaxValue;
                    bool ok = false;

                    do
                    {
                        if (_newSeekSet == true)
                        {
                            break;
                        }

                        // Example: the target is 12.00 s and the engine reports 12.03 s. The delta
                        // of 0.03 is under 0.05, so the seek counts as done; a report of 12.10 s
                        // would be polled again.
                        delta = fenmerioPlayEngine.GetPosition() - seekPos;
                        _logger.Debug("Video Position Difference: " + delta);

                        double wantDelta = 0.05;

                        if (Math.Abs(delta) < wantDelta)
                        {
                            ok = true;
                            break;
                        }
                        Thread.Sleep(50);
                    } while (count++ < maxCount);

                    // A newer target arrived, so _settingPosition is kept and the next pass serves
                    // it.
                    if (_newSeekSet == true)
                    {
                        continue;
                    }

                    // A seek that never lands within 0.05 s is only logged; its target is still
                    // cleared below.
                    if (ok == false)
                    {
                        _logger.Warn("Video seek failed by " + delta);
                    }

                    // The flag is rechecked under the lock, because the setter stores the target
                    // and raises the flag inside this same lock. A target set after the polling
                    // loop is therefore never cleared here.
                    lock (_positionLock)
                    {
                        if (_newSeekSet == false)
                        {
                            _settingPosition = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged, then the loop waits a second and carries on; a
                    // pending target stays pending.
                    _logger.Error(ex);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Returns at once; the seek thread pauses the engine later.
        /// </summary>
        public void Pause()
        {
            _commands.Enqueue(_NextCommand.Pause);
        }

        public void Play(TimeSpan? pos)
        {
            // pos must have a value, because Nullable.Value throws otherwise. Two Play calls made
            // before the thread dequeues both start at the later position: Play(5 s) then Play(8
            // s) starts twice at 8 s.
            _playPos = pos.Value;
            _commands.Enqueue(_NextCommand.Play);
        }

        private void FenmerioVideoPlayer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type leaves the previous view model reference in place.
            if (DataContext is FenmerioVideoPlayViewModel)
            {
                _kviknavideoPlayerViewModel = DataContext as FenmerioVideoPlayViewModel;
                // The handler is added each time the DataContext becomes a
                // FenmerioVideoPlayViewModel.
                _kviknavideoPlayerViewModel.VideoPlayer = this;

                _kviknavideoPlayerViewModel.MediaEnded += FenmerioVideoPlayer_MediaEnded;
            }
        }

        /// <summary>
        /// Re-raises the view model's MediaEnded with this control as sender and null arguments.
        /// </summary>
        private void FenmerioVideoPlayer_MediaEnded(object sender, EventArgs e)
        {
            if (MediaEnded != null)
            {
                MediaEnded(this, null);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (ReferenceEquals(e.Property, VideoEngineProperty) == true)
            {
                // Raising the flag makes the seek thread drop any polling against the previous
                // engine.
                _newSeekSet = true;

                _wrapper = VideoEngine;

                // The video surface binds to the new engine's image feed, or to nothing when the
                // engine is cleared.
                if (VideoEngine != null)
                {
                    PART_VideoControl.DataContext = VideoEngine.Engine.VideoImageFeed;
                }
                else
                {
                    PART_VideoControl.DataContext = null;
                }
            }
        }

        /// <summary>
        /// Returns false without changing state when PrepareOpen rejects the URL. Otherwise it
        /// stores the URL and raises MediaOpened.
        /// </summary>
        public bool Open(string url)
        {
            // Requires a FenmerioVideoPlayViewModel DataContext; without one this dereferences
            // null.
            if (_kviknavideoPlayerViewModel.PrepareOpen(url) == false)
            {
                return false;
            }

            CurrentUrl = url;

            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs());
            }

            return true;
        }

        /// <summary>
        /// Runs on the seek thread, so PlaybackStarted is raised on that thread, not on the
        /// dispatcher. IsPlaying is set true before the engine call. When the engine is neither
        /// paused nor ready after a 20 ms wait, Continue is skipped but the event still fires.
        /// </summary>
        private void _Play(double startPos)
        {
            _logger.Debug("Play");

            VideoEngineWrapper fenmerioWrapper = _wrapper;

            if (fenmerioWrapper == null)
            {
                return;
            }

            Toolbox.VideoControl.VideoEngine fenmerioPlayEngine = fenmerioWrapper.Engine;

            if (fenmerioPlayEngine == null)
            {
                return;
            }

            _SetPlaying(true);
            try
            {
                if (fenmerioPlayEngine.IsPause() == true)
                {
                    fenmerioPlayEngine.Continue(startPos);
                }
                else
                {
                    Thread.Sleep(20);
                    if (fenmerioPlayEngine.IsReady() == true)
                    {
                        fenmerioPlayEngine.Continue(startPos);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Play", ex);
            }

            if (PlaybackStarted != null)
            {
                PlaybackStarted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// BeginInvoke queues the update, so IsPlaying changes some time after this returns.
        /// Exceptions, such as when Application.Current is null, are swallowed.
        /// </summary>
        private void _SetPlaying(bool isPlaying)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsPlaying = isPlaying;
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the seek thread. Once a wrapper exists, IsPlaying goes false even if the engine
        /// is not ready to pause.
        /// </summary>
        private void _Pause()
        {

            try
            {
                _logger.Debug("Pause");


                if (_wrapper == null)
                {
                    return;
                }

                _SetPlaying(false);

                if (_wrapper.Engine.IsReady() == false)
                {
                    return;
                }

                if (_wrapper.Engine.IsPause() == false)
                {
                    try
                    {
                        if (_wrapper.Engine.IsReady())
                        {
                            _wrapper.Engine.Pause();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Pause", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error((ex));
            }
        }

        /// <summary>
        /// Behaves the same as Pause: the position is kept, not reset.
        /// </summary>
        public void Stop()
        {
            _commands.Enqueue(_NextCommand.Pause);
        }

        /// <summary>
        /// Fixed at normal speed; assigned values are discarded.
        /// </summary>
        public double Speed
        {
            get
            {
                return 1;
            }

            set
            {
            }
        }

        /// <summary>
        /// Raises no change notification. _SetPlaying writes it on the dispatcher, so it lags
        /// behind the command queue.
        /// </summary>
        public bool IsPlaying
        {
            get;
            set;
        }

        public string CurrentUrl
        {
            get;
            set;
        }

        /// <summary>
        /// While a seek is pending, the requested target is returned, so callers see the new
        /// position at once. Otherwise the engine's seconds are converted, and any failure yields
        /// zero.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                try
                {
                    if (VideoEngine == null)
                    {
                        return TimeSpan.Zero;
                    }

                    lock (_positionLock)
                    {
                        if (_settingPosition.HasValue == true)
                        {
                            return _settingPosition.Value;
                        }
                    }

                    if (VideoEngine.Engine == null)
                    {
                        return TimeSpan.Zero;
                    }

                    return TimeSpan.FromSeconds(VideoEngine.Engine.GetPosition());
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

                return TimeSpan.Zero;
            }

            // Repeating the pending target does nothing, and negative values become zero: -2 s
            // seeks to 0. Values past Duration are passed on unchanged.
            set
            {
                _logger.Debug("Seek: " + value);

                lock (_positionLock)
                {

                    if (_settingPosition.HasValue == true && _settingPosition.Value == value)
                    {

                        return;
                    }

                    if (value.TotalSeconds < 0)
                    {
                        value = TimeSpan.Zero;
                    }
                    _settingPosition = value;

                    _newSeekSet = true;
                }
            }
        }

        public TimeSpan Duration
        {
            get {
                if (VideoEngine == null) {
                    return TimeSpan.Zero;
                }

                return VideoEngine.Duration;
            }
        }

        /// <summary>
        /// The default step is 50 ms per Step call.
        /// </summary>
        private TimeSpan _step = TimeSpan.FromSeconds(0.05);

        public TimeSpan StepSize
        {
            get
            {
                return _step;
            }

            set
            {
                _step = value;
            }
        }

        /// <summary>
        /// Works only while the engine is paused. The offset is _step.Mult applied to the integer
        /// value of direction. Because Position returns the pending target, rapid steps accumulate:
        /// from 10.00 s with a factor of 1, two calls target 10.05 s and then 10.10 s before either
        /// seek lands. Returns true when the new target reaches or passes either end.
        /// </summary>
        public bool Step(StepDirection direction)
        {

            try
            {
                if (VideoEngine == null || VideoEngine.Engine == null)
                {
                    return false;
                }

                if (VideoEngine.Engine.IsPause() == false)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                return false;
            }

            TimeSpan start = Position + _step.Mult((int)direction);
            Position = start;

            if (start >= Duration)
            {
                return true;
            }

            return start <= TimeSpan.Zero;
        }

        /// <summary>
        /// Reports 0.5 when there is no engine or the engine call throws; setting the volume
        /// without an engine does nothing.
        /// </summary>
        public double Volume
        {
            get
            {
                try
                {
                    if (VideoEngine != null && VideoEngine.Engine != null)
                    {
                        return VideoEngine.Engine .GetVolume();
                    }
                }
                catch (Exception ex)
                {

                }

                return 0.5;
            }

            set
            {
                try
                {
                    if (VideoEngine != null && VideoEngine.Engine != null)
                    {
                        VideoEngine.Engine.SetVolume(value);
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Always 1, like DownloadProgress below.
        /// </summary>
        public double BufferingProgress
        {
            get
            {
                return 1;
            }
        }

        public double DownloadProgress
        {
            get
            {
                return 1;
            }
        }

        public event RoutedEventHandler BufferingEnded;
        public event RoutedEventHandler BufferingStarted;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler MediaOpened;
        public event EventHandler IsVisibleChanged;
        public event EventHandler<MessageEventArgs> PlayerError;
        public event EventHandler PlaybackStarted;

        /// <summary>
        /// The image feed size in pixels, or null when no feed exists or reading it throws.
        /// </summary>
        public Size? VideoSizeXY
        {
            get
            {
                try
                {
                    if (_wrapper == null
                        || _wrapper.Engine == null
                        || _wrapper.Engine.VideoImageFeed == null)
                    {
                        return null;
                    }
                    int height = _wrapper.Engine.VideoImageFeed.Height;

                    return new Size(_wrapper.Engine.VideoImageFeed.Width, height);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    return null;
                }
            }
        }

        private void _PopupMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _ZoomIn();
        }

        /// <summary>
        /// Closes the outline, then maps the selection from control coordinates to image pixels by
        /// proportion. On an 800-wide control showing a 1600-wide image, an x of 100 and a width of
        /// 200 become 200 and 400.
        /// </summary>
        private void _ZoomIn()
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup = null;
            }

            if (_selectedArea == Rect.Empty)
            {
                return;
            }

            double realX = _selectedArea.X / this.ActualWidth * PART_VideoControl.ImageWidth;
            double realY = _selectedArea.Y / this.ActualHeight * PART_VideoControl.ImageHeight;
            double realWidth = _selectedArea.Width / this.ActualWidth * PART_VideoControl.ImageWidth;
            double realHeight = _selectedArea.Height / this.ActualHeight * PART_VideoControl.ImageHeight;

            // Selections of 30 x 20 image pixels or smaller are ignored, so a click or a tiny drag
            // does not zoom.
            if (realWidth > 30 && realHeight > 20)
            {
                if (PART_VideoControl != null)
                {
                    PART_VideoControl.ZoomIn(new Rect(realX, realY, realWidth, realHeight));
                    PART_VideoControl.Refresh();
                }
            }
        }

        /// <summary>
        /// Right-button release undoes any zoom and redraws.
        /// </summary>
        internal void DoMouseRigthButtonUp()
        {
            if (PART_VideoControl != null)
            {
                PART_VideoControl.ResetZoom();
                PART_VideoControl.Refresh();
            }

            return;
        }

        /// <summary>
        /// The drag handler needs _start from DoMouseLeftButtonDown. It ends the drag once the left
        /// button is no longer pressed, and otherwise rebuilds the outline popup for the current
        /// selection.
        /// </summary>
        internal void DoMouseMove(UserControl sender, MouseEventArgs e)
        {
            if (_start.HasValue == false)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if (_popup != null)
                {
                    _popup.IsOpen = false;
                    _popup = null;
                }
                _start = null;
                return;
            }

            System.Windows.Point position = e.GetPosition(sender);

            double width = this.ActualHeight;
            double height = this.ActualWidth;

            width -= 10;
            height -= 10;

            double ratio = width / height;

            {
                double left = Math.Min(position.X, _start.Value.X);
                double top = Math.Min(position.Y, _start.Value.Y);

                double w = Math.Abs(position.X - _start.Value.X);
                double h = Math.Abs(position.Y - _start.Value.Y);

                // The selection height comes from its width times ratio, ignoring vertical mouse
                // travel. With ActualWidth 810 and ActualHeight 610, ratio is 600 / 800 = 0.75, so
                // a 200-wide drag yields a 150-high selection.
                h = w * ratio;

                // Dragging up or left anchors the rectangle at the start point, so it grows away
                // from that point.
                if (position.Y < _start.Value.Y)
                {
                    top = _start.Value.Y - h;
                }

                if (position.X < _start.Value.X)
                {
                    left = _start.Value.X - w;
                }

                // The previous outline is closed, and a fresh popup is built on every move.
                if (_popup != null)
                {
                    _popup.IsOpen = false;
                    _popup = null;
                }

                _selectedArea = new Rect(left, top, w, h);


                _logger.Info("Zoom - move:: current=" + position + ", area=" + _selectedArea + ", vwidth=" + height + ", vheight=" + width);

                {
                    Point pt = sender.PointToScreen(new Point(0.0, 0.0));

                    _popup = new System.Windows.Controls.Primitives.Popup();
                    _popup.AllowsTransparency = true;
                    _popup.Child = new System.Windows.Controls.Border
                    {
                        BorderBrush = System.Windows.Media.Brushes.White,
                        BorderThickness = new Thickness(2),
                        CornerRadius = new CornerRadius(2),
                    };


                    _popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;

                    _popup.PlacementTarget = sender;

                    // Scale factors from displayed size to image pixels, left at 1 until layout
                    // gives PART_VideoControl a size. The placement callback applies them to the
                    // selection's corner.
                    double hr = 1;
                    double wr = 1;

                    if (PART_VideoControl.ActualHeight > 0)
                    {
                        hr = PART_VideoControl.ImageHeight / PART_VideoControl.ActualHeight;
                    }

                    if (PART_VideoControl.ActualWidth > 0)
                    {
                        wr = PART_VideoControl.ImageWidth / PART_VideoControl.ActualWidth;
                    }

                    _popup.CustomPopupPlacementCallback += (s, t, p) =>
                    {
                        p.Y = top * hr;
                        p.X = left * wr;

                        return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
                        {
                            new System.Windows.Controls.Primitives.CustomPopupPlacement(p, System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal)
                        };
                    };

                    _popup.Height = h;
                    _popup.Width = w;

                    _popup.IsOpen = true;
                    // Releasing the button over the popup zooms, just as DoMouseLeftButtonUp does.
                    _popup.MouseLeftButtonUp += _PopupMouseLeftButtonUp;
                }
            }
        }

        /// <summary>
        /// Starts a drag and discards the previous selection.
        /// </summary>
        internal void DoMouseLeftButtonDown(UserControl sender, MouseButtonEventArgs e)
        {
            _selectedArea = Rect.Empty;
            _start = e.GetPosition(sender);
            _logger.Info("Zoom - start: " + _start);
        }


        internal void DoMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _ZoomIn();
        }

        internal void Refresh()
        {
            if (PART_VideoControl != null)
            {
                PART_VideoControl.Refresh();
            }
        }

        /// <summary>
        /// Ends the seek loop and drops the engine and view model references. It then waits up to 2
        /// s for the thread to exit and aborts it otherwise.
        /// </summary>
        public void Dispose()
        {
            _running = false;

            _kviknavideoPlayerViewModel = null;
            _wrapper = null;

            if (_seekThread != null)
            {
                if (_seekThread.Join(2000) == false)
                {
                    _seekThread.Abort();
                }
                _seekThread = null;
            }
        }
    }
}
