/*
 * An X509CertificateValidator override: Validate returns without throwing for any certificate, and
 * IsValid returns true for every input.
 */
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Selectors;
using log4net;

namespace ralvaTra.Patient.Data.License
{
    public class FenmerioCertificateValidator : X509CertificateValidator
    {
        private static ILog _logger = LogManager.GetLogger(typeof (FenmerioCertificateValidator));
        private string _cert;

        public FenmerioCertificateValidator()
        {
        }

        #region IiAxCertificateValidator Members

        public bool IsValid(X509Certificate2 certificate)
        {
            return true;
        }

        public override void Validate(X509Certificate2 certificate)
        {
        }

        #endregion

    }
}
