/*
 * Windows service shell around a ServerLogicsBase: a subclass creates the logics in
 * _CreateServerLogics, and this class registers them in the Unity container and maps the service
 * start, stop and shutdown calls onto them. Console messages from the logics are collected in a
 * StringBuilder, which is written to the log when the server reaches Started or Error.
 * StartFromConsole runs the same start path without redirecting console output.
 */
using log4net;
using Microsoft.Practices.Unity;
using System;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;


namespace ralvaTra.Server.Logics.Common
{
    public class ralvaTraServiceBase : ServiceBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ralvaTraServiceBase));
        protected ServerLogicsBase _logics;
        /// <summary>
        /// Accumulates console lines between clears; its contents are logged on Started and on
        /// Error, and it is emptied on Error or on ClearConsole.
        /// </summary>
        protected StringBuilder _consoleBuilder;

        public ralvaTraServiceBase()
        {
            _consoleBuilder = new StringBuilder();
            // Called from the constructor; the base version throws, so a subclass must override it
            // and set _logics.
            _CreateServerLogics();

            if (_logics!=null)
            {
                // Registered as ServerLogicsBase, the type AdminHost resolves, so the admin
                // service works on this same instance.
                UnityResolver.UnityContainer.RegisterInstance(_logics);
                _logics.ConsoleMessageReady += _LogicsConsoleMessageReady;
                _logics.ClearConsole += _LogicsClearConsole;
                _logics.ToolTipMessageReady += _LogicsToolTipMessageReady;
                _logics.StatusChanged += _LogicsStatusChanged;
            }
        }

        public void StartFromConsole()
        {
            // Keeps console output on the real console and calls OnStart directly with null
            // arguments.
            _logics.RedirectConsoleOutput = false;
            OnStart(null);
        }

        protected virtual void _CreateServerLogics()
        {
            throw new NotImplementedException("_CreateServerLogics must be implemented in a deriving class to initialize the _logics member of this class.");
        }

        protected virtual void _LogicsStatusChanged(object sender, EventArgs e)
        {
            switch (_logics.Status)
            {
                case ServerStatus.Initializing:
                    _logger.Info("Service is Initializing.");
                    break;

                case ServerStatus.Starting:
                    _logger.Info("Service is Starting.");
                    break;

                case ServerStatus.Started:
                    // The collected console output is logged with the success message but kept, so
                    // it is logged again on a later Error.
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
                    // After an error the buffer is logged and cleared, so the next report only
                    // holds newer output.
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
        protected virtual void _LogicsClearConsole(object sender, EventArgs e)
        {
            _consoleBuilder.Clear();
        }
        protected virtual void _LogicsConsoleMessageReady(object sender, MessageEventArgs e)
        {
            // Each message becomes one line; the buffer keeps growing until it is cleared.
            _consoleBuilder.AppendLine(e.Message);
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            // Returns at once, because ServerLogicsBase.Start does its work on its own thread.
            _logics.Start();
        }

        protected override void OnStop()
        {
            // The logics are stopped synchronously before the base service stop completes;
            // OnShutdown follows the same order.
            _logics.Stop();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            _logics.Stop();
            base.OnShutdown();
        }

    }
}
