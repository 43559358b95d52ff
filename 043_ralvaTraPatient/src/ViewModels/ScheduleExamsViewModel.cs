/*
 * Shows exams on a schedule grid with beds as the categories. Exams for the selected day or week
 * are loaded one page at a time and split into scheduled grid items and an unscheduled list.
 * Moving a grid item to another time or bed is written back through ScheduleExam and reported to
 * the shared state manager. State-manager, login and own property events start reloads, either
 * inline or on background threads. The selected item is loaded as a full Exam for the embedded
 * EditExamViewModel and cached in _currentExam, so later selections and refresh events can be
 * matched against it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ScheduleControl;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.ScheduleControls;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;

namespace ralvaTra.Patient.ViewModels
{
  public class ScheduleExamsViewModel : ScheduleViewModelBase, IScheduleService, IRange<DateTime>
  {

    /// <summary>
    /// Fallback page size, used when the PageSize text does not parse or the size is still zero.
    /// </summary>
    const int _defaultPageSize = 30;    

    protected IPatientData _PatientDataSource { get; set; }

    public PatientStateManager State { get; private set; }

    /// <summary>
    /// True while the scheduled and unscheduled collections are being replaced, so the change
    /// handlers do not treat property changes raised during that swap as user edits.
    /// </summary>
    bool _populating;
    /// <summary>
    /// Serialises background refreshes started by _RefreshAsync, so only one _Refresh runs through
    /// it at a time.
    /// </summary>
    private readonly object _refreshLock = new object();
    /// <summary>
    /// Fully populated exam last loaded for the selection; its id is compared with later selections
    /// and refresh events to avoid needless reloads.
    /// </summary>
    Exam _currentExam;
    int _pageSize;
    /// <summary>
    /// Offset of the first exam on the current page, not a page number; the paging commands set it
    /// directly, and the data source writes it back when jumping to a given exam.
    /// </summary>
    int _currentIndex;
    /// <summary>
    /// Page count reported by the data source for the current page size.
    /// </summary>
    int _totalPages;
    string _currentPageString;

    public override ICommand CloseCommand { get; protected set; }
    public override ICommand PreviousDateUnitCommand { get; protected set; }
    public override ICommand NextDateUnitCommand { get; protected set; }

    public Command FirstPageCommand { get; private set; }
    public Command PreviousPageCommand { get; private set; }
    public Command NextPageCommand { get; private set; }
    public Command LastPageCommand { get; private set; }

    private void _StaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
    {
      // A Beds flag inside a combined hint is enough to rebuild the categories; RefreshHint.All is
      // tested separately.
      if (e.RefreshHint == RefreshHint.All || (e.RefreshHint & RefreshHint.Beds) == RefreshHint.Beds)
      {
        _SetCategories();
      }
    }

    private void _SetCategories()
    {
      // Each bed becomes one schedule category, so the grid's categories follow the state
      // manager's bed list.
      IScheduleItemCategory[] categoriyViewModels = State.Beds.ToArray();
      Categories = categoriyViewModels;
    }

    public void ExecuteClose()
    {
      _CloseControl();
    }

    public Command RefreshCommand { get; private set; }
    public EditExamViewModel EditExamViewModel { get; private set; }

    public ScheduleExamsViewModel(IPatientData source, PatientStateManager state)
    {
      _PatientDataSource = source;
      State = state;
      State.StaticDataRefreshed += _StaticDataRefreshed;
      state.LoginViewModel.LoggedOut += _LoggedOut;

      CloseCommand = new Command(() => { return true; }, ExecuteClose);
      PreviousDateUnitCommand = new Command(() => { return true; }, _ExecutePreviousDateUnit);
      NextDateUnitCommand = new Command(() => { return true; }, _ExecuteNextDateUnit);
      FirstPageCommand = new Command(_CanGoToFirstPage, _ExecuteGoToFirstPage);
      PreviousPageCommand = new Command(_CanGoToPreviousPage, _ExecuteGoToPreviousPage);
      NextPageCommand = new Command(_CanGoToNextPage, _ExecuteGoToNextPage);
      LastPageCommand = new Command(_CanGoToLastPage, _ExecuteGoToLastPage);

      // Editor for the selected exam; loading of movements and report results is switched off for
      // it.
      EditExamViewModel = new EditExamViewModel(source, state, true);
      EditExamViewModel.OperationCompleted += _EditExamViewModelOperationCompleted;
      EditExamViewModel.IsPopulateMovementsEnabled = false;
      EditExamViewModel.IsPopulateReportResultsEnabled = false;

      // Changes to this view model's own date, view type and selection drive reloads through
      // _ScheduleExamsViewModelPropertyChanged.
      PropertyChanged += _ScheduleExamsViewModelPropertyChanged;

      State.LoginViewModel.PropertyChanged += _LoginPropertyChanged;

      State.RefreshProperty += _StateRefreshProperty;

      _populating = false;

      RefreshCommand = new Command(() => { return true; }, _ExecuteRefresh);
    }

    private void _LoggedOut(object sender, EventArgs e)
    {
      // Clears the selections, the unscheduled list and the cached exam so nothing from the
      // previous session stays selected; ScheduledItems is left as is.
      SelectedScheduleItem = null;
      SelectedUnScheduledItem = null;
      UnScheduledItems = null;
      _currentExam = null;
    }

    private void _EditExamViewModelOperationCompleted(object sender, OperationCompletedEventArgs e)
    {
      // Only a cancelled edit drops the selection; other completions keep the current exam.
      if (e.Type == OperationCompletedEventArgs.OperationType.Cancel)
      {
        _ClearSelection();
        _currentExam = null;
      }
    }

    private void _StateRefreshProperty(object sender, PatientStateManager.RefreshPropertyEventArgs e)
    {
      // Exam and ScheduleExam hints resync the cached exam and the selection; ScheduleExam and
      // BedType hints also start a background reload further down, so a ScheduleExam hint does
      // both.
      if (e.LocalServiceHint == LocalServiceHint.Exam || e.LocalServiceHint == LocalServiceHint.ScheduleExam)
      {
        try
        {
          using (new WaitCursor(true))
          {
            bool stateChanged = false;
            // Only an event for the cached exam reloads it; the reload is keyed by the selected
            // item's id, and _PopulateExam fills in workflow state, type, users and bed.
            if (_currentExam != null && _currentExam.ExamId == e.UniqueId)
            {
              Exam currentExam = _PatientDataSource.GetExam(SelectedScheduleItem.ScheduleItemId);
              // When the reloaded exam has the same workflow state as the cached one, the flag is
              // set and the full page reload below is skipped; a changed workflow state leads to
              // _Refresh.
              if (currentExam.WorkflowStateId == _currentExam.WorkflowStateId)
              {
                stateChanged = true;
              }
              _PopulateExam(currentExam);
              _currentExam = currentExam;
            }

            if (!stateChanged)
            {
              _Refresh();
            }

            if (_currentExam != null)
            {
              // The grid item for the cached exam takes over the exam's expected duration, and the
              // layout is redone only when the seconds differ, e.g. 1800 against 2700.
              ExamsToScheduleView view = ScheduledItems.FirstOrDefault(i => i.ScheduleItemId == _currentExam.ScheduleItemId) as ExamsToScheduleView;
              if (view != null)
              {
                if (_currentExam.ScheduleItemExpectedDuration.TotalSeconds != view.ScheduleItemExpectedDuration.TotalSeconds)
                {
                  view.ScheduleItemExpectedDuration = _currentExam.ScheduleItemExpectedDuration;
                  UpdateLayout();
                }
              }
            }
            
            // An exam with a scheduled date is selected in the grid, otherwise in the unscheduled
            // list; with no cached exam, both selections and the editor end up null.
            if (_currentExam != null && _currentExam.ScheduledDate != null)
            {
              SelectedScheduleItem = _currentExam;
              SelectedUnScheduledItem = null;
              EditExamViewModel.Exam = _currentExam;
            }
            else
            {
              SelectedUnScheduledItem = _currentExam;
              SelectedScheduleItem = null;
              EditExamViewModel.Exam = _currentExam;
            }
          }
        }
        catch (Exception exception)
        {
          State.Error = exception;
        }
      }

      if (e.LocalServiceHint == LocalServiceHint.ScheduleExam || e.LocalServiceHint == LocalServiceHint.BedType)
      {
        _RefreshAsync();
        // The page count is recomputed on the calling thread while the reload runs in the
        // background.
        _UpdateTotalPages();
      }
    }

    private void _LoginPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only the change to logged in starts a reload; logging out is handled by _LoggedOut.
      if (e.PropertyName == "IsLoggedIn")
      {
        if (State.LoginViewModel.IsLoggedIn)
        {
          _RefreshAsync();
        }
      }
    }

    private void _ExecuteRefresh()
    {
      _RefreshAsync();
      // The selections are cleared right after the background reload starts, without waiting for
      // it.
      SelectedScheduleItem = null;
      SelectedUnScheduledItem = null;
    }

    /// <summary>
    /// Runs the refresh on a new background thread each call; overlapping refreshes run one after
    /// another, and errors are reported through State.Error inside _Refresh.
    /// </summary>
    private void _RefreshAsync()
    {
      Thread thread = new Thread(() =>
      {
        lock (_refreshLock)
        {
          _Refresh();
        }
      });
      thread.Start();
    }


    private void _Refresh()
    {
      try
      {
        using (new WaitCursor(false))
        {
          // The page string reads _totalPages, so it is built after _UpdateTotalPages; any
          // exception goes to State.Error instead of reaching the caller's thread.
          _PopulateExams();
          UpdateLayout();
          _UpdateTotalPages();
          _RefreshCurrentPageString();
        }
      }
      catch (Exception exception)
      {
        State.Error = exception;
      }
    }

    private void _PopulateExams()
    {
      // The combined day-and-week type leaves the current items unchanged; an unknown view type
      // throws, and _Refresh reports that through State.Error.
      switch (ViewType)
      {
        case ScheduleViewType.DayViewOnly:
          _PopulateExamsByDay();
          break;
        case ScheduleViewType.WeekViewOnly:
          _PopulateExamsByWeek();
          break;
        case ScheduleViewType.DayAndWeekView:
          break;
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Text-bound page size: text that does not parse falls back to the default, an unchanged value
    /// returns without notifying, and a new size recomputes the page count before a background
    /// reload starts.
    /// </summary>
    public string PageSize
    {
      get { return _pageSize.ToString(); }
      set
      {
        int size;
        if (!int.TryParse(value, out size))
        {
          size = _defaultPageSize;
        }
        if (_pageSize == size) return;
        _pageSize = size;
        _SendPropertyChanged("PageSize");
        _UpdateTotalPages();
        _RefreshAsync();
      }
    }

    private void _PopulateExamsByWeek()
    {
      // The range runs from 00:00:00 on the day from _GetFirstWeekDay to 23:59:59 on the day
      // _GetWeekDay(7, ...) returns; each bound that changes recomputes the page count.
      DateTime monday = _GetFirstWeekDay(SelectedDate);
      DateTime sunday = _GetWeekDay(7, SelectedDate);
      Start = new DateTime(monday.Year, monday.Month, monday.Day, 0, 0, 0);
      End = new DateTime(sunday.Year, sunday.Month, sunday.Day, 23, 59, 59);
      _PopulateControl();
    }

    private void _PopulateExamsByDay()
    {
      // Covers the whole selected day, from 00:00:00 to 23:59:59 of that date.
      Start = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, 0, 0, 0); ;
      End = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, 23, 59, 59); ;
      _PopulateControl();
    }
    
    private void _PopulateExamsById(Guid examId)
    {
      ExamsToScheduleView[] exams = _GetExams(examId);
      _PopulateControl(exams);
    }

    private void _PopulateControl()
    {
      ExamsToScheduleView[] exams = _GetExams();
      _PopulateControl(exams);
    }

    private void _RefreshCurrentPageString()
    {
      // The shown total is never below the current page: offset 90 with size 30 gives page 4, and
      // with 3 total pages the text reads "4 / 4".
      int maxPage = _totalPages >= _CurrentPage ? _totalPages : _CurrentPage;
      CurrentPageString = String.Format("{0} / {1}", _CurrentPage, maxPage);
    }

    private int _CurrentPage
    {
      get
      {
        // A zero size is replaced by the default before dividing; an offset that is not a multiple
        // of the size rounds up, e.g. offset 45 with size 30 gives ceil(1.5) + 1 = 3.
        if (_pageSize == 0) _pageSize = _defaultPageSize;
        return (int)Math.Ceiling(((double)_currentIndex / (double)_pageSize)) +1;
      }
    }

    public string CurrentPageString
    {
      get { return _currentPageString; }
      private set
      {
        _currentPageString = value;
        _SendPropertyChanged("CurrentPageString");
      }
    }

    private ExamsToScheduleView[] _GetExams(Guid examId)
    {
      try
      {
        // The data source picks the page holding the given exam and writes that page's offset into
        // _currentIndex; the page string is rebuilt in finally, even when the call fails.
        return _PatientDataSource.GetScheduleExamsFromExamId(examId, Start, End, _pageSize, out _currentIndex);
      }
      finally
      {
        _RefreshCurrentPageString();
      }
    }

    private ExamsToScheduleView[] _GetExams()
    {
      try
      {
        // Loads one page of exams in Start..End, starting at offset _currentIndex.
        return _PatientDataSource.GetScheduleExams(Start, End, _currentIndex, _pageSize);
      }
      finally
      {
        _RefreshCurrentPageString();
      }
    }

    private void _PopulateControl(ExamsToScheduleView[] allExams)
    {
      _PrepareExam(allExams);

      // Exams with a ScheduledDate go to the grid, and exams without one go to the unscheduled
      // list.
      ExamsToScheduleView[] scheduledExams = allExams.Where(e => e.ScheduledDate != null).ToArray();
      ExamsToScheduleView[] unscheduledExams = allExams.Where(e => e.ScheduledDate == null).ToArray();

      foreach (ExamsToScheduleView item in scheduledExams)
      {
        // an exam that has reached the recording state counts as processed
        WorkflowState w = State.PopulatedWorkflowStates.Single(s => s.WorkflowStateId == FixedWorkflowStates.Recording && s.ExamTypeId == item.ExamTypeId);
        // Single throws unless exactly one Recording state and one current state exist for the
        // exam type; the exam counts as processed when its workflow order is at or beyond
        // Recording's.
        if (State.PopulatedWorkflowStates.Single(s => s.WorkflowStateId == item.WorkflowStateId && s.ExamTypeId == item.ExamTypeId).WorkflowOrder >= w.WorkflowOrder)
        {
          item.IsProcessed = true;
        }

        // Each command captures its own item and can cancel the schedule only of an exam not yet
        // processed.
        ExamsToScheduleView view = item;
        item.CancelScheduleCommand = new Command(() => { return !view.IsProcessed; }, () =>
          {
            _ExecuteCancelSchedule(view);
          });
      }

      // The flag stays set while both collections are replaced, so the change handlers return
      // early.
      _populating = true;
      UnScheduledItems = new ScheduleNotRecordedExamsViewModel( unscheduledExams);
      ScheduledItems = scheduledExams;
      _populating = false;
    }

    private void _ExecuteCancelSchedule(ExamsToScheduleView item)
    {
      // The full exam is loaded, made current and selected, and given to the editor before its
      // workflow is stepped back one state through the editor's workflow view model.
      Exam currentExam = _PatientDataSource.GetExam(item.ExamId);
      _PopulateExam(currentExam);
      _currentExam = currentExam;

      SelectedScheduleItem = _currentExam;
      EditExamViewModel.Exam = currentExam;
      EditExamViewModel.ExamWorkflowStateViewModel.ExecutePreviousWorkflowStateCommand();
      _UpdateTotalPages();
      _RefreshCurrentPageString();
    }

    private void _PrepareExam(ExamsToScheduleView[] exams)
    {
      foreach (var exam in exams)
      {
        // A missing exam type leaves ExamType null, but Bed uses Single and throws when the bed id
        // is not in State.Beds; each prepared item gets _ExamPropertyChanged attached.
        exam.ExamType = State.ExamTypes.FirstOrDefault(e => e.ExamTypeId == exam.ExamTypeId);
        Bed bed = State.Beds.Single(b => b.BedId == exam.BedId);
        exam.Bed = bed;
        exam.PropertyChanged += _ExamPropertyChanged;
      }
    }

    private void _ExamPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(_populating) return;
      // Only a new time or bed is saved; the Bed object is swapped when BedId no longer matches
      // it.
      if (e.PropertyName != "ScheduleItemDateTime" && e.PropertyName != "ScheduleItemCategoryId") return;
      ExamsToScheduleView exam = sender as ExamsToScheduleView;
      if (exam == null) return;
      if (exam.Bed != null && exam.Bed.BedId != exam.BedId)
      {
        exam.Bed = State.Beds.Single(b => b.BedId == exam.BedId);
      }
      try
      {
        using (new WaitCursor(false))
        {
          // Saves the new bed and date, then reports the exam id to the state manager;
          // ScheduledDate.Value throws when the date is null, and that error lands in State.Error.
          _PatientDataSource.ScheduleExam(exam.ExamId, exam.BedId, exam.ScheduledDate.Value);
          State.LocalPropertyChanged(LocalServiceHint.Exam, exam.ExamId);
        }
      }
      catch (Exception exception)
      {
        State.Error = exception;
      }
    }

    private void _ScheduleExamsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(_populating) return;
      if (e.PropertyName == "SelectedDate")
      {
        _Refresh();
      }
      else if (e.PropertyName == "ViewType")
      {
        _Refresh();
      }
      else if (e.PropertyName == "SelectedScheduleItem")
      {
        // An item with an empty id is treated as no selection.
        if (SelectedScheduleItem != null && SelectedScheduleItem.ScheduleItemId != Guid.Empty)
        {
          // Reselecting the cached exam skips the reload.
          if (_currentExam != null && _currentExam.ExamId == SelectedScheduleItem.ScheduleItemId)
          {
            return;
          }
          Guid selectedId = SelectedScheduleItem.ScheduleItemId;
          // The editor is emptied before the background load so it shows no earlier exam while
          // loading; lock(this) serialises loads that overlap.
          EditExamViewModel.Exam = null;
          Thread thread = new Thread(() =>
          {
            try
            {
              lock (this)
              {
                using (new WaitCursor(true))
                {
                  // Loads the item selected when the load started; a selection changed
                  // meanwhile starts its own load.
                  Exam currentExam = _PatientDataSource.GetExam(selectedId);
                  _PopulateExam(currentExam);

                  // The exam is applied and command states are requeried on the UI thread so
                  // buttons reflect the newly loaded exam.
                  Action action = () =>
                  {
                    if (SelectedScheduleItem == null || SelectedScheduleItem.ScheduleItemId != selectedId) return;
                    _currentExam = currentExam;
                    EditExamViewModel.Exam = currentExam;
                    CommandManager.InvalidateRequerySuggested();
                  };
                  Application.Current.Dispatcher.Invoke(action);
                }
              }
            }
            catch (Exception exception)
            {
              State.Error = exception;
            }
          });
          thread.Start();
        }
        else
        {
          _currentExam = null;
          EditExamViewModel.Exam = null;
        }
      }
    }

    private void _PopulateExam(Exam exam)
    {
      State.PopulateWorkflowStateToExam(exam);
      State.PopulateExamTypeToExam(exam);
      State.PopulateUsersToExam(exam);
      State.PopulateBedToExam(exam);
    }

    void IScheduleService.ScheduleItem(IScheduleItem selectedItem)
    {
      // An item not in the loaded unscheduled list first causes a jump to the page containing it,
      // then it is selected.
      if(UnScheduledItems == null || !UnScheduledItems.ScheduleItems.Contains(selectedItem))
      {
        _PopulateExamsById(selectedItem.ScheduleItemId);
      }
      SelectedUnScheduledItem = selectedItem;
    }

    #region Pagination

    public Boolean _CanGoToFirstPage()
    {
      // First and previous are allowed whenever the offset is past the first exam.
      return _currentIndex > 0;
    }
    public void _ExecuteGoToFirstPage()
    {
      _currentIndex = 0;
      _Refresh();
    }

    public Boolean _CanGoToPreviousPage()
    {
      return _currentIndex > 0;
    }
    public void _ExecuteGoToPreviousPage()
    {
      // Steps back by one page size and clamps at offset 0.
      _currentIndex -= _pageSize;
      if (_currentIndex < 0)
      {
        _currentIndex = 0;
      }
      _Refresh();
    }

    public Boolean _CanGoToNextPage()
    {
      // With 3 pages of 30, offset 30 allows next (60 < 90) and offset 60 does not (90 < 90).
      return _currentIndex + _pageSize < _totalPages * _pageSize;
    }
    public void _ExecuteGoToNextPage()
    {
      _currentIndex += _pageSize;
      _Refresh();
    }

    public Boolean _CanGoToLastPage()
    {
      return _CurrentPage < _totalPages;
    }
    public void _ExecuteGoToLastPage()
    {
      // Jumps to the first offset of the last page, e.g. 60 for 3 pages of 30.
      _currentIndex = (_totalPages - 1) * _pageSize;
      _Refresh();
    }

    #endregion


    #region IRange<DateTime> Members

    DateTime _end;
    public DateTime End
    {
      get { return _end; }
      set
      {
        // A different end recomputes the page count; an equal value does nothing.
        if (_end != value)
        {
          _end = value;
          _UpdateTotalPages();
        }
      }
    }

    private void _UpdateTotalPages()
    {
      // A zero size is set to the default and announced before it is used.
      if (_pageSize == 0)
      {
        _pageSize = _defaultPageSize;
        _SendPropertyChanged("PageSize");
      }
      // The count depends only on the page size and unscheduled exams; Start and End are not
      // passed.
      _totalPages = _PatientDataSource.GetUnScheduledExamsNumberOfPages(_pageSize);
      
    }

    DateTime _start;
    public DateTime Start
    {
      get { return _start; }
      set
      {
        if (_start != value)
        {
          _start = value;
          _UpdateTotalPages();
        }
      }
    }

    #endregion
  }
}
