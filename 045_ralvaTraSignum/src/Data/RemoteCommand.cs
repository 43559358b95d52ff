/*
 * A serializable remote command made of a type id, a timestamp and an opaque payload.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
	[DataContract]
	public class RemoteCommand
	{
		#region properties

		[DataMember]
		public RemoteCommandTypes CommandTypeId { get; set; }

		[DataMember]
		public DateTime CommandTimestamp { get; set; }

		[DataMember]
		public byte[] CommandData { get; set; }

		#endregion properties

	}
}
