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
using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils.Wcf;

namespace ralvaTra.Signum.LittleHelper.Proxies
{
	/// <summary>
	/// Resilient proxy for recorder
	/// </summary>
	public class RecorderResilientProxy : AResilientProxyBase<IRecorder, ProxyParameters>, IRecorder
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RecorderResilientProxy"/> class.
		/// </summary>
		/// <param name="recorderAddress">The recorder address.</param>
		/// <param name="proxyParamters">The proxy paramters.</param>
		/// <param name="actionTimeoutSeconds">The action timeout seconds.</param>
		public RecorderResilientProxy(EndpointAddress recorderAddress, ProxyParameters proxyParamters, double actionTimeoutSeconds = 3600)
			: base(recorderAddress, actionTimeoutSeconds, proxyParamters)
		{
			// The channel is closed and built again after the base constructor, so
			// _GetNewChannelFactory already sees the access code in _parameters.
			_CloseChannel();
			_CreateNewChannel();
		}

		#endregion

		#region Overrides of AResilientProxyBase<IRecorder>

		/// <summary>
		/// Gets new channel factory for proxies.
		/// </summary>
		/// <returns>
		/// Proxy channel factory.
		/// </returns>
		protected override ChannelFactory<IRecorder> _GetNewChannelFactory()
		{
			var bindingsFactory = new BindingsFactory(_endpointAddress.Uri.Scheme,true);
			if (bindingsFactory.Http)
			{
				// Capture the thumbprint now so the process-wide handler keeps the value read when
				// this factory was built.
				var thumbprint = _parameters?.ServerCertificateThumbprint;
				// This handler is added again each time a factory is built, and it acts for every
				// HTTP connection in the process.
				ServicePointManager.ServerCertificateValidationCallback += delegate(object SecurityMode, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
				                                                           {
					                                                           return _IsServerCertificateAccepted(cert, sslerror, thumbprint);
				                                                           };
			}


			var updateChannelFactory = new ChannelFactory<IRecorder>(bindingsFactory.CreateRecorderBinding(), _endpointAddress);
			// PeerOrChainTrust accepts a service certificate found in the trusted-people store or
			// one that chains to a trusted root.
			updateChannelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
			// The access code is sent as the user name in "d" form, e.g.
			// 3f2504e0-4f89-11d3-9a0c-0305e82c3301. _parameters must not be null here, unlike the
			// null-safe thumbprint read above.
			updateChannelFactory.Credentials.UserName.UserName = _parameters.AccessCode.ToString("d");
			return updateChannelFactory;
		}

		/// <summary>
		/// Same acceptance rule as in FileStreamResilientProxy: no TLS errors, or a hash equal to
		/// the thumbprint with spaces removed and case ignored.
		/// </summary>
		private static bool _IsServerCertificateAccepted(X509Certificate cert, SslPolicyErrors sslerror, string thumbprint)
		{
			if (sslerror == SslPolicyErrors.None)
				return true;
			if (cert == null || string.IsNullOrWhiteSpace(thumbprint))
				return false;
			return string.Equals(cert.GetCertHashString(), thumbprint.Replace(" ", string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Implementation of IRecorder

		/// <summary>
		/// Opens the recording session
		/// </summary>
		/// <returns>Is server verified client's security token</returns>
		public bool Open(Guid accessCode, byte compressionMode)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Open, accessCode, compressionMode));
		}

		public OnlineImportInfo Open2(OnlineImportInfo info)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Open2, info));
		}

		/// <summary>
		/// Sends creation recording session command
		/// </summary>
		/// <param name="accessCode"></param>
		public void Create(Guid accessCode)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Create, accessCode));
		}

		/// <summary>
		/// Starts this instance.
		/// </summary>
		public void Start(byte[] amplifierSetup, byte[] storagePacket, byte compressionMode)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Start, amplifierSetup, storagePacket, compressionMode));
		}

		/// <summary>
		/// Stops this instance.
		/// </summary>
		public void Stop()
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Stop));
		}

		/// <summary>
		/// Packets channels.
		/// </summary>
		/// <param name="packetType"></param>
		/// <param name="packet">The packet.</param>
		public void WritePacket(Guid packetType, byte[] packet)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.WritePacket, packetType, packet));
		}

		/// <summary>
		/// Writes the info.
		/// </summary>
		/// <param name="infoType"></param>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="info">The info.</param>
		public void WriteInfo(Guid infoType, DateTime timestamp, byte[] info)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.WriteInfo, infoType, timestamp, info));
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public void Close()
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Close));
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public void Close2(bool completed)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Close2, completed));
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// The remote Dispose is wrapped in try/finally so the local channel is closed even
			// when the remote call throws.
			_PerformResilientAction(() =>
			                        {
				                        try
				                        {
					                        _ExecuteRemoteMethod(_Target.Dispose);
				                        }
				                        finally
				                        {
					                        _CloseChannel();
				                        }
			                        });
		}

		public int GetVerificationStatus(Guid fileId)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetVerificationStatus, fileId));
		}

		/// <summary>
		/// crcForPacket lets the server check the packet; a retry sends the same packet and CRC
		/// again.
		/// </summary>
		public void WritePacketAndVerify(Guid packetType, byte[] packet, uint crcForPacket)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.WritePacketAndVerify, packetType, packet, crcForPacket));
		}

		public void StartAndVerifyPacket(byte[] amplifierSetup, byte[] storagePacket, byte compressionMode, uint crcForPacket)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.StartAndVerifyPacket, amplifierSetup, storagePacket, compressionMode, crcForPacket));
		}

		#endregion
	}
}
