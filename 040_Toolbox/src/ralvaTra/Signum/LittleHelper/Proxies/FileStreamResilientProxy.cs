using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using ralvaTra.Patient.Data;
using log4net;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.Wcf;

namespace ralvaTra.Signum.LittleHelper.Proxies
{
	/// <summary>
	/// Resilient client for the file-transfer service; each call goes through
	/// _PerformResilientAction. Download and version members throw NotImplementedException.
	/// </summary>
	public class FileStreamResilientProxy : AResilientProxyBase<IFileStream, ProxyParameters>, IFileStream
	{
		// The handler the last factory added, removed before the next one is added.
		private static RemoteCertificateValidationCallback _certificateValidationCallback;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FileStreamResilientProxy"/> class.
		/// </summary>
		/// <param name="endpointAddress">The endpoint address.</param>
		/// <param name="proxyParamters">The proxy paramters.</param>
		/// <param name="actionTimeoutSeconds">The action timeout seconds.</param>
		public FileStreamResilientProxy(EndpointAddress endpointAddress, ProxyParameters proxyParamters, double actionTimeoutSeconds = 3600)
			: base(endpointAddress, actionTimeoutSeconds, proxyParamters)
		{
		}

		#endregion


		#region Overrides of AResilientProxyBase<IFileStream,ProxyParameters>

		/// <summary>
		/// Processes the paramters.
		/// </summary>
		/// <param name="parameters"></param>
		protected override void _ProcessParamters(ProxyParameters parameters)
		{
			base._ProcessParamters(parameters);
		}

		/// <summary>
		/// Gets new channel factory for proxies.
		/// </summary>
		/// <returns>Proxy channel factory.</returns>
		protected override ChannelFactory<IFileStream> _GetNewChannelFactory()
		{
			// The scheme of the endpoint URI decides the binding kind; Http is only true for
			// HTTP-style schemes, and the certificate hook below is only added then.
			var bindingsFactory = new BindingsFactory(_endpointAddress.Uri.Scheme, true);
			if (bindingsFactory.Http)
			{
				// Copy the thumbprint into a local so the handler keeps the value read when this
				// factory was built, not a later value of _parameters.
				var thumbprint = _parameters?.ServerCertificateThumbprint;
				// ServicePointManager.ServerCertificateValidationCallback is process-wide, so this
				// handler also takes part in TLS checks for other HTTP connections in the process.
				// The previous factory's handler is removed first, so handlers do not pile up.
				if (_certificateValidationCallback != null)
					ServicePointManager.ServerCertificateValidationCallback -= _certificateValidationCallback;
				_certificateValidationCallback = delegate(object SecurityMode, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
				                                                           {
					                                                           return _IsServerCertificateAccepted(cert, sslerror, thumbprint);
				                                                           };
				ServicePointManager.ServerCertificateValidationCallback += _certificateValidationCallback;
			}



			// The file-transfer binding comes from the same factory that chose the scheme, so
			// binding and callback stay in step.
			var updateChannelFactory = new ChannelFactory<IFileStream>(bindingsFactory.CreateFileTransferBinding(), _endpointAddress);
			// PeerOrChainTrust accepts a service certificate found in the trusted-people store or
			// one that chains to a trusted root.
			updateChannelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
			
			return updateChannelFactory;
		}

		/// <summary>
		/// Accepts a server certificate with no TLS policy errors; otherwise accepts it only when
		/// its SHA-1 hash matches the configured thumbprint.
		/// </summary>
		private static bool _IsServerCertificateAccepted(X509Certificate cert, SslPolicyErrors sslerror, string thumbprint)
		{
			// With no policy errors the thumbprint is not consulted at all.
			if (sslerror == SslPolicyErrors.None)
				return true;
			// With errors and no certificate, or no usable thumbprint (null, empty or whitespace),
			// the certificate is rejected.
			if (cert == null || string.IsNullOrWhiteSpace(thumbprint))
				return false;
			// Spaces are removed and case is ignored, so "AB 12 CD" matches a hash string of
			// "ab12cd".
			return string.Equals(cert.GetCertHashString(), thumbprint.Replace(" ", string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Implementation of IFileTransfer

		/// <summary>
		/// Cancels the transfer job.
		/// </summary>
		/// <param name="accessCode"></param>
		public void CancelTransferJob(Guid accessCode)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.CancelTransferJob, accessCode));
		}

		/// <summary>
		/// Finishes the upload.
		/// </summary>
		/// <param name="accessCode">The access code.</param>
		/// <param name="fileId">The file identifier.</param>
		/// <param name="md5Hash">The MD5 hash.</param>
		/// <param name="destinationFileName">Name of the destination file.</param>
		public void FinishUploadAndVerify(Guid accessCode, Guid fileId, string md5Hash, string destinationFileName)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.FinishUploadAndVerify, accessCode, fileId, md5Hash, destinationFileName));
		}

		/// <summary>
		/// Gets the verification status.
		/// </summary>
		/// <param name="accessCode"></param>
		/// <param name="fileId"></param>
		public VerificationStatus GetVerifyStatus(Guid accessCode, Guid fileId)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetVerifyStatus, accessCode, fileId));
		}

		/// <summary>
		/// Releases the access.
		/// </summary>
		/// <param name="accessCode">The access code.</param>
		public void ReleaseAccess(Guid accessCode)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.ReleaseAccess, accessCode));
		}

		/// <summary>
		/// Uploads the file chunk.
		/// </summary>
		/// <param name="accessCode">The access code.</param>
		/// <param name="fileId">The file identifier.</param>
		/// <param name="chunkNumber">The chunk number.</param>
		/// <param name="chunk">The chunk.</param>
		public void UploadFileChunk(Guid accessCode, Guid fileId, int chunkNumber, byte[] chunk)
		{
			// A chunk that fails is sent again with the same chunk number when the resilient
			// wrapper retries.
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.UploadFileChunk, accessCode, fileId, chunkNumber, chunk));
		}

		/// <summary>
		/// Uploads the file.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <exception cref="System.NotImplementedException"></exception>
		public void UploadFile(RemoteFileInfo request)
		{
			// Whole-file upload is not offered by this client; callers must use UploadFileChunk
			// and FinishUploadAndVerify.
			throw new NotImplementedException();
		}

		#endregion

		#region Implementation of IFileStream

		/// <summary>
		/// Pings this instance.
		/// </summary>
		/// <returns></returns>
		public bool Ping()
		{
			return _PerformResilientAction(() =>
			                                     {
				                                     return _ExecuteRemoteMethod(_Target.Ping);
			                                     });
		}

		/// <summary>
		/// Method is called from the service host to retry to transfer the file to the given target.
		/// </summary>
		/// <param name="accessCode"></param>
		/// <param name="targetId"></param>
		/// <returns></returns>
		public bool RetryTransfer(Guid accessCode, Guid targetId)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.RetryTransfer, accessCode, targetId));
		}

		/// <exception cref="NotImplementedException"></exception>
		public byte[] DownloadFileChunk(Guid accessCode, Guid fileId, int chunkNumber)
		{
			throw new NotImplementedException();
		}

		/// <exception cref="NotImplementedException"></exception>
		public bool IsReadyToBeDownloaded(Guid accessCode, Guid fileId, out long totalFileSize)
		{
			throw new NotImplementedException();
		}

		/// <exception cref="NotImplementedException"></exception>
		public void VerifyDownload(Guid accessCode, Guid fileId, string md5Hash)
		{
			throw new NotImplementedException();
		}

		/// <exception cref="NotImplementedException"></exception>
		public string GetServerVersion()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets the number of transferred bytes.
		/// </summary>
		/// <param name="accessCode"></param>
		/// <param name="guid"></param>
		/// <returns></returns>
		public long GetTransferredBytes(Guid accessCode, Guid guid)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetTransferredBytes, accessCode, guid));
		}

		#endregion
	}
}
