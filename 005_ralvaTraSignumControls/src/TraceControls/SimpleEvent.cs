using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;
using Brushes = System.Windows.Media.Brushes;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// A simple generic event that just has a name.
    /// event classes based on control. The magnificent view model notified of changes in the event and communicate these to the events layer. 
    /// The eventlayer changes all the events based on this information.
    /// </summary>
    [TemplatePart(Name = ElementEventName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementBorder, Type = typeof(Path))]
    [TemplatePart(Name = ElementTextGrid, Type = typeof(Grid))]
    public class SimpleEvent : EventControlBase
    {
        private const string ElementEventName = "PART_EventName";
        private const string ElementBorder = "PART_Border";
        private const string ElementTextGrid = "PART_TextGrid";
        private TextBlock _eventName;
        private Path _border;
        private Grid _grid;

        static SimpleEvent()
        {
            // Points the default style key at this type, so the theme style supplies the template
            // holding the PART_ elements read in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleEvent), new FrameworkPropertyMetadata(typeof(SimpleEvent)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ralvaTra.Signum.Controls.TraceControls.SimpleEvent"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="marker">The marker.</param>
        /// <param name="display">The display.</param>
        /// <param name="parent">The parent.</param>
        public SimpleEvent(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent)
            : this(type, marker, display, parent, 0)
        { }

        /// <summary>
        /// Height and half-width, in pixels, of the pointer drawn below the label box.
        /// </summary>
        readonly int _TipSize = 6;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ralvaTra.Signum.Controls.TraceControls.SimpleEvent"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="marker">The marker.</param>
        /// <param name="display">The display.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="canvasTopShift">The canvas top shift.</param>
        public SimpleEvent(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent, double canvasTopShift)
            : base(type, marker, display, parent, canvasTopShift)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ralvaTra.Signum.Controls.TraceControls.SimpleEvent"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="canvasTopShift">The canvas top shift.</param>
        public SimpleEvent(EventType type, int canvasTopShift = 0)
            : base(type, canvasTopShift)
        {

        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {         
            base.OnApplyTemplate();
            _eventName = GetTemplateChild(ElementEventName) as TextBlock;

            // Label text: an annotation event type shows only the annotation, and other types show
            // the name and the annotation. With no marker or an empty annotation, only the name is
            // shown.
            if(!EventType.Annotation && EventMarker != null && !string.IsNullOrEmpty(EventMarker.Annotation))
            {
                _eventName.Text = EventType.Name + @" - " + EventMarker.Annotation;
            }
            else if(EventType.Annotation && EventMarker != null && !string.IsNullOrEmpty(EventMarker.Annotation))
            {
                _eventName.Text = EventMarker.Annotation;
            }
            else
            {
                _eventName.Text = EventType.Name;
            }

            _grid = GetTemplateChild(ElementTextGrid) as Grid;
            _border = GetTemplateChild(ElementBorder) as Path;
        }

        /// <summary>
        /// Moves the event marker to the current position.
        /// </summary>
        /// <param name="oldPosition">The old position.</param>
        /// <param name="newPosition">The new position.</param>
        protected override void _Move(Point oldPosition, Point newPosition)
        {
            var left = Canvas.GetLeft(this);
            var top = Canvas.GetTop(this) + ActualHeight / 2.0;
            // Tag holds the half width stored by _DrawEvent, which is the offset from the box's
            // left edge to the tip. The time is therefore read where the tip points, and the box's
            // vertical middle picks the trace. _DrawEvent must have run first.
            var valueTime = _Display.ToPageTime(left + (double)Tag);
            var newTrace = _Display.GetTrace(valueTime, top);
            EventMarker.StartTime = valueTime;
            EventMarker.SetTrace(newTrace);
        }

        /// <summary>
        /// Draws the event.
        /// </summary>
        protected override void _DrawEvent()
        {
            _eventName.Measure(RenderSize);
            var width = EventMaxWidth;
            // Leaves 2 pixels on each side. MaxWidth may not be negative, so narrower controls get
            // 0.
            if(ActualWidth > 4)
            {
                _eventName.MaxWidth = ActualWidth - 4;
            }
            else
            {
                _eventName.MaxWidth = 0;
            }

            // Without a marker, halfWidth below works out to EventMaxWidth / 2 and the box starts
            // at 0.
            double left = EventMaxWidth / 2;
            double defY = 0.0;
            double top = 0.0;

            if(HasMarker)
            {
                // The box is the text width plus 12 pixels. The text itself is capped at three
                // quarters of the event layer width.
                width = _eventName.DesiredSize.Width + 12;
                _eventName.MaxWidth = Math.Min(_eventName.DesiredSize.Width + 8, _EventLayer.ActualWidth * 0.75);

                left = _Display.ToPixel(EventMarker.StartTime);
                top = _Display.GetTraceYPosition(EventMarker.TraceId ?? Guid.Empty, EventMarker.ActiveSensor, EventMarker.ReferenceSensor, EventMarker.StartTime, out defY);

                if(EventMarker.EventTypeId == EventTypes.Impedance)
                {
                    top += 20;
                }

                _ShiftTopPosition(ref top);
            }
            // The tip sits halfWidth from the box's left edge, at pixel left, and clamping to left
            // keeps the box from starting left of 0. Example: width 80, left 200 gives halfWidth
            // 40 and the box at 160. Left 30 gives halfWidth 30 and the box at 0, with the tip
            // still at 30.
            var halfWidth = Math.Min(width / 2, left);
            Canvas.SetLeft(this, left - halfWidth);
            Canvas.SetTop(this, Math.Max(_MinY, top - Math.Min(_OffsetY, defY)));

            // Outline: a box from x 1 to width and down to EventHeight, with a pointer from
            // halfWidth - 6 to halfWidth + 6 whose point lies _TipSize below the box. Example:
            // width 80, halfWidth 40, height 20 puts the point at (40, 26).
            _border.Data = Geometry.Parse(string.Format(@"M 1,0 L 1,{1} L {2},{1} L {3},{5} L {4},{1} L {0},{1} L {0},0 Z", (int) width, EventHeight, (int) halfWidth - _TipSize, (int) halfWidth, (int) halfWidth + _TipSize, EventHeight + _TipSize));
            _grid.Height = Math.Max(0, EventHeight - _TipSize);
            // Read back by _Move to locate the tip.
            Tag = halfWidth;
        }

        /// <summary>
        /// Gets the marker lines.
        /// </summary>
        /// <param name="x1">The x1.</param>
        /// <param name="x2">The x2.</param>
        protected override void _GetMarkerlines(out double x1, out double x2)
        {
            x1 = ActualWidth / 2;
            x2 = double.NaN;
        }

        #region Overrides of EventControlBase

        /// <summary>
        /// Copies the position of this event to the specified marker.
        /// </summary>
        /// <param name="active">The active.</param>
        protected override void _Save(EventMarker active)
        {
            active.Update(EventMarker.StartTime, this.EventMarker.TraceId, this.EventMarker.ActiveSensor, this.EventMarker.ReferenceSensor);
        }

        /// <summary>
        /// Gets the tool tip string.
        /// </summary>
        protected override string _GetToolTipString()
        {
            var toolTip = string.Format(
                CultureInfo.CurrentCulture,
                "Position: {0}\nNotes: {1}",
                _EventMarkerStartTimeInPCTimeString,
                EventMarker.Annotation);
            if(EventMarker.Probability > 0)
            {
                // Probability is a fraction shown as a whole percent, e.g. 0.873 as 87%. A value
                // of zero or less adds no line.
                toolTip += string.Format(CultureInfo.CurrentCulture, "\nProbability: {0:0}%", EventMarker.Probability * 100);
            }
            toolTip += string.Format(CultureInfo.CurrentCulture, "\n{0}-{1}", EventMarker.ActiveSensor, EventMarker.ReferenceSensor);
            return toolTip;
        }

        #endregion

    }
}
