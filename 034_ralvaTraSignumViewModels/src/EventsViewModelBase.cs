/*
 * Builds a filtered view of the state's event collection. The constructor wraps state.Events in an
 * AutoRefreshCollectionViewSource and checks each item against the state's shared
 * EventFilterViewModel. Whenever that filter reports a change, the view is refreshed. Dispose
 * detaches both handlers before the base cleanup runs.
 */
using System.Windows.Data;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Base of the event lists: the exam's events seen through the state's event filter.
    /// </summary>
    public class EventsViewModelBase : SignumViewModelBase
    {
        private EventFilterViewModel _filter;

        public EventsViewModelBase(SignumStateManager state, IPatientData patientData, PatientStateManager patientState)
            : base(state, patientData, patientState)
        {
            _filter = state.EventsFilter;
            FilteredEvents = new AutoRefreshCollectionViewSource { Source = state.Events };
            FilteredEvents.Filter += _FilterEvent;
            _filter.FilterChanged += _FilterChanged;
        }

        public AutoRefreshCollectionViewSource FilteredEvents { get; private set; }

        private void _FilterEvent(object sender, FilterEventArgs e)
        {
            var marker = e.Item as EventMarker;
            // Items that are not EventMarker are rejected, so only markers the filter accepts
            // reach the view.
            e.Accepted = marker != null && _filter.IsAccepted(marker);
        }

        private void _FilterChanged()
        {
            // FilteredEvents is null after Dispose, so a late notification does nothing.
            FilteredEvents?.RefreshView();
        }

        public override void Dispose()
        {
            // The filter belongs to the state, so without this its event would keep calling into
            // this view model.
            _filter.FilterChanged -= _FilterChanged;
            FilteredEvents.Filter -= _FilterEvent;
            FilteredEvents = null;
            base.Dispose();
        }
    }
}
