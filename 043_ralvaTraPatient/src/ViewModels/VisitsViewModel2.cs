/*
 * Extends the visits list with server-side paging and column sorting, and with saving and
 * restoring the visit filter on servers that support stored filters. Setting SortedColumn changes
 * the sort state and calls _Refresh. The refresh in _OnRefresh pushes the current filter to the
 * server, fetches one page and reselects the previous visit and exam. When all static data is
 * refreshed, _StaticDataRefreshed loads the stored SearchFilter back into Filter with searching
 * suppressed, then refreshes. _searchFilter, _sortedColumn, _sortAscending and _filterChanged are
 * shared by these paths.
 */
using System;
using System.Linq;
using ralvaTra.Patient.Data;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Patient.ViewModels
{
    public class VisitsViewModel2 : VisitsViewModel
    {
        private bool _sortAscending;
        private string _sortedColumn;
        /// <summary>
        /// One instance is reused: VisitViewFilter2SearchFilter overwrites its fields and returns
        /// the same object.
        /// </summary>
        private SearchFilter _searchFilter = new SearchFilter();
        private bool _showForVersion2_2;
        /// <summary>
        /// The list starts sorted on "Created", descending.
        /// </summary>
        public VisitsViewModel2(IPatientData source, PatientStateManager state) : base(source, state)
        {
            _sortAscending = false;
            _sortedColumn = "Created";

        }

        public bool SortAscending { get { return _sortAscending; } }
        public string SortedColumn
        {
            get { return _sortedColumn; }
            set
            {
                // Choosing the column already sorted flips the direction, and choosing a new one
                // starts ascending. For example, picking "Name" sorts ascending, and picking
                // "Name" again sorts descending.
                if (_sortedColumn == value)
                {
                    _sortAscending = !_sortAscending;
                }
                else
                {
                    _sortAscending = true;
                    _sortedColumn = value;
                }
                // Marks the filter as changed so that _OnRefresh jumps back to the first page
                // before fetching.
                _filterChanged = true;
                _Refresh();
            }
        }

        public bool IsAcquire { get { return State.LoginViewModel.IsAcquire; } }

        public bool ShowForVersion2_2
        {
            get { return _showForVersion2_2; }
            set { _showForVersion2_2 = value; }
        }

        /// <summary>
        /// Copies every filter field and the current sort state into the shared SearchFilter.
        /// Application is always set to 0.
        /// </summary>
        private SearchFilter VisitViewFilter2SearchFilter(VisitViewFilter filter)
        {
            _searchFilter.Application = 0;
            _searchFilter.ExamTypeFilterId = filter.ExamTypeId;
            _searchFilter.WorkflowStateFilterId = filter.WorkflowStateId;
            _searchFilter.BedFilterId = filter.BedId;
            _searchFilter.TimeFromFilter = filter.RecordedFrom;
            _searchFilter.TimeToFilter = filter.RecordedTo;
            _searchFilter.FreeTextFilter = filter.FreeText;
            _searchFilter.AssignedToMeFilter = filter.AssignedToMe;
            _searchFilter.IncludeArchivedFilter = filter.IncludeArchive;
            _searchFilter.ReadyToTransferFilter = filter.ReadyToTransfer;
            _searchFilter.SortedColumnFilter = _sortedColumn;
            _searchFilter.SortAscendingFilter = _sortAscending;
            return _searchFilter;
        }

        protected override void _OnRefresh()
        {
            // Servers older than 1.1, for example 1.0, keep the base class behaviour with no
            // paging or stored filters.
            if (State.ServerVersion < new Version("1.1"))
            {
                base._OnRefresh();
                return;
            }

            // Set while _SearchFilter2VisitViewFilter restores the filter, so refreshes started
            // during that restore do nothing.
            if (Filter.SupressSearch)
                return;

            try
            {
                // The filter is stored on the server before the query, so a later full refresh can
                // restore it.
                if (State.ServerVersion.SupportsStoredFilters())
                {
                    _searchFilter = VisitViewFilter2SearchFilter(Filter);
                    _PatientDataSource.UpdateSearchFilter(_searchFilter);
                }

                // The selected IDs are saved before Visits is replaced, so the same visit and exam
                // can be reselected afterwards. Guid.Empty means nothing was selected.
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

                if (_filterChanged)
                {
                    DataPager.CurrentPageIndex = 0;
                    _filterChanged = false;
                }

                int totalPagesOut;
                int totalCountOut;

                // Fetches only the current page and returns the total page and item counts through
                // out parameters.
                Visits = _PatientDataSource.GetVisitViewsPagedAndOrdered(Filter, DataPager.ItemsPerPage, DataPager.CurrentPageIndex, SortedColumn, _sortAscending, out totalPagesOut, out totalCountOut);

                DataPager.TotalPages = totalPagesOut;
                // These pager limits are rewritten with the same fixed values on every refresh.
                DataPager.PagesPerSection = 10;
                DataPager.TotalItemsNumber = totalCountOut;
                DataPager.ItemsPerPageMaxValue = 25;

                // Re-select visit.
                VisitView visit = Visits.FirstOrDefault(v => v.VisitId == selectedVisitId);
                // If the previous visit is not on the fetched page, SelectedVisit becomes null.
                SelectedVisit = visit;

                // The exam is restored only if no exam is selected after the visit is reselected,
                // and only when one was selected before.
                if (VisitViewModel.SelectedExam == null && VisitViewModel.Exams != null && selectedExamId != Guid.Empty)
                {
                    VisitViewModel.SelectedExam = VisitViewModel.Exams.SingleOrDefault(e => e.ExamId == selectedExamId);
                }

            }
            catch (Exception _)
            {
                // Errors are reported only while a user is logged in. Otherwise they are dropped.
                if (State.LoginViewModel.IsLoggedIn) 
                    State.Error = _;
            }
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // Only hints that affect the filter lists (workflow states, exam types and beds) or
            // the user lead to a reload.
            if (hint != RefreshHint.All && 
                hint != RefreshHint.WorkflowStates &&
                hint != RefreshHint.PopulatedWorkflowStates && 
                hint != RefreshHint.Users && 
                hint != RefreshHint.Beds)
                return;

            _filterWorkflowStates = _GetFilterWorkflowStates();
            _filterExamTypes = _GetFilterExamTypes();
            _beds = _GetBedTypes();
            _SendPropertyChanged("Beds");

            _SendPropertyChanged("FilterWorkflowStates");
            _SendPropertyChanged("FilterExamTypes");

            // Clears the current list before the lists are rebuilt and the refresh at the end
            // runs.
            Visits = null;

            if (hint == RefreshHint.All)
            {
                if (State.ServerVersion.SupportsStoredFilters())
                {
                    // The stored filter is read using id 0.
                    int id = 0;
                    _searchFilter = _PatientDataSource.GetSearchFilter(id);
                    _SearchFilter2VisitViewFilter(_searchFilter);
                    // ShowForVersion2_2 is true only when the server supports stored filters, and
                    // it is updated only on a full refresh.
                    _showForVersion2_2 = true;
                }
                else
                {
                    _showForVersion2_2 = false;
                }
                _SendPropertyChanged("ShowForVersion2_2");

                _SendPropertyChanged("IsAcquire");
            }


            // Refresh the display.
            _Refresh();
        }

        private void _SearchFilter2VisitViewFilter(SearchFilter filter)
        {
            // Suppresses searching while the filter properties are set one by one. It is cleared
            // again after the try block, even when an exception is caught and logged.
            Filter.SupressSearch = true;
            try
            {
                Filter.ExamTypeId = filter.ExamTypeFilterId;
                Filter.WorkflowStateId = filter.WorkflowStateFilterId;
                Filter.BedId = filter.BedFilterId;
                Filter.RecordedFrom = filter.TimeFromFilter;
                Filter.RecordedTo = filter.TimeToFilter;
                SearchText = filter.FreeTextFilter;
                // .Value throws if any of these stored flags is null. The catch then logs it, and
                // the later fields keep their earlier values.
                Filter.AssignedToMe = filter.AssignedToMeFilter.Value;
                Filter.IncludeArchive = filter.IncludeArchivedFilter.Value;
                Filter.ReadyToTransfer = filter.ReadyToTransferFilter.Value;

                _sortedColumn = filter.SortedColumnFilter;
                // A stored filter with no sort direction falls back to descending.
                if (filter.SortAscendingFilter == null)
                {
                    _sortAscending = false;
                }
                else
                {
                    _sortAscending = filter.SortAscendingFilter.Value;
                }

                // A null id maps to the empty placeholder entry. An id that is not found in the
                // current list gives null.
                if (Filter.ExamTypeId == null)
                    Filter.ExamType = _emptyType;
                else
                    Filter.ExamType = _filterExamTypes.FirstOrDefault(f => f.ExamTypeId == Filter.ExamTypeId);

                if (Filter.WorkflowStateId == null)
                    Filter.WorkflowState = _emptyState;
                else
                    Filter.WorkflowState = _filterWorkflowStates.FirstOrDefault(w => w.WorkflowStateId == Filter.WorkflowStateId);

                if (Filter.BedId == null)
                {
                    SelectedBed = _emptyBed;
                }
                else
                {
                    SelectedBed = _beds.FirstOrDefault(b => b.BedId == Filter.BedId);
                }

                // Maps the stored date range back to a preset code. No dates gives -1, this week
                // gives 2, this month 3, this year 4, today from 00:00:00 to 23:59:59 gives 1, and
                // any other range gives -2. For example, today from 00:00:00 to 23:59:59 matches
                // only the "today" check and yields 1. DateTime.Now is read again for each
                // comparison.
                if (Filter.RecordedFrom == null && Filter.RecordedTo == null)
                {
                    Filter.NumberOfDaysSinceRecorded = -1;
                }
                else if (Filter.RecordedFrom == DateFilter.GetFirstDayOfWeek(DateTime.Now) && Filter.RecordedTo == DateFilter.GetLastDayOfWeek(DateTime.Now))
                {
                    Filter.NumberOfDaysSinceRecorded = 2;
                }
                else if (Filter.RecordedFrom == DateFilter.GetFirstDayOfMonth(DateTime.Now) && Filter.RecordedTo == DateFilter.GetLastDayOfMonth(DateTime.Now))
                {
                    Filter.NumberOfDaysSinceRecorded = 3;
                }
                else if (Filter.RecordedFrom == DateFilter.GetFirstDayOfYear(DateTime.Now) && Filter.RecordedTo == DateFilter.GetLastDayOfYear(DateTime.Now))
                {
                    Filter.NumberOfDaysSinceRecorded = 4;
                }
                else if (Filter.RecordedFrom == new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0) && Filter.RecordedTo == new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59))
                {
                    Filter.NumberOfDaysSinceRecorded = 1;
                }
                else
                {
                    Filter.NumberOfDaysSinceRecorded = -2;
                }

            }
            catch (Exception _)
            {
                _logger.Error(_);
            }
            // Re-enables searching so that the final _Refresh in _StaticDataRefreshed queries with
            // the restored filter.
            Filter.SupressSearch = false;
        }
    }
}
