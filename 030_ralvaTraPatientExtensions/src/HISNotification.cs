using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Brings <see cref="DataContractAttribute"/> and
	/// <see cref="DataMemberAttribute"/>, adds interop attributes
	/// </summary>
	[DataContract]
	[ComVisible(false)]
	public class HISNotification
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public HISNotification(Guid hisNotificationId) { HISNotificationId = hisNotificationId; }

		/// <summary>
		/// Only the id crosses the wire; the notification content is not carried here.
		/// </summary>
		[DataMember]
		public Guid HISNotificationId { get; private set;}
	}
}
