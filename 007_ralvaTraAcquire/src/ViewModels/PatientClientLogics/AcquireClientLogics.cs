/*
 * Adapts the shared client logics to the acquisition application. The login state is an
 * AcquireLoginState built over DualPatientData2, and the client id is that state's
 * DesktopServerId. The task manager is started before it is handed back, and shutdown stops all
 * timers and then closes this instance through ClientLogicsFactory. Export checks the destination
 * path, cancels running tasks on the exam, and then either writes a local exam straight to the
 * file or asks for a remote export whose download runs as a DesktopExamExport task. When the last
 * client disconnects, the session is logged out.
 */
namespace ralvaTra.Acquire.ViewModels.PatientClientLogics {
    using System;
    using System.IO;
    using System.ServiceModel;

    using ralvaTra.Acquire.ViewModels.Logics;
    using ralvaTra.Patient.Client.Logics;
    using ralvaTra.Patient.Desktop.Logics;
    using ralvaTra.Signum.Data;

    public class AcquireClientLogics : ClientLogics {
        public AcquireClientLogics() : base(true) {
        }

        protected override int _ShutdownCountdownSeconds => 10;

        protected override LoginState _CreateLoginState()
            => new AcquireLoginState(new DualPatientData2(this));

        /// <summary>
        /// Relies on LoginState being the AcquireLoginState made by _CreateLoginState; any other
        /// type makes the `as` cast yield null.
        /// </summary>
        protected override Guid _GetClientId()
            => (LoginState as AcquireLoginState).DesktopServerId;

        protected override TaskManager _CreateTaskManager() {
            // The manager is started here, so whoever asks for it gets one that is already
            // running.
            TaskManager tm = new AcquireTaskManager(this);
            tm.Start();
            return tm;
        }

        protected override void _ExecuteShutdown() {
            _StopAllTimers();
            ClientLogicsFactory.CloseInstance(this);
        }

        public override void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId) {
            try {
                // A bare root such as "C:\" has itself as its path root, and an existing directory
                // has no file name, so both are rejected.
                if (Path.GetPathRoot(destLocation) == destLocation || Directory.Exists(destLocation)) {
                    throw new ArgumentException(@"A file name must be specified");
                }

                // Any old file at the destination is deleted first, so the export never mixes with
                // an earlier file.
                if (File.Exists(destLocation)) {
                    File.Delete(destLocation);
                }

                try {
                    // A failure to cancel is only logged, so the export still goes ahead.
                    TaskManager.CancelAllTasksOnExam(examId);
                } catch (Exception ex) {
                    _logger.Error(ex);
                }

                Guid taskId;
                var  connection = LoginState.CurrentConnection;
                // Local exams are written straight to destLocation by ExportExam2. Remote exams
                // use ExportExam, which gets no destination and returns a source that is
                // downloaded later. accessCode is declared in the first branch and is in scope for
                // both.
                var  isLocal    = DataSource.IsLocal(examId);
                var  source      = isLocal
                               ? DataSource.ExportExam2(examId, destLocation, password, includeVideo, includeAttachments, anonimize,
                                                        fileformatId, out taskId, out var accessCode)
                               : DataSource.ExportExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId,
                                                       out accessCode);

                // For connections whose identity is not "desktop" (case ignored), the remote
                // source is routed through the default export connection.
                if (!isLocal && !connection.Identity.Equals("desktop", StringComparison.OrdinalIgnoreCase)) {
                    source = SignumPorts.GetDefaultExportConnection(connection, source);
                }

                if (!isLocal) {
                    // Unzips unless the destination extension is the FENVEZA zip format, which is kept
                    // as downloaded.
                    var exportTask = _CreateExamExport(examId, destLocation,
                                                       !Patient.Data.FixedFileformats.IsFenmerioFENVEZAZip(Path.GetExtension(destLocation)),
                                                       taskId, source);
                    // An empty access code means there is nothing to release. Otherwise access is
                    // released once the download task finishes, and the null check covers
                    // DataSource being gone by then.
                    if (accessCode != Guid.Empty) {
                        exportTask.Finished += () => DataSource?.ReleaseAccess(accessCode);
                    }
                }
            } catch (Exception ex) {
                // Every failure, including the path ArgumentException, reaches the caller as a
                // FaultException that carries only the message text.
                throw new FaultException(ex.Message);
            }
        }

        protected override ExamExport _CreateExamExport(Guid examId, string destLocation, bool unzip,
            Guid taskId, string source, bool selfExtract = false) =>
            new DesktopExamExport(this, examId, taskId, source, destLocation, unzip);


        /// <summary>
        /// Stores the exam id on the login state under CheckPrivilegesForExamID.
        /// </summary>
        public override void NotifyRecordingExamId(Guid examId) {
            ((LoginState as AcquireLoginState).CheckPrivilegesForExamID) = examId;
        }

        protected override void _OnLastClientDisconnected() {
            base._OnLastClientDisconnected();
            // Runs after the base handling, so the session is logged out once no clients remain.
            Logout(true, true);
        }

        private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(AcquireClientLogics));
    }

    /// <summary>
    /// The factory's only job is to hand out AcquireClientLogics instances.
    /// </summary>
    public class AcquireClientLogicsFactory : ClientLogicsFactory {
        protected override ClientLogics _CreateClientLogicsInstance() {
            return new AcquireClientLogics();
        }
    }
}
