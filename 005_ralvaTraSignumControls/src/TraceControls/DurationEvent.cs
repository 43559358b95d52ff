/*
 * Draws a time-span event on a trace display as a bar with left and right handles and a name
 * label, either for a placed marker or for an event-type entry without one. For a marker, the
 * start and end times are turned into pixels and clipped to the display width, and the control is
 * placed on the canvas at the trace's height. A handle is hidden when its end is off-screen. Time
 * labels every 20 seconds go onto the parent canvas, tagged with the marker's event id so the next
 * draw can remove them. Drawing uses the template parts, so OnApplyTemplate must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{
	using Brushes = System.Windows.Media.Brushes;
	/// <TemplateParts>
	///		<TemplatePart Name="PART_EventName" Type="TextBlock"/>
	///		<TemplatePart Name="PART_Border" Type="Border"/>
	///		<TemplatePart Name="PART_LeftHandle" Type="Grid"/>
	///		<TemplatePart Name="PART_RightHandle" Type="Grid"/>
	///		<TemplatePart Name="PART_EventGrid" Type="Grid"/>
	/// </TemplateParts>
	[TemplatePart(Name = ElementEventName, Type = typeof(TextBlock))]
	[TemplatePart(Name = ElementBorder, Type = typeof(Border))]
	[TemplatePart(Name = ElementLeftHandle, Type = typeof(Grid))]
	[TemplatePart(Name = ElementRightHandle, Type = typeof(Grid))]
	[TemplatePart(Name = ElementEventGrid, Type = typeof(Grid))]
	public class DurationEvent : EventControlBase
	{
		#region Template Xaml-names
		private const string ElementEventName = "PART_EventName";
		private const string ElementBorder = "PART_Border";
		private const string ElementLeftHandle = "PART_LeftHandle";
		private const string ElementRightHandle = "PART_RightHandle";
		private const string ElementEventGrid = "PART_EventGrid";
		#endregion Template Xaml-names

		#region Fields (Template)
		private TextBlock _eventName;
		private Border _border;
		private Grid _grid;
		private Grid _leftHandle;
		private Grid _rightHandle;
		#endregion Fields (Template)

		#region Properties & DependencyProperties
		/// <summary>
		/// ArmThickness is registered on DurationEvent itself, and the property below is declared
		/// with new, so it hides a base member of that name instead of overriding it.
		/// </summary>
		public static readonly DependencyProperty ArmThicknessProperty = DependencyProperty.Register("ArmThickness", typeof(double), typeof(DurationEvent));
		public new double ArmThickness
		{
			get
			{
				return (double)GetValue(ArmThicknessProperty);
			}
			set
			{
				SetValue(ArmThicknessProperty, value);
			}
		}

		/// <summary>
		/// The default is always 0, and both constructors and OnApplyTemplate reset ArmThickness to
		/// it.
		/// </summary>
		private double _DefaultArmThickness
		{
			get
			{
				return 0;
			}
		}
		#endregion Properties & DependencyProperties

		#region Construction
		static DurationEvent()
		{
			// Makes WPF look up the theme style keyed by DurationEvent, which must supply the
			// PART_ template elements.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DurationEvent), new FrameworkPropertyMetadata(typeof(DurationEvent)));
		}

		public DurationEvent(EventType type)
			: base(type, 0)
		{
			ArmThickness = _DefaultArmThickness;
		}

		public DurationEvent(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent)
			: this(type, marker, display, parent, 0)
		{
		}

		public DurationEvent(EventType type, EventMarker marker, IDisplayBase display, EventLayer parent, double canvasTopShift)
			: base(type, marker, display, parent, canvasTopShift)
		{
			ArmThickness = _DefaultArmThickness;
		}
		#endregion Construction

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_eventName = GetTemplateChild(ElementEventName) as TextBlock;

			// A non-annotation type with a marker note shows "Name - note", for example "Spike -
			// left". An annotation type shows only the note, and every other case, including no
			// marker, shows only the type name.
			if (!EventType.Annotation && EventMarker != null && !string.IsNullOrEmpty(EventMarker.Annotation)) {
				_eventName.Text = EventType.Name + " - " + EventMarker.Annotation;
			}
			else if (EventType.Annotation && EventMarker != null && !string.IsNullOrEmpty(EventMarker.Annotation)) {
				_eventName.Text = EventMarker.Annotation;
			}
			else {
				_eventName.Text = EventType.Name;
			}

			_grid = GetTemplateChild(ElementEventGrid) as Grid;
			_border = GetTemplateChild(ElementBorder) as Border;
			_leftHandle = GetTemplateChild(ElementLeftHandle) as Grid;
			_rightHandle = GetTemplateChild(ElementRightHandle) as Grid;

			//assign default arm thickness
			ArmThickness = _DefaultArmThickness;
		}

		#region GUI methods
		protected override void _DrawEvent()
		{
			if (HasMarker)
				_DrawEventMarker();
			else
				_DrawEventType();
		}

		#region EventMarker
		private void _DrawEventMarker()
		{
			var startLocation = _Display.ToPixel(EventMarker.StartTime);
			// The bar is never shorter than MinimumDuration. Example: start 10 s, duration 1 s,
			// minimum 3 s gives an end at 13 s.
			var endLocation = _Display.ToPixel(EventMarker.Duration > EventMarker.MinimumDuration
				? EventMarker.EndTime
				: EventMarker.StartTime + EventMarker.MinimumDuration);

			var startVisible = startLocation >= 0;
			var endVisible = endLocation <= _Display.DisplayInfo.DisplayWidthPixels;

			_leftHandle.Visibility = startVisible ? Visibility.Visible : Visibility.Collapsed;
			_rightHandle.Visibility = endVisible ? Visibility.Visible : Visibility.Collapsed;

			// Both edges are clipped to the visible range. Example: start at -50 px and end at 300
			// px on a 1000 px display gives left 0 and width 300.
			var left = Math.Max(0, startLocation);
			var width = (int)(Math.Min(_Display.DisplayInfo.DisplayWidthPixels, endLocation) - left);

			_eventName.Measure(RenderSize);
			// Leaves 24 px of the bar for the handles, caps the width at what the text needs, and
			// never goes below 0.
			_eventName.MaxWidth = Math.Max(0, Math.Min(width - 24, _eventName.DesiredSize.Width));

			var center = 0.0;
			var top = _Display.GetTraceYPosition(EventMarker.TraceId.GetValueOrDefault(Guid.Empty), EventMarker.ActiveSensor, EventMarker.ReferenceSensor, EventMarker.StartTime, out center);
			_ShiftTopPosition(ref top);

			Canvas.SetLeft(this, left);
			// The top is the trace's y position minus the smaller of _OffsetY and the trace
			// centre, but no higher than _MinY.
			Canvas.SetTop(this, Math.Max(_MinY, top - Math.Min(_OffsetY, center)));

			#region Time-labels
			var time = TimeSpan.FromSeconds(20);
			// The number of 20 s steps is rounded to the nearest whole number, and labels are
			// drawn for steps 1 up to count-1. Example: 70 s gives count 4, so labels at 20, 40
			// and 60 s; 10 s gives count 1, so no labels.
			var count = (int)(EventMarker.Duration.TotalSeconds / time.TotalSeconds + 0.5);

			var canvas = Parent as Canvas;
			if (canvas != null) {
				//remove previous time-labels
				var elements = canvas.Children.OfType<TextBlock>().Where(e => (Guid)e.Tag == EventMarker.EventId).ToList();
				foreach (var element in elements)
					canvas.Children.Remove(element);
			}

			for (var i = 1; i < count; i++) {
				var timeDiff = TimeSpan.FromSeconds(i * time.TotalSeconds);
				var pageTime = EventMarker.StartTime + timeDiff;

				var location = _Display.ToPixel(pageTime);
				// Labels left of the view are skipped. The loop stops at the first label past the
				// right edge because later times lie further right.
				if (location < 0)
					continue;

				if (location > _Display.DisplayInfo.DisplayWidthPixels)
					break;

				var str = Strings.SecString;
				var label = new TextBlock
				{
					Text = EventMarker.GetFormattedTimeSpan(timeDiff, false),
					IsHitTestVisible = false,
					VerticalAlignment = VerticalAlignment.Center,
					Tag = EventMarker.EventId,
				};

				if (canvas != null) {
					canvas.Children.Add(label);

					// The label is measured after it is added so it can be centred on its tick
					// horizontally and on the bar's middle vertically.
					label.Measure(RenderSize);
					Canvas.SetLeft(label, location - label.DesiredSize.Width / 2);
					Canvas.SetTop(label, Canvas.GetTop(this) + ActualHeight / 2 - label.DesiredSize.Height / 2);
				}

				label.Foreground = Brushes.Wheat;
				label.FontWeight = FontWeights.SemiBold;
			}
			#endregion Time-labels

			_grid.Width = Math.Max(0, width);
		}

		protected override void _Move(Point oldPosition, Point newPosition)
		{
			// Shifts the start by the mouse's x movement in pixels. Example: moving from x=100 to
			// 130 gives diff -30, which moves the start pixel 30 to the right before it is
			// converted back to time.
			var diff = oldPosition.X - newPosition.X;
			var new_value = _Display.ToPixel(EventMarker.StartTime) - diff;
			EventMarker.StartTime = _Display.ToPageTime(new_value);

			var trace = _Display.GetTrace(EventMarker.StartTime, newPosition.Y);
			EventMarker.SetTrace(trace);

			// A redraw happens here only when a handle was hidden, meaning the bar was clipped and
			// its layout must be recomputed.
			var forceResize = _rightHandle.Visibility == Visibility.Collapsed || _leftHandle.Visibility == Visibility.Collapsed;
			if (forceResize)
				_DrawEvent();
		}

		protected override void _Resize(Point newMousePosition, Size oldSize, Size newSize)
		{
			base._Resize(newMousePosition, oldSize, newSize);

			_DrawEvent();
		}
		#endregion EventMarker

		#region EventType
		private void _DrawEventType()
		{
			// Without a marker, the name gets 16 px less than the control's width, the border
			// matches the name, and the grid takes EventMaxWidth.
			_eventName.MaxWidth = Math.Max(0, ActualWidth - 16);
			_border.Width = _eventName.MaxWidth;
			_grid.Width = EventMaxWidth;
		}
		#endregion EventType
		#endregion GUI methods

		protected override void _Save(EventMarker active)
		{
			// Copies this control's edited timing, trace and sensor pair into the given marker.
			active.Update(EventMarker.StartTime, EventMarker.Duration, EventMarker.TraceId, EventMarker.ActiveSensor, EventMarker.ReferenceSensor);
		}

		protected override void _GetMarkerlines(out double x1, out double x2)
		{
			// The marker lines span the full width of the control.
			x1 = 0;
			x2 = ActualWidth;
		}

		/// <summary>
		/// When called on an EventControl returns the ToolTip string of the child element
		/// </summary>
		protected override string _GetToolTipString()
		{
			string tooltip;
			// Durations of a day or more show days with hundredths, for example "1 2:03:04.50".
			// Shorter ones show milliseconds, for example "1:02:03.456".
			if (EventMarker.Duration.Days > 0) {
				tooltip = string.Format("Start: {0}\nDuration: {1}\nNotes: {2}", _EventMarkerStartTimeInPCTimeString,
					EventMarker.Duration.ToString("d' 'h':'mm':'ss'.'ff"), EventMarker.Annotation);
			}
			else {
				tooltip = string.Format("Start: {0}\nDuration: {1}\nNotes: {2}", _EventMarkerStartTimeInPCTimeString,
					EventMarker.Duration.ToString("h':'mm':'ss'.'fff"), EventMarker.Annotation);
			}
			if (EventMarker.Probability > 0.0) {
				// Probability is a fraction shown as a whole percent, so 0.873 becomes "87%". A
				// probability of 0 or less is omitted.
				tooltip += string.Format("\nProbability: {0:0}%", EventMarker.Probability * 100);
			}

			tooltip += string.Format("\n{0}-{1}", EventMarker.ActiveSensor, EventMarker.ReferenceSensor);
			return tooltip;
		}
	}
}
