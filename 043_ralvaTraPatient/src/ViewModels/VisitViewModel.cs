/*
 * Drives the exam list for one visit in the patient screen. Loading a visit by ID fills the
 * observable Exams collection, and a live-sorted view source shows it newest first. Selecting an
 * exam keeps the original as SelectedExam and hands a clone to the edit exam view model. Each
 * command pairs a can-execute check with an execute method, and most execute methods report
 * failures through State.Error or the logger. The commands cover adding, deleting, moving,
 * merging, exporting, transferring, deleting video and importing recorded files. Moving takes two
 * steps: PrepareMove captures the selection and sets IsMoving, then Move or CancelMove uses the
 * captured exams and clears the flag. Changes broadcast elsewhere arrive through _RefreshProperty,
 * which patches, adds or reselects exams in place, and several actions end by reloading the visit
 * through _SetVisit.
 */
namespace ralvaTra.Patient.ViewModels
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Windows.Data;

    using ralvaTra.Branding;
    using ralvaTra.Localization;
    using ralvaTra.Patient.Data;
    using ralvaTra.Patient.Extensions;
    using ralvaTra.Signum.Data;
    using ralvaTra.Signum.FileFormats.Signum;

    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;
    using Toolbox.Utils.UITools;

    using Command = Toolbox.Utils.Command;
    #endregion

    /// <summary>
    /// Exam list
    /// </summary>
    public class VisitViewModel : PatientViewModelBase
    {
        #region Class Member Declarations

        private bool   _isEmailAccessVisible;
        private bool   _isExportVisible;
        /// <summary>
        /// Set by ExecutePrepareMove from SelectedExams and read by both move methods and
        /// ExecuteCancelMove, which reselects its first element and then sets it back to null.
        /// </summary>
        private Exam[] _examsToMove;
        private bool _isMoving;
        /// <summary>
        /// Backing field for Visit; the setter also copies the visit's ReadOnly flag into
        /// IsReadOnly and ends a pending move.
        /// </summary>
        private Visit  _visit;

        /// <summary>
        /// The exams of the current visit.
        /// </summary>
        protected ObservableCollection<Exam> _exams;
        private bool _archived;
        /// <summary>
        /// Stored by _UpdateSelectedExam so that _SetVisit can reselect the same exam after a
        /// reload, for example after a delete or a move; if that exam is gone, nothing is selected.
        /// </summary>
        private Guid _lastSelectedExamId;

        /// <summary>
        /// Holds the exam object as it sits in Exams, not the clone given to EditExamViewModel; the
        /// cancel handler reapplies this object to throw away edits made to the clone.
        /// </summary>
        protected Exam _selectedExam;
        private bool _isDeleteVideoVisible;

        private bool _showExamProperties;
        /// <summary>
        /// Multi-selection from the view, stored as Exam[] by the SelectedExams setter; it drives
        /// delete, prepare-move and the CanEditExam flag.
        /// </summary>
        private Exam[] _selectedExams;

        #endregion // Class Member Declarations

        #region Public Properties

        /// <summary>
        /// Prepare the selected exams, to higlight them while move dialog is shown.
        /// </summary>
        public Command PrepareMoveCommand { get; private set; }

        /// <summary>
        /// Cancels move operation.
        /// </summary>
        public Command CancelMoveCommand { get; private set; }

        /// <summary>
        /// Move exam to selected patient.
        /// </summary>
        public Command MoveCommand { get; private set; }

        /// <summary>
        /// Merges selected exams.
        /// </summary>
        public Command MergeCommand { get; private set; }

        /// <summary>
        /// Adds an exam.
        /// </summary>
        public Command AddCommand { get; private set; }

        /// <summary>
        /// Delete an exam.
        /// </summary>
        public Command DeleteCommand { get; private set; }

        /// <summary>
        /// Export exam.
        /// </summary>
        public Command ExportCommand { get; private set; }

        /// <summary>
        /// Shows email access to exam dialog.
        /// </summary>
        public Command ShowEmailAccessCommand { get; private set; }

        /// <summary>
        /// Transfers exam data to server.
        /// </summary>
        public Command TransferCommand { get; private set; }

        /// <summary>
        /// Runs the spike and seizure algorithm on the exam. 
        /// </summary>
        public Command SpikeAndSeizureCommand
        {
            // Each read builds a new Command instance that wraps the same two private methods.
            get { return new Command(_CanDoSpikeAndSeizure, _ExecuteSpikeAndSeizure); }
        }

        /// <summary>
        /// Deletes video command.
        /// </summary>
        public Command DeleteVideoCommand { get; }

        /// <summary>
        /// Merge exams command.
        /// </summary>
        public Command MergeExamsCommand
        {
            // Like the spike and seizure command, a new Command is created on every read.
            get { return new Command(_CanMergeExams, _ExecuteMergeExams); }
        }

        /// <summary>
        /// Merge command for exams list page
        /// </summary>
        public Command MergeExamsListCommand
        {
            get { return new Command(_CanMergeExamsList, _ExecuteMergeExamsList); }
        }

        /// <summary>
        /// Executes Execute for merge exams list
        /// </summary>
        private void _ExecuteMergeExamsList()
        {
            
        }

        /// <summary>
        /// Determines whether can execute for merge exams list
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute merge exams list; otherwise, <c>false</c>.
        /// </returns>
        private bool _CanMergeExamsList()
        {
            // Needs at least two exams ticked with IncludeInMerge. If Exams is null, Where throws,
            // the error is stored in State.Error and the command stays disabled.
            try
            {
                if(Exams.Where(x => x.IncludeInMerge).ToArray().Length < 2)
                {
                    return false;
                }

                return true;
            }
            catch(Exception error)
            {
                State.Error = error;
            }

            return false;
        }

        /// <summary>
        /// Shows the merge list dialog bound to this view model, where the user ticks exams. It
        /// then builds a label from the localized merged-exams text plus the ticked exam IDs and
        /// passes the label and the ticked exams to State.MergeExams.
        /// </summary>
        private void _ExecuteMergeExams()
        {
            try
            {
                // The dialog edits this view model directly, so the IncludeInMerge flags it sets
                // are read straight from Exams afterwards; a false result aborts without changes.
                if (!(bool) _GetService<IDialogService>().ShowTransparentDialog(
                        "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.MergeExamsList",
                        "ralvaTra.Patient.Controls", this, 0.99))
                {
                    return;
                }

                string finalProduct = _LoadString("MergedExamsString");

                Exam[] mergedExams = this.Exams.Where(x => x.IncludeInMerge).ToArray();

                // Example: if the loaded text is M and the ticked exam IDs are A1, B2 and C3, the
                // label becomes "M A1 - B2 - C3". A space goes before the first ID and " - " goes
                // before each later one.
                bool firstRound = true;
                foreach(Exam e in mergedExams)
                {
                    // Any ticked exam that is still uploading, cannot be reviewed or is archived
                    // stops the whole merge with an info box naming its Id. Exams before it were
                    // only appended to the local label, so nothing is merged.
                    if(e.IsTransferringToServer || !e.CanReview || e.Archived)
                    {
                        IMessageBoxService msgBoxSrv = _GetService<Toolbox.Utils.Interfaces.IMessageBoxService>();
                        string infoString = _LoadString("ExamHasNotBeenUploadedYetString");
                        msgBoxSrv.ShowInfoMessage(_LoadString("MergeExamsString"), "Exam " + e.Id + ": " + infoString, null);
                        return;
                    }

                    //Add the separator
                    finalProduct += firstRound ? " " : " - " ;

                    //Add the actual data    
                    finalProduct += e.Id; 
                    firstRound = false;
                }

                // Reached only when every ticked exam passed the check above; with no ticked exams
                // the label is just the loaded text and the array is empty.
                State.MergeExams(finalProduct, mergedExams);
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        /// <summary>
        /// Check if there are enough exams to merge.
        /// </summary>
        private bool _CanMergeExams()
        {
            try
            {
                // Counts exams that can be reviewed and are not uploading; two or more enable the
                // merge. Unlike the list variant, an exception here is only logged.
                if (Exams == null || Exams.Where(x => x.CanReview && x.IsTransferringToServer != true).Count() <= 1)
                {
                    return false;
                }

                return true;
            }
            catch(Exception error)
            {
                _Logger.Error(error);
            }

            return false;
        }

        /// <summary>
        /// Executes the spike and seizure algorithm on an exam
        /// </summary>
        private void _ExecuteSpikeAndSeizure()
        {
            try
            {
                // The state manager runs the algorithm on the selected exam; _CanDoSpikeAndSeizure
                // has already required a reviewable exam.
                State.StartSpikeAndSeizureOnExam(SelectedExam);
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        private bool _CanDoSpikeAndSeizure()
        {
            // No selection means nothing to analyse.
            if (SelectedExam == null)
                return false;

            // If this is a acquisition system, stop during acquisition, active exam and just running analysis on the system.
            if (State.IsAcquire && _PatientDataSource.IsLocal(SelectedExam.ExamId) && !State.IsStandaloneAcquisition)
            {
                return false;
            }
            // Otherwise the feature must be available in State and the exam must be reviewable.
            return (State.IsSpikeAndSeizureAvailable && SelectedExam.CanReview);
        }

        public Command ImportFENVEZACommand
        {
            // Built anew on each read, like the other computed commands.
            get { return new Command(_CanImportFENVEZA, _ExecuteImportFENVEZA); }
        }

        /// <summary>
        /// Gets the edit patient view model.
        /// </summary>
        public EditPatientViewModel EditPatientViewModel { get; private set; }

        /// <summary>
        /// The patient to move to.
        /// </summary>
        public EditPatientViewModel MoveToPatientViewModel { get; private set; }

        /// <summary>
        /// Email access view model.
        /// </summary>
        public EmailAccessViewModel EmailAccessViewModel { get; private set; }

        /// <summary>
        /// List of visit reports belonging to the visit
        /// </summary>
        public VisitReportsListViewModel VisitReportsListViewModel { get; private set; }

        /// <summary>
        /// List of exam reports belonging to the exam and its visit.
        /// </summary>
        public ReportsListViewModel ReportsListViewModel { get; private set; }

        /// <summary>
        /// Exam export view model - used to export an exam.
        /// </summary>
        public ExportViewModel ExportViewModel
        {
            get
            {
                // Each read builds a fresh export view model. The default target is in the user's
                // Personal folder and is named from the exam's Id, passed through
                // Tools.MakeValidFileName, plus the brand's zip extension. Reading this with no
                // selected exam throws, because SelectedExam is dereferenced.
                string defaultFileName = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Tools.MakeValidFileName(SelectedExam.Id) + BrandHelper.GetBrand().GetFENVEZAZipFileExtension());

                // The export model receives the exam's ID and the current user's access level for
                // that exam.
                return new ExportViewModel(_PatientDataSource, State, defaultFileName)
                { 
                    ExamId = SelectedExam.ExamId, 
                    CurrentUserAccessLevel = SelectedExam.CurrentUserAccessLevel
                };
            }
        }

        /// <summary>
        /// Gets or sets if the email access form is visible.
        /// </summary>
        public bool IsEmailAccessVisible
        {
            get
            {
                return this._isEmailAccessVisible;
            }

            set
            {
                this._isEmailAccessVisible = value;
                this._SendPropertyChanged("IsEmailAccessVisible");
            }
        }

        /// <summary>
        /// Gets or sets if export is visible.
        /// </summary>
        public bool IsExportVisible
        {
            get
            {
                return this._isExportVisible;
            }

            set
            {
                this._isExportVisible = value;
                this._SendPropertyChanged("IsExportVisible");
            }
        }

        /// <summary>
        /// Event arrives once the selected moves to another patient
        /// that also changes the current selected visit.
        /// </summary>
        public event Action VisitChanged;

        /// <summary>
        /// Event arrives if pt is checked changed.
        /// </summary>
        public event EventHandler CheckedChanged;

        #endregion // Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VisitViewModel"/> class.
        /// </summary>
        /// <param name="source">The data source.</param>
        /// <param name="state">The state.</param>
        public VisitViewModel(IPatientData source, PatientStateManager state)
            : base(source, state, true)
        {
            _SubscribeToRefreshProperty();

            //We protect against this operation being ran from another thread and causing issues.
            Exams = new ObservableCollection<Exam>();
            // The view source is built through the dispatcher and needs Exams to exist already,
            // because it becomes the Source. Live sorting on CreatedDate keeps the list newest
            // first even when an exam's date changes after it is added.
            _DispatcherInvoke(delegate
                                {
                                    ExamsViewSource = new CollectionViewSource();

                                    this.ExamsViewSource.IsLiveSortingRequested = true;
                                    this.ExamsViewSource.LiveSortingProperties.Add("CreatedDate");

                                    this.ExamsViewSource.SortDescriptions.Add(
                                        new SortDescription("CreatedDate", ListSortDirection.Descending));

                                    this.ExamsViewSource.Source = this.Exams;
                                });

            // _CreateEditExamViewModel is virtual, so a derived class can supply its own editor;
            // the OperationCompleted hook restores the stored exam when an edit is cancelled.
            this.EditExamViewModel = this._CreateEditExamViewModel(source, state);
            this.EditExamViewModel.OperationCompleted +=
                this._EditExamViewModelOperationCompleted;

            this.EmailAccessViewModel = new EmailAccessViewModel(state);

            // Commands that keep state or are bound once are created here, while the spike and
            // seizure, merge and import commands are rebuilt on each property read.
            this.DeleteCommand = new Command(this.CanDeleteExams, this.ExecuteDeleteExams);
            this.AddCommand    = new Command(this._CanAddExam, this._ExecuteAddExam);

            this.PrepareMoveCommand = new Command(this.CanPrepareMove, this.ExecutePrepareMove);
            this.CancelMoveCommand  = new Command(this.CanCancelMove, this.ExecuteCancelMove);
            this.MoveCommand        = new Command(this.CanMove, this.ExecuteMove);

            this.ExportCommand         = new Command(this._CanExport, this._ExecuteExport);
            this.ShowEmailAccessCommand = new Command(this._CanShowEmailAccess, this._ExecuteShowEmailAccess);
            this.TransferCommand = new Command(this._CanTransferExam, this._ExecuteTransferExam);
            this.DeleteVideoCommand = new Command(_CanDeleteVideo, _ExecuteDeleteVideo);

            // Two separate patient view models: the first holds the visit's own patient (the
            // Patient property reads and writes it), the second is the picker for the move target
            // that CanMove and ExecuteMove read.
            this.EditPatientViewModel = new EditPatientViewModel(source, state);
            this.MoveToPatientViewModel = new EditPatientViewModel(source, state);

            // IsMoving starts false, so this assignment is ignored by the setter's equality check
            // and raises no notification.
            this.IsMoving = false;
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// The visit report tab is hidden.
        /// </summary>
        public bool ShowVisitReportTab
        {
            // The visit report tab is always hidden; CreateReportListVMs still raises a change for
            // it.
            get { return false; }
        }

        /// <summary>
        /// Creates the report list VMs. 
        /// </summary>
        public void CreateReportListVMs()
        {
            // The two report lists are created once and then retargeted on every call, so later
            // calls reuse them with the current SelectedExam and Visit.
            if (this.ReportsListViewModel == null)
            {
                this.ReportsListViewModel = new ReportsListViewModel(this._PatientDataSource, this.State);
                this.VisitReportsListViewModel = new VisitReportsListViewModel(this._PatientDataSource, this.State);
            }

            this.ReportsListViewModel.Exam = this.SelectedExam;
            this.ReportsListViewModel.Visit = this.Visit;
            this.VisitReportsListViewModel.Visit = this.Visit;

            _SendPropertyChanged("ShowVisitReportTab");
        }

        /// <summary>
        /// Receive log in event.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments.</param>
        protected override void _LoggedIn(object sender, EventArgs e)
        {
            try
            {
                base._LoggedIn(sender, e);
                // Export is shown only after the base login handling succeeds; a failure in either
                // step is logged and not shown to the user.
                this.IsExportVisible = true;
            }
            catch(Exception error)
            {
                _Logger.Error(error);
            }
        }

        /// <summary>
        /// Create edit exam view model.
        /// </summary>
        /// <param name="source">Patient data source.</param>
        /// <param name="state">State manager.</param>
        /// <returns>Returns EditExamViewModel.</returns>
        protected virtual EditExamViewModel _CreateEditExamViewModel(IPatientData source, PatientStateManager state)
        {
            return new EditExamViewModel(source, state, true);
        }

        /// <summary>
        /// Allow add exam if selected visit allows this.
        /// </summary>
        /// <returns>True if we are allowed to add an exam, else false.</returns>
        private bool _CanAddExam()
        {
            // An exam can be added only to a loaded visit that is neither read-only nor archived
            // and that has no site or the logged-in user's site. Example: a visit at SiteId 3 and
            // a user at SiteId 5 disables the command, and a visit without a SiteId allows any
            // user.
            return   this.Visit            != null && 
                   !(this.Visit.ReadOnly || this.Visit.Archived)&&
                    (!this.Visit.SiteId.HasValue ||
                     this.Visit.SiteId == State.LoginViewModel.LoggedInUser.SiteId);
        }

        /// <summary>
        /// Add an exam to selected visit.
        /// </summary>
        private void _ExecuteAddExam()
        {
            try
            {
                // A separate edit view model holds the new exam, so the current selection and
                // EditExamViewModel are untouched while the dialog is open.
                var editExamVM = new EditExamViewModel(this._PatientDataSource, this.State, true);
                editExamVM.Initialize();
                editExamVM.Exam = this._CreateNewExam();

                // _CreateNewExam returns null after showing its own error message, so nothing more
                // is reported here.
                if (editExamVM.Exam == null)
                {
                    return;
                }

                // Cast to bool? so a null dialog result counts as cancel; only an explicit true
                // inserts the exam.
                if ((bool?)this._GetService<IDialogService>().ShowTransparentDialog(
                        "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.AddExamDialogContent",
                        "ralvaTra.Patient.Controls", 
                        editExamVM,
                        0.9) == true)
                {
                    this._AddExam(editExamVM.Exam);
                }
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        /// <summary>
        /// Create a new exam that we can handle without affecting SelectedExam.
        /// </summary>
        /// <returns>Returns an exam object.</returns>
        private Exam _CreateNewExam()
        {
            try
            {
                var newExam = new Exam();

                // A new Guid identifies the exam before it is inserted; the Id text starts empty
                // for the dialog to fill in.
                newExam.ExamId = Guid.NewGuid();

                newExam.CurrentUserAccessLevel = AccessLevel.VisitCreator;
                newExam.VisitId = this.Visit.VisitId;

                // On an acquisition system the state's default exam type is preset; other systems
                // start with an empty ExamType.
                newExam.ExamType = this.State.IsAcquire ? State.DefaultExamType : new ExamType();
                newExam.Id = "";

                // The exam starts with no workflow state; _AddExam sets Initiated just before the
                // insert.
                newExam.WorkflowStateId = Guid.Empty;
                newExam.WorkflowState = null;

                // The current time is only a starting value for the dialog, and _AddExam clears
                // ScheduledDate again before the insert.
                newExam.ScheduledDate = DateTime.Now;
                newExam.ExpectedDurationText = "1";

                // On an acquisition system with a bed assigned to this computer, that bed is used;
                // otherwise the bed matching _defaultBedId is used, or null if none matches.
                var computerBed = State.GetCurrentComputerBed();
                if (computerBed != null && State.IsAcquire)
                {
                    newExam.Bed = computerBed;
                }
                else
                {
                    newExam.Bed = State.Beds.FirstOrDefault(w => w.BedId == _defaultBedId);
                }

                // Single throws if the logged-in user is missing from State.Users or listed twice;
                // the catch then logs the error, shows a message and returns null.
                newExam.AssignedTo =
                    State.Users.Single(u => u.UserId == State.LoginViewModel.LoggedInUser.UserId);

                return newExam;
            }
            catch(Exception error)
            {
                _Logger.Error(error);
                _DisplayErrorMessage("Error creating new exam", "Error creating new exam, see log for details.");
            }

            return null;
        }

        /// <summary>
        /// Add exam.
        /// </summary>
        private void _AddExam(Exam newExam)
        {
            try
            {
                // Whatever the dialog left in these two fields is overwritten: the inserted exam
                // starts Initiated with no scheduled date.
                newExam.WorkflowStateId = FixedWorkflowStates.Initiated;
                newExam.ScheduledDate = null;
				
				// Insert created exam to database.
                this._PatientDataSource.InsertExam(newExam);

                // select new exam.
                this.SelectedExam = newExam;

                // After the insert and the selection, sync is checked and an ExamNew hint is
                // broadcast with the exam's ID. _RefreshProperty handles that hint by adding the
                // exam to Exams.
                State.CheckSync();
                State.LocalPropertyChanged(LocalServiceHint.ExamNew, newExam.ExamId);
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        /// <summary>
        /// Check if email access is allowed.
        /// </summary>
        /// <returns>True if show email access is allowed.</returns>
        private bool _CanShowEmailAccess()
        {
            // Email access needs only a selected exam, with no access-level check here.
            return this.SelectedExam != null;
        }

        /// <summary>
        /// Show email access page.
        /// </summary>
        private void _ExecuteShowEmailAccess()
        {
            this.IsEmailAccessVisible = true;
        }

        /// <summary>
        /// Handel operation canceled in EditExamViewModel by reset values.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        private void _EditExamViewModelOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            // A cancelled edit reapplies the stored original exam. That builds a fresh clone for
            // the editor and discards the edited copy.
            if (e.Type == OperationCompletedEventArgs.OperationType.Cancel)
            {
                this._UpdateSelectedExam(this._selectedExam);
            }
        }

        public ExamType[] ExamTypes
        {
            // Returns a new array from the enabled types on each read; _StaticDataRefreshed raises
            // the change notification so bindings read it again.
            get { return this.State.EnabledExamTypes.ToArray(); }
        }

        /// <summary>
        /// Check if export is allowed.
        /// </summary>
        /// <returns>True if export is allowed.</returns>
        private bool _CanExport()
        {
            return this.SelectedExam != null &&
                   this.SelectedExam.CanReview;
        }

        /// <summary>
        /// Show export view.
        /// </summary>
        private void _ExecuteExport()
        {
            if(this.SelectedExam != null)
            {
                // A failed video transfer or a poor-transfer flag blocks export. The user is told
                // to upload again, and the message is logged with its double line break replaced
                // by a space.
                if(this.SelectedExam.VerificationStatusEnum == ExamDataVerificationStatus.FailedVideoDataNotTransferred ||
                   this.SelectedExam.VerificationStatusFlags.HasFlag(ExamDataVerificationStatusFlags.PoorTransfer))
                {
                    _DisplayErrorMessage(Strings.CurruptedExamString, Strings.CorruptedDataUploadAgainString);
                    var error =
                        _LoadString("CorruptedDataUploadAgainString")
                                       .Replace("\r\n\r\n",
                                                " ");
                    _logger                        .Error(error);
                    return;
                }

                // Missing video only warns and logs; the export dialog still opens.
                if(this.SelectedExam.VerificationStatusFlags.HasFlag(ExamDataVerificationStatusFlags.MissingVideo))
                {
                    _DisplayInfoMessage(Strings.VideoVerificationString,
                                        Strings.VideoVerificationFailedString);
                    _logger.Warn(Strings.VideoVerificationFailedString);
                }
            }

            try
            {
                // The dialog receives a new ExportViewModel from the property; if SelectedExam is
                // null, that getter throws and the error goes to State.Error.
                this._GetService<IDialogService>().ShowTransparentDialog(
                    "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.ExamExportControl", 
                    "ralvaTra.Patient.Controls", 
                    this.ExportViewModel,
                    1.0);
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        /// <summary>
        /// Check if move is allowed.
        /// </summary>
        /// <returns>True if move is allowed.</returns>
        public bool CanMove()
        {
            // Needs a target patient picked in MoveToPatientViewModel and a loaded visit whose
            // PatientReadOnly is false; a null Visit makes the ?. comparison false.
            return MoveToPatientViewModel.SelectedPatient != null && this.Visit?.PatientReadOnly == false;
        }

        /// <summary>
        /// Moves each captured exam with the call that returns candidate visit IDs. One ID means
        /// the exam went there, and several mean the user picks one and the call is repeated with
        /// that visit. Cancelling the picker returns at once, leaving earlier exams moved and the
        /// list not refreshed, and the finally block still clears IsMoving.
        /// </summary>
        private void _ExecuteMoveBeforeUpdate3()
        {
            try
            {
                var movedIntoVisit = Guid.Empty;

                foreach (var exam in this._examsToMove)
                {
                    Guid[] result;
                    using (new WaitCursor(false)) {
                        result = this._PatientDataSource.MoveExamToAnotherPatient(
                            exam.ExamId, this.MoveToPatientViewModel.SelectedPatient.PatientId, Guid.Empty);
                    }

                    if (result.Length > 1)
                    {
                        var dialog = this._GetService<IDialogService>();
                        var selectAmbiguousMoveVM = new SelectAmbiguousVisitViewModel(this._PatientDataSource, this.State, result);

                        if ((bool)dialog.ShowTransparentDialog(
                                                   "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.SelectAmbiguousVisitDialog",
                                                   "ralvaTra.Patient.Controls",
                                                   selectAmbiguousMoveVM, 0.9) &&
                                               selectAmbiguousMoveVM.SelectedVisit!=null)
                        {
                            movedIntoVisit = selectAmbiguousMoveVM.SelectedVisit.VisitId;
                            using (new WaitCursor(false)) {
                                this._PatientDataSource.MoveExamToAnotherPatient(
                                    exam.ExamId,
                                    this.MoveToPatientViewModel.SelectedPatient.PatientId,
                                    movedIntoVisit);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // An empty result makes First throw, which ends in the catch that
                        // reselects the first captured exam.
                        movedIntoVisit = result.First();
                    }
                }

                // Switches to the visit the last exam went into and then reloads it.
                this._ChangeVisit(movedIntoVisit);
                this._RefreshExamList();
            }
            catch(Exception error)
            {
                State.Error = error;
                this.SelectedExam = this._examsToMove.First();
            }
            finally
            {
                this.IsMoving = false;
            }
        }

        /// <summary>
        /// For each captured exam, looks up the target patient's visits, narrowed to the exam's own
        /// site when its visit has one. The exam then moves into the single match or into a visit
        /// the user picks. With no match, null is passed and the first ID returned by
        /// MoveExamToAnotherPatient2 is tracked. After the loop, the view switches to the visit the
        /// last exam went into.
        /// </summary>
        public void ExecuteMove()
        {
            try
            {
                Visit selectedVisit = null;

                var movedIntoVisit = Guid.Empty;

                foreach (var exam in this._examsToMove)
                {
                    // The exam's current visit supplies the site; with no visit or no SiteId, all
                    // of the patient's visits stay candidates.
                    var visit = _PatientDataSource.GetVisit(exam.VisitId, null);
                    var siteIdOfExam = visit?.SiteId;


                    Visit[] possibleVisits;
                    using (new WaitCursor(false)) {
                        possibleVisits = this._PatientDataSource.GetVisitFromPatientId(
                            this.MoveToPatientViewModel.SelectedPatient.PatientId, false, false);

                        if (possibleVisits != null && siteIdOfExam != null)
                        {
                            // Example: the target patient has visits at sites 1, 2 and 2, and the
                            // exam's visit is at site 2. Two candidates remain, so the picker is
                            // shown.
                            possibleVisits = possibleVisits.Where(v => v.SiteId == siteIdOfExam).ToArray();
                        }
                    }
                    // The first candidate is the default and is used as is when it is the only
                    // one.
                    selectedVisit = possibleVisits != null && possibleVisits.Length > 0 ? possibleVisits.First() : null;

                    // We can get ambigous results. If ambigous results are returned. A dialog will be shown
                    // and the user must select the visit which he/she wants to move the exam/exams into.
                    if (possibleVisits != null && possibleVisits.Length > 1)
                    {
                        var ids = possibleVisits.Select(x => x.VisitId).ToArray();
                        var dialog = this._GetService<IDialogService>();

                        var selectAmbiguousVM = new SelectAmbiguousVisitViewModel(this._PatientDataSource, this.State, ids);

                        // Cancelling the picker, or confirming without a pick, returns in the
                        // middle of the loop. Exams already moved stay moved, the view is not
                        // switched, and the finally block clears IsMoving.
                        if ((bool)dialog.ShowTransparentDialog("ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.SelectAmbiguousVisitDialog",
                                                               "ralvaTra.Patient.Controls",
                                                               selectAmbiguousVM, 0.9) &&
                                                                selectAmbiguousVM.SelectedVisit != null)
                        {
                            selectedVisit = selectAmbiguousVM.SelectedVisit;
                        }
                        else
                            return;
                    }

                    using (new WaitCursor(false))
                    {
                        // The whole target patient and visit are passed. selectedVisit is null
                        // only when the patient had no candidate visits.
                        var result = this._PatientDataSource.MoveExamToAnotherPatient2(
                            exam.ExamId, this.MoveToPatientViewModel.SelectedPatient, selectedVisit);

                        // Track the last moved exam into visit so we can switch to this visit after all exams
                        // are moved.
                        if (selectedVisit != null)
                        {
                            movedIntoVisit = selectedVisit.VisitId;
                        }
                        else
                        {
                            movedIntoVisit = result.First();
                        }
                    }
                }

                // _ChangeVisit loads the visit and raises VisitChanged, and _RefreshExamList then
                // loads the same visit once more. Loading sets Visit, which ends move mode and
                // clears _examsToMove before the finally block runs.
                this._ChangeVisit(movedIntoVisit);
                this._RefreshExamList();
            }
            catch (Exception error)
            {
                State.Error = error;
                // On failure the first captured exam is reselected, which puts it back into the
                // editor.
                this.SelectedExam = this._examsToMove.First();
            }
            finally
            {
                this.IsMoving = false;
            }
        }

        /// <summary>
        /// Change visit to selected.
        /// </summary>
        private void _ChangeVisit(Guid newVisitId)
        {
            // The visit is loaded before VisitChanged is raised, so handlers see the new Visit and
            // Exams.
            this._SetVisit(newVisitId);
            this._SendVisitChanged();
        }

        /// <summary>
        /// Send event that visit has changed.
        /// </summary>
        private void _SendVisitChanged()
        {
            if(this.VisitChanged != null)
            {
                this.VisitChanged();
            }
        }

        /// <summary>
        /// Check if cancel move is allowed.
        /// </summary>
        /// <returns>True if cancel move is allowed.</returns>
        public bool CanCancelMove()
        {
            // Cancel is available exactly while move mode is on.
            return this.IsMoving;
        }

        /// <summary>
        /// Cancel move operation.
        /// </summary>
        public void ExecuteCancelMove()
        {
            // Works even when no move was prepared, because a null _examsToMove gives a null
            // selection. The reselection is skipped when nobody is logged in.
            this.IsMoving = false;
            if (this.State.LoginViewModel.IsLoggedIn)
            {
                this.SelectedExam = this._examsToMove != null ? this._examsToMove.FirstOrDefault() : null;
            }
            this._examsToMove = null;
            // The target patient picker is cleared so the next move starts with no patient chosen.
            this.MoveToPatientViewModel.ExecuteClear();
        }

        /// <summary>
        /// Check if move operation can be performed.
        /// </summary>
        /// <returns>True if move operation can be performed.</returns>
        public bool CanPrepareMove()
        {
            // Needs a non-empty selection in a visit whose patient is editable; a null Visit
            // disables it through the ?. comparison.
            return this.SelectedExams != null && 
                  (this.SelectedExams.Length > 0  &&
                   this.Visit?.PatientReadOnly   == false);
        }

        /// <summary>
        /// Prepare move operation.
        /// </summary>
        public void ExecutePrepareMove()
        {
            // The SelectedExams setter is the only writer of the backing field and stores an
            // Exam[], so the as-cast returns that same array.
            this._examsToMove = this.SelectedExams as Exam[];
            this.IsMoving = true;
        }

        /// <summary>
        /// True if view is in move mode.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return this._isMoving;
            }

            private set
            {
                // Equal values are ignored, so no notification fires without a change; the private
                // setter keeps move mode under this class's control.
                if(value == this._isMoving)
                {
                    return;
                }

                this._isMoving = value;
                this._SendPropertyChanged("IsMoving");
            }
        }

        /// <summary>
        /// Gets the current selected visit.
        /// </summary>
        public Visit Visit
        {
            get
            {
                return this._visit;
            }

            private set
            {
                // A null visit leaves IsReadOnly as it was. Any assignment, including the null
                // that _SetVisit writes first, ends a pending move through ExecuteCancelMove.
                this._visit = value;
                if(this._visit != null)
                {
                    this.IsReadOnly = this._visit.ReadOnly;
                }
                this._SendPropertyChanged("Visit");

                if (this.CanCancelMove())
                {
                    ExecuteCancelMove();
                }
            }
        }

        /// <summary>
        /// Gets the current selected patient.
        /// </summary>
        public Patient Patient
        {
            get
            {
                // Patient is a pass-through to the visit's EditPatientViewModel, so both always
                // show the same patient.
                return this.EditPatientViewModel.SelectedPatient;
            }

            private set
            {
                this.EditPatientViewModel.SelectedPatient = value;
            }
        }

        /// <summary>
        /// Exams view source.
        /// </summary>
        public CollectionViewSource ExamsViewSource
        {
            get; set;
        }
        
        public virtual ObservableCollection<Exam> Exams
        {
            get
            {
                return this._exams;
            }

            // Can set null to clear list.
            protected set
            {
                // The handler moves from the old collection to the new one, so exams added to a
                // replacement collection are still populated; null detaches it and leaves no list.
                if(this._exams != null)
                {
                    this._exams.CollectionChanged -= this._ExamsCollectionChanged;
                }

                this._exams = value;

                if(this._exams != null)
                {
                    this._exams.CollectionChanged += _ExamsCollectionChanged;
                }

                this._SendPropertyChanged("Exams");
            }
        }

        /// <summary>
        /// Every add, including each Add in _ResetExams, hands the new exams to
        /// State.PopulateExams. Removals and Clear carry no NewItems and are ignored, and errors
        /// are only logged.
        /// </summary>
        protected virtual void _ExamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                try
                {
                    //Probably running on background thread already.
                    using (new WaitCursor("VisitViewModel._ExamsCollectionChanged", false))
                    {
                        this.State.PopulateExams(e.NewItems.Cast<Exam>().ToArray());
                    }
                }
                catch (Exception error)
                {
                    _logger.Error(error);
                }
            }
        }

        /// <summary>
        /// Trig event when if pt is checked.
        /// </summary>
        protected void _SendCheckedChanged(object sender)
        {
            if(this.CheckedChanged != null)
            {
                // The sender passed in is forwarded, not this view model.
                this.CheckedChanged(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or set the archive state of selected visit.
        /// </summary>
        public bool Archived
        {
            get
            {
                return this._archived;
            }

            set
            {
                this._archived = value;
                this._SendPropertyChanged("Archived");
            }
        }

        /// <summary>
        /// A plain auto-property without change notification; the VisitId setter raises the
        /// IsReadOnly change after loading.
        /// </summary>
        public override bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or set the edit exam view model.
        /// </summary>
        public EditExamViewModel EditExamViewModel { get; private set; }

        /// <summary>
        /// Gets or sets whether the exam can be edited.
        /// </summary>
        public bool CanEditExam { get; set; }

        /// <summary>
        /// Contains the current filter applied to the visit view.
        /// Filtering is done on database level.
        /// </summary>
        public VisitViewFilter Filter { get; set; }

        /// <summary>
        /// Gets or sets the Visit used in the current view model.
        /// Resets the view model state to the new visit, including, archived state,
        /// visit info, patient info, and exam list.
        /// </summary>
        public Guid VisitId
        {
            get
            {
                // Guid.Empty stands for no loaded visit, which _SetVisit also uses to mean clear
                // only.
                if(this.Visit != null)
                {
                    return this.Visit.VisitId;
                }

                return Guid.Empty;
            }

            set
            {
                try
                {
                    // Loading errors go to State.Error, and the IsReadOnly notification is raised
                    // even after a failure.
                    this._SetVisit(value);
                }
                catch(Exception error)
                {
                    State.Error = error;
                }

                this._SendPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Replace the current selected visit with a fresh from database.
        /// </summary>
        public void RefreshVisit(Guid visitId)
        {
            _SetVisit(visitId);
        }

        /// <summary>
        /// Loads data for the selected value into the current view model
        /// </summary>
        /// <param name="value">Visit to select.</param>
        private void _SetVisit(Guid value)
        {
            // Clear patient info.
            // clear exam info.
            this.Visit   = null;
            this.Patient = null;
            this.EditPatientViewModel.PermissionViewModel.Visit = null;
            // Exams are cleared on the calling thread here, while _ResetExams refills them through
            // the dispatcher.
            this.Exams.Clear();
            this.Archived = false;
            // Clearing the selection leaves _lastSelectedExamId untouched, so the previous choice
            // can be restored after the load.
            this.SelectedExam = null;

            // Guid.Empty stops after clearing, which is how the view shows no visit.
            if(value == Guid.Empty)
                return;

            // The current Filter is passed to the data source when the visit is read, so a changed
            // filter applies on the next load.
            var filter = this.Filter;

            try
            {
                using(new WaitCursor(true))
                {
                    var visit = _PatientDataSource.GetVisit(value, filter);

                    if(visit == null)
                    {
                        // A visit that is not found leaves everything cleared and reports no
                        // error.
                        return;
                    }

                    // Each exam gets this system's bedside-acquisition flag before it enters the
                    // list; null entries are skipped.
                    foreach(var exam in visit.Exams)
                    {
                        if(exam != null)
                            exam.IsBedsideAcquisition = State.IsBedsideAcquisition;
                    }

                    // Visit is set a second time, now to the loaded visit, which copies its
                    // ReadOnly flag into IsReadOnly.
                    this.Visit   = visit;
                    this.Patient = visit.Patient;
                    this.EditPatientViewModel.IsReadOnly = visit.PatientReadOnly;
                    this.EditPatientViewModel.PermissionViewModel.Visit = visit;

                    this._ResetExams(visit.Exams);
                    // Restores the previous selection by ID; if that exam is no longer in the
                    // list, nothing is selected, and a duplicated ID makes SingleOrDefault throw
                    // into State.Error.
                    this.SelectedExam = this.Exams.SingleOrDefault(e => e.ExamId == _lastSelectedExamId);

                    this.Archived = visit.Archived;
                }
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        private void _ResetExams(IEnumerable<Exam> exams)
        {
            // The refill goes through the dispatcher, as the view source setup in the constructor
            // does. Each Add raises CollectionChanged and so populates that exam.
            _DispatcherInvoke(delegate {
                Exams.Clear();

                foreach(var exam in exams)
                {
                    Exams.Add(exam);
                }
            });
        }

        /// <summary>
        /// Gets or set the selected exam.
        /// </summary>
        public virtual Exam SelectedExam
        {
            get
            {
                return this._selectedExam;
            }

            set
            {
                // Setting the exam that is already selected does nothing, judged by Equals. A null
                // value also clears the editor, and any other value goes through
                // _UpdateSelectedExam, which clones it for editing.
                if(this._selectedExam != null &&
                   this._selectedExam.Equals(value))            
                {
                    return;
                }

                if(value == null)
                {
                    this._selectedExam = null;
                    this.EditExamViewModel.Exam = null;
                    this._SendPropertyChanged("SelectedExam");

                    return;
                }

                this._UpdateSelectedExam(value);
            }
        }
        /// <summary>
        /// Gets or sets whether delete video is visible.
        /// </summary>
        public bool IsDeleteVideoVisible
        {
            get
            {
                return this._isDeleteVideoVisible;
            }

            set
            {
                // Recomputed by _UpdateSelectedExam each time an exam is selected.
                this._isDeleteVideoVisible = value;
                this._SendPropertyChanged("IsDeleteVideoVisible");
            }
        }

        /// <summary>
        /// Switch currently selected exam to new exam.
        /// </summary>
        /// <param name="exam">Exam to select.</param>
        private void _UpdateSelectedExam(Exam exam)
        {
            try
            {
                using (new WaitCursor(false))
                {
                    // The ID is stored first so that a later _SetVisit can reselect this exam.
                    this._lastSelectedExamId = exam.ExamId;
                    this.IsReadOnly = exam.ReadOnly;

                    // Get a copy of exam, to ensure that original exam does not affect anything.
                    var examClone = Tools.Copy(exam);

                    // The original goes into _selectedExam and EmailAccessViewModel and the clone
                    // into EditExamViewModel, so edits in the editor touch only the copy.
                    this._selectedExam = exam;
                    // _CanDeleteVideo reads SelectedExam, so it must run after _selectedExam is
                    // assigned.
                    this.IsDeleteVideoVisible = _CanDeleteVideo();

                    // Only the clone is populated by the state manager before it goes to the
                    // editor.
                    State.PopulateExam(examClone);
                    this.EditExamViewModel.Exam  = examClone;
                    this.EditExamViewModel.Visit = this.Visit;

                    this.EmailAccessViewModel.Exam = this._selectedExam;
                    this._SendPropertyChanged("SelectedExam");

                    this.ShowExamProperties = true;

                    // History and clinical history read the exam's list row, which the Reader
                    // hands over from its own exam list.
                    this.EditExamViewModel.ExamWorkflowStateViewModel.ExamPatientView = this._PatientDataSource.GetExamPatientView(exam.ExamId);
                }
            }
            catch (Exception error)
            {
                // Errors are only logged, and steps completed before the failure stay applied.
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Gets or sets whether exam properties are displayed.
        /// </summary>
        public bool ShowExamProperties
        {
            get
            {
                return this._showExamProperties;
            }

            set
            {
                this._showExamProperties = value;
                this._SendPropertyChanged("ShowExamProperties");
            }
        }

        /// <summary>
        /// Set currently selected exam(s).
        /// </summary>
        public object[] SelectedExams
        {
            protected get
            {
                return this._selectedExams;
            }

            set
            {
                if(value == null)
                {
                    this._selectedExams = null;
                }
                else
                {
                    // The cast throws if the view passes anything other than Exam items.
                    // CanEditExam is true only for exactly one exam, and a null selection leaves
                    // it as it was.
                    this._selectedExams = value.Cast<Exam>().ToArray();
                    this.CanEditExam = this._selectedExams.Length == 1;
                    this._SendPropertyChanged("CanEditExam");
                }

                // Force can move changed when exam selection changes.
                this._SendPropertyChanged("SelectedExams");
                return;
            }
        }

        /// <summary>
        /// Gets list of checked exams.
        /// </summary>
        public Exam[] CheckedExams
        {
            get
            {
                // A new array is returned on each read, and an empty array rather than null when
                // there is no list.
                if(Exams == null)
                {
                    return new Exam[0];
                }

                var checkedExams = new List<Exam>(Exams.Where(e => e.IsChecked));
                return checkedExams.ToArray();
            }
        }

        /// <summary>
        /// Reload exam and select new exam.
        /// </summary>
        private void _RefreshExamList()
        {
            // Reloads the current visit by ID; with no visit loaded, VisitId is Guid.Empty and the
            // reload only clears the view.
            this._SetVisit(this.VisitId);
        }

        /// <summary>
        /// Execute move exams.
        /// </summary>
        public void ExecuteMoveExams()
        {
        }

        /// <summary>
        /// Check if move exams is allowed.
        /// </summary>
        /// <returns>True if move exams is allowed.</returns>
        public bool CanMoveExams()
        {
            // Only checks for a non-empty selection, unlike CanPrepareMove, which also needs an
            // editable patient.
            return this.SelectedExams != null &&
                   this.SelectedExams.Length > 0;
        }

        /// <summary>
        /// Check if delete exams is allowed.
        /// </summary>
        /// <returns>True if delete exams is allowed.</returns>

        public bool CanDeleteExams()
        {
            // Enabled only if no selected exam is archived by flag or workflow state, none is
            // recording, _CanModify allows edits and every selected exam grants DeleteExam.
            // Example: two exams with DeleteExam, one of them in the Recording state, gives false.
            if(this.SelectedExams != null &&
               this.SelectedExams.Length > 0)
            {
                var select = _selectedExams.Where(e => e.Archived || e.WorkflowStateId == FixedWorkflowStates.Archived);

                if(select.Count() == 0)
                {
                    if(_selectedExams.Where(e => e.WorkflowStateId == FixedWorkflowStates.Recording).Count() == 0 && _CanModify())
                    {
                        return this._selectedExams.All(e => e.CurrentUserAccessLevel.HasFlag(AccessLevel.DeleteExam));
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Execute delete exams.
        /// </summary>
        public void ExecuteDeleteExams()
        {
            try
            {
                var msgBoxSrv = this._GetService<IMessageBoxService>();

                var selectedExams = this.SelectedExams.Cast<Exam>().ToArray();

                if(msgBoxSrv.ShowYesNoQuestion(
                       this._LoadString("DeleteExamQuestionCaption"),
                       this._LoadString("DeleteExamQuestion"),
                       null) != MessageBoxResult.Yes)
                {
                    return;
                }

                using (new WaitCursor(false))
                {
                    // Only the first selected exam is deleted.
                    var exam = selectedExams.First();

                    // The exam's ID is reused for both delete attempts and for the delete
                    // broadcast.
                    var forceDelete = exam.ExamId;

                    Func<Guid, bool, DeleteExamResult> _TryDeleteExam =
                        (ExamId, force) => this._PatientDataSource.DeleteExamForcible2(ExamId, force);

                    // A balloon message announces the delete task with the exam's Id before the
                    // first attempt.
                    State.ShowBalloonMessage_TaskStartingExam(_LoadString("DeleteString"), exam.Id);

                    // The first attempt is made without force.
                    var result = _TryDeleteExam(
                        forceDelete,
                        false);

                    // Exam is used in the Database. Ask if we should force delete.
                    if(result != DeleteExamResult.Ok)
                    {
                        // Only admins may force a delete; other users get an error and the exam
                        // stays.
                        if(!State.LoginViewModel.LoggedInUser.Admin)
                        {
                            msgBoxSrv.ShowErrorMessage(this._LoadString("ErrorString"),
                                                       this._LoadString("CannotDeleteExamInUseString"), null);
                            return;
                        }

                        bool doDelete;
                        // Any result other than in use or indirectly locked throws
                        // ArgumentOutOfRangeException, which ends in State.Error.
                        switch(result)
                        {
                            case DeleteExamResult.ExamInUse:
                                doDelete = msgBoxSrv.ShowYesNoQuestion(this._LoadString("ForceDeleteQuestionString"),
                                                                       this._LoadString(
                                                                           "CannotDeleteExamInUseAskForceString"))
                                           == MessageBoxResult.Yes;
                                break;
                            case DeleteExamResult.LockedIndirectly:
                                doDelete = msgBoxSrv.ShowYesNoQuestion(this._LoadString("ForceDeleteQuestionString"),
                                                                       this._LoadString(
                                                                           "CannotDeleteExamLockedOnAcquisitionSystemAskForceString"))
                                           == MessageBoxResult.Yes;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        if(doDelete)
                        {
                            // After the forced attempt, the method goes on to broadcast the delete
                            // and reload the visit.
                            _TryDeleteExam(
                                forceDelete,
                                true);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Broadcasts the delete with the exam's ID, then reloads the visit so the list
                    // and the selection come from the database again.
                    this.State.LocalPropertyChanged(LocalServiceHint.ExamDelete, forceDelete);
                    this._RefreshExamList();
                }
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        /// <summary>
        /// Check if it is possible to edit the selection.
        /// </summary>
        /// <returns>True if it is possible to edit the selection.</returns>
        private bool _CanModify()
        {
            // Needs a logged-in user, a loaded visit, and IsReadOnly false, as set from the visit
            // or from the selected exam.
            return this.State.LoginViewModel.LoggedInUser != null &&
                   this.Visit != null &&
                   !this.IsReadOnly;
        }

        /// <summary>
        /// Static data has been refreshed.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // Exam types are re-read through the notification. A refresh that includes users
            // clears the selection, and the bit mask test also matches combined hints.
            this._SendPropertyChanged("ExamTypes");

            if((hint & RefreshHint.Users) == RefreshHint.Users)
            {
                this.SelectedExam = null;
            }
        }

        /// <summary>
        /// Refresh property.
        /// </summary>
        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            // Ignored unless an exam is open in the editor and a visit is loaded.
            if(this.EditExamViewModel.Exam == null)
            {
                return;
            }

            if(this.Visit == null)
            {
                return;
            }

            // Hints about exams not in this list are ignored, except ExamNew, which is allowed
            // through for an exam not yet listed.
            if(hint != LocalServiceHint.ExamNew &&
               this.Exams.Count(e => e.ExamId == uniqueId) == 0)
            {
                return;
            }

            // Only these four hints are handled; any other hint falls through and does nothing.
            if(hint == LocalServiceHint.ExamProperties ||
               hint == LocalServiceHint.ExamNew ||
               hint == LocalServiceHint.ExamDelete ||
               hint == LocalServiceHint.ExamWorkflowChanged)
            {
                // The exam is read again from the data source; a null result ends the handling.
                var newExamInfo = this._PatientDataSource.GetExam(uniqueId);

                if(newExamInfo == null)
                {
                    return;
                }

                //Update data for existing exams
                var examToUpdate = this.Exams.SingleOrDefault(e => e.ExamId == uniqueId);
                if(examToUpdate != null)
                {
                    // A workflow hint that does not change the workflow state is dropped before
                    // anything is copied.
                    if(hint == LocalServiceHint.ExamWorkflowChanged &&
                       examToUpdate.WorkflowStateId == newExamInfo.WorkflowStateId)
                    {
                        return;
                    }
                    // CopyFrom updates the listed object in place, so bindings to it stay valid;
                    // if it is the selected exam, it is cloned into the editor again.
                    examToUpdate.CopyFrom(newExamInfo);
                    this.State.PopulateWorkflowStateToExam(examToUpdate);

                    if(SelectedExam != null &&
                       SelectedExam.ExamId == uniqueId)
                    {
                        this._UpdateSelectedExam(examToUpdate);
                    }
                }

                //Don't add to this visit if exam belongs to another visit
                if(newExamInfo.VisitId != this.VisitId)
                {
                    return;
                }

                //Add the new exam.
                if(hint == LocalServiceHint.ExamNew)
                {
                    // Adding fires CollectionChanged, which populates the exam. The exam is then
                    // selected, and the whole visit is reloaded, which rebuilds Exams from the
                    // database and reselects it by ID.
                    this.Exams.Add(newExamInfo);
                    this.SelectedExam = newExamInfo;

                    RefreshVisit(this.VisitId);
                }
            }
        }

        /// <summary>
        /// Check if transfer exam is allowed.
        /// </summary>
        /// <returns>True if transfer exam is allowed.</returns>
        private bool _CanTransferExam()
        {
            try
            {
                // Disabled with no selection or while State reports a transfer for this exam;
                // otherwise the exam's CanTransfer decides, and errors are logged and disable the
                // command.
                if (this.SelectedExam == null)
                {
                    return false;
                }

                if (State != null && State.IsTransferringExam(this.SelectedExam.ExamId))
                {
                    return false;
                }

                return SelectedExam.CanTransfer;
            }
            catch(Exception error)
            {
                this._Logger.Error(error);
                return false;
            }
        }

        private bool _CanDeleteVideo()
        {
            try
            {
                // Select enabled if a) have video file, b) have sufficient access level c) have valid workflow state
                var enabled = SelectedExam != null &&
                       SelectedExam.HasVideo == true &&
                       _CanModify() &&
                       SelectedExam.CanReview &&
                       SelectedExam.CurrentUserAccessLevel.HasFlag(AccessLevel.VisitCreator);

                var validState = false;

                if(enabled)
                {
                    // Workflow states for the exam's type, ordered by WorkflowOrder. Example: the
                    // order Recording, Recorded, Uploaded, Archived with current state Uploaded
                    // gives indexes 0, 2 and 3, and 0 < 2 < 3 passes.
                    var orderedStates = State.PopulatedWorkflowStates.Where(w => w.ExamTypeId == SelectedExam.ExamTypeId).OrderBy(o => o.WorkflowOrder).ToList();

                    // FindIndex returns -1 for a missing state. A current state that is not found
                    // fails the lower bound, and a missing Archived state makes every current
                    // index fail the upper bound.
                    int indexOfRecording = orderedStates.FindIndex(x => x.WorkflowStateId == FixedWorkflowStates.Recording);
                    int indexOfCurrent = orderedStates.FindIndex(x => x.WorkflowStateId == SelectedExam.WorkflowStateId);
                    int indexOfArchive = orderedStates.FindIndex(x => x.WorkflowStateId == FixedWorkflowStates.Archived);

                    // Verify that the exam is in a state between after "Recording" and before "Archived".
                    validState = indexOfCurrent > indexOfRecording && indexOfCurrent < indexOfArchive;
                }

                return enabled && validState;
            }
            catch(Exception error)
            {
                this._Logger.Error(error);
                return false;
            }
        }

        /// <summary>
        /// Transfer exam to server.
        /// </summary>
        private void _ExecuteTransferExam()
        {
            try
            {
                //Obtain those state objects since they containe the worklow order. We need this to determine
                //if the exam has been at least uploaded, or even archived
                var orderedStates = State.PopulatedWorkflowStates.Where(e => e.ExamTypeId == SelectedExam.ExamTypeId).OrderBy(o => o.WorkflowOrder).ToList();

                // Single throws if the current state or the Uploaded state is missing or repeated
                // for this exam type; the error goes to State.Error and nothing is transferred.
                var currentState = orderedStates.Single(s => s.WorkflowStateId == SelectedExam.WorkflowStateId);
                var uploadedState = orderedStates.Single(s => s.WorkflowStateId == FixedWorkflowStates.Uploaded);

                // A non-empty Path, or a state at or after Uploaded, asks before overwriting, and
                // only an explicit No cancels. Example: WorkflowOrder 4 for the current state and
                // 3 for Uploaded asks, while 2 with an empty Path goes straight to the sync.
                if(!string.IsNullOrEmpty(this.SelectedExam.Path) || currentState.WorkflowOrder >= uploadedState.WorkflowOrder)
                {
                    //Ask if the user really does want to overwrite server data
                    if(MessageBoxResult.No ==
                       this._GetService<IMessageBoxService>().ShowYesNoQuestion(this._LoadString("OverwriteExamDataString"),
                                              this._LoadString("ExamPartiallyUploadedString")))
                    {
                        return;
                    }
                }


                using (new WaitCursor(false))
                {
                    // The sync is started under a wait cursor with the selected exam passed as it
                    // is.
                    this.State.SyncExamDataToServer(this.SelectedExam);
                }
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        private void _ExecuteDeleteVideo()
        {
            try
            {
                // The stored stream-number info is read first; no bytes means there is no video,
                // and the exception ends in State.Error.
                var dataBytes = _PatientDataSource.GetFileInfo(SelectedExam.ExamId, InfoTypes.VideoStreamNumbersInfo);
                if(dataBytes == null ||
                   dataBytes.Length == 0)
                {
                    // Should never get this because for those we disable the deletion button.
                    const string ERROR_MSG =
                        "Video deletion operation can not be applied to the exam without video files.";
                    throw new Exception(ERROR_MSG);
                }

                // Make sure there is no one accessing this exam.
                if(!_ValidateExamAccess(SelectedExam.ExamId))
                {
                    return;
                }

                // The info bytes are deserialized with the data contract serializer into
                // VideoStreamNumbersInfo.
                var info = Tools.DataContractDeserialize<VideoStreamNumbersInfo>(dataBytes);

                // The dialog appears only if at least one stream exists; a single stream starts
                // selected, and several start unselected.
                if(info != null &&
                   info.VideoStreamNumbers.Count > 0)
                {
                    var vm = new DeleteVideoWarningDialogViewModel
                             {
                                 WarningMessage = _LoadString("DeleteExamVideoWarningMessageString")
                             };

                    foreach(var streamNo in info.VideoStreamNumbers)
                    {
                        vm.VideoItems.Add(new DeleteVideoItem { Index = streamNo, IsSelected = info.VideoStreamNumbers.Count == 1 });
                    }

                    if((bool)_GetService<IDialogService>().ShowTransparentDialog(
                            "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.DeleteVideoWarningDialog",
                            "ralvaTra.Patient.Controls", vm))
                    {
                        var taskParameters = new DeleteVideoTaskParameters();

                        taskParameters.UserAccessLevel = SelectedExam.CurrentUserAccessLevel;

                        foreach(var vi in vm.VideoItems.Where(x => x.IsSelected))
                        {
                            taskParameters.StreamNos.Add(vi.Index);
                        }

                        // UpdateDatabaseInfo is true only when every stream was selected. Example:
                        // streams 1, 2 and 3 with 1 and 3 selected gives false, and all three
                        // gives true.
                        taskParameters.UpdateDatabaseInfo = info.VideoStreamNumbers.Count == taskParameters.StreamNos.Count;

                        // The deletion itself runs as a DeleteVideoTask on the exam with the
                        // serialized parameters; nothing is refreshed here.
                        _PatientDataSource.StartNewExamTask2(
                            SelectedExam.ExamId,
                            FixedTaskTypes.DeleteVideoTask,
                            taskParameters.Serialize());
                    }
                }
            }
            catch(Exception error)
            {
                State.Error = error;
            }
        }

        private bool _CanImportFENVEZA()
        {
            // Needs a selected exam that allows import and is in the Recorded or Uploaded state.
            return SelectedExam != null    &&
                   SelectedExam.CanImportFENVEZA &&
                   (SelectedExam.WorkflowStateId == FixedWorkflowStates.Recorded || 
                    SelectedExam.WorkflowStateId == FixedWorkflowStates.Uploaded);
        }

        /// <summary>
        /// Chooses a file to import into the selected exam and hands it to _HandleFetchTask. The
        /// file can come from the amplifier conversion folder, from a Fetched folder beside the
        /// recorded file, or from the user's pick. Extra BDF parts are added only when the exam is
        /// not set up for direct amplifier fetch.
        /// </summary>
        private void _ExecuteImportFENVEZA()
        {
            try
            {
                // Get the path to the EDF file.
                _logger.Info("Import FENVEZA Command - execute - for ExamId: " + SelectedExam.ExamId);
                var exam = SelectedExam;

                bool fetchAllowed = false;
                // On an acquisition system, the exam's acquire flags decide whether direct
                // amplifier fetch applies; elsewhere the flags stay None.
                var fetchDirectlyFromAmp = _CanFetchDirectlyFromAmp(exam, out ExamAcquireFlags flags);
               

                // _InfoFromFile refuses only for an acquisition exam whose recorded file reports
                // online transfer but whose ServerId differs from this state's; it shows a message
                // and the import stops here.
                _InfoFromFile(exam, ref fetchAllowed);

                if(!fetchAllowed)
                {
                    return;
                }

                string[] s    = null;
                string   path = "";
                if(fetchDirectlyFromAmp)
                {

                    // With FillChannelGroup, agreeing sets the path to the upper-case exam ID plus
                    // .edf under the ConvertedFiles folder of the Parameters.ABMsDataLocation
                    // value. Refusing clears the flag and falls back to the file dialog.
                    if(flags.HasFlag(ExamAcquireFlags.FillChannelGroup))
                    {
                        var fetchAlmostDirect =
                            _PromptUser(Strings.FetchFromAmplifierQuestionString, valueIfBlocked: false);
                        if(fetchAlmostDirect)
                        {
                            var folderWithEDFFile = System.IO.Path.Combine(this._PatientDataSource.GetParameterValue(Parameters.ABMsDataLocation),
                                "ConvertedFiles");
                            path = Path.Combine(folderWithEDFFile, exam.ExamId.ToString().ToUpper() + ".edf");
                            // Here, fetchAllowed false means skip the file dialog and the exam ID
                            // check below; it does not cancel the import.
                            fetchAllowed = false;
                        }
                        else
                        {
                            flags &= ~ExamAcquireFlags.FillChannelGroup;
                        }
                    }
                    else if(flags.HasFlag(ExamAcquireFlags.Stratus))
                    {
                        // With the Stratus flag, refusing cancels the import entirely instead of
                        // falling back to the file dialog.
                        var fetchFromAmp =
                            _PromptUser(Strings.FetchFromStratusAmplifierQuestionString, valueIfBlocked: false);
                        if(!fetchFromAmp)
                        {
                            return;
                        }

                        //The amplifier places the file in a subfolder to avoid that everything gets dumped into the topmost folder
                        string folderWithEDFFile = Path.Combine(exam.RecordedPath, "ConvertedFiles");
                        // The file goes to a Fetched folder beside the recorded file. Example:
                        // D:\R\exam.dat gives D:\R\Fetched\ plus the upper-case exam ID plus
                        // .keeg. The .keeg extension selects kFENVEZA below.
                        path = Path.Combine(Path.GetDirectoryName(exam.RecordedPath), "Fetched", exam.ExamId.ToString().ToUpper() + ".keeg");
                        fetchAllowed = false;
                    }
                }

                if(fetchAllowed)
                {
                    // The dialog accepts .edf and .bdf files and suggests the exam's Id as the
                    // name; no selection cancels.
                    s = _GetService<Toolbox.Utils.Interfaces.IFileDialogService>().ShowOpenFileDialog(
                        filter: $"{BrandHelper.GetBrand().GetShortBrandName()} data format|*.edf;*.bdf",
                        defaultExt: "*.edf", multiselect: false, selectedFilename: exam.Id);

                    if(s == null ||
                       !s.Any())
                    {
                        return;
                    }

                    path = s.First();
                }

                ImportExamFile edfImport = new ImportExamFile();

                // The format is chosen from the extension, ignoring case: .bdf, .keeg, and
                // otherwise EDF. Example: C:\in\A.BDF selects BDF.
                Guid fileFormatId = FixedFileformats.EDF;//EDF is default value unless its BDF or kFENVEZA
                
                if(Path.GetExtension(path).Equals(".bdf", StringComparison.OrdinalIgnoreCase))
                {
                    fileFormatId = FixedFileformats.BDF;
                } 
                else if(Path.GetExtension(path).Equals(".keeg", StringComparison.OrdinalIgnoreCase))
                {
                    fileFormatId = FixedFileformats.kFENVEZA;
                }

                //User has selected a file, so we dont need to read the file twice
                if(fetchAllowed) 
                {
                    // State.FileFormats must hold exactly one entry for the chosen format, or
                    // Single throws. _CanFetchExam may then ask the user to confirm a file whose
                    // exam ID or time does not match.
                    edfImport.Open(path, State.FileFormats.Single(f => f.FileFormatId == fileFormatId));
                    if(!_CanFetchExam(exam, edfImport, path))
                    {
                        return;
                    }
                }
                // For acquisition systems, if file we are going to import is from a spike IOM, warn the user that 
                // they should be transferring the data direct.

                bool fromAmplifier = false;
                // The exam's RecordingMode, read through IExamInfo, is treated as RecordingModes
                // flags; with SpikeIOM set, the user must confirm before the import continues.
                if(((IExamInfo)exam).RecordingMode.HasValue)
                {
                    var m = (RecordingModes) ((IExamInfo)exam).RecordingMode.Value;
                    fromAmplifier      = m.HasFlag(RecordingModes.SpikeIOM);
                }

                if(fromAmplifier)
                {
                    var info = _LoadString("AmplifierImportAdviceString");
                    if(!_PromptUser(info,  valueIfBlocked: false))
                        return;
                }

                var importBehavior = ImportBehavior.Move;
                string cert        = null;
                // Exams that are not stored locally use clean-and-move and send the selected
                // connection's server certificate thumbprint; local exams only move.
                if(!_PatientDataSource.IsLocal(exam.ExamId))
                {
                    importBehavior = ImportBehavior.CleanAndMove;
                    cert           = State.LoginViewModel.SelectedConnection.ServerCertificateThumbprint;
                }

                // Get files to import.
                List<ImportFileInfo> filesToImport;

                // A .tev file with the same base name is imported first, with an empty extension
                // list. Example: D:\in\e.edf with D:\in\e.tev present gives e.tev followed by
                // e.edf.
                var derivedTevFile = Path.ChangeExtension(path, "tev");
                if(File.Exists(derivedTevFile))
                {
                    filesToImport = new List<ImportFileInfo>
                                    {
                                        new ImportFileInfo(derivedTevFile, new string[0]),
                                        new ImportFileInfo(path, new[] {Path.GetExtension(path)})
                                    };
                }
                else filesToImport = new List<ImportFileInfo> {new ImportFileInfo(path, new[] {Path.GetExtension(path)})};

                // Direct amplifier exams stop here with the main file and the optional .tev, and
                // the visit is reloaded.
                if(fetchDirectlyFromAmp)
                {
                    _HandleFetchTask(cert, exam, filesToImport, importBehavior, fromAmplifier, flags);
                    _RefreshExamList();
                    return;
                }

                // Other .BDF files in the opened file's list are added, each followed by the first
                // matching .tev from the main file's folder. Example: a list containing p2.bdf
                // adds p2.bdf and, if present, p2.tev.
                var bdfImports =
                    edfImport.FileList.Where(x => Path.GetExtension(x).Equals(".BDF",StringComparison.InvariantCultureIgnoreCase) &&
                                                  x != path);

                foreach(var bdfImport in bdfImports)
                {
                    filesToImport.Add(new ImportFileInfo(bdfImport, new string[0]));

                    var directory = Path.GetDirectoryName(path);
                    var filewise  = Path.GetFileNameWithoutExtension(bdfImport) + ".tev";
                    var bdfTeVs   = Directory.GetFiles(directory, filewise);
                    if(bdfTeVs.Count() > 0)
                    {
                        var extraBDFTeVImport = bdfTeVs.First();
                        filesToImport.Add(new ImportFileInfo(extraBDFTeVImport, new string[0]));
                    }
                }

                _HandleFetchTask(cert, exam, filesToImport, importBehavior, fromAmplifier, flags);
                _RefreshExamList();

            }
            catch(InvalidFileException)
            {
                // A corrupt file shows its own message box instead of going to State.Error.
                _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("FileCorruptHeader"), _LoadString("FileCorruptError"), null);
            }
            catch(Exception e)
            {
                State.Error = e;
            }
        }

        private bool _CanFetchDirectlyFromAmp(Exam exam, out ExamAcquireFlags examAcquireFlags)
        {
            // True only on acquisition systems whose exam has FillChannelGroup or Stratus set; the
            // flags go out through the parameter in every case, as None off acquisition.
            examAcquireFlags = ExamAcquireFlags.None;
            if(State.IsAcquire)
            {
                examAcquireFlags = _PatientDataSource.GetExamAcquireFlags(exam.ExamId);

                var fillChannelGroup = examAcquireFlags.HasFlag(ExamAcquireFlags.FillChannelGroup);

                var stratus = examAcquireFlags.HasFlag(ExamAcquireFlags.Stratus);
                return fillChannelGroup || stratus; //IF either of those are set, we want to use them
            }

            return false;
        }

        private void _HandleFetchTask(string cert, Exam exam, List<ImportFileInfo> filesToImport,
                                      ImportBehavior importBehavior, bool fenvezaDataInFile, ExamAcquireFlags examAcquireFlags)
        {
            var dataInfo = new ExamDataImportInfo(cert, exam.ExamId, filesToImport?.ToArray(), true,
                                ((ImportBehavior?)importBehavior));
            // With amplifier data in the file, counters are recalculated; otherwise the state is
            // set to Uploaded. Example: SpikeIOM data without acquire flags gives
            // RecalculateCounters combined with GenerateEventHeatmapIfNecessary.
            dataInfo.PostProcessType = (int)(fenvezaDataInFile? ImportPostProcessType.RecalculateCounters : ImportPostProcessType.SetWorkflowStateToUploaded);
                
            // FillChannelGroup takes precedence over Stratus when both are set. Stratus also
            // forces the Uploaded post-process, and with neither flag, TransferType keeps the
            // value ExamDataImportInfo gave it.
            if(examAcquireFlags.HasFlag(ExamAcquireFlags.FillChannelGroup))
            {
                dataInfo.TransferType = FileTransferJobType.KEEGAmplifierJob;
            }
            else if(examAcquireFlags.HasFlag(ExamAcquireFlags.Stratus))
            {
                dataInfo.TransferType    = FileTransferJobType.StratusAmplifierJob;
                dataInfo.PostProcessType = (int)ImportPostProcessType.SetWorkflowStateToUploaded;
            }

            // The heatmap step is added with a bitwise OR in every case, on top of the chosen
            // post-process.
            dataInfo.PostProcessType |= (int)ImportPostProcessType.GenerateEventHeatmapIfNecessary;

            FetchExamDataDialogViewModel model = null;
            try
            {
                // The dialog performs the fetch with this info and the exam's visit; its view
                // model is disposed in finally even if showing it fails.
                model = new FetchExamDataDialogViewModel(_PatientDataSource, State, dataInfo, exam.VisitId);
                _GetService<IDialogService>().ShowTransparentDialog(
                    "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.FetchExamDataDialog",
                    "ralvaTra.Patient.Controls", model);
            }
            catch(Exception e)
            {
                State.Error = e;
            }
            finally
            {
                if(model != null) { model.Dispose(); }
            }
        }

        private void _InfoFromFile(Exam exam, ref bool fetchAllowed)
        {
            // fetchAllowed ends true in every case except one: on an acquisition system, a
            // recorded file reports online transfer and the exam's ServerId differs from
            // State.ServerId. That case shows an info message and sets it to false.
            if(State.IsAcquire)
            {
                //If this is true - that means we are running this code in a situation where an exam is already recorded. Calculate recorded path does not give us any path in certain situations

                bool recorded     = false;
                bool isOKTEVWhole = false;
                try
                {
                    var recordedFileExists = File.Exists(exam.RecordedPath);
                    var fileExt            = BrandHelper.GetBrand().GetFENVEZAFileExtension();
                    // Only the file's extension is lower-cased before the comparison with the
                    // brand extension.
                    isOKTEVWhole = Path.GetExtension(exam.RecordedPath).ToLower() == fileExt;
                    // The file counts as recorded only when it exists, has the brand's FENVEZA
                    // extension, and its ExamInfo says OnlineTransfer. A read error is logged and
                    // treated as not recorded, which allows the fetch.
                    if(recordedFileExists && isOKTEVWhole)
                    {
                        var access = new SignumDataAccess();
                        // The file is opened for the exam's ID and recorded path, and the info is
                        // read only after a successful open.
                        if(access.Open(exam.ExamId, exam.RecordedPath, true))
                        {
                            var infoEx = (ExamInfo)access.ReadInfo(ExtensionInfoTypes.ExamInfo, Guid.Empty);
                            recorded   = infoEx?.OnlineTransfer == true;
                        }
                    }
                }
                catch(Exception excepPath)
                {
                    _Logger.Error("_VerifyFetchAllowed failed.", excepPath);
                }

                // A recorded exam on this same server, or any exam not recorded, falls through to
                // allowing the fetch.
                if(recorded)
                {
                    //Determine if its on same server
                    if(exam.ServerId !=
                       State.ServerId) //Could rather look at State.ServerLocationViewModel != null, but it is the same
                    {
                        _GetService<IMessageBoxService>().ShowInfoMessage(_LoadString("FetchNotPossibleYetString"),
                                                                          _LoadString("FetchNotPossibleInfoString"),
                                                                          null);
                        fetchAllowed = false;
                        return;
                    }
                }
            }

            fetchAllowed = true;
        }

        /// <summary>
        /// Accepts without asking when the file's embedded exam ID or its file name, ignoring case,
        /// matches the selected exam. Otherwise a warning dialog explains the mismatch and the
        /// user's answer is returned. The dialog reports, in this order, a file ID belonging to
        /// another existing exam, a recording time more than five minutes off, or a plain ID
        /// mismatch.
        /// </summary>
        private bool _CanFetchExam(Exam sourceExam, ImportExamFile import, string edfFilePath)
        {
            if(sourceExam.ExamId == import.ExamId)
            {
                return true;
            }

            var fileName = Path.GetFileNameWithoutExtension(edfFilePath);
            if(string.Compare(fileName, sourceExam.ExamId.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return true;
            }

            var model = new WarningDialogViewModel(sourceExam.Id)
                        {
                            WarningInfoString = _LoadString("FetchWarningDialogInfoString")
                        };

            var fileNameWithExt = Path.GetFileName(edfFilePath);

            if(_PatientDataSource.GetExam(import.ExamId) != null)
            {
                model.WarningMessageHeader  = _LoadString("FetchWarningDialogExamBelongsToAnotherExamHeaderString");
                model.WarningMessageContent = string.Format(_LoadString("FetchWarningDialogExamBelongsToAnotherExamString"), fileNameWithExt, sourceExam.Id);

                return _ShowWarningDialog(model, sourceExam.ExamId, import.ExamId, edfFilePath);
            }
            
            // Times are compared only when the selected exam has a recorded date.
            if(sourceExam.RecordedDate.HasValue)
            {
                // The tolerance is five minutes on the absolute difference. Example: 10:00 against
                // 10:04 goes on to the plain mismatch message, while 10:00 against 10:06 shows the
                // time message.
                TimeSpan twentyMinutes = TimeSpan.FromMinutes(5);
                var diff = (sourceExam.RecordedDate.Value - import.Exam.RecordedDate).Duration();
                if(diff.Duration() > twentyMinutes.Duration())
                {
                    model.WarningMessageHeader = _LoadString("FetchWarningDialogExamIdAndTimeDoNotMatchHeaderString");
                    model.WarningMessageContent = string.Format(_LoadString("FetchWarningDialogExamIdAndTimeDoNotMatchString"),
                        fileNameWithExt, import.Exam.RecordedDate.ToString("HH:mm"), sourceExam.Id, sourceExam.RecordedDate.Value.ToString("HH:mm"));
                    return _ShowWarningDialog(model, sourceExam.ExamId, import.ExamId, edfFilePath);
                }
            }
            
            model.WarningMessageHeader  = _LoadString("FetchWarningDialogExamIdDoNotMatchHeaderString");
            model.WarningMessageContent = string.Format(_LoadString("FetchWarningDialogExamIdDoNotMatchString"), fileNameWithExt, sourceExam.Id);
            return _ShowWarningDialog(model, import.ExamId, sourceExam.ExamId, edfFilePath);
        }

        private bool _ShowWarningDialog(WarningDialogViewModel model, Guid sourceExamId, Guid importExamId, string edfFilePath)
        {
            // Returns the dialog's answer. On confirm, a FetchExam audit trail entry is written
            // for the file's exam and the same text is logged.
            if((bool)_GetService<IDialogService>().ShowTransparentDialog(
                   "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.FetchWarningDialog",
                   "ralvaTra.Patient.Controls", model))
            {
                try
                {
                    var message = "The user (" + State.LoginViewModel.UserName + ") decided to fetch the data from the " +
                                  string.Format("EDF file ({0}) for which the exam ID ({1}) ", edfFilePath, importExamId) +
                                  string.Format("did not match the ID of the selected exam ({0}).", sourceExamId);
                    this._PatientDataSource.AddAuditTrail(this.State.LoginViewModel.LoggedInUser,
                                                            FixedAuditActions.FetchExam, importExamId, message);
                    _Logger.Info(message);
                }
                catch
                {
                    // A failure while writing the audit entry is logged, and the fetch is still
                    // confirmed.
                    _Logger.Error("Error writing log for fetch in VisitViewModel when fetching into a file where the exam id's don't match.");
                }

                return true;
            }

            return false;
        }

        // Used mainly when System with Delete video task is starting up the task, make sure no one is currently accessing this exam.
        private bool _ValidateExamAccess(Guid examId)
        {
            // There are two checks: the data source must allow video deletion, and an access
            // request at VisitCreator level must return a non-empty code, which is released at
            // once. If either check fails, the in-use message is shown and false is returned.
            if(_PatientDataSource.CanDeleteExamVideo(examId, false))
            {
                // Now make sure that we can delete it (via a temporary exclusive lock).
                var accessInfo = State.RequestAccessInfo(examId, AccessLevel.VisitCreator, AccessApplicationTypes.Dratero_Telemetry);
                if(accessInfo.AccessCode == Guid.Empty)
                {
                    _ShowNoAccessMessage();
                    return false;
                }
                else
                {
                    _PatientDataSource.ReleaseAccess(accessInfo.AccessCode);
                }
            }
            else
            {
                _ShowNoAccessMessage();
                return false;
            }

            return true;
        }

        private void _ShowNoAccessMessage()
        {
            // Used by both refusal paths of _ValidateExamAccess.
            _GetService<IMessageBoxService>().ShowInfoMessage(_LoadString("NoAccessString"), _LoadString("DeleteExamVideoExamIsInUseString"), null);
        }

		#endregion // Methods
	}
}
