using System;
using System.ServiceModel;
using log4net;

namespace ralvaTra.Signum.LittleHelper.Wcf
{
	/// <summary>
	/// Closing of WCF channels and proxies: Close, and Abort when Close fails or the object is faulted.
	/// </summary>
	public static class WcfHelper
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(WcfHelper));

		/// <summary>
		/// Null is ignored.
		/// </summary>
		public static void CloseCommunicationObject(this ICommunicationObject commObject, int timeoutSeconds = 10)
		{
			if (commObject == null)
				return;
			try
			{
				if (commObject.State == CommunicationState.Faulted)
					commObject.Abort();
				else
					commObject.Close(TimeSpan.FromSeconds(timeoutSeconds));
			}
			catch (Exception e)
			{
				_logger.Warn("Closing the communication object failed", e);
				commObject.Abort();
			}
		}

		/// <summary>
		/// Runs the action on the service and closes the service afterwards, also when the action throws.
		/// </summary>
		public static TResult PerformServiceActionAndClose<TResult>(this object service, Func<object, TResult> action)
		{
			try
			{
				return action(service);
			}
			finally
			{
				CloseCommunicationObject(service as ICommunicationObject);
			}
		}
	}

	/// <summary>
	/// Holds a service channel for a using block and closes it on Dispose.
	/// </summary>
	public class CommunicationObjectHelper<T> : IDisposable where T : class
	{
		public CommunicationObjectHelper(T service)
		{
			Service = service;
		}

		public T Service { get; private set; }

		public void Dispose()
		{
			WcfHelper.CloseCommunicationObject(Service as ICommunicationObject);
		}
	}
}
