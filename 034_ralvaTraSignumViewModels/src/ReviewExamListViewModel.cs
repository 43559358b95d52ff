/*
 * Maintains the exam list for review: a filter over exams from the Recording through Archived
 * workflow states, drop-down lists for exam type, workflow state and bed that each start with an
 * empty placeholder, and the selected exam loaded into an edit sub view model. Filter edits, pager
 * moves, proxy refresh notices and static data refreshes all lead into _RefreshExamList. That
 * method queries _PatientData.FindExams(Filter), refills Exams in place and restores the selection
 * by exam id. A refresh is skipped while logged out, deferred through _pendingRefresh while the
 * view is inactive, and dropped if another one is already running. The flags _suppressSearch,
 * _doSearch and _waitForScheduleInterval mute the filter handler while several filter values
 * change together.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using DI = Unity;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// ViewModel for the ReviewExamList view
    /// </summary>
    public class ReviewExamListViewModel : SignumViewModelBase
    {
        private ObservableCollection<ExamPatientView> _exams;
        private Command _clearFilterCommand;

        private static log4net.ILog _logger =
            log4net.LogManager.GetLogger(typeof(ReviewExamListViewModel));
        private static object _examsLock     = new object();
        #region Private data members

        // Scheduling interval values.
        private bool _waitForScheduleInterval;

        // Filter values
        protected Bed _emptyBed;
        /// <summary>
        /// Placeholders with Guid.Empty ids, like _emptyBed above; each is the first entry of its
        /// filter drop-down and is the value a cleared filter is reset to.
        /// </summary>
        protected ExamType _emptyType;
        protected WorkflowState _emptyState;
        /// <summary>
        /// Set to true before each filter-driven refresh in _FilterPropertyChanged; nothing in this
        /// class resets it.
        /// </summary>
        protected bool _filterChanged;
        /// <summary>
        /// While true, _FilterPropertyChanged ignores every filter change; it is raised around the
        /// list rebuild in _ProxyStaticDataRefreshed.
        /// </summary>
        protected bool _suppressSearch;

        private string _searchText;
        /// <summary>
        /// When false, _FilterPropertyChanged does nothing. The Beds getter lowers it while it
        /// resets SelectedBed, and a login sets it back to true.
        /// </summary>
        private bool _doSearch = true;
        #endregion Private data members

        #region Commands

        /// <summary>
        /// Command - search exams (reset to current filter).
        /// </summary>
        public Command RefreshCommand { get; private set; }

        public Command ClearFilterCommand
        {
            get { return _clearFilterCommand; }
        }

        private Command _reviewOfflineExamCommand;

        /// <summary>
        /// Reviews an exam of the list that has a local (offline) copy, through the launch service.
        /// </summary>
        public Command ReviewOfflineExamCommand
        {
            get
            {
                // Created on first read and then cached. The command can always execute, but it
                // acts only when its parameter is an ExamPatientView whose OfflineAvailability is
                // anything but NotAvailable. It launches the review with a new Exam that carries
                // only the exam id.
                return _reviewOfflineExamCommand ?? (_reviewOfflineExamCommand = new Command(() => true, exam =>
                {
                    if (exam is ExamPatientView view && view.OfflineAvailability != OfflineAvailability.NotAvailable)
                        _GetService<ILaunchService>().LaunchReview(new Exam { ExamId = view.ExamId });
                }));
            }
        }

        /// <summary>The column the list is sorted by, and its direction.</summary>
        public string SortedColumn { get; set; }

        public bool SortAscending { get; set; } = true;

        #endregion

        #region Properties

        public ExamFilter Filter { get; private set; }

        public ObservableCollection<ExamPatientView> Exams
        {
            get => _exams;
            // Replacing the collection notifies bindings; _ResetExams instead refills the existing
            // instance.
            set
            {
                _exams = value;
                _SendPropertyChanged("Exams");
            }
        }
        /// <summary>
        /// View model for the exam sub view
        /// </summary>
        public EditExamViewModel EditExamViewModel { get; private set; }

        /// <summary>
        /// View model for the paging sub view
        /// </summary>
        public DataPagerViewModel DataPager { get; private set; }

        public PatientStateManager PatientState
        {
            get { return _PatientState; }
        }
        #endregion Properties

        #region Construction/Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="patientData"></param>
        /// <param name="patientState"></param>
        public ReviewExamListViewModel(IPatientData patientData, PatientStateManagerProxy patientState)
            : base(patientData, patientState)
        {

            Exams = new ObservableCollection<ExamPatientView>();

            DataPager       = new DataPagerViewModel();
            // A page move and an ItemsPerPage change both rerun the full list refresh.
            DataPager.Paging += _DataPagerPaging;
            DataPager.PagesPerSection                =  10;
            DataPager.PropertyChanged                += _DataPagerPropertyChanged;
            _PatientState.RefreshProperty            += _ProxyRefreshProperty;

            // The fixed workflow range limits this list to exams from Recording to Archived.
            Filter                          = new ExamFilter();
            Filter.IncludeArchived          = false;
            Filter.FixedWorkflowStateIdFrom = FixedWorkflowStates.Recording;
            Filter.FixedWorkflowStateIdTo   = FixedWorkflowStates.Archived;
            Filter.PropertyChanged          += _FilterPropertyChanged;
            Filter.PropertyChanging         += _FilterPropertyChanging;
            Filter.WorkflowStateId          =  null;

            _PatientState.StaticDataRefreshed += _ProxyStaticDataRefreshed;

            _PatientState.PropertyChanged     += _ProxyPropertyChanged;
            RefreshCommand = new Command(() => true, ExecuteSearchExams);
            _clearFilterCommand = new Command(_canClearFilters, _executeClearFilters);

            // Each placeholder must exist before its list is built, because _GetFilterExamTypes,
            // _GetFilterWorkflowStates and _GetBedTypes put the placeholder first.
            _emptyType                  = new ExamType {ExamTypeId = Guid.Empty};
            _emptyType.ExamTypeName     = _LoadString("ExamTypeColonString");
            _filterExamTypes            = _GetFilterExamTypes();
            Filter.ExamType             = _emptyType;

            _emptyState                 = new WorkflowState();
            _emptyState.WorkflowStateId = Guid.Empty;
            _emptyState.WorkflowOrder   = -1;
            _emptyState.WorkflowStateName = _LoadString("StateColonString");
            _filterWorkflowStates       = _GetFilterWorkflowStates();
            Filter.WorkflowState        = _emptyState;

            _emptyBed = new Bed();
            _emptyBed.BedId = Guid.Empty;
            _emptyBed.BedName =
                _LoadString("ExamSpaceColonString");
            _beds = _GetBedTypes();

            EditExamViewModel = new EditExamViewModel(_PatientData, _PatientState, true)
            {
                IsPopulateMovementsEnabled     = false,
                IsPopulateReportResultsEnabled = false
            };
            _PatientState.LoginViewModel.LoggedOut += _LoginViewModelLoggedOut;
            _PatientState.LoginViewModel.LoggedIn  += _LoginViewModelLoggedIn;
        }

        /// <summary>
        /// Clear Filter is enabled only when a filter exists and reports IsFilterOn.
        /// </summary>
        private bool _canClearFilters()
        {
            if (Filter == null)
                return false;
            return Filter.IsFilterOn;
        }

        private void _executeClearFilters()
        {
            // The resets are bracketed by Filter.SupressSearch. ExecuteSearchExams afterwards
            // clears the cache, checks sync and refreshes with the cleared filter.
            Filter.SupressSearch = true;
            
            Filter.AssignedToMe                = false;
            Filter.IncludeArchived             = false;
            Filter.WorkflowState               = _emptyState;
            Filter.ExamType                    = _emptyType;
            SelectedBed                        = _emptyBed;
            Filter.BedId                       = null;
            Filter.From                        = null;
            Filter.To                          = null;
            Filter.ScheduleInterval            = -1;
            // Setting SearchText also clears Filter.FreeText.
            SearchText                         = null;
            Filter.MarkFilterOff();

            Filter.SupressSearch = false;
            
            ExecuteSearchExams();
        }


        /// <summary>
        /// Refills the existing collection item by item, so bound views keep the same instance;
        /// each Add raises its own collection notification. An empty array leaves the list empty.
        /// </summary>
        protected void _ResetExams(ExamPatientView[] exams)
        {
            Exams.Clear();
            foreach (var e in exams)
            {
                Exams.Add(e);
            }
        }

        /// <summary>
        /// Raises IsPagingSupported so that bindings re-read it after login.
        /// </summary>
        private void _LoginViewModelLoggedIn(object sender, EventArgs e)
        {
            _SendPropertyChanged("IsPagingSupported");
        }

        /// <summary>
        /// True only while the login view model reports a logged-in user.
        /// </summary>
        public bool IsPagingSupported
        {
            get
            {
                if (_PatientState.LoginViewModel.IsLoggedIn == false)
                    return false;

                return true;
            }
        }

        #endregion Construction/Initialization

        #region Event handlers

        private void _DataPagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemsPerPage")
                _RefreshExamList();
        }

        // DataPager cursor moved event.
        private void _DataPagerPaging(object sender, PagingEventArgs e)
        {
            _RefreshExamList();
        }

        private void _LoginViewModelLoggedOut(object sender, EventArgs e)
        {
            // On logout the list is emptied through _DispatcherInvoke; the selected exam is not
            // touched here.
            _DispatcherInvoke(new Action(Exams.Clear));
        }

        // Handle refresh tags from the proxy (all except static data).
        private void _ProxyRefreshProperty(object sender,
            PatientStateManager.RefreshPropertyEventArgs e)
        {
            if (e.LocalServiceHint == LocalServiceHint.ExamImages ||
                e.LocalServiceHint == LocalServiceHint.SignumData)
                return; // Refresh by analysis start stop. Ignore!

            // There are n sub tags to an exam. Only relevant if it is the current exam.
            Guid currentExamId = Guid.Empty;
            if (SelectedExam != null)
                currentExamId = SelectedExam.ExamId;
            // The notice matters only when its UniqueId matches the selected exam. With no
            // selection, currentExamId stays Guid.Empty and the handler exits.
            if (currentExamId == Guid.Empty || currentExamId != e.UniqueId)
                return; // Not current exam.

            try
            {
                // Refresh errors go to _PatientState.Error, and the handler still goes on to
                // reselect.
                _RefreshExamList();
            }
            catch (Exception ex)
            {
                _PatientState.Error = ex;
            }

            if (Exams.Count == 0)
                return;

            // Reselects the exam by id. SingleOrDefault yields null if the exam has left the list
            // and throws if two rows share the id.
            var exam = Exams.SingleOrDefault(
                            d => d.ExamId == currentExamId);
            SelectedExam = exam;
        }

        // PatientState.StaticDataRefreshed event handler.
        protected virtual void _ProxyStaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
        {
            // Continues only when the hint is exactly everything but Exams, or when it includes
            // Beds, ExamTypes or WorkflowStates; any other static refresh is ignored.
            if (e.RefreshHint != (RefreshHint.All & ~RefreshHint.Exams) &&
                (e.RefreshHint & RefreshHint.Beds) != RefreshHint.Beds         &&
                (e.RefreshHint & RefreshHint.ExamTypes) != RefreshHint.ExamTypes &&
                (e.RefreshHint & RefreshHint.WorkflowStates) != RefreshHint.WorkflowStates)
                return;

            // _suppressSearch mutes filter-triggered searches while the three lists are rebuilt
            // and announced. The finally block lowers it and runs one refresh, even if a rebuild
            // threw.
            _suppressSearch = true;
            try
            { 
                _filterWorkflowStates = _GetFilterWorkflowStates();
                _filterExamTypes      = _GetFilterExamTypes();
                _beds                 = _GetBedTypes();
                _SendPropertyChanged("Beds");
                _SendPropertyChanged("FilterWorkflowStates");
                _SendPropertyChanged("FilterExamTypes");
            }
            finally
            {
                _suppressSearch = false;
                _RefreshExamList();
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText      = value;
                Filter.FreeText = value;
                _SendPropertyChanged("SearchText");
            }
        }

        protected WorkflowState[] _GetFilterWorkflowStates()
        {
            var l = new List<WorkflowState>(_PatientState.WorkflowStates);
            l.Sort((x, y) => FixedWorkflowStates.SortWorkflowsFixedFirst(x.WorkflowStateId, y.WorkflowStateId));
            // Reverse, add, reverse puts _emptyState at the front and keeps the sort order: [A, B]
            // becomes [B, A], then [B, A, E], then [E, A, B].
            l.Reverse(); l.Add(_emptyState); l.Reverse();
            return l.ToArray();
        }

        protected ExamType[] _GetFilterExamTypes()
        {
            // The placeholder comes first, then the exam types in the order _PatientState gives
            // them.
            var l = new List<ExamType> { _emptyType };
            l.AddRange(_PatientState.ExamTypes);
            return l.ToArray();
        }

        protected Bed[] _GetBedTypes()
        {
            var l = new List<Bed>();
            l.Add(_emptyBed);
            l.AddRange(_PatientState.Beds);
            return l.ToArray();
        }
        #endregion Event handlers

        private void _ProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On a login status change with a user now logged in, the selection and list are
            // cleared. _doSearch and _waitForScheduleInterval are reset so that later filter edits
            // search again.
            if (e.PropertyName == "LoginStatusChanged")
            {
                if (_PatientState.LoginViewModel.IsLoggedIn)
                {
                    SelectedExam = null; // Remove references
                    Exams.Clear();
                    _doSearch               = true;
                    _waitForScheduleInterval = false;
                    Filter.AssignedToMe     = false;
                    return;
                }
            }

            // Any property change seen while logged out clears the selection and the list and
            // turns off AssignedToMe; this includes the LoginStatusChanged notice of a logout.
            if (_PatientState.LoginViewModel.IsLoggedIn == false)
            {
                SelectedExam = null; // Remove references

                _DispatcherInvoke(new Action(Exams.Clear));

                Filter.AssignedToMe = false;
            } // Set to not show exams assigned to me.
        }

        #region Command CanExecutes/Executes

        // FilterPropertyChanging event handler.
        private void _FilterPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Raised before ScheduleInterval changes. Until the matching Changed event arrives,
            // _FilterPropertyChanged ignores changes to other filter properties.
            if (e.PropertyName == "ScheduleInterval")
                _waitForScheduleInterval = true;
        }

        // DataFilter.PropertyChanged event handler.
        private void _FilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The guards run in order: a static rebuild in progress, a pending ScheduleInterval
            // change, _doSearch off, a login in progress, or no logged-in user each skip the
            // refresh.
            if (_suppressSearch)
                return;

            // The ScheduleInterval Changed event lowers the wait flag before it is tested, so that
            // event itself does trigger a refresh.
            if (e.PropertyName == "ScheduleInterval")
                _waitForScheduleInterval = false;
            if (_waitForScheduleInterval)
                return;

            if (!_doSearch)
                return;

            if (_PatientState.LoginViewModel.IsLoginInProgress == true)
                return;

            if (_PatientState.LoginViewModel.IsLoggedIn == false)
                return;
            
            _filterChanged = true;
        
            try
            {
                // The cache is cleared before each filter-driven refresh. Errors go to
                // _PatientState.Error instead of propagating back to whoever changed the filter.
                _PatientState.ClearCache();
            
                _RefreshExamList();
            }
            catch (Exception ex)
            {
                _PatientState.Error = ex;
            }
        }

        /// <summary>
        /// Called by RefreshCommand and by Clear Filter: it clears the cache, calls CheckSync and
        /// refreshes, and reports any failure through _PatientState.Error.
        /// </summary>
        public void ExecuteSearchExams()
        {
            try
            {
                _PatientState.ClearCache();

                _PatientState.CheckSync();

                _RefreshExamList();
            }
            catch (Exception ex)
            {
                _PatientState.Error = ex;
            }
        }
        /// <summary>
        /// Does nothing while logged out. While IsActive is false it only sets _pendingRefresh,
        /// which the IsActive setter flushes later.
        /// </summary>
        protected virtual void _RefreshExamList()
        {
            if (_PatientState.LoginViewModel.IsLoggedIn == false)
                return;
            if (IsActive == false)
            {
                _pendingRefresh = true;
                return;
            }
            // Avoid overlapping refreshes. Only block one event.
            if (Interlocked.CompareExchange(ref _isRefreshing, 1, 0) != 0)
                return;
            // CompareExchange has moved _isRefreshing from 0 to 1, and a call that finds 1 returns
            // at once, so a refresh requested during another is dropped, not queued. The finally
            // block sets it back to 0 even if the query throws.
            try
            {

                // Remember current exam selection.
                using (new WaitCursor(false))
                {
                    Guid selectedId = Guid.Empty;
                    if (SelectedExam != null)
                        selectedId = SelectedExam.ExamId;

                    var exams = _PatientData.FindExams(Filter);

                    _ResetExams(exams);
                    // Restores the earlier selection by id, or null if that exam is gone. With no
                    // prior selection the first exam is chosen, or null for an empty list. Each
                    // assignment loads the exam into EditExamViewModel through the SelectedExam
                    // setter.
                    if (selectedId != Guid.Empty)
                        SelectedExam = Exams.SingleOrDefault(e => e.ExamId == selectedId);
                    else
                        SelectedExam = Exams.FirstOrDefault();
                }
            }
            finally
            {
                Interlocked.Exchange(ref _isRefreshing, 0);
            }
        }
        /// <summary>
        /// A public wrapper that goes through the same login, activity and overlap checks, without
        /// clearing the cache.
        /// </summary>
        public void RefreshExamList()
        {
            _RefreshExamList();
        }


        // Guard against multiple update commands.
        protected int _isRefreshing;

        /// <summary>
        /// The exam containing the exam substates
        /// </summary>
        public ExamPatientView SelectedExam
        {
            get { return _selectedExam; }
            set
            {
                // The row is stored before loading, so it stays selected even if loading the full
                // exam fails. In that case EditExamViewModel keeps its previous Exam and the error
                // goes to the IErrorHandler service. SelectedExam is announced in every case.
                _selectedExam = value;
                if (_selectedExam == null)
                    EditExamViewModel.Exam = null;
                else
                {
                    try
                    {
                        using (new WaitCursor(false))
                        {
                            EditExamViewModel.Exam = _GetExamForEditViewModel(_selectedExam.ExamId);
                            // The workflow state sub view model, when present, receives the list
                            // row itself.
                            if(EditExamViewModel?.ExamWorkflowStateViewModel != null)
                                EditExamViewModel.ExamWorkflowStateViewModel.ExamPatientView = value;
                        }
                    }
                    catch (Exception ex)
                    { _GetService<IErrorHandler>().Error = ex; }
                }
                _SendPropertyChanged("SelectedExam");
            }
        }

        /// <summary>
        /// Overridable source of the full exam for the edit view; the base reads it from
        /// _PatientData by id.
        /// </summary>
        protected virtual Exam _GetExamForEditViewModel(Guid examId)
        {
            return _PatientData.GetExam(examId);
        }

        private ExamPatientView _selectedExam;
        protected Bed[] _beds;
        public Bed[] Beds
        {
            get
            {
                // Built on first read only if the constructor or a static refresh has not already
                // filled _beds. _doSearch is lowered while SelectedBed is reset to the
                // placeholder, so that Filter.BedId change does not start a search.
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
                // Maps Filter.BedId back to a list entry: a null id gives the placeholder, and an
                // id absent from the list gives null. Single throws unless exactly one bed has
                // Guid.Empty.
                if (_beds == null)
                    return null;
                if (Filter.BedId == null)
                    return _beds.Single(b => b.BedId == Guid.Empty);
                else
                    return _beds.FirstOrDefault(b => b.BedId == Filter.BedId);
            }
            set
            {
                // Null or the placeholder clears the bed filter; any other bed filters by its id.
                if (value == null
                    || value.BedId == Guid.Empty)
                    Filter.BedId = null;
                else
                    Filter.BedId = value.BedId;
                _SendPropertyChanged("SelectedBed");
            }
        }

        protected WorkflowState[] _filterWorkflowStates;
        public WorkflowState[] FilterWorkflowStates
        {
            get
            {
                // Reading the list also fills a missing Filter.WorkflowState with the entry whose
                // id is FixedWorkflowStates.AllStates, or leaves it null if no entry matches.
                if (Filter.WorkflowState == null && _filterWorkflowStates != null)
                    Filter.WorkflowState = _filterWorkflowStates.FirstOrDefault(u => u.WorkflowStateId == FixedWorkflowStates.AllStates);
                return _filterWorkflowStates;
            }
        }

        protected ExamType[] _filterExamTypes;
        public ExamType[] FilterExamTypes
        {
            get { return _filterExamTypes; }
        }
        #endregion

        #region Active

        bool _isActive;
        protected bool _pendingRefresh;
        protected bool _refreshExamlistOnStartup;

        /// <summary>
        /// Exam list refreshes are deferred while the view is hidden.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Becoming active runs the deferred refresh once, and its errors are logged, not
                // rethrown. Going inactive only stores the flag.
                _isActive = value;

                // Flush pending refresh when the view becomes active.
                if (_isActive && _pendingRefresh)
                {
                    _pendingRefresh = false;
                    try
                    {
                        _RefreshExamList();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
        }

        public void SetRefreshExamListOnStartup(bool value)
        {
            _refreshExamlistOnStartup = value;
        }
        #endregion Active

    }
}
