/*
 * WCF service contract for moving files between client and server, with sessions allowed but not
 * required. Files travel whole through UploadFile or in numbered chunks keyed by access code and
 * file id. MD5 verification is requested first and then polled with GetVerifyStatus. Further calls
 * report download readiness and transferred bytes, and handle ping, cancel, retry and release.
 */
using System;
using System.ServiceModel;

namespace Toolbox.Utils.Interfaces
{
	[ServiceContract(SessionMode = SessionMode.Allowed)]
	public interface IFileStream
	{
		[OperationContract]
		void UploadFile(RemoteFileInfo request);

		[OperationContract]
		void CancelTransferJob(Guid accessCode);

		[OperationContract]
		void FinishUploadAndVerify(Guid accessCode, Guid fileId, string md5Hash, string destinationFileName);

		[OperationContract]
		void VerifyDownload(Guid accessCode, Guid fileId, string md5Hash);

		[OperationContract]
		VerificationStatus GetVerifyStatus(Guid accessCode, Guid fileId);

		[OperationContract]
		void UploadFileChunk(Guid accessCode, Guid fileId, int chunkNumber, byte[] chunk);

		[OperationContract]
		bool IsReadyToBeDownloaded(Guid accessCode, Guid fileId, out long totalFileSize);

		[OperationContract]
		byte[] DownloadFileChunk(Guid accessCode, Guid fileId, int chunkNumber);

		[OperationContract]
		bool Ping();

		[OperationContract]
		void ReleaseAccess(Guid accessCode);

		[OperationContract]
		bool RetryTransfer(Guid accessCode, Guid targetId);

		[OperationContract]
		long GetTransferredBytes(Guid AccessCode, Guid guid);
	}
}
