using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ralvaTra.Signum.Controls.TraceControls.Measurements;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Localization;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.TraceControls
{
	/// <summary>
	/// This class interacts with the trace area.
	/// </summary>
	public partial class TraceInteraction
	{
		#region Dependency properties

		/// <summary>
		/// The packets property.
		/// </summary>
		public static readonly DependencyProperty PacketsProperty = DependencyProperty.Register("Packets", typeof(DisplayPacket[]), typeof(TraceInteraction));

		/// <summary>
		/// The display service property.
		/// </summary>
		public static readonly DependencyProperty DisplayServiceProperty = DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(TraceInteraction));

		/// <summary>
		/// The trace hover style property.
		/// </summary>
		public static readonly DependencyProperty TraceHoverStyleProperty = DependencyProperty.Register("TraceHoverStyle", typeof(Style), typeof(TraceInteraction));

		/// <summary>
		/// The state property.
		/// </summary>
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(SignumStateManager), typeof(TraceInteraction));

		#endregion

		/// <summary>
		/// Gets or sets the packets defining the visible time range with all the specified traces.
		/// </summary>
		public DisplayPacket[] Packets
		{
			get { return (DisplayPacket[])GetValue(PacketsProperty); }
			set { SetValue(PacketsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the service to translate display coordinates into time coordinates and vice versa.
		/// </summary>
		public IDisplayBase DisplayService
		{
			get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
			set { SetValue(DisplayServiceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the hover style of a single trace.
		/// </summary>
		public Style TraceHoverStyle
		{
			get { return (Style)GetValue(TraceHoverStyleProperty); }
			set { SetValue(TraceHoverStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the state of reading.
		/// </summary>
		public SignumStateManager State
		{
			get { return (SignumStateManager)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		/// <summary>
		/// _selection pair in use
		/// </summary>
		private class _SelectionPair
		{
			/// <summary>
			/// Gets or sets the selected trace.
			/// </summary>
			public MontageTrace SelectedTrace { get; private set; }

			/// <summary>
			/// Gets or sets the start X.
			/// </summary>
			public double StartX { get; private set; }

			/// <summary>
			/// Gets or sets the max X.
			/// </summary>
			public double MaxX { get; private set; }

			/// <summary>
			/// Gets or sets the min X.
			/// </summary>
			public double MinX { get; private set; }

			/// <summary>
			/// Initializes a new instance of the <see cref="_SelectionPair"/> class.
			/// </summary>
			/// <param name="trace"> The trace. </param>
			/// <param name="startX"> The start X. </param>
			/// <param name="minX"> The min x. </param>
			/// <param name="maxX"> The max x. </param>
			public _SelectionPair(MontageTrace trace, double startX, double minX, double maxX)
			{
				SelectedTrace = trace;
				StartX = startX;
				MaxX = maxX;
				MinX = minX;
			}
		}

		/// <summary>
		/// The selection marker in use
		/// </summary>
		private Rectangle _marker;

		/// <summary>
		/// The selected event type
		/// </summary>
		private EventType _selectedEventType;

		/// <summary>
		/// The previous cursor
		/// </summary>
		private Cursor _previousCursor;

		/// <summary>
		/// Gets or sets the type of the selected event.
		/// </summary>
		/// <value>The type of the selected event.</value>
		public EventType SelectedEventType
		{
			get { return _selectedEventType; }
			set
			{
				_selectedEventType = value;
				// The overlay takes mouse input only while an event type is selected. Otherwise
				// clicks pass through to the traces below.
				IsHitTestVisible = _selectedEventType != null;
				if(_selectedEventType != null)
				{
				    // Only frequency and time measurements get hover rectangles and the cross
				    // cursor. Other types still turn hit testing on.
				    if(_selectedEventType.EventTypeId == EventTypes.FrequencyMeasurement || _selectedEventType.EventTypeId == EventTypes.TimeMeasurement)
				    {
                        _PrepareHover();
                        _ChangeCursor(Cursors.Cross);
                    }
				}
			}
		}

		/// <summary>
		/// Changes the cursor and remembers the previous one.
		/// </summary>
		/// <param name="newCursor">The new cursor.</param>
		private void _ChangeCursor(Cursor newCursor)
		{
			// Only one earlier cursor is kept, and a second call overwrites it.
			_previousCursor = Cursor;
			Cursor = newCursor;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TraceInteraction"/> class.
		/// </summary>
		public TraceInteraction()
		{
			InitializeComponent();
			IsHitTestVisible = false;
		}

		/// <summary>
		/// Prepares the hover rectangles for all visible traces.
		/// </summary>
		private void _PrepareHover()
		{
			try
			{
				PART_HoverItems.Children.Clear();
				foreach(var packet in Packets)
				{
					var indexes = packet.GetIndexes();
					double[] tHeights;
					// One rectangle is made per trace per packet, spanning the packet's time range
					// across and the trace's height down.
					var positions = DisplayService.GetAllYPositions(packet.Timestamp, indexes, out tHeights);
					var tXmin = DisplayService.ToPixel(packet.Timestamp);
					var tXmax = DisplayService.ToPixel(packet.Timestamp + packet.Duration);
					for(var tI = 0; tI < indexes.Length; ++tI)
					{
						var tRec = new Rectangle();
						tRec.Style = TraceHoverStyle;
						tRec.Height = tHeights[tI];
						tRec.Width = tXmax - tXmin;
						PART_HoverItems.Children.Add(tRec);
						// The positions are trace centres, so the top is the centre minus half the
						// height. Example: centre 150, height 40 covers 130 to 170.
						Canvas.SetTop(tRec, positions[tI] - tHeights[tI] / 2);
						Canvas.SetLeft(tRec, tXmin);
					}
				}
			}
			catch
			{
				
			}
		}
		
		/// <summary>
		/// Raises the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" /> routed event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			var cur = e.GetPosition(this);
			e.Handled = false;
			// A release within 20 pixels of the start counts as a click. The selection stays, and
			// the next left press completes it through OnMouseLeftButtonDown.
			if(_marker != null && _marker.Tag is _SelectionPair && Math.Abs((_marker.Tag as _SelectionPair).StartX - cur.X) > 20)
			{
				_CreateMarkerWindow(e);
				e.Handled = true;
			}
			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.UIElement.MouseRightButtonDown" /> routed event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			// A right click cancels: any selection is dropped, the overlay stops taking the mouse,
			// and the cursor is restored.
			if(_marker != null)
			{
				PART_HoverItems.Children.Remove(_marker);
				_marker = null;
			}   
		    IsHitTestVisible = false;
            e.Handled = true;
            _ChangeCursor(_previousCursor);
			base.OnMouseRightButtonDown(e);
        }

		/// <summary>
		/// Raises the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> routed event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if(State.PlayerManager.IsPlaying)
			{
				State.PlayerManager.CurrentPlayer.StopPlay();
			}
			// A press while a selection is already started finishes it. Otherwise the press starts
			// a new selection on the trace under the mouse.
			if(_marker != null)
			{
				_CreateMarkerWindow(e);
				e.Handled = true;
			}
			else
			{
				var cur = e.GetPosition(this);
				var valueTime = DisplayService.ToPageTime(cur.X);
				var trace = DisplayService.GetTrace(valueTime, cur.Y);
				if(trace == null)
				{
				    e.Handled = false;
					return;
				}
				// Index is set on the object Clone returns, not on the one GetTrace returned.
				trace = trace.Clone();
				trace.Index = 0;
				double tLowVal;
				var yPos = DisplayService.GetTraceYPosition(trace.TraceId, trace.ActiveName, trace.ReferenceName, valueTime, out tLowVal);
				_marker = new Rectangle();
				_marker.Style = FindResource("TraceMarkerStyle") as Style;
				_marker.Height = tLowVal;
				//Find active row
				double tMinX = 0.0, tMaxX = ActualWidth;
				// The drag is limited to the hover rectangle under the mouse, which is one
				// packet's span. If no rectangle reports the mouse over it, the whole control
				// width is used.
				foreach(var elem in PART_HoverItems.Children)
				{
					if(elem is Rectangle && (elem as Rectangle).IsMouseOver)
					{
						var rec = elem as Rectangle;
						tMinX = Canvas.GetLeft(rec);
						tMaxX = tMinX + rec.Width;
						break;
					}
				}

				Canvas.SetLeft(_marker, cur.X);
				Canvas.SetTop(_marker, yPos - tLowVal / 2);
				// Bounds are rounded inward to whole pixels, e.g. 12.3 to 412.7 becomes 13 to 412.
				_marker.Tag = new _SelectionPair(trace, cur.X, Math.Ceiling(tMinX), Math.Floor(tMaxX));
				PART_HoverItems.Children.Add(_marker);
				e.Handled = true;
			}
			base.OnMouseLeftButtonDown(e);
		}

		/// <summary>
		/// Creates the marker window.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void _CreateMarkerWindow(MouseButtonEventArgs e)
		{
		    // With no event type, the selection is left in place and no window opens.
		    if(SelectedEventType == null)
		    {
		        return;
		    }
            var cur = e.GetPosition(this);
			var pair = _marker.Tag as _SelectionPair;
			// The range is ordered whatever the drag direction and clamped to the row. Example:
			// start 300, release 120, MinX 150 gives 150 to 300. The window then gets the left
			// time and the duration.
			var left = Math.Min(cur.X, pair.StartX);
			left = Math.Max(pair.MinX, left);
			var right = Math.Max(cur.X, pair.StartX);
			right = Math.Min(pair.MaxX, right);
			var valueTimeLeft = DisplayService.ToPageTime(left);
			var valueTimeRight = DisplayService.ToPageTime(right);
			// The overlay is turned off and the selection removed before a window opens, so
			// another measurement needs SelectedEventType set again.
			IsHitTestVisible = false;
			PART_HoverItems.Children.Remove(_marker);
			_marker = null;
			var tEventType = SelectedEventType.EventTypeId;
		    if(tEventType == EventTypes.HalfwaveDecomposition)
		    {
                var tWindow = new HalfwaveDecompositionWindow(State, pair.SelectedTrace, valueTimeLeft, valueTimeRight - valueTimeLeft);
		        tWindow.Tag = State.InstanceId;
            }
		    else if(tEventType == EventTypes.FrequencyMeasurement)
            {
                if((State.ViewModels.ArtifactViewModel != null) 
                    && State.ViewModels.ArtifactViewModel.IsRemovalOn)
                {
                    // With artifact removal on, a warning is shown first, and the measurement
                    // window still opens afterwards.
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowWarningMessage(
                        Strings.MessageBoxWarningCaptionString,
                        Strings.ChangesWillNotAffectString, null);
                }
				var window = new FrequencyMeasurementWindow(
                    UITools.GetParentWindow(this),
                    State as ReaderStateManager,
					pair.SelectedTrace,
					valueTimeLeft,
					valueTimeRight - valueTimeLeft);
				window.Tag = State.InstanceId;
			}
			else if(tEventType == EventTypes.TimeMeasurement)
			{
				var window = new TimeMeasurementWindow(
                    UITools.GetParentWindow(this),
                    State as ReaderStateManager,
					pair.SelectedTrace,
					valueTimeLeft,
					valueTimeRight - valueTimeLeft);
				window.Tag = State.InstanceId;
			}
			else if(tEventType == EventTypes.ClassifactionExport)
			{
				var window = new ClassifactionExportWindow(
					State,
					pair.SelectedTrace,
					valueTimeLeft,
					valueTimeRight - valueTimeLeft);
				window.Tag = State.InstanceId;
			}
			else
			{
				// Other event types return before the cursor is restored.
				return;
			}
			_ChangeCursor(_previousCursor);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.UIElement.MouseMove" /> attached event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			e.Handled = false;
			if(_marker != null)
			{
				var cur = e.GetPosition(this);
				var sel = _marker.Tag as _SelectionPair;
				var startX = sel.StartX;
				// The selection is clamped to the row, and when dragging left of the start the
				// rectangle's left edge follows the cursor. Example: start 200, cursor 150 gives
				// width 50 at left 150.
				cur.X = Math.Max(cur.X, sel.MinX);
				cur.X = Math.Min(cur.X, sel.MaxX);
				var width = cur.X - startX;
				_marker.Width = Math.Abs(width);
				if(width < 0)
				{
					Canvas.SetLeft(_marker, cur.X);
				}
				else
				{
					Canvas.SetLeft(_marker, startX);
				}
				e.Handled = true;
			}
			base.OnMouseMove(e);
		}
	}
}
