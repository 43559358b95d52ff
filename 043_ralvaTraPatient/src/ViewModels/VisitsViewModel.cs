/*
 * View model for a paged, sortable and filterable list of visits, with the selected visit and exam
 * kept in a child VisitViewModel that shares the same filter object. Filter edits, sort clicks,
 * pager events and change notifications from the patient data source all end in _Refresh. That
 * method runs only while logged in and visible, and otherwise remembers that a refresh is pending.
 * _OnRefresh fetches one page, updates the pager totals and restores the previous visit and exam
 * selection by id. The filter is also copied to and from a persisted SearchFilter, so the user's
 * last search is saved and can be reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    public class VisitsViewModel : PatientViewModelBase, ISearchViewModel
    {
        #region Constructors

        /// <summary>
        /// The empty workflow state, exam type and bed are built before the lookup arrays, because
        /// each _Get* helper puts its empty entry at the front. Filter.Changed is subscribed last,
        /// so none of the initial filter assignments above reach _FilterPropertyChanged and none of
        /// them start a refresh or save the search.
        /// </summary>
        public VisitsViewModel(IPatientData source, PatientStateManager state)
            : base(source, state, true)
        {
            _SubscribeToRefreshProperty();
            DataPager = new DataPagerViewModel();
            DataPager.Paging           += _DataPagerPaging;
            DataPager.PagesPerSection  =  10;
            DataPager.PropertyChanged  += _DataPagerPropertyChanged;
            Filter          = new VisitViewFilter();
            Filter.AssignedToMe         = false;
            Filter.ReadyToTransfer      = false;
            Filter.IncludeArchive       = false;
            Filter.WorkflowStateId      = null;
            Filter.ExamTypeId           = null;
            _emptyState                 = new WorkflowState();
            _emptyState.WorkflowStateId = Guid.Empty;
            _emptyState.WorkflowOrder   = -1;
            _emptyState.WorkflowStateName = _LoadString("StateColonString");
            _emptyType                  = new ExamType();
            _emptyType.ExamTypeId       = Guid.Empty;
            _emptyType.ExamTypeName     = _LoadString("ExamTypeColonString");
            _emptyBed                   = new Bed();
            _emptyBed.BedId             = Guid.Empty;
            _emptyBed.BedName           = _LoadString("ExamSpaceColonString");
            // _GetVisitViewModel is virtual and is called from this constructor, so an override
            // runs before the body of any derived constructor.
            VisitViewModel              = _GetVisitViewModel(source, state);
            VisitViewModel.VisitChanged += _VisitViewModelVisitChanged;
            // The child view model gets this same Filter instance, not a copy, so both see every
            // filter edit.
            VisitViewModel.Filter       =  Filter;
            _refreshCommand             = new Command(() => true, ExecuteRefresh);
            _clearFilterCommand         = new Command(_CanClearFilters, _ExecuteClearFilters);
            _filterWorkflowStates       = _GetFilterWorkflowStates();
            Filter.WorkflowState        = _emptyState;
            _filterExamTypes            = _GetFilterExamTypes();
            Filter.ExamType             = _emptyType;
            _beds                       = _GetBedTypes();
            SelectedBed                 = _emptyBed;
            Filter.Changed             += _FilterPropertyChanged;
        }

        /// <summary>
        /// The same instance is mutated and returned by VisitViewFilter2SearchFilter and is
        /// replaced when a saved filter is loaded.
        /// </summary>
        private SearchFilter _searchFilter = new SearchFilter();

        #endregion

        #region Commands

        readonly Command _refreshCommand;
        readonly Command _clearFilterCommand;

        public VisitViewFilter Filter { get; private set; }

        public ICommand RefreshCommand     => _refreshCommand;
        public Command  SearchCommand      => _refreshCommand;        // alias to RefreshCommand
        public Command  ClearFilterCommand => _clearFilterCommand;

        public DataPagerViewModel DataPager { get; private set; }

        #region Visible

        bool  _isVisible;
        /// <summary>
        /// When the view becomes visible and a refresh was deferred while it was hidden, the full
        /// ExecuteRefresh runs, including the cache clear and sync check, not just _Refresh.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                _SendPropertyChanged("IsVisible");
                if (_isVisible && _isRefreshPending)
                {
                    ExecuteRefresh();
                }
            }
        }

        #endregion

        #endregion

        #region Filter

        /// <summary>
        /// These are placeholder entries with Guid.Empty ids, placed first in each lookup list;
        /// selecting one means no filter on that field.
        /// </summary>
        protected WorkflowState _emptyState;
        protected ExamType      _emptyType;
        protected Bed           _emptyBed;
        /// <summary>
        /// Set by filter or sort changes; the next _OnRefresh jumps back to page 0 and clears it.
        /// </summary>
        protected bool          _filterChanged;
        /// <summary>
        /// Set when _Refresh is asked to run while the view is hidden; cleared after any refresh
        /// attempt that actually runs.
        /// </summary>
        protected bool          _isRefreshPending;

        /// <summary>
        /// Each filter change marks the page for a reset, stores the current filter as the saved
        /// search, and then runs a full refresh.
        /// </summary>
        protected void _FilterPropertyChanged()
        {
            _filterChanged = true;

            _searchFilter = VisitViewFilter2SearchFilter(Filter);
            _PatientDataSource.UpdateSearchFilter(_searchFilter);
            this.ExecuteRefresh();
        }

        /// <summary>
        /// Returns at once while SupressSearch is set. This is how the bulk filter updates in
        /// _SearchFilter2VisitViewFilter and _ExecuteClearFilters keep each single property change
        /// from querying the data source.
        /// </summary>
        protected virtual void _OnRefresh()
        {
            if (Filter.SupressSearch)
            {
                return;
            }

            try
            {
                // The ids are captured before Visits is replaced, because setting Visits and
                // SelectedVisit changes what the child view model holds.
                Guid selectedVisitId = Guid.Empty;
                Guid selectedExamId  = Guid.Empty;
                if (SelectedVisit != null)
                {
                    selectedVisitId = SelectedVisit.VisitId;
                    if (VisitViewModel.SelectedExam != null)
                    {
                        selectedExamId = VisitViewModel.SelectedExam.ExamId;
                    }
                }

                if (_filterChanged)
                {
                    DataPager.CurrentPageIndex = 0;
                    _filterChanged             = false;
                }

                int totalItems;
                int totalPages;

                // The page index is zero-based. The data source fills in the total page and item
                // counts, and those counts are pushed back to the pager below.
                Visits = _PatientDataSource.GetVisitViewsPagedAndOrdered(Filter,
                                                                         DataPager.ItemsPerPage, DataPager.CurrentPageIndex,
                                                                         SortedColumn, _sortAscending,
                                                                         out totalPages, out totalItems);
                DataPager.TotalPages            = totalPages;
                DataPager.PagesPerSection       = 10;
                DataPager.TotalItemsNumber      = totalItems;
                DataPager.ItemsPerPageMaxValue  = 25;

                // If the previously selected visit is not on the new page, FirstOrDefault gives
                // null and the selection is cleared.
                VisitView visitView = Visits.FirstOrDefault(v => v.VisitId == selectedVisitId);
                SelectedVisit = visitView;

                if (selectedExamId != Guid.Empty)
                {
                    // The exam is restored only if reselecting the visit did not already leave an
                    // exam selected in the child view model.
                    if (VisitViewModel.SelectedExam == null && VisitViewModel.Exams != null)
                    {
                        VisitViewModel.SelectedExam = VisitViewModel.Exams.SingleOrDefault(e => e.ExamId == selectedExamId);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures while logged out are dropped silently instead of being reported through
                // State.Error.
                if (! State.LoginViewModel.IsLoggedIn)
                {
                    return;
                }

                State.Error = e;
            }
        }

        /// <summary>
        /// Only changes to workflow states, users, beds, or everything rebuild the three lookup
        /// arrays. The list is also cleared, and clearing it drops the selection through the Visits
        /// setter.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            if (hint == RefreshHint.All ||
                hint == RefreshHint.WorkflowStates ||
                hint == RefreshHint.PopulatedWorkflowStates ||
                hint == RefreshHint.Users ||
                hint == RefreshHint.Beds)
            {
                _filterWorkflowStates =  _GetFilterWorkflowStates();
                _filterExamTypes      =  _GetFilterExamTypes();
                _beds                 =  _GetBedTypes();
                _SendPropertyChanged("Beds");
                _SendPropertyChanged("FilterWorkflowStates");
                _SendPropertyChanged("FilterExamTypes");

                Visits = null;

                // On a full refresh the saved search filter is reloaded and applied to Filter
                // before the list is fetched again.
                if (hint == RefreshHint.All)
                {
                    int applicationId = 0;

                    _searchFilter = _PatientDataSource.GetSearchFilter(applicationId);
                    _SearchFilter2VisitViewFilter(_searchFilter);

                    _showForVersion2_2 = true;
                    _SendPropertyChanged("ShowForVersion2_2");
                    _SendPropertyChanged("IsAcquire");
                }

                _Refresh();
            }
        }

        /// <summary>
        /// Copies every filter field and the current sort into _searchFilter, always using
        /// application 0, and returns that same object.
        /// </summary>
        SearchFilter VisitViewFilter2SearchFilter(VisitViewFilter filter)
        {
            _searchFilter.Application          = 0;
            _searchFilter.ExamTypeFilterId     = filter.ExamTypeId;
            _searchFilter.WorkflowStateFilterId= filter.WorkflowStateId;
            _searchFilter.BedFilterId          = filter.BedId;
            _searchFilter.TimeFromFilter       = filter.RecordedFrom;
            _searchFilter.TimeToFilter         = filter.RecordedTo;
            _searchFilter.FreeTextFilter       = filter.FreeText;
            _searchFilter.AssignedToMeFilter   = filter.AssignedToMe;
            _searchFilter.IncludeArchivedFilter= filter.IncludeArchive;
            _searchFilter.ReadyToTransferFilter= filter.ReadyToTransfer;
            _searchFilter.SortedColumnFilter   = _sortedColumn;
            _searchFilter.SortAscendingFilter  = _sortAscending;

            return _searchFilter;
        }

        /// <summary>
        /// SupressSearch stays on for the whole copy, so the property changes made here do not
        /// query the data source, and it is switched off again after the catch. If any of the three
        /// nullable flags is null, .Value throws; the remaining assignments are skipped, the error
        /// is logged, and suppression is still lifted.
        /// </summary>
        void _SearchFilter2VisitViewFilter(SearchFilter filter)
        {
            Filter.SupressSearch = true;
            try
            {
                Filter.ExamTypeId                  = filter.ExamTypeFilterId;
                Filter.WorkflowStateId             = filter.WorkflowStateFilterId;
                Filter.BedId                       = filter.BedFilterId;
                Filter.RecordedFrom                = filter.TimeFromFilter;
                Filter.RecordedTo                  = filter.TimeToFilter;
                SearchText                         = filter.FreeTextFilter;
                Filter.AssignedToMe                = filter.AssignedToMeFilter.Value;
                Filter.IncludeArchive              = filter.IncludeArchivedFilter.Value;
                Filter.ReadyToTransfer             = filter.ReadyToTransferFilter.Value;
                _sortedColumn                      = filter.SortedColumnFilter;
                _sortAscending                     = filter.SortAscendingFilter == null ? false : filter.SortAscendingFilter.Value;
                // Null ids select the empty placeholders. A stored id that is no longer in the
                // current lookup arrays makes FirstOrDefault return null.
                if (Filter.ExamTypeId == null)
                {
                    Filter.ExamType = _emptyType;
                }
                else
                {
                    Filter.ExamType = _filterExamTypes.FirstOrDefault(f => f.ExamTypeId == Filter.ExamTypeId);
                }
                if (Filter.WorkflowStateId == null)
                {
                    Filter.WorkflowState = _emptyState;
                }
                else
                {
                    Filter.WorkflowState = _filterWorkflowStates.FirstOrDefault(w => w.WorkflowStateId == Filter.WorkflowStateId);
                }

                if (Filter.BedId == null)
                {
                    SelectedBed = _emptyBed;
                }
                else
                {
                    SelectedBed = _beds.FirstOrDefault(b => b.BedId == Filter.BedId);
                }

                // The date range is matched back to a preset code. It is -1 when both bounds are
                // null, 1 for today from 00:00:00 to 23:59:59, 2 for the current week, 3 for the
                // current month, 4 for the current year, and -2 for any other range. The
                // comparisons use DateTime.Now, so a range saved on an earlier day falls through
                // to -2.
                if (Filter.RecordedFrom == null && Filter.RecordedTo == null)
                {
                    Filter.NumberOfDaysSinceRecorded = -1;
                }
                else if (Filter.RecordedFrom == DateFilter.GetFirstDayOfWeek(DateTime.Now) &&
                         Filter.RecordedTo   == DateFilter.GetLastDayOfWeek(DateTime.Now))
                {
                    Filter.NumberOfDaysSinceRecorded = 2;
                }
                else if (Filter.RecordedFrom == DateFilter.GetFirstDayOfMonth(DateTime.Now) &&
                         Filter.RecordedTo   == DateFilter.GetLastDayOfMonth(DateTime.Now))
                {
                    Filter.NumberOfDaysSinceRecorded = 3;
                }
                else if (Filter.RecordedFrom == DateFilter.GetFirstDayOfYear(DateTime.Now) &&
                         Filter.RecordedTo   == DateFilter.GetLastDayOfYear(DateTime.Now))
                {
                    Filter.NumberOfDaysSinceRecorded = 4;
                }
                else if (Filter.RecordedFrom == new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0) &&
                         Filter.RecordedTo   == new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59))
                {
                    Filter.NumberOfDaysSinceRecorded = 1;
                }
                else
                {
                    Filter.NumberOfDaysSinceRecorded = -2;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            Filter.SupressSearch = false;
        }

        #region ClearFilter

        /// <summary>
        /// The clear command is enabled only while the filter reports that some filter is on.
        /// </summary>
        bool _CanClearFilters()
        {
            return Filter.IsFilterOn;
        }

        /// <summary>
        /// Resets every filter field under SupressSearch, marks the filter off, saves the cleared
        /// filter as the search, and then runs one full refresh at the end instead of one per
        /// field.
        /// </summary>
        void _ExecuteClearFilters()
        {
            Filter.SupressSearch = true;
            try
            {
                Filter.AssignedToMe             =  false;
                Filter.IncludeArchive           =  false;
                Filter.ReadyToTransfer          =  false;
                Filter.WorkflowState            =  _emptyState;
                Filter.ExamType                 =  _emptyType;
                // Setting the empty bed already sets BedId to null through the SelectedBed setter.
                SelectedBed                     =  _emptyBed;
                Filter.BedId                    =  null;
                Filter.RecordedFrom             =  null;
                Filter.RecordedTo               =  null;
                Filter.NumberOfDaysSinceRecorded = -1;
                SearchText = null;
                Filter.MarkFilterOff();
                Filter.SupressSearch = false;

                _searchFilter = VisitViewFilter2SearchFilter(Filter);
                _PatientDataSource.UpdateSearchFilter(_searchFilter);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            Filter.SupressSearch = false;
            this.ExecuteRefresh();
        }
        
        #endregion
    
        #endregion

        #region Sort and Paging

        /// <summary>
        /// Sort direction flips when the same column is chosen again, as handled in the
        /// SortedColumn setter.
        /// </summary>
        bool _sortAscending;
        string _sortedColumn;
        bool _showForVersion2_2;

        /// <summary>
        /// Only ItemsPerPage changes trigger a reload. When the pager's indexer returns a non-empty
        /// string for that property, no refresh happens.
        /// </summary>
        void _DataPagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemsPerPage")
            {
                if (!string.IsNullOrEmpty(DataPager["ItemsPerPage"]))
                {
                    return;
                }

                _Refresh();
            }
        }

        /// <summary>
        /// IsPagingSupported depends on the login state, so the binding is re-notified here after
        /// login.
        /// </summary>
        protected override void _LoggedIn(object sender, EventArgs e)
        {
            _SendPropertyChanged("IsPagingSupported");
        }

        public bool IsPagingSupported
        {
            get
            {
                if (! State.LoginViewModel.IsLoggedIn)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Page navigation uses _Refresh, not ExecuteRefresh, so the cache is not cleared;
        /// _filterChanged is not set, so the requested page index is kept.
        /// </summary>
        void _DataPagerPaging(object sender, PagingEventArgs e)
        {
            _Refresh();
        }

        public bool SortAscending => _sortAscending;

        /// <summary>
        /// Choosing the current column again toggles the direction, while a new column starts
        /// ascending. For example, setting "Name" twice gives ascending and then descending. Any
        /// change sets _filterChanged, so the list goes back to page 0.
        /// </summary>
        public string SortedColumn
        {
            get
            {
                return _sortedColumn;
            }
            set
            {
                if (_sortedColumn == value)
                {
                    _sortAscending = ! _sortAscending;
                }
                else
                {
                    _sortAscending = true;
                    _sortedColumn = value;
                }

                _filterChanged = true;
                _Refresh();
            }
        }

        public bool IsAcquire => State.LoginViewModel.IsAcquire;

        public bool ShowForVersion2_2
        {
            get { return _showForVersion2_2; }
            set { _showForVersion2_2 = value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// After logout the list is replaced with an empty array rather than null. The Visits
        /// setter clears the selection only for null, so SelectedVisit is not reset here.
        /// </summary>
        protected override void _LoggedOut(object sender, EventArgs e)
        {
            Visits = new VisitView[0];
            SearchText = null;
        }

        /// <summary>
        /// Writes the backing field directly instead of using the SelectedVisit setter. The setter
        /// would push VisitId back into the child view model that raised this event.
        /// </summary>
        void _VisitViewModelVisitChanged()
        {
            if (Visits != null)
            {
                _selectedVisitView = Visits.FirstOrDefault(v => v.VisitId == VisitViewModel.VisitId);
                _SendPropertyChanged("SelectedVisit");
            }
        }

        #region Visits

        VisitView[] _visits;
        public VisitView[] Visits
        {
            get { return _visits; }
            // Assigning null also clears SelectedVisit, which sets the child view model's VisitId
            // to Guid.Empty.
            protected set
            {
                _visits = value;
                if (_visits == null)
                {
                    SelectedVisit = null;
                }
                _SendPropertyChanged("Visits");
            }
        }

        #endregion

        #region SearchText

        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            // The text is mirrored into Filter.FreeText, so the filter's own change handling
            // decides whether a search runs.
            set
            {
                _searchText = value;
                Filter.FreeText = value;
                _SendPropertyChanged("SearchText");
            }
        }

        #endregion

        #region SelectedVisit

        VisitView _selectedVisitView;
        public VisitView SelectedVisit
        {
            get { return _selectedVisitView; }
            // Drives the child view model by setting its VisitId, which is Guid.Empty when the
            // selection is cleared. ShowPatientProperties is set to true on a selection but is not
            // reset when the selection is cleared.
            set
            {
                _selectedVisitView = value;

                if (_selectedVisitView != null)
                {
                    VisitViewModel.VisitId = value.VisitId;
                    ShowPatientProperties = true;
                }
                else
                {
                    VisitViewModel.VisitId = Guid.Empty;
                }

                _SendPropertyChanged("SelectedVisit");
            }
        }

        #endregion

        #region ShowPatientProperties

        bool _showPatientProperties;
        public bool ShowPatientProperties
        {
            get { return _showPatientProperties; }
            set
            {
                _showPatientProperties = value;
                _SendPropertyChanged("ShowPatientProperties");
            }
        }

        #endregion

        #region VisitViewModel

        /// <summary>
        /// Factory hook so subclasses can supply a different child view model; the default builds a
        /// plain VisitViewModel.
        /// </summary>
        protected virtual VisitViewModel _GetVisitViewModel(IPatientData source, PatientStateManager state)
        {
            return new VisitViewModel(source, state);
        }

        #endregion

        #endregion

        #region Filters

        protected WorkflowState[] _filterWorkflowStates;
        protected ExamType[]      _filterExamTypes;
        protected Bed[]           _beds;

        /// <summary>
        /// The sort puts fixed workflow states first. Reversing, appending the empty state and
        /// reversing again places the empty state at the front while keeping the sorted order. For
        /// example, sorted [A,B,C] becomes [C,B,A], then [C,B,A,E], then [E,A,B,C].
        /// </summary>
        protected WorkflowState[] _GetFilterWorkflowStates()
        {
            List<WorkflowState> workflowList = new List<WorkflowState>(State.WorkflowStates);
            workflowList.Sort((x, y) => FixedWorkflowStates.SortWorkflowsFixedFirst(x.WorkflowStateId, y.WorkflowStateId));
            workflowList.Reverse();
            workflowList.Add(_emptyState);
            workflowList.Reverse();

            return workflowList.ToArray();
        }

        protected ExamType[] _GetFilterExamTypes()
        {
            var examTypeList = new List<ExamType>();
            examTypeList.Add(_emptyType);
            examTypeList.AddRange(State.ExamTypes);

            return examTypeList.ToArray();
        }

        protected Bed[] _GetBedTypes()
        {
            var bedList = new List<Bed>();
            bedList.Add(_emptyBed);
            bedList.AddRange(State.Beds);

            return bedList.ToArray();
        }

        public WorkflowState[] FilterWorkflowStates => _filterWorkflowStates;

        public ExamType[] FilterExamTypes => _filterExamTypes;

        public Bed[] Beds => _beds;

        /// <summary>
        /// The selected bed is not stored in a field; it is derived from Filter.BedId each time. A
        /// null BedId maps to the placeholder with Guid.Empty, which Single requires to appear
        /// exactly once in _beds. An id that is missing from _beds gives null.
        /// </summary>
        public Bed SelectedBed
        {
            get
            {
                if (_beds == null)
                {
                    return null;
                }

                if (Filter.BedId == null)
                {
                    return _beds.Single(b => b.BedId == Guid.Empty);
                }

                return _beds.FirstOrDefault(b => b.BedId == Filter.BedId);
            }

            set
            {
                // Both null and the empty placeholder clear the bed filter.
                if (value == null || value.BedId == Guid.Empty)
                {
                    Filter.BedId = null;
                    _SendPropertyChanged("SelectedBed");
                    return;
                }

                Filter.BedId = value.BedId;
                _SendPropertyChanged("SelectedBed");
            }
        }

        #endregion

        #region RefreshCommand

        /// <summary>
        /// The three outcomes are: nothing happens while logged out; the refresh is deferred while
        /// hidden so that IsVisible can run it later; otherwise the list is reloaded under a wait
        /// cursor. The pending flag is cleared in finally, so even a failed reload does not leave
        /// it set.
        /// </summary>
        protected void _Refresh()
        {
            if (! State.LoginViewModel.IsLoggedIn)
            {
                return;
            }
            if (!IsVisible)
            {
                _isRefreshPending = true;
                return;
            }
            try
            {
                using (new WaitCursor(false))
                {
                    _OnRefresh();
                }
            }
            finally
            {
                _isRefreshPending = false;
            }
        }

        /// <summary>
        /// This is an unpaged variant of _OnRefresh that fetches every matching visit. Unlike
        /// _OnRefresh, it ignores SupressSearch and sets SelectedExam whenever Exams is non-null,
        /// even when no exam was selected before.
        /// </summary>
        protected void _OnRefreshBasic()
        {
            try
            {
                Guid selectedVisitId = Guid.Empty;
                Guid selectedExamId = Guid.Empty;
                if (SelectedVisit != null)
                {
                    selectedVisitId = SelectedVisit.VisitId;
                    if (VisitViewModel.SelectedExam != null)
                    {
                        selectedExamId = VisitViewModel.SelectedExam.ExamId;
                    }
                }

                Visits = _PatientDataSource.GetVisitViews(Filter);

                VisitView visitView = Visits.FirstOrDefault(v => v.VisitId == selectedVisitId);
                SelectedVisit = visitView;
                
                if (VisitViewModel.Exams != null)
                {
                    VisitViewModel.SelectedExam = VisitViewModel.Exams.SingleOrDefault(e => e.ExamId == selectedExamId);
                }
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        /// <summary>
        /// The cache is cleared and synchronisation is checked before reloading, so the list
        /// reflects fresh data. Any exception is reported through State.Error instead of
        /// propagating to the caller.
        /// </summary>
        public void ExecuteRefresh()
        {
            try
            {
                State.ClearCache();
                State.CheckSync();
                _Refresh();
            }
            catch (Exception e)
            { 
                State.Error = e;
            }
        }

        #endregion

        #region VisitViewModel 

        public VisitViewModel VisitViewModel { get; private set; }

        #endregion

        /// <summary>
        /// Reacts to notifications from the local service. Each branch reloads only as much as the
        /// hint and the id require, and returns early once it has handled the case.
        /// </summary>
        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            if (hint == LocalServiceHint.NewVisitAvailable)
            {
                State.ClearCache();
                State.CheckSync();

                // An empty id gives no visit to match, so the list is cleared and reloaded.
                if (uniqueId == Guid.Empty)
                {
                    Visits = null;
                    _Refresh();
                    return;
                }

                // A visit that is not on the current page triggers a reload, which may bring it
                // onto the page.
                if (Visits != null && Visits.Count(v => v.VisitId == uniqueId) == 0)
                {
                    _Refresh();
                    return;
                }

                if (SelectedVisit != null && SelectedVisit.VisitId == uniqueId)
                {
                    // Clearing and then resetting the selection makes the child view model see
                    // VisitId change to Guid.Empty and back, so it loads the updated visit again.
                    SelectedVisit = null;
                    SelectedVisit = Visits.FirstOrDefault(v => v.VisitId == uniqueId);
                    return;
                }
            }
            else if (hint == LocalServiceHint.NewPatientAvailable)
            {
                State.ClearCache();

                if (SelectedVisit == null)
                {
                    return;
                }

                if (SelectedVisit.PatientId == uniqueId)
                {
                    // The visit id is saved before the selection is cleared, because the reload
                    // replaces Visits; afterwards the visit is selected again by that id.
                    Guid visitId = SelectedVisit.VisitId;
                    SelectedVisit = null;
                    _Refresh();
                    SelectedVisit = Visits.FirstOrDefault(v => v.VisitId == visitId);
                    return;
                }
            }
            else if (hint == LocalServiceHint.NewExamAvailable)
            {
                State.ClearCache();

                // Only an exam that belongs to the currently shown visit causes that visit to be
                // reloaded; other exams are ignored here.
                if (VisitViewModel.Visit != null && VisitViewModel.Visit.Exams.Count(e => e.ExamId == uniqueId) > 0)
                {
                    VisitViewModel.RefreshVisit(VisitViewModel.Visit.VisitId);
                    return;
                }
            }
            else if (hint == LocalServiceHint.ExamDeleted)
            {
                // A deletion from the shown visit reloads the whole list, which also restores the
                // selection by id.
                if (VisitViewModel.Visit != null && VisitViewModel.Visit.Exams.Count(e => e.ExamId == uniqueId) > 0)
                {
                    _Refresh();
                    return;
                }
            }
            else if (hint == LocalServiceHint.UpdatedExamAvailable)
            {
                // The updated exam is fetched by id. If its visit is on the current page, that
                // visit is selected first and then the exam, because selecting the visit replaces
                // the child view model's visit.
                Exam newExam = _PatientDataSource.GetExam(uniqueId);
                if (newExam != null && Visits != null)
                {
                    VisitView visit = Visits.FirstOrDefault(v => v.VisitId == newExam.VisitId);
                    if (visit != null)
                    {
                        SelectedVisit = visit;
                        VisitViewModel.SelectedExam = newExam;
                    }
                }
            }
        }
    }
}
