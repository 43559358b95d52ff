/*
 * Draws live events as ContentControls on a canvas, driven by a bound collection of EventMarker
 * items and by the play cursor position. Markers added to the collection enter an ongoing map
 * keyed by event id. Each cursor move of at least one unit drops old non-duration events, moves
 * duration events that are no longer live into a cleanup map, and then redraws. Drawing creates a
 * view model and control for each new entry, stretches live duration bars up to the cursor, and
 * shrinks cleanup bars until they are removed. New bars are pushed to rows where they overlap
 * nothing, and rows left empty by removals are compacted.
 */
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class LiveEventLayer : Canvas
    {
        public static readonly DependencyProperty EventsProperty =
            DependencyProperty.Register("Events", typeof(ListCollectionView), typeof(LiveEventLayer));

        public static readonly DependencyProperty DisplayServiceProperty =
            DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(LiveEventLayer));

        /// <summary>
        /// Used as an x position in the canvas's own units; it is compared with bar widths and with
        /// ActualWidth.
        /// </summary>
        public static readonly DependencyProperty PlayCursorProperty =
            DependencyProperty.Register("PlayCursor", typeof(double), typeof(LiveEventLayer), new PropertyMetadata(0.0));

        public static readonly DependencyProperty PlayCursorTimeProperty =
            DependencyProperty.Register("PlayCursorTime", typeof(DateTime), typeof(LiveEventLayer));

        /// <summary>
        /// Resource key looked up for the style of each event control.
        /// </summary>
        private const string LiveEventStyleName = "LiveEventStyle";
        protected static ILog _logger = LogManager.GetLogger(typeof(LiveEventLayer));
        /// <summary>
        /// Cursor value at the last redraw; starting at double.MinValue makes the first cursor
        /// change always pass the one-unit check.
        /// </summary>
        private double _lastUpdateCursorValue = double.MinValue;

        public ListCollectionView Events
        {
            get => (ListCollectionView) GetValue(EventsProperty);
            set => SetValue(EventsProperty, value);
        }

        public IDisplayBase DisplayService
        {
            get => (IDisplayBase) GetValue(DisplayServiceProperty);
            set => SetValue(DisplayServiceProperty, value);
        }

        public double PlayCursor
        {
            get => (double) GetValue(PlayCursorProperty);
            set => SetValue(PlayCursorProperty, value);
        }

        public DateTime PlayCursorTime
        {
            get => (DateTime) GetValue(PlayCursorTimeProperty);
            set => SetValue(PlayCursorTimeProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Moves the CollectionChanged subscription from the old collection to the new one,
                // so only the current collection feeds the ongoing map.
                if (e.Property == EventsProperty)
                {
                    if (e.OldValue != null)
                        ((INotifyCollectionChanged) e.OldValue).CollectionChanged -=
                            _EventsCollectionChanged;

                    if (e.NewValue != null)
                    {
                        // Seeding only happens while the ongoing map is empty, and takes only live
                        // duration markers with a known type; non-live or point markers in an
                        // existing collection are not drawn.
                        if (_ongoingEvents.IsEmpty)
                            foreach (EventMarker eventMarker in Events.SourceCollection)
                                if (eventMarker.IsLive && eventMarker.EventType != null &&
                                    eventMarker.EventType.IsDuration)
                                    _ongoingEvents.TryAdd(eventMarker.EventId,
                                        new EventContainer
                                            {EventMarker = eventMarker});

                        ((INotifyCollectionChanged) e.NewValue).CollectionChanged +=
                            _EventsCollectionChanged;
                    }
                }
                else if (e.Property == PlayCursorProperty)
                {
                    // Redraws only after the cursor has moved at least one unit since the last
                    // redraw; for example, going from 100.0 to 100.6 is skipped, while going from
                    // 100.0 to 101.0 redraws.
                    if (Math.Abs(PlayCursor - _lastUpdateCursorValue) >= 1)
                    {
                        _lastUpdateCursorValue = PlayCursor;

                        // The two pruning steps run before drawing, so the draw pass lays out only
                        // current entries and already shrinks the newly ended bars.
                        _RemovePastNonDurationEvents();
                        _MoveClosedOngoingDurationEventsToCleanup();
                        _DrawEvents();
                    }
                }

                base.OnPropertyChanged(e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Events still being shown and updated; ContentControl stays null until _DrawEvents builds
        /// it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, EventContainer> _ongoingEvents =
            new ConcurrentDictionary<Guid, EventContainer>();

        /// <summary>
        /// Ended duration events whose bars are shrinking away; entries leave once their visible
        /// width reaches zero.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, EventContainer> _cleaningUpEvents =
            new ConcurrentDictionary<Guid, EventContainer>();

        private void _EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only added items are handled; notifications without new items, such as removals,
                // change nothing here.
                if (e.NewItems == null)
                    return;

                foreach (EventMarker eventMarker in e.NewItems)
                {
                    if (eventMarker.EventType == null)
                    {
                        _logger.Warn("Event Type not found for event type id = " +
                                     eventMarker.EventTypeId);
                        // The return ends the whole batch, so any later items in the same
                        // notification are not added.
                        return;
                    }

                    // A repeated id removes the old control from the canvas and stores a fresh
                    // container without a control, so the next redraw rebuilds it from the new
                    // marker.
                    if (_ongoingEvents.TryGetValue(eventMarker.EventId, out var existing))
                    {
                        if (existing.ContentControl != null)
                            Children.Remove(existing.ContentControl);
                        _ongoingEvents[eventMarker.EventId] = new EventContainer
                            {EventMarker = eventMarker};
                    }
                    else
                        _ongoingEvents.TryAdd(eventMarker.EventId, new EventContainer
                            {EventMarker = eventMarker});
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Enumerating a ConcurrentDictionary while removing from it is allowed. The ended bar's
        /// control stays on the canvas and is handed to the cleanup pass in _DrawEvents.
        /// </summary>
        private void _MoveClosedOngoingDurationEventsToCleanup()
        {
            foreach (var kvp in _ongoingEvents.Where(m =>
                m.Value.EventMarker.EventType.IsDuration && !m.Value.EventMarker.IsLive))
            {
                if (_ongoingEvents.TryRemove(kvp.Key, out var eventContainer))
                {
                    var contentControl = eventContainer.ContentControl;
                    LiveEventViewModel viewModel = null;
                    if (contentControl != null)
                        viewModel = (LiveEventViewModel) contentControl.Content;
                    if (viewModel != null)
                        viewModel.Caption =
                            eventContainer.EventMarker.GetDescriptionString(null, false);

                    _cleaningUpEvents.TryAdd(kvp.Key, eventContainer);
                }
            }
        }


        private void _RemovePastNonDurationEvents()
        {
            // Removes non-duration events that start before the cursor time minus the displayed
            // span; for example, with the cursor at 100 s and a 30 s span, events starting before
            // 70 s go. ToList takes a snapshot of the keys before removing.
            foreach (Guid quedEventId in _ongoingEvents
                .Where(kvp => !kvp.Value.EventMarker.EventType.IsDuration &&
                              kvp.Value.EventMarker.StartTime <
                              PlayCursorTime - DisplayService.DisplayInfo.Duration)
                .Select(kvp => kvp.Key).ToList())
            {
                if (_ongoingEvents.TryRemove(quedEventId, out var container))
                {
                    Children.Remove(container.ContentControl);
                    // Called after each removal because each call closes at most one empty row.
                    FillEmptyRows();
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Forces the next cursor change to redraw, so positions computed at the old size are
            // refreshed.
            _lastUpdateCursorValue = double.MinValue;
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Runs three passes: it builds controls for new ongoing entries, updates the ongoing bars
        /// that are already drawn, and shrinks or removes cleanup bars.
        /// </summary>
        protected virtual void _DrawEvents()
        {
            foreach (var kvp in
                _ongoingEvents.Where(x => x.Value.ContentControl == null))
            {
                var eventMarker = kvp.Value.EventMarker;

                double left = DisplayService.ToPixel(eventMarker.StartTime);

                // With AWidth still 0, BWidth set to the event's pixel position makes the C part
                // begin at the event start; the BWidth setter lifts values below 4 up to 4.
                var model = new LiveEventViewModel
                {
                    BWidth = left,
                    CWidth = LiveEventViewModel.CMinWidth,
                    Color = eventMarker.EventType.Color,
                    Caption = eventMarker.GetDescriptionString(null, false),
                    IsDuration = eventMarker.EventType.IsDuration
                };

                // Row is the trace's y position divided by RowHeight and truncated, so a y of 100
                // gives row 2. On failure the error is logged and the row stays 0.
                if (eventMarker.TraceId != null)
                    try
                    {
                        model.Row = (int) (DisplayService.GetTraceYPosition(
                                               eventMarker.TraceId.Value,
                                               eventMarker.ActiveSensor, eventMarker.ReferenceSensor,
                                               eventMarker.StartTime, out var _) / LiveEventViewModel.RowHeight);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }

                // Runs before this model is stored, so SetRow compares it only with bars that are
                // already drawn.
                SetRow(model);

                kvp.Value.ContentControl = new ContentControl
                {
                    Style = (Style) TryFindResource(LiveEventStyleName),
                    Content = model
                };

                Children.Add(kvp.Value.ContentControl);
            }

            foreach (EventContainer eventContainer in _ongoingEvents.Values.Where(x =>
                x.ContentControl != null))
            {
                var viewModel = (LiveEventViewModel) eventContainer.ContentControl.Content;
                viewModel.Caption = eventContainer.EventMarker.GetDescriptionString(null, false);

                if (eventContainer.EventMarker.EventType.IsDuration)
                {
                    // While the marker is live, its duration keeps growing to the cursor time
                    // minus the start time.
                    if (eventContainer.EventMarker.IsLive)
                        eventContainer.EventMarker.SetDuration(PlayCursorTime -
                                                               eventContainer.EventMarker.StartTime);

                    viewModel.Caption =
                        eventContainer.EventMarker.GetDescriptionString(null, false);
                    // The |= keeps the flag set once the cursor has been seen left of the bar's
                    // start with a positive duration.
                    viewModel.FlippedOverEnd |=
                        PlayCursor < viewModel.CStart &&
                        eventContainer.EventMarker.Duration.TotalSeconds > 0;

                    // Flipped layout: A covers 0 to the cursor, and C keeps its start and extends
                    // to the right edge. For example, with CStart 500, cursor 30, AWidth 0 and
                    // width 800, the else branch gives B = 470, A = 30 and C = 300.
                    if (viewModel.FlippedOverEnd)
                    {
                        var inA = PlayCursor < viewModel.AWidth;
                        var previousCStart = viewModel.CStart;
                        viewModel.AWidth = PlayCursor;

                        if (inA)
                        {
                            viewModel.BWidth = LiveEventViewModel.BMinWidth;
                            viewModel.CWidth = ActualWidth - viewModel.CStart;
                        }
                        else
                        {
                            viewModel.BWidth = Math.Max(previousCStart - PlayCursor, LiveEventViewModel.BMinWidth);
                            viewModel.CWidth = ActualWidth - viewModel.CStart;
                        }
                    }
                    else
                    {
                        // Unflipped, C runs from its start to the cursor, and the setter clamps
                        // negative results to 0.
                        viewModel.CWidth = PlayCursor - viewModel.CStart;
                    }
                }
            }

            // ToList takes a snapshot, so entries can be removed from the map during the loop.
            foreach (var keyValuePair in _cleaningUpEvents.ToList())
            {
                var container = _cleaningUpEvents[keyValuePair.Key];
                var contentControl = container.ContentControl;
                LiveEventViewModel viewModel = null;
                if (contentControl != null)
                    viewModel = (LiveEventViewModel) contentControl.Content;

                if (viewModel != null && viewModel.CWidth > 0)
                {
                    // Shifts C's left edge to one unit before the cursor by growing B and
                    // shrinking C. For example, with CStart 200, CWidth 100 and cursor 250, B
                    // grows by 49 and C becomes 51. A shift of the full CWidth is applied only to
                    // flipped bars.
                    var newBWidth = Math.Min(PlayCursor - viewModel.CStart - 1, viewModel.CWidth);

                    if (newBWidth > 0)
                        if (viewModel.FlippedOverEnd || newBWidth < viewModel.CWidth)
                        {
                            viewModel.BWidth += newBWidth;
                            viewModel.CWidth -= newBWidth;
                        }

                    // Remnants narrower than 15 are treated as used up.
                    if (viewModel.CWidth < 15) viewModel.CWidth = 0;
                }

                // For a flipped bar whose C part is used up, the earlier A part becomes the new C,
                // starting near the left edge because the BWidth setter turns 0 into 4, so it
                // keeps shrinking in later passes.
                if (viewModel != null && viewModel.FlippedOverEnd && viewModel.CWidth == 0)
                {
                    var currentAWidth = viewModel.AWidth;
                    viewModel.AWidth = 0;
                    viewModel.BWidth = 0;
                    viewModel.CWidth = currentAWidth;
                    viewModel.FlippedOverEnd = false;
                }

                // Bars without a view model, and unflipped bars with no C width left, are removed
                // from the map and the canvas, and their rows are compacted.
                if (viewModel == null || !viewModel.FlippedOverEnd && viewModel.CWidth == 0)
                {
                    _cleaningUpEvents.TryRemove(keyValuePair.Key, out container);
                    Children.Remove(contentControl);
                    FillEmptyRows();
                }
            }
        }

        /// <summary>
        /// Starts at the model's row and moves down one row at a time until it overlaps none of the
        /// drawn bars in either map. Since any same-row pair that includes a duration bar counts as
        /// overlapping, a duration bar always ends up on a row of its own.
        /// </summary>
        private void SetRow(LiveEventViewModel viewModel)
        {
            var viewModels = _ongoingEvents.Values.Select(x => x.ContentControl?.Content as LiveEventViewModel)
                .Concat(_cleaningUpEvents.Values.Select(x => x.ContentControl?.Content as LiveEventViewModel))
                .Where(x => x != null).ToList();

            var row = viewModel.Row;
            bool toggle;
            do
            {
                toggle = false;
                foreach (var liveEventViewModel in viewModels)
                    if (viewModel.Overlaps(liveEventViewModel))
                    {
                        toggle = true;
                        row++;
                        viewModel.Row = row;
                        break;
                    }
            } while (toggle);
        }

        /// <summary>
        /// Finds the lowest unused row below the highest used row and shifts every row above it
        /// down by one; for example, rows {0, 2, 3} become {0, 1, 2}. Only the first gap is closed
        /// per call.
        /// </summary>
        private void FillEmptyRows()
        {
            var viewModels = _ongoingEvents.Values.Select(x => x.ContentControl?.Content as LiveEventViewModel)
                .Concat(_cleaningUpEvents.Values.Select(x => x.ContentControl?.Content as LiveEventViewModel))
                .Where(x => x != null).ToList();

            if (!viewModels.Any())
                return;

            var lastRow = viewModels.Max(x => x.Row);
            int emptyRow = -1;
            for (int i = 0; i < lastRow; i++)
                if (viewModels.All(x => x.Row != i))
                {
                    emptyRow = i;
                    break;
                }

            if (emptyRow >= 0)
                foreach (var viewModel in viewModels.Where(x => x.Row > emptyRow))
                    viewModel.Row--;
        }

        /// <summary>
        /// Pairs a marker with its on-canvas control, which stays null until drawn.
        /// </summary>
        protected class EventContainer
        {
            public EventMarker EventMarker { get; set; }
            public ContentControl ContentControl { get; set; }
        }
    }
}
