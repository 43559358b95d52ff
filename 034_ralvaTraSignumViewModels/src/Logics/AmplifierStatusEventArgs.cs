using System;

namespace ralvaTra.Signum.ViewModels.Logics {
	/// <summary>
	/// Class for encapsulating <see cref="ralvaTra.Signum.Data.Packets.AmplifierStatusPacket"/> 
	/// </summary>
	public class AmplifierStatusEventArgs : EventArgs {
		/// <summary>
		/// The enclosed amplifier status packet
		/// </summary>
		public ralvaTra.Signum.Data.Packets.AmplifierStatusPacket AmplifierStatus {
			get;
			// The private setter keeps the packet fixed once the event is created.
			private set;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="packet">Status contents</param>
		public AmplifierStatusEventArgs(ralvaTra.Signum.Data.Packets.AmplifierStatusPacket packet) {
			// The packet is stored as given, and a null packet is kept as null.
			AmplifierStatus = packet;
		}
	}
}
