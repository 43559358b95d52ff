using System.Linq;
using System.Runtime.InteropServices;

namespace TelviTra
{
    /// <summary>
    /// Packed telegram layout with one type byte and one option byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MasterSlaveState
    {
        public Telegram         pkt_type;
        /// <summary>
        /// Bit 0 turns on replay. In slave mode, bit 1 continues from the SD card.
        /// </summary>
        public byte             option;     // Zusatzoptionen, bit0=1 mit replay;
                                            // im slave mode bit1=1 continue from sd card
    }
}
