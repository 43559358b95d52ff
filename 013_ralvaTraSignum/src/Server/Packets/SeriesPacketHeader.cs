/*
 * Packed header with no padding, so its fields lie back to back in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Server.Packets
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SeriesPacketHeader
    {
        public Guid PacketType;
        public long Size;
        public DateTime Timestamp;
        public Int16 Count;
    }
}
