/*
 * Serves the admin named-pipe contract by forwarding server console output to one subscribed
 * client callback and passing restart requests to the registered ServerLogicsBase. Each new
 * instance resolves that logics object from Unity and moves the single console handler onto
 * itself. The callback is stored statically, so all instances share it.
 */
using System;
using System.ServiceModel;
using ralvaTra.Server.Data;
using log4net;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;

namespace ralvaTra.Server.Logics.Common
{
    /// <summary>
    /// WCF service for the admin pipe. It uses the ServerLogicsBase instance that
    /// ralvaTraServiceBase registered in Unity, so that registration must happen before the host
    /// opens.
    /// </summary>
    public class AdminHost : IServerAdmin
    {
        #region Private Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof (ServerLogicsBase));
        protected ServerLogicsBase _currentServerLogics;
        /// <summary>
        /// Shared by all instances; it is set by SubscribeToChanges and cleared by Unsubscribe or
        /// when the channel is aborted.
        /// </summary>
        protected static IServerAdminCallback _callbackClient;
        /// <summary>
        /// The instance whose handler is currently attached, so only one handler forwards
        /// console messages to the shared callback.
        /// </summary>
        private static AdminHost _attachedHost;
        #endregion

        #region Lifecycle

        public AdminHost()
        {
            _currentServerLogics = UnityResolver.UnityContainer.Resolve<ServerLogicsBase>();
            // Detaching the previous instance's handler keeps each console message from reaching
            // the callback more than once.
            if (_attachedHost != null)
            {
                _attachedHost._currentServerLogics.ConsoleMessageReady -= _attachedHost._ConsoleMessageReady;
            }
            _currentServerLogics.ConsoleMessageReady += _ConsoleMessageReady;
            _attachedHost = this;
        }

        #endregion

        public static IServerAdminCallback CurrentCallback
        {
            get { return _callbackClient; }
        }

        private void _ConsoleMessageReady(object sender, MessageEventArgs e)
        {
            try
            {
                if(_callbackClient != null)
                {
                    _callbackClient.AppendToConsole(e.Message);
                }
            }
            catch(CommunicationObjectAbortedException)
            {
                // An aborted channel cannot be reused, so the callback is dropped and later
                // messages are skipped until a client subscribes again.
                _callbackClient = null;
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #region Implementation of IServerAdmin

        public void SubscribeToChanges()
        {
            _callbackClient = OperationContext.Current.GetCallbackChannel<IServerAdminCallback>();
            _OnClientSubscribed();
        }

        protected virtual void _OnClientSubscribed()
        {
            
        }

        public void Unsubscribe()
        {
            _currentServerLogics.ConsoleMessageReady -= _ConsoleMessageReady;
            _callbackClient = null;
        }

        /// <summary>
        /// Passes false so the admin host stays open and the client's pipe connection survives the
        /// restart.
        /// </summary>
        public void Restart()
        {
            _currentServerLogics.Restart(false);
        }

        #endregion
    }
}
