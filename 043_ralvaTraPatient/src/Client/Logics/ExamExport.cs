/*
 * Waits for an export task on the server to finish, then downloads the exported file and tracks
 * the download as its own client-side task in ClientLogics.TaskManager. Completion can be noticed
 * in three ways: a NewInfoReady event, a five-second status poll, or a final status refresh when
 * the timeout fires. A flag under a lock lets only the first of these start the download.
 * WebClient then reports progress and completion on its own threads, and both handlers lock _task.
 * When unzip is set, the archive is extracted before the task is marked complete. Finished is
 * raised after the final task update.
 */
namespace ralvaTra.Patient.Client.Logics
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Timers;
    using Branding;
    using Data;
    using Extensions;
    using log4net;
    using Signum.FileFormats.ZippedSignum;
    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;
    using TaskType = Toolbox.Utils.Interfaces.TaskType;

    public class ExamExport
    {
        private readonly ClientLogics _clientLogics;
        private WebClient _webClient;
        /// <summary>
        /// _serverTaskCompleted is set once, under this lock. After that, _TaskCompleted does
        /// nothing more and the timeout handler returns at once.
        /// </summary>
        private readonly object _serverTaskCompletedLock = new object();
        private bool _serverTaskCompleted;
        protected ILog                    _logger = LogManager.GetLogger(typeof(ExamExport));
        protected Guid                    _taskId;
        protected Guid                    _examId;
        protected Guid                    _userId;
        protected string                  _source;
        protected string                  _dest;
        protected bool                    _unzip;
        protected bool                    _selfExtract;
        protected TaskItem                _task;
        /// <summary>
        /// Both timers are created only when the server task was not already complete. Otherwise
        /// they stay null, which is why _TaskCompleted uses ?. on them.
        /// </summary>
        protected Timer                   _timeoutTImer;
        protected Timer                   _refreshTimer;

        public event Action Finished;

        public ExamExport(ClientLogics clientLogics, Guid examId, Guid taskId, string source, string destination, bool unzip = false, double? timeoutMs = null, bool selfExtract = false)
        {
            _clientLogics = clientLogics;
            _examId = examId;
            _taskId = taskId;
            _source = source;
            _dest = destination;
            _unzip = unzip;
            _selfExtract = selfExtract;
            _userId = Guid.Empty;
            if (clientLogics?.LoginState?.LoggedInUser != null)
            {
                _userId = clientLogics.LoginState.LoggedInUser.UserId;
            }

            // An existing destination file is removed first. This happens even if the constructor
            // then throws because the server task failed.
            if (File.Exists(_dest))
            {
                _logger.Debug($"Destination already exists. Deleting file: {_dest}");
                File.Delete(_dest);
            }

            var taskStatus = ClientLogics.TaskManager.GetTaskStatus(taskId);
            if (taskStatus == TaskStatus.CompletedWithErrors)
            {
                throw new Exception("The export task failed on the server");
            }

            // The download task is registered before either branch, so _task exists by the time
            // _TaskCompleted or the timer handlers read it.
            _CreateDownloadTask();

            if (taskStatus == TaskStatus.Complete)
            {
                _TaskCompleted();
            }
            else
            {
                ClientLogics.TaskManager.NewInfoReady += _NewInfoReady;
                // With AutoReset false, each poll fires only once, 5000 ms after it was started.
                // The handler restarts the timer only while the server status is still not final,
                // so polls never overlap.
                _refreshTimer = new Timer { AutoReset = false, Enabled = true, Interval = TimeSpan.FromSeconds(5).TotalMilliseconds };
                _refreshTimer.Elapsed += _refreshTimer_Elapsed;
                // The default timeout is 240 minutes, which is 14,400,000 ms.
                _timeoutTImer = new Timer { AutoReset = false, Enabled = true, Interval = timeoutMs ?? TimeSpan.FromMinutes(240).TotalMilliseconds };
                _timeoutTImer.Elapsed += _OnTimeoutElapsed;
            }
        }

        private void _refreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _refreshTimer.Stop();
                var taskStatus = ClientLogics.TaskManager.GetTaskStatus(_taskId);
                // A null status means the task manager has no information on the server task. The
                // download task is cancelled and both timers stop, so only a NewInfoReady event
                // can still lead to a download.
                if (taskStatus == null)
                {
                    ClientLogics.TaskManager.CancelTask(_task.TaskItemId);
                    _timeoutTImer.Stop();
                    _refreshTimer.Stop();
                    return;
                }

                // A failed or aborted server task also cancels the client download task and ends
                // polling.
                if (taskStatus == TaskStatus.CompletedWithErrors ||
                    taskStatus == TaskStatus.AbortedByServer ||
                    taskStatus == TaskStatus.AbortedByClient)
                {
                    ClientLogics.TaskManager.CancelTask(_task.TaskItemId);
                    _timeoutTImer.Stop();
                    _refreshTimer.Stop();
                    return;
                }

                if (taskStatus == TaskStatus.Complete)
                {
                    _TaskCompleted();
                    return;
                }

                // This point is reached only for a status that is not final, so polling continues.
                _refreshTimer.Start();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void _OnTimeoutElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            lock (_serverTaskCompletedLock)
            {
                // If the download has already started, the timeout has nothing left to do.
                if (_serverTaskCompleted)
                {
                    return;
                }
            }

            try
            {
                _logger.Info("Timed out waiting for export task to complete on server");
                _refreshTimer.Stop();
                var taskStatus = ClientLogics.TaskManager.RefreshTaskStatus(_taskId);
                if (taskStatus == null)
                {
                    _logger.Info("Task manager has no status information for the task");
                    return;
                }

                _logger.Info($"New export task status after refresh = {taskStatus}");
                // The refreshed status is passed through _NewInfoReady as if an event had arrived.
                // Only Complete starts the download, and any other status just leaves polling
                // stopped.
                _NewInfoReady(this, new NewInfoEventArgs(null, null, taskStatus.Value, _taskId, _examId, TaskType.Export, Guid.Empty));
            }
            catch (Exception e)
            {
                _logger.Error("Error after exam export timeout", e);
            }
        }

        public ClientLogics ClientLogics => _clientLogics;

        /// <summary>
        /// Registers a Pending task with a fresh id of its own, separate from the server task id
        /// _taskId, named after the destination file name and marked as a download.
        /// </summary>
        protected virtual void _CreateDownloadTask()
        {
            _task = new TaskItem(Guid.NewGuid(), _examId, TaskStatus.Pending, _userId, 0, 0, "Downloading exam to " + Path.GetFileName(_dest), null, TaskType.Export, Guid.Empty, "Export", _dest, DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Full, true, null, null)
            {
                IsDownload = true
            };
            _logger.Info($"Download task created. TaskID: {_task.TaskItemId}, ExamId: {_examId}, Dest: {_dest}");
            ClientLogics.TaskManager.UpdateTask(_task);
        }

        private void _NewInfoReady(object sender, NewInfoEventArgs e)
        {
            // Events for other tasks or with other statuses are ignored. The handler unsubscribes
            // before starting the download so it cannot trigger a second time.
            if (e.TaskStatus == TaskStatus.Complete && e.TaskId == _taskId)
            {
                ClientLogics.TaskManager.NewInfoReady -= _NewInfoReady;
                _TaskCompleted();
            }
        }

        private void _TaskCompleted()
        {
            // The flag is checked and set inside the lock, but the download starts outside it.
            // This means _OnTaskCompleted runs at most once even when the event, the poll and the
            // timeout race.
            lock (_serverTaskCompletedLock)
            {
                if (_serverTaskCompleted)
                {
                    return;
                }

                _serverTaskCompleted = true;
            }
            _timeoutTImer?.Stop();
            _refreshTimer?.Stop();
            try
            {
                _OnTaskCompleted();
            }
            catch (Exception e)
            {
                // Callers are timer or event threads, so errors are logged rather than thrown.
                _logger.Error(e);
            }
        }

        protected virtual void _OnTaskCompleted()
        {
            _DowloadExportedFile();
        }

        protected virtual void _DowloadExportedFile()
        {
            _logger.Info($"Initiating file download. Source: {_source}, Dest: {_dest}");

            // DownloadFileAsync returns immediately. The outcome arrives in
            // _DownloadFileCompleted, which also disposes this client.
            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += _DownloadProgressChanged;
            _webClient.DownloadFileCompleted += _DownloadFileCompleted;
            var uri = new Uri(_source);

            if (_unzip)
            {
                // Path.ChangeExtension swaps the destination's extension for the brand's archive
                // extension, so a download to a\exam.ext goes to a\exam plus that extension.
                // _DownloadFileCompleted rebuilds the same path and must stay in step with this
                // one.
                string tempFile = Path.ChangeExtension(_dest, BrandHelper.GetBrand().GetFENVEZAZipFileExtension());
                _webClient.DownloadFileAsync(uri, tempFile);
            }
            else
            {
                _webClient.DownloadFileAsync(uri, _dest);
            }
        }

        private void _DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                string received = _unzip ? Path.ChangeExtension(_dest, BrandHelper.GetBrand().GetFENVEZAZipFileExtension()) : _dest;
                // WebClient posts its progress and completion reports to the thread pool, so they
                // may run in either order; the lock and the file's length keep the result final.
                lock (_task)
                {
                    _task.DateCompleted = DateTime.UtcNow;
                    // A download that received no bytes counts as failed even without an error, for
                    // example when the body was empty.
                    if (e.Error == null && File.Exists(received) && new FileInfo(received).Length > 0)
                    {
                        try
                        {
                            // With unzip on, the recording is extracted to _dest before the task
                            // is reported complete, and then the archive is removed.
                            if (_unzip)
                            {
                                // StaticInfo.xml is read from the archive without a password to
                                // learn the recording's file name. That entry is then extracted
                                // with ZippedExamInfoProvider.Password into a new file at _dest.
                                ZippedSignumStaticInfo staticInf = Tools.DataContractDeserialize<ZippedSignumStaticInfo>(Zipper.Unzip(received, null, "StaticInfo.xml"));
                                using (var file = File.Create(_dest))
                                {
                                    Zipper.Unzip(received, ZippedExamInfoProvider.Password, staticInf.FENVEZAFileName, file);
                                }

                                // The archive is deleted only after extraction succeeds. If an
                                // exception occurs during extraction, it is left in place.
                                File.Delete(received);
                            }
                            // Progress is a fraction, so 1 means fully downloaded.
                            _task.Progress = 1;
                            _task.TaskStatus = TaskStatus.Complete;
                            _task.TaskMessage = $"Downloading exam to {Path.GetFileName(_dest)} completed successfully on {_task.DateCompleted:d} at {_task.DateCompleted:t}";
                            _logger.Info($"File download completed. Source: {_source}, Dest: {_dest}");
                        }
                        catch (Exception unzipEx)
                        {
                            _logger.Error(unzipEx);
                            // An extraction failure marks the task failed and stores the exception
                            // message as its info text.
                            _task.TaskStatus = TaskStatus.CompletedWithErrors;
                            _task.TaskMessage = $"Downloading exam to {Path.GetFileName(_dest)} failed on {_task.DateCompleted:d} at {_task.DateCompleted:t}";
                            _task.TaskInfoString = unzipEx.Message;
                        }
                    }
                    else
                    {
                        _task.TaskStatus = TaskStatus.CompletedWithErrors;
                        _task.TaskMessage = $"Downloading exam to {Path.GetFileName(_dest)} failed on {_task.DateCompleted:d} at {_task.DateCompleted:t}";
                        // The info text is the error message, followed by ": " and the inner
                        // exception's message when there is one. Only WebException failures are
                        // also logged as warnings.
                        if (e.Error != null)
                        {
                            _task.TaskInfoString = e.Error.Message;
                            if (e.Error.InnerException != null)
                            {
                                _task.TaskInfoString += $": {e.Error.InnerException.Message}";
                            }

                            if (e.Error is WebException ex)
                            {
                                _logger.Warn($"Downloading failed. Source: {_source}", ex);
                            }
                        }
                        else
                        {
                            _task.TaskInfoString = "Unknown error... Please try again.";
                        }
                    }

                    // One UpdateTask call publishes either outcome, while still inside the lock,
                    // so a late progress report cannot slip in before it.
                    ClientLogics.TaskManager.UpdateTask(_task);
                }
                // The client is disposed and Finished is raised after both success and failure. If
                // an exception occurs earlier in this handler, for example in UpdateTask, both
                // steps are skipped and the error is only logged.
                _webClient.Dispose();
                Finished?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void _DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                lock (_task)
                {
                    // A report that runs after the completion leaves the final status as it is.
                    if (_task.TaskStatus == TaskStatus.Complete || _task.TaskStatus == TaskStatus.CompletedWithErrors)
                        return;
                    // For example, 5,000,000 bytes received of 20,000,000 gives a Progress of
                    // 0.25.
                    _task.Progress = (double)e.BytesReceived / e.TotalBytesToReceive;
                    // The bitrate is bytes per second since the task's DateStarted. For example,
                    // 10,000,000 bytes after 4 seconds gives 2,500,000.
                    _task.TaskBitrate = e.BytesReceived / (DateTime.UtcNow - _task.DateStarted).TotalSeconds;
                    // Each progress report moves the task to RunningOnClient and publishes it,
                    // unless a final status was already set.
                    _task.TaskStatus = TaskStatus.RunningOnClient;
                    ClientLogics.TaskManager.UpdateTask(_task);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
