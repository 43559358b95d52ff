/*
 * WCF admin service instance that resolves the shared server logics from the Unity container,
 * forwards its console messages to a subscribed callback client, and lets that client restart the
 * server. The callback channel and the instance whose handler is attached are both static, so
 * every instance shares one subscriber, and each newly constructed instance takes over forwarding
 * from the previous one.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Server.Data;
using log4net;
using Microsoft.Practices.Unity;
using System;
using System.ServiceModel;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;


namespace ralvaTra.Server.Logics.Common
{
    public class AdminHost : IServerAdmin
    {
        #region Fields

        protected ServerLogicsBase _currentServerLogics;
        /// <summary>
        /// Shared by all instances and read by ServerLogicsBase when it sends the offline notice;
        /// the last client to call SubscribeToChanges replaces any earlier one.
        /// </summary>
        protected static IServerAdminCallback _callbackClient;
        // The instance whose handler is attached, so only one handler forwards console messages.
        private static AdminHost _attachedHost;
        private ILog _logger = LogManager.GetLogger(typeof(ServerLogicsBase));

        #endregion

        #region Properties

        public static IServerAdminCallback CurrentCallback
        {
            get { return _callbackClient; }
        }

        #endregion

        #region Ctors

        public AdminHost()
        {
            // The Unity container must already hold a ServerLogicsBase, as registered by
            // ralvaTraServiceBase, or this resolve fails.
            _currentServerLogics = UnityResolver.UnityContainer.Resolve<ServerLogicsBase>();
	       // The previous instance's handler is removed first, so one handler forwards each message.
	       if (_attachedHost != null)
	           _attachedHost._currentServerLogics.ConsoleMessageReady -= _attachedHost._ConsoleMessageReady;
	       _currentServerLogics.ConsoleMessageReady += _ConsoleMessageReady;
	       _attachedHost = this;

        }

        #endregion

        #region Methods

        void _ConsoleMessageReady(object sender, MessageEventArgs e)
        {
            try
            {
                if (_callbackClient != null)
                {
                    _callbackClient.AppendToConsole(e.Message);
                }
            }
            catch (CommunicationObjectAbortedException)
            {
                // An aborted channel means the client is gone, so the callback is dropped and
                // later messages are not sent until a client subscribes again.
                _callbackClient = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void SubscribeToChanges()
        {
            // OperationContext.Current only exists inside a WCF operation, so this works only when
            // it is called as a service operation with a duplex callback contract.
            _callbackClient = OperationContext.Current.GetCallbackChannel<IServerAdminCallback>();
            _OnClientSubscribed();

        }

        /// <summary>
        /// Hook that runs right after a client subscribes, for subclasses to extend; it is empty
        /// here.
        /// </summary>
        protected virtual void _OnClientSubscribed()
        {

        }

        public void Unsubscribe()
        {
            // Detaches only this instance's handler and clears the shared callback, so no further
            // console messages reach any client.
            _currentServerLogics.ConsoleMessageReady -= _ConsoleMessageReady;
            _callbackClient = null;
        }

        public void Restart()
        {
            // Passing false skips stopping the admin host, so the host this call arrives through
            // is neither closed nor told the service is offline.
            _currentServerLogics.Restart(false);
        }

        #endregion
    }

}
