/*
 * WCF contract for exchanging command batches, checking the link and ending a session.
 */
using System.ServiceModel;

namespace ralvaTra.Signum.Data
{
	[ServiceContract]
	public interface IRemoteControl
	{
		[OperationContract]
		RemoteCommand[] PushAndPull(RemoteCommand[] commands);

		[OperationContract]
		void Ping();

		[OperationContract]
		void Disconnect();
	}
}
