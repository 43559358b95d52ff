/*
 * Data contract pairing a host GUID with its host name for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class HostInfoForStratusAmp
	{
		[DataMember]
		public Guid HostId { get; set; }
		[DataMember]
		public string HostName { get; set; }
	}
}
