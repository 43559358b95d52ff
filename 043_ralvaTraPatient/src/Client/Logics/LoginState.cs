/*
 * Holds a client's login session to the patient service. It opens a WCF channel with username and
 * password, checks the server certificate and DNS identity, then opens a file-transfer proxy and
 * reads the Signum ports. Login stores the credentials and connection so that, when the patient
 * channel faults, ReconnectAsync can rebuild both channels in a background retry loop. A shared
 * lock guards login, logout and each reconnect attempt, and ReconnectEnded lets later callers wait
 * on a reconnect that is already running. Logout first cancels and awaits any reconnect, then
 * tells the server, closes channels in the background and clears all state. A timer pings the
 * server every minute while logged in, and PropertyChanged reports state changes, including signal
 * names such as LoginStatusChanged and Reconnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Timers;

using Toolbox.Utils.Interfaces;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.LittleHelper.Proxies;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Logics;

using log4net;
using Toolbox.Utils;


namespace ralvaTra.Patient.Client.Logics
{
    /// <summary>
    /// Observers watch PropertyChanged. Besides property names, it carries the signals
    /// LoginStatusChanged and Reconnected, which are not properties.
    /// </summary>
    public class LoginState : INotifyPropertyChanged
    {
        /// <summary>
        /// Timeout in seconds handed to each FileStreamResilientProxy created at login and on
        /// reconnect.
        /// </summary>
        private const int FILESTREAM_RESILIENTPROXY_TIMEOUT_SECS = 15;
        /// <summary>
        /// Shape of a connect strategy. _GetConnection calls it once with the stored identity and
        /// may call it again with the validator's DNS identity. It hands back the factory only when
        /// the service answered Connected.
        /// </summary>
        private delegate IPatientData ConnectToPatientData(string clientId, IConnection connection, string username, string password, Binding custom, FenmerioClientCertificateValidator validator, string dnsIdentity, out ChannelFactory<IPatientData> channel);
        private ChannelFactory<IPatientData> _currentChannel;
        /// <summary>
        /// Static, so one callback from this class stays registered in ServicePointManager across
        /// all instances. Each connect attempt removes the previous one before adding its own.
        /// </summary>
        private static RemoteCertificateValidationCallback _sslValidationCallback;

        private ChannelFactory<IFileStream> _fileTransferChannel;
        /// <summary>
        /// Credentials and connection of the last successful login. Every reconnect attempt reuses
        /// them, and Logout clears them.
        /// </summary>
        private string _connectedUser;
        private string _connectedPassword;
        private IConnection _connectedConnection;



        protected string _clientId;
        private System.Timers.Timer _pingTimer;
        private IPatientData _service;
        /// <summary>
        /// Setting the same instance again raises no event. Logout, failed logins and reconnects
        /// set it to null.
        /// </summary>
        public IPatientData PatientData
        {
            get { return _service; }
            set
            {
                if (_service == value) return;
                _service = value;
                _SendPropertyChanged("PatientData");
            }
        }
        private IFileStream _fileTransfer;
        /// <summary>
        /// Holds the file-transfer proxy. Login and reconnect assign it only after that proxy has
        /// answered a Ping.
        /// </summary>
        public IFileStream FileTransfer
        {
            get { return _fileTransfer; }
            set
            {
                if (_fileTransfer == value) return;
                _fileTransfer = value;
                _SendPropertyChanged("FileTransferService");
            }
        }

        private IConnection _currentConnection;
        /// <summary>
        /// Guards login, logout, the reconnect bookkeeping and each reconnect attempt. _Login takes
        /// it through Monitor, and its finally releases it on every path.
        /// </summary>
        private readonly object _locker = new object();

        public LoginState(string clientId)
        {
            _clientId = clientId;
            IsLoggedIn = false;
            LoggedInUser = null;

            // Starts at construction and fires every 60 seconds on a thread-pool thread, whether
            // or not anyone is logged in. _PingServer itself skips the call when logged out.
            _pingTimer = new System.Timers.Timer(60000) { AutoReset = true, Enabled = true };
            _pingTimer.Elapsed += _PingServer;
        }

        private void _PingServer(object sender, ElapsedEventArgs e)
        {
            // Ping failures are only logged here. Recovery relies on the Faulted handler
            // subscribed at login.
            if (IsLoggedIn && PatientData != null)
                try
                {
                    PatientData.Ping();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to ping server", ex);
                }
        }

        public virtual void Logout()
        {
            // Must run before taking _locker. The reconnect's finally block takes the same lock to
            // raise ReconnectEnded, so waiting while holding the lock would never finish.
            bool cancelled = _CancelAndAwaitReconnect();


            lock (_locker)
            {
                // Tells the server only when no reconnect was running or the awaited one ended
                // connected. After a reconnect cut short by the cancel, there is no live channel
                // to call.
                if (cancelled)
                    try
                    {
                        if (PatientData != null)
                            PatientData.Logout();
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error logging out of patient server", e);
                    }

                // Not awaited. The snapshot of channels is taken now, before the fields below are
                // nulled. Closing runs in the background, so Logout does not block on close
                // timeouts of up to 10 seconds each.
                _CloseCommObjectsAsync();

                IsLoggedIn = false;
                LoggedInUser = null;
                PatientData = null;
                FileTransfer = null;
                // Drops every handler, including any left by callers of ReconnectAsync.
                ReconnectEnded = null;

                _currentChannel = null;
                _fileTransferChannel = null;
                _serverId = null;

                _connectedConnection = null;
                _connectedPassword = null;
                _connectedUser = null;
                _SendPropertyChanged("LoginStatusChanged");
            }
        }

        /// <summary>
        /// Returns true when no reconnect is running. Otherwise it subscribes to the running
        /// reconnect through ReconnectAsync before cancelling it, and returns that run's
        /// _isConnected, which stays false if the cancel stopped the loop.
        /// </summary>
        private bool _CancelAndAwaitReconnect()
        {
            var cancelled = true;
            Task<bool> reconnectTask = null;
            lock (_locker)
            {
                if (IsReconnecting && _reconnectCancellationTokenSource != null)
                {
                    reconnectTask = ReconnectAsync();
                    _reconnectCancellationTokenSource.Cancel();
                }
            }
            if (reconnectTask != null)
            {
                // Blocks the calling thread until ReconnectEnded sets the result. The task comes
                // from a TaskCompletionSource, so it completes with a value rather than a
                // cancellation.
                reconnectTask.Wait();
                cancelled = reconnectTask.Result;
            }

            return cancelled;
        }

        private Task _CloseCommObjectsAsync()
        {
            // Read synchronously so the caller can clear the fields right after. The background
            // close works on the captured array.
            IEnumerable<ICommunicationObject> commObjects = _CommObjects;
            return Task.Run(() =>
                {
                    try
                    {
                        _CloseCommObjects(commObjects);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                });
        }
        /// <summary>
        /// With no argument, it closes whatever _CommObjects holds at call time, one after another,
        /// each with a 10 second timeout.
        /// </summary>
        private void _CloseCommObjects(
            IEnumerable<ICommunicationObject> commObjects = null)
        {
            var timeout = TimeSpan.FromSeconds(10);

            foreach (ICommunicationObject commObj in commObjects ?? _CommObjects)
            {
                _CloseCommunicationObject(commObj, timeout);
            }
        }

        private static void _CloseCommunicationObject(ICommunicationObject commObj, TimeSpan timeout)
        {
            // Null entries are expected, because _CommObjects lists fields that may be unset or
            // may not be communication objects.
            if (commObj == null) return;
            try
            {
                commObj.Close(timeout);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // A failed graceful close falls back to Abort, so the channel is torn down anyway.
                commObj.Abort();
            }
        }

        public virtual IConnection CurrentConnection
        {
            get { return _currentConnection; }
            set
            {
                _currentConnection = value;
                _SendPropertyChanged("CurrentConnection");
            }
        }
        private Guid? _serverId;
        /// <summary>
        /// Fetched lazily from the server once per login and then cached. Any read while logged out
        /// clears the cache, so the next login fetches again. A failing server call propagates to
        /// the reader.
        /// </summary>
        public Guid? ServerId
        {
            get
            {
                if (!IsLoggedIn)
                    _serverId = null;
                else if (_serverId.HasValue == false)
                {
                    if (_serverId == null)
                        _serverId = _GetServerId();
                }
                return _serverId;
            }
        }
        protected virtual Guid _GetServerId()
        {
            return PatientData.GetServerInfo().ServerId;
        }

        /// <summary>
        /// Public entry point. Subclasses may override it and still reach the shared logic through
        /// _Login.
        /// </summary>
        public virtual void Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion)
        {
            _Login(connection, username, password, bypassMinimumClientVersion);
        }

        protected virtual Version _GetClientVersion()
        {
            // Uses the FileVersion of the assembly whose code called this method. new Version
            // throws if that string is not a valid version.
            return new Version(FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).FileVersion);
        }

        protected void _Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion)
        {
            // The password is not logged. Connection fields are read with ?., so a null connection
            // still gets logged before the type check below throws.
            _logger.Info("_Login called. ConnectionId: " + connection?.ConnectionId + ", ConnectionName: " + connection?.ConnectionName + ", HostName: " + connection?.Host + ", Scheme: " + connection?.ConnectionScheme + ", Port: " + connection?.Port + ", User: " + username);

            // State is reset before trying, so a failed attempt leaves the object logged out even
            // if it was logged in before.
            IsLoggedIn = false;
            LoggedInUser = null;
            PatientData = null;
            CurrentConnection = null;
            _connectedConnection = null;
            _connectedUser = null;
            _connectedPassword = null;

            try
            {
                // Entered inside the outer try, so the finally releases the lock on every exit,
                // including the early return after a successful login.
                Monitor.Enter(_locker);
                try
                {
                    // Only username/password connections are handled. Any other type throws
                    // NotSupportedException, which the outer handlers turn into an UnknownFault.
                    if (connection.ConnectionType == ConnectionType.UserPass)
                    {
                        Binding patientBinding;
                        ChannelFactory<IPatientData> ch;
                        IPatientData service;
                        _CreateUserPasswordChannel(_clientId, connection, username, password, out patientBinding, out ch, out service);

                        // When the server answers not connected, no exception is thrown. Control
                        // leaves the try, and the lines after the finally mark the session logged
                        // out.
                        if (service.Connected())
                        {
                            CurrentConnection = connection;
                            LoggedInUser = service.GetLoggedInUser();
                            PatientData = service;
                            (PatientData as ICommunicationObject).Faulted += _PatientDataFaulted;
                            // A fault of this channel later starts ReconnectAsync from
                            // _PatientDataFaulted.
                            _SendPropertyChanged("LoggedInUser");

                            _currentChannel = ch;

                            // Raised before the file-transfer proxy and ports are set up, so
                            // listeners still see IsLoggedIn as false at this point.
                            _SendPropertyChanged("LoginStatusChanged");


                            IFileStream fTransfer = _CreateUserPasswordFileTransferChannel(connection, patientBinding);
                            // A failed ping throws and fails the whole login, so FileTransfer is
                            // only assigned after the proxy has answered.
                            fTransfer.Ping();
                            FileTransfer = fTransfer;

                            int frameServerPort, channelSourcePort, channelIdentityPort, channelTargetPort;
                            service.GetSignumPorts(out frameServerPort, out channelSourcePort, out channelIdentityPort, out channelTargetPort);
                            // The server's Signum port numbers go into the static SignumPorts, so
                            // they apply process-wide.
                            SignumPorts.SetPorts(frameServerPort, channelSourcePort, channelIdentityPort, channelTargetPort);

                            IsLoggedIn = true;

                            // Kept only after every step succeeded, because ReconnectAsync reuses
                            // these values.
                            _connectedPassword = password;
                            _connectedUser = username;
                            _connectedConnection = connection;

                            return;
                        }
                    }
                    else
                    {
                        throw new NotSupportedException("The connection type is not supported.");
                    }
                }
                catch(Exception e)
                {
                    // Logged and rethrown so the outer handlers below can translate it. An
                    // exception thrown inside one outer catch is not caught by its sibling
                    // catches.
                    _logger.Error(e);
                    throw;
                }
            }
            catch (UnauthorizedAccessException)
            {
                _logger.Warn("_Login - UnauthorizedAccess");
                throw;
            }
            catch (EndpointNotFoundException)
            {
                _logger.Warn("_Login - ServerNotFound");
                // An unreachable endpoint reaches the caller as a ServerNotFoundFault.
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerNotFoundFault, null, "ServerNotFoundError", null, null));
            }
            catch (SecurityTokenValidationException)
            {
                _logger.Warn("_Login - The server is not trusted");
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerIsNotTrustedFault, "The server is not trusted", null, null, null));
            }
            catch (MessageSecurityException e)
            {
                // The server's reason arrives as a FaultException inside the
                // MessageSecurityException. Its fault code name picks the LoginFault type, and an
                // inner message mentioning security is reported as a likely clock problem.
                if (e.InnerException != null && e.InnerException is FaultException)
                {
                    FaultException innerException = e.InnerException as FaultException;
                    if (innerException.Code.Name == FaultCodes.InvalidUsernameOrPassword)
                    {
                        _logger.Warn("_Login - InvalidUserNameOrPassword");
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.InvalidUserNameOrPassword, null, "InvalidUserNameOrPassword", null, null));
                    }
                    else if (innerException.Code.Name == FaultCodes.UserHasBeenLockedOut)
                    {
                        _logger.Warn("_Login - UserHasBeenLockedOut");
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UserHasBeenLockedOutFault, "Login: The user has been locked out. Contact your system administrator.", null, null, null));
                    }
                    else if (innerException.Message.Contains("security"))
                    {
                        _logger.Error(e);
                        _logger.Error(innerException);
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UnknownFault, "Login Security Error. It is possible that the date/time of the client is incorrect!", null, null, null));
                    }

                    _logger.Warn("_Login - Unknown login error");
                    // Any other inner fault is reported as unknown, with the full exception text
                    // attached.
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UnknownFault, "Unknown login error", null, null, e.ToString()));
                }
                else if (e != null && e is MessageSecurityException && e.Message.Contains("timestamp"))
                {
                    // Reached when there is no inner FaultException and the message mentions a
                    // timestamp.
                    _logger.Error(e);
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UnknownFault, "Security Error. It is possible that the date/time of the client is incorrect! Error info: " + e.Message + " ", null, null, null));
                }
                else if (e.StackTrace.Contains("IdentityVerifier"))
                {
                    // Decided from the stack trace: a failure raised from an IdentityVerifier
                    // frame is reported as a wrong server identity.
                    _logger.Warn("_Login - Identity of Server is wrong!");
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerIdentityVeryfyingFailureFault, "Identity of Server is wrong!", null, null, null));
                }
                else
                {
                    // Every other MessageSecurityException without an inner FaultException is
                    // reported as bad credentials.
                    _logger.Warn("_Login - InvalidUserNameOrPassword");
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.InvalidUserNameOrPassword, null, "InvalidUserNameOrPassword", null, null));
                }
            }
            catch (FaultException<LoginFault>)
            {
                // LoginFaults raised inside the try pass through unchanged.
                _logger.Warn("_Login - FaultException<LoginFault>");
                throw;
            }
            catch (UriFormatException e)
            {
                _logger.Error(e);
                // A malformed LocationString ends here, because _ConnectToPatientDataUP rethrows
                // UriFormatException before its own fallback logic.
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UnknownFault, e.Message, null, null, e.ToString()));
            }
            catch (InvalidOperationException)
            {
                _logger.Warn("_Login - InvalidOperationException");
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // Everything else, including NotSupportedException and a null connection, becomes
                // an UnknownFault carrying the exception text.
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UnknownFault, "Unknown error during Login", "ErrorOccurredPleaseTryAgainOrContactAdminString", null, e.ToString()));
            }
            finally
            {
                Monitor.Exit(_locker);
            }
            // Only reached when the server answered not connected. Every other path returns or
            // throws.
            IsLoggedIn = false;
            PatientData = null;
            LoggedInUser = null;
            _SendPropertyChanged("LoginStatusChanged");
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        protected virtual void _CheckPrivileges(IPatientData service)
        {
        }

        /// <summary>
        /// Asks the server only when its version is at least 2.1.4496. Older servers, malformed
        /// version strings and any failed call all yield false.
        /// </summary>
        private bool _IsPasswordExpired(IPatientData service)
        {
            try
            {
                if (new Version(service.GetServerVersion()) >= new Version(2, 1, 4496))
                    return service.IsPasswordExpired();
            }
            catch
            {
                _logger.Error("IsPasswordExpired failed");
            }

            return false;
        }
        /// <summary>
        /// Unsubscribes first, so the same channel cannot start a second reconnect. A reconnect
        /// cancelled by Logout surfaces as OperationCanceledException and is ignored. Other errors
        /// are only logged, because an async void handler has no caller to rethrow to.
        /// </summary>
        private async void _PatientDataFaulted (object sender, EventArgs e)
        {
            try
            {
                if (PatientData is ICommunicationObject)
                    (PatientData as ICommunicationObject).Faulted -= _PatientDataFaulted;

                _logger.Error("PatientData faulted... Reconnecting");

                await ReconnectAsync();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private IFileStream _CreateUserPasswordFileTransferChannel(IConnection connection, Binding binding)
        {
            // Builds a resilient proxy for the file-transfer endpoint on the connection's host and
            // port. It uses the connection's DNS identity and passes the stored certificate
            // thumbprint in ProxyParameters.
            var factory = new BindingsFactory(connection.ConnectionScheme, true, false);

            binding = factory.CreateFileTransferBinding();

            return new FileStreamResilientProxy(
                new EndpointAddress(
                    factory.CreateFileTransferEndpointUri(connection.Port, connection.Host),
                    new DnsEndpointIdentity(connection.Identity)),
                new ProxyParameters { ServerCertificateThumbprint = connection.ServerCertificateThumbprint },
                FILESTREAM_RESILIENTPROXY_TIMEOUT_SECS);
        }

        /// <summary>
        /// Builds the patient binding for the connection's scheme and connects through
        /// _GetConnection with the username/password strategy. The binding is returned so the
        /// file-transfer channel can be made for the same connection.
        /// </summary>
        private static void _CreateUserPasswordChannel(string clientId, IConnection connection, string username, string password, out Binding binding, out ChannelFactory<IPatientData> channel, out IPatientData service)
        {
            var factory = new BindingsFactory(connection.ConnectionScheme, true, false);
            binding = factory.CreatePatientBinding();

            service = _GetConnection(
                clientId,
                connection,
                username,
                password,
                binding,
                _ConnectToPatientDataUP,
                out channel);
        }

        /// <summary>
        /// Tries the identity stored on the connection first. A null result means the helper
        /// swallowed a failure because the validator held a different DNSIdentity, so it retries
        /// with that one and, on success, saves it together with the thumbprint. If the first
        /// attempt worked but a trusted certificate with a new thumbprint was seen, only the
        /// thumbprint is saved.
        /// </summary>
        private static IPatientData _GetConnection(string clientId, IConnection connection, string username, string password, Binding custom, ConnectToPatientData connectToPatientData, out ChannelFactory<IPatientData> channel)
        {
            // One validator serves both attempts, so the second attempt sees whatever DNSIdentity
            // and thumbprint the validator holds after the first.
            var validator = new FenmerioClientCertificateValidator();
            IPatientData result = connectToPatientData(clientId, connection, username, password, custom, validator, connection.Identity, out channel);

            if (result == null)
            {
                result = connectToPatientData(clientId, connection, username, password, custom, validator, validator.DNSIdentity, out channel);
                if (result != null)
                {
                    // the dns identity is the right one, use it the next time we connect
                    connection.Identity = validator.DNSIdentity;
                    connection.ServerCertificateThumbprint = validator.ServerCertificateThumbprint;
                    _SaveConnection(connection);
                }
            }
            else if (connection.ServerCertificateThumbprint != validator.ServerCertificateThumbprint &&
                    validator.Trusted)
            {// The certificate has been updated - update thumbprint of connection!
                connection.ServerCertificateThumbprint = validator.ServerCertificateThumbprint;
                _SaveConnection(connection);
            }

            return result;
        }

        /// <summary>
        /// Loads the saved connections afresh, copies identity and thumbprint onto the entry with
        /// the same ConnectionId, and saves it. If no entry matches, nothing is written.
        /// </summary>
        private static void _SaveConnection(IConnection connection)
        {
            /* This method is used to update the connection identity and certificate thumbprint*/
            var cvmUpdateConnection = new ConnectionsViewModel(false);
            IConnection con = cvmUpdateConnection.Connections.FirstOrDefault(c => c.ConnectionId == connection.ConnectionId);
            if (con != null)
            {
                con.Identity = connection.Identity;
                con.ServerCertificateThumbprint = connection.ServerCertificateThumbprint;
                cvmUpdateConnection.ListSelectedConnection = con as ConnectionV1;
                cvmUpdateConnection.ExecuteSave();
            }
        }

        /// <summary>
        /// Sets up a username/password channel with the shared custom certificate validator and
        /// sends ClientId and ClientVersion headers on a first Connected call. It returns the proxy
        /// either way, but hands back the factory only when that call returns true.
        /// </summary>
        private static IPatientData _ConnectToPatientDataUP(string clientId, IConnection connection, string username, string password, Binding custom, FenmerioClientCertificateValidator validator, string dnsIdentity, out ChannelFactory<IPatientData> ch)
        {
            ch = null;
            try
            {
                EndpointAddress address = new EndpointAddress(
                    new Uri(connection.LocationString),
                    new DnsEndpointIdentity(dnsIdentity));
                var channelFactory = new ChannelFactory<IPatientData>(custom, address);
                channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = validator;
                channelFactory.Credentials.UserName.UserName = username;
                channelFactory.Credentials.UserName.Password = password;

                // This callback is process-wide in ServicePointManager. Transport certificates
                // with policy errors pass only if they come from this login's server and the same
                // validator accepts them; requests to other servers get the decision of the
                // callbacks registered before this one.
                if (_sslValidationCallback != null)
                    ServicePointManager.ServerCertificateValidationCallback -= _sslValidationCallback;
                // Read after removing the old callback, so the chain keeps other registrations but
                // not a previous login's.
                RemoteCertificateValidationCallback prev = ServicePointManager.ServerCertificateValidationCallback;
                _sslValidationCallback = delegate (object SecurityMode, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
                {
                    // No policy errors: the certificate is accepted for any host without
                    // consulting the validator.
                    if (sslerror == SslPolicyErrors.None)
                        return true;
                    // Requests that are not HttpWebRequest, or that go to another host, are
                    // decided by the earlier callbacks alone, and rejected when there are none.
                    if (!(SecurityMode is HttpWebRequest request) || !string.Equals(request.RequestUri.Host, address.Uri.Host, StringComparison.OrdinalIgnoreCase))
                        return prev != null && prev(SecurityMode, cert, chain, sslerror);
                    if (cert == null)
                        return false;
                    try
                    {
                        // Validate signals rejection by throwing, which maps to false.
                        validator.Validate(new X509Certificate2(cert));
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                };
                ServicePointManager.ServerCertificateValidationCallback += _sslValidationCallback;

                foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
                {
                    // Raises the serializer's object-graph item limit on every operation of the
                    // contract.
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph = int.MaxValue - 1;
                }
                IPatientData result = channelFactory.CreateChannel(address);

                // Headers added in this scope go only on calls made while it is open, which here
                // means the Connected call.
                using (new OperationContextScope(result as IContextChannel))
                {
                    MessageHeader header = MessageHeader.CreateHeader("ClientId", "http://client-headers.example", clientId);
                    _logger.DebugFormat("Using client id header {0}", header);
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);


                    header = MessageHeader.CreateHeader("ClientVersion", "http://ieeg.fenmerio.com", Tools.BuildNumber);
                    _logger.Debug(String.Format("Using client version header {0}", header));
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    // A false answer still returns the proxy, but with ch left null.
                    if (result.Connected())
                    {
                        ch = channelFactory;
                    }
                }

                return result;
            }
            catch(Exception ex)
            {
                // Malformed addresses always propagate, and _Login turns them into an
                // UnknownFault.
                if (ex is UriFormatException) throw;
                // Propagates when the validator saw no error and the identity tried matches its
                // DNSIdentity, since such a failure has nothing to do with identity.
                if (validator.IsError == false && validator.DNSIdentity == dnsIdentity)
                {
                    throw;
                }
                else if (validator.IsError)
                {
                    // On a validator error, the inner exception is thrown when present, otherwise
                    // the original one.
                    if (ex.InnerException != null)
                        throw ex.InnerException;

                    throw;
                }
            }

            // Reached only when the validator had no error but holds a different DNSIdentity. The
            // null tells _GetConnection to retry with that identity.
            return null;
        }
        /// <summary>
        /// Variant without credentials or custom certificate validation, using an SPN identity. It
        /// follows the same rethrow-or-null rule, except that UriFormatException has no separate
        /// case.
        /// </summary>
        private static IPatientData _ConnectToPatientDataWindows(IConnection connection, string username, string password, Binding binding, FenmerioClientCertificateValidator validator, string dnsIdentity, out ChannelFactory<IPatientData> ch)
        {
            ch = null;
            try
            {
                EndpointAddress address = new EndpointAddress(
                    new Uri(connection.LocationString),
                    new SpnEndpointIdentity(dnsIdentity));
                var channelFactory = new ChannelFactory<IPatientData>(binding, address);
                foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
                {
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph = int.MaxValue - 1;
                }
                IPatientData result = channelFactory.CreateChannel(address);
                if (result.Connected())
                {
                    ch = channelFactory;
                }

                return result;
            }
            catch (Exception)
            {
                if (validator.IsError == false && validator.DNSIdentity == dnsIdentity)
                {
                    throw;
                }
                else if (validator.IsError)
                {
                    throw;
                }
            }

            return null;
        }

        #region Default implementation of INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the calling thread, which is a thread-pool thread for the
        /// timer and reconnect paths.
        /// </summary>
        protected void _SendPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        private User _loggedInUser;
        /// <summary>
        /// Set from the server at login and cleared by Logout and by failed logins. Reconnects
        /// leave it as it was.
        /// </summary>
        public User LoggedInUser
        {
            get { return _loggedInUser; }
            protected set
            {
                if (_loggedInUser == value) return;
                _loggedInUser = value;
                _SendPropertyChanged("LoggedInUser");
            }
        }
        private bool _isLoggedIn;
        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            protected set
            {
                if (_isLoggedIn == value) return;
                _isLoggedIn = value;
                _SendPropertyChanged("IsLoggedIn");
            }
        }

        private bool _isReconnecting;
        /// <summary>
        /// Raises its change event on every set, even when the value is unchanged.
        /// </summary>
        public virtual bool IsReconnecting
        {
            get { return _isReconnecting; }
            protected set
            {
                _isReconnecting = value;
                _SendPropertyChanged("IsReconnecting");
            }
        }
        /// <summary>
        /// Result of the latest reconnect run. It is reset to false when a run starts and set to
        /// true only after both channels are up.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Created per run, then disposed and cleared in that run's finally. Logout cancels it to
        /// stop the retry loop.
        /// </summary>
        private CancellationTokenSource _reconnectCancellationTokenSource;

        /// <summary>
        /// Raised under _locker at the end of every reconnect run, whether it succeeded, failed or
        /// was cancelled. Callers that joined a running reconnect complete from it, and Logout
        /// clears all handlers.
        /// </summary>
        public event Action ReconnectEnded;
        /// <summary>
        /// Returns false at once when logged out. While a run is active, it does not start a second
        /// one; instead it returns a task that completes with that run's _isConnected when
        /// ReconnectEnded fires.
        /// </summary>
        public virtual Task<bool> ReconnectAsync()
        {
            CancellationToken cancellationToken;
            lock (_locker)
            {
                if (IsReconnecting)
                {
                    var tcs = new TaskCompletionSource<bool>();
                    Action handler = () => tcs.SetResult(_isConnected);
                    ReconnectEnded += handler;
                    // Removes the handler once the task completes, so it serves only this run.
                    tcs.Task.ContinueWith(t => ReconnectEnded -= handler);
                    return tcs.Task;
                }
                else if (IsLoggedIn == false)
                    return Task.FromResult(false);

                _isConnected = false;
                IsReconnecting = true;
                // Reuses a leftover source only if one exists; normally the previous run's finally
                // has already nulled it.
                var cts = _reconnectCancellationTokenSource = _reconnectCancellationTokenSource ?? new CancellationTokenSource();
                cancellationToken = cts.Token;
            }

            return Task.Run(async () =>
                {
                    try
                    {
                        _logger.Info("Reconnecting");
                        // Drops the faulted channels first. The fields still point at them until
                        // the new objects are assigned after the loop.
                        _CloseCommObjects();

                        Binding binding = null;
                        ChannelFactory<IPatientData> channel = null;
                        IPatientData service = null;
                        IFileStream fTransfer = null;
                        PatientData = null;

                        bool connected = false;
                        while (!connected)
                        {
                            // Each pass waits 5 seconds before the attempt and 5 more after a
                            // failed one, so retries come about every 10 seconds plus the attempt
                            // time. Cancelling during a wait throws OperationCanceledException.
                            await Task.Delay(5000, cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();

                            try
                            {
                                // Holds the lock for the whole attempt, so Logout cannot clear the
                                // stored credentials midway.
                                lock (_locker)
                                {
                                    _CreateUserPasswordChannel(
                                        _clientId,
                                        _connectedConnection,
                                        _connectedUser,
                                        _connectedPassword,
                                        out binding,
                                        out channel,
                                        out service);
                                    connected = service.Connected();
                                    // Set on every attempt that reached the server, whether or not
                                    // Connected returned true.
                                    IsLoggedIn = true;
                                    if (connected)
                                    {
                                        fTransfer = _CreateUserPasswordFileTransferChannel(_connectedConnection, binding);
                                        fTransfer.Ping();
                                        // Breaking here skips the trailing delay.
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.Error("Failed to reconnect. Retrying...", e);
                                // Partly built objects from this attempt are closed with a short
                                // timeout before the next try. Null ones are skipped.
                                var timeout = TimeSpan.FromSeconds(2);
                                _CloseCommunicationObject(service as ICommunicationObject, timeout);
                                _CloseCommunicationObject(channel, timeout);
                                _CloseCommunicationObject(fTransfer as ICommunicationObject, timeout);
                                connected = false;
                            }

                            await Task.Delay(5000, cancellationToken);
                        }

                        // The new objects are assigned only after the loop, so PatientData stays
                        // null throughout the retries.
                        _currentChannel = channel;

                        FileTransfer = fTransfer;

                        PatientData = service;
                        (PatientData as ICommunicationObject).Faulted += _PatientDataFaulted;
                        _currentChannel = channel;
                        _isConnected = true;
                        // Tells listeners that fresh PatientData and FileTransfer are in place.
                        _SendPropertyChanged("Reconnected");
                        
                    }
                    catch (OperationCanceledException) { throw; }
                    catch(Exception e)
                    {
                        // Any other failure after the loop ends this run with false. The retry
                        // loop is not re-entered.
                        _logger.Error("Failed to reconnect", e);
                        // Closes the objects assigned so far, each with the 10 second timeout.
                        _CloseCommObjects();
                    }
                    finally
                    {
                        // Runs for success, failure and cancellation alike, so IsReconnecting
                        // always returns to false and waiters are released.
                        lock (_locker)
                        {
                            if (_reconnectCancellationTokenSource != null)
                            {
                                _reconnectCancellationTokenSource.Dispose();
                                _reconnectCancellationTokenSource = null;
                            }

                            IsReconnecting = false;
                            if (ReconnectEnded != null)
                                ReconnectEnded();
                        }
                    }

                    // Not reached on cancellation; the rethrown exception leaves the task
                    // cancelled instead.
                    return _isConnected;

                });
        }

        /// <summary>
        /// Builds a fresh four-element array on each read. Entries are null for unset fields or for
        /// objects that are not communication objects.
        /// </summary>
        public IEnumerable<ICommunicationObject> _CommObjects
        {
            get
            {
                return new ICommunicationObject[]
                {
                    PatientData as ICommunicationObject,
                    FileTransfer as ICommunicationObject,
                    _currentChannel as ICommunicationObject,
                    _fileTransferChannel as ICommunicationObject,
                };
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoginState));
    }
}
