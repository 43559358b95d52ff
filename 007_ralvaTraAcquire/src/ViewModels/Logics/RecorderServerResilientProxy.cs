/*
 * Implements the recorder service contract by forwarding each call to a WCF channel, with the
 * binding chosen by an optional access-code Guid. A missing or empty Guid uses the TCP acquire
 * binding for net.tcp endpoints and RecorderBindings.CreateRecorderBinding otherwise. A non-empty
 * Guid selects the remote-control binding, with that Guid as user name and custom certificate
 * checks. Every call except PushAndPull passes through _PerformResilientAction before reaching
 * _ExecuteRemoteMethod and _Target.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data;
using Toolbox.Utils.Wcf;

namespace ralvaTra.Acquire.ViewModels.Logics
{
	public class RecorderServerResilientProxy : AResilientProxyBase<IRecorderServer, object>, IRecorderServer
	{
		#region Constructors

		/// <summary>
		/// A null endpoint falls back to RecorderBindings.RecorderEndpoint; the null parameters
		/// later select the non-control binding.
		/// </summary>
		public RecorderServerResilientProxy(EndpointAddress endpointAddress, int actionTimeout) : base(endpointAddress ?? RecorderBindings.RecorderEndpoint, actionTimeout, null)
		{
		}

		/// <summary>
		/// The Guid is boxed into the base's parameters; passing Guid.Empty behaves like the first
		/// constructor.
		/// </summary>
		public RecorderServerResilientProxy(EndpointAddress endpointAddress, int actionTimeout, Guid accessCode) : base(endpointAddress ?? RecorderBindings.RecorderEndpoint, actionTimeout, accessCode)
		{
		}

		#endregion
		#region IRecorderResilientProxy interface

		protected override ChannelFactory<IRecorderServer> _GetNewChannelFactory()
		{
			var systemGuid = Guid.Empty;

			// _parameters is null for the first constructor, so systemGuid stays Guid.Empty; the
			// cast assumes any non-null value is a Guid.
			if (_parameters != null)
			{
				systemGuid = (Guid)_parameters;
			}

			if (systemGuid == Guid.Empty)
			{
				_logger.Info(string.Format("Creating a Recorder Acquire WCF {0} connection", _endpointAddress.Uri.Scheme));
				// The scheme comparison is exact; only "net.tcp" gets the TCP binding and the
				// credential update, and other schemes get the recorder binding without it.
				var tcp = _endpointAddress.Uri.Scheme == "net.tcp";
				var acquireFactory = new ChannelFactory<IRecorderServer>(tcp ? RecorderBindings.CreateRemoteAcquireTcpBinding(true, "RANetTCP") : RecorderBindings.CreateRecorderBinding(true, "RecorderNamedPipe"), _endpointAddress);
				if (tcp) { RecorderBindings.UpdateRemoteAcquireCredentials(acquireFactory, systemGuid.ToString("d"));}

				return acquireFactory;
			}

			var behaviors = new BindingsFactory(_endpointAddress.Uri.Scheme, true, false).CreateRemoteControlBinding();
			var controlFactory = new ChannelFactory<IRecorderServer>(behaviors, _endpointAddress);

			// The "d" format is hyphenated with no braces; it is sent as the user name with an
			// empty password.
			controlFactory.Credentials.UserName.UserName = systemGuid.ToString("d");
			controlFactory.Credentials.UserName.Password = string.Empty;
			// Custom mode hands service-certificate checks to the validator set on the next line.
			controlFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
			controlFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new FenmerioClientCertificateValidator();
			// This callback is process-wide; removing it before adding keeps a single registration
			// however many times this method builds a factory.
			System.Net.ServicePointManager.ServerCertificateValidationCallback -= _ValidateServerCertificate;
			System.Net.ServicePointManager.ServerCertificateValidationCallback += _ValidateServerCertificate;

			return controlFactory;
		}

		private static bool _ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
		{
			// Accepts when no SSL policy errors were found; otherwise rejects a null certificate,
			// and accepts the rest only if the custom validator's Validate returns without
			// throwing.
			if (sslerror == SslPolicyErrors.None)
			{
				return true;
			}
			if (cert == null)
			{
				return false;
			}
			try
			{
				X509CertificateValidator validator = new FenmerioClientCertificateValidator();
				validator.Validate(new X509Certificate2(cert));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion
		#region IClientRecorder interface

		public void StartNewExam(PatientInfo patient, VisitInfo visit, ExamInfo exam)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.StartNewExam, patient, visit, exam));
		}

		public void StartNewExamWithAccess(PatientInfo patient, VisitInfo visit, ExamInfo exam, string access)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.StartNewExamWithAccess, patient, visit, exam, access));
		}

		public void StopAll(bool continueAmbulatoryRecording)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.StopAll, continueAmbulatoryRecording));
		}

		public bool IsExam()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.IsExam));
		}

		public bool IsAmplifier()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.IsAmplifier));
		}

		public byte[] GetInfo(Guid infoType)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetInfo, infoType));
		}

		public void SetPacket(byte[] info)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.SetPacket, info));
		}

		public byte[] GetData()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetData));
		}

		public void Dispose()
		{
			// Dispose is forwarded to the recorder contract like any other call.
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Dispose));
		}

		public bool Ping()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Ping));
		}

		public byte[] PushAndPull(byte[] packets)
		{
			// PushAndPull alone calls _ExecuteRemoteMethod directly, without
			// _PerformResilientAction.
			return _ExecuteRemoteMethod(_Target.PushAndPull, packets);
		}

		public void SetRemoteClientType(RemoteClientType remoteClientType)
		{
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.SetRemoteClientType, remoteClientType));
		}

		public IEnumerable<Guid> GetRequiredPacketIds()
		{
			return (IEnumerable<Guid>)_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetRequiredPacketIds));
		}

		public RemoteClientType GetRemoteClientTypes()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetRemoteClientTypes));
		}
		
		#endregion
	}
}
