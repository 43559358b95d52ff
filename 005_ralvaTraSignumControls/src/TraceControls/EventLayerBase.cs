/*
 * Draws event markers as positioned controls on a canvas, using DisplayService to turn marker
 * start and end times into horizontal pixel positions. Assigning Events, or any change to that
 * collection, clears every child and rebuilds the whole layer from scratch. A marker whose start
 * lies after its end, or whose start maps to -1, is drawn relative to PlayCursor, either as one
 * piece from the cursor or as a head at the left edge plus a tail piece after the cursor. Nothing
 * is drawn while a review display is playing at a speed above 60.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class EventLayerBase : Canvas
    {
        public static readonly DependencyProperty EventsProperty =
            DependencyProperty.Register("Events", typeof(ListCollectionView), typeof(EventLayerBase));

        public ListCollectionView Events
        {
            get { return (ListCollectionView) GetValue(EventsProperty); }
            set { SetValue(EventsProperty, value); }
        }

        public static readonly DependencyProperty DisplayServiceProperty =
            DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(EventLayerBase));

        public IDisplayBase DisplayService
        {
            get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
            set { SetValue(DisplayServiceProperty, value); }
        }

        public static readonly DependencyProperty PlayCursorProperty =
            DependencyProperty.Register("PlayCursor", typeof (double ), typeof (EventLayerBase), new PropertyMetadata(0d));

        public double PlayCursor
        {
            get { return (double) GetValue(PlayCursorProperty); }
            set { SetValue(PlayCursorProperty, value); }
        }

        /// <summary>
        /// Keeps the collection subscription tied to the current Events value and redraws after
        /// every replacement, including when it is set to null.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == EventsProperty)
            {
                // Unsubscribing from the old view stops a replaced collection from still
                // triggering redraws of this layer.
                if (e.OldValue != null)
                {
                    (e.OldValue as INotifyCollectionChanged).CollectionChanged -=
                        _EventsCollectionChanged;    
                }
                if (e.NewValue != null)
                {
                    ((INotifyCollectionChanged) Events).CollectionChanged += _EventsCollectionChanged;
                }
                _DrawEvents();
            }
            base.OnPropertyChanged(e);
        }

        void _EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _DrawEvents();
        }

        protected virtual void _DrawEvents()
        {
            Children.Clear();
            // Children are cleared before this check, so at high play speeds the layer stays empty
            // rather than keeping stale markers.
            if (DisplayService is IReviewDisplay && (DisplayService as IReviewDisplay).IsPlaying && (DisplayService as IReviewDisplay).PlaySpeed > 60)
            {
                return;
            }

            if (Events == null || Events.Count == 0)
            {
                return;
            }
            foreach (EventMarker marker in Events)
            {
                Control control = _CreateEventControl(marker);
                control.DataContext = new EventMarkerContainer(marker);
                double start = DisplayService.ToPixel(marker.StartTime);
                double end = DisplayService.ToPixel(marker.EndTime);
                double playcursor = PlayCursor;
                // Markers whose end maps to a negative pixel are skipped entirely.
                if (end < 0)
                { continue; }
                Children.Add(control);
                // Measuring here makes DesiredSize available for the width comparison in the
                // normal branch.
                control.Measure(RenderSize);
                if (start > end || start == -1)
                {
                    // With end 100 and PlayCursor 90, 90 >= 80 holds, so the marker is split: the
                    // head runs from 0 to 90 and the tail starts at 91 and reaches the layer's
                    // right edge.
                    if (playcursor >= (end - 20))
                    {
                        var controltail = _CreateEventControl(marker);
                        controltail.DataContext = new EventMarkerContainer(marker) { IsTail = true };
                        Children.Add(controltail);
                        controltail.Width = Math.Max(0, (ActualWidth - playcursor + 1));
                        SetLeft(controltail, Math.Max(start, playcursor + 1));

                        control.Width = Math.Min(end, playcursor);
                        SetLeft(control, 0);
                    }
                    else
                    {
                        // Without a split, the single piece spans from the cursor to end, for
                        // example from 50 to 100.
                        control.Width = end - playcursor;
                        SetLeft(control, playcursor);
                        continue;
                    }
                }
                else
                {
                    // Width is only forced when the time span is wider than the control's natural
                    // size, so with start 10, end 15 and a desired width of 30 the control keeps
                    // width 30.
                    if ((end - start) > control.DesiredSize.Width)
                    {
                        control.Width = end - start;
                    }
                    SetLeft(control, start);
                }
            }
        }

        protected Control _CreateEventControl(EventMarker marker)
        {
            return new EventContainer() { Content = marker };
        }
    }

    /// <summary>
    /// Serves as the DataContext of each drawn control, and IsTail lets templates tell the tail
    /// piece of a split marker apart from the head.
    /// </summary>
    public class EventMarkerContainer
    {
        public EventMarker EventMarker { get; private set; }
        public EventMarkerContainer(EventMarker marker)
        {
            EventMarker = marker;
        }

        public bool IsTail { get; set; }
    }
}
