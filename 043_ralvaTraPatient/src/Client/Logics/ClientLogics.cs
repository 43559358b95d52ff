/*
 * Acts as the client-side hub between a login session, a set of subscribed callback clients and a
 * server data source. Subscribed callbacks live in one list that doubles as its own lock object.
 * Broadcasts iterate a copy, skip the calling channel and drop closed channels. An activity timer
 * pings subscribers. When none answers and no client-side task runs, it starts a one-second
 * countdown that ends in shutdown unless a new subscription cancels it. Login-state changes swap
 * the data source and file transfer service and are forwarded to clients, while server details and
 * parameter values are fetched lazily and cached.
 */
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Timers;
using Toolbox.Utils;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;
using IConnection = ralvaTra.Patient.Data.IConnection;
namespace ralvaTra.Patient.Client.Logics
{
    /// <summary>
    /// Most broadcast paths treat callbacks that are not ICommunicationObject as in-process
    /// listeners that are always open, while only ICommunicationObject callbacks count as remote
    /// clients for shutdown decisions and balloon messages.
    /// </summary>
    public class ClientLogics : IClientLogics
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ClientLogics));
        /// <summary>
        /// Raised at the start of the countdown, after the first warning balloon has been sent and
        /// the countdown timer started.
        /// </summary>
        public event EventHandler ShuttingDown;
        /// <summary>
        /// When a handler is attached, it replaces the process exit that _ExecuteShutdown would
        /// otherwise perform.
        /// </summary>
        public event EventHandler ExecuteShutdown;
        /// <summary>
        /// Raised only when a running countdown is stopped by a new subscription.
        /// </summary>
        public event EventHandler ShutdownCancelled;
        public event EventHandler<BalloonMessageEventArgs> NewBalloonMessage;
        public event EventHandler<TooltipMessageEventArgs> NewTooltipMessage;
        /// <summary>
        /// Elapsed fires on a thread-pool thread. The field is null before initialization and after
        /// _StopAllTimers.
        /// </summary>
        private Timer _activityTimer;
        private TaskManager _taskManager;
        private IPatientData _patientData;
        private IFileStream _FileTransferService;
        private Guid _clientId;
        /// <summary>
        /// Name of the file under the local application data folder that keeps the client id across
        /// runs.
        /// </summary>
        private const string _clientIdFileName = "ClientId";
        private readonly object _clientIdLock = new object();
        private CompressionLogics _compression;
        private string _serverVersion;
        private ServerInfo _serverInfo;
        private TimeZoneInfo _serverTimeZone;
        /// <summary>
        /// Starting value of the countdown; with 5 the shutdown happens about five seconds after
        /// the first warning.
        /// </summary>
        protected virtual int _ShutdownCountdownSeconds => 5;

        private Timer _shutdownTimer;
        /// <summary>
        /// Static, so it is shared by every instance: it serializes construction and lazy
        /// TaskManager creation across all of them.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Decremented each time a countdown message is built, and reset to
        /// _ShutdownCountdownSeconds when a countdown is cancelled.
        /// </summary>
        private int _secondsToShutdown;

        /// <summary>
        /// Subscribed callbacks; the list itself is the lock object for every locked access to it.
        /// Left null when the constructor runs with initialize set to false.
        /// </summary>
        protected List<ILocalServiceCallback> _clients;
        public TaskManager TaskManager
        {
            get
            {
                // Taking the static lock before checking the field keeps two threads from each
                // creating a TaskManager.
                lock (_lock)
                {
                    var taskManager = _taskManager;
                    if (taskManager == null)
                    {
                        taskManager = (_taskManager = _CreateTaskManager());
                    }
                    return taskManager;
                }
            }
        }
        /// <summary>
        /// Virtual factory so a subclass can supply its own TaskManager; the getter calls it at
        /// most once per instance.
        /// </summary>
        protected virtual TaskManager _CreateTaskManager()
        {
            return new TaskManager(this);
        }
        /// <summary>
        /// Upload and delete both broadcast the same hint with the exam id, so listeners receive
        /// the same notification either way.
        /// </summary>
        public void NotifyUploadDocument(Guid examId)
        {
            LocalPropertyChanged(LocalServiceHint.DocumentsPnoChanged, examId);
        }
        internal void NotifyDeleteDocument(Guid examId)
        {
            LocalPropertyChanged(LocalServiceHint.DocumentsPnoChanged, examId);
        }

        public IPatientData DataSource
        {
            get
            {
                return _patientData;
            }
            private set
            {
                _patientData = value;
            }
        }

        public IFileStream FileTransferService
        {
            get
            {
                return _FileTransferService;
            }
            private set
            {
                _FileTransferService = value;
            }
        }

        public LoginState LoginState { get; private set; }

        /// <summary>
        /// Loaded lazily on first read, with Guid.Empty marking the not-yet-loaded state.
        /// </summary>
        public Guid ClientId
        {
            get
            {
                lock (_clientIdLock)
                {
                    if (_clientId == Guid.Empty)
                    {
                        _SetClientId();
                    }

                    return _clientId;
                }
            }
        }

        /// <summary>
        /// Takes the same lock again; Monitor locks are reentrant, so calling it from the getter
        /// does not deadlock.
        /// </summary>
        private void _SetClientId()
        {
            lock (_clientIdLock)
            {
                _clientId = _GetClientId();
            }
        }

        /// <summary>
        /// Reuses the id from the file when its first line parses as a Guid. When the file is
        /// missing, empty or unparseable, a fresh Guid is generated and written in the hyphenated D
        /// format, 8-4-4-4-12 hex digits.
        /// </summary>
        protected virtual Guid _GetClientId()
        {
            bool createClientId = true;
            var filename = Path.Combine(CommonPaths.LocalAppData, _clientIdFileName);

            var cid = Guid.NewGuid();
            if (File.Exists(filename))
            {
                var id = File.ReadLines(filename).FirstOrDefault();
                if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out var storedId))
                {
                    cid = storedId;
                    createClientId = false;
                }
            }
            if (createClientId)
            {
                // A failed write is only logged. The new id is still returned and cached for this
                // process, but the next run will not find it and will generate another.
                try
                {
                    File.WriteAllText(filename, cid.ToString("D"));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
            return cid;
        }

        /// <summary>
        /// Logout clears these four dictionaries under lock(this), the same lock the parameter
        /// methods use around _parameterValues. _parameterValuesLocks hands out one lock object per
        /// parameter type.
        /// </summary>
        private Dictionary<Guid, PatientDataContainer> _cachedPatientData = new Dictionary<Guid, PatientDataContainer>();
        private Dictionary<Guid, object> _cachedLocks = new Dictionary<Guid, object>();
        private Dictionary<Guid, string> _parameterValues = new Dictionary<Guid, string>();
        private Dictionary<Guid, object> _parameterValuesLocks = new Dictionary<Guid, object>();

        /// <summary>
        /// The static lock means no two instances initialize at the same time. With initialize
        /// false, the timers, the client list and LoginState are left unset.
        /// </summary>
        public ClientLogics(bool initialize = true)
        {
            lock (_lock)
            {
                if (initialize)
                {
                    _Initialize();
                }
            }
        }

        /// <summary>
        /// Order matters: the counter is set before anything can start a countdown. _clients exists
        /// before LoginState is created and before its PropertyChanged handler, which locks
        /// _clients, is attached.
        /// </summary>
        private void _Initialize()
        {
            _ResetSecondsToShutdown();

            int activityTimeout;
            // The setting is passed straight to the Timer constructor, which takes milliseconds.
            // When it is missing or not an integer, the fallback 60000 gives one minute between
            // checks.
            if (!int.TryParse(ConfigurationManager.AppSettings["ActivityTimeoutSeconds"], out activityTimeout))
            {
                activityTimeout = 60000;
            }

            _activityTimer = new Timer(activityTimeout);
            _activityTimer.Elapsed += _ActivityTimerElapsed;
            // Stays off until the first SubscribeClient, so no shutdown is attempted before any
            // client has connected.
            _activityTimer.Enabled = false;

            _clients = new List<ILocalServiceCallback>();
            LoginState = _CreateLoginState();


            LoginState.PropertyChanged += _LoginStatePropertyChanged;

            _compression = new CompressionLogics(10);
        }

        /// <summary>
        /// Reading ClientId here may create the id file on first use.
        /// </summary>
        protected virtual LoginState _CreateLoginState()
        {
            return new LoginState(ClientId.ToString("d"));
        }

        private void _ResetSecondsToShutdown()
        {
            _secondsToShutdown = _ShutdownCountdownSeconds;
        }

        /// <summary>
        /// The server transition happens first; if it throws, no client is notified.
        /// </summary>
        public void MoveToNextWorkflowState(Guid examId)
        {
            DataSource.MoveToNextWorkflowState(examId);
            LocalPropertyChanged(LocalServiceHint.WorkflowState, examId);
        }
        /// <summary>
        /// Pings subscribers in list order and stops at the first that answers, re-enabling the
        /// timer for another interval. The shutdown countdown starts only when no subscriber
        /// answers and TaskManager reports no client-side running tasks. The null checks cover the
        /// timer being disposed by _StopAllTimers while this handler runs on another thread.
        /// </summary>
        private void _ActivityTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_activityTimer == null)
            {
                return;
            }

            // Disabled first so the next interval cannot fire while the pings below are still in
            // progress.
            _activityTimer.Enabled = false;
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    try
                    {
                        // An open remote channel that fails to answer is skipped with continue, so
                        // the ILightPatientState check below is not tried for it.
                        if (client is ICommunicationObject clientCommunicationObject && clientCommunicationObject.State == CommunicationState.Opened)
                        {
                            //ServiceModel client connection
                            try
                            {
                                client.Ping();
                                if (_activityTimer != null)
                                {
                                    _activityTimer.Enabled = true;
                                }
                                return;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        // Only callbacks that are not open remote channels reach this point. Those
                        // of type ILightPatientState are pinged too, and a failed ping falls
                        // through to the next callback.
                        if (client is ILightPatientState)
                        {
                            try
                            {
                                client.Ping();
                                if (_activityTimer != null)
                                {
                                    _activityTimer.Enabled = true;
                                }
                                return;
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Running client-side work keeps the process alive even when no subscriber answers.
            if (TaskManager.ClientSideRunningTasksCount > 0)
            {
                if (_activityTimer != null)
                {
                    _activityTimer.Enabled = true;
                }
                return;
            }
            _InitiateShutdownSequence();
        }

        /// <summary>
        /// Without a data source and no cached string, returns version 0.0. Otherwise the version
        /// string is fetched once and cached until an IsLoggedIn change clears it. A new Version is
        /// parsed on every read, which throws if the string is not a valid version.
        /// </summary>
        public Version ServerVersion
        {
            get
            {
                if (DataSource == null && _serverVersion == null)
                {
                    return new Version();
                }
                if (_serverVersion == null)
                {
                    _serverVersion = DataSource.GetServerVersion();
                }
                return new Version(_serverVersion);
            }
        }

        /// <summary>
        /// Fetched on the first read that has a data source and then kept; nothing in this class
        /// clears it on a new login.
        /// </summary>
        public ServerInfo ServerInfo
        {
            get
            {
                if (_serverInfo == null && DataSource != null)
                {
                    _serverInfo = DataSource.GetServerInfo();
                }
                return _serverInfo;
            }
        }

        /// <summary>
        /// Resolved as a system time zone by the id the server reports. A lookup failure is logged
        /// and null is returned. Because nothing is cached in that case, the next read tries again.
        /// </summary>
        public TimeZoneInfo ServerTimeZone
        {
            get
            {
                if (_serverTimeZone == null)
                {
                    var serverInfo = ServerInfo;
                    if (serverInfo != null && serverInfo.ServerTimeZoneId != null)
                    {
                        TimeZoneInfo timeZone = null;
                        try
                        {
                            timeZone = TimeZoneInfo.FindSystemTimeZoneById(serverInfo.ServerTimeZoneId);
                            _serverTimeZone = timeZone;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Server time zone error", ex);
                        }                        
                    }
                }
                return _serverTimeZone;
            }
        }

        /// <summary>
        /// The server returns a compressed container, which is decompressed and then deserialized
        /// with the data contract serializer into task views. Without a data source, an empty array
        /// is returned rather than null.
        /// </summary>
        public TaskProgressView[] GetVisibleTasksForCurrentUser(bool onlyPendingUpdate)
        {
            if (DataSource == null)
            {
                return new TaskProgressView[0];
            }
            var container = DataSource.GetVisibleTasksForCurrentUser2(onlyPendingUpdate);
            return Tools.DataContractDeserialize<TaskProgressView[]>(_compression.Decompress(container, 0));
        }

        /// <summary>
        /// Disables the activity timer so it cannot start another sequence, sends the first
        /// warning, then starts a one-second timer that drives _ShutdownCountdown.
        /// </summary>
        private void _InitiateShutdownSequence()
        {
            // A countdown that is already running is kept as it is.
            if (_shutdownTimer != null && _shutdownTimer.Enabled)
            {
                return;
            }
            if (_activityTimer != null)
            {
                _activityTimer.Enabled = false;
            }
            // Building this message uses up the first count: with 5 configured it shows 5 and
            // leaves 4.
            NewBalloonMessage?.Invoke(this, new BalloonMessageEventArgs(ralvaTra.Localization.Strings.PatientClientAutoShutdownTitleString, _GetPatientClientAutoShutdownMessageString(), ClientLogicsMessageType.Warning));
            _shutdownTimer = new Timer(1000d);
            _shutdownTimer.Elapsed += _ShutdownCountdown;
            _shutdownTimer.Enabled = true;
            _shutdownTimer.Start();
            ShuttingDown?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Post-decrement: the message shows the current value and the counter drops by one
        /// afterwards.
        /// </summary>
        private string _GetPatientClientAutoShutdownMessageString()
        {
            return string.Format(Strings.PatientClientAutoShutdownMessageString, _secondsToShutdown--);
        }
        /// <summary>
        /// Trace with 5: the initial warning showed 5, and the following ticks show 4, 3, 2 and 1.
        /// The fifth tick finds 0 and shuts down, about five seconds after the start.
        /// </summary>
        private void _ShutdownCountdown(object sender, EventArgs e)
        {
            if (_secondsToShutdown <= 0)
            {
                _ExecuteShutdown();
                return;
            }
            string patientClientAutoShutdownMessageString = _GetPatientClientAutoShutdownMessageString();
            NewBalloonMessage?.Invoke(this, new BalloonMessageEventArgs(patientClientAutoShutdownMessageString));
        }
        /// <summary>
        /// Stops both timers first so no further tick can re-enter, then closes this instance
        /// through the factory. A subscriber to ExecuteShutdown takes over the exit; without one,
        /// the process ends with exit code 0.
        /// </summary>
        protected virtual void _ExecuteShutdown()
        {
            _StopAllTimers();
            ClientLogicsFactory.CloseInstance(this);
            if (ExecuteShutdown != null)
            {
                ExecuteShutdown(this, new EventArgs());
            }
            else {
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Does nothing unless a countdown is running. Resetting the counter lets a later countdown
        /// start again from the full value, and the activity timer resumes its checks.
        /// </summary>
        private void _CancelShutdown()
        {
            if (_shutdownTimer == null || !_shutdownTimer.Enabled)
            {
                return;
            }
            _StopShutdownTimer();
            _ResetSecondsToShutdown();
            ShutdownCancelled?.Invoke(this, new EventArgs());
            _activityTimer.Enabled = true;
        }
        /// <summary>
        /// Disposes and nulls the timer so that _InitiateShutdownSequence creates a new one next
        /// time.
        /// </summary>
        private void _StopShutdownTimer()
        {
            if (_shutdownTimer != null)
            {
                _shutdownTimer.Enabled = false;
                _shutdownTimer.Stop();
                _shutdownTimer.Dispose();
                _shutdownTimer = null;
            }
        }

        /// <summary>
        /// Builds a new view model and a new array on each read, wrapping each connection in a
        /// ConnectionInfo.
        /// </summary>
        public IConnectionInfo[] Connections
        {
            get
            {
                ConnectionsViewModel connectionsViewModel = new ConnectionsViewModel(false);
                IConnection[] allConnections = connectionsViewModel.Connections;
                List<IConnectionInfo> result = new List<IConnectionInfo>();
                foreach (var c in allConnections)
                {
                    var ci = new ConnectionInfo(c as IConnectionInfo);
                    result.Add(ci);
                }
                return result.ToArray();
            }
        }
        /// <summary>
        /// Same broadcast pattern as LocalPropertyChanged, delivering RemoteLoginFault instead.
        /// </summary>
        public void RemoteLoginFailed(int hint, string message)
        {
            lock (_clients)
            {
                _clients.ToList().ForEach(delegate (ILocalServiceCallback callback)
                {
                    try
                    {
                        ILocalServiceCallback callerCallback = null;
                        if (OperationContext.Current != null)
                        {
                            callerCallback = OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();
                        }
                        if (!(callback is ICommunicationObject) || ((ICommunicationObject)callback).State == CommunicationState.Opened)
                        {
                            if (callerCallback != callback)
                            {
                                callback.RemoteLoginFault(hint, message);
                            }
                        }
                        else
                        {
                            _clients.Remove(callback);
                        }
                    }
                    catch
                    {
                    }
                });
            }
        }
        /// <summary>
        /// Iterates a copy so closed channels can be removed from _clients inside the loop. When
        /// called inside a service operation, the caller's own callback channel is skipped, so it
        /// does not get its own change back. Callbacks that are not ICommunicationObject count as
        /// always open. An exception from one callback is swallowed so the others are still
        /// notified.
        /// </summary>
        public void LocalPropertyChanged(LocalServiceHint hint, Guid uniqueId)
        {
            lock (_clients)
            {
                _clients.ToList().ForEach(delegate (ILocalServiceCallback callback)
                {
                    try
                    {
                        ILocalServiceCallback callerCallback = null;
                        if (OperationContext.Current != null)
                        {
                            callerCallback = OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();
                        }
                        if (!(callback is ICommunicationObject) || ((ICommunicationObject)callback).State == CommunicationState.Opened)
                        {
                            if (callerCallback != callback)
                            {
                                callback.LocalPropertyChanged(hint, uniqueId);
                            }
                        }
                        else
                        {
                            _clients.Remove(callback);
                        }
                    }
                    catch
                    {
                    }
                });
            }
        }
        /// <summary>
        /// Offers the fault to each eligible client in turn until one returns true from
        /// ReportServiceFault; any remaining clients are then skipped.
        /// </summary>
        public void ReportServiceFaultToClients(ServiceFaultType faultType)
        {
            bool isHandledByClient;
            lock (_clients)
            {
                isHandledByClient = false;
                _clients.ToList().ForEach(delegate (ILocalServiceCallback callback)
                {
                    try
                    {
                        ILocalServiceCallback callerCallback = null;
                        if (OperationContext.Current != null)
                        {
                            callerCallback = OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();
                        }
                        if (!(callback is ICommunicationObject) || ((ICommunicationObject)callback).State == CommunicationState.Opened)
                        {
                            if (callerCallback != callback && !isHandledByClient)
                            {
                                isHandledByClient |= callback.ReportServiceFault(faultType);
                            }
                        }
                        else
                        {
                            _clients.Remove(callback);
                        }
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// The calling channel is unsubscribed first. With force, shutdown happens at once.
        /// Otherwise the countdown starts only when no remote ICommunicationObject subscriber
        /// remains and no client-side task is running, so in-process callbacks do not keep the
        /// process alive here. All exceptions are swallowed, so the caller never sees a failure.
        /// </summary>
        public void TryClosePatientClient(bool force)
        {
            try
            {
                if (OperationContext.Current != null)
                {
                    var context = OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();
                    lock (_clients)
                    {
                        _clients.Remove(context);
                    }
                }

                if (force)
                {
                    _ExecuteShutdown();
                    return;
                }

                if (_clients.Where(c => c is ICommunicationObject).Count() == 0 && TaskManager.ClientSideRunningTasksCount == 0)
                {
                    _OnLastClientDisconnected();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Virtual so a subclass can react differently to the last remote client leaving; the
        /// default starts the countdown rather than exiting at once.
        /// </summary>
        protected virtual void _OnLastClientDisconnected()
        {
            _InitiateShutdownSequence();
        }
        public void TryClosePatientClient()
        {
            TryClosePatientClient(false);
        }
        /// <summary>
        /// Called before shutdown; afterwards both timer fields are null.
        /// </summary>
        protected void _StopAllTimers()
        {
            _StopActivityTimer();
            _StopShutdownTimer();
        }
        private void _StopActivityTimer()
        {
            if (_activityTimer != null)
            {
                _activityTimer.Enabled = false;
                _activityTimer.Stop();
                _activityTimer.Dispose();
                _activityTimer = null;
            }
        }

        /// <summary>
        /// Returns early for an empty batch or when _clients was never created. Unlike the
        /// broadcasts above, this calls every subscriber, including the caller and closed channels.
        /// Failures are logged and the client is not removed.
        /// </summary>
        public void NotifyTasksProgressChanged(TaskInfo[] tasks)
        {
            if (tasks.Count() == 0 || _clients == null)
                return;

            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    try
                    {
                        client.UpdateTasks(tasks);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Delivers to every subscriber and logs each failure without removing the client.
        /// </summary>
        public void NotifyTasksHidden(Guid[] taskIds)
        {
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    try
                    {
                        client.HideTasks(taskIds);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Cancels any pending shutdown before adding, so a client connecting during the countdown
        /// keeps the process alive. A duplicate subscription is ignored. A client that joins after
        /// login is told IsLoggedIn on a background task, so this call returns without waiting for
        /// that callback. Failures are logged and rethrown as a FaultException carrying the full
        /// exception text.
        /// </summary>
        public void SubscribeClient(ILocalServiceCallback callback)
        {
            try
            {
                _CancelShutdown();
                lock (_clients)
                {
                    if (!_clients.Contains(callback))
                    {
                        _clients.Add(callback);
                    }
                }
                if (LoginState.IsLoggedIn)
                {
                    Task.Factory.StartNew(delegate
                    {
                        callback.LoginPropertyChanged("IsLoggedIn");
                    });
                }
                // Starts the inactivity checks, which stay off until the first subscription.
                _activityTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }
        /// <summary>
        /// Keeps DataSource and FileTransferService in step with LoginState, then forwards selected
        /// property names to clients.
        /// </summary>
        private void _LoginStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PatientData")
            {
                DataSource = LoginState.PatientData;
            }
            else if (e.PropertyName == "Reconnected")
            {
                DataSource = LoginState.PatientData;
                FileTransferService = LoginState.FileTransfer;
            }
            else if (e.PropertyName == "FileTransferService")
            {
                FileTransferService = LoginState.FileTransfer;
            }
            // Only these five names are forwarded to subscribers; other changes at most update the
            // fields above.
            if (e.PropertyName == "IsLoggedIn" || e.PropertyName == "IsReconnecting" || e.PropertyName == "Reconnected" || e.PropertyName == "RemoteDisconnected" || e.PropertyName == "SyncFinished")
            {
                if (e.PropertyName == "IsLoggedIn")
                {
                    // Dropping the cached version string makes the next ServerVersion read fetch
                    // it again.
                    _serverVersion = null;
                }
                var notifyList = new List<ILocalServiceCallback>();
                List<ILocalServiceCallback> toBeRemoved;
                // Live and closed callbacks are sorted under the lock and the closed ones removed.
                // The calls happen after the lock is released, so a slow client does not block
                // other users of _clients.
                lock (_clients)
                {
                    toBeRemoved = new List<ILocalServiceCallback>();
                    _clients.ForEach(delegate (ILocalServiceCallback callback)
                    {
                        if (!(callback is ICommunicationObject) || (callback as ICommunicationObject).State == CommunicationState.Opened)
                        {
                            notifyList.Add(callback);
                        }
                        else
                        {
                            toBeRemoved.Add(callback);
                        }
                    });
                    foreach (ILocalServiceCallback closedClient in toBeRemoved)
                    {
                        _clients.Remove(closedClient);
                    }
                }
                foreach (ILocalServiceCallback client in notifyList)
                {
                    try
                    {
                        client.LoginPropertyChanged(e.PropertyName);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error sending login property changed to client", ex);
                    }
                }
            }
        }

        /// <summary>
        /// A CommunicationException from Ping counts as a dead client and removes it. Any other
        /// exception is logged and the client stays. The loop runs over a copy so removal is
        /// allowed.
        /// </summary>
        internal void CleanupClients()
        {
            lock (_clients)
            {
                foreach(var client in _clients.ToList())
                {
                    try
                    {
                        //ping the client to detect if it's still alive
                        client.Ping();
                    }
                    catch (CommunicationException)
                    {
                        _clients.Remove(client);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("### Error when cleaning up clients: ", ex);                        
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a path that is a drive root or an existing directory, e.g. C:\ or an existing
        /// C:\Exports, and deletes any file already at the path. The server starts the export and
        /// returns a task id and an access code. For an exam that is not local, the source is
        /// rewritten through SignumPorts for the current connection. A non-empty access code is
        /// released when the download finishes. Every failure is rethrown as a FaultException with
        /// only the message.
        /// </summary>
        public virtual void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            try
            {
                if(Path.GetPathRoot(destLocation) == destLocation || Directory.Exists(destLocation))
                {
                    throw new ArgumentException("A file name must be specified");
                }
                if(File.Exists(destLocation))
                {
                    File.Delete(destLocation);
                }

                IConnection connection = LoginState.CurrentConnection;

                var source = DataSource.ExportExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out Guid taskId, out Guid accessCode);
                if (!DataSource.IsLocal(examId))
                {
                    source = SignumPorts.GetDefaultExportConnection(connection, source);
                }

                _logger.Info("ExportExam initiated on the server (" + connection.Host + "), TaskId: " + taskId.ToString() + ", accessCode: " + accessCode.ToString() + ", Source: " + source);

                // unzip is true unless the file extension is in
                // FixedFileformats.FenmerioFENVEZAZipFormats. The comparison ignores case and uses
                // the extension with its leading dot, as Path.GetExtension returns it.
                var export = _CreateExamExport(examId, destLocation, !FixedFileformats.FenmerioFENVEZAZipFormats.Contains(Path.GetExtension(destLocation), StringComparer.OrdinalIgnoreCase), taskId, source);

                if (accessCode != Guid.Empty)
                {
                    // DataSource is read when the download finishes, not now, so it is checked for
                    // null at that point.
                    export.Finished += () => {
                        if (DataSource != null) {
                            _logger.Info("Exam export download finished. ReleaseAccess: " + accessCode.ToString());
                            DataSource.ReleaseAccess(accessCode);
                        }
                    };
                }
            }
            catch (Exception exception)
            {
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Same path checks and access release as Export, but the download is created with unzip
        /// false and selfExtract true. The log line is written before the source is rewritten.
        /// </summary>
        public virtual void ExportSelfContained(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            try
            {
                if (Path.GetPathRoot(destLocation) == destLocation || Directory.Exists(destLocation))
                {
                    throw new ArgumentException("A file name must be specified");
                }
                if (File.Exists(destLocation))
                {
                    File.Delete(destLocation);
                }

                IConnection connection = LoginState.CurrentConnection;

                var source = DataSource.ExportSelfContainedExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out Guid taskId, out Guid accessCode);
                _logger.Info("ExportSelfContained initiated on the server (" + connection.Host + "), TaskId: " + taskId.ToString() + ", accessCode: " + accessCode.ToString());

                if (!DataSource.IsLocal(examId))
                {
                    source = SignumPorts.GetDefaultExportConnection(connection, source);
                }
                var export = _CreateSelfContainedExport(examId, destLocation, false, taskId, source, true);

                if (accessCode != Guid.Empty)
                {
                    export.Finished += () => {
                        if (DataSource != null)
                        {
                            _logger.Info("Exam export (ExportSelfContained) download finished. ReleaseAccess: " + accessCode.ToString());
                            DataSource.ReleaseAccess(accessCode);
                        }
                    };
                }
            }
            catch (Exception exception)
            {
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own ExamExport for Export; the default passes null
        /// for the remaining constructor argument.
        /// </summary>
        protected virtual ExamExport _CreateExamExport(Guid examId, string destLocation, bool unzip, Guid taskId, string source, bool selfExtract = false)
        {
            return new ExamExport(this, examId, taskId, source, destLocation, unzip, null, selfExtract);
        }

        /// <summary>
        /// Used by ExportSelfContained and overridable separately from _CreateExamExport; the
        /// default builds the export the same way.
        /// </summary>
        protected virtual ExamExport _CreateSelfContainedExport(Guid examId, string destLocation, bool unzip, Guid taskId, string source, bool selfExtract = false)
        {
            return new ExamExport(this, examId, taskId, source, destLocation, unzip, null, selfExtract);
        }

        /// <summary>
        /// The finally block clears every cache dictionary even when closing the task manager or
        /// logging out throws, so no cached parameter value carries over into the next session.
        /// </summary>
        public void Logout(bool stopTaskManager = true, bool cancelUploadReports = true)
        {
            try
            {
                if (stopTaskManager)
                {
                    TaskManager.Close(true, cancelUploadReports);
                }

                if (LoginState.IsLoggedIn)
                {
                    LoginState.Logout();
                }
            }
            finally
            {
                lock (this)
                {
                    _cachedPatientData.Clear();
                    _cachedLocks.Clear();
                    _parameterValues.Clear();
                    _parameterValuesLocks.Clear();
                }
            }
        }

        /// <summary>
        /// Counts every subscriber, remote or in-process, read without taking the _clients lock.
        /// </summary>
        public int ClientCount
        {
            get
            {
                return _clients.Count;
            }
        }

        private ILocalServiceCallback _GetCallback()
        {
            return _GetCallbacks().FirstOrDefault();
        }

        /// <summary>
        /// Returns a snapshot list of remote ICommunicationObject subscribers taken under the lock,
        /// so callers can iterate it while others change _clients.
        /// </summary>
        private IEnumerable<ILocalServiceCallback> _GetCallbacks()
        {
            lock (_clients)
            {
                return _clients.Where(c => c is ICommunicationObject).ToList();
            }
        }

        /// <summary>
        /// Sends to all remote subscribers at once. The returned task completes when every send has
        /// completed, faults if any send faults, and completes immediately when there are none.
        /// </summary>
        public Task ShowBalloonMessageAsync(BalloonMessage info)
        {
            return Task.WhenAll(_GetCallbacks().Select(c => c.ShowBalloonMessageAsync(info)));
        }

        /// <summary>
        /// True when at least one remote subscriber exists.
        /// </summary>
        public bool NotifyNewInfo
        {
            get
            {
                return _GetCallback() != null;
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void NotifyRecordingExamId(Guid examId)
        {
        }

        public delegate PatientDataContainer GetContainerDelegate(Guid dataType, string hash);

        /// <summary>
        /// No caching happens here: every call goes to the delegate with the data type and hash
        /// unchanged.
        /// </summary>
        public PatientDataContainer GetCachedPatientData(GetContainerDelegate network, Guid dataType, string cachedHash)
        {
            return network(dataType, cachedHash);
        }

        public delegate string GetParameterDelegate(Guid parameterType);

        /// <summary>
        /// Caches one value per parameter type until Logout clears it. A per-type lock object,
        /// created on first use under _parameterValuesLocks, makes concurrent requests for the same
        /// type share a single network call, while different types fetch in parallel. lock(this)
        /// covers only the dictionary access, so the network call runs outside it. Example: two
        /// threads ask for the same type; the first fetches and stores, and the second then finds
        /// the stored value. A null result is cached like any other.
        /// </summary>
        public string GetParameterValue(GetParameterDelegate network, Guid parameterType)
        {
            object lck = null;
            lock (_parameterValuesLocks)
            {
                if (_parameterValuesLocks.ContainsKey(parameterType))
                {
                    lck = _parameterValuesLocks[parameterType];
                }
                else
                {
                    _parameterValuesLocks.Add(parameterType, new object());
                    lck = _parameterValuesLocks[parameterType];
                }
            }

            lock (lck)
            {
                lock (this)
                {
                    if (_parameterValues.ContainsKey(parameterType))
                    {
                        return _parameterValues[parameterType];
                    }
                }

                var value = network(parameterType);

                lock (this)
                {
                    _parameterValues.Add(parameterType, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Inserts or overwrites through the indexer under the same per-type lock as
        /// GetParameterValue, so it does not interleave with a fetch for that type. A later Get
        /// returns this value without a network call.
        /// </summary>
        public void SetParameterValue(Guid parameterType, string value)
        {
            object lck = null;
            lock (_parameterValuesLocks)
            {
                if (_parameterValuesLocks.ContainsKey(parameterType))
                {
                    lck = _parameterValuesLocks[parameterType];
                }
                else
                {
                    _parameterValuesLocks.Add(parameterType, new object());
                    lck = _parameterValuesLocks[parameterType];
                }
            }

            lock (lck)
            {
                lock (this)
                {
                    _parameterValues[parameterType] = value;
                }
            }
        }
    }
}
