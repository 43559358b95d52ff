/*
 * Builds the exam-level workflow panel for a patient screen: from the selected Exam it derives an
 * ordered row of WorkflowStateHelper items and a single QuickCommandHelper, and it exposes dialog,
 * archive, upload, remote-control and finalize commands. Setting Exam drives everything. It
 * rewires the exam's PropertyChanged handler, copies ReadOnly, resets the quick command, rebuilds
 * the workflow through _SetupWorkflow and raises change notifications for the bound properties.
 * Only the helper for the next state and the one for the previous state are given executable
 * commands. Their commands move the exam through _PatientDataSource and then report the change
 * through State.LocalPropertyChanged. Most failures are caught and sent to State.Error, a message
 * box or the logger instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;

namespace ralvaTra.Patient.ViewModels {
    public class ExamWorkflowStateViewModel : PatientViewModelBase {

        /// <summary>
        /// One step in the workflow row. It carries position flags relative to the exam's current
        /// state and a composite command that runs every command in WorkflowStateCommands.
        /// </summary>
        public class WorkflowStateHelper {

            public override string ToString() {
                return WorkflowStateName;
            }

            public WorkflowStateHelper() {
                WorkflowStateCommands = new List<Command>();
                // CanExecute reads CanExecuteCommand live, so changing the flag after construction
                // gates the composite command without rebuilding it.
                WorkflowStateCommand = new Command(() => CanExecuteCommand, _ExecuteAllCommands);
            }

            /// <summary>
            /// Runs the listed commands in insertion order. Null entries and commands whose own
            /// CanExecute is false are skipped, so each inner command keeps its own gate on top of
            /// CanExecuteCommand.
            /// </summary>
            private void _ExecuteAllCommands() {
                foreach (var cmd in WorkflowStateCommands) {
                    if (cmd != null && cmd.CanExecute(null)) {
                        cmd.Execute(null);
                    }
                }
            }

            public WorkflowState WorkflowState { get; set; }

            public bool IsSelected { get; set; }
            public bool IsPrevious { get; set; }
            public bool IsNext { get; set; }
            public bool IsFirstWorkflowState { get; set; }
            public bool IsLastWorkflowState { get; set; }
            public bool IsPast { get; set; }
            public bool CanExecuteCommand { get; set; }
            public List<Command> WorkflowStateCommands { get; private set; }
            public List<Command> ExtraWorkflowStateCommands { get; private set; }
            public Command WorkflowStateCommand { get; private set; }
            public Command ExtraWorkflowStateCommand { get; private set; }

            public string WorkflowStateName {
                get {
                    return WorkflowState.WorkflowStateName;
                }
            }

            public string ToolTipText { get; set; }
        }

        /// <summary>
        /// Describes the one quick-action button. It pairs the command to run with a Visibility
        /// value that tells the view which button variant to show.
        /// </summary>
        public class QuickCommandHelper {
            public enum ButtonVisibility {
                Review,
                Record,
                Retrieve
            }

            public bool CanRecord { get; set; }
            public bool IsGlacierArchived { get; set; }
            public Command Command { get; set; }

            /// <summary>
            /// Precedence is Retrieve, then Record, then Review. For example, an exam with
            /// IsGlacierArchived false and CanRecord true gives Record.
            /// </summary>
            public ButtonVisibility Visibility {
                get {
                    if (IsGlacierArchived) {
                        return ButtonVisibility.Retrieve;
                    } else if (CanRecord) {
                        return ButtonVisibility.Record;
                    } else {
                        return ButtonVisibility.Review;
                    }
                }
            }
        }

        private static ILog _logger = LogManager.GetLogger(typeof(PatientViewModelBase));

        /// <summary>
        /// Holds the window handed back by the most recent ShowTransparentDialog call. _LoggedOut
        /// closes it.
        /// </summary>
        protected object _popupWindow;
        public WorkflowStateHelper[] WorkflowStates { get; private set; }

        public QuickCommandHelper QuickCommand { get; private set; }
        /// <summary>
        /// Each read creates a new Command instance, so a binding never gets a cached instance
        /// here.
        /// </summary>
        public Command QuickArchiveCommand {
            get {
                return new Command(_CanQuickArchive, _ExecuteQuickArchive);
            }
        }
        /// <summary>
        /// Reports false when no exam is selected.
        /// </summary>
        public bool Archive {
            get {
                return _exam != null ? _exam.Archived : false;
            }
        }

        private bool _isQuickArchiveVisible;

        public bool IsQuickArchiveVisible {
            get {
                return _isQuickArchiveVisible;
            }
            set {
                _isQuickArchiveVisible = value;
                _SendPropertyChanged("IsQuickArchiveVisible");
            }
        }

        /// <summary>
        /// Path of a marker file whose first line holds the id of the exam being recorded.
        /// _ExecuteFinalizeRecording reads it to refuse finalizing that exam.
        /// </summary>
        readonly string _powerlossFilePath = Path.Combine(CommonPaths.CommonAppDataClient, "RecordingFile.powerloss");

        /// <summary>
        /// Starts with no workflow row and a placeholder quick command until Exam is set. The other
        /// exam commands are public settable properties that the owner assigns.
        /// </summary>
        public ExamWorkflowStateViewModel(IPatientData source, PatientStateManager state)
            : base(source, state, true) {
            WorkflowStates = null;
            _ResetQuickCommand();
            RemoteControlCommand = new Command(_CanRemoteControl, _ExecuteRemoteControl);
            UploadExamCommand = new Command(_CanUploadExam, _ExecuteUploadCommand);
        }

        private Command _bfDisplayExamHistoryCommand;

        /// <summary>
        /// Built lazily on first read and reused afterwards, so bindings always see the same
        /// instance. The next two command properties follow the same pattern.
        /// </summary>
        public Command DisplayExamHistoryCommand {
            get {
                if (_bfDisplayExamHistoryCommand == null) {
                    _bfDisplayExamHistoryCommand = new Command(_CanDisplayExamHistory, _ExecuteDisplayExamHistory);
                }
                return _bfDisplayExamHistoryCommand;
            }
        }


        private bool _CanDisplayExamHistory() {
            // The ternary binds after the &&: with an exam selected and offline exams hidden, the
            // result is whether ExamPatientView grants View, and a null view gives false. Every
            // other case gives false.
            return Exam != null && !ShowOfflineExams ? ExamPatientView?.AccessLevel.HasFlag(AccessLevel.View) ?? false : false;
        }

        /// <summary>
        /// Resolves each movement's user and its old and new workflow state from State's cached
        /// lists before showing the history dialog.
        /// </summary>
        private void _ExecuteDisplayExamHistory() {
            try {
                if (Exam == null) {
                    return;
                }
                var movements = _PatientDataSource.GetMovements(Exam.ExamId);
                foreach (var movement in movements) {
                    // SingleOrDefault throws if two users share an id. That exception lands in the
                    // catch below and appears as a Change Log Error message.
                    movement.User = State.AllUsers.SingleOrDefault(u => u.UserId == movement.UserId);
                    movement.NewWorkflowState = State.WorkflowStates.FirstOrDefault(w => w.WorkflowStateId == movement.NewWorkflowStateId);
                    movement.OldWorkflowState = State.WorkflowStates.FirstOrDefault(w => w.WorkflowStateId == movement.OldWorkflowStateId);
                }

                _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Signum.Controls.ExamControls.ExamHistoryDialog", "ralvaTra.Signum.Controls", new { movements }, 1, true, out _popupWindow, true);
            } catch (Exception exception) {
                _GetService<IMessageBoxService>().ShowErrorMessage("Change Log Error", exception.Message);
            }
        }

        private Command _bfDisplayClinicalHistoryCommand;

        public Command DisplayClinicalHistoryCommand {
            get {
                if (_bfDisplayClinicalHistoryCommand == null) {
                    _bfDisplayClinicalHistoryCommand = new Command(_CanDisplayClinicalHistory, _ExecuteDisplayClinicalHistory);
                }
                return _bfDisplayClinicalHistoryCommand;
            }
        }


        private bool _CanDisplayClinicalHistory() {
            // Enabling only needs a patient view. The View access check happens at execution time,
            // so a user without access gets an Access Denied message instead of a disabled
            // command.
            return Exam != null && !ShowOfflineExams ? ExamPatientView != null : false;
        }

        private void _ExecuteDisplayClinicalHistory() {
            try {
                if (ExamPatientView?.AccessLevel.HasFlag(AccessLevel.View) ?? false) {
                    // Loads the patient afresh from the data source by id rather than using
                    // ExamPatientView, then shows the stored history read-only at 500 by 300.
                    var patient = _PatientDataSource.GetPatient(ExamPatientView.PatientId);
                    _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Signum.Controls.CommonControls.MultilineTextDialog", "ralvaTra.Signum.Controls", new { title = patient.Id + " " + patient.FullName + " " + _LoadString("PatientHistoryString"), text = patient.PatientHistory, height = 300, width = 500, isEditable = false }, 1, true, out _popupWindow, false);
                } else {
                    _GetService<IMessageBoxService>().ShowErrorMessage("Clinical History Error", _LoadString("AccessDeniedString"));
                }
            } catch (Exception exception) {
                _GetService<IMessageBoxService>().ShowErrorMessage("Clinical History Error", exception.Message);
            }
        }

        private Command _bfDisplayManageReportsCommand;

        public Command DisplayManageReportsCommand {
            get {
                if (_bfDisplayManageReportsCommand == null) {
                    _bfDisplayManageReportsCommand = new Command(_CanDisplayManageReports, _ExecuteDisplayManageReports);
                }
                return _bfDisplayManageReportsCommand;
            }
        }

        private bool _CanDisplayManageReports() {
            return !ShowOfflineExams && Exam != null;
        }

        private void _ExecuteDisplayManageReports() {
            try {
                // Hands the reports view model a freshly loaded copy of the exam. The using block
                // disposes the view model once ShowTransparentDialog returns.
                using (var vm = new ReportsListViewModel(_PatientDataSource, State) {
                    Exam = _PatientDataSource.GetExam(Exam.ExamId)
                }) {
                    _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Signum.Controls.ExamControls.ExamReportsDialog", "ralvaTra.Signum.Controls", vm, 1, true, out _popupWindow,false);
                }
            } catch (Exception exception) {
                _GetService<IMessageBoxService>().ShowErrorMessage("Reports Error", exception.Message);
            }
        }

        private bool _isReadOnly;

        public override bool IsReadOnly {
            get {
                return _isReadOnly;
            }
            set {
                _isReadOnly = value;
                _SendPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Every condition must hold. An exam must be selected and not anonymous, the state
        /// manager's runtime type must not be named LightPatientStateManagerProxy, the exam must
        /// allow remote control, the current user needs the RemoteHardwareControl flag, and this
        /// station must not be the acquire station.
        /// </summary>
        protected virtual bool _CanRemoteControl() {
            if (_exam == null) return false;
            if (_exam.Anonymous) return false;
            if (State.GetType().Name.Equals("LightPatientStateManagerProxy")) return false;
            return (_exam.CanRemoteControl && _exam.CurrentUserAccessLevel.HasFlag(AccessLevel.RemoteHardwareControl) && !State.IsAcquire);
        }

        protected virtual void _ExecuteRemoteControl() {
            using (new WaitCursor(false)) {
                var visit = new Visit();
                visit.VisitId = Exam.VisitId;
                var exam = Exam;
                var auditMessage = "Initiated Remote Control of exam: " + Exam?.Id;
                // The audit entry is written before the launch, so it is recorded even if
                // LaunchRemoteControl then fails.
                _PatientDataSource.AddAuditTrail(State.LoginViewModel.LoggedInUser, FixedAuditActions.RemoteControlExam, Exam.ExamId, auditMessage);
                _GetService<ILaunchService>().LaunchRemoteControl(new object[] { exam, visit });
            }
        }

        public string RemoteControlNotLicensedString {
            get {
                // Non-null only for an exam in Recording whose remote control cannot run and whose
                // HasLicenseToRemote is explicitly false. When Exam is null the comparison with
                // false fails, so the result is null.
                if (Exam?.WorkflowStateId == FixedWorkflowStates.Recording && !RemoteControlCommand.CanExecute(null) && Exam?.HasLicenseToRemote == false) {
                    return "Remote Control is not  available, possibly it is not a licensed feature on the Acquisition machine";
                }
                return null;
            }
        }

        public string RemoteReviewNotLicensedString {
            get {
                if (Exam?.WorkflowStateId == FixedWorkflowStates.Recording && !ReviewExamQuickCommand.CanExecute(null) && Exam?.HasLicenseToRemote == false) {
                    return "Remote Review is not available, possibly it is not a licensed feature on the Acquisition machine";
                }

                return null;
            }
        }

        public Command ScheduleExamCommand { get; set; }
        public Command RecordExamCommand { get; set; }
        public Command UploadExamCommand { get; set; }
        public Command ReviewExamQuickCommand { get; set; }
        public Command RetrieveFromGlacierCommand { get; set; }
        public Command ReviewExamCommand { get; set; }
        public Command CreateReportCommand { get; set; }
        public Command RemoteControlCommand { get; set; }
        public Command StartApplicationCommand { get; set; }
        public Command NavigateToImportCommand { get; set; }


        /// <summary>
        /// Restore requires a writable view and an exam that is both flagged Archived and sitting
        /// in the Archived workflow state.
        /// </summary>
        private bool _CanRestoreSelectedExam() {
            return !_isReadOnly && _exam != null
                    && _exam.Archived
                    && _exam.WorkflowStateId == FixedWorkflowStates.Archived;
        }

        private bool _CanArchiveSelectedExam() {
            // A read-only view never allows archiving. Otherwise the exam's own CanArchive
            // decides, and a missing exam gives false.
            return _isReadOnly ? false : _exam?.CanArchive ?? false;
        }

        private bool _CanQuickArchive() {
            try {
                // Quick archive also requires that the exam has no pending transfer and is not in
                // Recording. Any exception thrown while evaluating is logged and treated as false.
                return _CanArchiveSelectedExam() && _exam != null && !_exam.CanTransfer && _exam.WorkflowStateId != FixedWorkflowStates.Recording;
            } catch (Exception e) {
                _Logger.Error(e);
                return false;
            }
        }

        private void _ExecuteQuickArchive() {
            try {
                var selectedExam = Exam;
                // Only an explicit No cancels. Any other result from the question goes ahead with
                // the archive.
                if (MessageBoxResult.No == _GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("ArchiveString"), string.Format(_LoadString("ConfirmArchiveString"), selectedExam.Id))) return;
                State.ShowBalloonMessage_TaskStartingExam(_LoadString("ArchiveString"), selectedExam.Id);
                _PatientDataSource.InstantArchive(selectedExam.ExamId);
                // Hides the quick-archive button straight away once the request has been handed to
                // InstantArchive.
                IsQuickArchiveVisible = false;
            } catch (Exception exception) {
                State.Error = exception;
            }
        }


        /// <summary>
        /// Installs a placeholder whose command can never execute, with CanRecord true so the view
        /// shows the Record variant. It is used until _SetupWorkflowStates supplies the real one.
        /// </summary>
        private void _ResetQuickCommand() {
            QuickCommand = new QuickCommandHelper();
            QuickCommand.CanRecord = true;
            QuickCommand.Command = new Command(() => false, () => {});
            _SendPropertyChanged("QuickCommand");
        }

        private bool _CanUploadExam() {
            return Exam != null && Exam.CanTransfer;
        }

        private void _ExecuteUploadCommand() {
            // A non-empty Exam.Path means data already exists on the server side, so the user must
            // confirm overwriting it. No cancels the sync.
            if (!string.IsNullOrEmpty(Exam.Path) && MessageBoxResult.No == _GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("OverwriteExamDataString"), _LoadString("ExamPartiallyUploadedString"))) return;
            State.SyncExamDataToServer(Exam);
        }

        private Exam _exam;

        public Exam Exam {
            get {
                return _exam;
            }
            // The handler moves from the old exam to the new one, so only the current exam's
            // changes trigger a rebuild.
            set {
                if (_exam != null) {
                    _exam.PropertyChanged -= _ExamPropertyChanged;
                }
                _exam = value;


                if (_exam != null) {
                    _exam.PropertyChanged += _ExamPropertyChanged;
                    // IsReadOnly must be set before _SetupWorkflow because the helper commands and
                    // IsQuickArchiveVisible read it. When the new value is null, the previous
                    // IsReadOnly is kept.
                    IsReadOnly = _exam.ReadOnly;
                }

                _ResetQuickCommand();

                // Clearing WorkflowStates first means a null exam, a state manager that is not
                // ready, or a failed build all leave the row empty rather than showing the
                // previous exam's states.
                WorkflowStates = null;
                if (_exam != null) {
                    _SetupWorkflow();
                }

                IsQuickArchiveVisible = _CanQuickArchive();

                // The derived properties are announced after all rebuilding, so bindings read
                // consistent values.
                _SendPropertyChanged("Exam");
                _SendPropertyChanged("WorkflowStates");
                _SendPropertyChanged("PreviousWorkflowState");
                _SendPropertyChanged("CurrentWorkflowState");
                _SendPropertyChanged("NextWorkflowState");
                _SendPropertyChanged("Archive");
                _SendPropertyChanged("RemoteControlNotLicensedString");
                _SendPropertyChanged("RemoteReviewNotLicensedString");
            }
        }

        private void _ExamPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only an ExamType change rebuilds the row, because the states are filtered by the
            // exam type id.
            if (e.PropertyName == "ExamType") {
                if (Exam != null) {
                    _SetupWorkflow();
                }
            }
        }

        private void _SetupWorkflow() {
            // With State not ready the row is left as it is. After an Exam change that means null,
            // and after an ExamType change it keeps the old row.
            if (!State.IsReady)
                return;
            if (_exam.WorkflowStateId == Guid.Empty) {
                _SetupWorkflowStateForNewExam();
            } else {
                _SetupWorkflowStates();
            }


            _SendPropertyChanged("WorkflowStates");
        }

        private void _SetupWorkflowStateForNewExam() {
            WorkflowStates = null;
        }

        /// <summary>
        /// Builds one helper per state of the exam's type in WorkflowOrder and marks them relative
        /// to the exam's current state. Any exception, such as duplicate matches in SingleOrDefault
        /// or Single, is logged, and WorkflowStates and QuickCommand are left unchanged.
        /// </summary>
        public void _SetupWorkflowStates() {
            try {
                if (Exam == null) {
                    return;
                }
                if (State.PopulatedWorkflowStates == null) {
                    _Logger.Warn("PopulatedWorkflowStates == null");
                    return;
                }
                var workflowStates = State.PopulatedWorkflowStates
                    .Where(w => w.ExamTypeId == Exam.ExamTypeId).OrderBy(o => o.WorkflowOrder).ToList();
                var selectedWorkflowState = State.PopulatedWorkflowStates.SingleOrDefault(w => w.ExamTypeId == Exam.ExamTypeId && w.WorkflowStateId == Exam.WorkflowStateId);
                // If the exam's current state is not among the populated states for its type,
                // nothing is built or replaced.
                if (selectedWorkflowState == null)
                    return;
                int selectedIndex = workflowStates.IndexOf(selectedWorkflowState);

                var allWorkflowStateHelpers = new List<WorkflowStateHelper>();
                for (int i = 0; i < workflowStates.Count; i++) {
                    allWorkflowStateHelpers.Add(new WorkflowStateHelper() { });
                    var curWorkflowStateHelper = allWorkflowStateHelpers[i] = new WorkflowStateHelper();
                    curWorkflowStateHelper.WorkflowState = workflowStates[i];
                    // IsPast includes the selected state itself. With selectedIndex 2, indices 0
                    // to 2 are past, index 1 is previous and index 3 is next.
                    curWorkflowStateHelper.IsPast = i <= selectedIndex;
                    curWorkflowStateHelper.IsSelected = workflowStates[i] == selectedWorkflowState;
                    curWorkflowStateHelper.IsPrevious = i == selectedIndex - 1;
                    curWorkflowStateHelper.IsNext = i == selectedIndex + 1;
                    curWorkflowStateHelper.IsFirstWorkflowState = workflowStates[i] == workflowStates.First();
                    curWorkflowStateHelper.IsLastWorkflowState = workflowStates[i] == workflowStates.Last();
                    // Defaults to disabled. Only the next and the previous helpers are given
                    // commands and may be enabled below.
                    curWorkflowStateHelper.CanExecuteCommand = false;



                    if (curWorkflowStateHelper.IsNext) {
                        curWorkflowStateHelper.CanExecuteCommand = !IsReadOnly;
                        // The default next-state command captures this value now, so later changes
                        // to CanExecuteCommand in the branches below do not change that command's
                        // own CanExecute.
                        var canExecute = curWorkflowStateHelper.CanExecuteCommand;
                        var needsDefaultCommand = true;
                        // A state linked to an application or a report type gets that command in
                        // front of any state-specific command, so it runs first when the composite
                        // command executes.
                        if (curWorkflowStateHelper.WorkflowState.PatientApplicationId.HasValue) {
                            curWorkflowStateHelper.WorkflowStateCommands.Add(StartApplicationCommand);
                        }
                        if (curWorkflowStateHelper.WorkflowState.ReportTypeId.HasValue) {
                            curWorkflowStateHelper.WorkflowStateCommands.Add(CreateReportCommand);
                        }
                        if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Scheduled) {
                            curWorkflowStateHelper.WorkflowStateCommands.Add(ScheduleExamCommand);
                            needsDefaultCommand = false;
                        } else if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Recording) {
                            // Moving into Recording can only be started on an acquire station.
                            // Elsewhere the step is shown but disabled.
                            if (State.IsAcquire) {
                                curWorkflowStateHelper.WorkflowStateCommands.Add(RecordExamCommand);
                            } else {
                                curWorkflowStateHelper.CanExecuteCommand = false;
                            }
                            needsDefaultCommand = false;
                        } else if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Recorded) {
                            curWorkflowStateHelper.CanExecuteCommand = false;
                            if (State.IsAcquire) {
                                // Finalizing is only offered on an acquire station, and the
                                // enabled flag is evaluated once here from _CanFinalizeRecording.
                                curWorkflowStateHelper.CanExecuteCommand = _CanFinalizeRecording();
                                Command cmd = new Command(_CanFinalizeRecording, _ExecuteFinalizeRecording);
                                curWorkflowStateHelper.WorkflowStateCommands.Add(cmd);
                            }
                            needsDefaultCommand = false;
                        } else if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Uploaded) {
                            curWorkflowStateHelper.CanExecuteCommand = UploadExamCommand.CanExecute(null);
                            curWorkflowStateHelper.WorkflowStateCommands.Add(UploadExamCommand);
                            needsDefaultCommand = false;
                        } else if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Reviewed) {
                            curWorkflowStateHelper.CanExecuteCommand = ReviewExamQuickCommand.CanExecute(null);
                            curWorkflowStateHelper.WorkflowStateCommands.Add(ReviewExamCommand);
                            needsDefaultCommand = false;
                        } else if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Import) {
                            needsDefaultCommand = false;
                            curWorkflowStateHelper.WorkflowStateCommands.Add(NavigateToImportCommand);
                        } else if (curWorkflowStateHelper.WorkflowState.WorkflowStateId == FixedWorkflowStates.Archived) {
                            curWorkflowStateHelper.CanExecuteCommand = _CanArchiveSelectedExam();
                        }
                        // Reached for custom states and for Archived. These advance through
                        // ExecuteNextWorkflowStateCommand.
                        if (needsDefaultCommand) {

                            curWorkflowStateHelper.WorkflowStateCommands.Add(new Command(() => canExecute, ExecuteNextWorkflowStateCommand));
                        }
                    } else if (curWorkflowStateHelper.IsPrevious) {
                        curWorkflowStateHelper.CanExecuteCommand = !IsReadOnly;
                        // Going back is blocked while the exam is in Recording, Recorded or
                        // Uploaded.
                        if (selectedWorkflowState.WorkflowStateId == FixedWorkflowStates.Recording) {
                            curWorkflowStateHelper.CanExecuteCommand = false;
                        } else if (selectedWorkflowState.WorkflowStateId == FixedWorkflowStates.Recorded) {
                            curWorkflowStateHelper.CanExecuteCommand = false;
                        } else if (selectedWorkflowState.WorkflowStateId == FixedWorkflowStates.Uploaded) {
                            curWorkflowStateHelper.CanExecuteCommand = false;
                        } else if (selectedWorkflowState.WorkflowStateId == FixedWorkflowStates.Archived) {
                            // True only when the user's access level has no flags outside View,
                            // Modify and Transfer. View with Modify passes, while View with
                            // RemoteHardwareControl fails.
                            curWorkflowStateHelper.CanExecuteCommand = (Exam.CurrentUserAccessLevel & (AccessLevel.View | AccessLevel.Modify | AccessLevel.Transfer)) == Exam.CurrentUserAccessLevel;
                        }
                        var canExecute = curWorkflowStateHelper.CanExecuteCommand;
                        curWorkflowStateHelper.WorkflowStateCommands.Add(new Command(() => canExecute, ExecutePreviousWorkflowStateCommand));
                    }
                    _SetWorkflowTooltipString(curWorkflowStateHelper);
                }
                var quickCommand = new QuickCommandHelper();
                // Single requires exactly one Recording state for the exam type. Otherwise it
                // throws and the build ends in the catch.
                var recordState = workflowStates.Single(s => s.WorkflowStateId == FixedWorkflowStates.Recording);
                var recordStateIdx = workflowStates.IndexOf(recordState);
                
                // Recording is still ahead when the current state sits before it. With Scheduled
                // at 0, Recording at 1 and the exam in Scheduled, 0 < 1 gives CanRecord true.
                quickCommand.CanRecord = selectedIndex < recordStateIdx;
                // Counts as archived to Glacier when the exam is archived and the file name of its
                // Path equals ArchiveName. For example, a Path ending in a.ext with ArchiveName
                // a.ext qualifies.
                quickCommand.IsGlacierArchived = Exam.Archived && Exam.Path != null && Path.GetFileName(Exam.Path) == Exam.ArchiveName;

                // The command is chosen in the order Record, then Retrieve, then Review.
                if (quickCommand.CanRecord) {
                    quickCommand.Command = RecordExamCommand;
                } else if (quickCommand.IsGlacierArchived) {
                    quickCommand.Command = RetrieveFromGlacierCommand;
                } else {
                    quickCommand.Command = ReviewExamQuickCommand;
                }


                WorkflowStates = allWorkflowStateHelpers.OrderBy(h => h.WorkflowState.WorkflowOrder).ToArray();

                QuickCommand = quickCommand;

                _SendPropertyChanged("QuickCommand");
            } catch (Exception exception) {
                _Logger.Error(exception);
            }
        }


        /// <summary>
        /// Refuses to finalize the exam named in the marker file, then opens the recorded file and
        /// marks it finalized. An unreadable or malformed first line makes the Guid constructor
        /// throw, and that exception is reported through State.Error like the others.
        /// </summary>
        private void _ExecuteFinalizeRecording() {
            try {
                if (File.Exists(_powerlossFilePath)) {
                    using (var stream = new FileStream(_powerlossFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                        using (var sr = new StreamReader(stream)) {
                            string recordingExamId = sr.ReadLine();
                            if (Exam.ExamId == new Guid(recordingExamId)) {
                                throw new Exception("The exam is currently Recording. Stop recording using the Acquire Application");
                            }
                        }
                    }
                }

                using (var dataAccess = new ralvaTra.Signum.FileFormats.Signum.SignumDataAccess()) {
                    // If the recorded file cannot be opened, the method stops with an exception
                    // before FinalizeRecording is called.
                    if (!dataAccess.Open(Guid.Empty, Exam.RecordedPath, false)) {
                        throw new Exception("Failed to set the recording to finalized state");
                    }
                    dataAccess.FinalizeRecording();
                }

                // Reports the change to State keyed by the visit id so that the visit's exams can
                // be refreshed.
                State.LocalPropertyChanged(LocalServiceHint.ExamAdded, Exam.VisitId);
            } catch (Exception exception) {
                State.Error = exception;
            }
        }

        /// <summary>
        /// Finalizing is possible only for exams stored locally whose recorded file extension
        /// FixedFileformats.IsFenmerioFENVEZA accepts. Any exception is logged and gives false.
        /// </summary>
        private bool _CanFinalizeRecording() {
            try {
                if (_PatientDataSource == null || Exam == null) return false;
                if (!_PatientDataSource.IsLocal(Exam.ExamId)) return false;
                return FixedFileformats.IsFenmerioFENVEZA(Path.GetExtension(Exam.RecordedPath));
            } catch(Exception e) {
                _logger.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Gives a tooltip only to helpers that can execute. A fixed next state uses its own
        /// resource string, a custom next state formats its name into a generic template, and the
        /// previous state uses the move-back template. All others get null.
        /// </summary>
        private void _SetWorkflowTooltipString(WorkflowStateHelper helper) {
            string toolTip = null;
            if(helper.CanExecuteCommand) {
                var stateId = helper.WorkflowState.WorkflowStateId;
                var isFixed = FixedWorkflowStates.IsFixed(stateId);
                if (helper.IsNext) {


                    if (isFixed) {
                        string s = FixedWorkflowStates.GetWorkflowToolTipResourceStringKey(stateId);
                        toolTip = _LoadString(s);
                    } else {
                        toolTip = string.Format(_LoadString("MoveExamToNextCustomWorkFlowTooltipString"), helper.WorkflowState.WorkflowStateName);
                    }
                } else if (helper.IsPrevious) {
                    toolTip = string.Format(_LoadString("MoveExamBackWorkFlowTooltipString"), helper.WorkflowState.WorkflowStateName);
                }
            }
            
            helper.ToolTipText = toolTip;
        }

        /// <summary>
        /// Moves the exam forward on the data source and then tells State which exam changed.
        /// Errors go to State.Error.
        /// </summary>
        public void ExecuteNextWorkflowStateCommand() {
            try {
                using (new WaitCursor(false)) {
                    _PatientDataSource.MoveToNextWorkflowState(Exam.ExamId);
                    State.LocalPropertyChanged(LocalServiceHint.ExamWorkflowStateChanged, Exam.ExamId);
                }
            } catch (Exception exception) {
                State.Error = exception;
            }
        }

        public void ExecutePreviousWorkflowStateCommand() {
            try {
                using (new WaitCursor(false)) {
                    var mb = _GetService<IMessageBoxService>();
                    var cap = _LoadString("MoveToPreviousWorkflowStateTitleString");
                    var msg = _LoadString("MoveToPreviousWorkflowStateQuestion");
                    // For an archived exam with a known location, a location reported as
                    // disconnected stops the move with an error. A null or false Disconnected
                    // switches the prompt to the restore wording.
                    if(Exam.WorkflowStateId == FixedWorkflowStates.Archived && Exam.ArchiveLocation != null) {
                        if (Exam.ArchiveLocation.Disconnected.HasValue) {
                            if (Exam.ArchiveLocation.Disconnected.Value) {
                                mb.ShowErrorMessage(_LoadString("ErrorString"), string.Format(_LoadString("ArchiveDisconnectedMessageString"), Exam.ArchiveLocation.Label, Exam.ArchiveLocation.Path));
                                return;
                            }
                        }
                        cap = _LoadString("RestoreFromArchiveTitleString");
                        msg = _LoadString("RestoreFromArchiveQuestionString");

                    }
                    // Unlike the quick archive prompt, anything other than Yes cancels here.
                    if (mb.ShowYesNoQuestion(cap, msg) != MessageBoxResult.Yes) return;
                    if (Exam.WorkflowStateId == FixedWorkflowStates.Archived) {
                        State.ShowBalloonMessage_TaskStartingExam(_LoadString("RestoreString"),Exam.Id);
                    }
                    _PatientDataSource.MoveToPreviousWorkflowState(Exam.ExamId);
                    State.LocalPropertyChanged(LocalServiceHint.ExamWorkflowStateChanged, Exam.ExamId);
                }
            } catch (Exception exception) {
                State.Error = exception;
            }
        }

        public ralvaTra.Patient.Data.ExamPatientView ExamPatientView { get; set; }
        public bool ShowOfflineExams { get; set; }

        /// <summary>
        /// Static data refreshes need no work in this view model.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint) {
            
        }

        /// <summary>
        /// Closes the last dialog opened from this view model on logout. Any exception while
        /// closing is logged and not rethrown.
        /// </summary>
        protected override void _LoggedOut(object sender, EventArgs e) {
            try {
                if (_popupWindow != null) {
                    (_popupWindow as Window).Close();
                }
            } catch (Exception ex) {
                _logger.Error(ex);
            }
        }

    }
}
