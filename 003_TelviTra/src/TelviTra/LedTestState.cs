/*
 * Packed struct holding just the telegram type of an LED test.
 */
using System.Runtime.InteropServices;

namespace TelviTra
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LedTestState
    {
        public Telegram             pkt_type;
    }
}
