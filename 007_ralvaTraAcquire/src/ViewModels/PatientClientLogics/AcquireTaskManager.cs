/*
 * Extends the desktop task manager for an acquisition station that may be logged in to a local
 * desktop store and a remote server at once (the dual connection in the login state). The streamer
 * and file-transfer manager are picked from that login state. SyncExamDataToServer either exports
 * an exam to one archive or, when disk space is short, sends the recorded directory as is, then
 * starts a byte-wise import over the remote connection. When an export job id comes back, a nested
 * timer-driven watcher polls that job and cancels the exam's other tasks once it ends.
 * CheckAutomaticTransferOfExams scans recorded exams and syncs at most one per call, and the task
 * list merges local tasks with the remote streamer's jobs.
 */
using TaskType = Toolbox.Utils.Interfaces.TaskType;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Branding;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
    internal class AcquireTaskManager : DesktopTaskManager
    {
        public AcquireTaskManager(AcquireClientLogics clientLogics)
            : base(clientLogics as ralvaTra.Patient.Client.Logics.ClientLogics)
        {
        }

        /// <summary>
        /// The choice is made on first access and cached in _examDataStreamer, so while that field
        /// stays set, later login-state changes do not switch streamers.
        /// </summary>
        protected override IExamDataStreamer _ExamDataStreamer
        {
            get
            {
                if (_examDataStreamer == null)
                {
                    // Short-circuiting means the AcquireLoginState cast only runs when logged in.
                    // A logged-in state of another type would throw InvalidCastException here.
                    // When not logged in, or on a dual connection, the remote streamer is used.
                    if (!ClientLogics.LoginState.IsLoggedIn || ((AcquireLoginState)ClientLogics.LoginState).IsDualConnection)
                    {
                        _examDataStreamer = _RemoteStreamer;
                    }
                    else
                    {
                        _examDataStreamer = base._DesktopStreamer;
                    }
                }

                return _examDataStreamer;
            }
        }

        /// <summary>
        /// On a dual connection the passed-in service is ignored and the login state's own
        /// FileTransfer endpoint is handed to the base instead.
        /// </summary>
        protected override IFileTransferManager _CreateFileTransferManager(IFileStream fileTransferService)
        {
            if (((AcquireLoginState)ClientLogics.LoginState).IsDualConnection)
            {
                return base._CreateFileTransferManager((ClientLogics.LoginState as AcquireLoginState).FileTransfer);
            }
            else
            {
                return base._CreateFileTransferManager(fileTransferService);
            }
        }

        /// <summary>
        /// Lists every file in the directory holding path, except files whose extension is exactly
        /// ".ready" (a case-sensitive compare). Each entry is tagged with the extension of path
        /// itself, not of that file. Example: path D:\rec\a.xyz in a folder with a.xyz, a.idx and
        /// a.ready gives two entries, both tagged ".xyz".
        /// </summary>
        private ImportFileInfo[] _GetImportFilesInfos(string path)
        {
            List<ImportFileInfo> ret = new List<ImportFileInfo>();
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path)))
            {
                if (Path.GetExtension(file).Equals(".ready") == false)
                {
                    ret.Add(new ImportFileInfo(file, new string[] { Path.GetExtension(path) }));
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Requires LoginState.PatientData to be a DualPatientData. The exam must belong to the
        /// local server, or InvalidOperationException is thrown before anything is prepared or
        /// sent.
        /// </summary>
        public override void SyncExamDataToServer(Guid examId)
        {
            _logger.Info($"SyncExamDataToServer: ExamId={examId}");
            Guid serverJobId = Guid.Empty;
            Guid clientJobid;

            IPatientData localPatientData = ((DualPatientData)ClientLogics.LoginState.PatientData).DesktopPatientData;
            Guid localServerId = localPatientData.GetServerInfo().ServerId;
            var exam = localPatientData.GetExam(examId);

            if (exam.ServerId != localServerId)
            {
                throw new InvalidOperationException("Exam's server id does not match the local server id");
            }

            // Full exam export to .keegz -> Import keegz
            ralvaTra.Patient.Data.IConnection conn = ((AcquireLoginState)ClientLogics.LoginState).RemoteConnection;
            if (conn == null)
            {
                throw new NullReferenceException("RemoteConnection is null");
            }

            string address = null;
            string identity = null;

            // The endpoint address comes from the remote connection's scheme, host and port. When
            // the connection carries no identity, the server certificate thumbprint is used as the
            // identity instead.
            address = new BindingsFactory(conn.ConnectionScheme, true, false).CreateFileTransferEndpointUri(conn.Port, conn.Host).ToString();
            identity = conn.Identity;
            if (string.IsNullOrEmpty(identity))
            {
                identity = conn.ServerCertificateThumbprint;
            }

            // Called before the transfer mode is chosen, so it runs for both the raw and the
            // export path.
            ClientLogics.DataSource.PrepareSyncExamDataToRemoteServer(examId);

            string keegzPath;
            ExamDataImportInfo info;

            // Determine if we need to export. We need to compress if there's not enough space for the keegz file
            long examSize = localPatientData.GetExportExamSize(examId, true);
            // A failed free-space query also returns false, so it falls back to the raw transfer.
            // In that mode the recorded files are kept after success and the import does not wait
            // for the recorder. serverJobId stays Guid.Empty, so no watcher is started.
            if (!_CheckDiskSpaceForExport(examSize, exam.RecordedPath)) {
                _logger.Info("No diskspace to export to keegz, transferring as is");
                keegzPath = exam.RecordedPath;
                info = new ExamDataImportInfo(conn.ServerCertificateThumbprint, examId, _GetImportFilesInfos(keegzPath), true)
                {
                    DoThreadedStreaming = true,
                    DeleteSourceFilesOnSuccess = false,
                    WaitForRecorder = false,
                    ConnectionId = conn.ConnectionId
                };
            } else {
                // Only this branch fills serverJobId. The exported archive is the single import
                // file and is deleted after a successful import. clientJobid is not read
                // afterwards.
                keegzPath = ClientLogics.DataSource.ExportExam(examId, null, true, true, false, FixedFileformats.kFENVEZA, out serverJobId, out clientJobid);
                info = new ExamDataImportInfo(conn.ServerCertificateThumbprint, examId, new ImportFileInfo[] { new ImportFileInfo(keegzPath, new string[] { Path.GetExtension(keegzPath) }) }, true)
                {
                    DoThreadedStreaming = true,
                    DeleteSourceFilesOnSuccess = true,
                    WaitForRecorder = true,
                    ConnectionId = conn.ConnectionId
                };
            }

            // The access code from InitiateExamDataImport must be on info before
            // ImportExamDataByteWise runs. new Version throws if the server returns a version
            // string it cannot parse.
            info.AccessCode = ClientLogics.DataSource.InitiateExamDataImport(info);
            info.ServerVersion = new Version(ClientLogics.DataSource.GetServerVersion());
            ClientLogics.TaskManager.ImportExamDataByteWise(info, address, identity);

            if (serverJobId != Guid.Empty)
            {
                // The watcher is not stored here; its constructor starts its own one-second timer,
                // which does the rest.
                new ExamExportTransferManager(serverJobId, examId, this);
            }
        }

        /// <summary>
        /// Polls one export task through the given task manager and decides whether to cancel the
        /// exam's remaining tasks.
        /// </summary>
        internal class ExamExportTransferManager
        {
            protected static ILog _logger = LogManager.GetLogger(typeof(ExamExportTransferManager));
            private Guid _taskId;
            private Guid _examId;
            private ralvaTra.Patient.Client.Logics.TaskManager _taskManager;
            private System.Timers.Timer _timer;
            internal ExamExportTransferManager(Guid taskid, Guid examId, ralvaTra.Patient.Client.Logics.TaskManager taskmanager)
            {
                _examId = examId;
                _taskId = taskid;
                _taskManager = taskmanager;

                _timer = new System.Timers.Timer();
                // With AutoReset off, each tick fires once and the handler restarts the timer
                // explicitly, so two polls never overlap.
                _timer.AutoReset = false;
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                _timer.Interval = 1000;
                _timer.Start();
            }

            void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                try
                {
                    // A null status means the task manager has no information on the task yet.
                    TaskStatus? status = _taskManager.GetTaskStatus(_taskId);

                    // Don't have info yet...
                    if(status.HasValue == false)
                    {
                        _timer.Start(); // Restart the timer in 1 second
                        return;
                    }

                    // Status info is ready
                    // ... and we're done exporting: cancel the other transfers on the exam. Then dispose
                    if (status.Value == TaskStatus.Cancelled || status.Value == TaskStatus.Completed || status.Value == TaskStatus.Failed)
                    {
                        _taskManager.CancelAllTasksOnExam(_examId);
                        _timer.Dispose();
                    }
                    // ... or transfer is in progress: leave the other transfers alone. Then dispose
                    else if(status.Value == TaskStatus.InProgress)
                    {
                        _timer.Dispose();
                    }
                    // ... want to check again later? Restart the timer
                    else
                    {
                        _timer.Start();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the timer is neither restarted nor disposed, so
                    // polling stops after a failed poll.
                    _logger.Error(ex);
                }
            }

            private void _taskManager_NewInfoReady(object sender, NewInfoEventArgs e)
            {
                if (e.TaskId != _taskId)
                {
                    return;
                }
                
                // Only remove subscription and cancel the exam's transfers on these specific statuses
                if (e.TaskStatus == TaskStatus.Cancelled || e.TaskStatus == TaskStatus.Completed || e.TaskStatus == TaskStatus.Failed)
                {
                    _taskManager.NewInfoReady -= _taskManager_NewInfoReady;
                    _taskManager.CancelAllTasksOnExam(_examId);
                }
                if(e.TaskStatus == TaskStatus.InProgress)
                {
                    _taskManager.NewInfoReady -= _taskManager_NewInfoReady;
                }
            }
        }

        /// <summary>
        /// Asks for free space on the volume of the recorded file's directory and returns false if
        /// the query fails. The export size must be strictly smaller than the free bytes. Example:
        /// 5 GB with 8 GB free gives true; 8 GB with 8 GB free gives false. A negative size cast to
        /// ulong becomes huge and also gives false.
        /// </summary>
        private bool _CheckDiskSpaceForExport(long examSize, string recordedPath)
        {
            ulong freeBytes, totalBytes, totalFreeBytes;
            if(Tools.GetDiskFreeSpaceEx(Path.GetDirectoryName(recordedPath), out freeBytes, out totalBytes, out totalFreeBytes) == false)
            {
                return false;
            }
            return (ulong)examSize < freeBytes;
        }

        /// <summary>
        /// With DoNotImportExamData set, the data goes straight through the desktop streamer, and a
        /// FileTransfer task is recorded at once from the job's status. It is stamped now, with no
        /// end time (DateTime.MaxValue) and medium access. Every other import goes to the base.
        /// </summary>
        protected override void _OnImportExamDataByteWise(ExamDataImportInfo info, string serverAddress, string serverIdentity)
        {
            if (info.ImportBehavior.HasFlag(ImportBehavior.DoNotImportExamData))
            {
                base._DesktopStreamer.TransferDataByteWise(info, serverAddress, serverIdentity);
                var status = base._DesktopStreamer.GetJobStatus(info.AccessCode);

                UpdateTask(new TaskItem(info.AccessCode, info.ExamId, status.Status, info.InitiatingUserId, status.Progress,
                    status.BitrateMBPS, status.ShortDescriptionLocalized, status.DetailedDescription,
                    TaskType.FileTransfer, Guid.Empty, "File transfer task", info.ExamDataFileLocalPath, DateTime.UtcNow,
                    DateTime.MaxValue, AccessLevel.Medium, info.AllowCancel));
            }
            else
            {
                base._OnImportExamDataByteWise(info, serverAddress, serverIdentity);
            }
        }

        /// <summary>
        /// Starts from the base list and appends one FileTransfer item per remote job, with empty
        /// paths, DateTime.MinValue times, unrestricted access and cancel allowed. If the remote
        /// query throws, the error is logged and only the base tasks are returned.
        /// </summary>
        protected override TaskItem[] _GetVisibleVolatileTasks()
        {
            List<TaskItem> t = new List<TaskItem>(base._GetVisibleVolatileTasks());

            try
            {
                var allTasks = _RemoteStreamer.GetJobStatuses();
                t.AddRange(allTasks.Select(s => new TaskItem(s.JobId, s.ExamId, s.Status, Guid.Empty, s.Progress, s.Bitrate, s.ShortDescriptionLocalized,
                    s.DetailedDescription, TaskType.FileTransfer, Guid.Empty, "File transfer task", string.Empty, DateTime.MinValue, DateTime.MinValue, AccessLevel.Unrestricted, true)));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return t.ToArray();
        }

        public override bool IsAcquireSystem { get { return true; } }
        /// <summary>
        /// Does nothing unless the login state is an AcquireLoginState. The verify-and-delete sync
        /// is triggered before automatic transfer, and any failure of either is logged, not
        /// rethrown.
        /// </summary>
        protected override void _CheckIfExamsNeedingProcessing()
        {
            try
            {
                AcquireLoginState loginState = ClientLogics.LoginState as AcquireLoginState;
                if (loginState == null)
                {
                    return;
                }
                loginState.TriggerSyncIfExamsNeedingVerifyAndDelete();
                CheckAutomaticTransferOfExams();
            }
            catch (Exception e)
            {
                _logger.Error("_CheckIfExamsNeedingVerifyAndDelete failed.", e);
            }
        }

        /// <summary>
        /// Runs only when logged in on a dual connection, with DualPatientData that has remote
        /// data. isEnabled depends only on whether the parameter value is non-null, not on what it
        /// holds.
        /// </summary>
        public void CheckAutomaticTransferOfExams()
        {
            try
            {
                AcquireLoginState loginState = ClientLogics.LoginState as AcquireLoginState;
                if (loginState == null)
                {
                    return;
                }
                if (ClientLogics.LoginState.IsLoggedIn == false || loginState.IsDualConnection == false)
                {
                    return;
                }
                var dualPatientData = loginState.PatientData as DualPatientData;
                if (dualPatientData == null || dualPatientData.RemotePatientData == null)
                {
                    return;
                }

                bool isEnabled = ClientLogics.DataSource.GetParameterValue(Parameters.AutomaticTransferOfflineExams) != null;
                
                // With both bounds set to Recorded, only exams in exactly that workflow state are
                // returned.
                var filter = new ExamFilter();
                filter.FixedWorkflowStateIdFrom = FixedWorkflowStates.Recorded;
                filter.FixedWorkflowStateIdTo = FixedWorkflowStates.Recorded;

                string keegExt = Branding.BrandHelper.GetBrand().GetFENVEZAFileExtension();

                foreach (var examPatient in ClientLogics.DataSource.FindExams(filter))
                {
                    try
                    {
                        var flags = dualPatientData.DesktopPatientData.GetExamAcquireFlags(examPatient.ExamId);
                        // An exam auto-rejected earlier is skipped only while automatic transfer
                        // is off. Turning the parameter on makes it eligible again.
                        if (flags.HasFlag(ExamAcquireFlags.AutoRejectedRemoteCopy) && isEnabled == false)
                        {
                            continue;
                        }

                        // The exam is looked up on the remote side. An exam unknown there, one
                        // that already has a remote Path, or one recorded in Modality mode is
                        // never transferred.
                        Exam exam = dualPatientData.RemotePatientData.GetExam(examPatient.ExamId);
                        if (exam == null)
                        {
                            continue;
                        }
                        RecordingModes mode = exam.RecordingMode.HasValue ? (RecordingModes)exam.RecordingMode.Value : RecordingModes.FENVEZA;
                        if (exam.Path != null || mode == RecordingModes.Modality)
                        {
                            continue;
                        }

                        if (IsTransferringExam(exam.ExamId))
                        {
                            continue;
                        }

                        // Skips exams that already have a local export task among the known task
                        // items, so a running export is not started twice.
                        if (_allItems.Values.Where(t => t.ExamId == exam.ExamId && t.ServerTaskTypeId == FixedTaskTypes.ExportLocal).Count() > 0)
                        {
                            continue;
                        }
                        // If OnlineTransfer set, transfer directly instead of opening file
                        if (isEnabled == false)
                        {
                            // With automatic transfer off, this branch only records the file's
                            // OnlineTransfer choice in the local acquire flags and never
                            // transfers. Example: flags None and OnlineTransfer false give
                            // AutoRejectedRemoteCopy, so later scans skip the exam at the flag
                            // check above.
                            if (exam?.RecordedPath == null)
                            {
                                continue;
                            }

                            // Only the brand's FENVEZA format can be opened here to read the transfer
                            // setting.
                            if (keegExt != Path.GetExtension(exam.RecordedPath).ToLower())
                            {
                                continue;
                            }

                            using (var da = new SignumDataAccess())
                            {
                                da.Open(Guid.Empty, exam.RecordedPath, true);
                                Patient.Extensions.ExamInfo info = da.ReadInfo(Patient.Extensions.ExtensionInfoTypes.ExamInfo, Guid.Empty) as Patient.Extensions.ExamInfo;
                                if (info == null)
                                {
                                    // continue inside the using block still disposes the data
                                    // access object.
                                    continue;
                                }
                                if (!info.OnlineTransfer.HasValue || info.OnlineTransfer.Value == false)
                                {
                                    flags &= ~ExamAcquireFlags.UserRejectedRemoteCopy;
                                    flags |= ExamAcquireFlags.AutoRejectedRemoteCopy;
                                    dualPatientData.DesktopPatientData.SetExamAcquireFlags(exam.ExamId, flags);
                                }
                                else
                                {
                                    flags &= ~ExamAcquireFlags.AutoRejectedRemoteCopy;
                                    flags |= ExamAcquireFlags.UserRejectedRemoteCopy;
                                    dualPatientData.DesktopPatientData.SetExamAcquireFlags(exam.ExamId, flags);
                                }
                                continue;
                            }
                        }
                        
                        // A successful sync ends the scan. If this exam throws, the error is
                        // logged and the loop moves on to the next exam.
                        SyncExamDataToServer(examPatient.ExamId);

                        // Only 1 at a time
                        break;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Failed transfering exam with Id = " + examPatient.ExamId.ToString());
                        _logger.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in automatic transfer of exams", ex);
            }
        }
    }
}
