/*
 * Serves a per-session WCF endpoint for the patient client: each session gets a ClientLogics
 * instance for the caller's user name from a shared, lazily built factory. Most data calls go
 * through the PatientDataSource base to a data source that the DataSource property fetches again
 * from ClientLogics whenever it is missing or its channel is not open. Login must come before
 * task-manager work: a successful login clears the exam-transfer list, starts the TaskManager and
 * subscribes to its events, which clear the cache and trigger a sync when a tracked transfer
 * completes. Overrides that change exams, users, groups, beds and exam types forward the change
 * and then raise a LocalServiceHint through ClientLogics.LocalPropertyChanged. Failures go through
 * _HandleError, which turns known errors into faults, drops errors after logout, and on a lost
 * connection waits for a reconnect before asking the caller to retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using System.IO;
using System.Threading;

using log4net;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.FileFormats.ZippedSignum;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.Client.Logics {
	/// <summary>
	/// PerSession with ConcurrencyMode.Multiple lets WCF run several calls of one session at the
	/// same time on the same instance, which is why the transfer list and login below are locked;
	/// UseSynchronizationContext = false keeps calls off any captured synchronization context.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class PatientClientSource:PatientDataSource, IPatientClient, System.IDisposable
	{
        /// <summary>
        /// Static, so one factory serves every instance in the process; it is created on first use
        /// under _clientLogicsFactoryLock.
        /// </summary>
        protected static ClientLogicsFactory _clientLogicsFactory;

        private static readonly ILog _logger = LogManager.GetLogger(typeof (PatientClientSource));

        private static readonly object _clientLogicsFactoryLock = new object();

        /// <summary>
        /// Static, so logins from all sessions in the process are serialised, not only those of
        /// this instance.
        /// </summary>
        private static readonly object _loginLock = new object();

        /// <summary>
        /// Public and static: one value for the whole process, so a flag set through any session
        /// makes Logout throw in every session until it is cleared.
        /// </summary>
        public static bool _nicOneRecordingPreventingLogout = false;
		private readonly CompressionLogics _compression;
		/// <summary>
		/// Ids of exams seen transferring in the TaskManager; guarded by locking the list itself
		/// because the task event handler, login and logout can run on different threads.
		/// </summary>
		readonly List<Guid> _examsInTransfer = new List<Guid>();

        /// <summary>
        /// Takes the identity name of the WCF caller, so it only works inside an operation with a
        /// security context; outside one ServiceSecurityContext.Current is null.
        /// </summary>
        public PatientClientSource() : this(ServiceSecurityContext.Current.PrimaryIdentity.Name)
        {
        }

        public bool IsLoggedIn()
        {
            return _LoginState.IsLoggedIn;
        }

        public override User GetLoggedInUser()
        {
            return _LoginState.LoggedInUser;
        }

        public override void SetNicOneRecordingPreventingLogout(bool preventingLogout)
		{
			_nicOneRecordingPreventingLogout = preventingLogout;
		}

		public override bool IsNicOneRecordingPreventingLogout()
		{
			return _nicOneRecordingPreventingLogout;
		}

		private readonly ClientLogics _clientLogics;
		private bool _incompatibleVersion;
        private bool _closeCalled;

        public PatientClientSource(string userName)
		{
			_clientLogics = _GetClientLogicsInstance(userName);
			_compression = new CompressionLogics(10);
		}

        private ClientLogics _GetClientLogicsInstance(string username)
        {
            // The lock covers both the lazy factory creation and GetInstance, so two sessions
            // starting together neither build two factories nor run GetInstance at the same time.
            lock (_clientLogicsFactoryLock)
            {
                ClientLogicsFactory clientLogicsFactory = _GetClientLogicsFactory();
                return clientLogicsFactory.GetInstance(username);
            }
        }

        /// <summary>
        /// Virtual; this version caches the factory in the static field, so later calls reuse it.
        /// </summary>
        protected virtual ClientLogicsFactory _GetClientLogicsFactory()
        {
            return _clientLogicsFactory ?? (_clientLogicsFactory = new ClientLogicsFactory());
        }

        protected virtual bool _IsDesktop
        {
            get { return false; }
        }

        public override string GetServerVersion()
        {
            return ClientLogics.ServerVersion.ToString();
        }

        protected override bool _IsPatientClient
        {
            get { return true;}
        }

        protected override void _HandleError(Exception exp, ref bool retry)
        {
            // Starts false; only the successful-reconnect path below sets it to true.
            retry = false;
            _logger.Error(exp);
            // A message-security failure is treated as a version mismatch: the flag makes the
            // DataSource getter throw on every access until the next Login resets it.
            if (exp is System.ServiceModel.Security.MessageSecurityException)
            {
                _incompatibleVersion = true;
                ClientLogics.Logout(true, true);
                throw new FaultException("Server Version incompatible with client!");
            }

            // Faults already carry a client-facing message, so they pass through unchanged; the
            // database version and upgrade cases below likewise leave as faults or as is.
            if (exp is FaultException)
            {
                throw exp;
            }

            if (exp is DbVersionMismatchException)
            {
                throw
                    new FaultException(
                        string.Format(
                            "At least one of your databases' version does not match the current software version. Please make sure your databases are up to date and try again. The current software version is {0}.",
                            Tools.BuildNumber));
            }

            if (exp is ralvaTra.Patient.Data.Exceptions.DbUpgradeException)
            {
                throw exp;
            }

            // Once logged out, remaining errors are only logged and the method returns with retry
            // false, so the caller continues without an exception.
            if (!_LoginState.IsLoggedIn)
            {
                _logger.Info("Handling an error after logging out", exp);
                return;
            }

            if (exp is CommunicationException || exp is ObjectDisposedException)
            {
                // Connection-level errors trigger a reconnect through the login state; the wait is
                // capped at 30 seconds.
                Task<bool> result = _LoginState.ReconnectAsync();

                try
                {
                    // Wait returns false on timeout instead of throwing; a faulted task surfaces
                    // as an AggregateException, whose first inner exception is rethrown.
                    result.Wait(TimeSpan.FromSeconds(30));
                }
                catch (OperationCanceledException)
                {
                    throw new FenmerioException("The connection to the server has been lost. Please reconnect.", exp);
                }
                catch (AggregateException exception)
                {
                    throw exception.InnerExceptions.First();
                }

                // Still running after 30 seconds: the caller gets the temporary-loss error while
                // the reconnect continues in the background.
                if (!result.IsCompleted)
                {
                    throw new FenmerioException("ConnectionTemporarilyLostErrorMessageString", exp);
                }

                // The reconnect finished but reported failure, so the session is logged out before
                // the caller is told to reconnect.
                if (result.IsCompleted && !result.Result)
                {
                    Logout();
                    throw new FenmerioException("The connection to the server has been lost. Please reconnect.", exp);
                }

                //It actually did reconnect, so the data source is fetched again.
                DataSource = null;
                // Setting retry tells the calling wrapper to repeat the operation against the
                // freshly fetched data source.
                retry = true;
                return;
            }
            // Any other exception propagates to the caller.
            throw exp;
        }

        public override IPatientData DataSource
        {
            get
            {
                IPatientData patientData = base.DataSource;
                ICommunicationObject datasourceCommObj = patientData as ICommunicationObject;

                // Checked even when a cached source exists, so every call after an
                // incompatible-version error fails until Login clears the flag.
                if (_incompatibleVersion)
                {
                    throw new FaultException("Server Version incompatible with client!");
                }

                // A non-null source that is not an ICommunicationObject is kept as is; a WCF
                // channel in any state other than Opened, such as Created, Faulted or Closed, is
                // replaced from ClientLogics.
                if ((patientData == null) || (datasourceCommObj != null && datasourceCommObj.State != CommunicationState.Opened))
                {
                    base.DataSource = ClientLogics.DataSource;
                }
                return base.DataSource;
            }
            set { base.DataSource = value; }
        }

        /// <summary>
        /// Answers true locally without contacting the server; reaching this method already shows
        /// the service is reachable.
        /// </summary>
        public override bool Ping()
        {
            return true;
        }

        public void SubscribeToChanges()
        {
            // Takes the callback channel of the current WCF session, so this must be called within
            // an operation on a duplex contract.
            ILocalServiceCallback callBack = OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();
            ClientLogics.SubscribeClient(callBack);
            ClientLogics.TaskManager.Refresh();
        }

        public void Login(Guid connectionId, string username, string password, bool bypassMinimumClientVersion)
        {
            IConnection connection = _GetConnection(connectionId);
            _logger.Info("Login called. ConnectionId: " + (connection?.ConnectionId) +
                                                ", ConnectionName: " + (connection?.ConnectionName) +
                                                ", HostName: " + (connection?.Host) +
                                                ", User: " + username);
            Login(connection, username, password, bypassMinimumClientVersion);
        }

        /// <summary>
        /// Returns null when the connection list is null or holds no matching id, except that the
        /// desktop connection's id still resolves to that connection when it is absent from the
        /// list.
        /// </summary>
        protected IConnection _GetConnection(Guid connectionId)
        {
            IConnection[] allConnections = _GetAllConnection();
            IConnection connection = null;
            if (allConnections != null)
            {
                connection = allConnections.FirstOrDefault(c => c.ConnectionId == connectionId);
                if (connection == null && connectionId == ConnectionsViewModel.DesktopConnection.ConnectionId)
                {
                    connection = ConnectionsViewModel.DesktopConnection;
                }
            }            
            return connection;
        }

        protected virtual void _OnLogin(IConnection connection, string username, string password, bool bypassMinimumClientVersion)
        {
            // A null connection (unknown id) raises ArgumentNullException, which Login catches and
            // passes to the error handler.
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            _LoginState.Login(connection,username, password, bypassMinimumClientVersion);
        }

        /// <summary>
        /// Runs on whatever thread the TaskManager raises NewInfoReady on; the sender is expected
        /// to be the TaskManager.
        /// </summary>
        private void _TaskManagerNewInfoReady(object sender, NewInfoEventArgs e)
        {
            bool isTransferComplete = false;

            lock (_examsInTransfer)
            {
                //Save this exam for later if it was initiated on this client. When the task is done, we have to clear the cache.
                if (!_examsInTransfer.Contains(e.ExamId) &&
                    (sender as TaskManager).IsTransferringExam(e.ExamId))
                {
                    _examsInTransfer.Add(e.ExamId);
                }

                // Completion events for exams not in the list skip the cache clear and sync below.
                if (e.TaskStatus == TaskStatus.Completed && _examsInTransfer.Contains(e.ExamId))
                {
                    isTransferComplete = true;
                }
            }

            // Cache clear and sync run after the lock is released, so other task events aren't
            // blocked while they call the data source.
            if (isTransferComplete)
            {
                _ClearCache();
                IDualPatientData dataSource = DataSource as IDualPatientData;
                if (dataSource != null)
                {
                    dataSource.SendTriggerSync();
                }
            }

            // Only a completed data-migration task of the VerifyAndDeleteLocalExamData server type
            // is reported as UpdateExam; every other event, completed or not, is reported as
            // TaskIsFinished.
            if (e.TaskType == TaskType.DataMigration &&
                e.TaskStatus == TaskStatus.Completed &&
                e.ServerTaskTypeId == FixedTaskTypes.VerifyAndDeleteLocalExamData)
            {
                ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExam, e.ExamId);
            }
            else
            {
                ClientLogics.LocalPropertyChanged(LocalServiceHint.TaskIsFinished, e.ExamId);
            }
        }

        /// <summary>
        /// Virtual; runs inside the login lock right after _OnLogin succeeds, so the list is empty
        /// before the TaskManager starts and raises events.
        /// </summary>
        protected virtual void _OnPostSuccessfulLogin()
        {
            lock (_examsInTransfer)
            {
                _examsInTransfer.Clear();
            }
            ClientLogics.TaskManager.Start();
            // A handler is added on each successful login.
            ClientLogics.TaskManager.NewInfoReady += _TaskManagerNewInfoReady;
        }

		public void Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion)
		{
            try {
                lock(_loginLock) {
                    // An already logged-in session returns without checking the credentials, so a
                    // second Login, even for another user, keeps the current session.
                    if(_LoginState.IsLoggedIn) {
                        return;
                    }
                    // Cleared before each attempt so an earlier incompatible-version error doesn't
                    // block a new login.
                    _incompatibleVersion = false;
                    _OnLogin(connection, username, password, bypassMinimumClientVersion);
                    _OnPostSuccessfulLogin();
                }
            }
            catch(UnauthorizedAccessException e) {
                // Only the exact message "PasswordExpired" is rethrown unchanged to the caller;
                // other access failures go through the error handler.
                if(e.Message=="PasswordExpired")
                    throw;
                _HandleError(e);
            }
            catch(Exception e) {
                _HandleError(e);
            }
        }

        /// <summary>
        /// Builds a new ConnectionsViewModel on every call and returns its Connections.
        /// </summary>
        protected virtual IConnection[] _GetAllConnection()
        {
            ConnectionsViewModel connectionsViewModel = new ConnectionsViewModel(false);
            return connectionsViewModel.Connections;
        }

		/// <summary>
		/// Read through ClientLogics on every access; this class keeps no login state of its own.
		/// </summary>
		protected LoginState _LoginState
        {
            get
            {
                return ClientLogics.LoginState;
            }
        }

        public ClientLogics ClientLogics
        {
            get
            {
                return _clientLogics;
            }
        }

		public override void Logout()
		{
            try
            {                
                // Thrown inside the try, so this refusal also goes through _HandleError like other
                // failures.
                if (_nicOneRecordingPreventingLogout)
                {
                    throw new FenmerioException("NicoletOneRecordingPreventingLogoutString");
                }
                lock (_examsInTransfer)
                {
                    _examsInTransfer.Clear();
                }
                // Whether the TaskManager stops is decided by the virtual
                // _StopTaskManagerOnLogout, which returns true here.
                ClientLogics.Logout( _StopTaskManagerOnLogout(), false);
	        	// Clearing the cached data source, exam types and modalities forces them to be
	        	// reloaded after the next login.
	        	DataSource = null;
                ExamTypes = null;
                Modalities = null;
                _ClearCache();
            }            
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }

        protected virtual bool _StopTaskManagerOnLogout()
        {
            return true;
        }

        public Connection GetLoggedInConnection()
        {
            // Returns null when no one is logged in.
            if (!_LoginState.IsLoggedIn)
            {
                return null;
            }
            // A new Connection is filled by CopyTo on each call and returned in place of the live
            // CurrentConnection.
            Connection connection = new Connection();
            _LoginState.CurrentConnection.CopyTo(connection);
            return connection;
        }

        public virtual bool EnableUpgradeService()
        {
            return true;
        }
        

        /// <summary>
        /// The hint is sent only when the base call reports success.
        /// </summary>
        public override bool InsertExam(Exam exam)
		{
			bool insertExam = base.InsertExam(exam);
            if(insertExam) {
			    ClientLogics.LocalPropertyChanged(LocalServiceHint.InsertExam, exam.ExamId);
            }
			return insertExam;
		}

		public override bool UpdateExam(Exam currentExam)
		{
			bool updateExam = base.UpdateExam(currentExam);
            if(updateExam) {
			    ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExam, currentExam.ExamId);
            }
			return updateExam;
		}

		public override bool DeleteExams(Exam[] exams)
		{
			bool deleteExam = base.DeleteExams(exams);
            if (deleteExam) {
			    // Guid.Empty is sent because one hint covers all the deleted exams.
			    ClientLogics.LocalPropertyChanged(LocalServiceHint.DeleteExam, Guid.Empty);
            }
			return deleteExam;
		}

		/// <summary>
		/// The hint follows the base call, so a base call that throws sends no hint; the same holds
		/// for the other user, group, bed and exam-type overrides below.
		/// </summary>
		public override void InsertUserGroup(UserGroup userGroup)
		{
			base.InsertUserGroup(userGroup);
			ClientLogics.LocalPropertyChanged(LocalServiceHint.InsertUserGroup, userGroup.UserGroupId);
		}

		public override void UpdateUserGroup(UserGroup userGroup)
		{
			base.UpdateUserGroup(userGroup);
			ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateUserGroup, userGroup.UserGroupId);
		}

		public override void UpdateUser(User user)
		{
			base.UpdateUser(user);
			ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateUser, user.UserId);
		}

		public override bool DeleteUserGroup(System.Guid userGroupId)
		{
			bool deleteUserGroup = base.DeleteUserGroup(userGroupId);
			// Unlike the exam overrides, this hint is sent whatever the base call returns.
			ClientLogics.LocalPropertyChanged(LocalServiceHint.DeleteUserGroup, userGroupId);
			return deleteUserGroup;
        }

        public override void InsertBed(Bed bed)
        {
            base.InsertBed(bed);
            ClientLogics.LocalPropertyChanged(LocalServiceHint.InsertBed, bed.BedId);
        }

        public override void InsertExamType(ExamType type)
        {
            base.InsertExamType(type);
            ClientLogics.LocalPropertyChanged(LocalServiceHint.InsertExamType, type.ExamTypeId);
        }

        public override void UpdateExamType(ExamType currentExamType)
        {
            base.UpdateExamType(currentExamType);
            ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExamType, currentExamType.ExamTypeId);
        }

		public override void UpdateBed(Bed currentBed)
		{
			base.UpdateBed(currentBed);
			ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateBed, currentBed.BedId);
		}

		public override void AddWorkflowStateToExamType(Guid examTypeId, Guid workflowStateId, int workflowOrder)
		{
            // The finally sends the hint even when the base call throws; the exception still
            // propagates afterwards.
            try {
				base.AddWorkflowStateToExamType(examTypeId, workflowStateId, workflowOrder);
            }
            finally {
			    ClientLogics.LocalPropertyChanged(LocalServiceHint.ChangeWorkflow, examTypeId);
            }
		}
        
        public override Guid[] MoveExamToAnotherPatient(Guid examId, Guid newPatientId, Guid desiredVisitId)
        {
            // Starts empty, so a throwing base call leaves length 0 and the finally sends nothing.
            // If the base returns one id v, MoveExam is raised for v and UpdateExam for examId;
            // two or more ids raise nothing.
            Guid[] returnValue = new Guid[0];
            try
            {
                returnValue = base.MoveExamToAnotherPatient(examId, newPatientId, desiredVisitId);
                return returnValue;
            }
            finally {
                if (returnValue.Length == 1) {
					ClientLogics.LocalPropertyChanged(LocalServiceHint.MoveExam, returnValue[0]);
					ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExam, examId);
                }
            }
        }
		
        /// <summary>
        /// Same hint rules as MoveExamToAnotherPatient, taking full patient and visit objects
        /// instead of ids.
        /// </summary>
        public override Guid[] MoveExamToAnotherPatient2(Guid examId, ralvaTra.Patient.Data.Patient newPatient, Visit desiredVisit)
        {
            Guid[] returnValue = new Guid[0];
            try
            {
                returnValue = base.MoveExamToAnotherPatient2(examId, newPatient, desiredVisit);
                return returnValue;
            }
            finally {
                if (returnValue.Length == 1) {
					ClientLogics.LocalPropertyChanged(LocalServiceHint.MoveExam, returnValue[0]);
					ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExam, examId);
                }
            }
        }
		
		/// <summary>
		/// The finally sends UpdateExam even when the state change throws.
		/// </summary>
		public override void MoveToNextWorkflowState(Guid examId)
		{
			try {
				base.MoveToNextWorkflowState(examId);
			}
			finally {
				ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExam, examId);
			}
		}

		/// <summary>
		/// Mirror of MoveToNextWorkflowState: UpdateExam is sent whether or not the base call
		/// throws.
		/// </summary>
		public override void MoveToPreviousWorkflowState(Guid examId)
		{
			try {
				base.MoveToPreviousWorkflowState(examId);
			}
				finally {
				ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateExam, examId);
			}
				}

		public void ClosePatientClient()
		{
			ClientLogics.TryClosePatientClient();
			// Setting _closeCalled makes Dispose skip CleanupClients for this instance.
			_closeCalled = true;
		}

        public IConnectionInfo[] GetConnections()
        {
            return ClientLogics.Connections;
        }

        /// <summary>
        /// A null data source counts as active; a source that is not a communication object, or
        /// whose channel is not Opened, counts as inactive; otherwise the Ping decides.
        /// </summary>
        public bool IsActive()
        {
            try
            {
                if (DataSource == null)
                {
                    return true;
                }
                ICommunicationObject co = DataSource as ICommunicationObject;
                if (co == null || co.State == CommunicationState.Faulted || co.State != CommunicationState.Opened)
                {
                    return false;
                }
                // Each DataSource read may fetch a new source; any exception from the Ping,
                // including a timeout, reports inactive.
                DataSource.Ping();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void ForceClosePatientClient()
        {
            // Ends the whole hosting process with exit code 0 and never returns to the caller.
            Environment.Exit(0);
        }

        public void ResumeFileTransferJob(Guid accessCode)
        {
            ClientLogics.TaskManager.ResumeTransferJob(accessCode);
        }

        public override void CancelTask(Guid taskId)
        {
            try
            {
                ClientLogics.TaskManager.CancelTask(taskId);
            }
            catch (ArgumentException e)
            {
                // Rewrapped so a WCF caller receives the original message instead of a generic
                // fault.
                throw new FaultException(e.Message);
            }
        }

        public virtual void ImportExamData(ExamDataImportInfo importInfo)
        {
            // The access code returned by the two-argument overload is discarded here.
            ImportExamData(importInfo, null);
        }

        public Guid ImportExamData(ExamDataImportInfo importInfo, IConnection connection)
        {
            try
            {
                return _ImportExamData(importInfo, connection, true);
            }
            catch (Exception exp)
            {
                _HandleError(exp);
                // Reached only when the error handler returns without throwing, so callers see
                // Guid.Empty rather than an exception.
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns whether any file path's extension was rewritten; _ImportExamData uses the result
        /// to decide whether to swap the extensions back.
        /// </summary>
        private bool _UpdateSupportedExtension(ExamDataImportInfo importInfo, string extFrom, string extTo)
        {
            bool p;
            p = false;
            bool anyUpdated = false;
            if (p)
            {
                foreach (var fi in importInfo.Files)
                {
                    string fiExt = Path.GetExtension(fi.FilePath);
                    if (fiExt != null)
                    {
                        bool extTest = fiExt.Equals(extFrom, StringComparison.OrdinalIgnoreCase);
                        anyUpdated |= extTest;
                        if (extTest)
                        {
                            fi.FilePath = Path.ChangeExtension(fi.FilePath, extTo);
                        }
                    }
                }
            }
            return anyUpdated;
        }

        protected Guid _ImportExamData(ExamDataImportInfo importInfo, IConnection connection, bool attemptUseStreamer)
        {
            Guid accessCode;
            // Any rewritten extensions apply only to the InitiateExamDataImport call; the finally
            // restores them even when that call throws.
            bool swappedExt = _UpdateSupportedExtension(importInfo, ".keeg", ".ieeg");
            try
            {
                accessCode = DataSource.InitiateExamDataImport(importInfo);
            }
            finally
            {
                if (swappedExt)
                {
                    _UpdateSupportedExtension(importInfo, ".ieeg", ".keeg");
                }
            }
            // The server's access code is stored on the import info so the TaskManager job carries
            // it.
            importInfo.AccessCode = accessCode;
            // An explicit connection wins over the login connection, and the AttachToAppPatient
            // flag overrides both with the desktop connection.
            IConnection usedConnection = (connection ?? _GetDefaultConnection());
            if (importInfo.ImportBehavior.HasFlag(ImportBehavior.AttachToAppPatient))
            {
                usedConnection = ConnectionsViewModel.DesktopConnection;
            }
            importInfo.ConnectionId = usedConnection.ConnectionId;
            string url=null;
            string identity = null;
            // url and identity stay null when the streamer is not attempted; every call in this
            // class passes true.
            if (attemptUseStreamer)
            {
                BindingsFactory bindingsFac = new BindingsFactory(usedConnection.ConnectionScheme, true, false);
                url =
                    bindingsFac.CreateFileTransferEndpointUri(usedConnection.Port, usedConnection.Host).ToString();
                identity = usedConnection.Identity;
                // An empty identity falls back to the server certificate thumbprint.
                if (string.IsNullOrEmpty(identity)) {
                    identity = usedConnection.ServerCertificateThumbprint;
                }
            }
            importInfo.ServerCertificateThumbprint = usedConnection.ServerCertificateThumbprint;
            // Strictly greater: server 1.2.1300 gives true, while exactly 1.2.1208 gives false.
            importInfo.DoThreadedStreaming = ClientLogics.ServerVersion > new Version(1, 2, 1208);
            importInfo.ServerVersion = _ServerVersion;            
            ClientLogics.TaskManager.ImportExamDataByteWise(importInfo, url, identity);
            return accessCode;
        }

        public virtual void TransferRecordingToServer(ExamDataImportInfo importInfo)
        {
            try
            {
                // Exceptions from the transfer setup go to the error handler; the transfer itself
                // runs in the TaskManager.
                _TransferRecordingToServer(importInfo);
            }
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }

        internal void CancelTransfer(Guid examId)
        {
            // Cancels every TaskManager task for the exam, not only transfers started here.
            ClientLogics.TaskManager.CancelAllTasksOnExam(examId);
        }



        private void _TransferRecordingToServer(ExamDataImportInfo importInfo)
        {
            // Uses the virtual server connection, which by default is the login connection.
            IConnection connection = _GetServerConnction();
            // A case-sensitive substring test, so any host containing "localhost" returns silently
            // without queuing a job or reporting an error.
            if (connection.Host.Contains("localhost"))
            {
                return; // Don't allow recorder service
            }
            string url = _GetRecorderServiceUrl(connection);
            importInfo.ServerVersion = _ServerVersion;
            importInfo.ServerCertificateThumbprint = connection.ServerCertificateThumbprint;
            ClientLogics.TaskManager.TransferRecording(importInfo, url, connection.Identity);
        }

        private string _GetRecorderServiceUrl(IConnection connection)
        {
            // Always uses the fixed recorder port whatever the scheme, unlike GetReaderServerUrl.
            BindingsFactory bindingsFac = new BindingsFactory(connection.ConnectionScheme, true, false);
            int port = SignumPorts.InternetRecorderPort;               
            return bindingsFac.CreateRecorderEndpointUri(port, connection.Host).ToString();
        }

        /// <summary>
        /// Virtual; by default the connection the current session logged in with.
        /// </summary>
        protected virtual IConnection _GetDefaultConnection()
        {
            return ClientLogics.LoginState.CurrentConnection;
        }

        protected virtual IConnection _GetServerConnction()
        {
            return _GetDefaultConnection();
        }

        public void CreateReportUploadJob(string path, Guid reportResultId, int processid, bool isReportResult)
        {
            try
            {
                // Jobs created here get an empty checksum, unlike those started by OpenReport.
                _CreateReportUploadJob(path, reportResultId, processid, isReportResult, string.Empty);
            }
            catch (Exception e)
            {
                // Only the message of the original exception reaches the caller.
                throw new FaultException(e.Message);
            }
        }

        private void _CreateReportUploadJob(string path, Guid reportResultId, int processid, bool isReportResult, string checksum)
        {
            ClientLogics.TaskManager.AddReportUploadJob(path, checksum, reportResultId, processid, isReportResult);
        }

        public void OpenReport(Guid reportResultId, bool readOnly)
        {
            try
            {
                // A report that still has an upload job running can't be opened again.
                if (ClientLogics.TaskManager.IsReportUploading(reportResultId))
                {
                    throw new FaultException("ReportCurrentlyOpenOrUploadingString");
                }

                byte[] document = DownloadDocument(reportResultId);
                if (document == null)
                {
                    throw new FaultException("ReportHasNotBeenUploadedYetString");
                }
                ReportResult reportInfo = GetReportInfo(reportResultId);
                // A random name in the temp folder keeps the report's extension, e.g. an external
                // path ending ".docx" yields a random .docx file, so the shell picks the program
                // by extension.
                string path = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), Path.GetExtension(reportInfo.ExternalPath));
                File.WriteAllBytes(path, document);
                // Either a publisher or a publish date marks the report as published.
                bool published = reportInfo.PublishedBy.HasValue || reportInfo.PublishedDate.HasValue;
                // Process.Start returns null when an existing process handles the file; then no
                // upload job is created. The using releases only the process handle, not the
                // started program.
                using (Process proc = Process.Start(path))
                {
                    if (proc != null && !readOnly && !published)
                    {
                        // The job gets the started process id and the checksum of the downloaded
                        // bytes.
                        _CreateReportUploadJob(path, reportInfo.ReportResultId, proc.Id, true, Tools.GetChecksum(document));
                    }
                }
            }
            catch (Exception e)
            {
                _HandleError(e);
            }
        }

        public void AddFileToFileTransferJob(Guid accessCode, string path, Guid fileId)
        {
            try
            {
                ClientLogics.TaskManager.AddFileToFileTransferJob(accessCode, path, fileId);
            }
            catch (Exception e)
            {
                // Rewrapped with the message only; when called from SetTransferJobFiles the thread
                // there catches and logs it.
                throw new FaultException(e.Message);
            }
        }

        public void SetTransferJobFiles(Guid accessCode, IEnumerable<ImportFileInfo> files)
        {
            // The method returns at once; the thread enumerates files later, so the caller must
            // not change the sequence meanwhile. Finalize runs only after every add succeeded, and
            // errors are only logged.
            Thread t = new Thread(()=>
                {
                    try
                    {
                        foreach (ImportFileInfo fi in files)
                        {
                            AddFileToFileTransferJob(accessCode, fi.FilePath, fi.FileId);
                        }
                        FinalizeFileTransferJob(accessCode);
                    }
                    catch (Exception exp)
                    {
                        _logger.Error(exp);
                    }
                });
            t.Start();
        }

        public void SetSystemTransferJobFiles(Guid accessCode, IEnumerable<ImportFileInfo> files)
        {
            // Unlike SetTransferJobFiles, no finalize call follows the adds.
            Thread t = new Thread(() =>
            {
                try
                {
                    foreach (ImportFileInfo fi in files)
                    {
                        ClientLogics.TaskManager.AddFileToSystemFileTransferJob(accessCode, fi.FilePath, fi.FileId);
                    }
                }
                catch (Exception exp)
                {
                    _logger.Error(exp);
                }
            });
            t.Start();
        }

        public void FinalizeFileTransferJob(Guid accessCode)
        {
            // Closes the transfer job after its files were added, as SetTransferJobFiles does at
            // the end of its thread.
            ClientLogics.TaskManager.FinalizeTransferJob(accessCode);
        }

        public override void HideTaskForUser(Guid taskId, Guid userId)
        {
            try
            {
                // userId is not used; the task is hidden in the local TaskManager.
                ClientLogics.TaskManager.HideTask(taskId);
            }
            catch (Exception e)
            {
                _HandleError(e);
            }
        }

		public override void HideAllCompletedTasksForUser(Guid userId)
		{
			try {
				// userId is not used; all completed tasks in the local TaskManager are hidden.
				ClientLogics.TaskManager.HideAllCompletedTasks();
            }
            catch (Exception e)
			{
				_HandleError(e);
			}
		}

        public override void HideAllCompletedTasksForUser2()
        {
            try
            {
                // Same as HideAllCompletedTasksForUser, without a user id.
                ClientLogics.TaskManager.HideAllCompletedTasks();
            }
            catch (Exception e)
            {
                _HandleError(e);
            }
        }

        public override AccessInfo RequestAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes accessApplicationType)
        {
            try
            {
                // Access is requested before the empty-id check, so an empty exam id still
                // receives an access id, paired with an empty application path.
                Guid accessId = RequestAccess(examId, requestedAccessLevel);

                if(examId== Guid.Empty)
                    return new AccessInfo(accessId, string.Empty);

                Exam exam = GetExam(examId);
                // Filled lazily and kept on the instance; Logout clears both.
                if (Modalities == null)
                {
                    Modalities = GetModalities();
                }
                if (ExamTypes == null)
                {
                    ExamTypes = GetExamTypes();
                }
                ExamType examType = ExamTypes.FirstOrDefault(e => e.ExamTypeId == exam.ExamTypeId);
                if (examType == null)
                {
                    try
                    {
                        _logger.Info("Try again to get the exam types, missing exam type = " + exam.ExamTypeId);
                        //Maybe the cache was updated and the missing type exists on the server
                        new CachedEntityHelper(_LoginState.CurrentConnection.ConnectionId, PatientDataTypes.ExamTypes).Delete();
                        // The reload follows deleting the cached ExamTypes entry for the current
                        // connection; a failure here is only logged and the null check below
                        // decides.
                        ExamTypes = GetExamTypes();
                        examType = ExamTypes.FirstOrDefault(e => e.ExamTypeId == exam.ExamTypeId);
                    }
                    catch (Exception exp)
                    {
                        _logger.Error(exp);
                    }

                    if (examType == null)
                    {
                        // Goes to the catch below and so to the error handler.
                        throw new InvalidProgramException("No ExamTypes available!");
                    }
                }

                if (examType.Modality == null)
                {
                    // Single throws when no modality, or more than one, has the exam type's
                    // ModalityId.
                    examType.Modality = Modalities.Single(m => m.ModalityId == examType.ModalityId);
                }

                // Stays empty when the modality XML file doesn't exist or the type is neither
                // Record nor Review.
                string applicationPath = "";
                var helper = new ModalityXmlFileHelper(_IsDesktop);
                string modalityFileName = examType.Modality.ClientModalityXmlFileName(_LoginState.CurrentConnection);
                if (helper.Exists(modalityFileName))
                {
                    helper.Open(modalityFileName);
                    if (accessApplicationType == AccessApplicationTypes.Record)
                    {
                        applicationPath = helper.RecordNode.ApplicationPath;
                    }
                    else if (accessApplicationType == AccessApplicationTypes.Review)
                    {
                        applicationPath = helper.ReviewNode.ApplicationPath;
                    }
                }

                return new AccessInfo(accessId, applicationPath);
            }
            catch (Exception exp)
            {
                _HandleError(exp);
            }
            // Reached only when the error handler returns without throwing.
            return new AccessInfo(Guid.Empty, string.Empty);
        }

        public void RefreshVisibleTasks()
        {
            
        }

        public int GetNumberOfRunningClientSideJobs(out int imports, out int reportsOpen)
        {
            // Sum of both counts, e.g. 2 running imports and 1 open report to send return 3.
            imports = ClientLogics.TaskManager.ClientSideRunningTasksCount;
            reportsOpen = ClientLogics.TaskManager.OpenReportsToSendCount;
            return imports + reportsOpen;
        }

        public override void UpdateUserSettings(UserSetting setting)
        {
            try
            {                
                base.UpdateUserSettings(setting);
                // The cached user setting changes only after the base update succeeded, while the
                // finally sends the hint in every case, keyed by UserSettingId.
                _LoginState.LoggedInUser.UserSetting = setting;
            }            
            finally
            {
                ClientLogics.LocalPropertyChanged(LocalServiceHint.UpdateUser, setting.UserSettingId);
            }
        }

        public override void UpdateSearchFilter(SearchFilter filterSetting)
        {
            base.UpdateSearchFilter(filterSetting);
        }

        public override SearchFilter GetSearchFilter(int Application)
        {
            return base.GetSearchFilter(Application);
        }

        public override bool UploadDocument(Guid reportResultId, byte[] document, string extension)
        { 
            Guid examId = Guid.Empty;
            try
            {
                // The base result is not checked; true is returned once the notification has been
                // sent.
                base.UploadDocument(reportResultId, document, extension);                
                examId = GetReportInfo(reportResultId).ExamId;
                ClientLogics.NotifyUploadDocument(examId);   
                return true;
            }            
            catch (Exception exp)
            {
                _HandleError(exp);
            }
            // false only when the error handler returned without throwing.
            return false;

        }

        public override bool DeleteReportResult(Guid reportResultId)
        {
            //Need to first get the examId;
            Guid examId = Guid.Empty;
            try
            {
                examId = GetReportInfo(reportResultId).ExamId;
                // The base result is returned after ClientLogics is told about the exam's document
                // removal.
                bool returnValue = base.DeleteReportResult(reportResultId);
                ClientLogics.NotifyDeleteDocument(examId);
                return returnValue;
            }            
            catch (Exception exp)
            {
                _HandleError(exp);
            }
            // false only when the error handler returned without throwing.
            return false;

        }

        public override void UploadReportType(Guid reportTypeId, byte[] template)
        {
            try
            {
                base.UploadReportType(reportTypeId, template);                
            }            
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }

        public override void UpdateLicensedFeatures(string[] newFeatures)
        {
            base.UpdateLicensedFeatures(newFeatures);
        }

        public override void UpdateMonthlyUnitsPlan(string newPlan, int quantity)
        {
            base.UpdateMonthlyUnitsPlan(newPlan, quantity);
        }

        public override void RetryTask(Guid taskId)
        {
            try
            {
                ClientLogics.TaskManager.RetryTask(taskId);
            }
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }

        public void Dispose()
        {
            // No finalizer is declared in this class; SuppressFinalize follows the standard
            // dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Cleanup is skipped after ClosePatientClient, which already asked ClientLogics to
            // close the client.
            if (disposing && !_closeCalled)
            {
                ClientLogics.CleanupClients();
            }
        }

        public void RegisterTask(TaskItem item)
        {
            ClientLogics.TaskManager.UpdateTask(item);
        }

        public void AutoImport(ExamDataImportInfo info, bool online)
        {
            try
            {
                // Online sends the recording straight to the recorder service; offline imports
                // through the streamer using the default connection.
                if (online)
                {
                    _TransferRecordingToServer(info);
                }
                else
                {
                    _ImportExamData(info, null, true);
                }
            }
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }
        
        public void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            try
            {
                // The zipped format can't serve as the internal format of an export; the
                // NotSupportedException goes to the error handler.
                if (FixedFileformats.IsFenmerioFENVEZAZip(fileformatId))
                {
                    throw new NotSupportedException("iEEGZ file typs is not supported as the internal file type when exporting");
                }
                ClientLogics.Export(examId, destLocation, password, includeVideo, includeAttachments, anonimize, fileformatId);
            }
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }

        public void ExportSelfContained(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            try
            {
                // Only KeepCurrentFileFormat is handled; any other format id does nothing and
                // raises no error.
                if (fileformatId == FixedFileformats.KeepCurrentFileFormat)
                {
                    ClientLogics.ExportSelfContained(examId, destLocation, password, includeVideo, includeAttachments, anonimize, fileformatId);
                }
            }
            catch (Exception exp)
            {
                _HandleError(exp);
            }
        }

        public virtual bool IsAcquire()
        {
            return false;
        }

        public virtual bool ShouldBeDualConnection()
        {
            return false;
        }

        public virtual Guid? GetServerId()
        {
            return ClientLogics.LoginState.ServerId;
        }

        public virtual Guid GetClientId()
        {
            return ClientLogics.ClientId;
        }

        public virtual string GetReaderServerUrl(Guid examId)
        {
            IConnection connection = _GetDefaultConnection();
            // SSL connections use port 443, all others the fixed reader port; examId is not used.
            int port = connection.ConnectionScheme == Scheme.SSL ? 443 : SignumPorts.InternetReaderPort;
            BindingsFactory bindingsFac = new BindingsFactory(connection.ConnectionScheme, true, false);
            return bindingsFac.CreateReaderEndpointUri(port, connection.Host).ToString();
        }

        public virtual Guid RequestRemoteControlAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes type)
        {
            // Local time ten days from now, e.g. a request made on the 1st expires on the 11th at
            // the same hour.
            DateTime expirationDate = DateTime.Now + TimeSpan.FromDays(10);
            return RequestAccessWithGivenExpirationDate(examId, requestedAccessLevel, expirationDate);
        }

        public bool IsTransferringExam(Guid examId)
        {
            return ClientLogics.TaskManager.IsTransferringExam(examId);
        }

        public override string GetExamRecordingPath(Guid examId)
        {
            // Always throws here; the message ties the path to acquire.
            throw new NotSupportedException("can't get exam recording path except in acquire");
        }

        public override void UpdateExamTypeHelpPage(Guid examTypeId, ExamTypeHelpPage page)
        {
            if (page != null && page.Data != null)
            {
                // Replaces Data on the caller's page object with its compressed form; a null page
                // or null data passes through unchanged.
                page.Data = _compression.Compress(page.Data);
            }
            base.UpdateExamTypeHelpPage(examTypeId, page);
        }

        public virtual bool IsDualDonnection()
        {
            return false;
        }

        public void ResetAllTasks()
        {
            ClientLogics.TaskManager.ResetAllTasks();
        }

        public override byte[] GetVisit2(Guid visitId, byte[] filter)
        {
            // Reading DataSource may fetch a fresh source; null means ClientLogics had none to
            // give.
            if ( DataSource == null ) {
                throw new FaultException("ConnectionTemporarilyLostErrorMessageString");
            }
            // The method group binds to the DataSource read at this point, which the base helper
            // then executes.
            return _ExecuteServerMethod(DataSource.GetVisit2, visitId, filter);    
        }

        public override byte[] GetMovements2(Guid examId)
        {
            return _ExecuteServerMethod(DataSource.GetMovements2, examId);
        }

		protected override void _ClearCache()
		{
			
		}
        
        public override byte[] GetPermittedUsers2(Guid visitId)
        {
            return _ExecuteServerMethod(DataSource.GetPermittedUsers2, visitId);
        }

        public override byte[] GetPermittedUsersByAccessLevel2(Guid visitId, int accessLevel)
        {
            return _ExecuteServerMethod(DataSource.GetPermittedUsersByAccessLevel2, visitId, accessLevel);
        }

        public override byte[] GetReportResults2(Guid examId)
        {
            return _ExecuteServerMethod(DataSource.GetReportResults2, examId);
        }

        public override byte[] FindExamsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems)
        {
            return _ExecuteServerMethod(DataSource.FindExamsPagedAndOrdered2, filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages, out totalItems);            
        }

		/// <summary>
		/// Two nulls count as equal and one null as unequal; otherwise lengths must match and every
		/// byte must be equal in order, e.g. {1,2} against {1,2} gives true.
		/// </summary>
		private bool _IsEqual(byte[] array1, byte[] array2)
		{
			if (array1 == null && array2 != null || array1 != null && array2 == null)
				return false;
			if (array1 == null && array2 == null)
				return true;
			if (array1.Length != array2.Length)
				return false;
			return array1.SequenceEqual(array2);
		}

		public override byte[] GetExam2(Guid examId)
		{
            if ( DataSource == null ) {
                throw new FaultException("ConnectionTemporarilyLostErrorMessageString");
            }
            return _ExecuteServerMethod(DataSource.GetExam2, examId);
        }

        public override void RegisterExam2(Exam examToRegister)
        {
            _ExecuteServerMethod(DataSource.RegisterExam2, examToRegister);
            // The cache is cleared only after the registration call returned.
            _ClearCache();
        }

        public void ClearCache()
        {
            _ClearCache();
        }

        public void NotifyRecordingExamId(Guid examId)
        {
            ClientLogics.NotifyRecordingExamId(examId);
        }

        public override PatientDataContainer GetCachedPatientData(Guid dataType, string cachedHash)
        {
            // The base method is passed as the source ClientLogics can draw on.
            return ClientLogics.GetCachedPatientData(base.GetCachedPatientData, dataType, cachedHash);
        }

        public override string GetParameterValue(Guid parameterId)
        {
            return ClientLogics.GetParameterValue(base.GetParameterValue, parameterId);
        }

        public override void SetParameterValue(Guid parameterId, string value)
        {
            // ClientLogics gets the value first, so if the base call then throws, ClientLogics
            // already holds the new value.
            ClientLogics.SetParameterValue(parameterId, value);
            base.SetParameterValue(parameterId,value);
        }

        void IPatientClient.CancelTransfer(Guid examId)
        {
            // Same TaskManager call as the internal CancelTransfer, exposed through the
            // IPatientClient contract.
            ClientLogics.TaskManager.CancelAllTasksOnExam(examId);            
        }

        public void SendTriggerSync()
        {
            // Sources that are not IDualPatientData make this a no-op.
            IDualPatientData dataSource = DataSource as IDualPatientData;
            if (dataSource != null)
            {
                dataSource.SendTriggerSync();
            }
        }

        public virtual string CheckLicensewWarning()
        {
            return null;
        }
    }
}
