/*
 * Shows the report results of all exams in one visit. Setting Visit copies its read-only and
 * anonymous flags, raises the related property changes and fetches again. A report-list refresh,
 * or a local service hint of create, update or file changed, also fetches again. A fetch does
 * nothing in the acquire application. Otherwise it queues work on the dispatcher that clears the
 * list and appends each exam's results, logging any failure.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using System;

namespace ralvaTra.Patient.ViewModels
{
    public class VisitReportsListViewModel : ReportsListViewModelBase
    {
        public VisitReportsListViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
            
        }

        private Visit _visit;

        public Visit Visit
        {
            get { return _visit; }
            set
            {
                _visit = value;

                // A null visit leaves the previous read-only and anonymous flags as they were,
                // while the fetch still empties the list.
                if (value != null)
                {
                    this.IsReadOnly = value.ReadOnly;
                    this.IsAnonymous = value.Anonymous;
                }
                _SendPropertyChanged("Visit");
                _SendPropertyChanged("ShowVisitReportTab");
                _SendPropertyChanged("ShowReportTab");
                _FetchReports();
            }
        }

        public bool ShowVisitReportTab
        {
            get
            { 
                // This always gives false, so the visit report tab is never offered.
                return false;
            }
        }

        protected override void _RefreshReportList(object sender, EventArgs e)
        {
            _FetchReports();
        }

        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            // True when the hint is one of the three values; LocalServiceHint is a plain enum, not
            // flags, so the values are compared, not their bits.
            if (hint == LocalServiceHint.Create || hint == LocalServiceHint.Update || hint == LocalServiceHint.FileChanged)
            { 
                _FetchReports();               
            }
            // The base handling still runs for every hint, including the three that fetch reports
            // here.
            base._RefreshProperty(hint, uniqueId);
        }    

        protected override void _FetchReports()
        {
            // Returning here queues nothing, so the current list is left as it is and not cleared.
            if (State == null || State.IsAquireApplication)
                return;
            // Visit is read when the queued action runs, not when it is queued, so the action uses
            // the latest visit.
            _DispatcherBeginInvoke(
                new Action(() => {
                    try
                    {
                        // The list is cleared before the null checks, so a missing visit or a
                        // missing exam list leaves it empty.
                        _ClearReports();
                        if (Visit == null || Visit.Exams == null)
                            return;
                        foreach (Exam exam in Visit.Exams)
                        {
                            // There is one lookup per exam, appended in exam order. For example,
                            // three exams mean three calls. If one lookup throws, the loop stops,
                            // the reports already appended stay, and the error is logged.
                            _AppendReports(_PatientDataSource.GetReportResults(exam.ExamId));
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error(ex);
                    }
                }), 
            true);
        }
    }
}
