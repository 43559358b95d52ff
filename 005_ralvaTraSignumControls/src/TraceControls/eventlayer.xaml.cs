/*
 * Draws event markers over a time-based page and lets the user add events, resize them, and record
 * events while a video player runs. DisplayService converts between pixels and page times. The
 * canvas previews _markerLine (zero-duration events) and _markerArea (duration events and
 * resizing), and the mouse handlers use the presence of each in PART_Events.Children to tell which
 * mode is active. Setting SelectedEventType starts an insert mode in OnPropertyChanged, mouse
 * moves update the preview and tooltip, and mouse down/up commit by adding an EventMarker to
 * Events. A later NeedsRedraw triggers _DrawEvents, which rebuilds every event control and stacks
 * overlapping ones. Right-click cancels any pending insert or resize.
 */
#region Using Directives

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Patient.Data;
using log4net;

using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Server.DbVersionHelper;
using ralvaTra.Patient.Controls;
using ralvaTra.Localization;
using System.Collections.ObjectModel;
using Toolbox.Utils.Interfaces;
using System;
using System.Windows.Media;

#endregion

namespace ralvaTra.Signum.Controls.TraceControls
{
    using Brushes = System.Windows.Media.Brushes;
    public partial class EventLayer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// One logger shared by all instances; most input handlers log exceptions here and swallow
        /// them.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(EventLayer));

        /// <summary>
        /// Vertical line that previews where a zero-duration event will land. It is a child of
        /// PART_Events only while such an insert is in progress.
        /// </summary>
        private Line _markerLine;
        /// <summary>
        /// Semi-transparent rectangle that previews a duration event being drawn or an event being
        /// resized. Its Tag holds an _InsertingRectInfo once the start point is fixed.
        /// </summary>
        private Rectangle _markerArea;
        /// <summary>
        /// Id of a newly added event whose annotation dialog should open. OnPropertyChanged checks
        /// it after every change and resets it to Guid.Empty once a matching action control exists.
        /// </summary>
        private Guid _showAnnotationForEventId;

        #region Events

        /// <summary>
        /// Attached property to deny or allow an editable canvas
        /// </summary>
        public static readonly DependencyProperty CanModifyProperty =
            DependencyProperty.RegisterAttached("CanModify", typeof(Boolean), typeof(EventLayer),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// The value defaults to true. Because it is registered with Inherits, descendants read the
        /// nearest ancestor's value unless they set their own.
        /// </summary>
        public Boolean CanModify
        {
            get { return (Boolean)GetValue(CanModifyProperty); }
            set { SetValue(CanModifyProperty, value); }
        }

        /// <summary>
        /// Static Get/Set pair that WPF needs to use CanModify as an attached property in XAML.
        /// </summary>
        public static Boolean GetCanModify(UIElement element) { return (Boolean)element.GetValue(CanModifyProperty); }
        public static void SetCanModify(UIElement element, Boolean value) { element.SetValue(CanModifyProperty, value); }

        /// <summary>
        /// Passed to every event control created in _CreateEventControl; several handlers also
        /// store caught exceptions in its Error.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(SignumStateManager), typeof(EventLayer));
        public SignumStateManager State
        {
            get { return (SignumStateManager)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Converts pixels to page times and back, finds the trace under a point and supplies the
        /// exam context. _SetMarkerArea returns early when it is null.
        /// </summary>
        public static readonly DependencyProperty DisplayServiceProperty =
            DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(EventLayer));
        public IDisplayBase DisplayService
        {
            get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
            set { SetValue(DisplayServiceProperty, value); }
        }

        /// <summary>
        /// New markers are added to this collection, not drawn directly. Their controls appear when
        /// _DrawEvents next runs.
        /// </summary>
        public static readonly DependencyProperty EventsProperty =
            DependencyProperty.Register("Events", typeof(ObservableCollection<EventMarker>),
            typeof(EventLayer));
        public ObservableCollection<EventMarker> Events
        {
            get { return (ObservableCollection<EventMarker>)GetValue(EventsProperty); }
            set { SetValue(EventsProperty, value); }
        }

        private Toolbox.Utils.Interfaces.IErrorHandler _ErrorHandler
        {
            get
            {
                return ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>();
            }
        }

        /// <summary>
        /// Labels for event rendering
        /// </summary>
        public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register("Labels", typeof(IEnumerable<ralvaTra.Signum.Data.Label>),
            typeof(EventLayer));
        /// <summary>
        /// Handed to each EventActionControls instance during _DrawEvents.
        /// </summary>
        public IEnumerable<ralvaTra.Signum.Data.Label> Labels
        {
            get { return (IEnumerable<ralvaTra.Signum.Data.Label>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        /// <summary>
        /// Non-null means an insert is armed. OnPropertyChanged reacts to each change, and setting
        /// it back to null tears down the preview.
        /// </summary>
        public static readonly DependencyProperty SelectedEventTypeProperty =
            DependencyProperty.Register("SelectedEventType", typeof(EventType),
            typeof(EventLayer));
        public EventType SelectedEventType
        {
            get { return (EventType)GetValue(SelectedEventTypeProperty); }
            set { SetValue(SelectedEventTypeProperty, value); }
        }

        /// <summary>
        /// After a completed mouse insert, SelectedEventType is re-armed with this type so the user
        /// can insert repeatedly. Right-click clears it.
        /// </summary>
        public static readonly DependencyProperty MultipleInsertEventTypeProperty =
            DependencyProperty.Register("MultipleInsertEventType", typeof(EventType),
            typeof(EventLayer));
        public EventType MultipleInsertEventType
        {
            get { return (EventType)GetValue(MultipleInsertEventTypeProperty); }
            set { SetValue(MultipleInsertEventTypeProperty, value); }
        }

        /// <summary>
        /// Executed by _ActionsSwitchContext with the clicked marker as parameter, only when
        /// CanExecute(null) is true.
        /// </summary>
        public static readonly DependencyProperty SwitchExamContextCommandProperty =
            DependencyProperty.Register("SwitchExamContextCommand", typeof(CommandParam),
            typeof(EventLayer));
        public CommandParam SwitchExamContextCommand
        {
            get { return (CommandParam)GetValue(SwitchExamContextCommandProperty); }
            set { SetValue(SwitchExamContextCommandProperty, value); }
        }

        /// <summary>
        /// When an action control's template is applied, the control's EventId is compared with
        /// this value to set its switch-context toggle.
        /// </summary>
        public static readonly DependencyProperty CurrentExamContextOwnerIdProperty =
            DependencyProperty.Register("CurrentExamContextOwnerId", typeof(Guid),
            typeof(EventLayer), new UIPropertyMetadata(Guid.Empty));
        public Guid CurrentExamContextOwnerId
        {
            get { return (Guid)GetValue(CurrentExamContextOwnerIdProperty); }
            set { SetValue(CurrentExamContextOwnerIdProperty, value); }
        }

        /// <summary>
        /// This property should be set after events have been updated. UI will respond
        /// by redrawing the events (which is an expensive operation).
        /// </summary>
        public static readonly DependencyProperty NeedsRedrawProperty =
          DependencyProperty.Register("NeedsRedraw", typeof(Boolean),
          typeof(EventLayer), new UIPropertyMetadata(false));
        /// <summary>
        /// OnPropertyChanged sets this back to false right after drawing, so each later true
        /// triggers exactly one more redraw.
        /// </summary>
        public Boolean NeedsRedraw
        {
            get { return (Boolean)GetValue(NeedsRedrawProperty); }
            set { SetValue(NeedsRedrawProperty, value); }
        }

        #endregion Events

        #region Player related properties

        /// <summary>
        /// Current position of player
        /// </summary>
        public static readonly DependencyProperty PlayerPositionProperty =
          DependencyProperty.Register("PlayerPosition", typeof(DateTime), typeof(EventLayer));
        /// <summary>
        /// While a duration event is being recorded during playback, each change stretches or moves
        /// that marker.
        /// </summary>
        public DateTime PlayerPosition
        {
            get { return (DateTime)GetValue(PlayerPositionProperty); }
            set { SetValue(PlayerPositionProperty, value); }
        }

        public static readonly DependencyProperty PlayerStoppingProperty =
          DependencyProperty.Register("PlayerStopping", typeof(Boolean), typeof(EventLayer));

        /// <summary>
        /// Any change to this value commits a pending recorded duration event.
        /// </summary>
        public Boolean PlayerStopping
        {
            get { return (Boolean)GetValue(PlayerStoppingProperty); }
            set { SetValue(PlayerStoppingProperty, value); }
        }

        #endregion Player related properties

        public bool ContainsMarkerArea
        {
            get { return !this.PART_Events.Children.Contains(_markerArea); }
        }
        /// <summary>
        /// Time of the last keyboard annotation, used for a one-second throttle. MinValue lets the
        /// first call through.
        /// </summary>
        private DateTime _lastAnnotationAdded = DateTime.MinValue;

        /// <summary>
        /// Creates the marker shapes after InitializeComponent because _CreateMarker looks up a
        /// style in the XAML resources. The control lists must exist before any handler calls
        /// _ChangeHitTestVisible.
        /// </summary>
        public EventLayer()
        {
            InitializeComponent();

            _eventControls = new List<EventControlBase>();
            _actionControls = new List<EventActionControls>();

            _markerLine = _CreateMarker();
            _markerArea = _CreateMarkerArea();

            // Cursor files are loaded on Loaded, so before that the four resize cursors are null.
            this.Loaded += new RoutedEventHandler(_Loaded);
        }

        #region Public methods

        /// <summary>
        /// True from StartResizing until a left click applies the resize or a right click or null
        /// SelectedEventType abandons it.
        /// </summary>
        public bool IsResizingEvent
        {
            get
            {
                return _resizingEvent != null;
            }
        }

        /// <summary>
        /// Change the size of an existing event marker
        /// </summary>
        /// <param name="resizingEvent"></param>
        /// <param name="resizingLeftHandle"></param>
        public void StartResizing(EventMarker resizingEvent, bool resizingLeftHandle)
        {
            // Single throws unless exactly one drawn control has this event id, so this only works
            // after _DrawEvents has built the controls. Top and height are stored for the
            // vertical-distance tests in the _InPage* zone checks.
            _resizingEvent = resizingEvent;
            var current = _eventControls.Single(e => e.EventMarker.EventId == _resizingEvent.EventId);
            _resizingEventTop = Canvas.GetTop(current);
            _resizingEventHeight = current.ActualHeight;

            _resizingLeftHandle = resizingLeftHandle;

            // Event controls stop receiving hits so mouse moves and clicks reach the layer itself.
            _ChangeHitTestVisible(false);
            _markerArea.Height = ActualHeight;
            PART_Events.Children.Add(_markerArea);
            // The preview takes the event type's colour, stored as a long and converted by
            // UITools.
            _markerArea.Fill = new SolidColorBrush(UITools.LongToColor(resizingEvent.EventType.Color));
        }

        /// <summary>
        /// Begin dragging a new event
        /// </summary>
        /// <param name="type"></param>
        public void StartDragging(EventType type)
        {
            // Duration types preview with the full-height rectangle; all others use the
            // full-height line.
            if (type.IsDuration)
            {
                _markerArea.Height = ActualHeight;
                PART_Events.Children.Add(_markerArea);
                _markerArea.Fill = new SolidColorBrush(UITools.LongToColor(type.Color));
            }
            else
            {
                _markerLine.Y1 = 0;
                _markerLine.Y2 = ActualHeight;
                PART_Events.Children.Add(_markerLine);
            }

            _ChangeHitTestVisible(false);
        }

        /// <summary>
        /// Stop dragging an event
        /// </summary>
        public void StopDragging()
        {
            // Removes both previews whatever mode was active. Clearing Tag drops any recorded
            // start point.
            PART_Events.Children.Remove(_markerLine);
            _markerArea.Tag = null;

            PART_Events.Children.Remove(_markerArea);
            _ClearToolTip();

            _ChangeHitTestVisible(true);
        }

        /// <summary>
        /// Only drags carrying the "NewEventData" format are accepted, shown with the copy effect.
        /// </summary>
        private void _DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("NewEventData"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = false;
                return;
            }
            e.Effects = DragDropEffects.Copy;
        }

        private void _DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("NewEventData"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = false;
            }
        }

        /// <summary>
        /// Takes its style from the control's Resources; the as-cast gives null if the resource is
        /// not a Style.
        /// </summary>
        private Line _CreateMarker()
        {
            return new Line() { Style = Resources["InsertEventMarker"] as System.Windows.Style };
        }

        private Rectangle _CreateMarkerArea()
        {
            return new Rectangle()
            {
                Fill = Brushes.Gray,
                SnapsToDevicePixels = true,
                Opacity = 0.4
            };
        }

        /// <summary>
        /// Moves whichever preview is present. The line is used only when the rectangle is absent;
        /// the rectangle spans x1 to x2 and can be made transparent. The last span is kept in
        /// _lastX1/_lastX2.
        /// </summary>
        public void DragEvent(double x1, double x2, Point mousePoint, bool hideMarkerArea)
        {
            if (PART_Events.Children.Contains(_markerLine) && !PART_Events.Children.Contains(_markerArea))
            {
                _markerLine.X1 = x1;
                _markerLine.X2 = _markerLine.X1;
            }
            else if (PART_Events.Children.Contains(_markerArea))
            {
                Canvas.SetLeft(_markerArea, x1);
                this._markerArea.Width = x2 - x1;

                if (hideMarkerArea)
                    this._markerArea.Fill = System.Windows.Media.Brushes.Transparent;
            }
            this._lastX1 = x1;
            this._lastX2 = x2;
        }

        /// <summary>
        /// Creates the tooltip lazily and places it at an absolute screen point. A NaN x2 means a
        /// single position; otherwise start and duration are shown. For example, a span of 26 hours
        /// formats as "1 2:00:00.00", and 5.5 seconds as "0:00:05.50".
        /// </summary>
        private void _ShowToolTip(double x1, double x2, Point mousePoint)
        {
            ToolTip tip = ToolTip as ToolTip;
            if (tip == null)
            {
                tip = new ToolTip();
                ToolTip = tip;

                ToolTipService.SetShowDuration(this, int.MaxValue);
                ToolTipService.SetPlacementTarget(this, this);
                ToolTipService.SetPlacement(this, PlacementMode.AbsolutePoint);
            }

            DateTime start = DisplayService.ToPageTime(x1);
            if (double.IsNaN(x2))
            {
                tip.Content = string.Format("Position: {0}", start.ToString("hh:mm:ss.ff"));
            }
            else
            {
                TimeSpan durationTs = DisplayService.ToPageTime(x2) - start;

                if (durationTs.Days > 0)
                    tip.Content = string.Format("Start: {0}\nDuration: {1}", start.ToString("hh:mm:ss.ff"), durationTs.ToString("d' 'h':'mm':'ss'.'ff"));
                else
                    tip.Content = string.Format("Start: {0}\nDuration: {1}", start.ToString("hh:mm:ss.ff"), durationTs.ToString("h':'mm':'ss'.'ff"));
            }
            tip.PlacementTarget = this;

            tip.Placement = PlacementMode.AbsolutePoint;
            tip.IsOpen = true;
            // AbsolutePoint offsets are screen coordinates, so the control-relative mouse point is
            // converted first.
            mousePoint = this.PointToScreen(mousePoint);
            tip.HorizontalOffset = mousePoint.X;
            tip.VerticalOffset = mousePoint.Y;
        }

        #endregion Public methods

        /// <summary>
        /// Checks the modes in order. Resizing is handled alone and returns early; the spike line
        /// and the duration rectangle are then updated independently.
        /// </summary>
        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (_resizingEvent != null)
                {
                    this._ChangeCursor(e.GetPosition(this));

                    //special case. Event is valid, but drawing hasn't been bound before. Don't allow drawing of anything but according to _markerArea
                    if (!PART_Events.Children.Contains(_markerArea))
                    {
                        // Starting from zero width keeps a stale size from showing before the
                        // first computed span.
                        _markerArea.Width = 0;
                        PART_Events.Children.Add(_markerArea);
                        _ChangeHitTestVisible(false);
                    }

                    // The event's EndTime stays fixed; its pixel position is clamped to [0,
                    // ActualWidth], and the rectangle spans from the mouse to that edge on either
                    // side. Example: width 800, EndTime at 900 px is clamped to 800; mouse at 300
                    // gives Left 300 and Width 500. The tooltip still uses the unclamped pixel.
                    if (_resizingLeftHandle)
                    { //resizing leftHand, leftHand needs to be restricted to the right handle
                        double rightHand = DisplayService.ToPixel(_resizingEvent.EndTime);
                        double limitRightHandPx = Math.Max(0, rightHand); //check if its outside left border
                        limitRightHandPx = Math.Min(this.ActualWidth, limitRightHandPx); //check if its outside right border
                        Point position = e.GetPosition(this);

                        if (position.X < limitRightHandPx)
                        {
                            Canvas.SetLeft(_markerArea, position.X);
                            this._markerArea.Width = limitRightHandPx - position.X;
                        }
                        else
                        {
                            Canvas.SetLeft(_markerArea, limitRightHandPx);
                            this._markerArea.Width = position.X - limitRightHandPx;
                        }

                        _ShowToolTip(position.X, rightHand, position);
                    }
                    else
                    { //resizing right handle, right handle has to be restricted to right hand
                        // Mirror case: StartTime is fixed. Example: StartTime at -50 px clamps to
                        // 0; mouse at 200 gives Left 0 and Width 200.
                        double leftHandle = DisplayService.ToPixel(_resizingEvent.StartTime);
                        double limitLeftHandlePx = Math.Max(0, leftHandle);
                        limitLeftHandlePx = Math.Min(this.ActualWidth, limitLeftHandlePx); //check if its outside right border

                        Point position = e.GetPosition(this);
                        if (position.X < limitLeftHandlePx)
                        {
                            Canvas.SetLeft(_markerArea, position.X);
                            this._markerArea.Width = limitLeftHandlePx - position.X;
                        }
                        else
                        {
                            Canvas.SetLeft(_markerArea, limitLeftHandlePx);
                            this._markerArea.Width = position.X - limitLeftHandlePx;
                        }

                        _ShowToolTip(leftHandle, position.X, position);
                    }

                    return;
                }

                if (PART_Events.Children.Contains(_markerLine)) //Inserting marker line for events with zero duration, i.e. a spike
                {
                    Point position = e.GetPosition(this);
                    _markerLine.X1 = position.X;
                    _markerLine.X2 = _markerLine.X1;
                    _ShowToolTip(position.X, double.NaN, position);
                }

                // Until a mouse down stores StartX in Tag, only Left follows the mouse and the
                // width set by _SetMarkerArea is kept. After that, the rectangle spans StartX to
                // the mouse. Example: StartX 400 and mouse 250 give Left 250 and Width 150.
                if (PART_Events.Children.Contains(_markerArea))
                {
                    Point position = e.GetPosition(this);
                    EventLayer._InsertingRectInfo info = _markerArea.Tag as EventLayer._InsertingRectInfo;
                    if (info != null)
                    { //draw a square from start to position, start is in info
                        if (position.X < info.StartX)
                        {
                            Canvas.SetLeft(_markerArea, position.X);
                            this._markerArea.Width = info.StartX - position.X;
                        }
                        else
                        {
                            Canvas.SetLeft(_markerArea, info.StartX);
                            this._markerArea.Width = position.X - info.StartX;
                        }
                    }
                    else
                    {
                        Canvas.SetLeft(_markerArea, position.X); //first pos
                    }
                    // The tooltip shows the time range currently covered by the rectangle.
                    _ShowToolTip(position.X, position.X + _markerArea.Width, position);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Loads four cursor resources from the assembly for _ChangeCursor; the 24 variants are
        /// used for the centre zones and the 32 variants for the far zones.
        /// </summary>
        private void _Loaded(object sender, RoutedEventArgs e)
        {
            var stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA24left.cur")).Stream;
            _halfCursorLeft = new Cursor(stream);

            stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA24right.cur")).Stream;
            _halfCursorRight = new Cursor(stream);

            stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA32left.cur")).Stream;
            _fullCursorLeft = new Cursor(stream);

            stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA32right.cur")).Stream;
            _fullCursorRight = new Cursor(stream);
        }

        #region Mouse events

        /// <summary>
        /// Shows a cross while a type is selected. During a resize this is overridden by a left or
        /// right cursor chosen by zone, or by null outside all zones.
        /// </summary>
        private void _ChangeCursor(Point pt)
        {
            if (SelectedEventType != null)
                Cursor = Cursors.Cross;

            if (_resizingEvent != null)
            {
                if (_InPageCentreLeftArea(pt))
                {
                    if (_InPageFarLeftArea(pt))
                        Cursor = _fullCursorLeft;
                    else
                        Cursor = _halfCursorLeft;
                }
                else if (_InPageCentreRightArea(pt))
                {
                    if (_InPageFarRightArea(pt))
                        Cursor = _fullCursorRight;
                    else
                        Cursor = _halfCursorRight;
                }
                else
                {
                    Cursor = null;
                }
            }
        }

        private Cursor _halfCursorLeft;
        private Cursor _fullCursorLeft;
        private Cursor _halfCursorRight;
        private Cursor _fullCursorRight;

        #region Resizing

        /// <summary>
        /// Filled by StartResizing and read by the zone tests and mouse handlers.
        /// </summary>
        private bool _resizingLeftHandle;
        private double _resizingEventTop, _resizingEventHeight;
        /// <summary>
        /// Width in pixels of the strip at each horizontal edge that counts as a far zone while
        /// resizing.
        /// </summary>
        private const int _resizingFarLeftArea = 30;

        /// <summary>
        /// While resizing, true when the pointer is more than 60 px above the event's top or below
        /// its bottom and in the left quarter, or within 30 px of the left edge. Example: width
        /// 800, top 100, pointer (150, 20): 100-20=80 &gt; 60 and 150 &lt; 200, so true. Otherwise
        /// it compares X with 0.
        /// </summary>
        private bool _InPageFarLeftArea(Point position)
        {
            if (_resizingEvent != null)
            {
                if (_resizingEventTop - position.Y > 60 && position.X < ActualWidth * 0.25)
                    return true;

                if (position.Y - (_resizingEventTop + _resizingEventHeight) > 60 && position.X < ActualWidth * 0.25)
                    return true;

                return position.X < _resizingFarLeftArea;
            }
            else
            {
                int _cancelFarLeftArea = 0;
                return position.X < _cancelFarLeftArea;
            }
        }

        /// <summary>
        /// Same vertical rule as the far-left test but with the left half, and no edge strip.
        /// </summary>
        private bool _InPageCentreLeftArea(Point position)
        {
            if (_resizingEvent != null)
            {
                if (_resizingEventTop - position.Y > 60 && position.X < ActualWidth * 0.5)
                    return true;

                if (position.Y - (_resizingEventTop + _resizingEventHeight) > 60 && position.X < ActualWidth * 0.5)
                    return true;

                return false;
            }
            else
            {
                int _cancelFarLeftArea = 0;
                return position.X < _cancelFarLeftArea;
            }
        }

        /// <summary>
        /// While resizing, true in the right quarter beyond the 60 px vertical distance, or within
        /// 30 px of the right edge. Otherwise it compares X with ActualWidth.
        /// </summary>
        private bool _InPageFarRightArea(Point position)
        {
            if (_resizingEvent != null)
            {
                if (_resizingEventTop - position.Y > 60 && position.X > ActualWidth * 0.75)
                    return true;

                if (position.Y - (_resizingEventTop + _resizingEventHeight) > 60 && position.X > ActualWidth * 0.75)
                    return true;

                return position.X > ActualWidth - _resizingFarLeftArea;
            }
            else
            {
                int _cancelFarLeftArea = 0;
                return position.X > ActualWidth - _cancelFarLeftArea;
            }
        }

        /// <summary>
        /// Same vertical rule with the right half and no edge strip.
        /// </summary>
        private bool _InPageCentreRightArea(Point position)
        {
            if (_resizingEvent != null)
            {
                if (_resizingEventTop - position.Y > 60 && position.X > ActualWidth * 0.5)
                    return true;

                if (position.Y - (_resizingEventTop + _resizingEventHeight) > 60 && position.X > ActualWidth * 0.5)
                    return true;

                return false;
            }
            else
            {
                int _cancelFarLeftArea = 0;
                return position.X > ActualWidth - _cancelFarLeftArea;
            }
        }

        private EventMarker _resizingEvent;

        #endregion Resizing

        /// <summary>
        /// Duration event being recorded while the video plays. Its start is fixed when the type is
        /// selected, and it reaches Events only when _InsertNewDurationEventWhilePlaying commits
        /// it.
        /// </summary>
        private EventMarker _insertOnPlayMarker;
        private EventControlBase _insertOnPlayControl;
        /// <summary>
        /// Set when an insert paused the player for an annotation; _ShowAnnotationForEvent then
        /// resumes with _lastPlayStatus.
        /// </summary>
        private bool _resumePlayer;
        private PlayStatus _lastPlayStatus;

        /// <summary>
        /// Commits inserts on release. Hit testing is restored first. A pending on-play duration
        /// takes priority over the spike and duration branches.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                _ChangeHitTestVisible(true);

                if (SelectedEventType == null)
                {
                    e.Handled = false;
                    base.OnMouseLeftButtonUp(e);
                    return;
                }

                //insert while playing, finish duration
                if (_insertOnPlayControl != null)
                {
                    _InsertNewDurationEventWhilePlaying();
                    e.Handled = true;
                }
                //non-duration events while playing
                else if (!SelectedEventType.IsDuration)
                {
                    // The spike goes where the button was released. SelectedEventType passes
                    // through null before re-arming, so the clean-up in OnPropertyChanged runs and
                    // re-selecting the same type counts as a change again.
                    _InsertNewEvent(EventControlBase.Create(SelectedEventType), e.GetPosition(this));
                    PART_Events.Children.Remove(_markerLine);
                    e.Handled = true;
                    Cursor = null;

                    SelectedEventType = null;
                    base.OnMouseLeftButtonUp(e);

                    if (MultipleInsertEventType != null)
                        SelectedEventType = MultipleInsertEventType;
                    else
                        _ChangeHitTestVisible(true);

                    _StopPlaying();

                    return;
                }
                else if (SelectedEventType.IsDuration)
                {
                    //In case just a click was done, create with MouseDown pos at least
                    if (!(_markerArea.Tag is _InsertingRectInfo))
                    {
                        // Fallback when no mouse down recorded a start. The release point becomes
                        // the start, with the trace under it looked up through DisplayService.
                        Point mouseDownSpot = e.GetPosition(this);
                        MontageTrace trace = DisplayService.GetTrace(DisplayService.ToPageTime(mouseDownSpot.X), mouseDownSpot.Y);
                        Guid traceId = Guid.Empty;
                        if (trace != null)
                            traceId = trace.TraceId;

                        _markerArea.Tag = new _InsertingRectInfo() { StartX = mouseDownSpot.X, TraceId = traceId };
                    }

                    // After committing, the rectangle is reset and removed so the next insert
                    // starts fresh.
                    _InsertEventFromMarkerArea();

                    _markerArea.Width = 0;
                    _markerArea.Tag = null;
                    PART_Events.Children.Remove(_markerArea);
                    PART_Events.Children.Remove(_markerLine);

                    e.Handled = true;
                    Cursor = null;

                    SelectedEventType = null;
                    base.OnMouseLeftButtonUp(e);

                    if (MultipleInsertEventType != null)
                        SelectedEventType = MultipleInsertEventType;
                    else
                        _ChangeHitTestVisible(true);

                    _StopPlaying();
                }
            }
            catch (Exception exception)
            {
                // Sometimes this occur due to remote service access
                // we ignore the error but it might be necessary to handling
                // in the future if we couldn't find a root cause
                try
                {
                    (this.DataContext as SignumViewModelBase).State.Error = exception;
                }
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
                catch (Exception ex)
                {
                }
#pragma warning restore RECS0022 // A catch clause that catches System.Exception and has an empty body
            }
        }

        /// <summary>
        /// The rectangle supplies the times when it is on the canvas with a set Left and non-zero
        /// width. Otherwise the event starts at the mouse and lasts QuickDuration seconds, or
        /// EventMarker.DefaultDuration when QuickDuration is 0.
        /// </summary>
        private void _InsertEventFromMarkerArea()
        {
            _ClearToolTip();

            DateTime start, end;
            double left = Canvas.GetLeft(_markerArea);

            if (!PART_Events.Children.Contains(_markerArea) ||
                      double.IsNaN(left) ||
                      _markerArea.Width == 0)
            {
                start = DisplayService.ToPageTime(Mouse.GetPosition(this).X);
                // Example: QuickDuration 5 and mouse at 10:00:00 give 10:00:00 to 10:00:05.
                end = start + TimeSpan.FromSeconds(SelectedEventType.QuickDuration == 0 ? EventMarker.DefaultDuration.TotalSeconds : SelectedEventType.QuickDuration);
            }
            else
            {
                start = DisplayService.ToPageTime(left);
                end = DisplayService.ToPageTime(left + (double)_markerArea.Width);
            }
            var eventMarker = EventControlBase.Create(SelectedEventType).CreateEvent(
                Mouse.GetPosition(this),
                DisplayService
            );
            // CreateEvent can return null, in which case nothing is added.
            if (eventMarker == null) return;

            eventMarker.StartTime = start;

            TimeSpan duration = end - start;
            // Durations shorter than EventMarker.MinimumDuration are raised to it, so a 0-pixel
            // drag still yields a visible event.
            eventMarker.Duration = (EventMarker.MinimumDuration > duration) ? EventMarker.MinimumDuration : duration;

            //if association with montage was found, reflect this on the event
            _InsertingRectInfo info = _markerArea.Tag as _InsertingRectInfo;
            // The only caller sets Tag to an _InsertingRectInfo just before this. An empty TraceId
            // leaves the marker without a trace.
            if (info.TraceId != Guid.Empty)
                eventMarker.TraceId = info.TraceId;

            //let events prepared, they are inserted in parent via binding

            if (SelectedEventType.Annotation)
                _showAnnotationForEventId = eventMarker.EventId;
            // Context event types capture the current exam context from DisplayService.
            if (SelectedEventType.IsContext)
                _SetContext(eventMarker);

            // Types with PruneTypes.Remove mark the event for instant video pruning.
            if (SelectedEventType.PruneType == PruneTypes.Remove)
            {
                eventMarker.PruneVideo = PruneVideoTypes.InstantPrune;
            }
            // Adding to Events is the insert itself; drawing follows on the next NeedsRedraw.
            Events.Add(eventMarker);
        }

        #region Context events

        /// <summary>
        /// The context comes from DisplayService at the moment of insertion.
        /// </summary>
        private void _SetContext(EventMarker marker)
        {
            marker.Context = DisplayService.GetExamContext();
        }

        #endregion Context events

        /// <summary>
        /// Right-click cancels everything: clearing MultipleInsertEventType prevents re-arming, and
        /// a pending resize is dropped without updating the event.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                Cursor = null;
                SelectedEventType = null;
                MultipleInsertEventType = null;
                if (_resizingEvent != null)
                {
                    PART_Events.Children.Remove(_markerArea);
                    _resizingEvent = null;
                    Cursor = null;
                    _ClearToolTip();
                }

                e.Handled = true;
                base.OnMouseRightButtonUp(e);
                _ChangeHitTestVisible(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Checks run in order. The zone test is first, then an on-play recording swallows clicks,
        /// then a resize is applied, then the selected type or the control under the pointer
        /// decides.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                Point mouseDownSpot = e.GetPosition(this);

                // Clicks in a resize zone are left unhandled for the base class and any outer
                // handlers. Outside resizing, these tests compare X with 0 and ActualWidth.
                if (_InPageFarLeftArea(mouseDownSpot) ||
                _InPageCentreLeftArea(mouseDownSpot) ||
                _InPageFarRightArea(mouseDownSpot) ||
                _InPageCentreRightArea(mouseDownSpot))
                {
                    e.Handled = false;
                    base.OnMouseLeftButtonDown(e);
                    return;
                }

                if (_insertOnPlayMarker != null)
                {
                    e.Handled = true;
                    return;
                }

                //autohandling on resizing
                if (_resizingEvent != null)
                {
                    _logger.Info(string.Format("Resizing event {0}", _resizingEvent.EventType));

                    DateTime mouseDown = DisplayService.ToPageTime(mouseDownSpot.X);
                    // Left handle: a click past EndTime flips the event so the old end becomes its
                    // start. Example: 10:00:00–10:00:10 clicked at 10:00:15 becomes start
                    // 10:00:10, duration 5 s; clicked at 10:00:03 it becomes 10:00:03, duration 7
                    // s.
                    if (_resizingLeftHandle)
                    {
                        if (mouseDown > _resizingEvent.EndTime)
                        { //we moved beyond right handle, adjust EndTime to mouseDown, and fix left handle to EndTime
                            _resizingEvent.Update(_resizingEvent.EndTime, mouseDown - _resizingEvent.EndTime);
                            (this.DataContext as DisplayViewModelBase)?.State?.UpdateEvent(_resizingEvent, false);
                        }
                        else
                        {
                            _resizingEvent.Update(mouseDown, _resizingEvent.EndTime - mouseDown);
                            (this.DataContext as DisplayViewModelBase)?.State?.UpdateEvent(_resizingEvent, false);
                        }
                    }
                    else
                    {
                        // Right handle mirror. Example: start 10:00:00 clicked at 09:59:55 becomes
                        // start 09:59:55, duration 5 s.
                        if (mouseDown > _resizingEvent.StartTime)
                        {
                            _resizingEvent.Update(_resizingEvent.StartTime, mouseDown - _resizingEvent.StartTime);
                            (this.DataContext as DisplayViewModelBase)?.State?.UpdateEvent(_resizingEvent, false);
                        }
                        else
                        {
                            _resizingEvent.Update(mouseDown, _resizingEvent.StartTime - mouseDown);
                            (this.DataContext as DisplayViewModelBase)?.State?.UpdateEvent(_resizingEvent, false);
                        }
                    }

                    // Resize state is cleared before the view model refresh so the redraw no
                    // longer treats the event as resizing.
                    Cursor = null;
                    e.Handled = true;
                    base.OnMouseLeftButtonDown(e);
                    _resizingEvent = null;
                    _ClearToolTip();
                    _StopPlaying();

                    (this.DataContext as DisplayViewModelBase).EventDisplayViewModel.Refresh();
                    return;
                }

                // A spike is inserted on release; the press is only consumed here.
                if (SelectedEventType != null && !SelectedEventType.IsDuration)
                {
                    e.Handled = true;
                    base.OnMouseLeftButtonDown(e);
                    _StopPlaying();
                }
                else if (SelectedEventType != null && SelectedEventType.IsDuration)
                {
                    // Stores the press X and the trace under it in Tag; later moves stretch the
                    // rectangle from this start, and release commits it.
                    e.Handled = true;

                    DateTime mouseDown = DisplayService.ToPageTime(mouseDownSpot.X);
                    MontageTrace trace = DisplayService.GetTrace(mouseDown, mouseDownSpot.Y);
                    Guid traceId = Guid.Empty;
                    if (trace != null)
                        traceId = trace.TraceId;

                    _markerArea.Tag = new _InsertingRectInfo() { StartX = e.GetPosition(this).X, TraceId = traceId };
                    _markerArea.Height = ActualHeight;
                    _markerArea.Fill = new SolidColorBrush(UITools.LongToColor(SelectedEventType.Color));
                    Canvas.SetTop(_markerArea, 0);

                    _StopPlaying();
                    return;
                }
                else if (_GetEventFromPoint(e.GetPosition(this)) != null)
                {
                    e.Handled = true;
                    base.OnMouseLeftButtonDown(e);
                    _StopPlaying();
                }
                else if (SelectedEventType == null)
                {
                    e.Handled = false;
                    base.OnMouseLeftButtonDown(e);
                    _StopPlaying();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, errors here are shown to the user in a message box.
                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>().ShowErrorMessage(
                            Strings.MessageBoxErrorCaptionString,
                            ex.ToString()
                        );
            }
        }

        /// <summary>
        /// Stops playback only when the data context is a DisplayViewModelBase whose player reports
        /// IsPlaying; errors are logged.
        /// </summary>
        private void _StopPlaying()
        {
            try
            {
                if (
                    this.DataContext is DisplayViewModelBase
                    &&
                    (this.DataContext as DisplayViewModelBase)?.State?.PlayerManager?.IsPlaying == true
                )
                {
                    (
                        this.DataContext as DisplayViewModelBase
                    ).State.PlayerManager.CurrentPlayer.StopPlay();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns the first event control in child order whose bounds contain the point; edges
        /// count as inside.
        /// </summary>
        private EventControlBase _GetEventFromPoint(Point point)
        {
            for (int i = 0; i < PART_Events.Children.Count; i++)
            {
                if (PART_Events.Children[i] is EventControlBase)
                {
                    EventControlBase item = PART_Events.Children[i] as EventControlBase;

                    double left = Canvas.GetLeft(item);
                    double top = Canvas.GetTop(item);

                    if (point.X < left || point.Y < top || point.X > left + item.ActualWidth || point.Y > top + item.ActualHeight)
                        continue;

                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// IsNotAddedToFenveza lets _ShowAnnotationForEvent discard the event if its annotation is
        /// left empty. The event is added only when Events exists.
        /// </summary>
        private void _InsertNewEvent(EventControlBase eventControl, Point position)
        {
            var eventMarker = eventControl.CreateEvent(position, DisplayService);
            if (eventMarker == null) return;

            eventMarker.IsNotAddedToFenveza = true;

            _ClearToolTip();

            if (eventControl.EventType.IsContext)
                _SetContext(eventMarker);

            if (Events != null)
            {
                if (eventControl.EventType.Annotation)
                    _showAnnotationForEventId = eventMarker.EventId;

                this.Events.Add(eventMarker);
            }

            // Reads SelectedEventType, so both callers invoke this before clearing it.
            if (SelectedEventType.PruneType == PruneTypes.Remove)
            {
                eventMarker.PruneVideo = PruneVideoTypes.InstantPrune;
            }
        }

        /// <summary>
        /// Closes and detaches the tooltip so _ShowToolTip builds a fresh one next time.
        /// </summary>
        private void _ClearToolTip()
        {
            var tip = ToolTip as ToolTip;
            if (tip != null)
            {
                tip.IsOpen = false;
                ToolTip = null;
            }
        }

        #endregion Mouse events

        /// <summary>
        /// Setting null triggers the clean-up in OnPropertyChanged.
        /// </summary>
        public void CancelOngoingInsert()
        {
            this.SelectedEventType = null;
            _ClearToolTip();
        }

        #region Overload methods

        /// <summary>
        /// Central reaction to dependency property changes: redraw requests, insert arming and
        /// teardown, and playback-driven recording. After base handling, it opens a pending
        /// annotation dialog.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Resetting NeedsRedraw to false re-enters this method with false, which does not
                // draw again.
                if (e.Property == NeedsRedrawProperty && (Boolean)e.NewValue)
                {
                    _DrawEvents();
                    NeedsRedraw = false;
                }

                // The whole reaction sits inside the subscriber check, so it only runs when
                // something listens to PropertyChanged.
                if (e.Property == SelectedEventTypeProperty)
                {
                    if (this.PropertyChanged != null)
                    {
                        _ChangeHitTestVisible(false);
                        this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedEventType"));

                        // On deselection, previews and resize are torn down. A recorded on-play
                        // duration is committed rather than lost.
                        if (SelectedEventType == null)
                        {
                            Cursor = null;
                            PART_Events.Children.Remove(_markerLine);
                            _markerArea.Tag = null;
                            PART_Events.Children.Remove(_markerArea);
                            _resizingEvent = null;

                            if (_insertOnPlayMarker != null)
                            {
                                _InsertNewDurationEventWhilePlaying();
                            }
                        }
                        else
                        {
                            // Playback-aware insertion needs a DisplayViewModelBase data context.
                            if (!(this.DataContext is DisplayViewModelBase))
                                return;
                            var state = (this.DataContext as DisplayViewModelBase);
                            // While the video player plays, the event goes at the player position
                            // instead of following the mouse.
                            if (state.State.PlayerManager.IsPlaying
                                && state.State.PlayerManager.CurrentPlayer.PlayerId == PlayerTypes.VideoPlayerId)
                            {
                                EventControlBase inserter = EventControlBase.Create(SelectedEventType);
                                double leftPix = state.ToPixel(state.State.PlayerManager.CurrentPlayer.Position);

                                // A duration only records its start here. It grows on
                                // PlayerPosition changes and is committed on release, stop or
                                // deselection.
                                if (SelectedEventType.IsDuration)
                                {
                                    _insertOnPlayControl = EventControlBase.Create(SelectedEventType);
                                    _insertOnPlayMarker = _insertOnPlayControl.CreateEvent(new Point(leftPix, 0), DisplayService);
                                    _insertOnPlayMarker.EventType = SelectedEventType;
                                    _lastPlayStatus = state.State.PlayerManager.CurrentPlayer.PlayStatus;
                                    return;
                                }
                                else
                                {
                                    // A spike is inserted at once. Annotation types pause the
                                    // player first, and it resumes after the dialog.
                                    _lastPlayStatus = state.State.PlayerManager.CurrentPlayer.PlayStatus;

                                    if (SelectedEventType.Annotation)
                                    {
                                        _lastPlayStatus = state.State.PlayerManager.PauseCurrentPlayer();
                                        _resumePlayer = true;
                                    }

                                    _InsertNewEvent(inserter, new Point(leftPix, 0));
                                    // Re-enters OnPropertyChanged with null. No on-play marker is
                                    // pending here, so that pass only clears the previews.
                                    SelectedEventType = null;
                                    return;
                                }
                            }
                            else
                            {
                                // When not playing, the preview is shown and follows the mouse.
                                _resizingEvent = null;
                                PART_Events.Children.Remove(_markerArea);
                                _ChangeCursor(Mouse.GetPosition(this));

                                _SetMarkerArea();
                            }
                        }
                    }
                }
                else if (e.Property == MultipleInsertEventTypeProperty)
                {
                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("MultipleInsertEventType"));
                }
                else if (e.Property == PlayerPositionProperty &&
                            _insertOnPlayMarker != null)
                {
                    // Playing extends the end to the player position; rewinding moves the start
                    // back and keeps the end. Example: start 10:00:00 at position 10:00:04 gives 4
                    // s; end 10:00:04 rewound to 09:59:58 gives start 09:59:58 and 6 s. Each
                    // update adds a control that remains until _DrawEvents clears the canvas.
                    if (_lastPlayStatus == PlayStatus.Playing)
                    {
                        _insertOnPlayMarker.Duration = PlayerPosition - _insertOnPlayMarker.StartTime;

                        _logger.Debug("EventLayer: Updating duration of a _insertOnPlayMarker");
                        var control = _CreateEventControl(_insertOnPlayMarker);
                        _eventControls.Add(control);
                        PART_Events.Children.Add(control);
                    }
                    else if (_lastPlayStatus == PlayStatus.Rewinding)
                    {
                        DateTime endTime = _insertOnPlayMarker.EndTime;
                        _insertOnPlayMarker.StartTime = PlayerPosition;
                        _insertOnPlayMarker.Duration = endTime - _insertOnPlayMarker.StartTime;

                        _logger.Debug("EventLayer: Updating duration of a _insertOnPlayMarker");
                        var control = _CreateEventControl(_insertOnPlayMarker);
                        _eventControls.Add(control);
                        PART_Events.Children.Add(control);
                    }
                }
                else if (e.Property == PlayerStoppingProperty)
                {
                    // A change to PlayerStopping commits the pending recording, if any, and clears
                    // the selection.
                    _InsertNewDurationEventWhilePlaying();
                }

                base.OnPropertyChanged(e);

                // The dialog waits until _DrawEvents has created the matching action control,
                // which happens after the parent's redraw. The call is queued at SystemIdle
                // priority, and Invoke waits for it to finish.
                if (_showAnnotationForEventId != Guid.Empty)
                {
                    var ctrl = _actionControls.SingleOrDefault(marker => marker.EventId == _showAnnotationForEventId);
                    if (ctrl != null)
                    {
                        _showAnnotationForEventId = System.Guid.Empty;
                        this.Dispatcher.Invoke(
                                new Action(
                                    () => { this._ShowAnnotationForEvent(ctrl); }
                                    ),
                            System.Windows.Threading.DispatcherPriority.SystemIdle);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and passed to State.Error.
                _logger.Error(ex);
                State.Error = ex;
            }
        }

        /// <summary>
        /// Opens the dialog, resumes the player if an insert paused it, then either drops a new
        /// event left without annotation or pushes the update. It clears the new-event flag and
        /// redraws.
        /// </summary>
        private void _ShowAnnotationForEvent(EventActionControls ctrl)
        {
            try
            {
                ctrl.ShowAnnotationDialog();

                if (_resumePlayer)
                {
                    _resumePlayer = false;
                    (
                        this.DataContext as DisplayViewModelBase
                    )?.State?.PlayerManager?.ResumeCurrentPlayer(_lastPlayStatus);
                    _lastPlayStatus = PlayStatus.Stopped;
                }

                //in case of a spike, remove empty annotations
                if (
                    ctrl.EventMarker.IsNotAddedToFenveza &&
                    string.IsNullOrEmpty(ctrl.EventMarker.Annotation)
                )
                {
                    // Only events still marked IsNotAddedToFenveza are removed, so editing an
                    // existing event to empty keeps it.
                    Events.Remove(Events.FirstOrDefault(w => w.EventId == ctrl.EventMarker.EventId));
                    (this.DataContext as DisplayViewModelBase)?.State?.UpdateEvent(ctrl.EventMarker, true);
                }
                else
                {
                    (this.DataContext as DisplayViewModelBase)?.State?.UpdateEvent(ctrl.EventMarker, false);
                }
                // Cleared so later dialogs on the same event treat it as existing.
                ctrl.EventMarker.IsNotAddedToFenveza = false;

                _DrawEvents();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion Overload methods

        /// <summary>
        /// Show the marker at correct position
        /// </summary>
        private void _SetMarkerArea()
        {
            // Nothing is shown without a display to size against, or while an on-play recording is
            // pending.
            if (DisplayService == null)
                return;

            if (_insertOnPlayMarker != null)
                return;

            if (SelectedEventType.IsDuration)
            {
                this._markerArea.Height = ActualHeight;
                // Width is the quick duration (3 s if unset) as a fraction of the displayed span.
                // Example: 3 s on a 30 s page 900 px wide gives 90 px. Left starts at ActualWidth
                // until the first mouse move places it.
                this._markerArea.Width = (SelectedEventType.QuickDuration == 0 ? 3 : SelectedEventType.QuickDuration) / DisplayService.DisplayInfo.Duration.TotalSeconds * ActualWidth;
                Canvas.SetLeft(_markerArea, ActualWidth);

                _markerArea.Fill = new SolidColorBrush(UITools.LongToColor(SelectedEventType.Color));
                PART_Events.Children.Add(_markerArea);
            }
            else
            {
                // The spike line is added only if absent, since an element can have just one
                // parent.
                _markerLine.Y1 = 0;
                _markerLine.Y2 = ActualHeight;
                if (!PART_Events.Children.Contains(_markerLine))
                    PART_Events.Children.Add(_markerLine);
            }
        }

        /// <summary>
        /// Inserts duration event used while playing (with insert while playing)
        /// </summary>
        private void _InsertNewDurationEventWhilePlaying(string annotation = null)
        {
            // Commits the recorded duration, with context and optional annotation text from a key
            // press. Annotation types pause the player for the dialog.
            if (_insertOnPlayMarker != null)
            {
                if (_insertOnPlayMarker.EventType.IsContext)
                {
                    _SetContext(_insertOnPlayMarker);
                }

                if (!string.IsNullOrEmpty(annotation))
                    _insertOnPlayMarker.Annotation = annotation;

                if (Events != null)
                {
                    if (_insertOnPlayMarker.EventType.Annotation)
                    {
                        _showAnnotationForEventId = _insertOnPlayMarker.EventId;
                        var state = (this.DataContext as DisplayViewModelBase);
                        _lastPlayStatus = state.State.PlayerManager.PauseCurrentPlayer();
                        _resumePlayer = true;
                    }

                    this.Events.Add(_insertOnPlayMarker);
                }
            }

            // Fields are cleared before SelectedEventType, so the re-entrant OnPropertyChanged
            // sees no pending marker and does not commit again.
            _insertOnPlayMarker = null;
            _insertOnPlayControl = null;
            SelectedEventType = null;
        }

        /// <summary>
        /// Toggles hit testing on every drawn event control, writing only where the value differs.
        /// </summary>
        private void _ChangeHitTestVisible(bool change)
        {
            for (int i = 0; i < _eventControls.Count; i++)
            {
                var eventItem = _eventControls[i];
                if (eventItem.IsHitTestVisible != change)
                    eventItem.IsHitTestVisible = change;
            }
        }

        private List<EventControlBase> _eventControls;
        private List<EventActionControls> _actionControls;

        /// <summary>
        /// Last span passed to DragEvent.
        /// </summary>
        private double _lastX1;
        private double _lastX2;

        /// <summary>
        /// Rebuilds the whole canvas. Clearing Children also removes the previews, so a duration
        /// preview is re-added. Above play speed 60, nothing is drawn. Old action-control handlers
        /// are detached before the lists are reset.
        /// </summary>
        private void _DrawEvents()
        {
            PART_Events.Children.Clear();
            if (SelectedEventType != null && SelectedEventType.IsDuration)
                _SetMarkerArea();

            if (
                (DisplayService as IReviewDisplay)?.IsPlaying == true
                && (DisplayService as IReviewDisplay)?.PlaySpeed > 60
            )
            {
                return;
            }

            foreach (var item in _actionControls)
            {
                item.TemplateApplied -= _ActionsTemplateApplied;
                item.DeleteEvent -= _ActionsDeleteEvent;
                item.SwitchContext -= _ActionsSwitchContext;
            }

            _eventControls.Clear();
            _actionControls.Clear();

            if (Events == null || Events.Count == 0)
                return;

            var listEventsDrawn = new List<Rect>();
            // Longest events are placed first so they take the top rows; shorter overlapping
            // events are pushed below them.
            List<EventMarker> events = Events.OrderByDescending(x => x.Duration).ToList();

            for (int i = 0; i < events.Count; i++)
            {
                EventMarker eventMarker = events[i];

                Rect pos = _GetEventRect(listEventsDrawn, eventMarker);
                EventControlBase control = _CreateEventControl(eventMarker, pos.Top);
                control.Margin = new Thickness(0);

                // Each action control wraps its event control. It is added first, so the event
                // control draws above it.
                EventActionControls actionControl = new EventActionControls(control);
                actionControl.TemplateApplied += new EventHandler(_ActionsTemplateApplied);
                actionControl.Labels = Labels;
                actionControl.DeleteEvent += new EventHandler<EventControlBaseEventArgs>(_ActionsDeleteEvent);

                // The context switch handler is attached only to markers that carry a context.
                if (eventMarker.Context != null)
                    actionControl.SwitchContext += new EventHandler<EventControlBaseEventArgs>(_ActionsSwitchContext);
                PART_Events.Children.Add(actionControl);
                PART_Events.Children.Add(control);

                _eventControls.Add(control);
                _actionControls.Add(actionControl);

                // Only duration events without a trace reserve space; spikes and trace-bound
                // events never push others down.
                var traceId = eventMarker.TraceId.GetValueOrDefault(Guid.Empty);
                if (eventMarker.Duration > TimeSpan.Zero && traceId == Guid.Empty)
                {
                    listEventsDrawn.Add(pos);
                }
            }
        }

        /// <summary>
        /// Spikes get a 1 px wide rect. Every event occupies a 10 px high row at the top offset
        /// found by _GetTopShift.
        /// </summary>
        private Rect _GetEventRect(List<Rect> _listEventsDrawn, EventMarker marker)
        {
            double leftPos = DisplayService.ToPixel(marker.StartTime);
            double rightPos = leftPos + 1;
            if (marker.Duration > TimeSpan.Zero)
                rightPos = DisplayService.ToPixel(marker.EndTime);

            double EventHeight = 10;
            double topPos = _GetTopShift(_listEventsDrawn, leftPos, rightPos);
            return new Rect(leftPos, topPos, rightPos - leftPos, EventHeight);
        }

        /// <summary>
        /// Moves down until the rect intersects none already drawn. The first step is 36 px (26 +
        /// 10), and later steps are 26 px. Example: drawn rects at 0 and 36 on the same span are
        /// skipped, giving 62. IntersectsWith counts touching edges as overlap.
        /// </summary>
        private static double _GetTopShift(List<Rect> listEventsDrawn, double leftPos, double rightPos)
        {
            double EventHeight = 10;
            double ShiftForLabel = 26;

            int overlapCount = 0;
            double topPos = 0;

            while (true)
            {
                Rect current = new Rect(leftPos, topPos, rightPos - leftPos, EventHeight);

                int count = listEventsDrawn.Count(x => x.IntersectsWith(current));
                if (count == 0)
                    break;

                overlapCount++;
                topPos += ShiftForLabel;

                if (overlapCount == 1)
                    topPos += 10;
            }
            return topPos;
        }

        /// <summary>
        /// Checks the switch-context toggle on the control that owns the current exam context.
        /// </summary>
        private void _ActionsTemplateApplied(object sender, EventArgs e)
        {
            EventActionControls action = sender as EventActionControls;
            action.SetSwitchContextToggleButtonChecked(CurrentExamContextOwnerId == action.EventId);
        }

        /// <summary>
        /// The marker becomes the owner of its own context before the command runs.
        /// </summary>
        private void _ActionsSwitchContext(object sender, EventControlBaseEventArgs e)
        {
            try
            {
                if (SwitchExamContextCommand != null && SwitchExamContextCommand.CanExecute(null))
                {
                    e.EventControlBase.EventMarker.Context.OwnerId =
                        e.EventControlBase.EventMarker.EventId;
                    SwitchExamContextCommand.Execute(e.EventControlBase.EventMarker);
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// SingleOrDefault throws when two markers share the id; a missing id yields null, which
        /// Remove ignores.
        /// </summary>
        private void _ActionsDeleteEvent(object sender, EventControlBaseEventArgs e)
        {
            try
            {
                EventMarker marker = e.EventControlBase.EventMarker;
                EventMarker toRemove = Events.SingleOrDefault(ev => ev.EventId == marker.EventId);
                Events.Remove(toRemove);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// Every event control gets the display, this layer and State; canvasTopShift sets its
        /// vertical row.
        /// </summary>
        private EventControlBase _CreateEventControl(EventMarker marker, double canvasTopShift = 0)
        {
            return EventControlBase.Create(marker.EventType, marker, DisplayService, this, State, canvasTopShift);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ignores calls within one second of the previous one. Example: calls at 0.0 s and 0.6 s
        /// insert once, and a call at 1.2 s inserts again. A pending on-play duration takes the key
        /// as its annotation instead.
        /// </summary>
        internal void InsertAnnotationEvent(string key)
        {
            //Prevents delay between property changed event (for default player) and keypress
            if ((DateTime.Now - _lastAnnotationAdded) < TimeSpan.FromSeconds(1))
                return;

            _lastAnnotationAdded = DateTime.Now;
            if (_insertOnPlayMarker != null)
            {
                _InsertNewDurationEventWhilePlaying(key);
                return;
            }

            var player = (this.DataContext as DisplayViewModelBase).State.PlayerManager.CurrentPlayer;
            DateTime current;
            // With the video player, the event goes at its position and playback resumes after the
            // dialog. Otherwise the time at the horizontal centre is used. The player is paused in
            // both cases.
            if (player != null && player.PlayerId == PlayerTypes.VideoPlayerId)
            {
                _lastPlayStatus = player.PlayStatus;
                current = player.Position;
                _resumePlayer = true;
            }
            else
            {
                current = (this.DataContext as DisplayViewModelBase).ToPageTime(ActualWidth / 2);
            }
            (this.DataContext as DisplayViewModelBase).State.PlayerManager.PauseCurrentPlayer();

            // Zero-length annotation event whose text is the key; the new id makes the dialog open
            // once its control is drawn.
            var eventMarker = new EventMarker(
                current,
                TimeSpan.Zero,
                EventTypes.Annotation,
                key,
                null);

            // Marked new so that an empty annotation removes it again.
            eventMarker.IsNotAddedToFenveza = true;
            eventMarker.EventId = System.Guid.NewGuid();
            _showAnnotationForEventId = eventMarker.EventId;
            Events.Add(eventMarker);
        }

        /// <summary>
        /// Same placement rule as InsertAnnotationEvent, but no pause, dialog or throttle. Failures
        /// are logged with the type's name.
        /// </summary>
        internal void InsertEvent(EventType eventType)
        {
            try
            {
                var player = (this.DataContext as DisplayViewModelBase).State.PlayerManager.CurrentPlayer;
                DateTime current;
                if (player != null && player.PlayerId == PlayerTypes.VideoPlayerId)
                {
                    current = player.Position;
                }
                else
                {
                    current = (this.DataContext as DisplayViewModelBase).ToPageTime(ActualWidth / 2);
                }

                var eventMarker = new EventMarker(
                    current,
                    TimeSpan.Zero,
                    eventType.EventTypeId, "",
                    null);
                eventMarker.EventId = System.Guid.NewGuid();
                Events.Add(eventMarker);
            }
            catch (Exception ex)
            {
                string eventTypeName = eventType == null ? "null" : eventType.ToString();
                _logger.Error("InsertEvent failed. eventType is " + eventTypeName, ex);
            }
        }

        /// <summary>
        /// Start pixel and trace of a duration insert, kept in _markerArea.Tag from mouse down
        /// until the event is committed.
        /// </summary>
        private class _InsertingRectInfo
        {
            public double StartX { get; set; }

            public Guid TraceId { get; set; }
        }
    }
}
