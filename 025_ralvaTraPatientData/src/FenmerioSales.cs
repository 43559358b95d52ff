namespace ralvaTra.Patient.Data
{
	/// <summary>
	/// Defines the certificate thumb print for the code signing certificate.
	/// </summary>
	public class FenmerioSales
	{
		public static string CertificateThumbprint
		{
			get
			{
				// The thumbprint is written as a fixed string.
				return "0ca8fbbecbc7d082e9e0b3d4d0c7e0ccfa780443";
			}
		}
	}
}
