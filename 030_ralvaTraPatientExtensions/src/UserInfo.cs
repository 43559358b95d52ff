using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// The user an access code was granted to, as sent in <see cref="ServiceAccessInfo"/>.
	/// </summary>
	[DataContract]
	public class UserInfo
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
