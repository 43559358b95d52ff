/*
 * WCF contracts for passing a new outgoing HIS message: the service operation waits for a reply,
 * while the callback operation is one-way.
 */
using System.ServiceModel;

namespace ralvaTra.Patient.Extensions
{
	//
	// local message box that HIS notify
	//
	[ServiceContract]
	public interface IHISServiceInfo
	{
		[OperationContract]
		void NewOutMessage(int messageType, HISReportFieldsInfo reportFieldsInfo);
	}

	public interface IHISServiceCallback
	{
		[OperationContract(IsOneWay = true)]
		void NewOutMessage(int messageType, HISReportFieldsInfo reportFieldsInfo);
	}
}
