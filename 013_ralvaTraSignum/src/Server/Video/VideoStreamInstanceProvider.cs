using System;
using log4net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ralvaTra.Signum.Server.Video
{
	/// <summary>
	/// Serves as instance provider, contract behavior and message inspector at once;
	/// ApplyDispatchBehavior installs the same object in all three roles.
	/// </summary>
	public class VideoStreamInstanceProvider: IInstanceProvider, IContractBehavior, IDispatchMessageInspector
	{
		private VideoInstanceProviderLogics _logics;
		private ILog _logger = LogManager.GetLogger(typeof(VideoStreamInstanceProvider));
		public VideoStreamInstanceProvider( VideoInstanceProviderLogics logics )
		{
			_logics = logics;
		}

		/// <summary>
		/// Get an object instance. The id specified in the message header
		/// must be a unique identifier (a guid). If an instance exists for it,
		/// the existing instance is used; otherwise a new instance is created.
		/// </summary>

		public object GetInstance( InstanceContext instanceContext, Message message )
		{
			// A Message object contains a SOAP message that consists of a SOAP
			// envelope and a set of extensible headers.
			// This method is used in bootstrapping

			_logger.Info("Creating VideoStreamInstance");
			// Any failure reading the header is logged and swallowed, so a call without a usable
			// id still gets a fresh proxy instead of a fault.
			try
			{
				// The header name and namespace must match what clients write, or every session
				// falls back to an unshared proxy.
				Guid value = message.Headers.GetHeader<Guid>("UniqueEndpointId", "http://ieeg.fenmerio.com");
				return _logics.GetInstance(value);
			}
			catch (Exception err)
			{
				_logger.Error(err);
			}

			//just in case.
			return GetInstance(instanceContext);
		}

		public object GetInstance(InstanceContext instanceContext)
		{			
			return new VideoStreamProxy();
		}

		/// <summary> Free the object instance </summary>
		public void ReleaseInstance( InstanceContext instanceContext , object instance)
		{
			// Release errors are logged and not rethrown so that teardown of the WCF instance
			// context goes on.
			try
			{
				if ( _logics != null )
				{
					// A non-proxy instance arrives here as null through the "as" cast.
					_logics.ReleaseInstance( instance as VideoStreamProxy );
				}
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
		}

		public void AddBindingParameters( ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters )
		{
		}

		public void ApplyClientBehavior( ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime )
		{
		}
		public void ApplyDispatchBehavior( ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime )
		{
			//use the custom InstanceProvider defined
			dispatchRuntime.InstanceProvider = this;
			dispatchRuntime.MessageInspectors.Add( this );
		}

		public void Validate( ContractDescription contractDescription, ServiceEndpoint endpoint )
		{
		}

		public object AfterReceiveRequest( ref Message request, IClientChannel channel, InstanceContext instanceContext )
		{
			// The AfterReceiveRequest method is called when a service message
			// is received but before the message is dispatched to the operation.
			try
			{
				// Reads the header only to detect that it is absent; the value is discarded and
				// the request is never rejected.
				request.Headers.GetHeader<string>("UniqueEndpointId", "http://ieeg.fenmerio.com");
			}
			catch ( Exception err )
			{
				//the header was not found.
				Console.WriteLine( "{0}: {1}" , err.GetType().FullName , err.Message );
			}
			// Returning null means BeforeSendReply receives no correlation state.
			return null;
		}

		public void BeforeSendReply( ref Message reply, object correlationState )
		{
		}
		
	}
}
