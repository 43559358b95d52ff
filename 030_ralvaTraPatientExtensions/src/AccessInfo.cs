/*
 * Serializable data contract pairing an access code GUID with a local application path, both fixed
 * by the constructor.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class AccessInfo
	{
		public AccessInfo(Guid accessCode, string localApplicationPath)
		{
			AccessCode = accessCode;
			LocalApplicationPath = localApplicationPath;
		}

		[DataMember]
		public Guid AccessCode { get; private set; }

		[DataMember]
		public string LocalApplicationPath { get; private set; }
	}
}
