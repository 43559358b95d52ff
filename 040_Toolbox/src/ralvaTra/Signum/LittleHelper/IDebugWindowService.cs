/*
 * WCF contract, session required, for sending double or short arrays plus a test call.
 */
using System.ServiceModel;

namespace ralvaTra.Signum.LittleHelper
{
	[ServiceContract(SessionMode = SessionMode.Required)]
	public interface IDebugWindowService
	{
		[OperationContract]
		void ProbeDouble(double[] data);

		[OperationContract]
		void ProbeShort(short[] data);

		[OperationContract]
		int Test();
	}
}
