/*
 * Keeps one dictionary of task items keyed by task id, filled from four sources: server tasks read
 * by a 5-second poll, the exam data streamer's job statuses, events from the file transfer
 * manager, and transfers and downloads that callers add. Every source goes through UpdateTask,
 * which raises NewInfoReady only for a new task or a changed status, and passes each item's
 * progress on to the clients. Cancel, retry and hide route each task by its TaskType to the
 * server, the transfer manager or the streamer. Report uploads are keyed by report result id and
 * wait for a process Exited event.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using Toolbox.Utils;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.Interfaces;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.Client.Logics
{
    /// <summary>
    /// The patient client's task list: the server tasks visible to the user (polled), the
    /// transfers of the local exam data streamer, the file transfer jobs and the client's own
    /// tasks (downloads). Each status change raises NewInfoReady and reaches the subscribed
    /// clients. Report documents opened for editing are uploaded when their program exits.
    /// </summary>
    public class TaskManager : StreamerProxy
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(TaskManager));
        private const string _transferJobsFileName = "FileTransferJobs.xml";

        /// <summary>
        /// Guarded by locking the dictionary itself; _announced is always changed under the same
        /// lock, so the two always hold the same keys.
        /// </summary>
        protected readonly Dictionary<Guid, TaskItem> _allItems = new Dictionary<Guid, TaskItem>();
        // the status last announced per task; callers may change a listed item and pass it again
        private readonly Dictionary<Guid, TaskStatus> _announced = new Dictionary<Guid, TaskStatus>();
        /// <summary>
        /// At most one pending upload per report result id; a newer job for the same id replaces
        /// the older one, and _UploadReport then skips the older one.
        /// </summary>
        private readonly Dictionary<Guid, ReportUploadJob> _reportJobs = new Dictionary<Guid, ReportUploadJob>();
        /// <summary>
        /// Access codes of jobs added through AddFileToSystemFileTransferJob; their transfer events
        /// never reach the task list.
        /// </summary>
        private readonly HashSet<Guid> _systemJobs = new HashSet<Guid>();
        /// <summary>
        /// Created on first use of _FileTransferManager; the members that read this field directly
        /// (Close, CancelTask) treat null as "no transfer manager".
        /// </summary>
        private IFileTransferManager _fileTransferManager;
        private Timer _refreshTimer;

        public event EventHandler<NewInfoEventArgs> NewInfoReady;

        public TaskManager(ClientLogics clientLogics)
        {
            ClientLogics = clientLogics;
        }

        public ClientLogics ClientLogics { get; private set; }

        public virtual bool IsAcquireSystem { get { return false; } }

        #region start, refresh, close

        /// <summary>
        /// Resumes the saved file transfer jobs and polls the task list every 5 seconds.
        /// </summary>
        public void Start()
        {
            _FileTransferManager.Start();
            if (_refreshTimer == null)
            {
                // AutoReset is false and the handler starts the timer again only after its work,
                // so a slow Refresh never overlaps the next tick.
                _refreshTimer = new Timer(5000) { AutoReset = false };
                _refreshTimer.Elapsed += (s, e) =>
                {
                    Refresh();
                    _CheckIfExamsNeedingProcessing();
                    // Close sets the field to null, so a tick still running during Close does not
                    // restart polling.
                    _refreshTimer?.Start();
                };
            }
            _refreshTimer.Start();
        }

        /// <summary>
        /// Reads the server tasks and the streamer's jobs again; a failing source is logged and
        /// the other is still read.
        /// </summary>
        public void Refresh()
        {
            try
            {
                foreach (var view in ClientLogics.GetVisibleTasksForCurrentUser(false))
                {
                    var status = (TaskStatus)view.TaskStatus;
                    // A server task has only two progress values: 1 when Completed, else 0. A task
                    // without a completion date gets DateTime.MaxValue.
                    UpdateTask(new TaskItem(view.TaskId, view.ExamId, status, view.InitiatedByUserId, status == TaskStatus.Completed ? 1 : 0, 0,
                        view.Name, view.ErrorMessage, TaskType.ServerTask, view.TaskTypeId, view.Name, view.ExamPath, view.DateInitiated,
                        view.DateCompleted ?? DateTime.MaxValue, AccessLevel.Full));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Reading the server tasks failed", ex);
            }
            // This block has its own try, so an unreachable server still leaves the streamer's
            // jobs updated.
            try
            {
                foreach (var item in _GetVisibleVolatileTasks())
                    UpdateTask(item);
            }
            catch (Exception ex)
            {
                _logger.Error("Reading the streamer's jobs failed", ex);
            }
        }

        /// <summary>
        /// Stops polling and the file transfers; clearTasks empties the list, cancelUploadReports
        /// drops the reports still waiting for their program to exit (they are not uploaded).
        /// </summary>
        public void Close(bool clearTasks, bool cancelUploadReports)
        {
            _refreshTimer?.Stop();
            _refreshTimer = null;
            // Reads the field rather than the property, so closing never creates a transfer
            // manager.
            _fileTransferManager?.Stop();
            if (cancelUploadReports)
            {
                lock (_reportJobs)
                {
                    // The same delegate that was subscribed is removed, so a program that exits
                    // later uploads nothing.
                    foreach (var job in _reportJobs.Values)
                        job.Process.Exited -= job.OnExited;
                    _reportJobs.Clear();
                }
            }
            if (clearTasks)
            {
                lock (_allItems)
                {
                    _allItems.Clear();
                    _announced.Clear();
                }
            }
        }

        public void CloseStreamerConnection()
        {
            Close();
        }

        protected virtual void _CheckIfExamsNeedingProcessing()
        {
        }

        #endregion

        #region task list

        /// <summary>
        /// Adds or replaces the task; a new task or a changed status raises NewInfoReady.
        /// </summary>
        public void UpdateTask(TaskItem item)
        {
            TaskStatus old;
            bool known;
            lock (_allItems)
            {
                // The old status comes from _announced, not from the listed item. A caller that
                // changed the listed object in place (CancelTask sets Cancelled on it) would
                // otherwise compare the item with itself and never raise the event.
                known = _announced.TryGetValue(item.TaskItemId, out old);
                _allItems[item.TaskItemId] = item;
                _announced[item.TaskItemId] = item.TaskStatus;
            }
            // The event is raised outside the lock, so handlers may call back into this manager
            // without deadlocking.
            if (!known || old != item.TaskStatus)
                NewInfoReady?.Invoke(this, new NewInfoEventArgs(null, item, item.TaskStatus, item.TaskItemId, item.ExamId, item.TaskType, item.ServerTaskTypeId));
            // the clients get the progress in percent (a task item holds 0..1)
            ClientLogics.NotifyTasksProgressChanged(new[] { new TaskInfo { ExamId = item.ExamId, Progress = item.Progress * 100 } });
        }

        /// <summary>
        /// Null for a task this manager does not know.
        /// </summary>
        public TaskStatus? GetTaskStatus(Guid taskId)
        {
            var item = _FindTask(taskId);
            return item == null ? (TaskStatus?)null : item.TaskStatus;
        }

        public TaskStatus? RefreshTaskStatus(Guid taskId)
        {
            // Runs a full synchronous poll of the server and the streamer before reading the one
            // status.
            Refresh();
            return GetTaskStatus(taskId);
        }

        /// <summary>
        /// Client-side tasks (transfers, downloads) that have not ended.
        /// </summary>
        public int ClientSideRunningTasksCount
        {
            // TaskStatus is tested as flags: any status with the Active bit set counts as running.
            get { lock (_allItems) return _allItems.Values.Count(t => t.TaskType != TaskType.ServerTask && (t.TaskStatus & TaskStatus.Active) != 0); }
        }

        public bool IsTransferringExam(Guid examId)
        {
            lock (_allItems)
                return _allItems.Values.Any(t => t.ExamId == examId && t.TaskType == TaskType.FileTransferTask && (t.TaskStatus & TaskStatus.Active) != 0);
        }

        public bool[] IsTransferringExams(Guid[] examIds)
        {
            // The result has one entry per id, in the order of examIds.
            return examIds.Select(IsTransferringExam).ToArray();
        }

        /// <summary>
        /// A server task is cancelled on the server, a file transfer job in the transfer manager, a
        /// download here, anything else in the streamer. An unknown task throws ArgumentException.
        /// </summary>
        public void CancelTask(Guid taskId)
        {
            var item = _FindTask(taskId);
            if (item == null)
                throw new ArgumentException("Unknown task " + taskId);
            // The order matters: a file transfer task the transfer manager is still working on
            // goes there before the download and streamer checks.
            if (item.TaskType == TaskType.ServerTask)
                ClientLogics.DataSource.CancelTask(taskId);
            else if (_fileTransferManager != null && _fileTransferManager.IsWorking(taskId))
                _fileTransferManager.CancelFileTransferJob(taskId);
            else if (item.IsDownload == true)
            {
                // The listed object is changed in place. UpdateTask still sees a status change,
                // because _announced holds the previous status.
                item.TaskStatus = TaskStatus.Cancelled;
                UpdateTask(item);
            }
            else
                _ExamDataStreamer.Cancel(taskId);
        }

        public void CancelAllTasksOnExam(Guid examId)
        {
            TaskItem[] items;
            // The snapshot is copied out of the lock, because CancelTask calls UpdateTask, which
            // takes the same lock and changes the dictionary.
            lock (_allItems)
                items = _allItems.Values.Where(t => t.ExamId == examId && t.TaskType != TaskType.ServerTask && (t.TaskStatus & TaskStatus.Active) != 0).ToArray();
            foreach (var item in items)
                CancelTask(item.TaskItemId);
        }

        /// <summary>
        /// A server task is run again by the server, a file transfer job is resumed.
        /// </summary>
        public void RetryTask(Guid taskId)
        {
            var item = _FindTask(taskId);
            if (item == null)
                throw new ArgumentException("Unknown task " + taskId);
            if (item.TaskType == TaskType.ServerTask)
                ClientLogics.DataSource.RetryTask(taskId);
            else
                ResumeTransferJob(taskId);
        }

        public void HideTask(Guid taskId)
        {
            var item = _FindTask(taskId);
            // Only server tasks are hidden on the server; every other kind is only dropped from
            // the local list.
            if (item != null && item.TaskType == TaskType.ServerTask)
                ClientLogics.DataSource.HideTaskForUser(taskId, ClientLogics.LoginState.LoggedInUser.UserId);
            _RemoveTasks(new[] { taskId });
        }

        public void HideAllCompletedTasks()
        {
            Guid[] ids;
            lock (_allItems)
                ids = _allItems.Values.Where(t => (t.TaskStatus & TaskStatus.Active) == 0).Select(t => t.TaskItemId).ToArray();
            // With no data source, the completed tasks are still removed locally.
            if (ClientLogics.DataSource != null)
                ClientLogics.DataSource.HideAllCompletedTasksForUser2();
            _RemoveTasks(ids);
        }

        /// <summary>
        /// Resets the streamer and forgets the client-side tasks.
        /// </summary>
        public void ResetAllTasks()
        {
            _ExamDataStreamer.ResetServiceAndClean();
            Guid[] ids;
            lock (_allItems)
                ids = _allItems.Values.Where(t => t.TaskType != TaskType.ServerTask).Select(t => t.TaskItemId).ToArray();
            _RemoveTasks(ids);
        }

        /// <summary>
        /// The streamer's jobs as tasks.
        /// </summary>
        protected virtual TaskItem[] _GetVisibleVolatileTasks()
        {
            // Each streamer job becomes a FileTransferTask with the job id as task id. It has no
            // initiating user and MinValue dates, so it is replaced on every Refresh.
            return _ExamDataStreamer.GetJobStatuses().Select(s => new TaskItem(s.JobId, s.ExamId, s.Status, Guid.Empty, s.Progress, s.BitrateMBPS,
                s.ShortDescriptionLocalized, s.DetailedDescription, TaskType.FileTransferTask, Guid.Empty, "File transfer task", string.Empty,
                DateTime.MinValue, DateTime.MinValue, AccessLevel.Unrestricted, true)).ToArray();
        }

        private TaskItem _FindTask(Guid taskId)
        {
            TaskItem item;
            lock (_allItems)
                _allItems.TryGetValue(taskId, out item);
            return item;
        }

        private void _RemoveTasks(Guid[] ids)
        {
            lock (_allItems)
            {
                foreach (var id in ids)
                {
                    _allItems.Remove(id);
                    _announced.Remove(id);
                }
            }
            // The clients are notified only when something was asked to be removed. An empty array
            // sends nothing.
            if (ids.Length > 0)
                ClientLogics.NotifyTasksHidden(ids);
        }

        #endregion

        #region exam data transfers

        public void ImportExamDataByteWise(ExamDataImportInfo info, string serverAddress, string serverIdentity)
        {
            _OnImportExamDataByteWise(info, serverAddress, serverIdentity);
        }

        protected virtual void _OnImportExamDataByteWise(ExamDataImportInfo info, string serverAddress, string serverIdentity)
        {
            _ExamDataStreamer.TransferDataByteWise(info, serverAddress, serverIdentity);
            _AddTransferTask(info);
        }

        /// <summary>
        /// Sends the recording to the recorder service at serverAddress.
        /// </summary>
        public void TransferRecording(ExamDataImportInfo info, string serverAddress, string serverIdentity)
        {
            _ExamDataStreamer.TransferData(info, serverAddress, serverIdentity);
            _AddTransferTask(info);
        }

        public virtual void SyncExamDataToServer(Guid examId)
        {
            // The base manager does not support this; it throws unless a subclass overrides it.
            throw new NotSupportedException("Only an acquisition system syncs its exams to the server");
        }

        private void _AddTransferTask(ExamDataImportInfo info)
        {
            // The access code is the task id, so later UpdateTask calls with the same id replace
            // this Pending entry at progress 0.
            UpdateTask(new TaskItem(info.AccessCode, info.ExamId, TaskStatus.Pending, info.InitiatingUserId, 0, 0, info.ExamDisplayName, null,
                TaskType.FileTransferTask, Guid.Empty, "File transfer task", info.ExamDataFileLocalPath, DateTime.UtcNow, DateTime.MaxValue,
                AccessLevel.Medium, info.AllowCancel));
        }

        #endregion

        #region file transfer jobs

        protected IFileTransferManager _FileTransferManager
        {
            get
            {
                if (_fileTransferManager == null)
                {
                    _fileTransferManager = _CreateFileTransferManager(ClientLogics.FileTransferService);
                    // Both handlers are attached once, when the manager is created, so each job
                    // event reaches _UpdateTransferJob once.
                    _fileTransferManager.JobProgressChanged += _FileTransferJobProgressChanged;
                    _fileTransferManager.JobCompleted += _FileTransferJobCompleted;
                }
                return _fileTransferManager;
            }
        }

        /// <summary>
        /// Unfinished jobs are kept in the local application data folder, so they resume after a
        /// restart.
        /// </summary>
        protected virtual IFileTransferManager _CreateFileTransferManager(IFileStream fileTransferService)
        {
            var connection = ClientLogics.LoginState.CurrentConnection;
            // Without a current connection, the manager gets Guid.Empty as its connection id.
            return new TransferManager(fileTransferService, connection == null ? Guid.Empty : connection.ConnectionId,
                Path.Combine(CommonPaths.LocalAppData, _transferJobsFileName), 0);
        }

        /// <summary>
        /// The job (created with the first file) is listed as a task.
        /// </summary>
        public void AddFileToFileTransferJob(Guid accessCode, string path, Guid fileId)
        {
            _AddFile(accessCode, path, fileId);
        }

        /// <summary>
        /// As AddFileToFileTransferJob, but the job is not listed as the user's task.
        /// </summary>
        public void AddFileToSystemFileTransferJob(Guid accessCode, string path, Guid fileId)
        {
            // Registered before the first file is added, so the job's first progress event is
            // already filtered out.
            lock (_systemJobs)
                _systemJobs.Add(accessCode);
            _AddFile(accessCode, path, fileId);
        }

        public void FinalizeTransferJob(Guid accessCode)
        {
            _FileTransferManager.FinalizeTransferJob(accessCode);
        }

        public void ResumeTransferJob(Guid accessCode)
        {
            _FileTransferManager.ResumeTransferJob(accessCode);
        }

        private void _AddFile(Guid accessCode, string path, Guid fileId)
        {
            // Checking and creating the job under one lock keeps two concurrent callers with the
            // same access code from both creating it. Adding the file needs no lock.
            lock (_FileTransferManager)
            {
                if (!_FileTransferManager.IsWorking(accessCode))
                    _FileTransferManager.CreateFileTransferJob(accessCode, Guid.Empty, FileTransferJobType.Normal, false, null, false);
            }
            _FileTransferManager.AddFileToFileTransferJob(accessCode, path, fileId);
        }

        private void _FileTransferJobProgressChanged(object sender, FileTransferJobProgressChangedEventArgs e)
        {
            // Progress events carry no exam id, so a job first seen here is listed with Guid.Empty
            // as its exam.
            _UpdateTransferJob(e.JobId, Guid.Empty, TaskStatus.Transferring, e.Progress, e.LocalizedMessage);
        }

        private void _FileTransferJobCompleted(object sender, FileTransferJobCompletedEventArgs e)
        {
            _UpdateTransferJob(e.JobId, e.ExamId, e.JobStatus, e.Progress, e.Message);
        }

        private void _UpdateTransferJob(Guid jobId, Guid examId, TaskStatus status, double progress, string message)
        {
            lock (_systemJobs)
            {
                if (_systemJobs.Contains(jobId))
                    return;
            }
            var item = _FindTask(jobId) ?? new TaskItem(jobId, examId, status, Guid.Empty, progress, 0, message, null, TaskType.FileTransferTask,
                Guid.Empty, "File transfer task", null, DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Medium);
            // The update goes through a copy, so the object already listed, and any reference a
            // caller holds to it, keeps its earlier values.
            var copy = new TaskItem(item) { TaskStatus = status, Progress = progress, TaskMessage = message };
            UpdateTask(copy);
        }

        #endregion

        #region report uploads

        /// <summary>
        /// Uploads the document at path (a report result, else a report type template) once the
        /// program editing it (processId) exits, unless its checksum is still the given one.
        /// </summary>
        public void AddReportUploadJob(string path, string checksum, Guid reportResultId, int processId, bool isReportResult)
        {
            var job = new ReportUploadJob { Path = path, Checksum = checksum, ReportResultId = reportResultId, IsReportResult = isReportResult };
            // Kept in a field so that Close can remove exactly this delegate from Exited.
            job.OnExited = (s, e) => _UploadReport(job);
            try
            {
                // GetProcessById throws ArgumentException when no process with that id is running;
                // the job then uploads at once, without ever being listed.
                job.Process = Process.GetProcessById(processId);
                job.Process.EnableRaisingEvents = true;
            }
            catch (ArgumentException)
            {
                // the program has already exited
                _UploadReport(job);
                return;
            }
            lock (_reportJobs)
                _reportJobs[reportResultId] = job;
            // The job is listed before subscribing, and HasExited is checked afterwards. A program
            // that exits between these steps is still uploaded. When both Exited and this check
            // fire, _UploadReport lets only the first one run.
            job.Process.Exited += job.OnExited;
            if (job.Process.HasExited)
                _UploadReport(job);
        }

        public bool IsReportUploading(Guid reportResultId)
        {
            lock (_reportJobs)
                return _reportJobs.ContainsKey(reportResultId);
        }

        public int OpenReportsToSendCount
        {
            get { lock (_reportJobs) return _reportJobs.Count; }
        }

        private void _UploadReport(ReportUploadJob job)
        {
            lock (_reportJobs)
            {
                ReportUploadJob listed;
                // A different listed job for the same id means a newer request replaced this one,
                // so this one does nothing.
                if (_reportJobs.TryGetValue(job.ReportResultId, out listed) && listed != job)
                    return;
                // A job with a process that is no longer listed was already uploaded, or was
                // dropped by Close. Only the immediate-exit job, which has no process, runs
                // unlisted.
                if (listed == null && job.Process != null)
                    return;
                // Removed before uploading, so a second trigger for the same job returns above. A
                // failed upload is logged and not tried again.
                _reportJobs.Remove(job.ReportResultId);
            }
            try
            {
                byte[] document = File.ReadAllBytes(job.Path);
                // An unchanged checksum means the document was not edited, so nothing is sent.
                if (Tools.GetChecksum(document) == job.Checksum)
                    return;
                if (job.IsReportResult)
                    ClientLogics.DataSource.UploadDocument(job.ReportResultId, document, Path.GetExtension(job.Path));
                else
                    ClientLogics.DataSource.UploadReportType(job.ReportResultId, document);
            }
            catch (Exception ex)
            {
                _logger.Error("Uploading report " + job.ReportResultId + " failed", ex);
            }
        }

        /// <summary>
        /// State of one waiting upload: the document to read, the checksum taken when editing
        /// began, the target id, the upload kind and the watched process.
        /// </summary>
        private class ReportUploadJob
        {
            public string Path;
            public string Checksum;
            public Guid ReportResultId;
            public bool IsReportResult;
            public Process Process;
            public EventHandler OnExited;
        }

        #endregion
    }
}
