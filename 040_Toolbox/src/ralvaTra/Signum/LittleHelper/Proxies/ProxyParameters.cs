using System;

namespace ralvaTra.Signum.LittleHelper.Proxies
{
	/// <summary>
	/// Proxy parameters class wich transports access code.
	/// </summary>
	public class ProxyParameters
	{
		/// <summary>
		/// Gets or sets the access code.
		/// </summary>
		/// <value>The access code.</value>
		public Guid				AccessCode					{get;set;}

		/// <summary>
		/// Expected SHA-1 hash of the server certificate, as hex with optional spaces. It is used
		/// only when TLS validation reports errors. Null or blank means such certificates are
		/// rejected.
		/// </summary>
		public string			ServerCertificateThumbprint	{get;set;}
	}
}
