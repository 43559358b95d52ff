/*
 * Coordinates a login that goes first to the local desktop server and, when a sync server is
 * configured in the local database, also to a remote server, exposing both through one shared
 * DualPatientData. The constructor reads the sync-server settings to build RemoteConnection. Login
 * authenticates locally, and the remote side is joined later by ConnectToRemote or by the retrying
 * AttemptRemoteConnectionAsync. Changes of the wrapped remote LoginState are forwarded as this
 * object's property changes. Once the remote login succeeds, the DualPatientData TriggerSync event
 * drives server synchronization, and a guard skips a trigger that arrives while another is
 * running. Logout cancels pending remote attempts, may purge unused local records, then logs out
 * of both sides.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.LittleHelper;
using ralvaTra.Branding;
using ralvaTra.Localization;
using log4net;

namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
    public class AcquireLoginState : DesktopLoginState
    {
        /// <summary>
        /// The base receives the desktop server id in "d" format (hyphenated digits). The remote
        /// state is created and subscribed before _InitDualConnection, and IsStandalone is set only
        /// afterwards, so it is true exactly when no sync server is configured.
        /// </summary>
        internal AcquireLoginState(DualPatientData patientData)
            : base(patientData.DesktopServerId.ToString("d"))
        {
            _logger.Debug("Creating");

            _remoteLoginState = new LoginState(_clientId);
            _remoteLoginState.PropertyChanged += _RemoteLoginStatePropertyChanged;

            _patientData = patientData;

            _InitDualConnection();

            _patientData.IsStandalone = !ShouldBeDualConnection;
        }

        #region Privilege Synchronization
        /// <summary>
        /// Guid.Empty means there is no exam to check, and the login passes. The
        /// InsufficientPrivileges fault thrown here is what Login catches to start a background
        /// privilege sync in dual mode.
        /// </summary>
        protected override void _CheckPrivileges(IPatientData service)
        {
            if(CheckPrivilegesForExamID == Guid.Empty)
            {
                return;
            }

            if(!service.DoesUserHaveAccess(CheckPrivilegesForExamID, AccessLevel.WriteExam))
            {
                throw new FaultException<LoginFault>(
                     new LoginFault(LoginFaultTypes.InsufficientPrivileges,
                        "Insufficient Privileges",
                        "InsufficientPrivilegesString"));
            }
        }

        /// <summary>
        /// Exam whose write access is checked at login; _SynchronizeOnPrivilegeFail also uses it to
        /// fetch that exam and its visit from the remote server.
        /// </summary>
        public Guid CheckPrivilegesForExamID { get; set; }
        #endregion


        /// <summary>
        /// Re-raises remote changes under the same property name, except IsLoggedIn, which is
        /// suppressed because _ConnectToRemote raises it itself only after syncing and validating.
        /// </summary>
        void _RemoteLoginStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool needToFireEvent = true;


            switch(e.PropertyName)
            {
                case "PatientData":
                    // The remote data is mirrored into the dual wrapper. Null means the remote
                    // session is gone, so RemoteDisconnected is raised first, and PatientData is
                    // still forwarded afterwards.
                    IPatientData remotePatientData = _remoteLoginState.PatientData;
                    _patientData.RemotePatientData = remotePatientData;
                    if(remotePatientData == null)
                    {
                        _SendPropertyChanged("RemoteDisconnected");
                    }

                    // Login sets this flag when the local password is expired and the remote
                    // server was unreachable; once remote data arrives, the session is ended so
                    // the next login can reach the server.
                    if(_alreadyTriedToConnectExpPW)
                    {
                        _logger.Info($"Connection to server established but user has expired password, must logout, user will be prompted to change password after login.");
                        _alreadyTriedToConnectExpPW = false;
                        Logout();
                    }
                    break;
                case "IsLoggedIn":
                    needToFireEvent = false;
                    break;
            }

            if(needToFireEvent)
            {
                _SendPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Returns the desktop id while no remote data is attached, and the remote id once the dual
        /// connection is up.
        /// </summary>
        protected override Guid _GetServerId()
        {
            if(IsDualConnection == false)
            {
                return DesktopServerId;
            }
            return RemoteServerId;
        }

        public Guid DesktopServerId
        {
            get { return _patientData.DesktopServerId; }
        }

        public Guid RemoteServerId
        {
            get { return _patientData.RemoteServerId; }
        }

        /// <summary>
        /// Factory hook that makes the base login create patient data restricted to acquisition
        /// product codes.
        /// </summary>
        protected override DesktopPatientData _CreatePatientData(Guid sessionId, string username, string password)
        {
            return new AcquireDesktopPatientData(sessionId, username, password);
        }

        /// <summary>
        /// RemoteConnection is set only when the address, the port and the main server id are all
        /// present; otherwise it stays null and ShouldBeDualConnection is false.
        /// </summary>
        private void _InitDualConnection()
        {
            // Ensure that old connectionstring is available
            DatabaseHelper.EnsureDbConnection(ConnectionStringHelper.OldConnectionString, TimeSpan.FromSeconds(120));


            string remoteServerAddress;
            string remoteServerPort;
            Guid syncServerId;
            string scheme;
            string syncServerCertThumb;

            using(var entities = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                remoteServerAddress = entities.GetParameter(Parameters.SyncServerAddress);
                remoteServerPort = entities.GetParameter(Parameters.SyncServerPort);
                syncServerId = entities.GetMainServerId();
                scheme = entities.GetParameter(Parameters.SyncServerScheme);
                syncServerCertThumb = entities.GetParameter(Parameters.SyncServerCertificateThumbprint);
            }


            if(string.IsNullOrWhiteSpace(remoteServerAddress) == false &&
                string.IsNullOrWhiteSpace(remoteServerPort) == false &&
                syncServerId != Guid.Empty)
            {
                // A scheme string that does not parse, including null or empty, falls back to Tcp.
                if(!Enum.TryParse(scheme, out Scheme schm))
                {
                    schm = Scheme.Tcp;
                }

                // Identity is left empty, and a missing certificate thumbprint becomes an empty
                // string rather than null.
                RemoteConnection = new ConnectionV1
                {
                    ConnectionId = syncServerId,
                    Host = remoteServerAddress,
                    PortString = remoteServerPort,
                    Identity = string.Empty,
                    ServerCertificateThumbprint = syncServerCertThumb ?? string.Empty,
                    ConnectionScheme = schm
                };
            }
        }
        /// <summary>
        /// Mirrors only the remote state's reconnect flag, and any attempt to set it throws.
        /// </summary>
        public override bool IsReconnecting
        {
            get { return _remoteLoginState.IsReconnecting; }
            protected set { throw new NotSupportedException("This property just reflects the value of the remote login state"); }
        }

        public override Task<bool> ReconnectAsync()
        {
            return _remoteLoginState.ReconnectAsync();
        }
        /// <summary>
        /// Hands out the dual wrapper; the base's own desktop data stays reachable through
        /// base._GetPatientData.
        /// </summary>
        protected override IPatientData _GetPatientData()
        {
            return _patientData;
        }
        public IConnection RemoteConnection { get; set; }

        /// <summary>
        /// Stores the desktop patient data produced by the base login inside the dual wrapper.
        /// </summary>
        protected override void _PatientDataReady()
        {
            _patientData.DesktopPatientData = base._GetPatientData();
        }

        /// <summary>
        /// The order matters. Pending remote attempts are cancelled first so a retry loop cannot
        /// reconnect mid-logout, and TriggerSync is unsubscribed. The purge runs before base.Logout
        /// because it requires the remote session to be logged in. The remote logout comes last.
        /// </summary>
        public override void Logout()
        {
            lock(_remoteLoginCancellationTokenSourceLock)
            {
                _CancelRemoteLogin();
            }

            _patientData.TriggerSync -= _AcquirePatientDataTriggerSync;

            _ExecuteDeleteUnusedExamsVisitsAndPatientsIfAppropriate();

            base.Logout();

            if(_remoteLoginState != null && _remoteLoginState.IsLoggedIn)
            {
                _remoteLoginState.Logout();
            }
        }

        /// <summary>
        /// MinValue means the purge has never run; otherwise it limits the purge to once per 24
        /// hours.
        /// </summary>
        protected DateTime _lastExecute_DeleteUnusedExamsVisitsAndPatients = DateTime.MinValue;
        /// <summary>
        /// Purges only in dual mode with the remote logged in, at most daily, and only right after
        /// a sync. Example: the last sync was 30 s ago, so a sync is triggered. If it succeeds,
        /// LastSuccessfulServerSync is refreshed, elapsed is about 0 and the purge runs. If it
        /// fails or is skipped because a sync is already running, elapsed stays 30 s, nothing is
        /// purged, and the timestamp is untouched so the next logout tries again.
        /// </summary>
        protected void _ExecuteDeleteUnusedExamsVisitsAndPatientsIfAppropriate()
        {
            if(_patientData.IsStandalone == true)
                return;

            if(_remoteLoginState.IsLoggedIn == false)
                return;


            if(_lastExecute_DeleteUnusedExamsVisitsAndPatients != DateTime.MinValue &&
                DateTime.Now - _lastExecute_DeleteUnusedExamsVisitsAndPatients < TimeSpan.FromHours(24))
                return;


            var elapsed = DateTime.Now - _patientData.LastSuccessfulServerSync;
            if(elapsed > TimeSpan.FromSeconds(10))
            {
                _AcquirePatientDataTriggerSync(this, EventArgs.Empty);
                elapsed = DateTime.Now - _patientData.LastSuccessfulServerSync;
            }

            if(elapsed < TimeSpan.FromSeconds(10))
            {
                string result = NoEFdbPatman.DeleteUnusedExamsVisitsAndPatients();
                _logger.Info($"DeleteUnusedExamsVisitsAndPatients results: {result}");
                _lastExecute_DeleteUnusedExamsVisitsAndPatients = DateTime.Now;
            }
        }

        /// <summary>
        /// Logs in to the remote server alone, without a desktop login. It marks the data as
        /// non-standalone and takes the user from the remote side, while PatientData becomes the
        /// dual wrapper.
        /// </summary>
        public void LoginRemoteOnly(IConnection connection, string username, string password)
        {
            _patientData.IsStandalone = false;
            _remoteLoginState.Login(connection, username, password, true);
            IsLoggedIn = true;
            LoggedInUser = (User)_remoteLoginState.LoggedInUser;
            PatientData = _GetPatientData();
        }

        /// <summary>
        /// Reflects configuration only; IsDualConnection reflects whether the remote side is
        /// actually attached.
        /// </summary>
        public bool ShouldBeDualConnection
        {
            get
            {
                return RemoteConnection != null;
            }
        }

        /// <summary>
        /// The connection must be null because the desktop connection is always taken from
        /// ConnectionsViewModel. The credentials are stored for the later remote logins in
        /// _ConnectToRemote.
        /// </summary>
        public override void Login(IConnection connection, string username, string password,
            bool bypassMinimumClientVersion)
        {
            if(connection != null)
            {
                throw new ArgumentException("connection must be null");
            }

            _userName = username;
            _password = password;

            IConnection desktopConnection = ConnectionsViewModel.DesktopConnection;

            if(ShouldBeDualConnection)
            {
                // In dual mode, the desktop connection is given the sync server's connection id.
                desktopConnection.DesiredConnectionId = RemoteConnection.ConnectionId;
            }

            _logger.Debug("Logging in to local desktop server");
            try
            {
                // The minimum-client-version bypass is always passed as true, whatever the caller
                // supplied.
                base.Login(desktopConnection, username, password, true);

                // An expired local password is rejected outright in standalone mode. In dual mode,
                // the remote server is tried once so the password can be handled there.
                if(_patientData.IsPasswordExpired())
                {
                    if(ShouldBeDualConnection)
                    {
                        if(_alreadyTriedToConnectExpPW == false)
                        {
                            try
                            {
                                ConnectToRemote();
                            }
                            catch(UnauthorizedAccessException ex)
                            {
                                // The remote server also reports an expired password: the user is
                                // logged out and the localized key is thrown.
                                if(ex.Message.StartsWith("PasswordExpired"))
                                {
                                    _logger.Info($"Password for user ({username}) expired on server.");
                                    Logout();
                                    throw new UnauthorizedAccessException("PasswordExpiredString");
                                }
                            }
                            catch(Exception)
                            {
                                // Any other failure, such as an unreachable server, leaves the
                                // user logged in locally; the flag makes the later arrival of
                                // remote data force a logout.
                                _alreadyTriedToConnectExpPW = true;
                                _logger.Warn($"User ({username}) has expired password, server connection not available. User can't change password.");
                            }
                        }

                    }
                    else
                    {
                        throw new UnauthorizedAccessException("PasswordExpiredString");
                    }
                }
                else
                {
                    // A valid password clears any earlier expired-password attempt.
                    _alreadyTriedToConnectExpPW = false;
                }
            }
            catch(FaultException<LoginFault> ex)
            {
                // For an Expired or InsufficientPrivileges fault in dual mode, a background sync
                // of the user from the remote server is started, and the fault is still rethrown
                // so this login fails.
                if(ex.Detail.Reason == LoginFaultTypes.Expired && ShouldBeDualConnection)
                {
                    _SynchronizeOnLoginFail(RemoteConnection, username, password, ex);
                    throw;
                }
                else if(ex.Detail.Reason == LoginFaultTypes.InsufficientPrivileges && ShouldBeDualConnection)
                {
                    _SynchronizeOnPrivilegeFail(RemoteConnection, username, password, ex);
                    throw;
                }
                else
                {
                    throw;
                }
            }

            _logger.Debug("Logging in to local desktop server successful");
        }

        /// <summary>
        /// Callers hold _remoteLoginCancellationTokenSourceLock. The source is cancelled, disposed
        /// and cleared, so a second call is a no-op.
        /// </summary>
        private void _CancelRemoteLogin()
        {
            if(_remoteLoginCancellationTokenSource == null)
            {
                return;
            }
            _remoteLoginCancellationTokenSource.Cancel();
            _remoteLoginCancellationTokenSource.Dispose();
            _remoteLoginCancellationTokenSource = null;
        }

        /// <summary>
        /// Fire-and-forget: a separate temporary LoginState logs in to the remote server, reads the
        /// user and copies it locally, then always logs out, and any error is only logged. A null
        /// SiteAdmin counts as false, and a missing default group becomes Guid.Empty.
        /// </summary>
        private void _SynchronizeOnLoginFail(IConnection connection, string username, string password,
            FaultException originalEx)
        {
            Task.Run(() =>
            {
                try
                {
                    var loginState = new LoginState(_clientId);

                    loginState.Login(connection, username, password, true);
                    try
                    {
                        var remoteUser = loginState.PatientData.GetLoggedInUser();
                        var siteAdmin = remoteUser.SiteAdmin ?? false;

                        SynchronizeUserOnDemand(remoteUser.UserId, username, password,
                            remoteUser.DefaultGroupId.GetValueOrDefault(Guid.Empty),
                            remoteUser.UserGroupIds, remoteUser.SiteId.Value, siteAdmin);

                    }
                    finally
                    {
                        loginState.Logout();
                    }
                }
                catch(Exception e)
                {
                    _logger.Error(e);
                }
            });
        }

        /// <summary>
        /// Fire-and-forget like the login-fail variant. It loads the exam named by
        /// CheckPrivilegesForExamID and that exam's visit from the remote server, then passes the
        /// user's groups and the visit permissions for local synchronization.
        /// </summary>
        private void _SynchronizeOnPrivilegeFail(IConnection connection, string username, string password,
            FaultException originalEx)
        {
            Task.Run(() =>
            {
                try
                {
                    var loginState = new LoginState(_clientId);

                    loginState.Login(connection, username, password, true);
                    try
                    {
                        var remoteUser = loginState.PatientData.GetLoggedInUser();

                        var remoteUserGroups = remoteUser.UserGroups;

                        var exam = loginState.PatientData.GetExam(CheckPrivilegesForExamID);

                        var visit = loginState.PatientData.GetVisit(exam.VisitId);

                        List<VisitPermission> visitPermissions = visit.VisitPermissions;

                        SynchronizeUserPrivilegesOnDemand(remoteUser.UserId, username, password, remoteUserGroups,
                            CheckPrivilegesForExamID, visitPermissions);
                    }
                    finally
                    {
                        loginState.Logout();
                    }
                }
                catch(Exception e)
                {
                    _logger.Error(e);
                }
            });
        }

        /// <summary>
        /// Does nothing unless the remote server is logged in. Failures are logged and swallowed,
        /// so SyncFinished is raised only after a successful Synchronize.
        /// </summary>
        private void _SynchronizeServers()
        {
            if(_remoteLoginState == null || !_remoteLoginState.IsLoggedIn)
            {
                return;
            }

            try
            {
                try
                {
                    _patientData.Synchronize();
                    _SendPropertyChanged("SyncFinished");
                }
                catch(Exception ex)
                {
                    _logger.Error("Failed to syncronize servers");
                    _logger.Error(ex);
                }
            }
            catch(Exception ex)
            {
                _logger.Error("Failed to syncronize servers 2");
                _logger.Error(ex);
            }
        }

        private void _AcquirePatientDataTriggerSync(object sender, EventArgs e)
        {
            // Atomically switches 0 to 1 to claim the sync. If another sync holds it, this call
            // returns at once without waiting; the finally resets the flag to 0.
            if(Interlocked.CompareExchange(ref _isSynchronizing, 1, 0) != 0)
            {
                return;
            }

            try
            {
                _SynchronizeServers();
            }
            finally
            {
                Interlocked.Exchange(ref _isSynchronizing, 0);
            }
        }

        /// <summary>
        /// True only once remote patient data has been attached by the remote LoginState.
        /// </summary>
        public bool IsDualConnection
        {
            get
            {
                return _patientData.RemotePatientData != null;
            }
        }

        /// <summary>
        /// Uses the remote file transfer once dual. It is declared without override, so it is
        /// selected only through references typed as AcquireLoginState.
        /// </summary>
        public Toolbox.Utils.Interfaces.IFileStream FileTransfer
        {
            get
            {
                if(IsDualConnection)
                {
                    return _remoteLoginState.FileTransfer;
                }
                return base.FileTransfer;
            }
        }

        /// <summary>
        /// Reports RemoteConnection while dual, but the setter always writes the base connection.
        /// </summary>
        public override IConnection CurrentConnection
        {
            get
            {
                if(IsDualConnection == false)
                {
                    return base.CurrentConnection;
                }
                return RemoteConnection;
            }
            set
            {
                base.CurrentConnection = value;
            }
        }

        private readonly object _connectToRemoteLock = new object();
        /// <summary>
        /// Reads and writes go through _connectToRemoteLock, and the setter raises its change
        /// notification while still holding the lock.
        /// </summary>
        public bool IsConnectingToRemote
        {
            get
            {
                lock(_connectToRemoteLock)
                {
                    return _isConnectingToRemote;
                }
            }
            private set
            {
                lock(_connectToRemoteLock)
                {
                    _isConnectingToRemote = value;
                    _SendPropertyChanged("IsConnectingToRemote");
                }
            }
        }

        private readonly object _remoteLoginCancellationTokenSourceLock = new object();
        /// <summary>
        /// Replaces any earlier attempt: the old source is cancelled, and a new one cancels itself
        /// after 120 minutes, bounding the retry loop. The token is read after the lock is
        /// released.
        /// </summary>
        internal Task AttemptRemoteConnectionAsync()
        {
            lock(_remoteLoginCancellationTokenSourceLock)
            {
                _CancelRemoteLogin();

                var cancellationTimeout = TimeSpan.FromMinutes(120);
                _remoteLoginCancellationTokenSource = new CancellationTokenSource(cancellationTimeout);
            }
            return _AttemptRemoteConnectionAsync(_remoteLoginCancellationTokenSource.Token);
        }
        /// <summary>
        /// If another connect is in progress, it waits for that one to finish and returns without
        /// connecting. Otherwise it loops until the remote is logged in. A successful attempt
        /// continues to recheck IsLoggedIn. ServerNotFound and ServerFailed are retried after 60 s,
        /// and other faults and exceptions propagate. Cancellation during Task.Run or the delay
        /// surfaces as a cancellation exception, and IsConnectingToRemote is always reset.
        /// </summary>
        private async Task _AttemptRemoteConnectionAsync(CancellationToken cancellationToken)
        {
            if(await _WhileIsConnectingToRemoteAsync(cancellationToken))
            {
                return;
            }

            try
            {
                IsConnectingToRemote = true;

                if(!ShouldBeDualConnection)
                {
                    throw new InvalidOperationException("ShouldBeDualConnection is false");
                }

                if(IsDualConnection)
                {
                    return;
                }

                while(_remoteLoginState.IsLoggedIn == false)
                {
                    if(cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        await Task.Run(
                            () =>
                            {
                                _ConnectToRemote();
                            }, cancellationToken);
                        continue;
                    }
                    catch(FaultException<LoginFault> e)
                    {
                        _logger.Error($"Failed to login to remote, reason: {e.Detail.Reason}");
                        switch(e.Detail.Reason)
                        {
                            case LoginFaultTypes.ServerNotFound:
                                _logger.Info($"Failed to login to Remote, Server not found, try again");
                                break;
                            case LoginFaultTypes.ServerFailed:
                                _logger.Info($"Failed to login to Remote, Unknown error, try again");
                                break;
                            default:
                                throw;
                        }
                    }
                    if(cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
                }
            }
            finally
            {
                IsConnectingToRemote = false;
            }
        }

        /// <summary>
        /// Synchronous single-attempt variant. It throws when no sync server is configured, returns
        /// if the remote side is already attached, and lets failures propagate.
        /// </summary>
        internal void ConnectToRemote()
        {
            if(!ShouldBeDualConnection)
            {
                throw new InvalidOperationException("ShouldBeDualConnection is false");
            }

            if(IsDualConnection == true)
            {
                return;
            }

            try
            {
                IsConnectingToRemote = true;
                _ConnectToRemote();
            }
            finally
            {
                IsConnectingToRemote = false;
            }
        }

        /// <summary>
        /// The steps run in order: remote login, clock offset, user, validation of the server id,
        /// sync, password check, TriggerSync subscription, and finally IsLoggedIn. Every failure is
        /// logged and rethrown.
        /// </summary>
        private void _ConnectToRemote()
        {
            try
            {
                _logger.Debug("Trying to connect to remote server.");
                _remoteLoginState.Login(RemoteConnection, _userName, _password, true);

                _logger.Debug("Successfully logged in to remote server.");

                // Synchronize time diff
                var remoteServerInfo = _remoteLoginState.PatientData.GetServerInfo();
                // The offset is the local ticks minus the server ticks; for example, local 5,000
                // and server 3,000 give 2,000.
                BigBen.Init(DateTime.UtcNow.Ticks - remoteServerInfo.ServerUtcTimeTicks,
                    remoteServerInfo.ServerUtcTimeTicks);
                _logger.Debug($"Difference in local vs. remote time: {BigBen.LocalMinusRemoteTimeDiffTicks}");


                LoggedInUser = (User)_remoteLoginState.PatientData.GetLoggedInUser();

                var remoteServerId = remoteServerInfo.ServerId;

                // When the server info carries no id, the ServerId parameter is used instead;
                // Guid.Parse throws if that value is not a GUID.
                if(remoteServerId == Guid.Empty)
                {
                    remoteServerId = Guid.Parse(_remoteLoginState.PatientData.GetParameterValue(Parameters.ServerId));
                }

                // A false result means the remote server differs from the stored main server, so
                // the connection is rejected with a localized message.
                if(!base._GetPatientData().SetOrValidateMainServerId(remoteServerId))
                {
                    throw new FaultException(Strings.InvalidSyncServerString);
                }

                // ensure synchronised before firing IsLoggedIn
                _SynchronizeServers();

                // The password is checked after syncing. The "PasswordExpired" message is what
                // Login matches with StartsWith.
                if(_remoteLoginState.PatientData.IsPasswordExpired())
                {
                    _logger.Warn($"_Login - PasswordExpired");
                    _remoteLoginState.Logout();
                    throw new UnauthorizedAccessException("PasswordExpired");
                }

                // Removing the handler before adding it keeps exactly one subscription across
                // repeated connects.
                _patientData.TriggerSync -= _AcquirePatientDataTriggerSync;
                _patientData.TriggerSync += _AcquirePatientDataTriggerSync;


                // Raised here because the forwarding of the remote IsLoggedIn is suppressed.
                _SendPropertyChanged("IsLoggedIn");

            }
            catch(FaultException<LoginFault> fe)
            {
                _logger.Info("Failed to login to the remote server");
                _logger.Error(fe);
                throw;
            }
            catch(Exception e)
            {
                _logger.Info("Failed to login to the remote server");
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Returns false at once when no connect is running; otherwise it returns true after
        /// IsConnectingToRemote becomes false. The recheck under the lock covers the flag clearing
        /// between the first check and the subscription. If the token is cancelled first, the
        /// continuation is cancelled and the await throws.
        /// </summary>
        private async Task<bool> _WhileIsConnectingToRemoteAsync(CancellationToken cancellationToken)
        {
            if(!IsConnectingToRemote)
            {
                return false;
            }

            var tcs = new TaskCompletionSource<bool>();
            PropertyChangedEventHandler onPropertyChanged = (sender, args) =>
            {
                if(args.PropertyName == "IsConnectingToRemote" && !IsConnectingToRemote)
                {
                    tcs.TrySetResult(true);
                }
            };

            lock(_connectToRemoteLock)
            {
                if(!_isConnectingToRemote)
                {
                    return true;
                }

                PropertyChanged += onPropertyChanged;
            }
            await tcs.Task.ContinueWith(t => { }, cancellationToken);

            return true;
        }

        /// <summary>
        /// Triggers a sync only when the dual connection is attached and logged in, the local
        /// database has exams needing verify-and-delete, and the server reports one verified for
        /// this desktop server id. Errors are logged, never thrown.
        /// </summary>
        public void TriggerSyncIfExamsNeedingVerifyAndDelete()
        {
            try
            {
                if(IsDualConnection == false || IsLoggedIn == false)
                { //means dualconnection has not been established yet
                    return;
                }

                if(NoEFdbPatman.IsAnyExamNeedingVerifyAndDelete())
                {
                    Guid desktopServerId = NoEFdbPatman.GetServerId();

                    if(_patientData.IsAnyExamVerifiedForAcquire(desktopServerId))
                    {
                        _logger.Info("Patient DB sync triggered because server has Exam(s) verified for 'this' Acquire system.");
                        _AcquirePatientDataTriggerSync(this, EventArgs.Empty);
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error("TriggerSyncIfExamsNeedingVerifyAndDelete failed.", ex);
            }
        }


        private static readonly ILog _logger = LogManager.GetLogger(typeof(AcquireLoginState));

        private bool _alreadyTriedToConnectExpPW = false;

        /// <summary>
        /// An int so Interlocked can use it: 0 means idle, 1 means a sync is running.
        /// </summary>
        private int _isSynchronizing;

        private bool _isConnectingToRemote;

        private readonly LoginState _remoteLoginState;

        /// <summary>
        /// Credentials from the last Login, reused by every remote login attempt.
        /// </summary>
        private string _userName;
        private string _password;

        /// <summary>
        /// Cancellation for the current remote retry loop; it is replaced or cleared only under
        /// _remoteLoginCancellationTokenSourceLock.
        /// </summary>
        CancellationTokenSource _remoteLoginCancellationTokenSource;
        private readonly DualPatientData _patientData;
    }
}
