/*
 * Draws a bound collection view of event markers onto a template canvas as small colored
 * rectangles, placed against the zoom window that the base class tracks. Setting the collection,
 * any change to its contents and every redraw from the base class all lead to one routine that
 * clears the canvas and rebuilds it. Markers whose type is a duration become thin bars across
 * their visible length, and all others become fixed-size ticks. Each rectangle carries its marker
 * as Tag, and its tooltip opening and closing keep track of the hovered marker, which callers can
 * read back.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using static ralvaTra.Signum.ViewModels.ZoomProperties;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Overviews
{
	public class Events : OverviewItem
	{
        public static readonly DependencyProperty EventMarkersProperty = DependencyProperty.Register("EventMarkers",
                                                                                                     typeof(ICollectionView),
                                                                                                     typeof(Events));

        static Events()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Events),
                                                     new FrameworkPropertyMetadata(typeof(Events)));
        }

        [Bindable(true)]
	    public ICollectionView EventMarkers
        {
            get { return (ICollectionView)GetValue(EventMarkersProperty); }
            set { SetValue(EventMarkersProperty, value); }
        }

        private Canvas _canvas;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The canvas exists only after the template is applied, so until then every redraw
            // stops at the null check below.
            _canvas = GetTemplateChild("PART_Events") as Canvas;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Moving the CollectionChanged handler from the old view to the new one keeps a
            // replaced collection from redrawing this control, and the redraw that follows shows
            // the new contents at once.
            if (e.Property == EventMarkersProperty)
            {
                // unregister old collection if present
                if (e.OldValue != null)
                {
                    (e.OldValue as ICollectionView).CollectionChanged -= _EventMarkersCollectionChanged;
                }
                // and register  new collection 
                if (e.NewValue != null)
                {
                    EventMarkers.CollectionChanged += _EventMarkersCollectionChanged;
                }
                _DrawEvents();
            }
            base.OnPropertyChanged(e);
        }

        private void _EventMarkersCollectionChanged(object sender,
                                                    NotifyCollectionChangedEventArgs e)
        {
            _DrawEvents();
        }

        protected override void _Draw()
        {
            _DrawEvents();
        }

        /// <summary>
        /// Pixel of the last point tick drawn in the current pass, where -1 means none yet. Only
        /// point events update it, so a run of point events landing on the same pixel is drawn
        /// once, and duration events in between do not break the run.
        /// </summary>
        private int _lastPixelStart;
        protected virtual void _DrawEvents()
        {
            _lastPixelStart = -1;

            try
            {
                if (_canvas == null)
                    return;

                // Clearing first means a pass that stops at any check below leaves an empty canvas
                // instead of stale markers.
                _canvas.Children.Clear();

                if (_Segments == null || EventMarkers == null || _currentZoom == null)
                    return;

                var segments = _Segments;
                var duration = segments.ExamDuration;
                // The zoom length is the divisor in the pixel helpers, so a zero or negative
                // length draws nothing.
                if (_currentZoom.ZoomDuration <= TimeSpan.Zero)
                    return;

                foreach (EventMarker e in EventMarkers)
                {
                    if (e.EventType.IsDuration)
                    {
                        _DrawDurationEvent(segments,e);
                    }
                    else
	                {
                        _DrawEvent(segments,e);
	                }
                }
            }
            catch (Exception ex)
            {
                // A failure while drawing is reported through the shared state's Error instead of
                // being thrown to the caller.
                State.Error = ex;
            }
        }

	    private void _DrawDurationEvent(Segments segments,
										EventMarker marker)
	    {
			// Events that end before the window or start after it are skipped, and an event that
			// straddles the left edge keeps only its visible part.
			var eventStart = segments.DateTime2RecordedSeconds(marker.StartTime);

			// do not show if event is prior to display area
			if ((eventStart + marker.Duration) < _currentZoom.ZoomStartTime)
				return;

			// do not show if event is after display area
			if (eventStart > (_currentZoom.ZoomStartTime + _currentZoom.ZoomDuration))
				return;

			// find end of event.
		    var eventDuration = segments.DateTime2RecordedSeconds(marker.EndTime) - eventStart;

			// if there is a zoom, need to reduce duration by the difference in start time
			if (eventStart < _currentZoom.ZoomStartTime)
			{
				// Example: with a window starting at 100 s and an event from 80 s to 130 s, diff
				// is 20 s and 30 s remains. With 200 s shown across 400 px the bar is 60 px wide,
				// at least 4 px, and its left edge is 0 because times before the window start map
				// to pixel 0.
				var diff = (_currentZoom.ZoomStartTime - eventStart);
			    eventDuration -= diff;
			}

		    var width = _GetPixelLength(eventDuration, 4);
		    var left = (int)_GetDataStartPixel(eventStart);

		    var eventMarker = new Rectangle
						    {
							    Height = 4,
							    Width = width
						    };

		    _SetEventMarkerColor(marker.EventType.Color.LongToColor(),eventMarker);
		    eventMarker.ToolTip = marker.Description;
		    eventMarker.Tag = marker;
		    eventMarker.ToolTipOpening += _ToolTipOpening;
		    eventMarker.ToolTipClosing += _ToolTipClosing;

		    _canvas.Children.Add(eventMarker);
		    // Bars sit 3 px down and are 4 px tall, which is inside the 10 px band of the ticks
		    // drawn at the top.
		    eventMarker.SetValue(Canvas.TopProperty, (double)3);
		    eventMarker.SetValue(Canvas.LeftProperty, (double)left);
	    }

		private void _ToolTipClosing(object sender, ToolTipEventArgs e)
		{
			_hoveringEvent = null;
		}

		private void _ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// The Tag is the marker this rectangle was built from, so it stays the hovered event
			// until the tooltip closes.
			_hoveringEvent = ((Rectangle)sender).Tag as EventMarker;
		}

	    private EventMarker _hoveringEvent;
		public EventMarker GetHoverOverEvent()
		{
			return _hoveringEvent;
		}

		private void _DrawEvent( Segments segments, EventMarker marker)
	    {
			var time = segments.DateTime2RecordedSeconds(marker.StartTime);
			// Ticks exactly at the window start or end are still drawn. At 150 s in a window from
			// 100 s to 300 s over 400 px, left is 100.
			if (time < _currentZoom.ZoomStartTime) // before zoom
				return;

			if (time > (_currentZoom.ZoomStartTime + _currentZoom.ZoomDuration)) // after zoom
				return;

			var left = (int)_GetDataStartPixel(time);
			// A tick on the same whole pixel as the previous tick would be hidden behind it, so it
			// is not added.
			if (_lastPixelStart == left)
				return;

			_lastPixelStart = left;

		    var eventMarker = new
						       Rectangle
						       {
							       Height = 10, 
								   Width = 4
						       };

		    _SetEventMarkerColor(marker.EventType.Color.LongToColor(), eventMarker);
		    eventMarker.ToolTip = marker.Description;
		    eventMarker.Tag = marker;
			eventMarker.ToolTipOpening += _ToolTipOpening;
			eventMarker.ToolTipClosing += _ToolTipClosing;

		    _canvas.Children.Add(eventMarker);
		    eventMarker.SetValue(Canvas.TopProperty, (double) 0);
		    eventMarker.SetValue(Canvas.LeftProperty, (double)left);
	    }

		private static void _SetEventMarkerColor(Color color, Rectangle eventMarker)
		{
			Color c;
			// A color found in OverviewColorLookup is replaced by its mapped color, and any other
			// color is used as given, for both outline and fill.
			if (!SignumColors.OverviewColorLookup.TryGetValue(color, out c))
				// if overview color found, use that, otherwise use given color
			{
				eventMarker.Stroke = new SolidColorBrush(color);
				eventMarker.Fill = new SolidColorBrush(color);
			}
			else
		    {
		        eventMarker.Stroke = new SolidColorBrush(c);
		        eventMarker.Fill = new SolidColorBrush(c);
		    }
		}
	}
}
