using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
	[DataContract]
	public class EventInfo : IInfoBase
	{
		#region autoproperties

		[DataMember]
		public Guid EventTypeId { get; set; }
		[DataMember]
		public string Note { get; set; }

		#endregion autoproperties

		#region IInfoBase

		/// <summary>
		/// Fixed type id used to tell event infos apart from other info kinds.
		/// </summary>
		public Guid InfoType { get { return InfoTypes.EventInfo; } }

		#endregion IInfoBase

		#region properties

		/// <summary>
		/// PC timestamp of event
		/// </summary>
		[DataMember]
		public DateTime PCTime { get; set; }

		/// <summary>
		/// Event has a duration (the duration end is stored in the EventInfoPacketHeader
		/// </summary>
		[DataMember]
		public bool Duration { get; set; }

		/// <summary>
		/// Unique id identifies event
		/// If event has a duration (and still being edited)
		/// Start / End event share same id - info is only sent once at the end - hence the metaPacket must identify
		/// duplicate events (and/or metaPacket must keep timestamp of last event update)
		/// </summary>
		[DataMember]
		public Guid EventId { get; set; }

		public string UniqueId
		{
			// Format "d" gives the hyphenated 32-digit form, e.g.
			// 00000000-0000-0000-0000-000000000000 layout.
			get { return EventId.ToString("d"); }
		}

		#endregion properties

		#region ctors

		/// <summary>
		/// Start and end of a duration event share eventId, so consumers must treat repeats of one
		/// id as the same event.
		/// </summary>
		public EventInfo(Guid eventId, Guid eventTypeId, string note, DateTime pcTime, bool duration = false)
		{
			EventId = eventId;
			EventTypeId = eventTypeId;
			Note = note;
			PCTime = pcTime;
			Duration = duration;
		}

		#endregion ctors
	}
}
