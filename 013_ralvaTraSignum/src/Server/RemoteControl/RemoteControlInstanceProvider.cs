/*
 * Creates the WCF service object for each remote control session. ApplyDispatchBehavior installs
 * this class as the dispatcher's instance provider. For each new instance, GetInstance reads the
 * caller's authenticated identity name as a Guid, asks the subclass for the matching
 * RemoteControllerLogics, and constructs S from that logics object and the Guid. Authentication
 * and lookup failures reach the client as FaultException.
 */
using System;
using System.ServiceModel.Description;
using log4net;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Server.RemoteControl
{
    /// <summary>
    /// S must be an IRecorderServer with a constructor accepting (RemoteControllerLogics, Guid);
    /// Activator finds that constructor by argument types at run time.
    /// </summary>
    public abstract class RemoteControlInstanceProvider<S> : IInstanceProvider, IContractBehavior where S : IRecorderServer
    {
        /// <summary>
        /// Per-instance logger whose name includes the hash code, so log lines from several
        /// providers can be told apart.
        /// </summary>
        private ILog _logger;
        protected LogicsProvider _logicsProvider;

        /// <summary>
        /// Returns the logics object for an exam id, or null when none is known, which GetInstance
        /// turns into a fault.
        /// </summary>
        protected abstract RemoteControllerLogics _GetLogics(Guid accessCode);
        protected abstract void _HandleDisconnect(RemoteControllerLogics logics);

        public RemoteControlInstanceProvider(LogicsProvider provider)
        {
            _logicsProvider = provider;
            _logger = LogManager.GetLogger("RemoteControlInstanceProvider (" + GetHashCode() + ")");
            _logger.Info("Constructor");
        }

        #region IInstanceProvider

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return GetInstance(instanceContext);
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            _logger.Info(nameof(GetInstance));

            RemoteControllerLogics logics = null;
            IRecorderServer recorderInstance = null;

            Guid examId;

            // The identity name must parse as a Guid. A missing security context, a missing
            // identity and a non-Guid name all produce the same "not authenticated" fault.
            if (ServiceSecurityContext.Current == null || ServiceSecurityContext.Current.PrimaryIdentity == null ||
                !Guid.TryParse(ServiceSecurityContext.Current.PrimaryIdentity.Name, out examId))
            {
                _logger.Info("User is not authenticated");
                throw new FaultException("User is not authenticated!");
            }

            try
            {
                logics = _GetLogics(examId);

                if (logics == null)
                {
                    _logger.Error("RemoteControllerLogics not found for access code:" + examId);
                    throw new FaultException(ralvaTra.Patient.Data.FaultCodes.UnknownRemoteControlError);
                }

                // The cast cannot yield null for a created S, since S is constrained to
                // IRecorderServer.
                recorderInstance = Activator.CreateInstance(typeof(S), new object[] { logics, examId }) as IRecorderServer;

                _logger.Info(string.Format("Created a RemoteControl instance({0}): {1}", typeof(S),
                    recorderInstance.GetHashCode()));
                return recorderInstance;
            }
            catch (FaultException fe)
            {
                // Faults raised inside the try, including the one for missing logics, are logged
                // and passed through unchanged.
                _logger.Error("Error in _GetLogics: " + fe.Message);
                throw;
            }
            catch (Exception e)
            {
                // Any other error, such as S lacking a matching constructor, is logged and
                // replaced with the generic remote control fault.
                _logger.Fatal(e);
                throw new FaultException(ralvaTra.Patient.Data.FaultCodes.UnknownRemoteControlError);
            }
        }


        /// <summary>
        /// Does nothing, so instances are not disposed or tracked here; subclasses may override it.
        /// </summary>
        public virtual void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }


        #endregion

        #region IContractBehavior

        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {

        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            if (dispatchRuntime == null)
            {
                return;
            }

            // Replaces the dispatcher's instance provider, so WCF calls GetInstance instead of the
            // service type's default constructor. A null runtime leaves things unchanged.
            dispatchRuntime.InstanceProvider = this;
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {

        }
        #endregion
    }
}
