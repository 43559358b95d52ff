/*
 * Runs the per-user client logic: it keeps the subscribed ILocalServiceCallback clients and relays
 * login, workflow, document and task changes to them. LoginState property changes set DataSource
 * and FileTransferService, and some of them are forwarded to clients. An activity timer, switched
 * on by a subscription, pings clients; when none answers and no client-side task runs, a
 * one-second countdown with balloon messages ends in _ExecuteShutdown. That step removes the
 * instance from ClientLogicsFactory and either raises ExecuteShutdown or exits the process. A new
 * subscription cancels a running countdown, and access to the client list is serialized by locking
 * the list itself.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Client.Logics
{
    public class ClientLogics
    {
        #region Fields
        /// <summary>
        /// File under the local app-data folder that keeps ClientId across runs; _GetClientId reads
        /// only its first line.
        /// </summary>
        private const string _clientIdFileName = "ClientId";
        private static ILog _logger = LogManager.GetLogger(typeof(ClientLogics));
        private Timer _activityTimer;
        private TaskManager _taskManager;
        private IPatientData _patientData;
        private IFileStream _FileTransferService;
        private Guid _clientId;
        private CompressionLogics _compression;
        private string _serverVersion;
        /// <summary>
        /// One-second countdown timer; null or disabled means no shutdown is pending, which both
        /// _InitiateShutdownSequence and _CancelShutdown test.
        /// </summary>
        private Timer _shutdownTimer;
        /// <summary>
        /// Seconds still to show in the countdown; each message built from it decrements it, and
        /// _ResetSecondsToShutdown restores the full count.
        /// </summary>
        private int _secondsToShutdown;
        /// <summary>
        /// Subscribed callbacks; the members that change or walk this list lock on the list object
        /// itself, and dead channels are removed under that lock.
        /// </summary>
        protected List<ILocalServiceCallback> _clients;
        /// <summary>
        /// Static, so construction of all ClientLogics instances is serialized, not just of one.
        /// </summary>
        private static readonly object _lock = new object();
        #endregion

        #region Properties
        /// <summary>
        /// Length of the shutdown countdown in seconds; subclasses can override it, and it is read
        /// each time the count is reset.
        /// </summary>
        protected virtual int _ShutdownCountdownSeconds
        {
            get
            {
                return 5; // Default is 5 seconds
            }
        }

        /// <summary>
        /// Created on first access through the overridable _CreateTaskManager, so a subclass can
        /// supply its own TaskManager.
        /// </summary>
        public TaskManager TaskManager
        {
            get
            {
                if (_taskManager == null)
                    _taskManager = _CreateTaskManager();
                return _taskManager;
            }
        }

        protected virtual TaskManager _CreateTaskManager()
        {
            return new TaskManager(this);
        }

        /// <summary>
        /// Tells the subscribed clients, except the current WCF caller, that a document was added
        /// to the exam.
        /// </summary>
        public void NotifyUploadDocument(Guid examId)
        {
            LocalPropertyChanged(LocalServiceHint.NewFileStreamAdded, examId);
        }

        internal void NotifyDeleteDocument(Guid examId)
        {
            LocalPropertyChanged(LocalServiceHint.NewFileStreamAdded, examId);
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

        public LoginState LoginState
        {
            get;
            private set;
        }

        /// <summary>
        /// Loaded lazily: while the field is still the empty Guid, the first read goes through
        /// _GetClientId, and later reads return the cached value. The lock is reentrant, so the
        /// nested lock in _SetClientId on the same thread does not block.
        /// </summary>
        public Guid ClientId
        {
            get
            {
                lock (_clientIdLock)
                {
                    if (_clientId == Guid.Empty)
                        _SetClientId();
                    return _clientId;
                }
            }
        }

        private void _SetClientId()
        {
            lock (_clientIdLock)
            {
                _clientId = _GetClientId();
            }
        }

        /// <summary>
        /// Reuses the id in the ClientId file when its first line parses as a Guid; otherwise the
        /// fresh Guid is written back so later runs read the same id. If writing fails the error is
        /// only logged, and the new id is still returned for this run.
        /// </summary>
        protected virtual Guid _GetClientId()
        {
            bool shouldSave = true;
            string idPath = Path.Combine(CommonPaths.LocalAppData, _clientIdFileName);

            Guid clientId = Guid.NewGuid();

            if (File.Exists(idPath))
            {
                string idString = File.ReadLines(idPath).FirstOrDefault();
                // A failed TryParse leaves clientId as the Guid made above; shouldSave stays
                // true and that new Guid is written and returned.
                Guid storedId;
                if (!string.IsNullOrEmpty(idString) && Guid.TryParse(idString, out storedId))
                {
                    clientId = storedId;
                    shouldSave = false;
                }
            }

            if (shouldSave)
            {
                try
                {
                    File.WriteAllText(idPath, clientId.ToString("D"));
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            return clientId;
        }

        #endregion

        #region Construction
        /// <summary>
        /// With initialize false nothing is set up: _clients, LoginState, the timers and the
        /// compression object stay null.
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
        /// Although declared after the constructor, this initializer runs before the constructor
        /// body, so ClientId can take this lock when _Initialize creates the LoginState.
        /// </summary>
        private readonly object _clientIdLock = new object();

        private void _Initialize()
        {
            _ResetSecondsToShutdown();
            int activityTimeoutSeconds;
            // The setting is passed straight to Timer, whose interval is in milliseconds, so the
            // default of 60000 fires once a minute.
            bool success = Int32.TryParse(ConfigurationManager.AppSettings["ActivityTimeoutSeconds"], out activityTimeoutSeconds);
            if (!success)
                activityTimeoutSeconds = 60000; // default is every minute
            _activityTimer = new Timer(activityTimeoutSeconds);
            
            _activityTimer.Elapsed += _ActivityTimerElapsed;
            _activityTimer.Enabled = false; // Gets enabled when a client subscribes
            _clients = new List<ILocalServiceCallback>();
            // _CreateLoginState reads ClientId, which may create the id file on a first run; the
            // handler attached next drives DataSource, FileTransferService and client
            // notifications.
            LoginState = _CreateLoginState();
            LoginState.PropertyChanged += _LoginStatePropertyChanged;
            _compression = new CompressionLogics(maxLevelOfCompression: 10);
        }   

        protected virtual LoginState _CreateLoginState()
        {
            return new LoginState(ClientId.ToString("d"));
        }

        private void _ResetSecondsToShutdown()
        {
            _secondsToShutdown = _ShutdownCountdownSeconds;
        }

        /// <summary>
        /// Advances the exam on the server first and only then tells the other clients; if the
        /// server call throws, no notification is sent.
        /// </summary>
        public void MoveToNextWorkflowState(Guid examId)
        {
            DataSource.MoveToNextWorkflowState(examId);
            LocalPropertyChanged(LocalServiceHint.NewWorkflowState, examId);
        }
        #endregion
        
        #region Timer event
        /// <summary>
        /// Runs on a timer thread at each interval. The timer stays off while checking and is
        /// switched on again only when a client answers a ping or client-side tasks are still
        /// running; otherwise the shutdown countdown starts.
        /// </summary>
        private void _ActivityTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_activityTimer == null) return; // We might not have properly stopped the timer in a previous execution
            _activityTimer.Enabled = false;  // Before we do any processing we disable the timer

            // Do a ping to each client. Disable the
            // timer before pinging and enable the timer again
            // if something was alive.
            lock (_clients)
            {
                foreach (ILocalServiceCallback callback in _clients)
                {
                    try
                    {
                        // Only open WCF channels and ILightPatientState callbacks are pinged, and
                        // other callbacks are skipped. The first successful ping ends the check,
                        // so later clients are not pinged this round.
                        if (callback is ICommunicationObject && (callback as ICommunicationObject).State == CommunicationState.Opened)
                        {
                            try
                            {
                                callback.Ping();
                                if (_activityTimer != null)
                                    _activityTimer.Enabled = true;
                                return;
                            }
                            catch
                            {
                            }
                            
                        }
                        else if (callback is ILightPatientState)
                        {
                            try
                            {
                                callback.Ping();
                                if (_activityTimer != null)
                                    _activityTimer.Enabled = true;
                                return;
                            }
                            catch
                            {
                                // Ignored
                            }
                            
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            // No clients alive. Check to see if there are tasks running...

            if (TaskManager.ClientSideRunningTasksCount > 0)
            {
                // Tasks running. Put the timer back on.
                if (_activityTimer != null)
                    _activityTimer.Enabled = true;
                return;
            }

            // We're ready to shut down
            _InitiateShutdownSequence();
        }

        /// <summary>
        /// The version string is fetched once and cached until a new IsLoggedIn change clears it,
        /// then parsed on every read; with no DataSource the result is Version 0.0.
        /// </summary>
        public Version ServerVersion
        {
            get
            {
                if (DataSource == null)
                    return new Version();

                if (_serverVersion == null)
                    _serverVersion = DataSource.GetServerVersion();

                return new Version(_serverVersion);
            }
        }

        public TaskProgressView[] GetVisibleTasksForCurrentUser(bool onlyPendingUpdate)
        {
            if (DataSource == null)
                return new TaskProgressView[0];

            // Servers from 1.1 upward return compressed data-contract bytes that are decompressed
            // and deserialized here. For example, "1.1" or "2.0" takes this path, while "1.0.9"
            // falls back to the plain array call.
            if (ServerVersion >= new Version(1, 1))
            {
                byte[] dt = DataSource.GetVisibleTasksForCurrentUser2(onlyPendingUpdate);
                return Tools.DataContractDeserialize<TaskProgressView[]>(_compression.Decompress(dt));
            }
            
            return DataSource.GetVisibleTasksForCurrentUser(onlyPendingUpdate);
        }

        /// <summary>
        /// Starts the countdown: it stops the activity timer, shows the first balloon with the full
        /// count and then ticks once a second.
        /// </summary>
        private void _InitiateShutdownSequence()
        {
            // A countdown that is already running is kept as it is
            if (_shutdownTimer != null && _shutdownTimer.Enabled)
                return;

            // Stop the activity timer and start a countdown timer
            if (_activityTimer != null)
                _activityTimer.Enabled = false;

            // The first message shows the full count, for example 5, and lowers the counter to 4
            // before the first tick.
            if (NewBalloonMessage != null)
                NewBalloonMessage(this, new BalloonMessageEventArgs(StringLoader.LoadString("PatientClientAutoShutdownTitleString"), _GetPatientClientAutoShutdownMessageString(), ClientLogicsMessageType.Warning));

            // A new timer is built each time because _StopShutdownTimer disposes the previous one
            // and sets the field to null.
            _shutdownTimer = new Timer(1000);
            _shutdownTimer.Elapsed += _ShutdownCountdown;
            _shutdownTimer.Enabled = true;
            _shutdownTimer.Start();

            // Raised once the countdown has begun, not when the process ends.
            if (ShuttingDown != null)
                ShuttingDown(this, EventArgs.Empty);
        }

        /// <summary>
        /// Formats the current count and then decrements it (post-decrement), so every message
        /// built moves the countdown one step.
        /// </summary>
        private string _GetPatientClientAutoShutdownMessageString()
        {
            return String.Format(StringLoader.LoadString("PatientClientAutoShutdownMessageString"), _secondsToShutdown--);
        }

        /// <summary>
        /// Trace with a count of 5: the start shows 5, ticks one to four show 4, 3, 2 and 1 as
        /// message-only updates, and the fifth tick finds 0 and shuts down about five seconds after
        /// the start.
        /// </summary>
        private void _ShutdownCountdown(object sender, EventArgs e)
        {
            if (_secondsToShutdown <= 0)
            {
                // Stop the timer and execute shutdown
                _ExecuteShutdown();
            }
            else
            {
                string messageString = _GetPatientClientAutoShutdownMessageString();

                if (NewBalloonMessage != null)
                    NewBalloonMessage(this, new BalloonMessageEventArgs(messageString));
            }
        }

        /// <summary>
        /// Stops both timers, then removes this instance from the factory, which also logs it out.
        /// A subscriber of ExecuteShutdown takes over ending the application; without one the
        /// process exits with code 0.
        /// </summary>
        protected virtual void _ExecuteShutdown()
        {
            _StopAllTimers();
            ClientLogicsFactory.CloseInstance(this);

            if (ExecuteShutdown != null)
                ExecuteShutdown(this, EventArgs.Empty);
            else
                Environment.Exit(0);
        }

        /// <summary>
        /// Does nothing unless a countdown is running. Otherwise it drops the countdown timer,
        /// restores the full count for next time, raises ShutdownCancelled and resumes the activity
        /// checks.
        /// </summary>
        private void _CancelShutdown()
        {
            if (_shutdownTimer == null || !_shutdownTimer.Enabled)
                return;
            _StopShutdownTimer();
            _ResetSecondsToShutdown();
            if (ShutdownCancelled != null)
                ShutdownCancelled(this, EventArgs.Empty);
            _activityTimer.Enabled = true;
        }

        /// <summary>
        /// Disposes the timer and sets the field to null, so later checks see no pending countdown.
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
        #endregion

        #region Public methods and properties
        /// <summary>
        /// Builds a fresh snapshot on each read from a new ConnectionsViewModel, wrapping each
        /// connection in a ConnectionInfo.
        /// </summary>
        public IConnectionInfo[] Connections
        {
            get
            {
                ConnectionsViewModel connectionsViewModel = new ConnectionsViewModel();
                IConnection[] connections = connectionsViewModel.Connections;
                List<IConnectionInfo> connectionInfoList = new List<IConnectionInfo>();
                foreach (IConnection connection in connections)
                {
                    ConnectionInfo connectionInfo = new ConnectionInfo(connection as IConnectionInfo);
                    connectionInfoList.Add(connectionInfo);
                }
                return connectionInfoList.ToArray();
            }
        }

        /// <summary>
        /// Notifies every subscriber except the one whose WCF call is running now, so the caller is
        /// not told of its own change. WCF channels that are not open are collected and removed
        /// after the loop, because the list cannot change while ForEach walks it. Callbacks that
        /// are not WCF channels are always notified, and a send error is swallowed per client.
        /// </summary>
        public void LocalPropertyChanged(LocalServiceHint hint, Guid uniqueId)
        {
            lock (_clients)
            {
                // Copy when eventually removing items in list
                var toBeRemoved = new List<ILocalServiceCallback>();
                _clients.ForEach(callback =>
                {
                    try
                    {
                        ILocalServiceCallback currentCallback = null;
                        if (OperationContext.Current != null)
                            currentCallback = OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();

                        if (callback is ICommunicationObject &&
                            (callback as ICommunicationObject).State != CommunicationState.Opened)
                        {
                            toBeRemoved.Add(callback);
                        }
                        else
                        {
                            if (currentCallback != callback)
                                callback.LocalPropertyChanged(hint, uniqueId);
                        }
                    }
                    catch
                    {
                        // Couldn't communicate to client. That's too bad...
                    }
                });

                foreach (var c in toBeRemoved)
                    _clients.Remove(c);
            }
        }

        /// <summary>
        /// Removes the calling WCF client first. With force it shuts down at once; otherwise it
        /// starts the countdown only when no WCF-channel callbacks remain and no client-side task
        /// runs. Callbacks that are not ICommunicationObject do not count as active. Every
        /// exception is swallowed.
        /// </summary>
        public void TryClosePatientClient(bool force)
        {
            try
            {
                if (OperationContext.Current != null)
                {
                    ILocalServiceCallback currentCallback =
                        OperationContext.Current.GetCallbackChannel<ILocalServiceCallback>();
                    lock (_clients)
                        _clients.Remove(currentCallback);
                }

                if (force)
                {
                    _ExecuteShutdown();
                    return;
                }
                int activeCallbacksCount =
                    _clients.Where(c => c is ICommunicationObject).Count();
                if (activeCallbacksCount == 0 && TaskManager.ClientSideRunningTasksCount == 0)
                {
                    _OnLastClientDisconnected();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Overridable hook for the moment the last client leaves; by default it starts the same
        /// countdown as an idle activity check.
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
        /// Called from _ExecuteShutdown; afterwards both timer fields are null.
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
        #endregion

        #region Events
        public event EventHandler ShuttingDown;
        public event EventHandler ExecuteShutdown;
        public event EventHandler ShutdownCancelled;
        public event EventHandler<BalloonMessageEventArgs> NewBalloonMessage;
        public event EventHandler<TooltipMessageEventArgs> NewTooltipMessage;
        #endregion

        #region ILocalServiceCallback Methods
        /// <summary>
        /// Update the clients with new progress information
        /// </summary>
        /// <param name="tasks">Tasks with new progress</param>
        public void NotifyTasksProgressChanged(TaskInfo[] tasks)
        {
            // tasks must not be null, since Count() throws on null. A client that fails is logged,
            // and the rest still get the update.
            if (tasks.Count() == 0 || _clients == null)
                return;
            lock (_clients)
            {
                foreach (ILocalServiceCallback client in _clients)
                {
                    try
                    {
                        client.UpdateTasks(tasks);
                    }
                    catch (Exception exc)
                    {
                        _logger.Error(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Same per-client pattern as NotifyTasksProgressChanged, but with no empty check, so an
        /// empty array is still sent to clients.
        /// </summary>
        public void NotifyTasksHidden(Guid[] taskIds)
        {
            lock (_clients)
            {
                foreach (ILocalServiceCallback client in _clients)
                {
                    try
                    {
                        client.HideTasks(taskIds);
                    }
                    catch (Exception exc)
                    {
                        _logger.Error(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any pending shutdown first, so a client that connects during the countdown keeps
        /// the process alive, and a callback already in the list is not added again. If a user is
        /// already logged in, the new client is told IsLoggedIn on a background task so this call
        /// returns without waiting for it. A failure is logged and returned to the WCF caller as a
        /// FaultException with the full exception text.
        /// </summary>
        public void SubscribeClient(ILocalServiceCallback callback)
        {
            try
            {
                _CancelShutdown();
                lock (_clients)
                {
                    if (!_clients.Contains(callback))
                        _clients.Add(callback);
                }

                if (LoginState.IsLoggedIn)
                    Task.Factory.StartNew(() => callback.LoginPropertyChanged("IsLoggedIn"));
                    
                _activityTimer.Enabled = true;
                
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
                throw new FaultException(exc.ToString());
            }
        }
        #endregion

        #region Logon logics
        /// <summary>
        /// When the login state is changed, we tell the clients about this event.
        /// </summary>
        private void _LoginStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the service references in step with LoginState first; a reconnect refreshes
            // both the data source and the file transfer service.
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

            // Only these three changes reach clients; a new login also clears the cached server
            // version so that ServerVersion asks the server again.
            if (e.PropertyName == "IsLoggedIn" || e.PropertyName == "IsReconnecting" || e.PropertyName == "Reconnected")
            {
                if (e.PropertyName == "IsLoggedIn")
                {
                    _serverVersion = null;
                }

                lock (_clients)
                {
                    // Copy when eventually removing items in list
                    var toBeRemoved = new List<ILocalServiceCallback>();
                    _clients.ForEach(callback =>
                    {
                        try
                        {
                            // Channels that are not open are dropped instead of notified; a failed
                            // send is logged, but that client stays in the list.
                            if (callback is ICommunicationObject && (callback as ICommunicationObject).State != CommunicationState.Opened)
                            {
                                toBeRemoved.Add(callback);
                            }
                            else
                            {
                                callback.LoginPropertyChanged(e.PropertyName);
                            }
                        }
                        catch (Exception x)
                        {
                            _logger.Error("Error sending login property changed to client", x);
                        }
                    });

                    foreach (var c in toBeRemoved)
                        _clients.Remove(c);
                }
            }
        }
        #endregion

        /// <summary>
        /// Pings each client while walking a copy of the list, so removing inside the loop is
        /// allowed. Only a CommunicationException removes a client; any other error is logged and
        /// the client is kept.
        /// </summary>
        internal void CleanupClients()
        {
            lock (_clients)
            {
                foreach (ILocalServiceCallback client in _clients.ToList())
                {
                    try
                    {
                        client.Ping();
                    }
                    catch (CommunicationException)
                    {
                        _clients.Remove(client);
                    }
                    catch (Exception exc)
                    {
                        _logger.Error("### Error when cleaning up clients: ", exc);
                    }
                }
            }

        }

        /// <summary>
        /// Checks the target, asks the server to export the exam and hands the transfer to an
        /// ExamExport. Any error reaches the WCF caller as a FaultException that carries only the
        /// message.
        /// </summary>
        public void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
        {
            try
            {
                // destLocation must name a file: a bare root such as "C:\" or an existing folder
                // is refused, and an existing file is deleted before the export starts.
                if (Path.GetPathRoot(destLocation) == destLocation || Directory.Exists(destLocation))
                    throw new ArgumentException("A file name must be specified");

                if (File.Exists(destLocation))
                    File.Delete(destLocation);

                IConnection currentConnection = LoginState.CurrentConnection;
                Guid taskId;
                Guid accessCode;
                var exportLocation = DataSource.ExportExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);


                // For exams that are not local, the returned location is mapped to one reachable
                // through the current connection.
                if (!DataSource.IsLocal(examId))
                {
                    exportLocation = SignumPorts.GetDefaultExportConnection(currentConnection, exportLocation);
                }
                
                // Only an .ieegz extension, in any letter case, gives false: "exam.IEEGZ" gives
                // false, while "exam.zip" or a name without an extension gives true.
                bool shouldUnzip = !Path.GetExtension(destLocation).Equals(".ieegz", StringComparison.OrdinalIgnoreCase);

                ExamExport examExport = _CreateExamExport(examId, destLocation, shouldUnzip, taskId, exportLocation);

                // A non-empty access code granted by the server is released once the export
                // finishes, provided a data source still exists by then.
                if (accessCode != Guid.Empty)
                    examExport.Finished += () =>
                    {
                        if (DataSource != null)
                            DataSource.ReleaseAccess(accessCode);
                    };

            }
            catch (Exception x)
            {
                throw new FaultException(x.Message);
            }
        }

        /// <summary>
        /// Overridable so that subclasses can build their own ExamExport.
        /// </summary>
        protected virtual ExamExport _CreateExamExport(Guid examId, string destLocation, bool unzip, Guid taskId, string source)
        {
            return new ExamExport(this, examId, taskId, source, destLocation, unzip);
        }

        public virtual string LoadString(string resourceKey)
        {
            return StringLoader.LoadString(resourceKey);
        }

        /// <summary>
        /// Closes the task manager unless told not to, then logs out only while a login is active;
        /// ClientLogicsFactory.CloseInstance calls this with the default.
        /// </summary>
        public void Logout(bool stopTaskManager = true)
        {
            if (stopTaskManager)
                TaskManager.Close(true);

            if (LoginState.IsLoggedIn)
                LoginState.Logout();
        }

        /// <summary>
        /// Number of subscribed callbacks, read without taking the list lock.
        /// </summary>
        public int ClientCount
        {
            get
            {
                return _clients.Count;
            }
        }
    }
}
