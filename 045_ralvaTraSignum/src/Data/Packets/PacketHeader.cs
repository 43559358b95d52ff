/*
 * Holds a packet type id and a 64-bit size with no padding, so it takes 16 + 8 = 24 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Data.Packets
{
	[StructLayout(LayoutKind.Sequential, Pack = 1 )]
	public struct PacketHeader
	{
		public Guid PacketType;
		public long PacketSize;
	}
}
