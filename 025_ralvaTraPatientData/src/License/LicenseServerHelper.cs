using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;

namespace ralvaTra.Patient
{
    /// <summary>
    /// Where the Fenmerio sales (licence) server is, and the certificate it issued to this system.
    /// </summary>
    public static class LicenseServerHelper
    {
        public const string ProductionSalesServer = "sales.fenmerio.example";

        /// <summary>
        /// The sales server's certificate identity; the certificates it issues name it as issuer.
        /// </summary>
        public const string SalesCertificateIssuer = "Fenmerio Sales";

        /// <summary>
        /// True when this machine is in the sales server's DNS domain, where another sales server
        /// address may be configured.
        /// </summary>
        public static bool IsConnectedToFenmerioNetwork()
        {
            var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var salesDomain = ProductionSalesServer.Substring(ProductionSalesServer.IndexOf('.') + 1);
            return !String.IsNullOrEmpty(domain) && domain.EndsWith(salesDomain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The certificates of the local machine store issued by the sales server.
        /// </summary>
        public static X509Certificate2Collection FindFenmerioSalesCertificate()
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByIssuerName, SalesCertificateIssuer, false);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
