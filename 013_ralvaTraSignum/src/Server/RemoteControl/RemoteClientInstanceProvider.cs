/*
 * Adapts a remote-control instance provider to RemoteClient by overriding two hooks: one resolves
 * the logics object for an access code through the injected LogicsProvider, the other passes a
 * client disconnect on to that logics object.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Windows;

namespace ralvaTra.Signum.Server.RemoteControl
{
    public class RemoteClientInstanceProvider : RemoteControlInstanceProvider<RemoteClient>
    {

        private LogicsProvider _provider;
        private log4net.ILog _slogger = log4net.LogManager.GetLogger("RemoteClientInstanceProvider");
        public RemoteClientInstanceProvider(LogicsProvider provider)
            : base(provider)
        {
            _slogger.Debug("Constructor");
            // The same provider also goes to the base constructor; this field keeps it for the
            // overrides below.
            _provider = provider;
        }

        /// <summary>
        /// Returns the instance of logics given associated accesscode
        /// </summary>
        protected override RemoteControllerLogics _GetLogics(Guid accessCode)
        {
            _slogger.Debug("_GetLogics, accesscode:" + accessCode);
            // The lookup is keyed only by the access code, with the second argument always passed
            // as true.
            return _provider.GetLogicsInstance(accessCode, true);
        }
        
        /// <summary>
        /// Tells the logics instance that client has disconnected
        /// </summary>
        protected override void _HandleDisconnect(RemoteControllerLogics logics)
        {
            _slogger.Debug("_HandleDisconnect");
            logics.NotifyClientDisconnect();
        }



    }
   






}
