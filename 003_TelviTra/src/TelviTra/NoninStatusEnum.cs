using System;

namespace TelviTra
{
	/// <summary>
	/// Bits of the pulse oximeter status byte. Yellow is the Green and Red bits together.
	/// </summary>
	[Flags]
	public enum NoninStatusEnum
	{
		Sync = 0x01, //Not in sync
		Green = 0x02, //Sensitivity 
		Red = 0x04,
		Yellow = (Green | Red),
		SNSA = 0x08, //No Pulse Detected.
		OOT = 0x10, //Low Perfusion
		ARTF = 0x20, //Artifact Detected
		SNSD = 0x40 //Sensor Disconnected
	}
}
