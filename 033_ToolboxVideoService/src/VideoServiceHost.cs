/*
 * WCF host that creates its service instances from type S itself instead of through WCF's default
 * creation. The two type-based constructors attach a VideoInstanceProvider to every implemented
 * contract. When the host opens, that provider installs itself as the dispatcher's instance
 * provider, so each instance is built from S with the stored constructor arguments. On release the
 * provider calls Cleanup on IVideoService instances, and it can also close the whole host.
 * ConfigureHost or ConfigureNamedPipeHost adds one endpoint at the first base address and has to
 * be called before Open.
 */
using log4net;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace Toolbox.VideoService
{
    public class VideoServiceHost<S> : ServiceHost
    {
        
        /// <summary>
        /// The logger name includes this host's hash code, so log lines from several hosts can be
        /// told apart.
        /// </summary>
        private ILog _logger;


        /// <summary>
        /// The base constructor fills ImplementedContracts from serviceType before the loop below
        /// runs. Instances are still created from S, not from serviceType.
        /// </summary>
        public VideoServiceHost(Object[] parameters, System.Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            _logger = LogManager.GetLogger("VideoServiceHost (" + GetHashCode() + ")");
            foreach (var contractDescription in ImplementedContracts.Values)
            {
                // A contract behavior added here takes effect only once the host opens.
                contractDescription.Behaviors.Add(new VideoInstanceProvider(parameters));
            }
        }
        
        /// <summary>
        /// With closeOnRelease set to true, every provider's Released event is wired to
        /// Vip_Released, so releasing any one instance on any contract closes the whole host.
        /// </summary>
        public VideoServiceHost(Object[] parameters, System.Type serviceType, bool closeOnRelease, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            _logger = LogManager.GetLogger("VideoServiceHost (" + GetHashCode() + ")");
            foreach (var contractDescription in ImplementedContracts.Values)
            {
                var vip=new VideoInstanceProvider(parameters);
                if(closeOnRelease)
                {
                    vip.Released += new Action(Vip_Released);
                }
                contractDescription.Behaviors.Add(vip);
            }
        }

        private void Vip_Released()
        {
            Close();
        }

        /// <summary>
        /// Hosts the given object as a singleton. No VideoInstanceProvider is attached, so this
        /// host never calls Cleanup and never raises Released.
        /// </summary>
        public VideoServiceHost(Object[] parameters, Object singleton, params Uri[] baseAddresses)
            : base(singleton, baseAddresses)
        {
            _logger = LogManager.GetLogger("VideoServiceHost (" + GetHashCode() + ")");
        }


        public void ConfigureHost<I>()
        {
            _logger.Info("Configuring host");
            try
            {
                // Buffered transfer requires MaxBufferSize to equal MaxReceivedMessageSize, so
                // change the two together. The 24-hour ReceiveTimeout lets an idle session stay
                // open that long.
                var tcpBinding = new NetTcpBinding(SecurityMode.None)
                {
                    Name = "tcpBindingConf",
                    // Enables the transfer of large files, note 
                    // there's no need to change all these values.
                    MaxBufferPoolSize = Int32.MaxValue - 1,
                    MaxBufferSize = Int32.MaxValue - 1,
                    MaxReceivedMessageSize = Int32.MaxValue - 1,
                    ReceiveTimeout = TimeSpan.FromHours(24),

                    ReaderQuotas =
                    {
                        MaxDepth = 10,
                        MaxStringContentLength = Int32.MaxValue - 1,
                        MaxArrayLength = Int32.MaxValue - 1,
                        MaxBytesPerRead = Int32.MaxValue - 1,
                        MaxNameTableCharCount = Int32.MaxValue - 1
                    }
                };

                // Add tcp endpoint
                AddServiceEndpoint(typeof(I), tcpBinding, BaseAddresses[0]);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ConfigureHost:", ex);
            }
        }

        public void ConfigureNamedPipeHost<I>()
        {
            _logger.Info("Configuring named pipe host");
            try
            {
                // Uses the same size limits as the TCP binding, but an idle session is dropped
                // after two minutes.
                var tcpBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                {
                    Name = "VideoPipeStream",
                    MaxBufferPoolSize = Int32.MaxValue - 1,
                    MaxBufferSize = Int32.MaxValue - 1,
                    MaxReceivedMessageSize = Int32.MaxValue - 1,
                    ReceiveTimeout = TimeSpan.FromMinutes(2),
                    ReaderQuotas =
                    {
                        MaxDepth = 11,
                        MaxStringContentLength = Int32.MaxValue - 1,
                        MaxArrayLength = Int32.MaxValue - 1,
                        MaxBytesPerRead = Int32.MaxValue - 1,
                        MaxNameTableCharCount = Int32.MaxValue - 1
                    }
                };

                AddServiceEndpoint(typeof(I), tcpBinding, BaseAddresses[0]);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ConfigureHost:", ex);
            }
        }

        /// <summary>
        /// Acts both as the contract behavior and as the instance provider it installs, so one
        /// object and its _parameters handle every dispatch on that contract.
        /// </summary>
        public class VideoInstanceProvider : IInstanceProvider, IContractBehavior
        { 
            protected ILog _logger;
            protected readonly object[] _parameters;

            public VideoInstanceProvider(Object[] parameters)
            {
                _logger = LogManager.GetLogger("VideoInstanceProvider (" + GetHashCode() + ")");
                _parameters = parameters;
            }

            /// <summary>
            /// The message is ignored, and creation goes through the overload below.
            /// </summary>
            public object GetInstance(InstanceContext instanceContext, System.ServiceModel.Channels.Message message)
            {
                return GetInstance(instanceContext);
            }

            public object GetInstance(InstanceContext instanceContext)
            {
                // S needs a public constructor that matches _parameters. For example, {a, b}
                // selects S(a, b), and a null or empty array selects the parameterless
                // constructor; with no match, this call throws.
                var o=Activator.CreateInstance(typeof(S), _parameters);
                _logger.Info("Creating a VideoService instance: " + o.GetHashCode());

                return o;
            }

            public void ReleaseInstance(InstanceContext instanceContext, object instance)
            {
                _logger.Info("Releasing a VideoService instance: " + instance.GetHashCode());

                // Instances of other types are only logged; they get no Cleanup call and raise no
                // Released event.
                if (instance is IVideoService)
                {
                    ((IVideoService)instance).Cleanup();
                    // The null-conditional call means nothing happens when there are no
                    // subscribers, which is the case when closeOnRelease is false.
                    Released?.Invoke();
                }
                else
                {
                    _logger.Warn("Instance not of type IVideoService");
                }
            }

            public event Action Released;

            public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
            }

            /// <summary>
            /// Runs when the host opens. Replacing the dispatcher's provider is what sends instance
            /// creation and release through this class.
            /// </summary>
            public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
            {
                dispatchRuntime.InstanceProvider = this;
            }

            public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
            {
            }
        }
    }
}
