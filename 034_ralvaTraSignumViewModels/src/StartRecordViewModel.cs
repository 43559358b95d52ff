/*
 * Lists exams waiting to be recorded, from Initiated through Recording, with a bed filter headed
 * by an empty placeholder and the selected exam loaded into an edit sub view model. Filter changes
 * run ExecuteSearchExams. When a user is logged in, it replaces the Exams array with
 * _PatientData.FindExams(Filter) and selects the first entry. A ScheduleInterval change first
 * narrows or widens the workflow range, with _doSearch lowered so those edits do not trigger
 * searches of their own. Login status changes and bed refreshes switch the filter to exams
 * assigned to the current user.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using DI = Unity;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// ViewModel for the StartRecord view
    /// </summary>
    public class StartRecordViewModel : SignumViewModelBase
    {


        #region Private data members

        // Scheduling interval values.
        private bool _waitForScheduleInterval;
        private Bed _emptyBed;
        /// <summary>
        /// The ScheduleInterval value that narrows the workflow range to Initiated through
        /// Scheduled.
        /// </summary>
        private const int _NotScheduled = -2;
        private ExamPatientView _selectedExam;
        /// <summary>
        /// Filled lazily by the Beds getter; null means the list is rebuilt on the next read.
        /// </summary>
        private Bed[] _beds;
        /// <summary>
        /// When false, _FilterPropertyChanged ignores changes, while this class sets filter values
        /// itself.
        /// </summary>
        private bool _doSearch = true;
        #endregion Private data members

        #region Commands

        /// <summary>
        /// Command - initiate instant recording.
        /// </summary>
        public Command InstantRecordCommand { get; private set; }

        /// <summary>
        /// Command - search exams (reset to current filter).
        /// </summary>
        public Command RefreshCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Exam search filter
        /// </summary>
        public ExamFilter Filter { get; private set; }

        /// <summary>
        /// Exams overview
        /// </summary>
        public ExamPatientView[] Exams { get; private set; }

        /// <summary>
        /// View model for the exam sub view
        /// </summary>
        public EditExamViewModel EditExamViewModel { get; private set; }

        #endregion Properties

        #region Construction/Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="patientData"></param>
        /// <param name="patientState"></param>
        public StartRecordViewModel(RecorderStateManager state, IPatientData patientData,
                                    PatientStateManagerProxy patientState) :
            base(state, patientData, patientState)
        {

            _PatientState.RefreshProperty += _ProxyRefreshProperty;
            _emptyBed                     = new Bed { BedId = Guid.Empty, BedName = _LoadString("BedFilterString") };
            Filter                        = new ExamFilter();
            Filter.IncludeArchived        = false;
            // Default workflow range for this list: Initiated to Recording.
            Filter.FixedWorkflowStateIdFrom = FixedWorkflowStates.Initiated;
            Filter.FixedWorkflowStateIdTo = FixedWorkflowStates.Recording;
            Filter.PropertyChanged       += _FilterPropertyChanged;
            Filter.PropertyChanging      += _FilterPropertyChanging;

            InstantRecordCommand = new Command(CanInstantRecord, ExecuteInstantRecord);
            RefreshCommand = new Command(() => true, ExecuteSearchExams);
            _PatientState.StaticDataRefreshed += _ProxyStaticDataRefreshed;
            _PatientState.PropertyChanged     += _ProxyPropertyChanged;

            EditExamViewModel = new EditExamViewModel(_PatientData, _PatientState, true)
            {
                IsPopulateMovementsEnabled     = false,
                IsPopulateReportResultsEnabled = false
            };

        }

        private void _ProxyRefreshProperty(object sender,
                    PatientStateManager.RefreshPropertyEventArgs e)
        {
            // On a ModalityScheduler notice for the selected exam, assigning SelectedExam to
            // itself reloads the full exam into EditExamViewModel. Its ScheduledDate is then
            // copied onto the list row.
            if (SelectedExam != null && e.LocalServiceHint == LocalServiceHint.ModalityScheduler &&
                SelectedExam.ExamId == e.UniqueId)
            {
                SelectedExam               = _selectedExam;
                SelectedExam.ScheduledDate =
                    EditExamViewModel.Exam.ScheduledDate;
            }

        }

        private void _ProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any login status change, in or out, turns on AssignedToMe.
            if (e.PropertyName == "LoginStatusChanged")
            {
                // Set to only show exams assigned to me.
                Filter.AssignedToMe = true;
            }
        }

        private void _ProxyStaticDataRefreshed(object sender,
            PatientStateManager.StateManagerRefreshEventArgs e)
        {
            // Proceeds only for a refresh of everything but Exams, or for one that includes Beds.
            if (e.RefreshHint != (RefreshHint.All & ~RefreshHint.Exams) 
                && (e.RefreshHint & RefreshHint.Beds) != RefreshHint.Beds)
                return;
            // Dropping the cache makes the next Beds read rebuild the list and reset SelectedBed
            // to the placeholder.
            _beds = null;
            _SendPropertyChanged("Beds");

            Filter.AssignedToMe = true;
        }

        #endregion Construction/Initialization

        #region Event handlers

        // FilterPropertyChanging event handler.
        private void _FilterPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Until the matching Changed event arrives, other filter changes are ignored.
            if (e.PropertyName == "ScheduleInterval")
                _waitForScheduleInterval = true;
        }

        // DataFilter.PropertyChanged event handler.
        private void _FilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The ScheduleInterval Changed event lowers the wait flag first, so it is the event
            // that searches.
            if (e.PropertyName == "ScheduleInterval")
                _waitForScheduleInterval = false;
            if (_waitForScheduleInterval)
                return;

            if (!_doSearch)
                return;
            // Example: a ScheduleInterval of -2 (_NotScheduled) gives Initiated to Scheduled, and
            // any other value gives Initiated to Recording. _doSearch stays false across both
            // assignments, so only the ExecuteSearchExams below runs a query.
            if (e.PropertyName == "ScheduleInterval")
            {
                _doSearch = false;
                if (Filter.ScheduleInterval == _NotScheduled)
                {
                    Filter.FixedWorkflowStateIdFrom = FixedWorkflowStates.Initiated;
                    Filter.FixedWorkflowStateIdTo   = FixedWorkflowStates.Scheduled;
                }
                else
                {
                    Filter.FixedWorkflowStateIdFrom = FixedWorkflowStates.Initiated;
                    Filter.FixedWorkflowStateIdTo   = FixedWorkflowStates.Recording;
                }

                _doSearch = true;
            }

            ExecuteSearchExams();
        }

        #endregion Event handlers

        #region Command CanExecutes/Executes

        public bool CanInstantRecord()
        {
            return false;
        }

        public void ExecuteInstantRecord()
        {
        }

        #endregion

        #region Methods

        public void ExecuteSearchExams()
        {
            // When logged out, nothing is queried and the old array stays. Errors, including those
            // from the query, go to _PatientState.Error.
            try
            {
                using (new WaitCursor(false))
                {
                    if (_PatientState.LoginViewModel.IsLoggedIn)
                    {
                        Exams = _PatientData.FindExams(Filter);
                        _SendPropertyChanged("Exams");
                        // An empty result selects null, which clears EditExamViewModel.Exam.
                        SelectedExam = Exams.FirstOrDefault<ExamPatientView>();
                    }
                }
            }
            catch (Exception ex)
            {
                _PatientState.Error = ex;
            }
        }


        public ExamPatientView SelectedExam
        {
            get { return _selectedExam; }
            set
            {
                // Load failures go to State.Error. The row stays selected, and SelectedExam is
                // announced either way.
                _selectedExam = value;
                if (_selectedExam == null)
                    EditExamViewModel.Exam = null;
                else
                {
                    try
                    {
                        using (new WaitCursor(false))
                        {
                            EditExamViewModel.Exam = _PatientData.GetExam(_selectedExam.ExamId);
                        }
                    }
                    catch (Exception ex)
                    {
                        State.Error = ex;
                    }
                }
                _SendPropertyChanged("SelectedExam");
            }
        }


        public Bed[] Beds
        {
            get
            {
                // Same lazy build as the review list: the placeholder first, then
                // _PatientState.Beds, with _doSearch lowered while SelectedBed is reset.
                if (_beds != null)
                    return _beds;
                var l = new List<Bed>();
                l.Add(_emptyBed);
                l.AddRange(_PatientState.Beds);
                _beds = l.ToArray();
                _doSearch = false;
                SelectedBed = _emptyBed;
                _doSearch = true;
                return _beds;
            }
        }
        public Bed SelectedBed
        {
            get
            {
                // A null Filter.BedId maps to the placeholder, and an id that is not in the list
                // gives null.
                if (_beds == null)
                    return null;
                if (Filter.BedId == null)
                    return _beds.Single(b => b.BedId == Guid.Empty);
                else
                    return _beds.FirstOrDefault(b => b.BedId == Filter.BedId);
            }
            set
            {
                // Null or the placeholder removes the bed filter; any other bed filters by its id.
                if (value == null
                    || value.BedId == Guid.Empty)
                    Filter.BedId = null;
                else
                    Filter.BedId = value.BedId;
                _SendPropertyChanged("SelectedBed");
            }
        }

        #endregion Methods

    }
}
