/*
 * Exposes a recorder server over WCF, sending calls through the base class's resilient action
 * wrapper, which uses the channel built by _GetNewChannelFactory. A null endpoint falls back to
 * the default recorder endpoint. Without an access code, the named-pipe recorder binding is used.
 * With a code, a remote-control binding for the endpoint's URI scheme sends the code as the user
 * name and checks the service certificate with a custom validator. Most interface methods forward
 * their arguments unchanged; StartNewExamWithAccess throws instead.
 */
using System;
using System.IdentityModel.Selectors;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using Toolbox.Utils.Wcf;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{

  public class ThumbnailRecorderServerResilientProxy : AResilientProxyBase<IRecorderServer, object>, IRecorderServer
  {

    /// <summary>
    /// Passes null parameters, so _GetNewChannelFactory takes the named-pipe branch.
    /// </summary>
    public ThumbnailRecorderServerResilientProxy(EndpointAddress endpointAddress, int actionTimeout)
      : base(endpointAddress ?? RecorderBindings.RecorderEndpoint, actionTimeout, null)
    {
    }
    /// <summary>
    /// The access code is stored as the base class's parameters and read back in
    /// _GetNewChannelFactory.
    /// </summary>
    public ThumbnailRecorderServerResilientProxy(EndpointAddress endpointAddress, int actionTimeout, Guid accessCode)
      : base(endpointAddress ?? RecorderBindings.RecorderEndpoint, actionTimeout, accessCode)
    {
    }

    protected override ChannelFactory<IRecorderServer> _GetNewChannelFactory()
    {
      var code = Guid.Empty;

      // Parameters are null from the first constructor; otherwise they hold the Guid boxed by the
      // second.
      if (_parameters != null)
      {
        code = (Guid)_parameters;
      }

      if (code == Guid.Empty)
      {
        return new ChannelFactory<IRecorderServer>(RecorderBindings.CreateRecorderBinding(true, "RecorderNamedPipe"), _endpointAddress);
      }
      // The scheme of the endpoint URI selects the transport of the remote-control binding.
      var bindingsFactory = new BindingsFactory(_endpointAddress.Uri.Scheme, true, false);
      var remoteControlBinding = bindingsFactory.CreateRemoteControlBinding();
      var channelFactory = new ChannelFactory<IRecorderServer>(remoteControlBinding, _endpointAddress);
      // The code is sent as the user name in the hyphenated 32-digit "d" format.
      channelFactory.Credentials.UserName.UserName = code.ToString("d");
      channelFactory.Credentials.UserName.Password = string.Empty;

      // The custom validator type is set both for message-level service certificates here and for
      // SSL certificates below, so both paths apply the same check.
      channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
      channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new FenmerioClientCertificateValidator();

      channelFactory.Credentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication
      {
        CertificateValidationMode = X509CertificateValidationMode.Custom,
        CustomCertificateValidator = new FenmerioClientCertificateValidator()
      };
      return channelFactory;
    }

    public void StartNewExam(PatientInfo patient, VisitInfo visit, ExamInfo exam)
    {
      _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.StartNewExam, patient, visit, exam));
    }

    public void StopAll(bool continueAmbulatoryRecording)
    {
      _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.StopAll, continueAmbulatoryRecording));
    }


    #region Implementation of IRecorderServer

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
      _PerformResilientAction(() => _ExecuteRemoteMethod(((IDisposable)_Target).Dispose));
    }

    public bool Ping()
    {
      return _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.Ping));
    }

    public byte[] PushAndPull(byte[] packets)
    {
      // This call goes straight to the target, outside the resilient wrapper used by the other
      // methods.
      return _ExecuteRemoteMethod(_Target.PushAndPull, packets);
    }

    public void SetRemoteClientType(Patient.Extensions.RemoteClientType remoteClientType)
    {
      _PerformResilientAction(() => _ExecuteRemoteMethod(_Target.SetRemoteClientType, remoteClientType));
    }

    public System.Collections.Generic.IEnumerable<Guid> GetRequiredPacketIds()
    {
      // The wrapped result is cast back to the interface's return type.
      return (System.Collections.Generic.IEnumerable<Guid>)_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetRequiredPacketIds));

    }

    public Patient.Extensions.RemoteClientType GetRemoteClientTypes()
    {
      return (Patient.Extensions.RemoteClientType)_PerformResilientAction(() => _ExecuteRemoteMethod(_Target.GetRemoteClientTypes));
      
    }

    /// <summary>
    /// This operation is not available through this proxy and always throws.
    /// </summary>
    public void StartNewExamWithAccess(PatientInfo patient, VisitInfo visit, ExamInfo exam, string access = null)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
