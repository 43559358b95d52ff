/*
 * Certificate validator that the remote video connection installs for both service-certificate and
 * SSL-certificate authentication when it uses custom validation mode.
 */
using System.IdentityModel.Selectors;
using System.Security.Cryptography.X509Certificates;

namespace ralvaTra.Acquire.ViewModels
{
    internal class RemoteControlCertificateValidator : X509CertificateValidator
    {

        public bool IsCertificateTrusted(object obj)
        {
            return true;
        }

        public override void Validate(X509Certificate2 certificate)
        {
        }
        
    }
}
