/*
 * Carries one top-of-screen warning message as a serializable patient info record with a fixed
 * info type. The static helper tells whether a given warning is one of the connection
 * (authentication) warnings.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
	[DataContract]
	public class AmplifierTopWarningBanner : ralvaTra.Patient.Extensions.IInfoBase
	{
		public Guid InfoType
		{
			get
			{
                    return InfoTypes.AmplifierTopWarningBanner;
			}
		}

		public string UniqueId
		{
			get { return ""; }
		}

		/// <summary>
		/// WarningMessage is the only DataMember, so it is the only state the data contract
		/// serializer writes.
		/// </summary>
		[DataMember]
		public TopWarningMessage WarningMessage { get; set; }
		
		/// <summary>
		/// Returns true only for AuthenticateError and AuthenticateErrorSerialNoMatch; every other
		/// message value gives false.
		/// </summary>
		public static bool IsConnectionMessage(TopWarningMessage msg)
		{
			if (msg == TopWarningMessage.AuthenticateError || msg == TopWarningMessage.AuthenticateErrorSerialNoMatch)
				return true;

			return false;
		}
	}
}
