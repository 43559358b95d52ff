/*
 * Tracks background task items for a WPF view and splits them into an in-process list and a
 * completed list that the UI binds to. UpdateTasks is the entry point: each incoming item is
 * either added through _AddTask or, if its id is already known, moved between the two dictionaries
 * and updated in place. _allItemsListPointer records which dictionary holds each id, and every
 * change to the dictionaries happens under the static _tasksLock. _UpdateLists then takes sorted
 * snapshots under that lock and publishes them on the dispatcher. HideTasks and the two commands
 * remove, hide or reset tasks through State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Toolbox.Utils;
using System.Windows;
using ralvaTra.Patient.Data;
using log4net;
using Toolbox.Utils.Interfaces;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ralvaTra.Patient.ViewModels
{
    public class TaskProgressViewModel : PatientViewModelBase, ITasksService
    {
        /// <summary>
        /// Maps each task id to whichever of _inProcess or _completed currently holds it; an id is
        /// meant to live in exactly one of those two dictionaries.
        /// </summary>
        protected Dictionary<Guid, Dictionary<Guid, ITaskItem>> _allItemsListPointer;
        protected Dictionary<Guid, ITaskItem> _inProcess;
        protected Dictionary<Guid, ITaskItem> _completed;

        /// <summary>
        /// Ids hidden through HideTasks; only the keys are read, and _ClearItems does not empty
        /// this set.
        /// </summary>
        protected Dictionary<Guid, int> _hiddenTasks;
        /// <summary>
        /// Static, so every instance of this view model shares one lock.
        /// </summary>
        protected static readonly object _tasksLock = new object();
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TaskProgressViewModel));


        private ITaskItem[] _completedTasks;
        public ITaskItem[] Completed
        {
            get { return _completedTasks; }
            set
            {
                _completedTasks = value;
                _SendPropertyChanged(nameof(Completed));
            }
        }

        private ITaskItem[] _processingTasks;
        public ITaskItem[] InProcess
        {
            get { return _processingTasks; }
            set
            {
                _processingTasks = value;
                _SendPropertyChanged(nameof(InProcess));
            }
        }

        public Command HideAllCompletedCommand { get; private set; }

        public Command ResetAllAndClearCommand { get; private set; }

        public TaskProgressViewModel(IPatientData source, PatientStateManager state): base(source, state, true)
        {
            // Set before the dictionaries exist, so the setter's _UpdateLists call returns early
            // on the null check.
            IsActive = true;
            _allItemsListPointer = new Dictionary<Guid, Dictionary<Guid, ITaskItem>>();
            _inProcess = new Dictionary<Guid, ITaskItem>();
            _completed = new Dictionary<Guid, ITaskItem>();
            _hiddenTasks = new Dictionary<Guid, int>();

            HideAllCompletedCommand = new Command(_CanHideAllCompleted, _ExecuteHideAllCompleted);
            ResetAllAndClearCommand = new Command(_CanResetAll, _ExecuteResetAll);
        }

        protected override void _LoggedOut(object sender, EventArgs e)
        {
            try
            {
                _ClearItems();

                // Call base.
                base._LoggedOut(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void _ExecuteResetAll()
        {
            var messageBoxText = _LoadString("ResetAllQuestionString");
            var caption = _LoadString("ImportHeader");
            // Only a Yes answer reaches State.ResetAllTasks; No leaves every task as it is.
            MessageBoxResult result = MessageBox.Show(messageBoxText, caption, MessageBoxButton.YesNo,
                MessageBoxImage.Warning); if (result == MessageBoxResult.Yes)
            {

                State.ResetAllTasks();

            }
        }
        public bool _CanResetAll()
        {
            return true;
        }

        bool _CanHideAllCompleted()
        {

            // True whenever at least one task sits in _completed, which also drives
            // IsAllCompleted.
            return _completed != null && _completed.Count > 0;
        }

        public bool IsAllCompleted
        {
            get
            {
                return _CanHideAllCompleted();
            }
        }

        void _ExecuteHideAllCompleted()
        {
            State.HideAllCompletedTasks();
            // Raised so bindings on IsAllCompleted re-read the completed count after State hides
            // the tasks.
            _SendPropertyChanged(nameof(IsAllCompleted));
        }

        void _ClearItems()
        {
            // _hiddenTasks survives this clear, so ids hidden before a logout are still filtered
            // out of later completed lists.
            lock (_tasksLock)
            {
                _allItemsListPointer.Clear();
                _inProcess.Clear();
                _completed.Clear();

                _UpdateLists();
            }
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // Refreshes only when every bit of RefreshHint.All is set, not on a partial hint.
            if ((hint & RefreshHint.All) == RefreshHint.All)
                _UpdateLists();
        }

        public void AddTask(ITaskItem item)
        {
            throw new NotImplementedException();
        }

        bool _AddTask(ITaskItem item, bool suppressUpdate = false) //If the item is in the dictionary already - skip it. Otherwise - add a new one
        {
            lock (_tasksLock)
            {
                // A known id returns false, which UpdateTasks takes as its cue to update the task
                // instead of adding it.
                if (_allItemsListPointer.ContainsKey(item.TaskItemId))
                    return false;

                // should be added to the inprocess automatically, so that its not added to the completed and have to be moved afterwards
                const TaskStatus inProcessStatuses = TaskStatus.Waiting | TaskStatus.Starting | TaskStatus.Processing | TaskStatus.Pausing;
                // Goes to in-process only if all of the status bits are in the in-process set:
                // Processing qualifies, while Completed or Processing combined with Completed goes
                // to completed; a status of zero also passes.
                if ((item.TaskStatus & inProcessStatuses) == item.TaskStatus)
                {
                    _inProcess.Add(item.TaskItemId, _GetTaskItemViewModel(item));
                    _allItemsListPointer.Add(item.TaskItemId, _inProcess);
                }
                else
                {
                    _completed.Add(item.TaskItemId, _GetTaskItemViewModel(item));
                    _allItemsListPointer.Add(item.TaskItemId, _completed);
                }
            }

            // Batch callers skip both the command requery and the list refresh for every item but
            // the last.
            if (suppressUpdate) return true;

            // Posted to the UI thread so WPF re-evaluates CanExecute, for example enabling
            // HideAllCompletedCommand once something has completed.
            Action heartbeat = delegate
            {
                try
                {
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            };

            System.Windows.Application.Current.Dispatcher.BeginInvoke(heartbeat);
            _UpdateLists();
            return true;
        }

        public void UpdateTaskProgress(Guid id, double progress, double bitrate, string text, TaskStatus status, TaskType type, Guid serverTaskTypeId, Guid targetId)
        {
            throw new NotImplementedException("Use UpdateTasks method instead!");
        }

        void _MoveTaskToCompletedListIfNecessary(Guid id, TaskStatus status)
        {
            var moved = false;
            lock (_tasksLock)
            {
                // Waiting, Starting, Starting with ReadyToCommit, Pausing and Paused keep the task
                // where it is; any other status, including Processing, moves it to completed if it
                // is not already there.
                switch (status)
                {
                    case TaskStatus.Waiting:
                    case TaskStatus.Starting:
                    case TaskStatus.Starting | TaskStatus.ReadyToCommit:
                    case TaskStatus.Pausing:
                    case TaskStatus.Paused:
                        break;
                    default:
                        // Throws KeyNotFoundException for an id that was never added; _UpdateTask
                        // catches and logs it.
                        if (_allItemsListPointer[id] != _completed)
                        {
                            var item = _inProcess[id];
                            _completed.Add(id, item);
                            _allItemsListPointer[id] = _completed;
                            _inProcess.Remove(id);
                            moved = true;
                        }
                        break;
                }
            }

            // _UpdateLists runs after the lock is released, and only when the task actually
            // changed lists.
            if (moved)
            {
                _UpdateLists();
            }
        }

        void _MoveTaskBackToInProcessIfNecessary(Guid id, TaskStatus status)
        {
            var moved = false;
            lock (_tasksLock)
            {
                // Every status not listed here, such as Processing or Starting with ReadyToCommit,
                // pulls the task back into _inProcess. Because _UpdateTask calls this after the
                // move to completed, a Processing update goes out and comes back in one call.
                switch (status)
                {
                    case TaskStatus.ReadyToCommit:
                    case TaskStatus.Completed:
                    case TaskStatus.CompletedWithErrors:
                    case TaskStatus.Failed:
                    case TaskStatus.Paused:
                        break;
                    default:
                        if (_allItemsListPointer[id] != _inProcess)
                        {
                            var item = _completed[id];
                            _inProcess.Add(id, item);
                            _allItemsListPointer[id] = _inProcess;
                            _completed.Remove(id);
                            moved = true;
                        }
                        break;
                }
            }

            if (moved)
            {
                _UpdateLists();
            }
        }

        void _RemoveTask(Guid id, bool suppressUpdate = false)
        {
            var changed = false;
            // Not locked here, so callers are expected to hold _tasksLock; HideTasks does.
            if (_allItemsListPointer.ContainsKey(id))
            {
                _allItemsListPointer[id].Remove(id);
                _allItemsListPointer.Remove(id);

                // Removing from both dictionaries after the pointer removal makes the call
                // tolerate an id whose pointer went stale.
                _completed.Remove(id);
                _inProcess.Remove(id);

                changed = true;
            }

            if (changed && !suppressUpdate)
                _UpdateLists();
        }

        void _UpdateLists()
        {
            // Inactive views skip publishing; setting IsActive back to true triggers a fresh
            // refresh.
            if (!IsActive || _inProcess == null || _completed == null) return;

            _DispatcherInvokeAsync(delegate
            {
                try
                {
                    ITaskItem[] processing;
                    ITaskItem[] completed;

                    // Snapshots are taken under the lock, and the bound properties are assigned
                    // outside it on the dispatcher.
                    lock (_tasksLock)
                    {
                        // Oldest started first for in-process tasks; completed tasks are newest
                        // first by DateCompleted.
                        processing = _inProcess.Values.OrderBy(t => t.DateStarted).ToArray();

                        completed = _HideTasks(_completed.Values.OrderByDescending(t => t.DateCompleted).ToArray());
                    }

                    InProcess = processing;
                    Completed = completed;
                    _SendPropertyChanged(nameof(IsAllCompleted));
                }
                catch
                {
                    // ignored
                }
            });
        }

        /// <summary>
        /// Filters only on the _hiddenTasks keys and keeps the incoming order; _UpdateLists applies
        /// it to the completed array only.
        /// </summary>
        protected ITaskItem[] _HideTasks(ITaskItem[] tasks)
        {
            var list = new List<ITaskItem>();

            foreach (var item in tasks)
            {
                if (!_hiddenTasks.ContainsKey(item.TaskItemId))
                {
                    list.Add(item);
                }
            }

            return list.ToArray();
        }

        public void UpdateTasks(ITaskItem[] tasks)
        {
            try
            {
                foreach (var task in tasks)
                {
                    // The suppress flag is true for every item except the one equal to
                    // tasks.Last(); for a batch of three, only the third refreshes the UI. An
                    // empty array does nothing.
                    if (_AddTask(task, task != tasks.Last()))  //suppress updating UI only on the last task in the batch
                    {
                        //try to add the task first (if its already there - skip it)
                        _CheckShowFailedToVerifyServerSideDataWarning(task);
                    }
                    else
                    {
                        //if its already in the list - update the task
                        _UpdateTask(task);
                        // Existing tasks do not refresh per item either, so the last one triggers
                        // the single refresh.
                        if (task == tasks.Last()) _UpdateLists();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the batch stops the loop and is handed to State.Error rather than
                // thrown.
                State.Error = ex;
            }
        }

        private void _CheckShowFailedToVerifyServerSideDataWarning(ITaskItem task)
        {
            try
            {
                // The warning applies only in acquire mode, to a failed
                // VerifyAndDeleteLocalExamData task, and only when the login view model still
                // allows a message for that task id.
                if (!State.IsAcquire) return;

                if ((task.ServerTaskTypeId != FixedTaskTypes.VerifyAndDeleteLocalExamData) ||
                    (task.TaskStatus != TaskStatus.Failed)) return;

                if (!State.LoginViewModel.ShouldShowFailedTaskMessage(task.TaskItemId)) return;

                // ExamId is only available when the item is the concrete TaskItem; an exam already
                // marked Verified suppresses the warning.
                var examId = (task as TaskItem)?.ExamId;
                if (examId != null)
                {
                    var exam =_PatientDataSource.GetExam(examId.Value);
                    if (exam.VerificationStatusEnum == ExamDataVerificationStatus.Verified)
                    {
                        return;
                    }
                }

                var ev = _PatientDataSource.GetExamPatientView(task.TargetId);
                var caption = _LoadString("FailedToVerifyServerDataWarningCaptionString");
                // The message template receives the exam-patient view's EId, PId and RecordedDate
                // for the task's TargetId, in that order.
                var msg = string.Format(_LoadString("FailedToVerifyServerDataWarningMessageString"), ev.EId, ev.PId, ev.RecordedDate);
                _DispatcherInvoke(() => _GetService<IMessageBoxService>().ShowWarningMessage(caption, msg));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own view model; the base wraps a new TaskItem built
        /// from the incoming item and binds it to State.
        /// </summary>
        protected virtual TaskItemViewModel _GetTaskItemViewModel(ITaskItem task)
        {
            return new TaskItemViewModel(new TaskItem(task), State);
        }

        // used only by UpdateTasks
        // provides individual task updating capability
        void _UpdateTask(ITaskItem task)
        {
            try
            {
                // Both move checks run before the update, so the lookup below finds the task in
                // whichever dictionary now holds it.
                _MoveTaskToCompletedListIfNecessary(task.TaskItemId, task.TaskStatus);
                _MoveTaskBackToInProcessIfNecessary(task.TaskItemId, task.TaskStatus);
                // The pointer gives the holding dictionary, and the same id then selects the task
                // view model there; a null info string is passed as empty text.
                _allItemsListPointer[task.TaskItemId][task.TaskItemId]
                    .UpdateTask
                    (task.Progress, task.Bitrate, task, task.TaskStatus, task.TaskInfoString ?? "");
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }


        /// <summary>
        /// Hides taskItemIds from display, or if taskItemIds is null all tasks are hidden
        /// </summary>
        /// <param name="taskIds">taskItemIds that will be hidden. If taskItemIds is null, all tasks are hidden</param>
        public void HideTasks(Guid[] taskIds)
        {
            // Runs on a thread-pool task, so the caller does not wait, and a failure is reported
            // through State.Error.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    lock (_tasksLock)
                    {
                        if (taskIds == null)
                        {
                            // Keys are copied with ToList because _RemoveTask changes the
                            // dictionary during the loop; these ids are removed but not added to
                            // _hiddenTasks.
                            foreach (var id in _allItemsListPointer.Keys.ToList())
                            {
                                // Refresh is suppressed unless the id is the one currently last
                                // among the remaining keys.
                                _RemoveTask(id, id != _allItemsListPointer.Keys.Last());
                            }

                            return;
                        }

                        foreach (var id in taskIds)
                        {
                            if (!_hiddenTasks.ContainsKey(id))
                            {
                                // Recording the id first keeps the task out of the completed list
                                // if a later UpdateTasks adds it again.
                                _hiddenTasks.Add(id, 0);
                            }

                            _RemoveTask(id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            });
        }

        public void UpdateDisplayedTasks(Guid[] ids)
        {
            throw new NotImplementedException();
        }

        bool _isActive;
        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                _isActive = value;
                // Turning the view on publishes the current lists at once; turning it off leaves
                // the last published arrays in place.
                if (_isActive)
                    _UpdateLists();
            }
        }
    }
}
