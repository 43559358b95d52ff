/*
 * Adds two actions to exam editing: starting a recording and launching remote control. Each is
 * exposed as a command on the exam workflow state view model. Recording first checks the launch
 * service, then reads the modality XML to pick the recorder type. The Nic1 case goes to
 * Nic1RecorderLogics. For other recorders the exam's workflow state is adjusted, the exam is
 * assigned to the logged-in user and the current bed, and the recorder is launched with an exit
 * callback. A background task then saves the recorded path and can set up automatic import and
 * split detection. The _cancellation source and _helper are shared by the launch, the background
 * task, the exit callback and the split handler, and RecordNowFinished marks the end of a run.
 */
#region Using Directives

using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using System;
using System.IO;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Logics;
using System.Threading;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

#endregion

namespace ralvaTra.Patient.ViewModels
{
    public class ExtendedEditExamViewModel : EditExamViewModel
    {
        #region private static ILog _logger = LogManager.GetLogger(typeof(ExtendedEditExamViewModel));

        /// <summary>
        /// Shared by all instances; logs the record exit action, the post-launch steps and split
        /// detection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ExtendedEditExamViewModel));

        #endregion //private static ILog _logger = LogManager.GetLogger(typeof(ExtendedEditExamViewModel));

        #region private ModalityHelper _helper;

        /// <summary>
        /// Set in ExecuteRecord for the current recording and read later by the background task,
        /// the exit action, the split handler and _RefreshProperty. In the Nic1 path it is cleared
        /// at once, so those later steps skip helper work.
        /// </summary>
        private ModalityHelper _helper;

        #endregion //private ModalityHelper _helper;

        #region public Command RecordCommand { get; private set; }

        /// <summary>
        /// Built from CanRecord and ExecuteRecord in the constructor and also handed to the
        /// workflow state view model, so both places start the same recording flow.
        /// </summary>
        public Command RecordCommand { get; private set; }

        #endregion //public Command RecordCommand { get; private set; }

        #region Constructor

        /// <summary>
        /// Passes allowEmpty: true to the base. Both workflow commands are wired here, so the
        /// workflow state view model reaches recording and remote control through this instance.
        /// </summary>
        public ExtendedEditExamViewModel(IPatientData source, PatientStateManager state)
            : base(source, state, allowEmpty: true)
        {
            RecordCommand = new Command(CanRecord, ExecuteRecord);
            ExamWorkflowStateViewModel.RecordExamCommand = RecordCommand;

            ExamWorkflowStateViewModel.RemoteControlCommand = new Command(_CanRemoteControl, _ExecuteRemoteControl);
        }

        #endregion //Constructor

        #region public event EventHandler RecordNowFinished

        /// <summary>
        /// Raised when a record attempt ends: after a failed launch check, when Nic1RecorderLogics
        /// reports it has finished, or at the end of the recorder exit action. It is not raised
        /// when ExecuteRecord catches an exception, or when the exit action throws before reaching
        /// it.
        /// </summary>
        public event EventHandler RecordNowFinished;

        #endregion //public event EventHandler RecordNowFinished


        #region private void _FireFinishedEvent()

        private void _FireFinishedEvent()
        {
            RecordNowFinished?.Invoke(this, EventArgs.Empty);
        }

        #endregion //private void _FireFinishedEvent()


        #region private void _ExecuteRemoteControl()

        /// <summary>
        /// The audit trail entry is written before the launch call, so it exists even if the launch
        /// then throws. Any exception is stored in State.Error and does not propagate.
        /// </summary>
        private void _ExecuteRemoteControl()
        {
            try
            {
                using (new WaitCursor())
                {
                    // Uses the loaded Visit, or else loads the visit by the exam's VisitId.
                    var visit = Visit ?? _PatientDataSource.GetVisit(Exam.VisitId);
                    var currentExam = Exam;

                    // The description uses the string Id, while the audit entry is keyed by the
                    // Guid ExamId.
                    var description = string.Format("Initiated Remote Control of exam: {0}", Exam?.Id);
                    _PatientDataSource.AddAuditTrail(State.LoginViewModel.LoggedInUser,
                                                     FixedAuditActions.RemoteControlExam, Exam.ExamId,
                                                     description);

                    // The launch service receives the exam and the visit as an object array in
                    // that order, the same shape passed to the record launch calls.
                    _GetService<ILaunchService>().LaunchRemoteControl(new object[] { currentExam, visit });
                }
            }
            catch(Exception ex)
            {
                State.Error = ex;
            }
        }

        #endregion //private void _ExecuteRemoteControl()


        #region private bool _CanRemoteControl()

        /// <summary>
        /// Returns false when there is no exam or the exam is anonymous. Otherwise it needs the
        /// exam's CanRemoteControl, all four access flags, and a state that is not in acquire mode.
        /// </summary>
        private bool _CanRemoteControl()
        {
            if (_exam == null)
            {
                return false;
            }

            if (_exam.Anonymous)
            {
                return false;
            }

            // HasFlag with a combined value is true only when every one of Read, Write, Execute
            // and ReadEarlierVersion is set. For example, a level of Read and Write alone gives
            // false. The IsAcquire test is the reverse of the one in CanRecord, so in any one mode
            // at most one of the two commands can run.
            return _exam.CanRemoteControl &&
                   _exam.CurrentUserAccessLevel.HasFlag(AccessLevel.Read |
                                                      AccessLevel.Write |
                                                      AccessLevel.Execute |
                                                      AccessLevel.ReadEarlierVersion) && !State.IsAcquire;
        }

        #endregion //private bool _CanRemoteControl()


        #region public bool CanRecord()

        /// <summary>
        /// Recording needs an exam and a view that is not read-only.
        /// </summary>
        public bool CanRecord()
        {
            if ((Exam == null) || IsReadOnly)
            {
                return false;
            }

            // Recording is only offered in acquire mode, the opposite mode test from
            // _CanRemoteControl.
            if (!State.IsAcquire)
            {
                return false;
            }

            return true;
        }

        #endregion //public bool CanRecord()

        #region internal Nic1RecorderLogics _nic1RecorderLogics

        /// <summary>
        /// Set only in the Nic1 branch of ExecuteRecord and cleared again in _Nic1LogicsFinished.
        /// </summary>
        internal Nic1RecorderLogics _nic1RecorderLogics;

        #endregion //internal Nic1RecorderLogics _nic1RecorderLogics


        #region public void ExecuteRecord()

        /// <summary>
        /// The order of steps matters. The launch check comes first, so nothing changes when the
        /// recorder can't start. The Nic1 branch leaves before any lock, workflow or exam change.
        /// Workflow moves and exam updates are done before the recorder is launched. Exceptions go
        /// to State.Error.
        /// </summary>
        public void ExecuteRecord()
        {
            try
            {
                using (new WaitCursor())
                {
                    var visit = Visit ?? _PatientDataSource.GetVisit(Exam.VisitId);
                    var currentExam = Exam;

                    LaunchServiceStatus status;
                    // CanLaunchRecord reports the reason through status. On failure a message is
                    // chosen by that status, RecordNowFinished is fired so a failed start ends the
                    // run like a finished one, and the method returns before any exam is changed.
                    if (!_GetService<ILaunchService>().CanLaunchRecord(out status,
                                                                       new object[] {Exam, visit}))
                    {
                        var msg = _GetService<IMessageBoxService>();

                        // IsRunning and NotSet get their own messages; any other status falls
                        // through to the generic unknown-reason message.
                        if (status == LaunchServiceStatus.IsRunning)
                        {
                            msg.ShowErrorMessage(_LoadString("StartRecorderString"),
                                                 _LoadString("RecorderAlreadyRunningString"));
                        }
                        else if (status == LaunchServiceStatus.NotSet)
                        {
                            msg.ShowErrorMessage(_LoadString("StartRecorderString"),
                                                 _LoadString("UnableToFindRecordingApplicationMessageString"));
                        }
                        else
                        {
                            msg.ShowErrorMessage(_LoadString("StartRecorderString"),
                                                 _LoadString("UnableToLaunchRecordUnkownReason"));
                        }

                        _FireFinishedEvent();
                        return;
                    }

                    // The XML helper is created with the acquire flag and opens the file chosen by
                    // the exam's modality and the selected connection. The ModalityHelper built
                    // from it decides which recorder type applies.
                    var xmlFile = new ModalityXmlFileHelper(State.IsAcquire);
                    xmlFile.Open(currentExam.ExamType.Modality.ClientModalityXmlFileName(State.LoginViewModel
                                                                                                .SelectedConnection));

                    _helper = new ModalityHelper(currentExam.ExamType.Modality.ModalityName, xmlFile);
                    // Nic1 recordings are handed off completely. No lock, workflow move,
                    // assignment or launch happens here, and clearing _helper makes
                    // _RefreshProperty stop writing patient info for this run.
                    if (_helper.Modality.RecordNode.IsNicOneRecorder)
                    {
                        _nic1RecorderLogics = new Nic1RecorderLogics(_PatientDataSource, State, _helper);
                        // The handler is attached before StartRecording, so a finish raised during
                        // that call is still caught.
                        _nic1RecorderLogics.Nic1LogicsFinished += _Nic1LogicsFinished;
                        _nic1RecorderLogics.StartRecording(Exam.ExamId);

                        _helper = null;
                        return;
                    }

                    // The CanChangeWorkflowState flag also drives the workflow moves below, the
                    // exit action's forward move and the unlock on the cancel path.
                    if (!currentExam.ExamType.Modality.CanChangeWorkflowState)
                    {
                        _PatientDataSource.LockExam(currentExam.ExamId);
                    }

                    // These are the workflow states of this exam type sorted by WorkflowOrder.
                    // Single throws when the current state or the Recording state is missing or
                    // appears twice, and that lands in State.Error before any launch.
                    var workflowStates = State
                        .PopulatedWorkflowStates.Where(e => e.ExamTypeId == Exam.ExamTypeId)
                        .OrderBy(o => o.WorkflowOrder)
                        .ToList();
                    var currentState =
                        workflowStates.Single(s => s.WorkflowStateId == Exam.WorkflowStateId);
                    var recordingState =
                        workflowStates.Single(s => s.WorkflowStateId == FixedWorkflowStates.Recording);
                    var indexOfCurrentState = workflowStates.IndexOf(currentState);
                    var indexOfRecordingState = workflowStates.IndexOf(recordingState);

                    // The exam must sit directly before Recording. With the order [A,
                    // PreRecording, Recording, Done], an exam at PreRecording has index 1 and
                    // Recording has index 2, so nothing happens. An exam at A has index 0, which
                    // triggers PrepareInstantRecord.
                    if (indexOfCurrentState + 1 != indexOfRecordingState)
                    {
                        _PatientDataSource.PrepareInstantRecord(currentExam.ExamId);
                        // Reloading replaces currentExam with the stored copy, so the changes
                        // below build on what PrepareInstantRecord left. The hint tells other
                        // views that the exam state changed.
                        currentExam = _PatientDataSource.GetExam(currentExam.ExamId);
                        State.PopulateExamTypeToExam(currentExam);
                        State.LocalPropertyChanged(LocalServiceHint.CurrentExamStateChanged, currentExam.ExamId);
                    }

                    // Assignment and bed changes are gathered into a single UpdateExam call. That
                    // call is made only when at least one value differed.
                    var dbExamUpdated = false;

                    if (currentExam.AssignedToId != State.LoginViewModel.LoggedInUser.UserId)
                    {
                        currentExam.AssignedToId = State.LoginViewModel.LoggedInUser.UserId;
                        dbExamUpdated = true;
                    }

                    // When this computer has no bed, BedId is left untouched.
                    var currentBed = State.GetCurrentComputerBed();
                    if (currentBed != null)
                    {
                        if (currentExam.BedId != currentBed.BedId)
                        {
                            currentExam.BedId = currentBed.BedId;
                            dbExamUpdated = true;
                        }
                    }

                    if (dbExamUpdated)
                    {
                        _PatientDataSource.UpdateExam(currentExam);
                    }

                    // For these modalities the exam is moved one workflow state forward and
                    // reloaded. The exit action later expects it to be at Recording and moves it
                    // on from there.
                    if(!currentExam.ExamType.Modality.CanChangeWorkflowState)
                    {
                        _PatientDataSource.MoveToNextWorkflowState(currentExam.ExamId);
                        currentExam = _PatientDataSource.GetExam(currentExam.ExamId);
                        State.PopulateExamTypeToExam(currentExam);
                        State.LocalPropertyChanged(LocalServiceHint.CurrentExamStateChanged, currentExam.ExamId);
                    }
                    
                    if (_cancellation != null)
                    {
                        _cancellation.Cancel();
                        // The old token is cancelled and given a short pause so its split
                        // detection and background task can observe it before it is disposed and
                        // replaced; its continuation may already have disposed and cleared it.
                        Thread.Sleep(500);
                        _cancellation?.Dispose();
                    }
                    // A new source is created for each recording. The background task, its
                    // continuation and split detection take their token from this field, and the
                    // exit action cancels it to stop them.
                    _cancellation = new CancellationTokenSource();

                    // The exit action runs when the recorder exits. It cancels the current token,
                    // stops split detection and releases the exit block. For modalities without
                    // their own workflow control, it then reloads the exam and, if the exam is
                    // still at Recording, moves it one state on. RecordNowFinished fires last; any
                    // exception is only logged, and the event is then skipped.
                    _GetService<ILaunchService>()
                        .LaunchRecordWithExitAction((sender, e) =>
                                                    {
                                                        try
                                                        {
                                                            _logger.Info("Record exit action called.");

                                                            if (_cancellation != null)
                                                            {
                                                                _cancellation.Cancel();
                                                            }

                                                            if (_helper != null)
                                                            {
                                                                _helper.StopDetectRecordingSplit();
                                                                State.RemovePreventFromExiting(_helper);

                                                                // This currentExam is ExecuteRecord's own captured
                                                                // variable, so exams created by split detection
                                                                // don't change which exam is reloaded and advanced
                                                                // here.
                                                                if (!currentExam.ExamType.Modality.CanChangeWorkflowState)
                                                                {
                                                                    currentExam = _PatientDataSource.GetExam(currentExam.ExamId);

                                                                    if (currentExam.WorkflowStateId == FixedWorkflowStates.Recording)
                                                                    {
                                                                        //	moved form PreRecording (Examination Type State) to Recording
                                                                        //	move right to NextWorkflowState
                                                                        _PatientDataSource.MoveToNextWorkflowState(
                                                                            currentExam.ExamId);
                                                                    }
                                                                }
                                                                
                                                            }

                                                            _FireFinishedEvent();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            _logger.Error(ex);
                                                        }
                                                    }, new object[] {currentExam, visit});

                    // Started and not awaited, so ExecuteRecord returns while the work runs on.
                    // The outcome is handled inside the task's continuation.
                    _PerformPostLaunchRecorderActionsAsync(visit, currentExam);
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        #endregion //public void ExecuteRecord()


        #region private void _Nic1LogicsFinished(object sender, EventArgs e)

        /// <summary>
        /// The Nic1 path registers no exit action, so this handler is its only route to
        /// RecordNowFinished after a successful start.
        /// </summary>
        private void _Nic1LogicsFinished(object sender, EventArgs e)
        {
            _logger.Info("_Nic1LogicsFinished called.");
            _nic1RecorderLogics = null;
            _FireFinishedEvent();
        }

        #endregion //private void _Nic1LogicsFinished(object sender, EventArgs e)


        #region private Task _PerformPostLaunchRecorderActionsAsync(Visit visit, Exam currentExam)

        /// <summary>
        /// Acquire-type recorders need nothing further: the cancellation source is disposed and
        /// cleared, and a completed task is returned. Otherwise a background task writes patient
        /// info, gets the exam's path in the record area and saves the path, date and live mode.
        /// Its continuation then handles cancellation, failure, import and split setup. The method
        /// relies on ExecuteRecord having set _helper and _cancellation first.
        /// </summary>
        private Task _PerformPostLaunchRecorderActionsAsync(Visit visit, Exam currentExam)
        {
            _logger.Info("Performing post launch record actions");

            if (_helper.Modality.RecordNode.IsAcquireRecorder)
            {
                _logger.Info("No need for post launch recorder actions because recorder is Acquire");

                _cancellation.Dispose();
                _cancellation = null;

                return Task.FromResult(false);
            }

            // examPath is captured by both lambdas. The task body sets it, and the continuation
            // reads it for the import.
            var examId = currentExam.ExamId;
            var examPath = string.Empty;
            // ownCancellation records which source this run created. The finally block below then
            // disposes the field only if a later ExecuteRecord has not already replaced it.
            var ownCancellation = _cancellation;
            var flags = (ModalityFlags)(byte)_helper.Modality.RecordNode.Flags;

            _logger.Info("Flags: " + flags);

            return Task.Run(() =>
                            {
                                try
                                {
                                    var patient = _PatientDataSource.GetPatient(visit.PatientId);

                                    _logger.Info("Writing patient info to recorder");

                                    // A failed write is only logged, and the flow goes on.
                                    if (!_helper.WritePatientInfo(patient, false))
                                    {
                                        _logger.Info("Failed to write patient info to recorder");
                                    }

                                    _logger.Info("Getting exam path in rec area");

                                    // The helper gets the time 30 seconds before now and the
                                    // token; the exit action cancels that token to end the wait.
                                    examPath = _helper.GetExamPathInRecArea(DateTime.Now.AddSeconds(-30), _cancellation.Token);
                                    currentExam.RecordedPath = examPath;
                                    currentExam.RecordedDate = DateTime.Now;
                                    currentExam.RecordingMode = (int) RecordingMode.LiveRecording;

                                    // In acquire mode the exam is registered with RegisterExam2;
                                    // otherwise the stored exam is updated.
                                    if (State.IsAcquire)
                                    {
                                        _PatientDataSource.RegisterExam2(currentExam);
                                    }
                                    else
                                    {
                                        currentExam.RecordedDate = DateTime.Now;
                                        _PatientDataSource.UpdateExam(currentExam);
                                    }

                                    // The Nic1 case never reaches this method, so when the import
                                    // flag is set only a Trackit recorder gets past this check.
                                    // Any other recorder throws NotSupportedException, which is
                                    // rethrown below as a plain Exception carrying a message key.
                                    // The continuation then sees a fault and reports it.
                                    if (flags.HasFlag(ModalityFlags.RequiresBackgroundImportAfterRecording) &&
                                        !_helper.Modality.RecordNode.IsNicOneRecorder &&
                                        !_helper.Modality.RecordNode.IsTrackitRecorder)
                                    {
                                        throw new NotSupportedException();
                                    }

                                    // A cancel from the exit action during the steps above ends
                                    // the task as canceled here. That sends the continuation into
                                    // its cancel branch.
                                    _cancellation.Token.ThrowIfCancellationRequested();
                                }
                                catch (NotSupportedException)
                                {
                                    throw new Exception("UnableToAutoImportRecordingString");
                                }
                                catch (InvalidOperationException ex)
                                {
                                    // The error is reported here and then rethrown. The
                                    // continuation skips its own reporting for exactly this single
                                    // InvalidOperationException case.
                                    State.Error = new Exception(ex.Message);
                                    throw;
                                }
                                
                            }, _cancellation.Token).ContinueWith(t =>
                                                                 {
                                                                    // No continuation options are given, so this runs
                                                                    // whether the task completed, faulted or was
                                                                    // canceled.
                                                                    _logger.Info("Running continuation task");
                                                                    try
                                                                    {
                                                                        // The token was cancelled before or during the
                                                                        // background steps. Modalities without their own
                                                                        // workflow control are then moved one state back and
                                                                        // unlocked, and other views are told the state
                                                                        // changed. Import and split detection are not set
                                                                        // up.
                                                                        if ((t.IsCanceled))
                                                                        {
                                                                            if (!currentExam.ExamType.Modality.CanChangeWorkflowState)
                                                                            {
                                                                                _PatientDataSource.MoveToPreviousWorkflowState(currentExam.ExamId);
                                                                                _PatientDataSource.UnlockExam(currentExam.ExamId);
                                                                                State.LocalPropertyChanged(LocalServiceHint.CurrentExamStateChanged, currentExam.ExamId);
                                                                            }
                                                                            return;
                                                                        }

                                                                        // A fault also ends the continuation, with no import
                                                                        // and no split detection.
                                                                        if (t.IsFaulted)
                                                                        {
                                                                            // Just to prevent compiler warning, this is already checked.
                                                                            if (t.Exception != null && (t.Exception.InnerExceptions.Count == 1 && t.Exception.InnerExceptions[0] is InvalidOperationException))
                                                                            {
                                                                                return;
                                                                            }
                                                                            // Other failures are logged, and each inner
                                                                            // exception is assigned to State.Error in turn, so
                                                                            // the last one is what remains set.
                                                                            if (t.Exception != null)
                                                                            {
                                                                                _logger.Error(t.Exception);
                                                                                
                                                                                    foreach (var exception in t.Exception.InnerExceptions)
                                                                                    {
                                                                                        State.Error = exception;
                                                                                    }
                                                                            }

                                                                            return;
                                                                        }

                                                                        // Standalone or bedside acquisition, or a modality
                                                                        // without the background import flag, stops here.
                                                                        // None of these cases gets an import or split
                                                                        // detection.
                                                                        if (State.IsStandaloneAcquisition ||
                                                                            State.IsBedsideAcquisition ||
                                                                            !flags.HasFlag(ModalityFlags
                                                                                .RequiresBackgroundImportAfterRecording))
                                                                        {
                                                                            return;
                                                                        }

                                                                        if (flags.HasFlag(ModalityFlags
                                                                            .RequiresBackgroundImportAfterRecording))
                                                                        {
                                                                            _logger.Info(
                                                                                "Setting up auto import for ExamId: " +
                                                                                examId + ", Path: " + examPath);

                                                                            // Request access from Server.
                                                                            _helper.AccessCode =  _PatientDataSource.RequestAccessManualRelease(examId, 0x11EF);
                                                                            
                                                                            // The access code is kept on _helper, so every later
                                                                            // split import reuses it. UploadOnMove picks the
                                                                            // online import mode.
                                                                            _Import(examId, examPath,
                                                                                    flags.HasFlag(ModalityFlags.UploadOnMove), _helper.AccessCode);
                                                                        }

                                                                        // The first recorded exam counts as 1. The handler
                                                                        // pre-increments the counter, so the first split
                                                                        // gets 2 and the next gets 3.
                                                                        var splitNo = 1;


                                                                        // The handler captures currentExam, splitNo and
                                                                        // flags from this continuation, and it is attached
                                                                        // before detection starts. Errors in one split are
                                                                        // caught into State.Error and are not passed on into
                                                                        // the helper.
                                                                        _helper.RecordingSplit +=
                                                                            (newPath, started) =>
                                                                            {
                                                                                _logger.Info(
                                                                                    "Recording split detected: " +
                                                                                    newPath);
                                                                                try
                                                                                {
                                                                                    // Each split becomes a new exam copied from the
                                                                                    // previous one, with a fresh ExamId and a numbered
                                                                                    // Id. For example, "FENVEZA (2)" followed by "FENVEZA (3)".
                                                                                    // Reassigning currentExam makes the next split copy
                                                                                    // this one.
                                                                                    currentExam = new Exam(currentExam)
                                                                                    {
                                                                                        ExamId = Guid.NewGuid(),
                                                                                        Id =
                                                                                            _GetUniqueExamId(
                                                                                                currentExam.Id,
                                                                                                ++splitNo),
                                                                                        RecordedDate = started,
                                                                                        RecordedPath =
                                                                                            newPath
                                                                                    };

                                                                                    using (new WaitCursor(true))
                                                                                    {
                                                                                        // The split is stored as a new exam record. In
                                                                                        // acquire mode it is also registered, and it is
                                                                                        // imported from its own path under the shared access
                                                                                        // code, just as the first exam was.
                                                                                        _PatientDataSource.InsertExam
                                                                                            (
                                                                                                currentExam);

                                                                                        if (State.IsAcquire)
                                                                                        {
                                                                                            _PatientDataSource
                                                                                                .RegisterExam2(
                                                                                                    currentExam);
                                                                                        }

                                                                                        if
                                                                                        (flags.HasFlag(
                                                                                            ModalityFlags
                                                                                                .RequiresBackgroundImportAfterRecording))
                                                                                        {
                                                                                            _Import(
                                                                                                currentExam.ExamId,
                                                                                                newPath,
                                                                                                flags.HasFlag(ModalityFlags
                                                                                                    .UploadOnMove),
                                                                                                _helper.AccessCode);
                                                                                        }
                                                                                    }
                                                                                }
                                                                                catch (Exception ex)
                                                                                {
                                                                                    State.Error = ex;
                                                                                }
                                                                            };

                                                                        // Starts detecting recording splits.
                                                                        _logger.Info("add prevent exit");
                                                                        // The helper is registered as preventing exit while
                                                                        // split detection runs; the exit action removes it
                                                                        // again.
                                                                        State.AddPreventFromExiting(_helper);
                                                                        _logger.Info("start detect recording split");
                                                                        // Detection uses the current field token, the same
                                                                        // one the exit action cancels.
                                                                        _helper.StartDetectRecordingSplit(_cancellation.Token);
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        _logger.Error(ex);
                                                                        State.Error = ex;
                                                                    }
                                                                    finally
                                                                    {
                                                                        // Every return above also passes through here. Only
                                                                        // this run's source is disposed; a newer source
                                                                        // swapped in by a later ExecuteRecord is left alone.
                                                                        if (_cancellation != null && ReferenceEquals(_cancellation, ownCancellation))
                                                                        {
                                                                            _cancellation.Dispose();
                                                                            _cancellation = null;
                                                                        }
                                                                    }
                                                                });
        }

        #endregion //private Task _PerformPostLaunchRecorderActionsAsync(Visit visit, Exam currentExam)


        #region private string _GetUniqueExamId(string currentId, int splitNo)

        /// <summary>
        /// Only the first match counts, so the id ends at the first character that is not a word
        /// character, hyphen or whitespace. For example, "A.B" with splitNo 2 gives "A (2)". A
        /// trailing "(n)" is replaced with splitNo, not increased. When no id is found, for example
        /// for "(5)", the whole currentId is kept, which gives "(5) (3)".
        /// </summary>
        private string _GetUniqueExamId(string currentId, int splitNo)
        {
            try
            {
                // The id group takes leading word characters, hyphens and spaces, and a trailing
                // "(n)" goes to no. For example, "FENVEZA 12 (2)" gives id "FENVEZA 12 ", which is
                // trimmed, and with splitNo 3 the result is "FENVEZA 12 (3)".
                var r = new Regex(@"(?<id>(\w+\-*\s*)+)(\((?<no>[0-9]+)\))*");
                var m = r.Match(currentId);
                var id = m.Groups["id"].Value;
                var no = m.Groups["no"].Value;

                if (string.IsNullOrEmpty(id))
                {
                    id = currentId;
                }

                return string.Format("{0} ({1})", id.TrimEnd(' '), splitNo);
            }
            catch (Exception ex)
            {
                // The error is reported, and the plain fallback below is returned instead.
                State.Error = ex;
            }

            // This is the fallback when matching throws. It appends the number with no separator,
            // for example "FENVEZA" and 3 give "FENVEZA3".
            return currentId + splitNo;
        }

        #endregion //private string _GetUniqueExamId(string currentId, int splitNo)


        #region private void _Import(Guid examId, string examPath, bool online, Guid accessCode)

        /// <summary>
        /// Builds an import request for one path, accepting every distinct file extension in
        /// State.FileFormats, and hands it to State.AutoImport with the same online flag. Online
        /// requests carry the access code. Offline ones instead wait for the recorder, and they
        /// compress only when the state is neither desktop nor acquire.
        /// </summary>
        private void _Import(Guid examId, string examPath, bool online, Guid accessCode)
        {
            ExamDataImportInfo ep;

            if (online)
            {
                ep = new ExamDataImportInfo(State.LoginViewModel.SelectedConnection.ServerCertificateThumbprint,
                                            examId,
                                            new[]
                                            {
                                                new ImportFileInfo(examPath,
                                                                   State.FileFormats.Select(ff => ff.FileExtension).
                                                                       Distinct())
                                            },
                                            true);
                ep.AccessCode = accessCode;
            }
            else
            {
                ep = new ExamDataImportInfo(State.LoginViewModel.SelectedConnection.ServerCertificateThumbprint,
                                                        examId,
                                                        new[]
                                                        {
                                                        new ImportFileInfo(examPath,
                                                                           State.FileFormats.Select(ff => ff.FileExtension).
                                                                               Distinct())
                                                        },
                                                        false, default(ImportBehavior?), default(FileTransferJobType))
                           {
                               WaitForRecorder = true,
                               Compress = (!State.IsDesktop && !State.IsAcquire)
                           };
            }

            State.AutoImport(ep, online);
        }

        #endregion //private void _Import(Guid examId, string examPath, bool online, Guid accessCode)


        #region protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)

        /// <summary>
        /// After the base handling, a DictationInfoUpdated hint rewrites patient info to the
        /// recorder. This happens only while a non-Nic1 recording has left _helper set. The visit
        /// is loaded by the exam's VisitId when it is missing, and nothing is written when neither
        /// is available.
        /// </summary>
        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            base._RefreshProperty(hint, uniqueId);

            if (hint == LocalServiceHint.DictationInfoUpdated)
            {
                if (_helper != null)
                {
                    var visit = Visit;

                    if ((visit == null) && (Exam != null))
                    {
                        visit = _PatientDataSource.GetVisit(Exam.VisitId);
                    }

                    if (visit != null)
                    {
                        var pat = _PatientDataSource.GetPatient(visit.PatientId);
                        // Passes true here, while the first write after launch passes false.
                        _helper.WritePatientInfo(pat, true);
                    }
                }
            }
        }

        #endregion //protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)


        #region protected override void _AddExamPropertiesAccessedAuditTrailIfAppropriate()

        /// <summary>
        /// Records an AccessExam audit entry with the localized text. The null-conditional call
        /// skips everything, arguments included, when there is no data source.
        /// </summary>
        protected override void _AddExamPropertiesAccessedAuditTrailIfAppropriate()
        {
            var auditText = _LoadString("ExamPropertiesAccessedString");

            _PatientDataSource?.AddAuditTrail(State.LoginViewModel.LoggedInUser,
                                              FixedAuditActions.AccessExam, _exam.ExamId,
                                              auditText);
        }

        #endregion //protected override void _AddExamPropertiesAccessedAuditTrailIfAppropriate()
    }
}
