/*
 * Drives a server's lifecycle: Start and Restart run initialization, admin-host setup and the
 * derived _Start/_Stop on background threads, while Stop runs on the caller's thread. Each phase
 * moves Status through Initializing, Starting, Started, Stopping and Stopped, and every change
 * raises StatusChanged, so listeners see the sequence as it happens. Console output can be
 * redirected into ConsoleMessageReady, which the service base buffers and AdminHost forwards to an
 * admin client. The admin host is a WCF named-pipe service, and derived classes must name it
 * through _adminHostName before it starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using ralvaTra.Server.Data;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.Data.License;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;
using Toolbox.Utils.Wcf;

namespace ralvaTra.Server.Logics.Common
{
    /// <summary>
    /// Flag values are powers of two so Busy can combine the three transitional states; Busy equals
    /// 11 (1 + 2 + 8).
    /// </summary>
    [Flags]
    public enum ServerStatus
    {
        NA = 0,
        Initializing = 1,
        Starting = 2,
        Started = 4,
        Stopping = 8,
        Stopped = 16,
        Warning = 32,
        Error = 64,
        
        // Combinations:
        Busy = Initializing | Starting | Stopping
    }

    public abstract class ServerLogicsBase
    {
        #region Public Events

        public event EventHandler<MessageEventArgs> ConsoleMessageReady;
        public event EventHandler<MessageEventArgs> ToolTipMessageReady;
        public event EventHandler StatusChanged;
        public event EventHandler ClearConsole;

        #endregion

        #region Private Fields

        private MessageWriter _messageWriter;
        protected ServiceHost _adminHost;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ServerLogicsBase));
        private static readonly Object _restartLock = new Object();

        #endregion

        public ServerLogicsBase()
        {
            RedirectConsoleOutput = true;
        }

        #region Public Properties

        public bool RedirectConsoleOutput { get; set; }
        public abstract string ServerName { get; }

        /// <summary>
        /// Takes the text after the last '=' in the certificate subject, so a subject of
        /// "CN=ABC123" yields "ABC123".
        /// </summary>
        public string GetSerialNumber() {
            CertificateLogic certificateLogic = new CertificateLogic();
            if (certificateLogic != null) {
                    return certificateLogic.Subject().Split('=').Last();
            }
            else return null;
        }

        /// <summary>
        /// Rereads the certificate on every access and caches the result in _serialNumber.
        /// </summary>
        public string SerialNumber
        {
            get {
                _serialNumber = GetSerialNumber();
                return _serialNumber; 
            }

        }

        /// <summary>
        /// When redirection is on, every Console write goes through MessageWriter and reaches
        /// ConsoleMessageReady; StartFromConsole turns it off so output stays on the real console.
        /// </summary>
        protected virtual void _InitializeListeners()
        {
            if(RedirectConsoleOutput)
            {
                _messageWriter = new MessageWriter();
                _messageWriter.ConsoleMessageArrived += _ConsoleMessageArrived;
                Console.SetOut(_messageWriter);
            }
        }

        #endregion

        private void _ConsoleMessageArrived(object sender, MessageEventArgs e)
        {
            _SendConsoleMessage(e.Message);
        }

        /// <summary>
        /// With no subscribers the message is dropped.
        /// </summary>
        protected void _SendConsoleMessage(string message)
        {
            if(ConsoleMessageReady != null)
                ConsoleMessageReady(this, new MessageEventArgs(message));
        }

        protected void _SendConsoleMessage(string format, params object[] args)
        {
            string message = string.Format(format, args);
            _SendConsoleMessage(message);
        }

        protected void _SendToolTipMessageReady(string message)
        {
            if(ToolTipMessageReady != null)
                ToolTipMessageReady(this, new MessageEventArgs(message));
        }

        protected void _SendStatusChanged()
        {
            if(StatusChanged != null)
                StatusChanged(this, EventArgs.Empty);
        }

        protected void _SendClearConsole()
        {
            if(ClearConsole != null)
                ClearConsole(this, EventArgs.Empty);
        }

        public ServerStatus Status
        {
            get { return _status; }

            // Setting the same value again raises nothing, so StatusChanged fires once per actual
            // transition; entering Error also raises an "Error!" tooltip.
            protected set
            {
                if(_status == value) return;
                _status = value;
                _SendStatusChanged();
                if(_status == ServerStatus.Error)
                {
                    _SendToolTipMessageReady("Error!");
                }
            }
        }

        #region Server Activation

        /// <summary>
        /// Returns at once; initialization and start run on a new thread, and any failure there
        /// ends in _HandleException, which sets Status to Error.
        /// </summary>
        public void Start()
        {
            var start = new Thread(() =>
            {
                try
                {
                    _ExecuteInitialize();
                    _ExecuteStart();
                }
                catch(Exception ex)
                {
                    _HandleException(ex, String.Format("Error when starting {0}: ", ServerName));
                }
            });
            start.Start();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and always stops the admin host too.
        /// </summary>
        public void Stop()
        {
            try
            {
                _ExecuteStop();
            }
            catch(Exception ex)
            {
                _HandleException(ex, String.Format("Error when stopping {0}: ", ServerName));
            }
        }

        public bool Restart()
        {
            return Restart(true);
        }

        /// <summary>
        /// Returns true only when a restart thread was launched; false means the server was in a
        /// transitional state or a restart was already under way.
        /// </summary>
        public bool Restart(bool restartAdminHost)
        {
            // True when every set bit of the status lies in Busy: Stopping (8 & 11 = 8) refuses,
            // Started (4 & 11 = 0) proceeds, and NA (0 & 11 = 0) also refuses.
            if((_status & ServerStatus.Busy) == _status)
                return false;
            // The lock makes checking and setting _restarting atomic, so two simultaneous calls
            // cannot both start a restart thread.
            lock(_restartLock)
            {
                if(_restarting)
                    return false;
                _restarting = true;
            }
            var restart = new Thread(() =>
            {
                try
                {
                    _SendClearConsole();
                    _logger.Info("Restarting ...");
                    _SendToolTipMessageReady("Restarting ...");
                    _ExecuteStop(restartAdminHost);
                    _ExecuteStart(restartAdminHost);
                }
                catch(Exception ex)
                {
                    _HandleException(ex, "Error when re-starting Patient.Server: ");
                }
                finally
                {
                    // Cleared in finally so a failed restart does not block later ones.
                    lock(_restartLock)
                    {
                        _restarting = false;
                    }
                }
            });
            restart.Start();
            return true;
        }

        private void _ExecuteInitialize()
        {
            Status = ServerStatus.Initializing;
            _InitializeListeners();
            _Initialize();
        }

        private void _ExecuteStart()
        {
            _ExecuteStart(true);
        }
      
        /// <summary>
        /// Passing false leaves the existing admin host untouched; Status becomes Started only
        /// after _Start returns without throwing.
        /// </summary>
        private void _ExecuteStart(bool startAdminHost)
        {
            Status = ServerStatus.Starting;

            if(startAdminHost)
                _StartAdminHost();
            _Start();
            Status = ServerStatus.Started;
        }

        private void _ExecuteStop()
        {
            _ExecuteStop(true);
        }

        /// <summary>
        /// The admin host is stopped before _Stop so the connected client is told the service is
        /// going offline first.
        /// </summary>
        private void _ExecuteStop(bool stopAdminHost)
        {
            Status = ServerStatus.Stopping;
            if (stopAdminHost)
                _StopAdminHost();
            _Stop();
            Status = ServerStatus.Stopped;
        }

        protected virtual void _Initialize()
        {
            // Makes relative paths resolve against the folder holding this assembly rather than
            // the folder the process was launched from.
            string dirname = Assembly.GetExecutingAssembly().Location;
            dirname = Path.GetDirectoryName(dirname);
            Directory.SetCurrentDirectory(dirname);
            _SendToolTipMessageReady("Starting from " + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            _logger.Debug(string.Format("Starting {0} from: {1}", ServerName, Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)));
        }

        protected abstract void _Start();

        protected abstract void _Stop();

        /// <summary>
        /// Derived classes must set _adminHostName first; the endpoint address is the named-pipe
        /// base address followed by that name.
        /// </summary>
        protected virtual void _StartAdminHost()
        {
            if (string.IsNullOrEmpty(_adminHostName))
                throw new InvalidOperationException("_adminHostName hasn't been set!");
            _adminHost = _CreateAdminHost();
            _adminHost.Description.Behaviors.Add(new CustomErrorHandlerBase());
            _adminHost.AddServiceEndpoint(typeof(IServerAdmin), _CreateNamedPipeBinding(),
                new Uri(string.Format("{0}/{1}", AdminHosts.NamedPipeBaseAddress, _adminHostName)));
            // The host has one endpoint, added just above, so Endpoints[0] is that IServerAdmin
            // endpoint; raising MaxItemsInObjectGraph lets large object graphs serialize.
            foreach (OperationDescription operation in _adminHost.Description.Endpoints[0].Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                behavior.MaxItemsInObjectGraph = int.MaxValue - 1;
            }
            _adminHost.Open();
        }

        protected virtual ServiceHost _CreateAdminHost()
        {
            return new ServiceHost(typeof(AdminHost));
        }

        private Binding _CreateNamedPipeBinding()
        {
            // Allows one connection at a time, keeps an idle session open for up to seven days,
            // and sets very large size limits but a nesting depth of only 10.
            return new NetNamedPipeBinding()
            {
                Name = "LocalNamedPipe",
                MaxConnections = 1,
                MaxBufferPoolSize = int.MaxValue - 1,
                MaxBufferSize = int.MaxValue - 1,
                MaxReceivedMessageSize = int.MaxValue - 1,
                ReceiveTimeout = TimeSpan.FromDays(7.0),
                ReaderQuotas =
                {
                    MaxDepth = 10,
                    MaxStringContentLength = int.MaxValue - 1,
                    MaxArrayLength = int.MaxValue - 1,
                    MaxBytesPerRead = int.MaxValue - 1,
                    MaxNameTableCharCount = int.MaxValue - 1
                }
            };
        }

        protected virtual void _StopAdminHost()
        {
            _NotifyServiceOffline();
            // Close is skipped for hosts that are already closed or faulted, since closing a
            // faulted host throws.
            if (_adminHost != null && _adminHost.State != CommunicationState.Closed && _adminHost.State != CommunicationState.Faulted)
                _adminHost.Close();
        }

        private static void _NotifyServiceOffline()
        {
            // A CommunicationException is expected when the client is already gone, so only other
            // errors are logged.
            if (AdminHost.CurrentCallback != null)
            {
                try
                {
                    AdminHost.CurrentCallback.NotifyServiceOffline();
                }
                catch (CommunicationException)
                {
                    // The server couldn't reach the client...just ignore.
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        #endregion

        #region Error Handling

        protected virtual void _HandleException(Exception ex, String message)
        {
            // A ServerNotConfiguredException wrapped as the inner exception gets a fixed
            // configuration hint instead of the full exception.
            if (ex.InnerException is ServerNotConfiguredException)
            {
                _logger.Error("The Server has not been configured. Please start the Patient.Server.Config.exe and configure the server.");
            }
            else
            {
                _logger.Error(message, ex);
            }
            Status = ServerStatus.Error;
        }

        /// <summary>
        /// Stop and start are guarded separately so a failure while stopping still lets the host be
        /// recreated.
        /// </summary>
        protected void _AdminHostFaulted(object sender, EventArgs e)
        {
            try
            {
                _StopAdminHost();
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
            try
            {
                _StartAdminHost();
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Has the event-handler signature, so it can be attached to a faulted event; it only sets
        /// Status to Error, which raises StatusChanged and the error tooltip.
        /// </summary>
        protected void _ServiceFaulted(object sender, EventArgs e)
        {
            Status = ServerStatus.Error;
        }

        #endregion

        private ServerStatus _status;
        /// <summary>
        /// Guarded by _restartLock; true while a restart thread is running.
        /// </summary>
        private bool _restarting;
        /// <summary>
        /// Pipe endpoint name; a derived class must set it before the admin host starts.
        /// </summary>
        protected string _adminHostName;
        private string _serialNumber;
    }
}
