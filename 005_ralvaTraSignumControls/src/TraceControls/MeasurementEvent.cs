/*
 * Draws a box over a trace that measures a stretch of signal and shows its amplitude span in
 * microvolts and its duration. The marker's MeasureBox holds an offset and a height in microvolts,
 * measured from the trace baseline. _SetExtraData seeds that box from the click point, and _Move
 * and _Resize rewrite it from mouse positions. _DrawEvent converts it back to pixels to size and
 * place the PART_MeasureGrid part. The template must be applied before any drawing, because
 * _DrawEvent and _DrawEventType use the grids fetched in OnApplyTemplate.
 */
using ralvaTra.Signum.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ralvaTra.Signum.Controls.TraceControls
{
    using Brushes = System.Windows.Media.Brushes;
    [TemplatePart(Name = ElementMeasureGrid, Type = typeof(Grid))]
    [TemplatePart(Name = ElementTotalGrid, Type = typeof(Grid))]
    public class MeasurementEvent : EventControlBase
    {
        private const string ElementMeasureGrid = "PART_MeasureGrid";
        private const string ElementTotalGrid = "PART_TotalGrid";
        private Grid _measure;
        private Grid _total;

        /// <summary>
        /// Tells the base class that this event cannot cross segments.
        /// </summary>
        protected override bool _CanCrossSegments { get { return false; } }
        public static readonly DependencyProperty MeasurementHeightVisibilityProperty = DependencyProperty.Register("MeasurementHeightVisibility", typeof(Visibility), typeof(MeasurementEvent));
        public Visibility MeasurementHeightVisibility {
            get { return (Visibility)GetValue(MeasurementHeightVisibilityProperty); }
            set { SetValue(MeasurementHeightVisibilityProperty, value); }
        }

        public static readonly DependencyProperty MeasurementWidthVisibilityProperty = DependencyProperty.Register("MeasurementWidthVisibility", typeof(Visibility), typeof(MeasurementEvent));
        public Visibility MeasurementWidthVisibility {
            get { return (Visibility)GetValue(MeasurementWidthVisibilityProperty); }
            set { SetValue(MeasurementWidthVisibilityProperty, value); }
        }

        public static readonly DependencyProperty MeasurementHeightProperty = DependencyProperty.Register("MeasurementHeight", typeof(string), typeof(MeasurementEvent));
        public string MeasurementHeight {
            get { return (string)GetValue(MeasurementHeightProperty); }
            set { SetValue(MeasurementHeightProperty, value); }
        }
        public static readonly DependencyProperty MeasurementWidthProperty = DependencyProperty.Register("MeasurementWidth", typeof(string), typeof(MeasurementEvent));
        public string MeasurementWidth {
            get { return (string)GetValue(MeasurementWidthProperty); }
            set { SetValue(MeasurementWidthProperty, value); }
        }

        /// <summary>
        /// The property is registered as "CornerSize", which is the name bindings must use, even
        /// though the field is called CornerHeightProperty.
        /// </summary>
        public static readonly DependencyProperty CornerHeightProperty = DependencyProperty.Register("CornerSize", typeof(double), typeof(MeasurementEvent));
        public double CornerSize {
            get { return (double)GetValue(CornerHeightProperty); }
            set { SetValue(CornerHeightProperty, value); }
        }

        /// <summary>
        /// Points the default style key at this type, so the theme's style and template for
        /// MeasurementEvent are used.
        /// </summary>
        static MeasurementEvent()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MeasurementEvent),
                new FrameworkPropertyMetadata(typeof(MeasurementEvent)));
        }

        public MeasurementEvent(EventType type)
            : base(type, 0)
        {
        }

        public MeasurementEvent(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent)
            : this(type, marker, display, parent, 0)
        { }

        /// <summary>
        /// Setting DataContext to this lets the template bind straight to this control's
        /// properties. The marker must already carry a MeasureBox. For example, a height of 12.345
        /// shows as "12.35 µV" and a 1.5 s duration shows as "1.50 s".
        /// </summary>
        public MeasurementEvent(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent, double canvasTopShift)
            : base(type, marker, display, parent, canvasTopShift)
        {
            DataContext = this;
            MeasurementHeight = string.Format("{0:f2} µV", EventMarker.MeasureBox.HeightInMicroVolts);
            MeasurementWidth = string.Format("{0:f2} s", (EventMarker.Duration).TotalSeconds);
        }

        /// <summary>
        /// Keeps the base hover colour but sets its alpha to 100 out of 255, so the box stays
        /// partly see-through.
        /// </summary>
        protected override SolidColorBrush _GetHoverBrush()
        {
            SolidColorBrush brush = base._GetHoverBrush();
            return new SolidColorBrush(Color.FromArgb(100, brush.Color.R, brush.Color.G, brush.Color.B));
        }

        /// <summary>
        /// Seeds the measure box from the click point. The pixel distance to the trace baseline
        /// times PixelHeightMM gives millimetres, and millimetres times sensitivity times 0.1 gives
        /// the first MeasureBox argument. The second argument is twice the sensitivity. For
        /// example, 20 px below the baseline at 0.25 mm/px is 5 mm; with a sensitivity of 7 that
        /// gives 5 × 7 × 0.1 = 3.5, and a height of 14.
        /// </summary>
        protected override void _SetExtraData(EventMarker marker, Point positionXY)
        {
            double sensorYDisplayShift;
            // A null TraceId is replaced by Guid.Empty before the lookup.
            var traceYPos = _Display.GetTraceYPosition(marker.TraceId ?? Guid.Empty, marker.ActiveSensor, marker.ReferenceSensor, marker.StartTime, out sensorYDisplayShift);

            var offset = (positionXY.Y - traceYPos) * _Display.PixelHeightMM;

            var currentSensitivity = _Display.GetSensitivity(marker.StartTime);
            var adjustedSensitivity = offset * currentSensitivity * 0.1;
            var height = currentSensitivity * 2.0;

            var measure = new MeasureBox(adjustedSensitivity, height);
            marker.MeasureBox = measure;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _measure = GetTemplateChild(ElementMeasureGrid) as Grid;
            _total = GetTemplateChild(ElementTotalGrid) as Grid;
        }

        /// <summary>
        /// Shifts the start time by the horizontal mouse delta. For example, a move from X 300 to X
        /// 340 gives offsetX = -40, so the start moves 40 px to the right. If no trace lies under
        /// the new Y at the old start time, nothing changes.
        /// </summary>
        protected override void _Move(Point oldPosition, Point newPosition)
        {           
            var offsetX = oldPosition.X - newPosition.X;
            var newX = _Display.ToPixel(EventMarker.StartTime) - offsetX;

            var trace = _Display.GetTrace(EventMarker.StartTime, newPosition.Y);
            if (trace != null)
            {
                double sensorYDisplayShift;
                var traceYPos = _Display.GetTraceYPosition(trace.TraceId, trace.ActiveName, trace.ReferenceName, EventMarker.StartTime, out sensorYDisplayShift);

                // The vertical offset is measured against the trace found at the old start time.
                // The trace stored on the marker is looked up again at the new pointer X.
                var offsetY = newPosition.Y - traceYPos;

                EventMarker.StartTime = _Display.ToPageTime(newX);

                trace = _Display.GetTrace(_Display.ToPageTime(newPosition.X), newPosition.Y);
                EventMarker.SetTrace(trace);

                // The start time is updated before this call, so the pixel-to-microvolt conversion
                // uses the new time.
                EventMarker.MeasureBox.OffsetInMicroVolts = _PixelsToMicroVolt(offsetY, EventMarker.StartTime);
            }
        }

        /// <summary>
        /// Copies the action-control visibility onto both readouts whenever it changes. The base
        /// call runs afterwards, so base handling is kept.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if(e.Property == ActionControlsVisitilityProperty)
            {
                MeasurementHeightVisibility = ActionControlsVisitility;
                MeasurementWidthVisibility = ActionControlsVisitility;
            }
            base.OnPropertyChanged(e);
        }
        /// <summary>
        /// Dragging the left or right edge is handled by the base class. The vertical edges are
        /// handled here.
        /// </summary>
        protected override void _Resize(Point newMousePosition, Size oldSize, Size newSize)
        {
            if (_IsDraggingLeft)
            {
                base._Resize(newMousePosition, oldSize, newSize);
            }
            else if (_IsDraggingRight)
            {
                base._Resize(newMousePosition, oldSize, newSize);
            }

            // Dragging the top edge changes both the offset and the height, and can move the
            // marker onto the trace under the pointer. If no trace is found there, the lookup
            // falls back to the trace at Y 0.
            if (_IsDraggingTop)
            {
                double sensorYDisplayShift;

                var trace = _Display.GetTrace(EventMarker.StartTime, newMousePosition.Y);

                if (trace == null)
                    trace = _Display.GetTrace(EventMarker.StartTime, 0);

                var traceYPos = _Display.GetTraceYPosition(trace.TraceId, trace.ActiveName, trace.ReferenceName, EventMarker.StartTime, out sensorYDisplayShift);

                var offsetY = newMousePosition.Y - traceYPos;
                EventMarker.MeasureBox.OffsetInMicroVolts = _PixelsToMicroVolt(offsetY, EventMarker.StartTime);
                EventMarker.MeasureBox.HeightInMicroVolts = _PixelsToMicroVolt(newSize.Height, EventMarker.StartTime);
                EventMarker.SetTrace(trace);
            }
            else if (_IsDraggingBottom)
            {
                EventMarker.MeasureBox.HeightInMicroVolts = _PixelsToMicroVolt(newSize.Height, EventMarker.StartTime);
            }

            MeasurementHeight = string.Format("{0:f2} µV", EventMarker.MeasureBox.HeightInMicroVolts);
            // Durations of a day or more get a days field. For example, 1 day 2 h 3 min 4.5 s
            // shows as "1 2:03:04.50", and 65.25 s shows as "0:01:05.25".
            if (EventMarker.Duration.Days > 0)
            {
                MeasurementWidth = string.Format("{0}", EventMarker.Duration.ToString(@"d' 'h':'mm':'ss'.'ff"));
            }
            else
            {
                MeasurementWidth = string.Format("{0}", EventMarker.Duration.ToString(@"h':'mm':'ss'.'ff"));
            }
            _DrawEvent();

            // Both readouts are made visible after every resize, whatever ActionControlsVisitility
            // says.
            MeasurementWidthVisibility = Visibility.Visible;
            MeasurementHeightVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Writes the edited start, duration, trace, sensors and measure box onto the given marker.
        /// </summary>
        protected override void _Save(EventMarker active)
        {
            active.Update(EventMarker.StartTime, EventMarker.Duration, EventMarker.TraceId, EventMarker.ActiveSensor, EventMarker.ReferenceSensor, EventMarker.MeasureBox);
        }

        /// <summary>
        /// With a marker, the box is sized from its time span and microvolt height. Without one,
        /// only the type preview is drawn.
        /// </summary>
        protected override void _DrawEvent()
        {
            if (HasMarker)
            {
                double x1 = _Display.ToPixel(EventMarker.StartTime);
                double x2 = _Display.ToPixel(EventMarker.EndTime);

                var height = _MicroVoltsToPixels(EventMarker.MeasureBox.HeightInMicroVolts, EventMarker.StartTime);
                double sensorYDisplayShift;
                double traceYPos = _Display.GetTraceYPosition(EventMarker.TraceId ?? Guid.Empty, EventMarker.ActiveSensor, EventMarker.ReferenceSensor, EventMarker.StartTime, out sensorYDisplayShift);
                // An end time before the start would give a negative width. The width is clamped
                // to zero instead.
                if(x2-x1<0)
                    x2 = x1; 
                _measure.Width = x2-x1;
                
                _measure.Height = height;

                _ShiftTopPosition(ref traceYPos);

                double offsetY = _MicroVoltsToPixels(EventMarker.MeasureBox.OffsetInMicroVolts, EventMarker.StartTime);

                // Subtracts the grid's offset inside this control, so the grid itself, not the
                // control's outer edge, lands on the computed pixel position.
                Canvas.SetLeft(this, x1 - _measure.TransformToAncestor(this).Transform(new Point(0,0)).X);
                // The top is the adjusted trace baseline plus the box offset in pixels.
                Canvas.SetTop(this, offsetY + traceYPos - _measure.TransformToAncestor(this).Transform(new Point(0, 0)).Y);
                
            }
            else
            {
                _DrawEventType();
            }
        }
        /// <summary>
        /// Shows the event-type preview, sized from EventMaxWidth and EventHeight, on a transparent
        /// background.
        /// </summary>
        private void _DrawEventType()
        {
            _total.Width = EventMaxWidth;
            _measure.Height = EventHeight;
            _total.Background = Brushes.Transparent;
        }
        protected override FrameworkElement _EventElement { get { return _measure; } }

        /// <summary>
        /// The marker lines run in local coordinates, from the control's left edge to the grid's
        /// rendered width.
        /// </summary>
        protected override void _GetMarkerlines(out double x1, out double x2)
        {
            x1 = 0.0;
            x2 = _measure.ActualWidth;
        }

        /// <summary>
        /// Unlike the resize readout, the tooltip gives the duration as plain seconds with two
        /// decimals.
        /// </summary>
        protected override string _GetToolTipString()
        {
            return string.Format("Height: {0:f2} µV\nDuration: {1:f2} s\nNotes: {2}", EventMarker.MeasureBox.HeightInMicroVolts, EventMarker.Duration.TotalSeconds,EventMarker.Annotation);
        }
    }
}
