using System;
using System.Collections.ObjectModel;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Base of the report lists: the exam whose reports are shown, the fetched reports and the
    /// selected one. Derived lists decide what to fetch (_FetchReports).
    /// </summary>
    public class ReportsListViewModelBase : PatientViewModelBase
    {
        public ReportsListViewModelBase(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            _SubscribeToRefreshProperty();
        }

        private Exam _exam;
        /// <summary>
        /// Setting another exam fetches its reports.
        /// </summary>
        public Exam Exam
        {
            get { return _exam; }
            set
            {
                _exam = value;
                _SendPropertyChanged("Exam");
                _FetchReports();
            }
        }

        private bool _isAnonymous;
        public bool IsAnonymous
        {
            get { return _isAnonymous; }
            set { _isAnonymous = value; _SendPropertyChanged("IsAnonymous"); }
        }

        public ObservableCollection<ReportResultView> Reports { get; } = new ObservableCollection<ReportResultView>();

        private ReportResultView _selectedReportResult;
        public ReportResultView SelectedReportResult
        {
            get { return _selectedReportResult; }
            set { _selectedReportResult = value; _SendPropertyChanged("SelectedReportResult"); }
        }

        /// <summary>
        /// A new result view model for a report window opened from this list.
        /// </summary>
        public virtual ReportResultViewModel AddReportResultViewModel()
        {
            return new ReportResultViewModel(_PatientDataSource, State);
        }

        protected void _ClearReports()
        {
            Reports.Clear();
        }

        protected void _AppendReports(ReportResultView[] reports)
        {
            if (reports == null)
                return;
            foreach (var report in reports)
                Reports.Add(report);
        }

        protected virtual void _FetchReports()
        {
        }

        protected virtual void _RefreshReportList(object sender, EventArgs e)
        {
            _FetchReports();
        }

        protected virtual bool _CanOpen()
        {
            return SelectedReportResult != null;
        }
    }
}
