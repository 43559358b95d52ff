/*
 * Implements the recorder service contract over the remote-control binding only, using the
 * required access-code Guid as the user name. Each call reaches _Target through
 * _ExecuteRemoteMethod. Some calls are wrapped in _PerformResilientAction, while Ping,
 * PushAndPull, SetRemoteClientType, GetRequiredPacketIds, IsExam_NR and Dispose_NR call it
 * directly. IsExam_NR and Dispose_NR are direct forms of IsExam and Dispose.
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
	public class RemoteRecorderServerResilientProxy : AResilientProxyBase<IRecorderServer, object>, IRecorderServer
	{
		#region Constructors

		/// <summary>
		/// There is no null-endpoint fallback here; the Guid is boxed into the base's parameters.
		/// </summary>
		public RemoteRecorderServerResilientProxy(EndpointAddress endpointAddress, int actionTimeout, Guid accessCode)
			: base(endpointAddress, actionTimeout, accessCode)
		{
		}

		#endregion
		#region IRecorderResilientProxy interface

		protected override ChannelFactory<IRecorderServer> _GetNewChannelFactory()
		{
			// The unboxing holds because the only constructor stores a Guid; unlike the other
			// proxy, an empty Guid still gets this binding.
			var systemGuid = (Guid)_parameters;
			var bindings = new BindingsFactory(_endpointAddress.Uri.Scheme, true, false).CreateRemoteControlBinding();
			// The object initializer sets the user name to the Guid in "d" form, an empty password
			// and custom certificate mode in one step.
			var controlFactory = new ChannelFactory<IRecorderServer>(bindings, _endpointAddress)
			{
				Credentials =
				{
					UserName = { UserName = systemGuid.ToString("d"), Password = string.Empty },
					ServiceCertificate = { Authentication = { CertificateValidationMode = X509CertificateValidationMode.Custom } }
				}
			};

			var validator = new FenmerioClientCertificateValidator();
			controlFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = validator;
			// Same remove-then-add pattern on the process-wide callback; each proxy class
			// registers its own static method, so both may be attached at once.
			System.Net.ServicePointManager.ServerCertificateValidationCallback -= _ValidateServerCertificate;
			System.Net.ServicePointManager.ServerCertificateValidationCallback += _ValidateServerCertificate;

			return controlFactory;
		}

		private static bool _ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
		{
			// Same rule as the other proxy: no policy errors accepts, a null certificate rejects,
			// and otherwise the custom validator decides by throwing or not.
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
			// Wraps the call in a parameterless lambda instead of passing the method and its
			// argument separately.
			_PerformResilientAction(() => _ExecuteRemoteMethod(() => _Target.StopAll(continueAmbulatoryRecording)));
		}

		public bool IsExam()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.IsExam));
		}

		public bool IsExam_NR()
		{
			// Calls the channel directly, bypassing _PerformResilientAction.
			return _ExecuteRemoteMethod(_Target.IsExam);
		}

		public bool IsAmplifier()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.IsAmplifier));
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
			_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Dispose));
		}

		public void Dispose_NR()
		{
			_ExecuteRemoteMethod(_Target.Dispose);
		}

		public bool Ping()
		{
			// Ping bypasses _PerformResilientAction here, so its result or exception comes
			// straight from _ExecuteRemoteMethod.
			return _ExecuteRemoteMethod(_Target.Ping);
		}

		public byte[] PushAndPull(byte[] packets)
		{
			return _ExecuteRemoteMethod(_Target.PushAndPull, packets);
		}

		public void SetRemoteClientType(RemoteClientType remoteClientType)
		{
			// Not wrapped in _PerformResilientAction, unlike the other proxy's version.
			_ExecuteRemoteMethod(_Target.SetRemoteClientType, remoteClientType);
		}

		public IEnumerable<Guid> GetRequiredPacketIds()
		{
			return _ExecuteRemoteMethod(_Target.GetRequiredPacketIds);
		}

		public RemoteClientType GetRemoteClientTypes()
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetRemoteClientTypes));
		}

		public byte[] GetInfo(Guid infoType)
		{
			return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetInfo, infoType));
		}

		#endregion
	}
}
