/*
 * Runs a server's lifecycle for both a console host and a Windows service. Start runs _Initialize
 * and then the start steps on a new thread, Stop runs the stop steps on the caller's thread, and
 * Restart stops and starts again on a worker thread guarded by a static lock. These steps move
 * Status through Initializing, Starting, Started, Stopping and Stopped; every change raises
 * StatusChanged, and any caught exception sets Error. Subclasses supply ServerName, _Start and
 * _Stop, and can override _Initialize and the admin-host hooks. Console output can be redirected
 * into ConsoleMessageReady, which the admin host and the hosting service or UI listen to.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.License;
using ralvaTra.Patient.Server.Data;
using log4net;

namespace ralvaTra.Server.Logics.Common
{
    /// <summary>
    /// Helper code that will be used both in the Console App and in the Service. It implements the admins communication channel for restarting and get information about the configuration.
    /// </summary>
    public abstract class ServerLogicsBase
    {
        #region Fields

        private static ILog _logger = LogManager.GetLogger(typeof(ServerLogicsBase));
        private MessageWriter _messageWriter;
        protected ServiceHost _adminHost;
        /// <summary>
        /// The lock is static, so it is shared by every instance in the process, while the
        /// _restarting flag it guards is kept per instance.
        /// </summary>
        private static readonly object _restartLock = new object();
        private ServerStatus _status;
        private bool _restarting;
        protected string _adminHostName;
        private string _serialNumber;
        #endregion

        #region Abstract Member

        public abstract string ServerName { get; }
        protected abstract void _Start();
        protected abstract void _Stop();

        #endregion

        #region Properties
        /// <summary>
        /// This property is set to false by the console, and true by the service.
        /// </summary>
        public bool RedirectConsoleOutput { get; set; }

        /// <summary>
        /// Returns the text after the last '=' in the certificate subject; for example, "CN=ABC123"
        /// gives "ABC123", and a subject with no '=' is returned whole.
        /// </summary>
        public string GetSerialNumber() {
            CertificateLogic certificateLogic = new CertificateLogic();
            if (certificateLogic != null) {
                    return certificateLogic.Subject().Split('=').Last();
            }
            else return null;
        }

        public string SerialNumber
        {
            get {
                // The certificate is read again on every get, so the cached field always holds the
                // most recent read.
                _serialNumber = GetSerialNumber();
                return _serialNumber; 
            }

        }

        #endregion

        #region Events

        public event EventHandler<MessageEventArgs> ConsoleMessageReady;

        public event EventHandler<MessageEventArgs> ToolTipMessageReady;

        public event EventHandler StatusChanged;

        public event EventHandler ClearConsole;
        #endregion

        #region Ctors

        public ServerLogicsBase()
        {
            // The default is to redirect console output; StartFromConsole turns it off before
            // starting.
            RedirectConsoleOutput = true;

        }
        #endregion

        #region Methods

        /// <summary>
        /// Replaces the process-wide Console.Out with a MessageWriter, so every Console.Write is
        /// raised through ConsoleMessageArrived and then forwarded as ConsoleMessageReady.
        /// </summary>
        protected virtual void _InitializeListeners()
        {
            if (RedirectConsoleOutput)
            {
                _messageWriter = new MessageWriter();
                _messageWriter.ConsoleMessageArrived += _ConsoleMessageArrived;
                Console.SetOut(_messageWriter);
            }
        }

        private void _ConsoleMessageArrived(object sender, MessageEventArgs e)
        {
            _SendConsoleMessage(e.Message);
        }

        protected void _SendConsoleMessage(string message)
        {
            // With no subscribers, the message is dropped.
            if (ConsoleMessageReady != null)
            {
                ConsoleMessageReady(this, new MessageEventArgs(message));
            }
        }

        protected void _SendConsoleMessage(String format, params object[] args)
        {
            // A format string whose placeholders do not match args throws FormatException here,
            // before any event is raised.
            var message = String.Format(format, args);
            _SendConsoleMessage(message);
        }

        protected void _SendToolTipMessageReady(string message)
        {
            if (ToolTipMessageReady != null)
            {
                ToolTipMessageReady(this, new MessageEventArgs(message));
            }
        }

        protected void _SendStatusChanged()
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, EventArgs.Empty);
            }
        }

        protected void _SendClearConsole()
        {
            if (ClearConsole != null)
            {
                ClearConsole(this, EventArgs.Empty);
            }
        }

        public ServerStatus Status
        {
            get { return _status; }
            protected set
            {
                // Setting the same status again raises no event, so listeners only see real
                // transitions.
                if (_status == value) return;

                _status = value;
                _SendStatusChanged();

                // Entering Error also pushes an "Error!" tooltip after StatusChanged has fired.
                if (_status==ServerStatus.Error)
                {
                    _SendToolTipMessageReady("Error!");
                }
            }
        }

        /// <summary>
        /// Start the Server
        /// </summary>
        public void Start()
        {
            // Start returns at once, and initialization and startup continue on this thread. A
            // failure in either step is logged and ends in Error status instead of being thrown to
            // the caller.
            Thread startThread = new System.Threading.Thread(() =>
            {
                try
                {
                    _ExecuteInitialize();
                    _ExecuteStart();
                }
                catch (Exception ex)
                {
                    _HandleException(ex, string.Format("Error when starting {0}: ",ServerName));
                }
            });

            startThread.Start();
        }

        /// <summary>
        /// Stop the server
        /// </summary>
        public void Stop()
        {
            try
            {
                // Unlike Start, stopping runs synchronously, so the caller waits for _Stop to
                // finish.
                _ExecuteStop();
            }
            catch (Exception ex)
            {
                _HandleException(ex,string.Format( "Error when stopping {0}: ",ServerName));
            }
        }

        /// <summary>
        /// Restart the server
        /// </summary>
        /// <returns>True if the restat sequence is started (if the server is currently not performing any other operations</returns>
        public bool Restart()
        {
            // The parameterless overload also stops and restarts the admin host.
            return Restart(true);
        }

        public bool Restart(bool restartAdminHost)
        {
            // True when _status has no flag bits outside ServerStatus.Busy, which includes _status
            // equal to Busy and a zero status; in that case no restart is attempted.
            if ((_status & ServerStatus.Busy) == _status)
            {
                return false;
            }

            // Only one restart can run at a time: a second call made while the flag is set returns
            // false without starting another thread.
            lock (_restartLock)
            {
                if (_restarting)
                {
                    return false;
                }
                _restarting = true;
            }

            Thread startThread = new System.Threading.Thread(() =>
            {
                try
                {
                    // The console is cleared first, so that listeners only hold output from the
                    // new run.
                    _SendClearConsole();
                    _logger.Info("Restarting ...");
                    _SendToolTipMessageReady("Restarting ...");
                    _ExecuteStop(restartAdminHost);
                    _ExecuteStart(restartAdminHost);

                }
                catch (Exception ex)
                {
                    _HandleException(ex, "Error when re-starting Patient.Server: ");
                }
                finally
                {
                    // The flag is reset in finally, so a failed restart still allows a later one.
                    lock (_restartLock)
                    {
                        _restarting = false;
                    }
                }
            });
            startThread.Start();
            return true;
        }

        private void _ExecuteInitialize()
        {
            // Status is set before the subclass's _Initialize runs, so listeners see Initializing
            // while its work is under way.
            Status = ServerStatus.Initializing;
            _Initialize();
        }

        private void _ExecuteStart()
        {
            _ExecuteStart(true);
        }

        private void _ExecuteStart(bool startAdminHost)
        {
            // Order: Starting, then the admin host (if requested), then the subclass start, then
            // Started. If _Start throws, Started is never set and the caller's handler sets Error.
            Status = ServerStatus.Starting;

            if (startAdminHost)
            {
                _StartAdminHost();
            }
            _Start();
            Status = ServerStatus.Started;
        }

        private void _ExecuteStop()
        {
            _ExecuteStop(true);
        }

        private void _ExecuteStop(bool stopAdmingHost)
        {
            // The admin host is stopped before the subclass's _Stop, so a connected admin client
            // gets the offline notice before the services go down.
            Status = ServerStatus.Stopping;
            if (stopAdmingHost)
            {
                _StopAdminHost();
            }
            _Stop(); 
            Status = ServerStatus.Stopped;
        }

        protected virtual void _Initialize()
        {
            // Makes relative paths resolve against the folder of the executing assembly instead of
            // the folder the process was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            _SendToolTipMessageReady("Starting from " + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            _logger.Debug(String.Format("Starting {0} from: {1}", ServerName,Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)));

        }

        /// <summary>
        /// Empty by default, so no admin host runs unless a subclass overrides this.
        /// </summary>
        protected virtual void _StartAdminHost()
        {


        }
        /// <summary>
        /// The service type is AdminHost, which resolves this logics instance from the Unity
        /// container.
        /// </summary>
        protected virtual ServiceHost _CreateAdminHost()
        {
            return new ServiceHost(typeof(AdminHost));
        }

        /// <summary>
        /// Allows one connection at a time, near-maximum message and quota sizes, a nesting depth
        /// of 10, and a seven-day receive timeout, so an idle admin session stays open that long.
        /// </summary>
        private Binding _CreateNamedPipeBinding()
        {
            return new NetNamedPipeBinding
            {
                Name = "LocalNamedPipe",
                MaxConnections = 1,
                MaxBufferPoolSize = int.MaxValue - 1,
                MaxBufferSize = int.MaxValue - 1,
                MaxReceivedMessageSize = int.MaxValue - 1,
                ReceiveTimeout = TimeSpan.FromDays(7),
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
            // A WCF host in the Faulted state throws on Close, so closed and faulted hosts are
            // skipped.
            if (_adminHost != null && _adminHost.State != CommunicationState.Closed && _adminHost.State != CommunicationState.Faulted)
            {
                _adminHost.Close();
            }
        }

        /// <summary>
        /// A client that has already disconnected raises CommunicationException, which is ignored
        /// because the offline notice is best effort; any other error is logged.
        /// </summary>
        private static void _NotifyServiceOffline()
        {
            if (AdminHost.CurrentCallback != null)
            {
                try
                {
                    AdminHost.CurrentCallback.NotifyServiceOffline();
                }
                catch (CommunicationException)
                {
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        protected virtual void _HandleException(Exception ex, string message)
        {
            // Only a ServerNotConfiguredException wrapped exactly one level deep gets the
            // configuration hint, which is logged in place of the exception itself.
            if (ex.InnerException is ServerNotConfiguredException)
            {
                _logger.Error("The Server has not been configured. Please start the Patient.Server.Config.exe and configure the server.");    
            }
            else {
               _logger.Error(message, ex);
            }
            // Every handled exception ends in Error status, which also raises StatusChanged and
            // the "Error!" tooltip.
            Status = ServerStatus.Error;
        }
#region EventHandlers
		/// <summary>
		/// The stop and the start are guarded separately, so a failed stop of the faulted host
		/// still lets a new one be started.
		/// </summary>
		protected void _AdminHostFaulted(object sender, EventArgs e)
		{
			try
			{
				_StopAdminHost();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
			try
			{
				_StartAdminHost();
			}
			catch (Exception ex)
			{

				_logger.Error(ex);
			}
		}
        /// <summary>
        /// Any faulted service only moves the status to Error; it does not stop or restart
        /// anything.
        /// </summary>
        protected void _ServiceFaulted(object sender, EventArgs e)
        {
            Status = ServerStatus.Error;
        }
        #endregion
        #endregion
    }
}
