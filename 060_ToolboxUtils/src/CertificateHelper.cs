/*
 * Looks up a certificate in the local machine's personal store by an identifier that may be a
 * thumbprint, a subject name or a subject distinguished name. GetCertificate reads the store
 * settings from a static options object and tries each match kind in turn. It returns a thumbprint
 * match first, otherwise a single subject match, otherwise the best-ranked subject match.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Toolbox.Utils
{
	public class CertificateStoreOptions
	{
		public StoreName StoreName { get; set; }
		public StoreLocation StoreLocation { get; set; }
	}

	/// <summary>
	/// Helper class for certificate lookup
	/// </summary>
	public class CertificateHelper
	{
		/// <summary>
		/// Obtains an X509Certificate2 from the local machine certificate store.
		/// See http://stackoverflow.com/questions/10725858/open-the-certificate-store-as-local-system
		/// </summary>
		public static X509Certificate2 GetCertificate(string identifier)
		{
			using (X509Store store = new X509Store(_certificateStoreOptions.StoreName, _certificateStoreOptions.StoreLocation))
			{
				store.Open(OpenFlags.ReadOnly);

				// With validOnly false, expired or untrusted certificates are matched too.
				var foundCertificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, identifier,
					validOnly: false);
				var byThumbPrintCert = foundCertificateCollection.Count > 0 ? foundCertificateCollection[0] : null;
				if (byThumbPrintCert != null)
				{
					return byThumbPrintCert;
				}

				foundCertificateCollection = store.Certificates.Find(X509FindType.FindBySubjectName, identifier,
					validOnly: false);
				// Distinguished-name search runs only when the subject-name search found nothing.
				if (foundCertificateCollection.Count == 0)
				{
					foundCertificateCollection = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, identifier,
						validOnly: false);
				}

				if (foundCertificateCollection.Count == 1)
				{
					return foundCertificateCollection[0];
				}

				// Passing Verify, being inside the validity window and not being archived each add
				// one point, so a score of 3 outranks 2. Ties keep store order, and no matches
				// yields null.
				var bySubjectNameCertificate = foundCertificateCollection.Cast<X509Certificate2>()
					.OrderByDescending(x =>
						Convert.ToInt32(x.Verify())
							+ Convert.ToInt32(x.NotBefore <= DateTime.Now && DateTime.Now <= x.NotAfter)
							+ Convert.ToInt32(!x.Archived))
					.FirstOrDefault();

				return bySubjectNameCertificate;
			}
		}

		private static readonly CertificateStoreOptions _certificateStoreOptions = new CertificateStoreOptions
		{
			StoreName = StoreName.My,
			StoreLocation = StoreLocation.LocalMachine
		};
	}
}
