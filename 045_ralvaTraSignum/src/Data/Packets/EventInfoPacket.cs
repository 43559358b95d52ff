/*
 * Event packets wrap an EventMarker and record in the header whether the event is simple or has a
 * duration, together with the update stage.
 */
using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data.Packets
{
	public enum EventPacketType
	{
		Simple,
		Duration,
	}

	public class EventInfoPacket : InfoPacket
	{
		public EventInfoPacket() : base(InfoTypes.EventInfo) { }

		public EventInfoPacket(EventMarker marker, EventPacketType eventPacketType = EventPacketType.Simple, InfoUpdateType finalUpdate = InfoUpdateType.Initial)
			: base(marker)
		{
			_header.UpdateType = finalUpdate;
			// The enum is stored as an int in the header and cast back in EventPacketType.
			_header.InfoPacketType = (int) eventPacketType;
		}

		public EventPacketType EventPacketType
		{
			get
			{
				return (EventPacketType) _header.InfoPacketType;
			}
		}

		public EventMarker Event
		{
			get { return this.Info as EventMarker; }
		}

		public override object Clone()
		{
			// The clone gets the same runtime type and is rebuilt from this packet's serialized
			// bytes.
			var clone = Activator.CreateInstance(this.GetType());
			var cloneToFill = (IPacket) clone;
			cloneToFill.SerializedData = this.SerializedData;

			return clone;
		}
	}
}
