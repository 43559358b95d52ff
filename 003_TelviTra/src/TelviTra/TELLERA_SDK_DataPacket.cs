using System;

namespace TelviTra
{
	/// <summary>
	/// Selects the sample layout, from the TELLERA_Data structs, that a data packet holds.
	/// </summary>
	public enum TELLERA_DataPacketType
	{
		D64ch_32bit = 0x00,
		D64ch_16bit = 0x01,
		D32ch_32bit = 0x02,
		D32ch_16bit = 0x03
	}

	public delegate void TELLERA_Callback_ProcessDataPacket(TELLERA_Data_Packet_buffer data);

	public delegate void TELLERA_Callback_EnqueueEvent(UInt32 amplifier_number, SelraLor.Packets.EventTypeEnum eventType);
}
