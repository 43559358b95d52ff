/*
 * Hosts a ServerLogicsBase inside a Windows service. The constructor has the derived class create
 * the logics, registers it in Unity for AdminHost to resolve, and subscribes to its events.
 * Console messages are buffered in a StringBuilder, which is logged when the server reaches
 * Started or Error and cleared on restart or after an error is logged. Service start, stop and
 * shutdown are passed straight to the logics object.
 */
using System;
using System.ServiceProcess;
using System.Text;
using log4net;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;

namespace ralvaTra.Server.Logics.Common
{
    /// <summary>
    /// Defines standard methods that every deriving ralvaTra Service must implement to handle
    /// consistent start/stop.
    /// </summary>
    public class ralvaTraServiceBase : ServiceBase
    {
        #region Private Fields

        /// <summary>
        /// Set by the derived _CreateServerLogics; if it is left null, nothing is registered or
        /// subscribed.
        /// </summary>
        protected ServerLogicsBase _logics;
        protected StringBuilder _consoleBuilder;
        private static ILog _logger = LogManager.GetLogger(typeof (ralvaTraServiceBase));

        #endregion

        #region Lifecycle

        public ralvaTraServiceBase()
            :base()
        {
            _consoleBuilder = new StringBuilder();
            // Virtual call from the constructor: the derived override runs before the derived
            // constructor's own body.
            _CreateServerLogics();
            if(_logics != null)
            {
                // Registration has to happen here because every AdminHost instance resolves
                // ServerLogicsBase from this container.
                UnityResolver.UnityContainer.RegisterInstance<ServerLogicsBase>(_logics);
                _logics.ConsoleMessageReady += _LogicsConsoleMessageReady;
                _logics.ClearConsole += _LogicsClearConsole;
                _logics.ToolTipMessageReady += _LogicsToolTipMessageReady;
                _logics.StatusChanged += _LogicsStatusChanged;
            }
        }
        
        #endregion

        /// <summary>
        /// Turning redirection off before starting leaves output on the real console, so it is
        /// neither buffered nor forwarded to an admin client.
        /// </summary>
        public void StartFromConsole()
        {
            _logics.RedirectConsoleOutput = false;
            OnStart(null);
        }

        /// <summary>
        /// Must create an instance of ralvaTraServerLogics to handle the logic. This
        /// instance must be assigned to _logics member of this base class.
        /// </summary>
        protected virtual void _CreateServerLogics()
        {
            throw new NotImplementedException(
                "_CreateServerLogics must be implemented in a deriving class to initialize the _logics member of this class.");
        }

        protected virtual void _LogicsStatusChanged(object sender, EventArgs e)
        {
            // Matches exact values only: Busy is hit only when Status equals 11, and combinations
            // such as Error | Warning fall to the default case.
            switch(_logics.Status)
            {
                case ServerStatus.Initializing:
                    _logger.Info("Service is Initializing.");
                    break;
                case ServerStatus.Starting:
                    _logger.Info("Service is Starting.");
                    break;
                case ServerStatus.Started:
                    _logger.Info("Service successfully started." + Environment.NewLine + _consoleBuilder.ToString());
                    break;
                case ServerStatus.Stopping:
                    _logger.Info("Service is Stopping.");
                    break;
                case ServerStatus.Stopped:
                    _logger.Info("Service is Stopped.");
                    break;
                case ServerStatus.Warning:
                    _logger.Warn("Service status is Warning.");
                    break;
                case ServerStatus.Error:
                    // The buffer is cleared after an error so the next error report holds only the
                    // output since then.
                    _logger.Error("Service has encountered an error." + Environment.NewLine + _consoleBuilder.ToString());
                    _consoleBuilder.Clear();
                    break;
                case ServerStatus.Busy:
                    _logger.Info("Service status is Busy.");
                    break;
                case ServerStatus.NA:
                    break;
                default:
                    _logger.Warn("Service status is " + _logics.Status);
                    break;
            }
        }

        protected virtual void _LogicsToolTipMessageReady(object sender, MessageEventArgs e)
        {
        }

        /// <summary>
        /// Raised at the start of each restart, so the buffer then holds only the restarted run's
        /// output.
        /// </summary>
        protected virtual void _LogicsClearConsole(object sender, EventArgs e)
        {
            _consoleBuilder.Clear();
        }

        protected virtual void _LogicsConsoleMessageReady(object sender, MessageEventArgs e)
        {
            _consoleBuilder.AppendLine(e.Message);
        }

        #region System.ServiceProcess.ServiceBase

        protected override void OnStart(string[] args)
        {
            // _logics.Start returns before the server is up, so OnStart completes quickly and
            // failures surface later through StatusChanged.
            base.OnStart(args);
            _logics.Start();
        }

        protected override void OnStop()
        {
            _logics.Stop();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            _logics.Stop();
            base.OnShutdown();
        }

        #endregion
    }
}
