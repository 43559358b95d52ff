/*
 * Backs a dialog that shows an exam's folder information and deletes the exam's local files in two
 * steps: the delete command swaps its button for an exam ID confirmation, and the confirm command
 * starts a DeleteLocalExamData server task and writes an audit entry. Progress then arrives
 * through UpdateTasks, which counts active tasks on the same exam, shows the delete task as a
 * single row and reloads the folder grid when it finishes. Two one-shot 30-second timers report
 * the task as never started or as cancelled when updates stop. Dispose stops both timers and
 * unsubscribes from task updates. Of the task service members, UpdateTasks is the one that does
 * work; the other update members throw NotSupportedException.
 */
using ralvaTra.Patient.Data;
using log4net;
using log4net.Config;
using System;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.ViewModels
{
    public class ExamFolderDialogViewModelBase : PatientViewModelBase, ITasksService
    {
        /// <summary>
        /// Static, so UpdateTasks calls from every instance of this dialog are serialized on the
        /// same lock.
        /// </summary>
        protected static readonly object _tasksLock = new object();
        /// <summary>
        /// Recomputed on each UpdateTasks call; any non-zero value blocks starting a new delete
        /// task.
        /// </summary>
        private int _tasksRunningOnOurExam;
        /// <summary>
        /// Created by the first task update after a delete task ID is set and restarted by each
        /// later update, so it fires only when 30 s pass without any update.
        /// </summary>
        private System.Timers.Timer _taskUpdatePendingTimeout;
        /// <summary>
        /// Armed when the delete task is requested and stopped when the task first shows up in an
        /// update; otherwise it fires after 30 s.
        /// </summary>
        private System.Timers.Timer _taskNotStartedTimeout;

        public ExamFolderDialogViewModelBase(IPatientData source, PatientStateManager state, Exam exam) : base(source, state, true)
        {
            Height = 300;
            Width = 500;
            Exam = exam;
            Caption = _LoadString("ExamFolderInfoString");
        }

        public override void Dispose()
        {
            // Each timer is stopped and its handler detached before disposal; nulling the field
            // makes a repeated Dispose skip it.
            if (this._taskNotStartedTimeout != null)
            {
                this._taskNotStartedTimeout.Stop();
                this._taskNotStartedTimeout.Elapsed -= this._OnTaskNotStartedTimeout;
                this._taskNotStartedTimeout.Dispose();
                this._taskNotStartedTimeout = null;
            }
            if (this._taskUpdatePendingTimeout != null)
            {
                this._taskUpdatePendingTimeout.Stop();
                this._taskUpdatePendingTimeout.Elapsed -= this._OnTaskUpdatePendingTimeout;
                this._taskUpdatePendingTimeout.Dispose();
                this._taskUpdatePendingTimeout = null;
            }
            this.State.UnsubscribeToTaskUpdates(this);
            base.Dispose();
        }

        /// <summary>
        /// Static data refreshes need no handling in this dialog.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        
        }

        public Exam Exam { get; set; }

        public string Caption { get; set; }

        private string _folder = null;

        private DataTable _grid = null;

        public string Folder
        {
            get
            {
                return _folder;
            }
            set
            {
                _folder = value;
                _SendPropertyChanged("Folder");
            }
        }
        public DataTable Grid
        {
            get
            {
                return _grid;
            }
            set
            {
                // Raises a change only for a different table reference, whereas Folder raises on
                // every set.
                if (_grid != value)
                {
                    _grid = value;
                    _SendPropertyChanged("Grid");
                }
            }
        }

        public int Height { get; set; }

        public int Width { get; set; }

        public bool HasUserFullAccess { get; set; }

        #region DeleteLocalFilesButton

        private string _deleteFilesWarningMessage = null;
        public string DeleteFilesWarningMessage
        {
            get
            {
                return _deleteFilesWarningMessage;
            }
            set
            {
                if (_deleteFilesWarningMessage!=value)
                {
                    _deleteFilesWarningMessage = value;
                    _SendPropertyChanged("DeleteFilesWarningMessage");
                }
            }

        }

        private bool _isDeleteLocalFilesButtonVisible = false;
        public bool IsDeleteLocalFilesButtonVisible
        {
            get
            {
                return _isDeleteLocalFilesButtonVisible;
            }
            set
            {
                if (_isDeleteLocalFilesButtonVisible != value)
                {
                    _isDeleteLocalFilesButtonVisible = value;
                    _SendPropertyChanged("IsDeleteLocalFilesButtonVisible");
                }
            }
        }
        public Command DeleteLocalFilesCommand { get; set; }
        /// <summary>
        /// First step only: it changes what the dialog shows and touches no files or tasks.
        /// </summary>
        protected void _ExecuteDeleteLocalFiles()
        {
            DeleteFilesWarningMessage = _LoadString("DeleteLocalExamDataWarningString");
            IsDeleteLocalFilesButtonVisible = false;
            IsConfirmExamIDvisible = true;
        }
        protected bool _CanDeleteLocalFiles()
        {
            return true;
        }

        #endregion
        #region ConfirmExamIDButton
        private string _examID_verification = null;

        public string ExamID_verification
        {
            get
            {
                return _examID_verification;
            }
            set
            {
                if (_examID_verification != value)
                {
                    _examID_verification = value;
                    _SendPropertyChanged("ExamID_verification");
                }
            }
        }

        private Guid? _deleteFilesTaskId = null;
        protected ILog _logger = LogManager.GetLogger(typeof(ExamFolderDialogViewModelBase));
        public Guid? DeleteFilesTaskId
        {
            get
            {
                return _deleteFilesTaskId;
            }
            set
            {
                if (_deleteFilesTaskId != value)
                {
                    _deleteFilesTaskId = value;
                    _SendPropertyChanged("DeleteFilesTaskId");
                }
            }
        }

        public Command ConfirmDeleteFilesCommand { get; set; }
        /// <summary>
        /// A task already active on this exam ends the call with a message and leaves the
        /// confirmation visible. Otherwise the confirmation is hidden, the task is requested, an
        /// audit entry is written and the not-started timer is armed. If the audit call throws
        /// after the start succeeded, DeleteFilesTaskId stays set while the failure message is
        /// shown.
        /// </summary>
        protected void _ExecuteDeleteLocalFilesTask()
        {
            if (_tasksRunningOnOurExam > 0)
            {
                _logger.Info("DeleteLocalExamData task could not be started because another task is already running on the exam: " + Exam.ExamId);
                DeleteFilesWarningMessage = _LoadString("DeleteLocalExamDataAnotherTaskString");
                return;
            }
            _logger.Info("Initiating DeleteLocalExamData task on exam: " + Exam.ExamId);
            DeleteFilesWarningMessage = _LoadString("DeleteLocalExamDataStartingTaskString");
            IsConfirmExamIDvisible = false;

            try
            {
                DeleteFilesTaskId = _PatientDataSource.StartNewExamTask(Exam.ExamId, FixedTaskTypes.DeleteLocalExamData);
                // The audit text uses Exam.Id, the same value the user typed to confirm, while the
                // task and audit action are keyed by Exam.ExamId.
                string deleteMessage = "Delete Local Files of exam: " + Exam?.Id;
                _PatientDataSource.AddAuditTrail(State.LoginViewModel.LoggedInUser, FixedAuditActions.DeleteLocalExamData, Exam.ExamId, deleteMessage);
                // AutoReset false makes it fire once, Enabled true starts it at once, and Interval
                // is in milliseconds: 30000 gives 30 s.
                _taskNotStartedTimeout = new System.Timers.Timer
                {
                    AutoReset = false,
                    Enabled = true,
                    Interval = 30000
                };
                _taskNotStartedTimeout.Elapsed += _OnTaskNotStartedTimeout;
            }
            catch (Exception e)
            {
                _logger.Error("Start DeleteLocalExamData Task failed on exam: " + Exam.ExamId, e);
                DeleteFilesWarningMessage = _LoadString("DeleteLocalExamDataTaskFailedString");
            }
        }

        /// <summary>
        /// Plain string equality, so it is case-sensitive and exact; "AB12 " with a trailing space
        /// does not match "AB12".
        /// </summary>
        protected bool _IsConfirmVerified()
        {
            return this._examID_verification == this.Exam.Id;
        }

        private bool _isConfirmExamIDvisible = false;
        public bool IsConfirmExamIDvisible
        {
            get
            {
                return _isConfirmExamIDvisible;
            }
            set
            {
                if (_isConfirmExamIDvisible != value)
                {
                    _isConfirmExamIDvisible = value;
                    _SendPropertyChanged("IsConfirmExamIDvisible");
                }
            }
        }

        #endregion

        private ITaskItem[] _fetchTasks;

        public ITaskItem[] FetchTasks
        {
            get
            {
                return this._fetchTasks;
            }
            set
            {
                this._fetchTasks = value;
                this._SendPropertyChanged("FetchTasks");
            }
        }

        public void AddTask(ITaskItem item)
        {
            throw new NotSupportedException();
        }

        public void HideTasks(Guid[] taskIds)
        {
            throw new NotSupportedException();
        }

        public void UpdateDisplayedTasks(Guid[] ids)
        {
            throw new NotSupportedException();
        }

        public void UpdateTaskProgress(Guid id, double progress, double bitrate, string text, TaskStatus status, TaskType type, Guid serverTaskTypeId, Guid targetId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs under the shared lock. It recounts active tasks on this exam, keeps the pending
        /// timer alive while a delete task ID exists, and then follows the delete task if it is in
        /// the list.
        /// </summary>
        public void UpdateTasks(ITaskItem[] tasks)
        {
            lock (_tasksLock)
            {
                // Status is a flag set, so a task counts when any Active bit is set and its ExamId
                // equals this exam's.
                this._tasksRunningOnOurExam = tasks.Count(t => (t as TaskItem).ExamId == this.Exam.ExamId && (t.TaskStatus & TaskStatus.Active) != 0);
                // Restarting on every update makes the timer measure the gap between updates, not
                // the time since the task started.
                if (this.DeleteFilesTaskId != null)
                {
                    if (this._taskUpdatePendingTimeout == null)
                    {
                        this._taskUpdatePendingTimeout = new System.Timers.Timer
                        {
                            AutoReset = false,
                            Enabled = true,
                            Interval = 30000
                        };
                        this._taskUpdatePendingTimeout.Elapsed += this._OnTaskUpdatePendingTimeout;
                    }
                    else
                    {
                        this._taskUpdatePendingTimeout.Stop();
                        this._taskUpdatePendingTimeout.Start();
                    }
                }

                // SingleOrDefault throws if more than one item carries the same ID.
                TaskItem item = tasks.SingleOrDefault(t => t.TaskItemId == this.DeleteFilesTaskId) as TaskItem;
                if (item != null)
                {
                    // The not-started timer may not exist yet when an update slips in between the
                    // start call setting the ID and creating this timer.
                    _taskNotStartedTimeout?.Stop();
                    // First sighting: the task is wrapped in a single-row view model list and the
                    // starting message is cleared.
                    if (this.FetchTasks == null)
                    {
                        _logger.Info("DeleteLocalExamData Task on exam: " + Exam.ExamId + ". Added to UI.");
                        this.FetchTasks = new ITaskItem[] { new TaskItemViewModel(new TaskItem(item), this.State) };
                        this.DeleteFilesWarningMessage = null;
                    }
                    else
                    {
                        // Later updates refresh that one row, passing an empty string when there
                        // is no info text.
                        this.FetchTasks[0].UpdateTask(item.Progress, item.Bitrate, item, item.TaskStatus, item.TaskInfoString == null?"":item.TaskInfoString);
                        // True when every set bit of the status lies within Finished, for example
                        // a status of exactly Finished; a status of zero also passes.
                        if ((item.TaskStatus & TaskStatus.Finished) == item.TaskStatus)
                        {
                            ExamFolderProperties ex = _PatientDataSource.GetExamFolderInfo(this.Exam.ExamId);
                            this.Grid = ex.ExamFolderInfoTable;
                            // An info text mentioning "reboot" is shown and logged. The inequality
                            // check keeps repeated finished updates from logging it again.
                            if (!string.IsNullOrWhiteSpace(item.TaskInfoString) &&
                                item.TaskInfoString.Contains("reboot") &&
                                this.DeleteFilesWarningMessage!=item.TaskInfoString)
                            {
                                this.DeleteFilesWarningMessage = item.TaskInfoString;
                                _logger.Info("Delete local exam data failed for exam: " + Exam.ExamId + ", " + this.DeleteFilesWarningMessage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no synchronizing object set, both handlers run on a thread-pool thread and set the
        /// message from there.
        /// </summary>
        private void _OnTaskUpdatePendingTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.DeleteFilesWarningMessage = _LoadString("DeleteLocalExamDataTaskCancelledString");
            _logger.Warn("DeleteLocalExamData task on exam: " + Exam.ExamId + ". Detected as cancelled by timer timeout.");
        }
        private void _OnTaskNotStartedTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.DeleteFilesWarningMessage = _LoadString("DeleteLocalExamDataTaskNoStartString");
            _logger.Warn("DeleteLocalExamData task on exam: " + Exam.ExamId + ". Detected as not started by timer timeout.");
        }

    }
}
