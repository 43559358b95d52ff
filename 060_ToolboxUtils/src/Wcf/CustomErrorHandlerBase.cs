using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using log4net;

namespace Toolbox.Utils.Wcf
{
    /// <summary>
    /// Service behavior that logs every unhandled service exception and sends it to the client
    /// as a FaultException carrying the exception message (faults already raised go out as they
    /// are). Added to a host's Description.Behaviors.
    /// </summary>
    public class CustomErrorHandlerBase : IErrorHandler, IServiceBehavior
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CustomErrorHandlerBase));

        public virtual bool HandleError(Exception error)
        {
            _logger.Error("Unhandled service exception", error);
            return true;
        }

        public virtual void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException)
                return;
            var faultException = new FaultException(error.Message);
            fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                (dispatcherBase as ChannelDispatcher)?.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
