/*
 * Runs one recording session on an external recorder application for a single exam. First it locks
 * the exam and moves it into the Recording workflow state, launches the recorder with an exit
 * callback and blocks logout. A background worker then pushes patient and exam details to the
 * recorder and polls it every half second, following mode changes and recording file splits,
 * copying edits made on the recorder back into the database and attempting online import. The exit
 * callback only cancels the shared _cancellation source, which every wait loop and the main loop
 * check. When the worker ends for any reason, its finally block unblocks logout, raises
 * Nic1LogicsFinished and may start a transfer progress app.
 */
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Logics;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using ralvaTra.Patient.Client.Logics;

namespace ralvaTra.Patient.ViewModels
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// Record on Nicolet One recorder for a specified Exam
    /// </summary>
    internal class Nic1RecorderLogics
    {
        /// <summary>
        /// A CancellationTokenSource for the thread that posts data to the Recorder.
        /// </summary>
        protected CancellationTokenSource _cancellation;

        /// <summary>
        /// Source for every patient, visit and exam read and write in this class. It is set only by
        /// the constructor and is never null afterwards.
        /// </summary>
        protected IPatientData _PatientDataSource { get; private set; }

        /// <summary>
        /// Shared state manager, used here for the Acquire check, workflow state definitions, the
        /// logged-in user, error reporting (Error) and refresh hints to the UI.
        /// </summary>
        protected PatientStateManager _State { get; private set; }

        /// <summary>
        /// Supplies the modality record node, whose Flags and communicator assembly/class names
        /// configure the worker and the proxy process.
        /// </summary>
        protected ModalityHelper _helper { get; private set; }

        /// <summary>
        /// Holds the proxy process started at the beginning of each worker run. It is overwritten
        /// on every call to _RunNicOneProxyInPatientNervusWrapperMode.
        /// </summary>
        private Process _nicOneProxyProcess = null;

        /// <summary>
        /// Raised when the recording logics have finished
        /// </summary>
        public event EventHandler Nic1LogicsFinished;
        /// <summary>
        /// Called from StartRecording's failure paths on the caller's thread and from the worker's
        /// finally block on a thread-pool thread. Handlers can therefore run off the UI thread.
        /// </summary>
        private void _FireFinishedEvent()
        {
            Nic1LogicsFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nic1RecorderLogics
        /// </summary>
        /// <param name="source"></param>
        /// <param name="state"></param>
        /// <param name="helper"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public Nic1RecorderLogics(IPatientData source, PatientStateManager state, ModalityHelper helper)
        {
            // Each dependency is checked in turn and logged before throwing. The single-string
            // ArgumentNullException constructor treats the message as the parameter name.
            if (source == null)
            {
                string msg = "source (IPatientData) is NULL in " + GetType().Name;
                _logger.Error(msg);
                throw new ArgumentNullException(msg);
            }
            if (state == null)
            {
                string msg = "state (PatientStateManager) is NULL in " + this.GetType().Name;
                _logger.Error(msg);
                throw new ArgumentNullException(msg);
            }
            if (helper == null)
            {
                string msg = "helper (ModalityHelper) is NULL in " + this.GetType().Name;
                _logger.Error(msg);
                throw new ArgumentNullException(msg);
            }

            // These three references are used by both the caller's thread and the worker thread
            // for the lifetime of the object.
            _PatientDataSource = source;
            _State = state;
            _helper = helper;
        }

        /// <summary>
        /// StartRecording
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public bool StartRecording(Guid examId)
        {
            try
            {
                _logger.Info("StartRecording - ExamId: " + examId.ToString());

                // Checked before _PrepareExamForRecord, so on a non-Acquire system the exam is
                // neither locked nor moved.
                if (!_State.IsAcquire)
                {
                    throw new FenmerioException("Record on NicoletOne Recorder is only supported on Acquire systems");
                }

                //Prepare Exam
                Guid patientId = _PrepareExamForRecord(examId, out Visit visit, out Exam exam);

                // A fresh source is created for each call before the launch, because
                // _RecorderExitAction cancels whatever source is current when the recorder closes.
                // A close that happens right after launch is therefore still seen by the worker.
                _cancellation = new CancellationTokenSource();
                // _StartRecorder turns a launch failure into 0. A missing launch service, however,
                // throws and ends up in the catch below.
                int recorderProcessId = _StartRecorder(visit, exam);
                // A process id of 0 means the launch failed. Then no worker starts, the exam is
                // moved back to Scheduled, the finished event is fired and false is returned.
                if (recorderProcessId != 0)
                {
                    // Logout stays blocked until the worker's finally block removes both flags.
                    // That happens on every worker exit, including early returns.
                    _logger.Info("add prevent exit");

                    //Prevent logout while recording in Nic1 Recorder
                    _State.AddPreventFromExiting(_helper);
                    _PatientDataSource.SetNicOneRecordingPreventingLogout(true);

                    //Start a thread to post Patient and Exam info to Recorder
                    //and also monitor if it changes
                    Task.Run(() => { _PostLaunchRecorderActionsAsync(patientId, examId, recorderProcessId); });
                }
                else
                {
                    _logger.Error("StartRecording - Nic1 Recorder could not be started. ExamId: " + examId.ToString());
                    // This undoes the state move done in _PrepareExamForRecord. It only acts if
                    // the exam is still in Recording.
                    _MoveExamBackToScheduledWorkflowState(examId);
                    _FireFinishedEvent();
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from _PrepareExamForRecord (exam or visit not found, lock failure,
                // workflow lookups) and from _StartRecorder arrive here. They are reported through
                // _State.Error rather than rethrown.
                _logger.Error("StartRecording failed. ExamId: " + examId.ToString(), ex);
                _FireFinishedEvent();
                _State.Error = ex;
            }
            // Returns true on every path except a failed launch, exceptions included; callers learn
            // of those failures through _State.Error and the finished event.
            return true;
        }

        /// <summary>
        /// Gets the launch service from the global service container and starts the recorder for
        /// the exam and visit. _RecorderExitAction is registered as the callback for when the
        /// recorder process exits.
        /// </summary>
        private int _StartRecorder(Visit visit, Exam exam)
        {
            ILaunchService launcher = ServiceContainer.Current.GetService<ILaunchService>();
            if (launcher == null)
            {
                throw new FenmerioException("ILaunchService not found - can't start Nic1 Recorder");
            }

            int recorderProcessId = 0;

            //Start Nic1 Recorder
            bool result = launcher.LaunchRecordWithExitAction(_RecorderExitAction, out recorderProcessId, exam, visit);
            // The out value is logged before the result is checked, so a failed launch may log
            // whatever id the launcher left there.
            _logger.Info("Start NicOne Recorder. ProcessId: " + recorderProcessId.ToString());

            // On failure this returns 0, which StartRecording uses as its only launch-failure
            // signal.
            if (!result)
            {
                return 0;
            }

            return recorderProcessId;
        }

        /// <summary>
        /// Worker body, run via Task.Run. It goes through the startup waits, full info push, wait
        /// for the first recording, file wait and registration, then the polling loop until
        /// cancellation. Every early return still passes through the finally block.
        /// </summary>
        private void _PostLaunchRecorderActionsAsync(Guid patientId, Guid examId, int recorderProcessId)
        {
            // Tracks the exam currently being recorded. It changes when a file split creates a new
            // exam, while examId keeps the first exam for logging and the revert decision.
            Guid lastKnownExamId = examId;
            // Becomes true once the recorder has started recording. After that, a failure no
            // longer moves the first exam back to Scheduled.
            bool recordedSuccess = false;
            // Stays null if anything before its construction throws. The finally block checks for
            // that before reading Nic1ExamInfos.
            Nic1RecordingState nicState = null;
            try
            {
                // The flags value is narrowed to byte before being converted to ModalityFlags.
                ModalityFlags flags = (ModalityFlags)(byte)_helper.Modality.RecordNode.Flags;
                _logger.Info("Performing post launch Nic1 Record actions. (Modality Flags: " + flags.ToString() + ")");

                //Check if new NicoletOne Proxy should be run in PatientNervusWrapper mode
                //Needs to be run sooner to receive Signal Events (ConnectedEvent)
                _RunNicOneProxyInPatientNervusWrapperMode(recorderProcessId);

                // The state object is built with the first exam id. Its RecorderIF is the
                // communicator used for every read and write to the recorder below.
                nicState = new Nic1RecordingState(flags, lastKnownExamId);

                //Wait until recorder is running
                if (!_WaitForRecorderToStart(nicState, lastKnownExamId))
                {
                    // The wait methods return false only on cancellation, and they have already
                    // moved the exam back by then. The finally block still runs after this return.
                    return;
                }

                //Wait until recorder has ended ImedanceMode that potentially is starting up firts time after startup
                if (!_WaitForRecorderImpedanceModeAtStartupToEnd(nicState, lastKnownExamId))
                {
                    return;
                }

                //Post entire Patient and Exam Info
                _WritePatientInfoToRecorder(nicState.RecorderIF, patientId);
                _WriteExamInfoToRecorder(nicState.RecorderIF, lastKnownExamId);

                //Nic One Recorder doesn't seem to update the patient name on the recorder, unless the patient
                //info window is opened and closed before recording is started.
                nicState.OpenClosePatientInfoWindow();

                //Wait until recorder has started first Recording.
                if (!_WaitForRecorderToStartRecording(nicState, patientId, lastKnownExamId))
                {
                    return;
                }

                //Post modified Patient Info
                _WritePartialPatientInfoToRecorder(nicState.RecorderIF, patientId);

                // Set here, before the file wait and registration, so a later exception leaves the
                // first exam in its Recording state rather than reverting it.
                recordedSuccess = true;

                //Get Exam from DB
                Exam exam = _PatientDataSource.GetExam(lastKnownExamId);
                // exam.RecordedPath is read right after this call, so the call is relied on to
                // fill it in.
                nicState.GetRecordedPathForExam(exam);

                //get RecordedPath and wait until file exists
                _WaitUntilFileExists(exam.RecordedPath);

                // Registration happens after _WaitUntilFileExists, which can take up to about 29
                // seconds and continues even if the file never appears.
                _PatientDataSource.RegisterExam2(exam);

                // Local to the polling loop and separate from the flag in
                // _WaitForRecorderToStartRecording. It marks an impedance phase that has not yet
                // been followed by a return to Recording.
                bool isImpedanceModeStarted = false;

                //After a recording session has started (started monitoring), follow changes made on the recorder side.
                DateTime readLocalChanges = DateTime.UtcNow + TimeSpan.FromSeconds(5);

                // Starts at UNKNOWN, so the first poll always logs the initial mode.
                // readLocalChanges above delays the first read-back from the recorder to 5 seconds
                // after the loop starts.
                ExternalRecorderMode lastKnownRecorderMode = ExternalRecorderMode.UNKNOWN;
                // Each pass runs in this order: import attempt, split check, mode tracking,
                // read-back, then the cancellation check, followed by a 500 ms sleep. The loop has
                // no exit other than cancellation or an exception.
                while (true)
                {
                    // Retried on every pass. Per-info fields keep it from requesting access again
                    // or logging the same message twice.
                    _TryAutoImportExams(nicState);
                    
                    //Detect recording file split
                    Exam newExam = nicState.DetectRecordingSplit(exam);
                    // A non-null result is treated as the exam for a new recording file. The
                    // previous exam is closed out and the new one is inserted, registered and
                    // announced to the recorder.
                    if (newExam != null)
                    {
                        _logger.Info("Recording split detected. New ExamId: " + newExam.ExamId.ToString() + ", RecordedPath: " + newExam.RecordedPath);
                        try
                        {
                            //Move exam to Recorded workflow state (exam that has just been split)
                            _MoveExamToRecordedWorkflowState(lastKnownExamId);
                            // The refresh hint is raised for the exam that has just been closed,
                            // before the new exam exists in the database.
                            _State.LocalPropertyChanged(LocalServiceHint.RefreshExamList, lastKnownExamId);

                            //Wait for nic to start recording again
                            _WaitForRecorderToStartRecordingAfterFileSplit(nicState);

                            //Post entire Patient and Exam Info (the next recording has now been started)
                            _WritePatientInfoToRecorder(nicState.RecorderIF, patientId);
                            // Switched only after the patient details are pushed. From here on,
                            // the catch block below no longer considers the first exam for revert.
                            lastKnownExamId = newExam.ExamId;

                            //Insert exam in Acquire Db
                            _PatientDataSource.InsertExam(newExam);
                            // The exam is inserted before it is registered and before its details
                            // are written to the recorder, because _WriteExamInfoToRecorder
                            // reloads it from the database by id.
                            _PatientDataSource.RegisterExam2(newExam);

                            _WriteExamInfoToRecorder(nicState.RecorderIF, lastKnownExamId);

                            nicState.OpenClosePatientInfoWindow();

                            //Check sync after exam info has been updated - another computer can be recording as well and updating the recorded path
                            _State.CheckSync();

                            _State.LocalPropertyChanged(LocalServiceHint.RefreshExam, lastKnownExamId);
                        }
                        catch (Exception ex)
                        {
                            // A failure in split handling is logged and reported but does not stop
                            // the loop.
                            FenmerioException kex = new FenmerioException("Creating new Exam after Recording split in NicoletOne Recorder failed.", ex);
                            _logger.Error(kex);
                            _State.Error = kex;
                        }

                        // exam is replaced even when the try block above failed part way.
                        // lastKnownExamId changes only if it got past its assignment.
                        exam = newExam;

                        // After a split, the next read-back waits 10 seconds instead of 5.
                        readLocalChanges = DateTime.UtcNow + TimeSpan.FromSeconds(10);
                    }

                    // The polling loop uses GetStableRecordingMode, while the wait methods read
                    // RecorderMode directly.
                    ExternalRecorderMode recorderMode = nicState.GetStableRecordingMode();

                    if (lastKnownRecorderMode != recorderMode)
                    {
                        _logger.Info("Recording mode change detected - " + recorderMode.ToString() + " (was " + lastKnownRecorderMode.ToString() + ")");
                        lastKnownRecorderMode = recorderMode;
                    }

                    //Only react once when impedance mode is started
                    if (recorderMode == ExternalRecorderMode.Impedance && !isImpedanceModeStarted)
                    {
                        _logger.Info("Impedance mode detected. ExamId: " + lastKnownExamId.ToString());
                        // Example: modes Recording, Impedance, Impedance, Recording set this flag
                        // on the first Impedance pass, leave it alone on the second, and clear it
                        // on the return to Recording below.
                        isImpedanceModeStarted = true;
                    }

                    //The moment after impedance mode starts recording (in this scenario we are resuming a recording)
                    //Do use this condition to check that recorderMode is back at REC (because we want to
                    //make it possible for user enter Info Window after switch to Impedance mode).
                    if (isImpedanceModeStarted &&
                        recorderMode == ExternalRecorderMode.Recording)
                    {
                        // Only partial patient details (names, Id, date of birth) are pushed here,
                        // followed by the open/close of the info window, so the recorder shows
                        // them again after the impedance pause.
                        _logger.Info("Recording mode detected again after impedance mode. ExamId: " + lastKnownExamId.ToString());
                        //Post modified Patient Info
                        _WritePartialPatientInfoToRecorder(nicState.RecorderIF, patientId);
                        isImpedanceModeStarted = false;
                        //Nic One Recorder doesn't seem to update the patient name on the recorder, unless the patient
                        //info window is opened and closed before recording is started.
                        nicState.OpenClosePatientInfoWindow();

                        //read to update re-read recorder values a little sooner
                        readLocalChanges = DateTime.UtcNow + TimeSpan.FromSeconds(5);
                    }

                    //Update Patient Info and Exam Info if changed
                    if (recorderMode == ExternalRecorderMode.Recording && readLocalChanges <= DateTime.UtcNow)
                    {
                        // Read-back happens only in Recording mode once readLocalChanges has
                        // passed. With 500 ms passes and a 5 second delay, that is roughly every
                        // tenth pass. In Impedance or Monitoring mode nothing is read back.
                        if (_UpdateExamPropertiesFromRecorder(nicState.RecorderIF, lastKnownExamId))
                        {
                            // The local exam is reloaded only when the exam was saved, so a later
                            // split check works on the recorder-updated copy.
                            exam = _PatientDataSource.GetExam(lastKnownExamId);
                        }
                        _UpdatePatientPropertiesFromRecorder(nicState.RecorderIF, patientId);

                        readLocalChanges = DateTime.UtcNow + TimeSpan.FromSeconds(5);
                    }

                    // Cancellation comes from _RecorderExitAction. The exam being recorded at that
                    // moment, which after splits is the newest one, is moved one step forward
                    // before the loop exits.
                    if (_cancellation.IsCancellationRequested)
                    {
                        _MoveExamToRecordedWorkflowState(lastKnownExamId);
                        break;
                    }
                    // Sets the polling interval together with the work done in each pass.
                    Thread.Sleep(500);
                } //while(true)
            }
            catch (Exception ex)
            {
                _logger.Error("_PostLaunchNic1RecorderActionsAsync failed. ExamId: " + examId.ToString(), ex);

                // The exam is reverted only if no split has happened and recording never started.
                // Example: an exception while waiting for the file comes after recordedSuccess is
                // set, so the exam keeps its state.
                if (lastKnownExamId == examId)
                {
                    if (!recordedSuccess)
                    {
                        _MoveExamBackToScheduledWorkflowState(examId);
                    }
                }
                _State.Error = ex;
            }
            finally
            {
                _logger.Info("_PostLaunchRecorderActionsAsync worker thread ends. ExamId: " + examId.ToString());
                // Runs on every exit path, including the early returns after cancellation, so
                // logout is always unblocked and listeners always hear that the worker ended.
                _State.RemovePreventFromExiting(_helper);
                _PatientDataSource.SetNicOneRecordingPreventingLogout(false);
                _FireFinishedEvent();

                // Only the last exam info's access code is used. It can still be Guid.Empty if
                // access was never granted in _TryAutoImportExams.
                if (nicState != null && nicState.Nic1ExamInfos.Count > 0)
                {
                    Nic1ExamInfo last = nicState.Nic1ExamInfos.Last();
                    _StartTransferProgressApp(last.AccessCode);
                }
            }
        }

        /// <summary>
        /// Invoked by the launch service through the callback registered in _StartRecorder. It does
        /// no workflow work itself and only signals the worker through _cancellation.
        /// </summary>
        private void _RecorderExitAction(object sender, EventArgs e)
        {
                try
                {
                    _logger.Info("Nic1 Record exit action called (after Nic1 Recorder was closed by user).");

                    //Call the CancellationTokenSource to cancel the reecordng process
                    if (_cancellation != null)
                    {
                        _cancellation.Cancel();
                    }
                }
                catch (Exception ex)
                {
                _logger.Error(ex);
            }
        }


        /// <summary>
        /// Polls every 500 ms with no timeout until the recorder reports Recording or cancellation
        /// is requested. Meanwhile it follows impedance phases and periodically copies recorder
        /// edits back into the database.
        /// </summary>
        private bool _WaitForRecorderToStartRecording(Nic1RecordingState nicState, Guid patientId, Guid examId)
        {
            _logger.Info("Waiting for Nic1 Recorder to start recording. ExamId: " + examId.ToString());
            bool isImpedanceModeStarted = false;
            int i = 0;
            while (true)
            {
                //Wait for recording to start
                if (nicState.RecorderMode == ExternalRecorderMode.Recording)
                {
                    _logger.Info("Nic1 Recorder has started recording. ExamId: " + examId.ToString());
                    break;
                }
                // On cancellation the exam is moved back, because recording never started for it.
                if (_cancellation.IsCancellationRequested)
                {
                    _logger.Info("Cancel requested while waiting for Nic1 Recorder to start Recording. ExamId: " + examId.ToString());
                    _MoveExamBackToScheduledWorkflowState(examId);
                    return false;
                }

                //Be able to follow different recorder modes and perform actions while waiting for Recorder to start recording.

                //The moment impedance mode starts recording (the moment before recording is started)
                ExternalRecorderMode recorderMode = nicState.RecorderMode;
                if (recorderMode == ExternalRecorderMode.Impedance && !isImpedanceModeStarted)
                {
                    _logger.Info("Impedance mode detected. ExamId: " + examId.ToString());
                    // This flag is local to the wait. It pauses the periodic read-back while the
                    // recorder is in its impedance phase.
                    isImpedanceModeStarted = true;
                }

                //The moment after impedance mode starts recording (in this scenario we are resuming a recording)
                if (isImpedanceModeStarted && recorderMode == ExternalRecorderMode.Monitoring)
                {
                    // Here the recorder returns to Monitoring, rather than Recording, after
                    // impedance. The partial details are pushed again before recording begins.
                    _logger.Info("Monitoring mode detected again after impedance mode. ExamId: " + examId.ToString());
                    //Post modified Patient Info
                    _WritePartialPatientInfoToRecorder(nicState.RecorderIF, patientId);
                    isImpedanceModeStarted = false;
                    //Nic One Recorder doesn't seem to update the patient name on the recorder, unless the patient
                    //info window is opened and closed before recording is started.
                    nicState.OpenClosePatientInfoWindow();
                }

                //Read changes from the recorder every sixth iteration
                if (i % 6 == 0 && !isImpedanceModeStarted)
                {
                    // With i starting at 0 and 500 ms sleeps, read-back runs at i = 0, 6, 12 and
                    // so on, which is about every 3 seconds. It is skipped while an impedance
                    // phase is open.
                    _UpdateExamPropertiesFromRecorder(nicState.RecorderIF, examId);
                    _UpdatePatientPropertiesFromRecorder(nicState.RecorderIF, patientId);
                }

                Thread.Sleep(500);
                i++;
            }
            return true;
        }

        /// <summary>
        /// Used after a split, when the exam has already been moved to Recorded. Cancellation here
        /// changes no workflow state, and the caller ignores the result, so the polling loop's own
        /// cancellation check ends the session.
        /// </summary>
        private bool _WaitForRecorderToStartRecordingAfterFileSplit(Nic1RecordingState nicState)
        {
            _logger.Info("Waiting for Nic1 Recorder to start recording after file split.");
            while (true)
            {
                //Wait for recording to start
                if (nicState.RecorderMode == ExternalRecorderMode.Recording)
                {
                    _logger.Info("Nic1 Recorder has started recording.");
                    break;
                }
                if (_cancellation.IsCancellationRequested)
                {
                    _logger.Info("Cancel requested while waiting for Nic1 Recorder to start Recording after file split.");
                    return false;
                }

                Thread.Sleep(500);
            }
            return true;
        }

        /// <summary>
        /// Exceptions here are logged and swallowed and true is returned, so only cancellation
        /// stops the worker at this step.
        /// </summary>
        private bool _WaitForRecorderImpedanceModeAtStartupToEnd(Nic1RecordingState nicState, Guid examId)
        {
            //Sometimes the Nic One recorder is in Impedance mode at startup.
            //In such cases the user should manually stop impedance mode, after which we continue normally.
            try
            {
                //Give time for Nic One recorder to start
                Thread.Sleep(300);
                
                //Check if Nic One is already in Impedance Mode
                if (nicState.RecorderMode != ExternalRecorderMode.Impedance)
                {
                    return true;
                }

                _logger.Info("Nic1 Recorder is in Impedance Mode after startup.");


                //Wait for impedance mode to end
                while (true)
                {
                    //Check if Nic One has left Impedance Mode
                    if (nicState.RecorderMode != ExternalRecorderMode.Impedance)
                    {
                        _logger.Info("Nic1 Recorder has ended Impedance Mode after startup.");
                        break;
                    }
                    if (_cancellation.IsCancellationRequested)
                    {
                        _logger.Info("Cancel requested while waiting for Nic1 Recorder to end Impedance Mode after startup.");
                        // Cancelling during startup impedance reverts the exam, because nothing
                        // has been recorded yet.
                        _MoveExamBackToScheduledWorkflowState(examId);
                        return false;
                    }

                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_WaitForRecorderImpedanceModeAtStartupToEnd failed.", ex);
            }
            return true;
        }

        /// <summary>
        /// Polls IsRecorderRunning every 500 ms with no timeout. Only the recorder coming up or
        /// cancellation ends the loop.
        /// </summary>
        private bool _WaitForRecorderToStart(Nic1RecordingState nicState, Guid examId)
        {
            _logger.Info("Waiting for Recorder to start. ExamId: " + examId.ToString());
            while (true)
            {
                if (nicState.IsRecorderRunning)
                {
                    _logger.Info("Recorder started. ExamId: " + examId.ToString());
                    break;
                }
                if (_cancellation.IsCancellationRequested)
                {
                    _logger.Info("Cancel requested while waiting for Nic1 Recorder to start. ExamId: " + examId.ToString());
                    _MoveExamBackToScheduledWorkflowState(examId);
                    return false;
                }

                Thread.Sleep(500);
            }
            return true;
        }

        /// <summary>
        /// Move exam back to Scheduled workflow state if it still exists in Recording state
        /// </summary>
        private void _MoveExamBackToScheduledWorkflowState(Guid examId)
        {
            // Guarded by the Recording state check, so calling it again after the exam has moved
            // does nothing. It moves the exam one step back and raises an exam list refresh.
            // Errors are logged only.
            try
            {
                _logger.Info("Moving exam back to Scheduled workflow state. ExamId: " + examId.ToString());
                Exam exam = _PatientDataSource.GetExam(examId);
                if (exam != null)
                {
                    if (exam.WorkflowStateId == FixedWorkflowStates.Recording)
                    {
                        _PatientDataSource.MoveToPreviousWorkflowState(examId);
                        _State.LocalPropertyChanged(LocalServiceHint.RefreshExamList, examId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_MoveExamBackToScheduledWorkflowState failed. ExamId: " + examId.ToString(), ex);
            }
        }

        /// <summary>
        /// Move exam to Recorded workflow state if it still exists in Recording state
        /// </summary>
        private void _MoveExamToRecordedWorkflowState(Guid examId)
        {
            // The same guard as the method above: it acts only while the exam is in Recording,
            // moves it one step forward and raises an exam list refresh. Errors are logged and not
            // rethrown.
            try
            {
                _logger.Info("Moving exam to Recorded workflow state. ExamId: " + examId.ToString());
                Exam exam = _PatientDataSource.GetExam(examId);
                if (exam != null)
                {
                    if (exam.WorkflowStateId == FixedWorkflowStates.Recording)
                    {
                        _PatientDataSource.MoveToNextWorkflowState(examId);
                        _State.LocalPropertyChanged(LocalServiceHint.RefreshExamList, examId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_MoveExamBackToScheduledWorkflowState failed. ExamId: " + examId.ToString(), ex);
            }
        }

        /// <summary>
        /// For each recorded exam known to nicState, it requests access and starts an online import
        /// when the connection is dual. A non-empty AccessCode marks the exam as done, so access is
        /// requested at most until one is granted.
        /// </summary>
        private void _TryAutoImportExams(Nic1RecordingState nicState)
        {
            try
            {
                foreach (Nic1ExamInfo info in nicState.Nic1ExamInfos)
                {
                    if (_State.IsDualConnectedAcquisition)
                    {
                        if (info.AccessCode == Guid.Empty)
                        {
                            // The numeric argument is passed to the data source as it stands.
                            info.AccessCode = _PatientDataSource.RequestAccessManualRelease(info.ExamId, 4591);
                            if (info.AccessCode != Guid.Empty)
                            {
                                _logger.Info("Setting up Online import for ExamId: " + info.ExamId.ToString() + ", Path: " + info.ExamPath + ", AccessCode: " + info.AccessCode.ToString());

                                // Every file extension across the configured file formats is
                                // offered for import once, with duplicates removed, under the
                                // exam's path.
                                IEnumerable<string> extensions = _State.FileFormats.Select(ff => ff.FileExtension).Distinct();
                                ImportFileInfo[] filesToImport = new ImportFileInfo[] { new ImportFileInfo(info.ExamPath, extensions) };
                                // The import info carries the selected connection's server
                                // certificate thumbprint and the access code just granted.
                                ExamDataImportInfo transferInfo = new ExamDataImportInfo(_State.LoginViewModel.SelectedConnection.ServerCertificateThumbprint, info.ExamId, filesToImport);
                                transferInfo.AccessCode = info.AccessCode;
                                _State.AutoImport(transferInfo, isRequestingAccess: true);
                                _State.LocalPropertyChanged(LocalServiceHint.RefreshExamList, info.ExamId);
                            }
                            else
                            {
                                // The empty result is logged only once per exam, while the request
                                // itself is retried on later passes.
                                if (!info.IsEmptyAccessCodeLogged)
                                {
                                    _logger.Info("RequestAccessManualRelease returned empty AccessCode for ExamId: " + info.ExamId.ToString());
                                    info.IsEmptyAccessCodeLogged = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a dual connection nothing is requested. The message is logged
                        // only once per exam, and import is retried on later passes if the
                        // connection appears.
                        if (!info.IsOnlineImportNotPossibleLogged)
                        {
                            _logger.Info("Online import of Exam: " + info.ExamId.ToString() + " not possible because server connection not available at this time");
                            info.IsOnlineImportNotPossibleLogged = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_TryAutoImportExams failed.", ex);
            }
        }

        /// <summary>
        /// Loads the exam and visit, locks the exam, brings the exam to the state just before
        /// Recording if needed, and sets the technician and bed. It then advances the exam one step
        /// and returns the visit's patient id. Any failure throws to StartRecording.
        /// </summary>
        private Guid _PrepareExamForRecord(Guid examId, out Visit visit, out Exam exam)
        {
            exam = _PatientDataSource.GetExam(examId);
            if (exam == null)
            {
                throw new FenmerioException("Exam (" + examId.ToString() + ") not found in database");
            }

            visit = _PatientDataSource.GetVisit(exam.VisitId, new VisitViewFilter());
            if (visit == null)
            {
                throw new FenmerioException("Visit (" + exam.VisitId.ToString() + ") not found in database");
            }

            //Lock Exam
            if (!_PatientDataSource.LockExam(exam.ExamId))
            {
                throw new FenmerioException("Unable to lock Exam: " + exam.Id + " (" + exam.ExamId.ToString() + ")");
            }

            //Move exam to Recording workflow state
            Exam l_exam = exam;
            // The states for the exam's type are sorted by WorkflowOrder. Single throws unless the
            // current state and the Recording state each appear exactly once.
            List<WorkflowState> workflowStates = _State.PopulatedWorkflowStates.Where(e => e.ExamTypeId == l_exam.ExamTypeId).OrderBy(o => o.WorkflowOrder).ToList();
            WorkflowState currentState = workflowStates.Single(s => s.WorkflowStateId == l_exam.WorkflowStateId);
            WorkflowState targetState = workflowStates.Single(s => s.WorkflowStateId == FixedWorkflowStates.Recording);
            int sourceIndex = workflowStates.IndexOf(currentState);
            int targetIndex = workflowStates.IndexOf(targetState);
            // Example: with the order [A, B, Recording], an exam in A has index 0 and the target
            // has index 2, so 0+1 != 2 and PrepareInstantRecord runs. An exam in B (index 1) skips
            // this step.
            if (sourceIndex + 1 != targetIndex)
            {
                // Assume the state just before the target state is an "activity" state that can be 
                // skipped when the orderer invokes the NicOne "application".
                _PatientDataSource.PrepareInstantRecord(exam.ExamId);
                // Reloaded after PrepareInstantRecord so the checks and the update below work on
                // the stored state. The exam type is populated again on the fresh object.
                exam = _PatientDataSource.GetExam(exam.ExamId);
                _State.PopulateExamTypeToExam(exam);
            }

            //Starting record on NicOne Recorder should set your user as responsible technician
            bool changes = false;
            // The logged-in user becomes the assignee, and the bed of the current computer is
            // applied if one exists. At most one UpdateExam is issued, and only when something
            // changed.
            if (exam.AssignedToId != _State.LoginViewModel.LoggedInUser.UserId)
            {
                exam.AssignedToId = _State.LoginViewModel.LoggedInUser.UserId;
                changes = true;
            }
            Bed bed = _State.GetCurrentComputerBed();
            if (bed != null)
            {
                if (exam.BedId != bed.BedId)
                {
                    exam.BedId = bed.BedId;
                    changes = true;
                }
            }
            
            if (changes)
            {
                _PatientDataSource.UpdateExam(exam);
            }

            // Advances one step, then reloads the exam so the out parameter and the refresh hint
            // reflect the new state.
            _PatientDataSource.MoveToNextWorkflowState(exam.ExamId);
            exam = _PatientDataSource.GetExam(exam.ExamId);
            _State.PopulateExamTypeToExam(exam);

            _State.LocalPropertyChanged(LocalServiceHint.RefreshExamList, exam.ExamId);
            // The patient id comes from the visit, not from the exam.
            return visit.PatientId;
        }

        /// <summary>
        /// Static, so one logger is shared by all instances.
        /// </summary>
        static ILog _logger = LogManager.GetLogger(typeof(Nic1RecorderLogics));

        /// <summary>
        /// Starts the proxy executable with '+'-separated arguments: a mode keyword, the
        /// communicator assembly name, the class name and the recorder process id. It waits 500 ms
        /// and returns true. Missing names or a failed start throw into the worker's catch.
        /// </summary>
        private bool _RunNicOneProxyInPatientNervusWrapperMode(int recorderProcessId)
        {
            string iRecorderCommunicatorAssemblyName = _helper.Modality.RecordNode.IRecorderCommunicatorAssemblyName;
            string iRecorderCommunicatorClassName = _helper.Modality.RecordNode.IRecorderCommunicatorClassName;

            if (String.IsNullOrEmpty(iRecorderCommunicatorAssemblyName) ||
                String.IsNullOrEmpty(iRecorderCommunicatorClassName))
            {
                throw new FenmerioException("NicoletOne modality is missing Assembly and Class names");
            }

            _logger.Info("_RunNicOneProxyInPatientNervusWrapperMode - AssemblyName: " + iRecorderCommunicatorAssemblyName + ", ClassName: " + iRecorderCommunicatorClassName);
            // Example: assembly "A.dll", class "B" and process id 1234 give the keyword followed
            // by "+A.dll+B+1234".
            string args = "PatientNervusWrapper" + "+" + iRecorderCommunicatorAssemblyName + "+" + iRecorderCommunicatorClassName + "+" + recorderProcessId.ToString();
            ProcessStartInfo p = new ProcessStartInfo("Signum.NicOneProxy.exe", args);
            p.CreateNoWindow = true;
            // Start the process with the info we specified.
            _nicOneProxyProcess = new Process();
            _nicOneProxyProcess.StartInfo = p;
            try
            {
                _nicOneProxyProcess.Start();
                Thread.Sleep(500);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Pushes all patient fields. A null height or weight becomes 0, a null date of birth
        /// becomes DateTime.MinValue, and gender and hand dominance are sent as ints. A missing
        /// patient or any error is only logged.
        /// </summary>
        private void _WritePatientInfoToRecorder(IRecorderCommunicator recorderIF, Guid patientId)
        {
            try
            {
                Patient patient = _PatientDataSource.GetPatient(patientId);
                if (patient == null)
                {
                    _logger.Error("_WritePatientInfoToRecorder - Patient not found in DB: " + patientId.ToString());
                    return;
                }

                _logger.Debug("_WritePatientInfoToRecorder");
                float height = patient.Height.HasValue ? (float)patient.Height.Value : 0;
                float weight = patient.Weight.HasValue ? (float)patient.Weight.Value : 0;
                DateTime dob = patient.DateOfBirth.HasValue ? patient.DateOfBirth.Value : DateTime.MinValue;
                recorderIF.AddPatientInfo(patient.FirstName, patient.LastName, patient.MiddleNames,
                    patient.Id, patient.PatientId.ToString(), patient.StreetAddress, patient.Country, (int)patient.Gender, patient.City, patient.PostalCode, patient.Telephone,
                    height, weight, dob,
                    patient.Notes, (int)patient.HandDominance);
            }
            catch (Exception ex)
            {
                _logger.Error("_WritePatientInfoToRecorder failed.", ex);
            }
        }

        /// <summary>
        /// Sends only first name, last name, Id and date of birth. A null date of birth becomes
        /// DateTime.MinValue, as in the full write.
        /// </summary>
        private void _WritePartialPatientInfoToRecorder(IRecorderCommunicator recorderIF, Guid patientId)
        {
            try
            {
                Patient patient = _PatientDataSource.GetPatient(patientId);
                if (patient == null)
                {
                    _logger.Error("_WritePartialPatientInfoToRecorder - Patient not found in DB: " + patientId.ToString());
                    return;
                }

                _logger.Debug("_WritePartialPatientInfoToRecorder");
                DateTime dob = patient.DateOfBirth.HasValue ? patient.DateOfBirth.Value : DateTime.MinValue;
                recorderIF.UpdatePartialPatientInfo(patient.FirstName, patient.LastName,
                    patient.Id, dob);
            }
            catch (Exception ex)
            {
                _logger.Error("_WritePartialPatientInfoToRecorder failed.", ex);
            }
        }

        /// <summary>
        /// The exam id is sent as its Guid string. HoursSinceLastMeal is stored as text, and text
        /// that cannot be parsed (or null) becomes 0, because TryParse sets 0 on failure.
        /// </summary>
        private void _WriteExamInfoToRecorder(IRecorderCommunicator recorderIF, Guid examId)
        {
            try
            {
                Exam exam = _PatientDataSource.GetExam(examId);
                if (exam == null)
                {
                    _logger.Error("_WriteExamInfoToRecorder - Exam not found in DB: " + examId.ToString());
                    return;
                }

                _logger.Debug("_WriteExamInfoToRecorder");
                double hoursSinceMeal = 0;
                double.TryParse(exam.HoursSinceLastMeal, out hoursSinceMeal);
                recorderIF.SetExamInfo(examId.ToString(), exam.Id, hoursSinceMeal, exam.PatientState, exam.Medication, exam.Notes);
            }
            catch (Exception ex)
            {
                _logger.Error("_WritePartialPatientInfoToRecorder failed.", ex);
            }
        }

        /// <summary>
        /// Copies recorder edits into the stored patient and returns true only when something was
        /// saved. A missing patient or missing recorder info returns false, and errors are logged
        /// and return false.
        /// </summary>
        private bool _UpdatePatientPropertiesFromRecorder(IRecorderCommunicator recorderIF, Guid patientId)
        {
            try
            {
                Patient patient = _PatientDataSource.GetPatient(patientId);
                if (patient == null)
                {
                    return false;
                }

                RecorderPatientInfo recPat = recorderIF.GetPatientInfo();
                if (recPat == null)
                {
                    return false;
                }
                _logger.Debug("_UpdatePatientPropertiesFromRecorder");
                bool changes = false;

                // Text fields are overwritten only when the recorder value is non-empty, so
                // clearing a field on the recorder never clears it in the database.
                if (!String.IsNullOrEmpty(recPat.Id) && recPat.Id != patient.Id)
                {
                    patient.Id = recPat.Id;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - Id from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (!String.IsNullOrEmpty(recPat.FirstName) && recPat.FirstName != patient.FirstName)
                {
                    patient.FirstName = recPat.FirstName;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - FirstName from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (!String.IsNullOrEmpty(recPat.LastName) && recPat.LastName != patient.LastName)
                {
                    patient.LastName = recPat.LastName;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - LastName from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (!String.IsNullOrEmpty(recPat.MiddleName) && recPat.MiddleName != patient.MiddleNames)
                {
                    patient.MiddleNames = recPat.MiddleName;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - MiddleName from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (!String.IsNullOrEmpty(recPat.StreetAddress) && recPat.StreetAddress != patient.StreetAddress)
                {
                    patient.StreetAddress = recPat.StreetAddress;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - StreetAddress from Recorder has changed. PatientId: " + patientId.ToString());
                }

                // Gender has no "no value" check and is compared on every read. The recorder's int
                // is cast straight to GenderEnum.
                if (recPat.Gender != (int)patient.Gender)
                {
                    patient.Gender = (GenderEnum)recPat.Gender;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - Gender from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (!String.IsNullOrEmpty(recPat.Telephone) && recPat.Telephone != patient.Telephone)
                {
                    patient.Telephone = recPat.Telephone;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - Telephone from Recorder has changed. PatientId: " + patientId.ToString());
                }

                // NegativeInfinity is read as "no value". The nullable comparison counts a null
                // stored height or weight against any recorder number as a change.
                if (!float.IsNegativeInfinity(recPat.Height) && patient.Height != recPat.Height)
                {
                    patient.Height = recPat.Height;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - Height from Recorder has changed. PatientId: " + patientId.ToString());
                }
                if (!float.IsNegativeInfinity(recPat.Weight) && patient.Weight != recPat.Weight)
                {
                    patient.Weight = recPat.Weight;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - Weight from Recorder has changed. PatientId: " + patientId.ToString());
                }

                // DateTime.MinValue is treated as no date, which matches the value written for a
                // missing date of birth.
                if (recPat.DOB != DateTime.MinValue && patient.DateOfBirth != recPat.DOB)
                {
                    patient.DateOfBirth = recPat.DOB;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - DOB from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (!String.IsNullOrEmpty(recPat.Notes) && recPat.Notes != patient.Notes)
                {
                    patient.Notes = recPat.Notes;
                    changes = true;
                    _logger.Info("_UpdatePatientPropertiesFromRecorder - Notes from Recorder has changed. PatientId: " + patientId.ToString());
                }

                if (changes)
                {
                    // One save and one patient list refresh cover all changed fields.
                    _PatientDataSource.UpdatePatient(patient);
                    _State.LocalPropertyChanged(LocalServiceHint.RefreshPatientList, patientId);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_UpdatePatientPropertiesFromRecorder failed.", ex);
            }
            return false;
        }

        /// <summary>
        /// Copies recorder exam edits into the database and returns true whenever it saved,
        /// including duration-only saves, so the polling loop reloads its exam copy.
        /// </summary>
        private bool _UpdateExamPropertiesFromRecorder(IRecorderCommunicator recorderIF, Guid examId)
        {
            try
            {
                Exam exam = _PatientDataSource.GetExam(examId);
                if (exam == null)
                {
                    _logger.Error("_UpdateExamPropertiesFromRecorder - Exam not found in DB: " + examId.ToString());
                    return false;
                }

                RecorderExamInfo recExam = recorderIF.GetExamInfo();
                if (recExam == null)
                {
                    return false;
                }
                _logger.Debug("_UpdateExamPropertiesFromRecorder");
                bool changes = false;

                //Id
                if (exam.Id != recExam.Id && !String.IsNullOrEmpty(recExam.Id))
                {
                    exam.Id = recExam.Id;
                    changes = true;
                    _logger.Info("_UpdateExamPropertiesFromRecorder - Id from Recorder has changed. ExamId: " + examId.ToString());
                }

                // The comparison uses the recorder number's default ToString. Example: 4.5 becomes
                // "4.5", or "4,5" under a culture that uses a comma, and the text is then written
                // back.
                if (exam.HoursSinceLastMeal != recExam.HoursSinceLastMeal.ToString())
                {
                    exam.HoursSinceLastMeal = recExam.HoursSinceLastMeal.ToString();
                    changes = true;
                    _logger.Info("_UpdateExamPropertiesFromRecorder - HoursSinceLastMeal from Recorder has changed. ExamId: " + examId.ToString());
                }

                if (exam.PatientState != recExam.PatientState)
                {
                    exam.PatientState = recExam.PatientState;
                    changes = true;
                    _logger.Info("_UpdateExamPropertiesFromRecorder - PatientState from Recorder has changed. ExamId: " + examId.ToString());
                }

                if (exam.Medication != recExam.Medication)
                {
                    exam.Medication = recExam.Medication;
                    changes = true;
                    _logger.Info("_UpdateExamPropertiesFromRecorder - Medication from Recorder has changed. ExamId: " + examId.ToString());
                }

                if (exam.Notes != recExam.ExamNotes)
                {
                    exam.Notes = recExam.ExamNotes;
                    changes = true;
                    _logger.Info("_UpdateExamPropertiesFromRecorder - Notes from Recorder has changed. ExamId: " + examId.ToString());
                }

                bool propertyDurationChanged = false;
                if (exam.Duration != recExam.DurationSeconds)
                {
                    // Duration and OriginalDuration both take the recorder's seconds. Since
                    // duration grows during recording, this branch is expected on most reads.
                    exam.Duration = exam.OriginalDuration = recExam.DurationSeconds;
                    propertyDurationChanged = true;
                    //Don't log this change every time
                }

                if (changes || propertyDurationChanged)
                {
                    _PatientDataSource.UpdateExam(exam);
                    // A duration-only change is saved without raising the exam list refresh.
                    if (changes)
                    {
                        _State.LocalPropertyChanged(LocalServiceHint.RefreshExamList, examId);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_UpdateExamPropertiesFromRecorder failed.", ex);
            }
            return false;
        }

        /// <summary>
        /// Runs on its own task so the worker's finally block is not delayed. It pings the
        /// streamer, looks up the job for the access code, starts the transfer progress executable
        /// from the folder of the executing assembly with the job id, then brings the main window
        /// forward.
        /// </summary>
        private void _StartTransferProgressApp(Guid accessCode)
        {
            Task.Run(() =>
            {
                try
                {
                    StreamerProxy proxy = new StreamerProxy();
                    // If the streamer does not answer the ping, the app is not started and nothing
                    // else is done.
                    if (!proxy.PingExamDataStreamer())
                    {
                        _logger.Error("_StartTransferProgressApp - Can't connect to ExamDataStreamer.");
                        return;
                    }
                    //Query for jobId using accessCode
                    ExamDataStreamerJobStatus status = proxy.GetJobStatus(accessCode);

                    //Launch transfer progress app for the job
                    string path = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "Fenmerio.Acquire.TransferProgress.exe");
                    _logger.DebugFormat("Launching transfer progress app from {0}", path);
                    // WaitForInputIdle plus 3 seconds holds the task while the new process starts
                    // up before the window work below.
                    using (Process p = Process.Start(path, status.JobId.ToString()))
                    {
                        //Wait 3 seconds before returning so we are sure that job is registered on server before Nic1 Recorder is closed
                        p.WaitForInputIdle();
                        Thread.Sleep(3000);
                    }

                    // Window access is marshalled to the UI thread through the dispatcher. Setting
                    // Topmost on and then off brings the main window to the front without keeping
                    // it on top.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            //Make sure MainWindow won't obscure progres window.
                            Application.Current.MainWindow.Topmost = true;
                            Application.Current.MainWindow.Topmost = false;
                            Application.Current.MainWindow.Activate();
                            Application.Current.MainWindow.Focus();
                        }));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Polls once per second for the recorded file. It gives up silently, and errors are only
        /// logged, so the caller continues in every case.
        /// </summary>
        private void _WaitUntilFileExists(string filepathname)
        {
            try
            {
                int i = 0;
                // i is incremented before the test, so the checks run for i = 1 to 29. That means
                // at most 29 checks, each failing check followed by a 1 second sleep, for about 29
                // seconds in total.
                while (++i < 30)
                {
                    if (File.Exists(filepathname))
                    {
                        break;
                    }
                    _logger.Info("Waiting for file to exist: " + filepathname);
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_WaitUntilFileExists failed.", ex);
            }
        }
    }
}
