using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using ralvaTra.Patient.Data.License;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Bindings and addresses of the recorder service on the recording system: named pipes for the
    /// local programs, net.tcp (user name message security) for a remote acquire station.
    /// </summary>
    public class RecorderBindings : BindingsFactory
    {
        /// <summary>
        /// Port of the recorder and reader net.tcp endpoints.
        /// </summary>
        public const int RemoteAcquireTcpPort = 23151;

        const string RecorderInfoPath = "/ieeg/2/1/IRecorderInfo";
        const string RemoteControlPath = "/ieeg/2/1/IRemoteControl";
        const string LocalReaderPath = "/ieeg/2/1/IReader";

        public static EndpointAddress RecorderEndpoint => new EndpointAddress(_CreateRecorderEndpointUri(-1, null, "net.pipe"));
        public static EndpointAddress RecorderInfoEndpoint => new EndpointAddress(_CreateRecorderEndpointUri(-1, null, "net.pipe", RecorderInfoPath));
        public static EndpointAddress RemoteControlEndpoint => new EndpointAddress(_CreateRecorderEndpointUri(-1, null, "net.pipe", RemoteControlPath));
        public static EndpointAddress LocalReaderEndpoint => new EndpointAddress(_CreateRecorderEndpointUri(-1, null, "net.pipe", LocalReaderPath));
        public static EndpointAddress RecorderTcpEndpoint => new EndpointAddress(_CreateRecorderEndpointUri(RemoteAcquireTcpPort, null, "net.tcp"));
        public static EndpointAddress ReaderTcpEndpoint => new EndpointAddress(_CreateRecorderEndpointUri(RemoteAcquireTcpPort, null, "net.tcp", LocalReaderPath));

        RecorderBindings()
        {
        }

        /// <summary>
        /// The named-pipe binding of the local recorder endpoints.
        /// </summary>
        public static Binding CreateRecorderBinding(bool client, string name)
        {
            return new BindingsFactory(Schemes.NetPipe, client).CreateRemoteAcquireBinding(name);
        }

        /// <summary>
        /// The net.tcp binding of the remote acquire endpoints; callers authenticate with a user
        /// name (see UpdateRemoteAcquireCredentials).
        /// </summary>
        public static Binding CreateRemoteAcquireTcpBinding(bool client, string name)
        {
            return new BindingsFactory(Schemes.NetTcp, client).CreateRemoteAcquireBinding(name);
        }

        /// <summary>
        /// Service side of the net.tcp endpoints: the Fenmerio certificate of this system and a
        /// user name that must be a system id or access code.
        /// </summary>
        public static ServiceCredentials CreateRemoteAcquireCredentials()
        {
            var credentials = new ServiceCredentials();
            var certificates = LicenseServerHelper.FindFenmerioSalesCertificate();
            if (certificates.Count > 0)
                credentials.ServiceCertificate.Certificate = certificates[0];
            credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
            credentials.UserNameAuthentication.CustomUserNamePasswordValidator = new AccessCodeValidator();
            return credentials;
        }

        /// <summary>
        /// Client side: sends the id as user name and password, and checks the service
        /// certificate with FenmerioCertificateValidator.
        /// </summary>
        public static void UpdateRemoteAcquireCredentials(ChannelFactory factory, string accessCode)
        {
            factory.Credentials.UserName.UserName = accessCode;
            factory.Credentials.UserName.Password = accessCode;
            factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            factory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new FenmerioCertificateValidator();
        }

        class AccessCodeValidator : UserNamePasswordValidator
        {
            public override void Validate(string userName, string password)
            {
                Guid id;
                if (!Guid.TryParse(userName, out id) || userName != password)
                    throw new SecurityTokenValidationException("Not a system id or access code");
            }
        }
    }
}
