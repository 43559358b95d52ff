/*
 * Keeps one client logged in to the patient server over WCF and rebuilds the connection when it
 * fails. Login checks the server's minimum client version, opens a username/password channel
 * guarded by a custom certificate validator, checks compatibility and opens a file-transfer proxy,
 * then keeps the connection and credentials. When the patient proxy raises Faulted, ReconnectAsync
 * reuses those saved values in a background retry loop until it succeeds or is cancelled. Logout
 * cancels and waits for any running reconnect before it logs out and closes the channels. All
 * shared state changes under _locker, and PropertyChanged also carries event names such as
 * "LoginStatusChanged" and "Reconnected".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Logics;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper;
using ralvaTra.Signum.LittleHelper.Proxies;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Timer = System.Timers.Timer;


namespace ralvaTra.Patient.Client.Logics
{
    /// <summary>
    /// Keeps track of logged in state.
    /// </summary>
    public class LoginState : INotifyPropertyChanged
    {
        /// <summary>
        /// TimeOut when sending and receiving files
        /// </summary>
        private const int FILESTREAM_RESILIENTPROXY_TIMEOUT_SECS = 15;

        #region Private members

        private ChannelFactory<IPatientData> _currentChannel;
        /// <summary>
        /// Static, so it is shared by every instance: it holds the last callback this class added
        /// to ServicePointManager, so the next connect can subtract it before adding its own.
        /// </summary>
        private static RemoteCertificateValidationCallback _sslValidationCallback;
        private ChannelFactory<IFileStream> _fileTransferChannel;

        /// <summary>
        /// These three are set only after a login fully succeeds. ReconnectAsync reads them to
        /// rebuild the channels, and Logout clears them.
        /// </summary>
        private string _connectedUser;
        private string _connectedPassword;
        private IConnection _connectedConnection;

        private static ILog _logger = LogManager.GetLogger(typeof(LoginState));

        /// <summary>
        /// When a derived class sets this, changes to IsLoggedIn are stored without raising
        /// PropertyChanged.
        /// </summary>
        protected bool _suppressIsLoggedInPropertyChanged;
        protected string _clientId;

        private IConnection _currentConnection;
        /// <summary>
        /// Exists only while a reconnect runs. ReconnectAsync creates it, its finally disposes it
        /// and sets it to null, and Logout uses it to cancel the retry loop.
        /// </summary>
        private CancellationTokenSource _reconnectCancellationTokenSource;
        /// <summary>
        /// Result of the latest reconnect. Callers that join a running reconnect get this value
        /// when ReconnectEnded fires.
        /// </summary>
        private bool _isConnected;
        #endregion

        #region Public properties

        private Timer _pingTimer;

        private IPatientData _service;

        public IPatientData PatientData
        {
            get { return _service; }
            set
            {
                // A reference equality check, so setting the same proxy again raises no
                // notification.
                if (_service == value) return;
                _service = value;
                _SendPropertyChanged("PatientData");
            }
        }

        private IFileStream _fileTransfer;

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

        #endregion

        public LoginState(string clientId)
        {
            _clientId = clientId;
            IsLoggedIn = false;
            LoggedInUser = null;
            // The timer is enabled at once, so every 60000 ms (one minute) Elapsed runs
            // _PingServer on a thread-pool thread, for the whole life of the instance.
            _pingTimer = new Timer(60000)
            {
                AutoReset = true,
                Enabled = true
            };
            _pingTimer.Elapsed += _PingServer;

        }

        private void _PingServer(object sender, ElapsedEventArgs e)
        {
            // Both values are copied to locals so the check and the call use the same proxy even
            // if Logout clears PatientData on another thread in between. A ping on a closed proxy
            // just throws and is logged.
            bool isLoggedIn = IsLoggedIn;
            IPatientData patientData = PatientData;
            if (!isLoggedIn || patientData == null) return;
            try
            {
                patientData.Ping();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to ping server", ex);
            }
        }

        /// <summary>
        /// Guards login, logout and reconnect state changes. Logout takes it only after any
        /// reconnect has been waited out, because the reconnect's finally block also needs it.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Logs out of the patient server.
        /// </summary>
        public virtual void Logout()
        {
            // This must run before taking _locker. The wait inside it ends only when the
            // reconnect's finally block, which takes _locker itself, raises ReconnectEnded.
            // Holding the lock here would deadlock.
            bool connected = _CancelAndAwaitReconnect();

            lock (_locker)
            {
                // A false result means a running reconnect was cancelled or did not succeed, so
                // there is no working channel to send Logout over.
                if (connected) // Not if cancelled
                {
                    try
                    {
                        if (PatientData != null) PatientData.Logout();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error logging out of patient server", ex);
                    }
                }

                // Not awaited. The helper snapshots the current comm objects before the fields
                // below are nulled, so the background close still sees the old proxies and
                // channels.
                _CloseCommObjectsAsync();

                IsLoggedIn = false;
                LoggedInUser = null;
                PatientData = null;
                FileTransfer = null;
                // Setting the event to null drops every subscriber, including handlers added by
                // callers waiting in ReconnectAsync.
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
        /// Returns true when no reconnect is running. Otherwise ReconnectAsync sees IsReconnecting
        /// and returns a task that completes with _isConnected when the running loop ends. The
        /// token is cancelled after that task is taken, so the loop stops and the result is false
        /// unless it had already reconnected.
        /// </summary>
        private bool _CancelAndAwaitReconnect()
        {
            bool wasReconnectCancelled = true;
            Task<bool> task = null;
            lock (_locker)
            {
                if (IsReconnecting && _reconnectCancellationTokenSource != null)
                {
                    task = ReconnectAsync(); // Wait for reconnect to stop
                    _reconnectCancellationTokenSource.Cancel();
                }
            }
            if (task != null)
            {
                task.Wait();
                wasReconnectCancelled = task.Result;
            }
            return wasReconnectCancelled;
        }

        private Task _CloseCommObjectsAsync()
        {
            // The snapshot is taken on the caller's thread, before the caller clears the fields.
            IEnumerable<ICommunicationObject> commObjects = _CommObjects;
            return Task.Run(delegate
            {
                try
                {
                    _CloseCommObjects(commObjects);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });
        }

        private void _CloseCommObjects(IEnumerable<ICommunicationObject> commObjects = null)
        {
            var timeout = TimeSpan.FromSeconds(10);
            // A null argument means the current _CommObjects are closed.
            foreach (ICommunicationObject commObj in commObjects ?? _CommObjects)
            {
                _CloseCommunicationObject(commObj, timeout);
            }
        }

        private static void _CloseCommunicationObject(ICommunicationObject commObj, TimeSpan timeout)
        {
            if (commObj == null) return;
            try
            {
                // A graceful close waits at most the given timeout. If it throws, Abort tears the
                // object down at once so it is not left open or faulted.
                commObj.Close(timeout);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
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
        public Guid? ServerId
        {
            get
            {
                // When logged out, the cached id is reset and null is returned. While logged in,
                // the id is fetched once through _GetServerId and cached until the next read made
                // while logged out.
                if (!IsLoggedIn) return _serverId = null;
                if (_serverId != null) return _serverId;
                return _serverId ?? (_serverId = _GetServerId());
            }
        }

        /// <summary>
        /// Virtual so a derived class can supply the id without a server call. The base version
        /// needs PatientData to be set.
        /// </summary>
        protected virtual Guid _GetServerId()
        {
            return PatientData.GetServerInfo().ServerId;
        }

        /// <summary>
        /// Login to signum.
        /// </summary>
        /// <param name="connection">Chosen connection</param>
        /// <param name="username">Chosen username</param>
        /// <param name="password">Chosen password</param>
        public virtual void Login(IConnection connection, string username, string password)
        {
            _Login(connection, username, password);
        }

        protected void _Login(IConnection connection, string username, string password)
        {
            // Earlier state is cleared before _locker is taken, so observers see a logged-out
            // state for the whole attempt.
            IsLoggedIn = false;
            LoggedInUser = null;
            PatientData = null;
            CurrentConnection = null;
            _connectedConnection = null;
            _connectedUser = null;
            _connectedPassword = null;
            try
            {
                Monitor.Enter(_locker);

                #region Check version requirement from CompanyInfo

                //If it is a web service... Get Company info from the web service... 
                try
                {
                    CompanyInfoHelper cmi = new CompanyInfoHelper();
                    // The minimum version is asked for by host name before any patient channel is
                    // opened. Tools.BuildNumber must parse as a System.Version.
                    var minRequiredVersion = cmi.GetMinimumRequiredVersion(connection.Host);
                    var myVersion = new Version(Tools.BuildNumber);
                    
                    //Check the minimum required version ... 
                    if (myVersion.Major < minRequiredVersion.Major || (myVersion.Major == minRequiredVersion.Major && myVersion.Minor < minRequiredVersion.Minor) || (myVersion.Major == minRequiredVersion.Major && myVersion.Minor == minRequiredVersion.Minor && myVersion.Build < minRequiredVersion.Build) )
                    {
                        // Only the inner catch for ServerVersionNotAvailableException is nearby,
                        // so this fault reaches the outer catch (FaultException<LoginFault>) and
                        // is rethrown unchanged.
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.NeedClientUpgrade, null, "ClientNeedsAnUpdateError", minRequiredVersion.ToString()));

                    }

                }
                catch (ServerVersionNotAvailableException)
                {
                    //Server not up to date with versioning system, ignore this test
                }

                #endregion

                IPatientData service;
                ChannelFactory<IPatientData> channel;
                try
                {
                    // Only username/password connections are handled. Any other type throws
                    // NotSupportedException, which is logged below and then wrapped as an Unknown
                    // fault by the outer general catch.
                    if (connection.ConnectionType == ConnectionType.UsernamePassword)
                    {
                        Binding binding;

                        _CreateUserPasswordChannel(_clientId, connection, username, password, out binding, out channel, out service);
                        if (service.Connected())
                        {
                            _CheckCompatibility(service);

                            CurrentConnection = connection;
                            LoggedInUser = service.GetLoggedInUser();
                            // The Faulted subscription is what starts automatic reconnection for
                            // this proxy.
                            PatientData = service;
                            ((ICommunicationObject)PatientData).Faulted += _PatientDataFaulted;
                            _SendPropertyChanged("LoggedInUser");
                            _currentChannel = channel;
                            _SendPropertyChanged("LoginStatusChanged");

                            // The file-transfer proxy must answer a ping before the login counts.
                            // IsLoggedIn and the saved credentials are set only after that, and
                            // ReconnectAsync refuses to start while IsLoggedIn is false.
                            IFileStream fileTransfer = _CreateUserPasswordFileTransferChannel(connection, binding);
                            fileTransfer.Ping();
                            FileTransfer = fileTransfer;

                            IsLoggedIn = true;
                            _connectedPassword = password;
                            _connectedUser = username;
                            _connectedConnection = connection;
                            return;
                        }

                    }
                    else
                        throw new NotSupportedException();

                }
                catch (ClientIncompatibleException ex)
                {
                    // Maps an incompatibility found by _CheckCompatibility to a fault that carries
                    // the server's version.
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ClientIncompatible, null, ex.Message, ex.ServerVersion));
                }
                catch (Exception ex)
                {
                    // Everything else is logged and rethrown unchanged, so the outer catches below
                    // can map it to a LoginFault type.
                    _logger.Error(ex);
                    throw;
                }
            }
            catch (EndpointNotFoundException)
            {
                // The outer catches turn WCF and security exceptions into
                // FaultException<LoginFault>, so callers deal with a single exception type.
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerNotFound, null, "ServerNotFoundError", null));
            }
            catch (System.IdentityModel.Tokens.SecurityTokenValidationException) // The identity of the remote certificate is untrusted
            {
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerNotTrusted, 
                                                                    "The server is not trusted"));
            }

            catch (MessageSecurityException exception) // Http request is unauthorized with client authentication scheme 'Negotiate'
            {
                // When the server sent a fault, its code name decides between bad credentials and
                // a locked-out user. A message that mentions "security" is taken as a clock
                // problem, and any other fault becomes Unknown with the full exception text.
                if (exception.InnerException != null && exception.InnerException is FaultException)
                {
                    // Text user name or password are wrong ... 
                    var fault = exception.InnerException as FaultException;
                    if(fault.Code.Name == FaultCodes.InvalidUsernameOrPassword)
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.InvalidUserNameOrPassword,null,"InvalidUserNameOrPassword"));
                    if (fault.Code.Name == FaultCodes.UserHasBeenLockedOut)
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UserLockedOut, "The user has been locked out. Contact your system administrator."));
                    if (fault.Message.Contains("security"))
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.Unknown, "Security Error. It is possible that the date/time of the client is incorrect!"));
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.Unknown, "Unknown error", null, null, exception.ToString()));
                }
                if (exception != null && exception != null && exception.Message.Contains("timestamp"))
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.Unknown, "Security Error. It is possible that the date/time of the client is incorrect!"));

                // With no inner fault, the exception text is checked in turn for a timestamp
                // problem and then for an identity check failure. Anything left is reported as bad
                // credentials.
                if (exception.StackTrace.Contains("IdentityVerifier"))
                    throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerIdentityWrong ,
                                                                    "Identity of Server is wrong!"));

                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.InvalidUserNameOrPassword, null, "InvalidUserNameOrPassword"));

            }
            catch (FaultException<LoginFault>)
            {
                // Keeps faults that are already mapped, such as NeedClientUpgrade, from being
                // wrapped again by the general catch below.
                throw;
            }
            catch (UriFormatException ex)
            {
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.Unknown, ex.Message, null, null, ex.ToString()));
            }
            catch (Exception ex)
            {
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.Unknown, null, "ErrorOccurredPleaseTryAgainOrContactAdminString", null, ex.ToString()));
            }
            finally
            {
                // The lock taken by Monitor.Enter above is always released, whichever way the
                // attempt ends.
                Monitor.Exit(_locker);
            }
            // Reached only when Connected() returned false without throwing. The attempt then ends
            // quietly in the logged-out state instead of with a fault.
            IsLoggedIn = false;
            PatientData = null;
            LoggedInUser = null;
            _SendPropertyChanged("LoginStatusChanged");
        }

        /// <summary>
        /// An async void event handler, so every exception is caught here; a caller could not
        /// observe one that escaped. Cancellation from Logout is expected and ignored.
        /// </summary>
        private async void _PatientDataFaulted(object sender, EventArgs e)
        {
            try
            {
                // Unsubscribing first stops the faulted proxy from starting a second reconnect.
                // ReconnectAsync subscribes the new proxy when it succeeds.
                if (PatientData is ICommunicationObject)
                    ((ICommunicationObject)PatientData).Faulted -= _PatientDataFaulted;

                _logger.Error("PatientData faulted... Reconnecting");
                await ReconnectAsync();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected virtual void _CheckCompatibility(IPatientData service)
        {
            // The server decides compatibility from the client's build-number string. The
            // exception carries the server version so Login can report it.
            if (!service.IsCompatible(Tools.BuildNumber))
            {
                throw new ClientIncompatibleException(@"IncompatibleClientVersionString", service.GetServerVersion());
            }
        }

        /// <summary>
        /// Builds the file-transfer binding and endpoint from the connection's scheme, host and
        /// port. It uses connection.Identity and the thumbprint, which _GetConnection may just have
        /// updated, and the proxy gets the fixed 15-second timeout.
        /// </summary>
        private IFileStream _CreateUserPasswordFileTransferChannel(IConnection connection, Binding binding)
        {
            var proxies = new BindingsFactory(connection.ConnectionScheme, true);
            binding = proxies.CreateFileTransferBinding();
            Uri location = proxies.CreateFileTransferEndpointUri(connection.Port, connection.Host);
            var endpointAddress = new EndpointAddress(location, new DnsEndpointIdentity(connection.Identity)); 

           var fileStreamResilientProxy = new FileStreamResilientProxy(endpointAddress, new ProxyParameters()
                {
                    ServerCertificateThumbprint = connection.ServerCertificateThumbprint
                },                                                                      FILESTREAM_RESILIENTPROXY_TIMEOUT_SECS);
            return fileStreamResilientProxy;
        }

        /// <summary>
        /// The patient binding is handed back to the caller through the out parameter, and the
        /// channel is opened through _GetConnection with the username/password connect routine.
        /// </summary>
        private static void _CreateUserPasswordChannel(string clientId, IConnection connection, string username, string password, out Binding binding, out ChannelFactory<IPatientData> channel, out IPatientData service)
        {
            var proxies = new BindingsFactory(connection.ConnectionScheme, true);     
            binding = proxies.CreatePatientBinding();
            service = _GetConnection(clientId, connection, username, password, binding,                                                    _ConnectToPatientDataUP, out channel);
        }

        /// <summary>
        /// Makes at most two connect attempts. The first uses the saved identity. A null result
        /// means it may be retried, so the second uses the DNS identity the validator read from the
        /// server's certificate, and on success that identity and thumbprint are saved. When the
        /// first attempt succeeds but the validator trusted a different thumbprint, only the
        /// thumbprint is updated and saved.
        /// </summary>
        private static IPatientData _GetConnection(string clientId, IConnection connection, string username, string password, Binding custom,                                                   ConnectToPatientData connectToPatientData, out ChannelFactory<IPatientData> channel)
        {
            var validator = new FenmerioClientCertificateValidator();

            var service = connectToPatientData(clientId, connection, username, password, custom, validator, connection.Identity, out channel);
            if (service == null)
            {
                service = connectToPatientData(clientId, connection, username, password,  custom, validator, validator.DNSIdentity, out channel);
                if (service != null)
                {
                    // works
                    connection.Identity = validator.DNSIdentity;
                    connection.ServerCertificateThumbprint = validator.ServerCertificateThumbprint;
                    _SaveConnection(connection);
                }
            }
            else if (connection.ServerCertificateThumbprint != validator.ServerCertificateThumbprint && validator.Trusted)
            {
                connection.ServerCertificateThumbprint = validator.ServerCertificateThumbprint;
                _SaveConnection(connection);
            }
            return service;
        }

        private static void _SaveConnection(IConnection connection)
        {
            // Loads the saved connections into a new view model and updates the entry with the
            // same ConnectionId. Nothing is saved when no entry matches.
            ConnectionsViewModel idata = new ConnectionsViewModel();

            var c = idata.Connections.FirstOrDefault(cn => cn.ConnectionId == connection.ConnectionId);
            if (c != null)
            {
                c.Identity = connection.Identity;
                c.ServerCertificateThumbprint = connection.ServerCertificateThumbprint;
                ConnectionsViewModel.ConnectionV1 cv = new ConnectionsViewModel.ConnectionV1();
                idata.ListSelectedConnection = c as ConnectionsViewModel.ConnectionV1;
                idata.ExecuteSave();
            }
        }

        /// <summary>
        /// Returns the proxy even when Connected() is false, but sets ch only when it is true.
        /// Returning null tells _GetConnection that a retry with another identity may help.
        /// </summary>
        private static IPatientData _ConnectToPatientDataUP(string clientId, IConnection connection, string username, string password, Binding custom, FenmerioClientCertificateValidator validator, string dnsIdentity, out ChannelFactory<IPatientData> ch)
        {
            ch = null;
            try
            {
                string location = connection.LocationString;

                var endpointAddress = new EndpointAddress(new Uri(location), new DnsEndpointIdentity(dnsIdentity));
                          var channel = new ChannelFactory<IPatientData>(custom, endpointAddress);

                // Message-level service certificates are checked by the given validator instead of
                // the standard chain check. The validator also records the identity and thumbprint
                // that _GetConnection reads afterward.
                channel.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                channel.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = validator;
                
                channel.Credentials.UserName.UserName = username;
                channel.Credentials.UserName.Password = password;;

                // The callback added by the previous connect is taken out, so callbacks do not pile up.
                RemoteCertificateValidationCallback prev = ServicePointManager.ServerCertificateValidationCallback - _sslValidationCallback;
                RemoteCertificateValidationCallback callback = delegate(object SecurityMode, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslerror)
                {
                    // Only HttpWebRequest calls to this endpoint's host, compared without case,
                    // are judged by the validator. It is given the chain's first element, the
                    // server's own certificate, and any exception there counts as untrusted.
                    if (!(SecurityMode is HttpWebRequest request) || !string.Equals(request.RequestUri.Host, endpointAddress.Uri.Host, StringComparison.OrdinalIgnoreCase))
                        return prev != null ? prev(SecurityMode, cert, chain, sslerror) : sslerror == System.Net.Security.SslPolicyErrors.None;
                    try
                    {
                        return validator.IsCertificateTrusted(chain.ChainElements[0].Certificate);
                    }
                    catch
                    {
                        return false;
                    }
                };
                // ServicePointManager is process-wide, so this callback covers every HTTPS request
                // in the process. For a multicast delegate with a return value, the caller gets
                // the last delegate's result, so this validator decides: for this login's server
                // by the validator, for other servers as the earlier callbacks (or, with none, the
                // standard check) decide.
                ServicePointManager.ServerCertificateValidationCallback = prev + callback;
                // Remembered so the next connect, from any instance, can remove this callback
                // again.
                _sslValidationCallback = callback;

                // Each operation's serializer behavior is raised to Int32.MaxValue - 1 items, so
                // large result graphs are not rejected on deserialization.
                foreach (OperationDescription op in channel.Endpoint.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior =
                        op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue - 1;
                }

                var service = channel.CreateChannel(endpointAddress);

                // Headers added inside an OperationContextScope go on calls made on that channel
                // within the scope, so the Connected() check carries the ClientId header.
                using (var scope = new OperationContextScope((IContextChannel) service))
                {
                    var messageHeader = MessageHeader.CreateHeader("ClientId", "http://ieeg.example", clientId);
                    _logger.DebugFormat("Using client id header {0}", messageHeader);
                    OperationContext.Current.OutgoingMessageHeaders.Add(messageHeader);
                
                    if (service.Connected())
                        ch = channel;
                }
                return service;
            }
            catch (Exception ex)
            {
                if (ex is UriFormatException)
                    throw;

                // An error is rethrown when a retry would change nothing: the validator saw no
                // error and already reports the identity just used. When the validator did report
                // an error, the inner exception is thrown when there is one, so the caller sees
                // the underlying cause.
                if (!validator.IsError && validator.DNSIdentity == dnsIdentity)
                    throw;
                    
                if (validator.IsError)
                {
                    if (ex.InnerException != null)
                        throw ex.InnerException;
                    throw;
                }
                // Retry
            }
            return null;
        }

        private static IPatientData _ConnectToPatientDataWindows(IConnection connection, string username, string password, Binding binding, FenmerioClientCertificateValidator validator, string dnsIdentity, out ChannelFactory<IPatientData> ch)
        {
            ch = null;
            try
            {
                string location =connection.LocationString;

                var endpointAddress = new EndpointAddress(new Uri(location), new SpnEndpointIdentity(dnsIdentity));
                var channel = new ChannelFactory<IPatientData>(binding, endpointAddress);

                foreach (OperationDescription op in channel.Endpoint.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior =
                        op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue - 1;
                }

                var service = channel.CreateChannel(endpointAddress);
                if (service.Connected())
                    ch = channel;

                return service;
            }
            catch (Exception)
            {
                if (!validator.IsError && validator.DNSIdentity == dnsIdentity)
                    throw;
                if (validator.IsError)
                    throw;
                // Retry
            }
            return null;
        }

        /// <summary>
        /// The signature _GetConnection calls for each attempt. _ConnectToPatientDataUP matches it.
        /// </summary>
        private delegate IPatientData ConnectToPatientData(string clientId, IConnection connection, string username, string password, Binding custom,    FenmerioClientCertificateValidator validator, string dnsIdentity, out ChannelFactory<IPatientData> channel);

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Also used for names that are not properties, such as "LoginStatusChanged" and
        /// "Reconnected", so listeners must switch on the name.
        /// </summary>
        protected void _SendPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private User _loggedInUser;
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
            // Like the other setters, it raises nothing when the value does not change.
            // Notification also depends on _suppressIsLoggedInPropertyChanged.
            protected set
            {
                if (_isLoggedIn == value) return;
                _isLoggedIn = value;
                if (!_suppressIsLoggedInPropertyChanged)
                    _SendPropertyChanged("IsLoggedIn");
            }
        }

        #endregion

        private bool _isReconnecting;
        public virtual bool IsReconnecting
        {
            get { return _isReconnecting; }
            // Unlike the other setters, this raises a notification on every set, even when the
            // value is unchanged.
            protected set
            {
                _isReconnecting = value;
                _SendPropertyChanged("IsReconnecting");
            }
        }

        /// <summary>
        /// Raised from the reconnect's finally block while _locker is held, once for each reconnect
        /// run, whether it succeeded, failed or was cancelled.
        /// </summary>
        public event Action ReconnectEnded;

        public virtual Task<bool> ReconnectAsync()
        {
            CancellationToken cancellationToken;
            lock (_locker)
            {
                // A second caller joins the running reconnect instead of starting another one. Its
                // task completes with that run's _isConnected when ReconnectEnded fires, and a
                // continuation then removes the handler.
                if (IsReconnecting)
                {
                    var tcs = new TaskCompletionSource<bool>();
                    Action handler = delegate { tcs.SetResult(_isConnected); };
                    ReconnectEnded += handler;
                    tcs.Task.ContinueWith(t => ReconnectEnded -= handler);
                    return tcs.Task;
                }
                // With no completed login there are no saved credentials to reconnect with, so
                // false is returned at once.
                if (!IsLoggedIn) return Task.FromResult(false);
                _isConnected = false;
                IsReconnecting = true;
                // An existing source is reused, so a Cancel already requested on it also stops
                // this run.
                _reconnectCancellationTokenSource = _reconnectCancellationTokenSource ?? new CancellationTokenSource();
                cancellationToken = _reconnectCancellationTokenSource.Token;
            }
            return Task.Run(async delegate
            {
                try
                {
                    _logger.Info("Reconnecting");
                    // Closes the current proxies and channels before retrying, so the failed ones
                    // are not left open.
                    _CloseCommObjects();

                    Binding binding = null;
                    ChannelFactory<IPatientData> channel = null;
                    IPatientData service = null;
                    IFileStream fileTransfer = null;
                    bool success = false;
                    while (!success)
                    {
                        // The first attempt comes 5 s after the start. A failed attempt waits 5 s
                        // more at the bottom of the loop, so attempts are about 10 s apart.
                        // Cancellation during a delay throws OperationCanceledException, which
                        // ends the loop.
                        await Task.Delay(5000, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        try
                        {

                            lock (_locker)
                            {
                                // Channel creation runs under _locker, so it never overlaps with a
                                // Login or Logout on the same state.
                                _CreateUserPasswordChannel(_clientId, _connectedConnection, _connectedUser, _connectedPassword,
                                    out binding, out channel, out service);
                                success = service.Connected();
                                IsLoggedIn = true;
                                if (success)
                                {
                                    fileTransfer = _CreateUserPasswordFileTransferChannel(_connectedConnection, binding);
                                    fileTransfer.Ping();
                                    // Leaves the loop at once, skipping the delay at the bottom,
                                    // once the patient channel is connected and the file-transfer
                                    // ping has succeeded.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Failed to reconnect. Retrying...", ex);
                            var timeout = TimeSpan.FromSeconds(2);
                            // The partly built objects from this attempt are closed with a 2 s
                            // timeout, so the next attempt starts fresh.
                            _CloseCommunicationObject(service as ICommunicationObject, timeout);
                            _CloseCommunicationObject(channel, timeout);
                            _CloseCommunicationObject(fileTransfer as ICommunicationObject, timeout);
                            success = false;
                        }
                        await Task.Delay(5000, cancellationToken);
                    }

                    _currentChannel = channel;
                    FileTransfer = fileTransfer;
                    // The new proxy replaces the old one and is subscribed to Faulted, so a later
                    // fault starts another reconnect.
                    PatientData = service;
                    ((ICommunicationObject)PatientData).Faulted += _PatientDataFaulted;
                    _currentChannel = channel;
                    _isConnected = true;
                    _SendPropertyChanged("Reconnected");
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown, so the returned task ends as cancelled.
                    // _PatientDataFaulted ignores that, and Logout waits on the joined task
                    // instead.
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to reconnect", ex);
                    _CloseCommObjects();
                }
                finally
                {
                    // Whatever the outcome, the token source is disposed, IsReconnecting is
                    // cleared and waiters are released, all under _locker, so a new reconnect can
                    // start afterward.
                    lock (_locker)
                    {
                        if (_reconnectCancellationTokenSource != null)
                        {
                            _reconnectCancellationTokenSource.Dispose();
                            _reconnectCancellationTokenSource = null;
                        }
                        IsReconnecting = false;
                        if (ReconnectEnded != null) ReconnectEnded();
                    }
                }
                return _isConnected;
            });
        }

        public IEnumerable<ICommunicationObject> _CommObjects
        {
            get
            {
                // The array always has four entries, but any of them may be null.
                // _CloseCommunicationObject skips null entries.
                return new ICommunicationObject[] 
                {
                    PatientData as ICommunicationObject,
                    FileTransfer as ICommunicationObject,
                    _currentChannel,
                    _fileTransferChannel
                };
            }
        }
    }
}
