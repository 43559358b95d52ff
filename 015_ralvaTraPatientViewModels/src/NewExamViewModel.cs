/*
 * Provides the view models for starting a new exam on a patient. When a patient is picked in
 * EditPatientViewModel, NewVisitViewModel builds a blank exam and hands it to NewExamViewModel. If
 * the patient has no visit yet, it first builds a local one with full-access permissions.
 * NewExamViewModel enables initiation once the exam has an id, a type, a bed and an assignee.
 * Initiating marks the exam Initiated and raises InitateExam, and NewVisitViewModel's handler then
 * checks permissions, stores the visit and exam and posts state notifications, or resets the
 * workflow state to reject it. Record now initiates the exam if needed and hands it to an
 * ExtendedEditExamViewModel that starts the recording.
 */
using System;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using System.Windows;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;
using System.Windows.Automation;


namespace ralvaTra.Patient.ViewModels
{
    #region New Exam
    /// <summary>
    /// Editor for the exam being created. Exam changes go through the Exam setter so that the
    /// workflow view model and the cached user list stay in step.
    /// </summary>
    public class NewExamViewModel : ExamViewModel
    {
        /// <summary>
        /// Created for each record-now run and disposed when its RecordNowFinished fires or a new
        /// run starts.
        /// </summary>
        public ExtendedEditExamViewModel ExtendedEditExamViewModel;

        /// <summary>
        /// Cache for ModifyAccessUsers; null means not loaded yet.
        /// </summary>
        protected User[] _modifyAccessUsers;

        public Command InitiateExamCommand
        {
            get;
            private set;
        }
        public Command RecordNowCommand
        {
            get;
            private set;
        }

        public ExamWorkflowStateViewModel ExamWorkflowStateViewModel
        {
            get;
            private set;
        }

        public NewExamViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
            this.InitiateExamCommand = new Command(this.CanInitiate, this.ExecuteInitiateExam);
            this.RecordNowCommand = new Command(this.CanRecordNow, this.ExecuteRecordNow);

            this.ExamWorkflowStateViewModel = new ExamWorkflowStateViewModel(source, state);
        }

        /// <summary>
        /// Raised by ExecuteInitiateExam after the exam is marked Initiated. A handler rejects the
        /// initiation by setting WorkflowStateId back to Guid.Empty.
        /// </summary>
        public event Action InitateExam;

        public override Exam Exam
        {
            get { return base.Exam; }
            set
            {
                // Reference comparison: assigning the same exam again raises no notifications and
                // keeps the cached user list.
                if (base.Exam == value)
                    return;

                base.Exam = value;
                this.ExamWorkflowStateViewModel.Exam = value;

                // The permitted users depend on the exam's visit, so the cache is dropped and
                // reloaded on the next read.
                this._RefreshPermittedUsers();

                this._SendPropertyChanged("PerspectiveName");
                this._SendPropertyChanged("SelectedExamType");
                this._SendPropertyChanged("MonitoringTypeName");
                this._SendPropertyChanged("AssignedTo");
            }
        }

        protected void _RefreshPermittedUsers()
        {
            this._modifyAccessUsers = null;
            this._SendPropertyChanged("ModifyAccessUsers");
        }
        /// <summary>
        /// Lazily loads the users with modify access on the exam's visit. Permitted ids are kept
        /// only if they appear in State.Users, mapped to those User objects, and limited to users
        /// whose default group equals the logged-in user's, where two nulls also match. Without an
        /// exam, or on error, the result is null. With an empty visit id, the current cache is
        /// returned without loading.
        /// </summary>
        public virtual User[] ModifyAccessUsers
        {
            get
            {
                try
                {
                    if (_exam == null)
                        return null;

                    if (_modifyAccessUsers != null || _exam.VisitId == Guid.Empty)
                        return _modifyAccessUsers;

                    using (new WaitCursor(false))
                    {
                        // Fetches the permitted user ids at modify-access level and the logged-in
                        // user's default group that the filter below compares against.
                        Guid[] users = this._PatientDataSource.GetPermittedUsersByAccessLevel(_exam.VisitId, (int)AccessLevel.ModifyAccess);
                        Guid? defaultUserGroupId = this._PatientDataSource.GetLoggedInUser().DefaultGroupId;

                        _modifyAccessUsers =
                        users
                            .Where(u => this.State.Users.Count(user => user.UserId == u) > 0)
                            .Select(u => this.State.Users.First(user => user.UserId == u))
                            .Where(w => w.DefaultGroupId == defaultUserGroupId)
                            .ToArray<User>();

                        return _modifyAccessUsers;
                    }
                }
                catch (Exception e)
                {
                    this.State.Error = e;
                }
                return null;
            }
        }
        public Bed[] Beds
        {
            get
            {
                return this.State.Beds;
            }

        }
        /// <summary>
        /// True in acquire mode unless IsAcquireApp is also set.
        /// </summary>
        public bool IsAcquireCentrum
        {
            get
            {
                return this.State.IsAcquire && !this.IsAcquireApp;
            }
        }
        /// <summary>
        /// Only an exam not yet in any workflow (state Guid.Empty) can be initiated. It also needs
        /// a non-blank id, an exam type with a non-empty id, a bed and an assignee.
        /// </summary>
        public bool CanInitiate()
        {
            if (Exam == null)
                return false;

            if (Exam.WorkflowStateId != Guid.Empty)
                return false;

            return !String.IsNullOrWhiteSpace(Exam.Id) && Exam.ExamType != null && Exam.ExamType.ExamTypeId != Guid.Empty && Exam.Bed != null && Exam.AssignedTo != null;
        }

        public void ExecuteInitiateExam()
        {
            try
            {
                using (new WaitCursor(false))
                {
                    // The local keeps the object being initiated, so the restore below acts on it
                    // even if a handler replaces Exam during the event.
                    Exam exam = Exam;
                    var scheduledDate = exam.ScheduledDate;

                    // The state is set before the event so the handler sees Initiated. The
                    // scheduled date is cleared here and saved above so that a rejection can put
                    // it back.
                    Exam.WorkflowStateId = FixedWorkflowStates.Initiated;
                    Exam.ScheduledDate = null;

                    if (InitateExam != null)
                        InitateExam();

                    // A refused initiate resets the workflow state, so the scheduled date is
                    // restored as well.
                    if (exam.WorkflowStateId == Guid.Empty)
                        exam.ScheduledDate = scheduledDate;
                }
            }
            catch (Exception e)
            {
                this.State.Error = e;
            }
        }
        /// <summary>
        /// Recording needs acquire mode and an exam that is either ready to initiate or already
        /// Initiated.
        /// </summary>
        public bool CanRecordNow()
        {
            if (Exam == null)
                return false;

            return this.State.IsAcquire && (this.CanInitiate() || this.Exam.WorkflowStateId == FixedWorkflowStates.Initiated);
        }
        public void ExecuteRecordNow()
        {
            try
            {
                // An exam not yet in a workflow is initiated first, through the same path and
                // event as InitiateExamCommand.
                if (Exam.WorkflowStateId == Guid.Empty)
                    this.ExecuteInitiateExam();

                // A previous run's view model is unsubscribed and disposed before the new one
                // replaces it.
                if (this.ExtendedEditExamViewModel != null)
                {
                    this._ResetExtendedEditExamViewModel();
                }

                this.ExtendedEditExamViewModel = new ExtendedEditExamViewModel(this._PatientDataSource, this.State);
                this.ExtendedEditExamViewModel.Visit = Visit;
                this.ExtendedEditExamViewModel.Exam = this.Exam;
                // Removing before adding keeps exactly one subscription of this handler on the new
                // instance.
                this.ExtendedEditExamViewModel.RecordNowFinished -= _RecordNowFinished;
                this.ExtendedEditExamViewModel.RecordNowFinished += _RecordNowFinished;
                this.ExtendedEditExamViewModel.ExecuteRecord();
                // The view switches to the patient list right after the recording is started.
                this._NavigateToPatientListView();

            }
            catch (Exception e)
            {
                this.State.Error = e;
            }
        }

        private void _NavigateToPatientListView()
        {
            try
            {
                // Does nothing when no paging service is registered.
                IPagingService navigation = this._GetService<IPagingService>();

                if (navigation != null)
                    navigation.IsPatientListViewSelected = true;
            }
            catch (Exception e)
            {
                this.State.Error = e;
            }
        }

        private void _RecordNowFinished(object sender, EventArgs e)
        {
            _logger.Info("_RecordNowFinished called.");

            if (this.ExtendedEditExamViewModel != null)
            {
                this._ResetExtendedEditExamViewModel();
            }
        }

        /// <summary>
        /// Unhooks first so the disposed instance cannot call back into this view model. Expects
        /// ExtendedEditExamViewModel to be non-null, which both callers check.
        /// </summary>
        private void _ResetExtendedEditExamViewModel()
        {
            this.ExtendedEditExamViewModel.RecordNowFinished -= _RecordNowFinished;
            this.ExtendedEditExamViewModel.Dispose();
            this.ExtendedEditExamViewModel = null;
        }

        /// <summary>
        /// Exam types and beds are re-announced only while someone is logged in. The base handling
        /// runs in every case.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            if (this.State.LoginViewModel.IsLoggedIn)
            {
                if ((hint & RefreshHint.ExamTypes) == RefreshHint.ExamTypes)
                {
                    _SendPropertyChanged("ExamTypes");
                }

                if ((hint & RefreshHint.Beds) == RefreshHint.Beds)
                {
                    _SendPropertyChanged("Beds");
                }
            }
            base._StaticDataRefreshed(hint);
        }

        /// <summary>
        /// In the acquire application, only enabled types whose modality is Routine or Acquire are
        /// offered. If that filtering throws, the error is reported and all enabled types are
        /// returned instead. Other applications always get every enabled type.
        /// </summary>
        public ExamType[] ExamTypes
        {
            get
            {
                if (this.State.IsAquireApplication)
                {
                    try
                    {
                        var modalitiesForPro = this.State.Modalities.Where(m => m.ModalityId == Modalities.Routine || m.ModalityId == Modalities.Acquire);

                        return
                            this.State.EnabledExamTypes
                            .Where(t => modalitiesForPro.Select(m => m.ModalityId).Contains(t.ModalityId))
                            .ToArray<ExamType>();
                    }
                    catch (Exception e)
                    {
                        this.State.Error = e;
                    }

                    return this.State.EnabledExamTypes.ToArray<ExamType>();
                }
                else
                {
                    return this.State.EnabledExamTypes.ToArray<ExamType>();
                }
            }
        }
    }
    #endregion

    #region NewVisit

    /// <summary>
    /// Coordinates patient choice and exam creation for a new visit. It owns both child view models
    /// and wires their events in the constructor.
    /// </summary>
    public class NewVisitViewModel : PatientViewModelBase
    {
        /// <summary>
        /// True while the selected patient's visit exists only locally, so its permissions still
        /// have to be written to storage.
        /// </summary>
        private bool _newVisit;
        /// <summary>
        /// Set while a new exam is being prepared, so the permission handler ignores the changes
        /// that preparation triggers.
        /// </summary>
        private bool _preparingNewVisit;

        public EditPatientViewModel EditPatientViewModel
        {
            get;
            private set;
        }
        public NewExamViewModel NewExamViewModel
        {
            get;
            private set;
        }
        public Command CancelCommand
        {
            get;
            private set;
        }

        public NewVisitViewModel(IPatientData source, PatientStateManager state)
            : base(source, state, true)
        {
            this._SubscribeToRefreshProperty();
            this.EditPatientViewModel = new ImportPatientViewModel(source, state, null);
            this.NewExamViewModel = new NewExamViewModel(source, state);
            // Starts with no exam, so CanCancel, CanInitiate and CanRecordNow are all false until
            // a patient is selected.
            this.NewExamViewModel.Exam = null;
            this.CancelCommand = new Command(this.CanCancel, this.ExecuteCancel);

            _newVisit = false;
            _preparingNewVisit = false;
            this.EditPatientViewModel.PropertyChanged += _EditPatientViewModelPropertyChanged;
            this.NewExamViewModel.InitateExam += InitateExam;
        }

        public bool CanCancel()
        {
            return this.NewExamViewModel.Exam != null;
        }

        /// <summary>
        /// Clears the patient editor and drops the exam. _LoggedOut also calls this.
        /// </summary>
        public void ExecuteCancel()
        {
            try
            {
                this.EditPatientViewModel.ExecuteClear();
                this.NewExamViewModel.Exam = null;
            }
            catch (Exception e)
            {
                this.State.Error = e;
            }
        }

        /// <summary>
        /// Handler for NewExamViewModel.InitateExam. A rejection sets the exam's WorkflowStateId
        /// back to Guid.Empty, which makes ExecuteInitiateExam restore the scheduled date.
        /// </summary>
        public void InitateExam()
        {
            try
            {
                var permissions = this.EditPatientViewModel.PermissionViewModel.VisitPermissions;
                bool haveUserGroupAccess = false;

                // At least one visit permission must grant AccessLevel.All. With no permissions at
                // all, the check fails.
                foreach (var i in permissions)
                {
                    if (i.AccessLevel == (long)AccessLevel.All)
                    {
                        haveUserGroupAccess = true;
                    }
                }
                var _messageBox = this._GetService<IMessageBoxService>();

                if (!haveUserGroupAccess)
                {
                    _messageBox.ShowErrorMessage(_LoadString("NewPatientString"), _LoadString("UserGroupAccessError"), null);
                    // Resetting to Guid.Empty is the rejection signal that ExecuteInitiateExam
                    // checks.
                    this.NewExamViewModel.Exam.WorkflowStateId = Guid.Empty;
                    return;
                }

                // A null, empty or whitespace-only exam id is rejected here.
                if (string.IsNullOrEmpty(this.NewExamViewModel.Exam.Id) || string.IsNullOrWhiteSpace(this.NewExamViewModel.Exam.Id))
                {
                    _messageBox.ShowErrorMessage(_LoadString("NewPatientString"), _LoadString("EnterExamIdError"), null);
                    this.NewExamViewModel.Exam.WorkflowStateId = Guid.Empty;
                    return;
                }


                using (new WaitCursor(false))
                {
                    // For a locally created visit, the patient's visit is read back from the data
                    // source. Single throws unless exactly one visit comes back, and that error
                    // lands in State.Error. The visit's loaded permissions are cleared, the edited
                    // ones are written, and the exam is re-pointed to the stored visit id.
                    if (_newVisit)
                    {
                        Visit visit = null;

                        visit = this._PatientDataSource.GetVisitFromPatient(this.EditPatientViewModel.SelectedPatient, true, false).Single();
                        visit.VisitPermissions.Clear();

                        this._PatientDataSource.UpdateVisitPermissions(visit.VisitId, this.EditPatientViewModel.PermissionViewModel.VisitPermissions);
                        this.NewExamViewModel.Exam.VisitId = visit.VisitId;
                        this.NewExamViewModel.Visit = visit;
                    }
                    else
                        this.NewExamViewModel.Visit = this.EditPatientViewModel.SelectedPatientVisit;

                    Exam exam = this.NewExamViewModel.Exam;

                    // Workflow states are prepared before the insert. The exam was captured above
                    // so all three notifications use the ids of the inserted exam.
                    this.NewExamViewModel.ExamWorkflowStateViewModel._SetupWorkflowStates();

                    this._PatientDataSource.InsertExam2(this.EditPatientViewModel.SelectedPatient, this.EditPatientViewModel.SelectedPatientVisit, this.NewExamViewModel.Exam);
                    // Three notifications go out in order: data inserted and navigate to search,
                    // both keyed by the exam id, then a refresh keyed by the visit id.
                    this.State.LocalPropertyChanged(LocalServiceHint.DataInserted, exam.ExamId);

                    this.State.LocalPropertyChanged(LocalServiceHint.NavigateToPatientSearch, exam.ExamId);

                    this.State.LocalPropertyChanged(LocalServiceHint.RefreshPatientExam, exam.VisitId);
                }
            }
            catch (Exception e)
            {
                this.State.Error = e;
            }

        }

        /// <summary>
        /// Reacts to the patient editor. A new PermissionViewModel gets this class's handler
        /// attached. A newly selected patient gets a fresh exam, with a local visit built first
        /// when the permission view model has none.
        /// </summary>
        void _EditPatientViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PermissionViewModel")
            {
                this.EditPatientViewModel.PermissionViewModel.PropertyChanged += _PermissionViewModelPropertyChanged;
            }
            if (e.PropertyName == "SelectedPatient")
            {
                if (this.EditPatientViewModel.SelectedPatient == null)
                {
                    this.NewExamViewModel.Exam = null;
                    return;
                }

                _preparingNewVisit = true;
                // A missing visit on the permission view model means the patient has no visit yet.
                _newVisit = this.EditPatientViewModel.PermissionViewModel.Visit == null;

                if (_newVisit)
                {
                    var visit = new Visit();

                    visit.VisitId = Guid.NewGuid();
                    visit.PatientId = this.EditPatientViewModel.SelectedPatient.PatientId;
                    visit.Archived = false;

                    // Administrators give full access to every user group, other users only to
                    // their own groups. Each permission uses AccessLevel.All and passes Guid.Empty
                    // as its last argument.
                    foreach (UserGroup group in this.State.LoginViewModel.LoggedInUser.Admin ? this.State.UserGroups : this.State.LoginViewModel.LoggedInUser.UserGroups.ToArray<UserGroup>())
                        visit.VisitPermissions.Add(VisitPermission.CreateVisitPermission(group.UserGroupId, visit.VisitId, (int)AccessLevel.All, Guid.Empty));

                    // This assignment happens while _preparingNewVisit is true, so the permission
                    // handler does not store the visit yet.
                    this.EditPatientViewModel.PermissionViewModel.Visit = visit;
                }
                this.NewExamViewModel.Exam = _CreateNewExam();
                _preparingNewVisit = false;
            }
        }

        /// <summary>
        /// Builds an unsaved exam with default values, tied to the permission view model's visit,
        /// which must be non-null. In acquire mode it gets the default exam type and, if this
        /// computer has a bed, that bed. Otherwise it gets the bed matching _defaultBedId, or null
        /// if none matches.
        /// </summary>
        Exam _CreateNewExam()
        {
            Exam exam = new Exam();

            exam.ExamId = Guid.NewGuid();
            exam.CurrentUserAccessLevel = AccessLevel.All;
            exam.VisitId = this.EditPatientViewModel.PermissionViewModel.Visit.VisitId;
            exam.ExamType = this.State.IsAcquire ? this.State.DefaultExamType : new ExamType();
            exam.Id = "";
            exam.WorkflowStateId = Guid.Empty;
            exam.WorkflowState = null;
            exam.ScheduledDate = DateTime.Now;
            exam.ExpectedDurationText = "1";

            Bed computerBed = this.State.GetCurrentComputerBed();

            if (computerBed != null && this.State.IsAcquire)
            {
                exam.Bed = computerBed;
            }
            else
                exam.Bed = this.State.Beds.FirstOrDefault(w => w.BedId == _defaultBedId);

            // Single throws unless the logged-in user appears exactly once in State.Users.
            exam.AssignedTo = this.State.Users.Single(u => u.UserId == this.State.LoginViewModel.LoggedInUser.UserId);

            return exam;
        }

        /// <summary>
        /// After preparation, the first permission change on a locally created visit stores the
        /// permissions against the visit read back from the data source. That stored visit then
        /// replaces the local one in the permission view model.
        /// </summary>
        void _PermissionViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_newVisit && e.PropertyName == "PermissionsDescription" && !_preparingNewVisit && this.EditPatientViewModel.PermissionViewModel.Visit != null)
            {
                try
                {
                    using (new WaitCursor(false))
                    {
                        // Cleared first so that any later permission change, including one caused
                        // by setting Visit below, skips this branch.
                        _newVisit = false;
                        Visit visit = null;
                        visit = this._PatientDataSource.GetVisitFromPatient(this.EditPatientViewModel.Patient, true, false).Single();
                        this.NewExamViewModel.Exam.VisitId = visit.VisitId;

                        this._PatientDataSource.UpdateVisitPermissions(visit.VisitId, this.EditPatientViewModel.PermissionViewModel.VisitPermissions);
                        visit.VisitPermissions.Clear();
                        foreach (var vp in this.EditPatientViewModel.PermissionViewModel.VisitPermissions)
                        {
                            visit.VisitPermissions.Add(vp);
                        }
                        this.EditPatientViewModel.PermissionViewModel.Visit = visit;
                    }
                }
                catch (Exception ex)
                {
                    this.State.Error = ex;
                }

            }
        }

        /// <summary>
        /// Only two hints change anything: DataUpdated reloads the current exam from storage, and
        /// NavigateToNewVisitView starts over with a fresh exam. Other hints, and a missing exam,
        /// are ignored.
        /// </summary>
        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            if (this.NewExamViewModel == null || this.NewExamViewModel.Exam == null)
                return;

            try
            {
                using (new WaitCursor(false))
                {
                    Exam exam = null;

                    if (hint == LocalServiceHint.DataUpdated)
                    {
                        exam = _PatientDataSource.GetExam(this.NewExamViewModel.Exam.ExamId);

                        this.State.PopulateExam(exam);
                    }
                    else if (hint == LocalServiceHint.NavigateToNewVisitView)
                    {
                        exam = _CreateNewExam();
                    }

                    if (exam != null)
                        this.NewExamViewModel.Exam = exam;
                }
            }
            catch (Exception e)
            {
                this.State.Error = e;
            }
        }

        /// <summary>
        /// The editor and exam are cleared before the base logout handling runs.
        /// </summary>
        protected override void _LoggedOut(object sender, EventArgs e)
        {
            this.ExecuteCancel();
            base._LoggedOut(sender, e);
        }

        /// <summary>
        /// Replaces the handling with nothing, so neither this view model nor the base reacts to
        /// static data refreshes.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            return;
        }
    }
    #endregion
}
