/*
 * Tracks when the client session of a WCF service endpoint ends. ClientTrackerEndpointBehavior,
 * when the host applies it to an endpoint's dispatcher, creates one
 * ClientTrackerChannelInitializer and registers it both as a channel initializer and as an
 * instance context initializer. That initializer subscribes to Closed and Faulted on every channel
 * and instance context handed to it. It turns each of those events into its own ChannelClosed
 * event, which the behavior forwards as its own ChannelClosed. A close and a fault, and a channel
 * and its instance context, each report separately, so one session can raise ChannelClosed several
 * times.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using log4net;

namespace ralvaTra.Signum.NicOneProxy
{
    internal class ClientTrackerChannelInitializer : IChannelInitializer, IInstanceContextInitializer
    {
        #region Publics

        /// <summary>
        /// Raised for every Closed or Faulted event on any tracked channel or instance context; the
        /// arguments do not say which one ended.
        /// </summary>
        public event EventHandler<EventArgs> ChannelClosed;
        #endregion 

        public ClientTrackerChannelInitializer()
        {
        }
        #region IChannelInitializer members
        /// <summary>
        /// Called for each new client channel; both events end at _SendChannelClosed, so a faulted
        /// channel is reported the same way as a closed one.
        /// </summary>
        public void Initialize(IClientChannel channel)
        {
            channel.Closed += (_Closed);
            channel.Faulted += (_Faulted);
        }

        /// <summary>
        /// Mono never hands the server channel to channel initializers; the session's instance
        /// context closes with the client's channel there (and on .NET), so it is tracked too.
        /// </summary>
        public void Initialize(InstanceContext instanceContext, Message message)
        {
            instanceContext.Closed += (_Closed);
            instanceContext.Faulted += (_Faulted);
        }
        #endregion
        private void _Faulted(object sender, EventArgs e)
        {
            _SendChannelClosed();
            _logger.Info("Channel Faulted");
        }

        private void _Closed(object sender, EventArgs e)
        {
            _SendChannelClosed();
            _logger.Info("Channel Closed");
        }

        private void _SendChannelClosed()
        {
            if (ChannelClosed != null)
                ChannelClosed(this, EventArgs.Empty);
        }
        private static ILog _logger = LogManager.GetLogger(typeof(ClientTrackerChannelInitializer));
    }

    
    internal class ClientTrackerEndpointBehavior : IEndpointBehavior
    {
        #region Publics

        public event EventHandler<EventArgs> ChannelClosed;
        #region Privates

        private ClientTrackerChannelInitializer _channelInitializer;
        #endregion

        private void _SendChannelClosed()
        {
            if (ChannelClosed != null)
                ChannelClosed(this, EventArgs.Empty);
        }
        #endregion

        #region IEndpointBehavior members
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // One behavior instance owns one initializer; a second ApplyDispatchBehavior call on
            // the same instance logs and throws instead of creating another.
            if (_channelInitializer != null)
            {
                _logger.Fatal("More than one client tried to connect!");
                throw new InvalidOperationException("More than one client tried to connect!");
            }
            _channelInitializer = new ClientTrackerChannelInitializer();
            _channelInitializer.ChannelClosed += _ChannelClosed;
            // Registering the same object in both collections lets it see the channel and the
            // session's instance context.
            endpointDispatcher.ChannelDispatcher.ChannelInitializers.Add(_channelInitializer);
            endpointDispatcher.DispatchRuntime.InstanceContextInitializers.Add(_channelInitializer);
        }

        private void _ChannelClosed(object sender, EventArgs e)
        {
            _logger.Info("Closing Connection!");
            _SendChannelClosed();
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }  
        #endregion

        private static ILog _logger = LogManager.GetLogger(typeof(ClientTrackerEndpointBehavior));
    }
}
