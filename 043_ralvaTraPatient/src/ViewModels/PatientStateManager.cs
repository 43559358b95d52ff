/*
 * Keeps the state that the patient view models share and lets them reach the local patient client.
 * The public constructor takes a data source, creates the login view model and subscribes to its
 * LoggedIn and LoggedOut events. On login the licence client is initialised, every group of static
 * data is loaded, IsReady is set and StaticDataRefreshed is raised with RefreshHint.All. On logout
 * the groups are emptied again and the same event is raised. The patient client reaches this
 * object over a duplex named pipe through the ILocalServiceCallback methods at the end, and any
 * failure goes to Error, which logs it and raises ExceptionCaught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The state shared by the patient view models: the login, the static data (users, beds, exam
    /// types, workflow states, ...) loaded from the data source after login, the error handler of
    /// the data source, and the refresh notices (StaticDataRefreshed, RefreshProperty).
    /// </summary>
    public partial class PatientStateManager : ViewModelBase, IErrorHandler, ILocalServiceCallback
    {
        /// <summary>
        /// Written to by the Error setter for every non-null exception, and by
        /// ShowBalloonMessageAsync for every balloon message.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientStateManager));

        /// <summary>
        /// Tells StaticDataRefreshed subscribers which groups were reloaded; login, logout and a
        /// full refresh always send RefreshHint.All.
        /// </summary>
        public class StateManagerRefreshEventArgs : EventArgs
        {
            public RefreshHint RefreshHint { get; private set; }

            public StateManagerRefreshEventArgs(RefreshHint hint)
            {
                RefreshHint = hint;
            }
        }

        /// <summary>
        /// Raised by LocalPropertyChanged with the kind of change and the id of the item that
        /// changed; no static data is reloaded for it.
        /// </summary>
        public class RefreshPropertyEventArgs : EventArgs
        {
            public LocalServiceHint LocalServiceHint { get; private set; }
            public Guid UniqueId { get; private set; }

            public RefreshPropertyEventArgs(LocalServiceHint hint, Guid uniqueId)
            {
                LocalServiceHint = hint;
                UniqueId = uniqueId;
            }
        }

        /// <summary>
        /// Raised synchronously on the thread that loaded or cleared the data, after the arrays
        /// have been replaced.
        /// </summary>
        public event EventHandler<StateManagerRefreshEventArgs> StaticDataRefreshed;
        public event EventHandler<RefreshPropertyEventArgs> RefreshProperty;
        /// <summary>
        /// Raised by the Error setter only for non-null values, after the exception has been
        /// logged.
        /// </summary>
        public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught;

        /// <summary>
        /// The public constructor sets this, and _ConnectToPatientClient casts it to
        /// IPatientDataProxy. A source that does not implement that interface makes connecting
        /// throw InvalidCastException, which InitializeConnection routes to Error.
        /// </summary>
        protected internal IPatientData _PatientData { get; private set; }

        /// <summary>
        /// this() runs first and fills every static group with an empty array before the source is
        /// stored. Assigning LoginViewModel subscribes the login and logout handlers.
        /// _CreateLoginViewModel is virtual and runs during construction, so an override must not
        /// rely on fields that the derived constructor body sets.
        /// </summary>
        public PatientStateManager(IPatientData source) : this()
        {
            _PatientData = source;
            LoginViewModel = _CreateLoginViewModel();
            HL7State = new HL7State(source, this);
        }

        /// <summary>
        /// The HL7 interface's state and tables (null in the protected constructor's derived states).
        /// </summary>
        public HL7State HL7State { get; private set; }

        /// <summary>
        /// For derived states. It leaves _PatientData, LoginViewModel and HL7State null, and only
        /// empties the static data.
        /// </summary>
        protected PatientStateManager()
        {
            _ClearStaticData();
        }

        #region login

        /// <summary>
        /// The local patient client (the per-user service of Client.Logics) that signs in to the
        /// server; once connected the data source reads through it.
        /// </summary>
        protected internal IPatientClient _PatientClient { get; set; }

        protected virtual LoginViewModel _CreateLoginViewModel()
        {
            return new LoginViewModel(this, _PatientData);
        }

        /// <summary>
        /// Passing this to the DuplexChannelFactory makes this object the callback, so the patient
        /// client's notices arrive on the ILocalServiceCallback methods. Without timeoutSecs the
        /// binding keeps its default open timeout. After the channel is created, the data-source
        /// proxy is pointed at it, so later reads through _PatientData go to the patient client.
        /// Failures throw instead of returning false.
        /// </summary>
        protected internal virtual bool _ConnectToPatientClient(int? timeoutSecs = null)
        {
            var binding = new NetNamedPipeBinding();
            if (timeoutSecs.HasValue)
                binding.OpenTimeout = TimeSpan.FromSeconds(timeoutSecs.Value);
            var factory = new DuplexChannelFactory<IPatientClient>(this, binding, new EndpointAddress("net.pipe://localhost/ieeg/patientClient"));
            _PatientClient = factory.CreateChannel();
            ((IPatientDataProxy)_PatientData).DataSource = (IPatientData)_PatientClient;
            // Lets bindings on PatientData re-read now that the proxy reads through the new
            // channel.
            LoginPropertyChanged("PatientData");
            // Comes after the proxy swap, so an override that subscribes to notices already talks
            // to the connected client.
            _SubscribeToChanges();
            return true;
        }

        private LoginViewModel _loginViewModel;
        public LoginViewModel LoginViewModel
        {
            get { return _loginViewModel; }
            // Unhooking the old instance before hooking the new one keeps a replaced login view
            // model from triggering loads or clears, and keeps a re-assigned instance from firing
            // each handler twice. Null is accepted and leaves nothing subscribed.
            set
            {
                if (_loginViewModel != null)
                {
                    _loginViewModel.LoggedIn -= _OnLoggedIn;
                    _loginViewModel.LoggedOut -= _OnLoggedOut;
                }
                _loginViewModel = value;
                if (_loginViewModel != null)
                {
                    _loginViewModel.LoggedIn += _OnLoggedIn;
                    _loginViewModel.LoggedOut += _OnLoggedOut;
                }
                _SendPropertyChanged("LoginViewModel");
            }
        }

        /// <summary>
        /// The order matters. The licence client is created lazily from _PatientData and reads the
        /// licensed features first. _RefreshAll then loads the data and sets IsReady, which raises
        /// Ready. Only then does the derived hook run, so overrides see loaded data.
        /// </summary>
        private void _OnLoggedIn(object sender, EventArgs e)
        {
            LicenseClient.Initialize();
            _RefreshAll();
            _LoginViewModelLoggedIn(sender, e);
        }

        /// <summary>
        /// IsReady goes false first, so Ready is not raised. The groups are then emptied before
        /// StaticDataRefreshed(All), so subscribers re-read empty arrays and not the last user's
        /// data.
        /// </summary>
        private void _OnLoggedOut(object sender, EventArgs e)
        {
            IsReady = false;
            _ClearStaticData();
            _OnStaticDataRefreshed(RefreshHint.All);
            _LoginViewModelLoggedOut(sender, e);
        }

        /// <summary>
        /// Called after the state has taken a login (static data loaded) or a logout.
        /// </summary>
        protected virtual void _LoginViewModelLoggedIn(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after the static data has been emptied and the refresh event has been raised.
        /// </summary>
        protected virtual void _LoginViewModelLoggedOut(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called once connected to the patient client, to receive its notices.
        /// </summary>
        protected virtual void _SubscribeToChanges()
        {
        }

        #endregion

        #region error handler

        private Exception _error;
        /// <summary>
        /// Setting an error logs it and raises ExceptionCaught.
        /// </summary>
        public Exception Error
        {
            get { return _error; }
            // Assigning null clears the error silently except for the PropertyChanged notice.
            // Assigning the same exception again logs it and raises ExceptionCaught again.
            set
            {
                _error = value;
                if (value != null)
                {
                    _logger.Error(value);
                    ExceptionCaught?.Invoke(this, new ErrorHandlerEventArgs(value));
                }
                _SendPropertyChanged("Error");
            }
        }

        #endregion

        #region application kind

        /// <summary>
        /// Every application-kind flag is false here and is meant for derived states to override.
        /// IsAquireApplication follows IsAcquire unless it is overridden itself.
        /// </summary>
        public virtual bool IsAcquire => false;
        public virtual bool IsAquireApplication => IsAcquire;
        public virtual bool IsBedside => false;
        public virtual bool IsBedsideAcquisition => false;
        public virtual bool IsStandaloneAcquisition => false;
        public virtual bool IsDualConnection => false;
        public virtual bool IsDualConnectedAcquisition => false;
        public virtual bool IsDesktop => false;
        /// <summary>
        /// The id of the patient server on this workstation (Acquire desktop); none here.
        /// </summary>
        public virtual Guid? DesktopServerId => null;

        #endregion

        #region server

        private Version _serverVersion;
        public virtual Version ServerVersion
        {
            // Parsed once and cached. While _PatientData is null it returns null without caching,
            // so a later call tries again. A version string that Version cannot parse throws from
            // this getter.
            get
            {
                if (_serverVersion == null && _PatientData != null)
                    _serverVersion = new Version(_PatientData.GetServerVersion());
                return _serverVersion;
            }
        }

        /// <summary>
        /// Compares against a three-part version whose revision is undefined. For example, server
        /// "5.2.1" with (5, 3) gives 5.2.1 &lt; 5.3.0, which is true. A two-part server version
        /// "5.2" with (5, 2) is also true, because the undefined build part sorts below 0.
        /// </summary>
        public virtual bool IsServerVersionLessThan(int major, int minor = 0, int build = 0)
        {
            return ServerVersion < new Version(major, minor, build);
        }

        #endregion

        #region static data

        private bool _isReady;
        public bool IsReady
        {
            get { return _isReady; }
            // PropertyChanged is raised on every assignment, and Ready on every true assignment,
            // even when the state was already ready.
            set
            {
                _isReady = value;
                _SendPropertyChanged("IsReady");
                if (value)
                    Ready?.Invoke();
            }
        }

        private User[] _users;
        /// <summary>
        /// AllUsers mirrors Users, so its notice goes out too.
        /// </summary>
        public User[] Users { get { return _users; } set { _users = value; _SendPropertyChanged("Users"); _SendPropertyChanged("AllUsers"); } }
        public User[] AllUsers => Users;
        private Bed[] _beds;
        public Bed[] Beds { get { return _beds; } set { _beds = value; _SendPropertyChanged("Beds"); } }
        private UserGroup[] _userGroups;
        public UserGroup[] UserGroups { get { return _userGroups; } set { _userGroups = value; _SendPropertyChanged("UserGroups"); } }
        private Role[] _roles;
        public Role[] Roles { get { return _roles; } set { _roles = value; _SendPropertyChanged("Roles"); } }
        private Site[] _sites;
        public Site[] Sites { get { return _sites; } set { _sites = value; _SendPropertyChanged("Sites"); } }
        private ExamType[] _examTypes;
        /// <summary>
        /// EnabledExamTypes is derived from ExamTypes, so it is notified with it.
        /// </summary>
        public ExamType[] ExamTypes { get { return _examTypes; } set { _examTypes = value; _SendPropertyChanged("ExamTypes"); _SendPropertyChanged("EnabledExamTypes"); } }
        /// <summary>
        /// Builds a new filtered array on each read. This relies on ExamTypes never being null,
        /// which _ClearStaticData and _Load keep.
        /// </summary>
        public ExamType[] EnabledExamTypes => ExamTypes.Where(t => !t.IsDisabled).ToArray();
        private WorkflowState[] _workflowStates;
        public WorkflowState[] WorkflowStates { get { return _workflowStates; } set { _workflowStates = value; _SendPropertyChanged("WorkflowStates"); } }
        private WorkflowState[] _populatedWorkflowStates;
        public WorkflowState[] PopulatedWorkflowStates { get { return _populatedWorkflowStates; } set { _populatedWorkflowStates = value; _SendPropertyChanged("PopulatedWorkflowStates"); } }
        private ReportType[] _reportTypes;
        public ReportType[] ReportTypes { get { return _reportTypes; } set { _reportTypes = value; _SendPropertyChanged("ReportTypes"); } }
        private FileFormat[] _fileFormats;
        public FileFormat[] FileFormats { get { return _fileFormats; } set { _fileFormats = value; _SendPropertyChanged("FileFormats"); } }
        private Modality[] _modalities;
        public Modality[] Modalities { get { return _modalities; } set { _modalities = value; _SendPropertyChanged("Modalities"); } }
        private PatientApplication[] _applications;
        public PatientApplication[] Applications { get { return _applications; } set { _applications = value; _SendPropertyChanged("Applications"); } }
        private PatientApplicationType[] _applicationTypes;
        public PatientApplicationType[] ApplicationTypes { get { return _applicationTypes; } set { _applicationTypes = value; _SendPropertyChanged("ApplicationTypes"); } }
        private AuditAction[] _auditActions;
        public AuditAction[] AuditActions { get { return _auditActions; } set { _auditActions = value; _SendPropertyChanged("AuditActions"); } }
        private AuditTrailType[] _auditTrailTypes;
        public AuditTrailType[] AuditTrailTypes { get { return _auditTrailTypes; } set { _auditTrailTypes = value; _SendPropertyChanged("AuditTrailTypes"); } }
        private ReportSection[] _reportSections;
        public ReportSection[] ReportSections { get { return _reportSections; } set { _reportSections = value; _SendPropertyChanged("ReportSections"); } }
        private ReportField[] _reportFields;
        public ReportField[] ReportFields { get { return _reportFields; } set { _reportFields = value; _SendPropertyChanged("ReportFields"); } }
        private ExamFolderProperties _examFolderProperties;
        public ExamFolderProperties ExamFolderProperties { get { return _examFolderProperties; } set { _examFolderProperties = value; _SendPropertyChanged("ExamFolderProperties"); } }
        private Model[] _models;
        public Model[] Models { get { return _models; } set { _models = value; _SendPropertyChanged("Models"); } }

        /// <summary>
        /// Empty arrays, never null, so bindings and callers can enumerate them at any time.
        /// </summary>
        protected virtual void _ClearStaticData()
        {
            // Each setter raises its own PropertyChanged, so clearing sends one notice per group.
            Users = new User[0];
            Beds = new Bed[0];
            UserGroups = new UserGroup[0];
            Roles = new Role[0];
            Sites = new Site[0];
            ExamTypes = new ExamType[0];
            WorkflowStates = new WorkflowState[0];
            PopulatedWorkflowStates = new WorkflowState[0];
            ReportTypes = new ReportType[0];
            FileFormats = new FileFormat[0];
            Modalities = new Modality[0];
            Applications = new PatientApplication[0];
            ApplicationTypes = new PatientApplicationType[0];
            Models = new Model[0];
            AuditActions = new AuditAction[0];
            AuditTrailTypes = new AuditTrailType[0];
            ReportSections = new ReportSection[0];
            ReportFields = new ReportField[0];
        }

        /// <summary>
        /// Virtual so that derived states can wrap the full load. _RefreshAll2 stays non-virtual so
        /// an override can still run the base sequence.
        /// </summary>
        protected virtual void _RefreshAll()
        {
            _RefreshAll2();
        }

        /// <summary>
        /// Loads every group of static data and reports it with RefreshHint.All.
        /// </summary>
        protected void _RefreshAll2()
        {
            // IsReady becomes true even when _Load caught an exception. In that case the groups
            // loaded before the failing call are new, and the rest keep their previous contents.
            _Load(RefreshHint.All);
            IsReady = true;
            _OnStaticDataRefreshed(RefreshHint.All);
        }

        /// <summary>
        /// Reloads the groups named by hint and tells the view models.
        /// </summary>
        public virtual void RefreshStaticData(RefreshHint hint)
        {
            // IsReady is left unchanged, so a partial refresh never raises Ready.
            _Load(hint);
            _OnStaticDataRefreshed(hint);
        }

        /// <summary>
        /// Loads each group whose flags share a bit with hint. For example, hint WorkflowStates
        /// reloads both WorkflowStates and PopulatedWorkflowStates, while PopulatedWorkflowStates
        /// alone reloads only the second. A hint of 0 loads nothing, and a null array from the
        /// source becomes an empty one. The first exception skips every later group and is routed
        /// to Error.
        /// </summary>
        private void _Load(RefreshHint hint)
        {
            try
            {
                // Any of the three user flags reloads the whole user list.
                if (_Has(hint, RefreshHint.Users | RefreshHint.User | RefreshHint.RefreshUsers))
                    Users = _PatientData.GetUsers() ?? new User[0];
                if (_Has(hint, RefreshHint.Beds))
                    Beds = _PatientData.GetBeds() ?? new Bed[0];
                if (_Has(hint, RefreshHint.UserGroup | RefreshHint.UsersGroupRefresh))
                    UserGroups = _PatientData.GetUserGroups() ?? new UserGroup[0];
                if (_Has(hint, RefreshHint.Role))
                    Roles = _PatientData.GetRoles() ?? new Role[0];
                if (_Has(hint, RefreshHint.Sites | RefreshHint.RefreshSites))
                    Sites = _PatientData.GetSites() ?? new Site[0];
                if (_Has(hint, RefreshHint.ExamTypes))
                    ExamTypes = _PatientData.GetExamTypes() ?? new ExamType[0];
                if (_Has(hint, RefreshHint.WorkflowStates))
                    WorkflowStates = _PatientData.GetWorkflowStates() ?? new WorkflowState[0];
                if (_Has(hint, RefreshHint.PopulatedWorkflowStates | RefreshHint.WorkflowStates))
                    PopulatedWorkflowStates = _PatientData.GetPopulatedWorkflowStates() ?? new WorkflowState[0];
                // Report types, sections and fields are always reloaded together under the one
                // flag.
                if (_Has(hint, RefreshHint.ReportTypes))
                {
                    ReportTypes = _PatientData.GetReportTypes() ?? new ReportType[0];
                    ReportSections = _PatientData.GetReportSections() ?? new ReportSection[0];
                    ReportFields = _PatientData.GetReportFields() ?? new ReportField[0];
                }
                // Exact equality, not a bit test, so these four lookups load only when hint is
                // exactly All and never for a combined partial hint.
                if (hint == RefreshHint.All)
                {
                    FileFormats = _PatientData.GetFileFormats() ?? new FileFormat[0];
                    Modalities = _PatientData.GetModalities() ?? new Modality[0];
                    AuditActions = _PatientData.GetAuditActions() ?? new AuditAction[0];
                    AuditTrailTypes = _PatientData.GetAuditTrailTypes() ?? new AuditTrailType[0];
                }
                if (_Has(hint, RefreshHint.Applications))
                    Applications = _PatientData.GetPatientApplications() ?? new PatientApplication[0];
                if (_Has(hint, RefreshHint.ApplicationTypes))
                    ApplicationTypes = _PatientData.GetApplicationTypes() ?? new PatientApplicationType[0];
            }
            catch (Exception exc)
            {
                Error = exc;
            }
        }

        /// <summary>
        /// True when the two share any set bit. For example, hint Users|Beds with flags Beds gives
        /// a non-zero result, so the answer is true.
        /// </summary>
        private static bool _Has(RefreshHint hint, RefreshHint flags)
        {
            return (hint & flags) != 0;
        }

        /// <summary>
        /// Invoked synchronously, so handlers run before the caller continues.
        /// </summary>
        protected void _OnStaticDataRefreshed(RefreshHint hint)
        {
            StaticDataRefreshed?.Invoke(this, new StateManagerRefreshEventArgs(hint));
        }

        /// <summary>
        /// A change made here (exam added, workflow state moved, ...) is passed to every view model
        /// that subscribed to RefreshProperty.
        /// </summary>
        public void LocalPropertyChanged(LocalServiceHint hint, Guid uniqueId)
        {
            // Synchronous; each subscriber decides from the hint and id what to re-read.
            RefreshProperty?.Invoke(this, new RefreshPropertyEventArgs(hint, uniqueId));
        }

        #endregion

        #region patient client operations

        /// <summary>
        /// The server id the patient client is connected to.
        /// </summary>
        public Guid? ServerId => _PatientClient?.GetServerId();

        public AccessInfo RequestAccessInfo(Guid examId, AccessLevel accessLevel, AccessApplicationTypes type)
        {
            // Before a connection exists _PatientClient is null and this throws
            // NullReferenceException; the same holds for the other pass-through calls that use it
            // without a null check. The enum is sent as its int value.
            return _PatientClient.RequestAccessInfo(examId, (int)accessLevel, type);
        }

        /// <summary>
        /// As above, with the access given as an application id (ReferringApplicationIdentifier,
        /// RalvaTraClientDataContractUtils.ExamApplicationTypeIds).
        /// </summary>
        public AccessInfo RequestAccessInfo(Guid examId, uint applicationId, AccessApplicationTypes type)
        {
            // The cast is unchecked in the default context, so an id above int.MaxValue arrives
            // negative; for example 0x80000000 becomes int.MinValue.
            return _PatientClient.RequestAccessInfo(examId, (int)applicationId, type);
        }

        public string GetReaderServerAddress(Guid examId = default(Guid))
        {
            // Leaving examId out sends Guid.Empty.
            return _PatientClient.GetReaderServerUrl(examId);
        }

        public string GetServerIdentity()
        {
            // Only the identity is kept; the URL result is discarded.
            string identity;
            _PatientClient.GetRemoteServerUrl(out identity);
            return identity;
        }

        public void AutoImport(ExamDataImportInfo info, bool online = false, bool isRequestingAccess = false)
        {
            // online and isRequestingAccess collapse into one flag, so either being true sends
            // true.
            _PatientClient.AutoImport(info, online || isRequestingAccess);
        }

        public void ImportExamData(ExamDataImportInfo info)
        {
            _PatientClient.ImportExamData(info);
        }

        public void TransferRecordingToServer(ExamDataImportInfo info)
        {
            _PatientClient.TransferRecordingToServer(info);
        }

        public void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            _PatientClient.Export(examId, destLocation, password, includeVideo, includeAttachments, anonimize, fileformatId);
        }

        public void ExportSelfContained(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            _PatientClient.ExportSelfContained(examId, destLocation, password, includeVideo, includeAttachments, anonimize, fileformatId);
        }

        public void SyncExamDataToServer(Exam exam)
        {
            // Only the exam's id is sent, and exam must not be null.
            _PatientClient.SyncExamDataToServer(exam.ExamId);
        }

        public bool IsTransferringExam(Guid examId)
        {
            // Answers false when not connected, without calling the client.
            return _PatientClient != null && _PatientClient.IsTransferringExam(examId);
        }

        /// <summary>
        /// Asks the patient client to synchronise with the server now.
        /// </summary>
        public void CheckSync()
        {
            // Does nothing when not connected.
            _PatientClient?.SendTriggerSync();
        }

        public void ClearCache()
        {
            _PatientClient.ClearCache();
        }

        public void ResetAllTasks()
        {
            _PatientClient.ResetAllTasks();
        }

        public void RetryTask(Guid taskId)
        {
            // Goes through the data source rather than the channel; once connected, that proxy
            // reads through the patient client anyway.
            _PatientData.RetryTask(taskId);
        }

        public void HideAllCompletedTasks()
        {
            _PatientData.HideAllCompletedTasksForUser2();
        }

        /// <summary>
        /// The server merges the exams into one exam named examName.
        /// </summary>
        public void MergeExams(string examName, Exam[] exams)
        {
            // Sends only the ids, in the order of the array.
            _PatientData.MergeExams(examName, exams.Select(e => e.ExamId).ToArray());
        }

        /// <summary>
        /// True when the server names a spike and seizure task type (system parameter
        /// DefaultSpikeAndSeizureTaskTypeId).
        /// </summary>
        public bool IsSpikeAndSeizureAvailable => _GetSpikeAndSeizureTaskTypeId() != Guid.Empty;

        public Guid StartSpikeAndSeizureOnExam(Exam exam)
        {
            // Without the parameter this sends Guid.Empty as the task type, so callers check
            // IsSpikeAndSeizureAvailable first.
            return _PatientData.StartNewExamTask(exam.ExamId, _GetSpikeAndSeizureTaskTypeId());
        }

        private Guid _GetSpikeAndSeizureTaskTypeId()
        {
            Guid id;
            // A null source, a missing value or an unparsable value all give Guid.Empty.
            return Guid.TryParse(_PatientData?.GetParameterValue(Data.Parameters.DefaultSpikeAndSeizureTaskTypeId), out id) ? id : Guid.Empty;
        }

        /// <summary>
        /// Mails a time-limited access to the exam: read access, with patient information or
        /// anonymous, and review of the raw data when review is set. AccessLevel has no video flag,
        /// so includeVideo is not sent.
        /// </summary>
        public void EmailExamAccess(string emailAddress, bool includeVideo, bool includePatientInfo, bool review, Guid examId, DateTime timeStamp, DateTime expiryDate, string message)
        {
            // For example, includePatientInfo false with review true gives Read | Anonymous |
            // Review.
            var level = AccessLevel.Read | (includePatientInfo ? AccessLevel.DisplayPatientInformation : AccessLevel.Anonymous);
            if (review)
            {
                level |= AccessLevel.Review;
            }
            _PatientData.SendExamAccessEmail(emailAddress, level, examId, timeStamp, expiryDate, message);
        }

        #endregion

        #region beds

        /// <summary>
        /// The bed whose computer name is this computer's.
        /// </summary>
        public Bed GetCurrentComputerBed()
        {
            // The bed's stored name is trimmed and compared without case, so trailing spaces or
            // different letter case still match. A short host name stored against this computer's
            // fully qualified name does not. Before login Beds is empty and the result is null.
            string localhost = Tools.GetLocalhostFQDN();
            return Beds.FirstOrDefault(b => string.Equals(b.ComputerName?.Trim(), localhost, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The exam type of this computer's bed, else the first enabled exam type.
        /// </summary>
        public ExamType DefaultExamType
        {
            get
            {
                var bed = GetCurrentComputerBed();
                // Looks in all exam types, so a bed whose default type is disabled still gets it.
                // With no matching bed or type it falls back to the first enabled type, or null
                // when none is enabled.
                return (bed != null ? ExamTypes.FirstOrDefault(t => t.ExamTypeId == bed.DefaultExamTypeId) : null)
                    ?? EnabledExamTypes.FirstOrDefault();
            }
        }

        #endregion

        #region exam population

        /// <summary>
        /// The Populate methods set an exam's navigation properties from the loaded static data
        /// (by the ids the exam carries).
        /// </summary>
        public void PopulateExamTypeToExam(Exam exam)
        {
            // Gives null when the id is unknown, for example before login when every group is
            // empty.
            exam.ExamType = ExamTypes.FirstOrDefault(t => t.ExamTypeId == exam.ExamTypeId);
        }

        public void PopulateBedToExam(Exam exam)
        {
            exam.Bed = Beds.FirstOrDefault(b => b.BedId == exam.BedId);
        }

        public void PopulateWorkflowStateToExam(Exam exam)
        {
            // An entry from the populated list wins over the plain workflow state with the same
            // id.
            exam.WorkflowState = PopulatedWorkflowStates.FirstOrDefault(w => w.WorkflowStateId == exam.WorkflowStateId)
                ?? WorkflowStates.FirstOrDefault(w => w.WorkflowStateId == exam.WorkflowStateId);
        }

        public void PopulateUsersToExam(Exam exam)
        {
            // Each role is resolved on its own, so a missing id or an unknown user leaves only
            // that property null.
            exam.AssignedTo = _FindUser(exam.AssignedToId);
            exam.Physician = _FindUser(exam.PhysicianId);
            exam.Secretary = _FindUser(exam.SecretaryId);
            exam.RecordedBy = _FindUser(exam.RecordedById);
            exam.CreatedBy = _FindUser(exam.CreatedById);
        }

        private User _FindUser(Guid? userId)
        {
            // A null id returns null without searching.
            return userId.HasValue ? Users.FirstOrDefault(u => u.UserId == userId.Value) : null;
        }

        public void PopulateExam(Exam exam)
        {
            // The steps are independent of each other; each one only reads the exam's own ids.
            PopulateExamTypeToExam(exam);
            PopulateBedToExam(exam);
            PopulateWorkflowStateToExam(exam);
            PopulateUsersToExam(exam);
        }

        public void PopulateExams(Exam[] exams)
        {
            // exams must not be null; each exam is populated in place.
            foreach (var exam in exams)
                PopulateExam(exam);
        }

        #endregion

        #region exit prevention

        /// <summary>
        /// Locked on every access, and the getter returns a snapshot, so callers enumerate without
        /// holding the lock.
        /// </summary>
        private readonly List<IPreventFromExiting> _preventFromExiting = new List<IPreventFromExiting>();

        /// <summary>
        /// What keeps the application from exiting now (a running recording, ...).
        /// </summary>
        public IPreventFromExiting[] PreventFromExiting
        {
            get { lock (_preventFromExiting) return _preventFromExiting.ToArray(); }
        }

        public void AddPreventFromExiting(IPreventFromExiting item)
        {
            // Duplicates are kept, and Remove drops one occurrence, so an item added twice needs
            // two removals before CanExit becomes true.
            lock (_preventFromExiting)
                _preventFromExiting.Add(item);
        }

        public void RemovePreventFromExiting(IPreventFromExiting item)
        {
            lock (_preventFromExiting)
                _preventFromExiting.Remove(item);
        }

        #endregion

        #region ILocalServiceCallback

        /// <summary>
        /// Guarded the same way, since patient-client callbacks and view models may touch it from
        /// different threads.
        /// </summary>
        private readonly List<ITasksService> _taskSubscribers = new List<ITasksService>();

        public void SubscribeToTaskUpdates(ITasksService subscriber)
        {
            lock (_taskSubscribers)
                _taskSubscribers.Add(subscriber);
        }

        public void UnsubscribeToTaskUpdates(ITasksService subscriber)
        {
            lock (_taskSubscribers)
                _taskSubscribers.Remove(subscriber);
        }

        /// <summary>
        /// Only forwards the property name; _ConnectToPatientClient uses it to announce
        /// PatientData.
        /// </summary>
        public void LoginPropertyChanged(string name)
        {
            _SendPropertyChanged(name);
        }

        /// <summary>
        /// The callback's return is the whole reply; no state changes.
        /// </summary>
        public void Ping()
        {
        }

        /// <summary>
        /// TaskInfo carries only exam and progress; the task list itself reaches the view models
        /// through the ITasksService they register (TaskProgressViewModel).
        /// </summary>
        public void UpdateTasks(TaskInfo[] tasks)
        {
            // A task counts as done at progress 100 or more, so 100 or 120 is passed on and 99 is
            // not. The hook is skipped when nothing has completed.
            var completed = tasks.Where(t => t.Progress >= 100).ToArray();
            if (completed.Length > 0)
                _NotifyImportProcessCompleted(completed);
        }

        /// <summary>
        /// Called with the tasks the patient client reports done (progress 100 %).
        /// </summary>
        protected virtual void _NotifyImportProcessCompleted(TaskInfo[] tasks)
        {
        }

        public void HideTasks(Guid[] taskIds)
        {
            ITasksService[] subscribers;
            // The snapshot lets subscribers be called outside the lock, so one can unsubscribe
            // during the call without changing the list mid-loop.
            lock (_taskSubscribers)
                subscribers = _taskSubscribers.ToArray();
            foreach (var subscriber in subscribers)
                subscriber.HideTasks(taskIds);
        }

        /// <summary>
        /// Shown by the registered BalloonMessageViewModel, if any.
        /// </summary>
        public System.Threading.Tasks.Task ShowBalloonMessageAsync(BalloonMessage info)
        {
            // A null title or message logs as empty text. Without a registered view model the
            // message is only logged, and the returned task is already complete either way.
            _logger.Info(info.Title?.LocalizedMessage + ": " + info.Message?.LocalizedMessage);
            _GetService<BalloonMessageViewModel>()?.ShowBalloonMessage(info);
            return System.Threading.Tasks.Task.FromResult(0);
        }

        public void ShowBalloonMessage_TaskStartingExam(string action, string examId)
        {
            // The title has no arguments; the message takes the action and then the exam id.
            ShowBalloonMessageAsync(new BalloonMessage
            {
                Title = new LocalizableMessage("TaskStartedTitleString", new string[0]),
                Message = new LocalizableMessage("TaskStartingExamBalloonMessageString", new[] { action, examId })
            });
        }

        public void ShowBalloonMessage_TaskStartingFile(string action, string fileName)
        {
            // Same title; here the message takes the action and then the file name.
            ShowBalloonMessageAsync(new BalloonMessage
            {
                Title = new LocalizableMessage("TaskStartedTitleString", new string[0]),
                Message = new LocalizableMessage("TaskStartingFileBalloonMessageString", new[] { action, fileName })
            });
        }

        public void RemoteLoginFault(int faultType, string message)
        {
            // Wrapped in a FaultException so it is logged and raised through ExceptionCaught like
            // any other error.
            Error = new FaultException(message);
        }

        public bool ReportServiceFault(ServiceFaultType faultType)
        {
            // The exception message is the enum member's name, and the call answers true every
            // time.
            Error = new Exception(faultType.ToString());
            return true;
        }

        #endregion
    }
}
