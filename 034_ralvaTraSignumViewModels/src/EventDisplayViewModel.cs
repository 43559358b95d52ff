/*
 * Keeps VisibleEvents as the state's events that the events filter accepts and that overlap the
 * last page range. Each PageRendered from the pager recomputes the list, unless the player manager
 * is playing. PlayerStopped recomputes it for the stored range in _start and _end. Dispose
 * unsubscribes both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The events drawn over the traces: those of the state that pass the event filter and overlap
    /// the page last rendered. While a player runs the list is left alone; it follows again when
    /// the player stops.
    /// </summary>
    public class EventDisplayViewModel : SignumViewModelBase
    {
        private DateTime _start;
        private DateTime _end;

        public EventDisplayViewModel(SignumStateManager state, IPatientData patientData, PatientStateManager patientState)
            : base(state, patientData, patientState)
        {
            _PagerManager = state.PagerManager;
            _PagerManager.PageRendered += _PagerManagerPageRendered;
            State.PlayerManager.PlayerStopped += _PlayerManagerPlayerStopped;
        }

        protected IPagerManager _PagerManager { get; private set; }

        public List<EventMarker> VisibleEvents { get; private set; } = new List<EventMarker>();

        protected virtual void _PagerManagerPageRendered(object sender, PagerEventArgs e)
        {
            try
            {
                // While playing, the stored range is not updated either, so the refresh on stop
                // uses the last page rendered before play.
                if (State.PlayerManager.IsPlaying)
                    return;
                _RefreshVisibleEvents(e.PageStart, e.PageStart + e.PageDuration);
            }
            catch (Exception exc)
            {
                // Errors go to State.Error rather than back to the pager that raised the event.
                State.Error = exc;
            }
        }

        protected void _PlayerManagerPlayerStopped(object sender, PagerEventArgs e)
        {
            Refresh();
        }

        protected void _RefreshVisibleEvents(DateTime start, DateTime end)
        {
            _start = start;
            _end = end;
            var events = State.Events;
            // The page end is exclusive and its start inclusive: for a page 10:00:00–10:00:10, an
            // event ending at 10:00:00 is kept, one starting at 10:00:10 is not. No events gives
            // an empty list.
            VisibleEvents = events == null
                ? new List<EventMarker>()
                : events.Where(m => m.StartTime < end && m.EndTime >= start && State.EventsFilter.IsAccepted(m)).ToList();
            _SendPropertyChanged(nameof(VisibleEvents));
        }

        /// <summary>
        /// Recomputes the events of the page shown.
        /// </summary>
        public void Refresh()
        {
            // Before any page is rendered both bounds are DateTime.MinValue, so no event passes
            // the start test.
            _RefreshVisibleEvents(_start, _end);
        }

        public override void Dispose()
        {
            if (_PagerManager != null)
                _PagerManager.PageRendered -= _PagerManagerPageRendered;
            if (State?.PlayerManager != null)
                State.PlayerManager.PlayerStopped -= _PlayerManagerPlayerStopped;
            base.Dispose();
        }
    }
}
