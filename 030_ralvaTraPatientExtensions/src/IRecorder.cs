using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Service that stores an exam streamed by a recorder: Open (or Open2 to resume an upload),
	/// Start, packets and infos, then Close. Packets and infos travel as serialized bytes tagged
	/// with their type id.
	/// </summary>
	[ServiceContract]
	public interface IRecorder
	{
		/// <summary>
		/// Returns whether the server accepted the access code.
		/// </summary>
		[OperationContract]
		bool Open(Guid accessCode, byte compressionMode);

		/// <summary>
		/// Returns what the server already holds of the exam, so the upload can resume.
		/// </summary>
		[OperationContract]
		OnlineImportInfo Open2(OnlineImportInfo info);

		[OperationContract]
		void Create(Guid accessCode);

		[OperationContract]
		void Start(byte[] amplifierSetup, byte[] storagePacket, byte compressionMode);

		[OperationContract]
		void StartAndVerifyPacket(byte[] amplifierSetup, byte[] storagePacket, byte compressionMode, uint crcForPacket);

		[OperationContract]
		void Stop();

		[OperationContract]
		void WritePacket(Guid packetType, byte[] packet);

		[OperationContract]
		void WritePacketAndVerify(Guid packetType, byte[] packet, uint crcForPacket);

		[OperationContract]
		void WriteInfo(Guid infoType, DateTime timestamp, byte[] info);

		[OperationContract]
		int GetVerificationStatus(Guid fileId);

		[OperationContract]
		void Close();

		[OperationContract]
		void Close2(bool completed);

		/// <summary>
		/// Ends the session on the server side.
		/// </summary>
		[OperationContract]
		void Dispose();
	}
}
