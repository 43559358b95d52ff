/*
 * Packed struct holding only a telegram type; a zero-filled instance reads Telegram.Unknown.
 */
using SelraLor.Packets;
using System.Runtime.InteropServices;

namespace TelviTra
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LEDstate
    {
        public Telegram          pkt_type;      // TEL_P_LED,TEL_A_LED
    }
}
