using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ralvaTra.InheritanceNeutralAssembly;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Extension of <see cref="IConnectionInfo"/>, brings <see cref="DataContractAttribute"/> and
	/// <see cref="DataMemberAttribute"/>, adds interop attributes
	/// </summary>
	[DataContract]
	[ComVisible(true)]
	[Guid("7587489F-64E8-4E2F-8F06-03956D876258")]
	public class ConnectionInfo : IConnectionInfo
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ConnectionInfo(IConnectionInfo info) { CopyFrom(info); }

		/// <summary>
		/// Copies value from other instance to this one
		/// </summary>
		/// <param name="info"><see cref="IConnectionInfo"></see> instance to copy from</param>
		public void CopyFrom(IConnectionInfo info)
		{
			// Copies all four members; a null info throws NullReferenceException here, which the
			// constructor passes on to its caller.
			ConnectionId = info.ConnectionId;
			ConnectionName = info.ConnectionName;
			Domain = info.Domain;
			AutoLogin = info.AutoLogin;
		}

		/// <summary>
		/// Id of connection (not used by server)
		/// </summary>
		[DataMember]
		public Guid ConnectionId { get; private set; }

		/// <summary>
		/// Human readable name of connection
		/// </summary>
		[DataMember]
		public string ConnectionName { get; private set; }

		/// <summary>
		/// TRUE if remote service is configured to work on domain, FALSE otherwise
		/// </summary>
		[DataMember]
		public bool Domain { get; private set; }

		/// <summary>
		/// TRUE if remote service is configured to auto login users, FALSE otherwise
		/// </summary>
		[DataMember]
		public bool AutoLogin { get; private set; }
	}
}
