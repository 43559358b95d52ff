/*
 * Declares a WCF rendering contract: SetPackets takes packet bytes, a target size, display data, a
 * montage and events and returns bytes, and the other operations cover height, ping and shutdown.
 */
using System.ServiceModel;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data.Web
{
	[ServiceContract]
	public interface IWebRenderInfo
	{
		[OperationContract]
		byte[] SetPackets(byte[] packet, double width, double height, string imagePath, Segments segments, DisplayInfo displayInfo, Montage montage, EventMarker[] events, EventType[] eventTypes);

		[OperationContract]
		double GetWindowHeight();

		[OperationContract]
		void Shutdown();

		[OperationContract]
		void Ping();
	}
}
