/*
 * Base WPF control for one event marker on an event layer: it shows a cloned copy of a marker and
 * lets the user move it, or resize it by named template handles, through a blocking
 * DragDrop.DoDragDrop loop. A press on a handle, or a mouse move with the left button held, starts
 * _DoDragDrop. That registers preview drag-over and drop handlers on the layer, and each drag-over
 * goes through _MouseMove, which snaps the point to page time and then calls _Move or _Resize.
 * When the drag ends, the abstract _Save gets the original marker and the handlers are removed.
 * Derived classes supply drawing, marker lines, tooltip text and saving, and the static Create
 * methods pick the derived class from the event type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Localization;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Globalization;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls
{
    [TemplatePart(Name = ElementLeftHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementTopLeftHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementTopHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementTopRightHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementTopRightHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementBottomRightHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementBottomHandle, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementBottomLeftHandle, Type = typeof(FrameworkElement))]
    public abstract class EventControlBase : Control
    {
        /// <summary>
        /// _GetHandleFromElement strips "PART_" and "Handle" from these names, so each remainder
        /// must be a ResizeHandles member, e.g. "PART_TopLeftHandle" gives "TopLeft".
        /// </summary>
        private const string ElementLeftHandle = "PART_LeftHandle";
        private const string ElementTopLeftHandle = "PART_TopLeftHandle";
        private const string ElementTopHandle = "PART_TopHandle";
        private const string ElementTopRightHandle = "PART_TopRightHandle";
        private const string ElementRightHandle = "PART_RightHandle";
        private const string ElementBottomRightHandle = "PART_BottomRightHandle";
        private const string ElementBottomHandle = "PART_BottomHandle";
        private const string ElementBottomLeftHandle = "PART_BottomLeftHandle";
        /// <summary>
        /// Offsets to be used in drag and drop.
        /// </summary>
        protected double _clickOffsetY;
        /// <summary>
        /// Position of the press inside this control; _Move subtracts it from the drag point so the
        /// grabbed spot stays under the cursor. _DoDragDrop resets only the X part when the drag
        /// ends.
        /// </summary>
        protected double _clickOffsetX;
        /// <summary>
        /// Added to a computed top only by _ShiftTopPosition, and only when that top is exactly 0.
        /// </summary>
        protected double _canvasTopShift;


        /// <summary>
        /// The marker instance passed in, while EventMarker holds its clone. Drag edits change only
        /// the clone, a few properties are mirrored by _MarkerPropertyChanged, and _Save receives
        /// this instance.
        /// </summary>
        private EventMarker _activeEventMarker;
        protected IDisplayBase _Display;
        /// <summary>
        /// Last drag position in layer coordinates, X snapped in _MouseMove; (-1,-1) outside a
        /// drag.
        /// </summary>
        private Point _dragPoint;
        /// <summary>
        /// Canvas coordinate of the edge opposite the grabbed handle. It is NaN after each handle
        /// press until the first drag-over computes it.
        /// </summary>
        private double _startFixedX;
        private double _startFixedY;

        public static readonly DependencyProperty ActionControlsVisitilityProperty =
            DependencyProperty.Register("ActionControlsVisitility", typeof(Visibility), typeof(EventControlBase));

        public Visibility ActionControlsVisitility
        {
            get { return (Visibility)GetValue(ActionControlsVisitilityProperty); }
            set { SetValue(ActionControlsVisitilityProperty, value); }
        }

        protected double _MinY
        {
            get { return 10; }
        }

        protected double _OffsetY
        {
            get { return 20; }
        }

        /// <summary>
        /// Flags of the handle that was pressed; NoHandles means the body was grabbed, so dragging
        /// moves the control.
        /// </summary>
        protected ResizeHandles _ResizeHandles { get; private set; }
        protected bool _IsResizing { get { return _ResizeHandles != ResizeHandles.NoHandles; } }
        
        private bool _mouseDownOnThisEvent;
        /// <summary>
        /// Needs a marker plus a left press seen by this control since the last release. Preview
        /// events tunnel, so OnPreviewMouseLeftButtonDown sets the flag before a handle's own
        /// preview handler runs.
        /// </summary>
        protected bool _CanDragDrop { get { return HasMarker && _mouseDownOnThisEvent; } }

        protected bool _IsDragging { get; private set; }

        public event Action IsSelectedChanged;
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(EventControlBase), new PropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
                if (IsSelectedChanged != null)
                {
                    // Raised at ApplicationIdle priority, so subscribers run after pending input
                    // and layout work. It is raised on every set through this property, even when
                    // the value does not change.
                    Dispatcher.BeginInvoke(IsSelectedChanged, DispatcherPriority.ApplicationIdle);
                }
            }
        }

        /// <summary>
        /// Built from the event type's colour via LongToColor. The constructors call this after
        /// EventType is assigned, and an override runs before the derived constructor body.
        /// </summary>
        protected virtual SolidColorBrush _GetHoverBrush()
        {
            return new SolidColorBrush(EventType.Color.LongToColor());
        }

        public static readonly DependencyProperty HoverColorBrushProperty =
            DependencyProperty.Register("HoverColorBrush", typeof(SolidColorBrush), typeof(EventControlBase));

        public SolidColorBrush HoverColorBrush
        {
            get { return (SolidColorBrush)GetValue(HoverColorBrushProperty); }
            set { SetValue(HoverColorBrushProperty, value); }
        }

        /// <summary>
        /// Duration types get EventMarker.DefaultDuration, others zero; CreateEvent replaces it
        /// when QuickDuration is positive.
        /// </summary>
        private TimeSpan _DefaultDuration
        {
            get {
                if (EventType != null && EventType.IsDuration)
                {
                    return EventMarker.DefaultDuration;
                }
                return TimeSpan.Zero;
            }
        }

        public EventType EventType { get; private set; }

        public EventMarker EventMarker { get; set; }

        protected EventLayer _EventLayer { get; private set; }

        /// <summary>
        /// A shift of zero or less leaves _canvasTopShift at 0.
        /// </summary>
        public EventControlBase(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent, double canvasTopShift)
            : this(type, marker, display, parent)
        {
            if (canvasTopShift > 0)
            {
                _canvasTopShift = canvasTopShift;
            }
        }

        public EventControlBase(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent)
        {
            EventType = type;
            _activeEventMarker = marker;
            // The marker is cloned so that drag edits leave the stored marker alone until _Save.
            // IsNotAddedToFenveza is copied explicitly onto the clone.
            EventMarker = marker.Clone() as EventMarker;
            EventMarker.IsNotAddedToFenveza = marker.IsNotAddedToFenveza;
            _Display = display;
            // HasMarker gates handle subscription in OnApplyTemplate and the tooltip text.
            HasMarker = (EventMarker != null);
            HoverColorBrush = _GetHoverBrush();
            // Listens on the clone; CleanUp removes this handler.
            EventMarker.PropertyChanged += _MarkerPropertyChanged;
            _IsDragging = false;
            _dragPoint = new Point(-1, -1);
            _EventLayer = parent;
            _ResizeHandles = ResizeHandles.NoHandles;
        }

        /// <summary>
        /// Copies only these four properties from the clone to the active marker as soon as they
        /// change. Start time and duration changed by dragging reach the stored marker only through
        /// _Save.
        /// </summary>
        private void _MarkerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumericalValue") _activeEventMarker.NumericalValue = EventMarker.NumericalValue;
            if (e.PropertyName == "Annotation") _activeEventMarker.Annotation = EventMarker.Annotation;
            if (e.PropertyName == "PruneVideo") _activeEventMarker.PruneVideo = EventMarker.PruneVideo;
            if (e.PropertyName == "EnumerationValue") _activeEventMarker.EnumerationValue = EventMarker.EnumerationValue;
        }

        /// <summary>
        /// Marker-less form used by Create(EventType): it has no display or layer, and since
        /// HasMarker is false no handles are wired. It serves to build new markers through
        /// CreateEvent.
        /// </summary>
        public EventControlBase(EventType type, int canvasTopShift = 0)
        {
            EventType = type;
            HasMarker = false;
            HoverColorBrush = _GetHoverBrush();
            _IsDragging = false;
            _dragPoint = new Point(-1, -1);
            _canvasTopShift = canvasTopShift;
        }

    

        

        /// <summary>
        /// Template parts that are missing are skipped by _Subscribe.
        /// </summary>
        private void _SubscribeToHandles()
        {
            _Subscribe(ElementLeftHandle);
            _Subscribe(ElementTopLeftHandle);
            _Subscribe(ElementTopHandle);
            _Subscribe(ElementTopRightHandle);
            _Subscribe(ElementRightHandle);
            _Subscribe(ElementBottomRightHandle);
            _Subscribe(ElementBottomHandle);
            _Subscribe(ElementBottomLeftHandle);
        }

        /// <summary>
        /// These four are true only during a drag with the matching flag set; _Resize swaps the
        /// flags when a drag crosses the fixed edge.
        /// </summary>
        protected bool _IsDraggingLeft
        {
            get { return _IsDragging && (_ResizeHandles & ResizeHandles.Left) == ResizeHandles.Left; }
        }

        protected bool _IsDraggingRight
        {
            get { return _IsDragging && (_ResizeHandles & ResizeHandles.Right) == ResizeHandles.Right; }
        }

        protected bool _IsDraggingTop
        {
            get { return _IsDragging && (_ResizeHandles & ResizeHandles.Top) == ResizeHandles.Top; }
        }

        protected bool _IsDraggingBottom
        {
            get { return _IsDragging && (_ResizeHandles & ResizeHandles.Bottom) == ResizeHandles.Bottom; }
        }

        protected bool _IsMoving
        {
            // Dragging with no handle flag at all, i.e. the body was grabbed.
            get { return _IsDragging && (_ResizeHandles & ResizeHandles.AllHandles) == 0; }
        }

        private void _Subscribe(string name)
        {
            FrameworkElement fe = GetTemplateChild(name) as FrameworkElement;
            if (fe != null)
            {
                fe.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(_HandlePreviewMouseLeftButtonDown);
                // The cursor shows the axis the handle resizes along.
                fe.Cursor = _GetCursor(_GetHandleFromElement(fe));
            }
        }

        private Cursor _GetCursor(ResizeHandles handle)
        {
            if (handle == ResizeHandles.Left || handle == ResizeHandles.Right) { return Cursors.SizeWE; }
            if (handle == ResizeHandles.Top || handle == ResizeHandles.Bottom) { return Cursors.SizeNS; }
            if (handle == ResizeHandles.TopLeft || handle == ResizeHandles.BottomRight) { return Cursors.SizeNWSE; }
            if (handle == ResizeHandles.TopRight || handle == ResizeHandles.BottomLeft) { return Cursors.SizeNESW; }
            return Cursors.Arrow;
        }

        /// <summary>
        /// Only the Left and Right flags count, and Left wins when both are set; the layer call
        /// gets true for the left edge.
        /// </summary>
        public void StartResizingWidthHandle(ResizeHandles handles)
        {
            if (!_EventLayer.ContainsMarkerArea) { return; }

            //  Left
            if ((handles & ResizeHandles.Left) == ResizeHandles.Left) { 
                _EventLayer.StartResizing(_activeEventMarker, true); 
                return; 
            }

            //  Right
            if ((handles & ResizeHandles.Right) == ResizeHandles.Right)
            {
                _EventLayer.StartResizing(_activeEventMarker, false);
            }
        }

        /// <summary>
        /// Checks Right before Left. The event is marked handled whenever crossing segments is
        /// allowed, even when the source is no handle.
        /// </summary>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (!_CanCrossSegments)
            {
                return;
            }
            FrameworkElement el = e.OriginalSource as FrameworkElement;
            _ResizeHandles = _GetHandleFromElement(el);
            e.Handled = true;
            //  Right
            if ((_ResizeHandles & ResizeHandles.Right) == ResizeHandles.Right)
            {
                _EventLayer.StartResizing(_activeEventMarker, false);
                return;
            }

            //  Left
            if ((_ResizeHandles & ResizeHandles.Left) == ResizeHandles.Left)
            {
                _EventLayer.StartResizing(_activeEventMarker, true);
                return;
            }
        }

        private void _HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement el = sender as FrameworkElement;
            _ResizeHandles = _GetHandleFromElement(el);
            // Resetting to NaN makes _MouseMove take the fixed edges from the geometry current at
            // the first drag-over.
            _startFixedX = double.NaN;
            _startFixedY = double.NaN;

            if (!_EventLayer.ContainsMarkerArea)
            {
                return;
            }
            // A single click starts the drag at once and DoDragDrop blocks until it ends. A double
            // click stays unhandled so it can reach OnPreviewMouseDoubleClick.
            if (e.ClickCount == 1)
            {
                if (EventType.IsEventMarkerChangeable)
                {
                    _DoDragDrop(e.GetPosition(this));
                }
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        private ResizeHandles _GetHandleFromElement(FrameworkElement element)
        {
            // E.g. "PART_BottomLeftHandle" becomes "BottomLeft". Enum.IsDefined is case-sensitive,
            // and any name that does not match gives NoHandles.
            string name = element.Name.Replace("PART_", "").Replace("Handle", "");
            if (Enum.IsDefined(typeof(ResizeHandles), name))
            {
                return (ResizeHandles)Enum.Parse(typeof(ResizeHandles), name);
            }
            return ResizeHandles.NoHandles;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (HasMarker)
            {
                _SubscribeToHandles();
            }
        }

        protected double _GetWidthInPixels(TimeSpan duration)
        {
            // Paper speed times seconds, divided by pixel width in mm; e.g. 30 × 2 s / 0.25 = 240
            // pixels.
            return _Display.PaperSpeed * duration.TotalSeconds / _Display.PixelWidthMM;
        }

        /// <summary>
        /// Keeps the given display and returns null if it or its InfoManager is missing. X is
        /// converted to page time, and that time with Y picks the trace.
        /// </summary>
        public EventMarker CreateEvent(Point positionXY, IDisplayBase display)
        {
            _Display = display;
            if (_Display == null || _Display.InfoManager == null) { return null; }
            DateTime pageTime = _Display.ToPageTime(positionXY.X);
            MontageTrace montageTrace = _Display.GetTrace(pageTime, positionXY.Y);
            var duration = _DefaultDuration;
            if (EventType.QuickDuration > 0)
            {
                duration = TimeSpan.FromSeconds(EventType.QuickDuration);
            }
            EventMarker marker = new EventMarker(pageTime, duration, EventType.EventTypeId);
            marker.SetTrace(montageTrace);
            // Input and Selection types both start from the type's DefaultValue; other numerical
            // types keep the marker's own value.
            if (EventType.NumericalType == (int)EventNumericalTypes.Input) { marker.NumericalValue = EventType.DefaultValue; }
            if (EventType.NumericalType == (int)EventNumericalTypes.Selection) { marker.NumericalValue = EventType.DefaultValue; }
            _SetExtraData(marker, positionXY);
            return marker;
        }


        public static readonly DependencyProperty HasMarkerProperty =
            DependencyProperty.Register("HasMarker", typeof(bool), typeof(EventControlBase));

        public bool HasMarker
        {
            get { return (bool)GetValue(HasMarkerProperty); }
            set { SetValue(HasMarkerProperty, value); }
        }

        public static readonly DependencyProperty EventMaxWidthProperty =
            DependencyProperty.Register("EventMaxWidth", typeof(double), typeof(EventControlBase));

        public double EventMaxWidth
        {
            get { return (double)GetValue(EventMaxWidthProperty); }
            set { SetValue(EventMaxWidthProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Redrawing is skipped mid-move or mid-resize so layout does not overwrite the
            // geometry the drag is setting; the tooltip is rebuilt with it.
            if (!sizeInfo.NewSize.IsEmpty && !_IsMoving && !_IsResizing)
            {
                _DrawEvent();
                ToolTip = _GetToolTip();
            }
        }


        public static readonly DependencyProperty EventHeightProperty =
            DependencyProperty.Register("EventHeight", typeof(double), typeof(EventControlBase));

        public double EventHeight
        {
            get { return (double)GetValue(EventHeightProperty); }
            set { SetValue(EventHeightProperty, value); }
        }

        /// <summary>
        /// Element whose edges mark the event's extent. When a derived class returns an inner
        /// element, _MouseMove maps its edges into this control to find the fixed edge.
        /// </summary>
        protected virtual FrameworkElement _EventElement
        {
            get { return this; }
        }

        protected virtual bool _CanCrossSegments
        {
            get { return true; }
        }

        protected abstract void _Save(EventMarker active);
        protected abstract void _DrawEvent();

        /// <summary>
        /// Hook called after Canvas.Left and Canvas.Top have already been set.
        /// </summary>
        protected virtual void _Move(Point oldPosition, Point newPosition)
        {
        }
        /// <summary>
        /// Only time changes here, from X: a left drag keeps the end fixed. E.g. start 10:00:05
        /// with 3 s ends 10:00:08; a drag to 10:00:06 gives 2 s. Vertical sizes are ignored.
        /// </summary>
        protected virtual void _Resize(Point newMousePosition, Size oldSize, Size newSize)
        {
            if (_IsDraggingLeft)
            {
                DateTime end = EventMarker.EndTime;
                EventMarker.StartTime = _Display.ToPageTime(newMousePosition.X);
                EventMarker.Duration = end - EventMarker.StartTime;
            }
            else if (_IsDraggingRight)
            {
                EventMarker.Duration = _Display.ToPageTime(newMousePosition.X) - EventMarker.StartTime;
            }
        }
        protected virtual void _SetExtraData(EventMarker marker, Point positionXY)
        {
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _mouseDownOnThisEvent = true;

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _mouseDownOnThisEvent = false;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            try
            {
                // When a drag is not allowed, the move is swallowed only if a layer exists and has
                // no marker area.
                if (!_CanDragDrop)
                {
                    e.Handled = (_EventLayer != null) && !_EventLayer.ContainsMarkerArea;
                    return;
                }

                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // A released button ends the dragging state.
                    _IsDragging = false;
                    return;
                }

                // Prevents starting a second drag while one is running.
                if (_IsDragging)
                {
                    return;
                }

                if (_EventLayer.ContainsMarkerArea)
                {
                    if (EventType.IsEventMarkerChangeable)
                    {
                        _DoDragDrop(e.GetPosition(this));
                    }
                }
            }
            catch (Exception ex)            
            {
                // Errors are shown through the message box service if one is registered, otherwise
                // dropped; the base handler still runs.
                IMessageBoxService ms = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (ms != null)
                {
                    ms.ShowErrorMessage("Error", ex.ToString());
                }
            }

            base.OnPreviewMouseMove(e);
        }

        private void _DoDragDrop(Point position)
        {
            _clickOffsetX = position.X;
            _clickOffsetY = position.Y;

            _IsDragging = true;
            // The "UpdateEventData" format carries this control so drop targets can identify it.
            DataObject data = new DataObject("UpdateEventData", this);
            DragEventHandler layerDragOver = null, layerDrop = null;
            if (_EventLayer != null)
            {
                _EventLayer.StartDragging(EventType);
                layerDragOver = new DragEventHandler(_DragMouseMove);
                layerDrop = new DragEventHandler(_Drop);
                DragDrop.AddPreviewDragOverHandler(_EventLayer, layerDragOver);
                DragDrop.AddPreviewDropHandler(_EventLayer, layerDrop);
            }

            // Blocks until the drop or cancel; everything below runs once, whichever way the drag
            // ended.
            DragDrop.DoDragDrop(this, data, DragDropEffects.All);

            // Runs for a cancelled drag too, receiving the original marker rather than the clone.
            _Save(_activeEventMarker);

            if (_EventLayer != null)
            {
                _EventLayer.StopDragging();
                DragDrop.RemovePreviewDragOverHandler(_EventLayer, layerDragOver);
                DragDrop.RemovePreviewDropHandler(_EventLayer, layerDrop);
                _dragPoint = new Point(-1, -1);
            }
            _IsDragging = false;
            _clickOffsetX = 0;
            // Cleared so the next press without a handle counts as a move.
            _ResizeHandles = ResizeHandles.NoHandles;
            _ClearToolTip();
        }

        private void _Drop(object element, DragEventArgs e)
        {
        }

        private void _DragMouseMove(object element, DragEventArgs e)
        {
            // The layer and display are taken from the sender on each drag-over.
            _EventLayer = element as EventLayer;
            if (_EventLayer != null)
            {
                _Display = _EventLayer.DisplayService;
                _MouseMove(e.GetPosition(_EventLayer));

                double x1, x2;
                // Marker line positions are relative to this control; adding Canvas.Left gives
                // layer coordinates. The last argument flags measurement-tool types.
                _GetMarkerlines(out x1, out x2);
                double left = Canvas.GetLeft(this);

                _EventLayer.DragEvent(left + x1, left + x2, e.GetPosition(_EventLayer), EventTypes.IsMeasurementToolEvent(EventType.EventTypeId));
            }
        }

        protected abstract void _GetMarkerlines(out double x1, out double x2);

        private void _MouseMove(Point e)
        {
            // X is rounded through page time and back, so the point lands on the pixel of a
            // representable time.
            _dragPoint = e;
            DateTime dtAdding = _Display.ToPageTime(e.X);
            double setvalue = _Display.ToPixel(dtAdding);
            if (setvalue != e.X)
            {
                _dragPoint.X = setvalue;
            }

            if (_IsMoving)
            {
                _Move();
                _ShowToolTip();
            }
            else if (_IsResizing)
            {
                // Computed once per press. A left drag fixes the right edge at left + width, less
                // the gap between the inner element's right edge and this control's; e.g. left
                // 100, width 60, inner right at 50 gives 150.
                if (_IsDraggingLeft && double.IsNaN(_startFixedX))
                {
                    _startFixedX = Canvas.GetLeft(this) + ActualWidth;
                    if (this != _EventElement)
                    {
                        double eventAncestorWidth = _EventElement.TransformToAncestor(this).Transform(new Point(_EventElement.ActualWidth, 0)).X;
                        double eventAncestorDiff = ActualWidth - eventAncestorWidth;
                        _startFixedX -= eventAncestorDiff;
                    }
                }
                else if (_IsDraggingRight && double.IsNaN(_startFixedX))
                {
                    // A right drag fixes the left edge, shifted by the inner element's left
                    // offset.
                    _startFixedX = Canvas.GetLeft(this);
                    if (this != _EventElement)
                    {
                        _startFixedX += _EventElement.TransformToAncestor(this).Transform(new Point(0, 0)).X;
                    }
                }

                // Same rule vertically: a top drag fixes the bottom edge, and a bottom drag fixes
                // the top edge.
                if (_IsDraggingTop && double.IsNaN(_startFixedY))
                {
                    _startFixedY = Canvas.GetTop(this) + ActualHeight;
                    if (this != _EventElement)
                    {
                        double eventAncestorHeight = _EventElement.TransformToAncestor(this).Transform(new Point(0, _EventElement.ActualHeight)).Y;
                        double eventAncestorDiff = ActualHeight - eventAncestorHeight;
                        _startFixedY -= eventAncestorDiff;
                    }
                }
                else if (_IsDraggingBottom && double.IsNaN(_startFixedY))
                {
                    _startFixedY = Canvas.GetTop(this);
                    if (this != _EventElement)
                    {
                        _startFixedY += _EventElement.TransformToAncestor(this).Transform(new Point(0, 0)).Y;
                    }
                }

                _ShowToolTip();
                _Resize();
            }
        }

        /// <summary>
        /// Size is the distance from the fixed edge to the drag point. If the drag passes the fixed
        /// edge, it resizes to zero there, flips the flag to the opposite handle and recurses. E.g.
        /// fixed right 150 with the left handle dragged to 170 gives -20, so it resizes to 0 at
        /// 150, switches to Right, and then 170 - 150 = 20. The fixed coordinate stays, and after a
        /// flip the distance is positive, so recursion stops.
        /// </summary>
        private void _Resize()
        {
            Point oldPosition = _dragPoint;
            Size oldSize = new Size(ActualWidth, ActualHeight);
            Size newSize = new Size(ActualWidth, ActualHeight);
            if (_IsDraggingTop)
            {
                double height = _startFixedY - _dragPoint.Y;
                if (height < 0)
                {
                    newSize.Height = 0;
                    Point newPosition = oldPosition;
                    newPosition.Y = _startFixedY;
                    _Resize(newPosition, oldSize, newSize);
                    // XOR clears the flag here, since the branch guarantees it was set.
                    _ResizeHandles ^= ResizeHandles.Top;   //  turn off Top flag
                    _ResizeHandles |= ResizeHandles.Bottom;    //  turn on Bottom
                    // The recursion also re-runs the horizontal part, so no separate call is
                    // needed.
                    _Resize();
                    return;
                }
                newSize.Height = height;
            }
            else if (_IsDraggingBottom)
            {
                double height = _dragPoint.Y - _startFixedY;
                if (height < 0)
                {
                    newSize.Height = 0;
                    Point newPosition = oldPosition;
                    newPosition.Y = _startFixedY;
                    _Resize(newPosition, oldSize, newSize);
                    _ResizeHandles ^= ResizeHandles.Bottom;   //  turn off Bottom flag
                    _ResizeHandles |= ResizeHandles.Top;      //  turn on Top
                    _Resize();
                    return;
                }
                newSize.Height = height;
            }

            if (_IsDraggingLeft)
            {
                double width = _startFixedX - _dragPoint.X;
                if (width < 0)
                {
                    newSize.Width = 0;
                    Point newPosition = oldPosition;
                    newPosition.X = _startFixedX;
                    _Resize(newPosition, oldSize, newSize);
                    _ResizeHandles ^= ResizeHandles.Left;   //  turn off Left flag
                    _ResizeHandles |= ResizeHandles.Right;  //  turn on Right
                    _Resize();
                    return;
                }
                newSize.Width = width;
            }
            else if (_IsDraggingRight)
            {
                double width = _dragPoint.X - _startFixedX;
                if (width < 0)
                {
                    newSize.Width = 0;
                    Point newPosition = oldPosition;
                    newPosition.X = _startFixedX;
                    _Resize(newPosition, oldSize, newSize);
                    _ResizeHandles ^= ResizeHandles.Right;   //  turn off Right flag
                    _ResizeHandles |= ResizeHandles.Left;    //  turn on Left
                    _Resize();
                    return;
                }
                newSize.Width = width;
            }

            // The virtual receives the drag point as its position argument.
            _Resize(oldPosition, oldSize, newSize);
        }

        /// <summary>
        /// New top-left is the drag point minus the press offset; Y is clamped at 0, X is not.
        /// </summary>
        private void _Move()
        {
            Point oldPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            Point newPosition = new Point(_dragPoint.X - _clickOffsetX, _dragPoint.Y - _clickOffsetY);
            newPosition.Y = Math.Max(0, newPosition.Y);
            Canvas.SetLeft(this, newPosition.X);
            Canvas.SetTop(this, newPosition.Y);
            _Move(oldPosition, newPosition);

            // If an override pinned Left to 0, the offset absorbs the rejected shift. E.g. offset
            // 20 with drag X 5 asks for -15, and the offset becomes 5, so the grab point follows
            // from there.
            if (Canvas.GetLeft(this) == 0 && newPosition.X != 0)
            {
                _clickOffsetX += newPosition.X;
            }
        }

        /// <summary>
        /// MeasureBox is checked first, then duration types; everything else becomes a SimpleEvent.
        /// </summary>
        public static EventControlBase Create(EventType type)
        {
            if (type.EventTypeId == EventTypes.MeasureBox)
            {
                return new MeasurementEvent(type);
            }
            if (type.IsDuration)
            {
                return new DurationEvent(type);
            }

            return new SimpleEvent(type);
        }

        public List<ushort> VideoStreams { get; set; } 

        /// <summary>
        /// Streams come from the state, or an empty list without one. They are applied to the
        /// marker before construction, so the constructor clones a marker that already has its
        /// prune type.
        /// </summary>
        public static EventControlBase Create(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent, SignumStateManager state = null, double canvasTopShift = 0)
        {
            List<ushort> videoStreams = new List<ushort>();
            if (state != null)
            {
                videoStreams = state.VideoStreams;
            }

            SetPruneVideoType(marker, videoStreams);

            EventControlBase result;
            if (type.EventTypeId == EventTypes.MeasureBox)
            {
                return new MeasurementEvent(type, marker, display, parent, canvasTopShift);
            }
            else if (type.IsDuration)
            {
                result =  new DurationEvent(type, marker, display, parent, canvasTopShift);
            }
            else
            {
                result = new SimpleEvent(type, marker, display, parent, canvasTopShift);
            }

            result.VideoStreams = videoStreams;
            return result;
        }

        /// <summary>
        /// Set prune video type for marker, if there is only one video stream for montage trace and current state
        /// </summary>
        /// <param name="marker"></param>
        /// <param name="videoStreams"></param>
        protected static void SetPruneVideoType(EventMarker marker, List<ushort> videoStreams)
        {
            // Acts only with exactly one stream and no prune type set; stream 0 gives
            // VideoVisible, any other gives CameraVisible.
            if (videoStreams.Count() == 1 && marker.PruneVideo == PruneVideoTypes.None)
            {
                marker.SetPruneVideo(videoStreams[0] == 0 ? PruneVideoTypes.VideoVisible : PruneVideoTypes.CameraVisible);
            }
        }

        protected double _PixelsToMicroVolt(double pixelOffset, DateTime pageTime)
        {
            // Pixels × mm per pixel × sensitivity × 0.1; e.g. 5 px, 0.25 mm and 70 give 8.75.
            return (pixelOffset * _Display.PixelHeightMM * _Display.GetSensitivity(pageTime) * 0.1);
        }

        protected double _MicroVoltsToPixels(double microVolts, DateTime pageTime)
        {
            // Inverse of _PixelsToMicroVolt: 8.75 / 70 × 10 / 0.25 gives back 5 pixels.
            return (microVolts / _Display.GetSensitivity(pageTime)) * 10 / _Display.PixelHeightMM;
        }

        protected void _ShowToolTip()
        {
            // Shown only while dragging, at the screen point of the snapped drag point.
            if (_IsDragging || _IsMoving)
            {
                ToolTip tp = _GetToolTip();
                tp.PlacementTarget = this;
                tp.Placement = PlacementMode.AbsolutePoint;
                tp.IsOpen = true;
                Point mp = Mouse.GetPosition(_EventLayer);
                Point p = _EventLayer.PointToScreen(_dragPoint);
                tp.HorizontalOffset = p.X;
                tp.VerticalOffset = p.Y;
            }
        }

        private void _ClearToolTip()
        {
            // Closing and detaching lets the next _GetToolTip build a fresh tooltip.
            ToolTip tp = ToolTip as ToolTip;
            if (tp != null)
            {
                tp.IsOpen = false;
                ToolTip = null;
            }
        }

        private string _ToolTipString
        {
            get
            {
                if (HasMarker)
                {
                    string createDate = "";
                    // With a stored offset, the creation time prints as G plus "(UTC±hh:mm)";
                    // otherwise the plain date prints as G.
                    if (EventMarker.CreationDateOffset.HasValue)
                    {
                        var offset = EventMarker.CreationDateOffset.Value;
                        createDate = string.Format("{0:G} (UTC{1:zzz})", offset, offset);
                    }
                    else
                    {
                        createDate = EventMarker.CreationDate.ToString("G");
                    }
                    string createdBy = string.Format("{0}: {1}", Strings.CreatedByString, EventMarker.CreatedBy),
                        creationTime = string.Format("{0}: {1}", Strings.CreatedTimeString, createDate);
                    // Four lines: type name, the derived class's text, creator and creation time.
                    return string.Format("{0}\n{1}\n{2}\n{3}", EventType.Name, _GetToolTipString(), createdBy, creationTime);
                }
                else
                {
                    return EventType.Name;
                }
            }
        }

        /// <summary>
        /// Reuses an existing ToolTip. A new one resets ShowDuration to its default and opens at
        /// the mouse point, and the content is refreshed on every call.
        /// </summary>
        private ToolTip _GetToolTip()
        {
            ToolTip tip = ToolTip as ToolTip;
            if (tip == null)
            {
                tip = new ToolTip();
                ToolTip = tip;
                ClearValue(ToolTipService.ShowDurationProperty);
                tip.Placement = PlacementMode.MousePoint;
            }
            tip.Content = _ToolTipString;
            return tip;
        }

        protected abstract string _GetToolTipString();
     

        protected string _EventMarkerStartTimeInPCTimeString
        {
            get
            {
                // Empty without a marker or a DataContext. Otherwise the start time goes through
                // the converter with the view model's state and the culture's long time pattern
                // plus hundredths.
                if (!HasMarker ||DataContext == null)
                {
                    return string.Empty;
                }
                object o = new FENVEZAToPCTimeConverter().Convert(
                    new object[] { EventMarker.StartTime, (this.DataContext as SignumViewModelBase).State, string.Format("{0}.ff", CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern) }, typeof(string), null, CultureInfo.CurrentCulture);
                return o as string;
            }
        }

        /// <summary>
        /// Detaches from the clone and drops the display, marker and layer, so later calls that use
        /// them cannot run.
        /// </summary>
        internal void CleanUp()
        {
            if (EventMarker != null)
            {
                EventMarker.PropertyChanged -= _MarkerPropertyChanged;
            }
            _Display = null;
            EventMarker = null;
            _EventLayer = null;
        }

        /// <summary>
        /// Only a top of exactly 0 is shifted.
        /// </summary>
        protected void _ShiftTopPosition(ref double topValue)
        {
            if (topValue == 0)
            {
                topValue = topValue + _canvasTopShift;
            }
        }

        /// <summary>
        /// Sets the Z-index of the owning layer, not of this control.
        /// </summary>
        public void SetEventLayerZIndex(int index)
        {
            Panel.SetZIndex(_EventLayer, index);
        }
    }

    /// <summary>
    /// Carries one event control as an event's payload.
    /// </summary>
    public class EventControlBaseEventArgs: EventArgs
    {
        public EventControlBase EventControlBase { get; private set; }

        public EventControlBaseEventArgs(EventControlBase eventControlBase)
        {
            EventControlBase = eventControlBase;
        }
    }
}
