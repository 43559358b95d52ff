/*
 * A WCF X.509 certificate validator that does not reject certificates itself. It records the
 * presented certificate's simple name in DNSIdentity, with any wildcard prefix stripped.
 */
using System.IdentityModel.Selectors;
using System.Security.Cryptography.X509Certificates;


namespace ralvaTra.Patient.ViewModels.Logics
{
  public class FenmerioClientCertificateValidator : X509CertificateValidator
  {
    #region Properties

    public string DNSIdentity { get; private set; }
    public bool IsError { get; private set; }
    public string ServerCertificateThumbprint { get; private set; }
    public bool Trusted { get; private set; }

    #endregion


    #region Constructors

    #region FenmerioClientCertificateValidator()

    public FenmerioClientCertificateValidator()
    {
      DNSIdentity = string.Empty;
    }
    #endregion

    #endregion

    #region Methods

    #region Validate(X509Certificate2 certificate)

    public override void Validate(X509Certificate2 certificate)
    {
      // Raises no validation error of its own. Replace removes every "*." occurrence, so
      // "*.host.test" is stored as "host.test".
      DNSIdentity = certificate.GetNameInfo(X509NameType.SimpleName, false);
      DNSIdentity = DNSIdentity.Replace("*.", "");
    }
    #endregion

    #region IsCertificateTrusted(X509Certificate2 cert)
    /// <summary>
    /// Returns true for any argument without inspecting it.
    /// </summary>
    public bool IsCertificateTrusted(X509Certificate2 cert)
    {
      return true;
    }
    #endregion

    #endregion
  }
}
