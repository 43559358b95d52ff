/*
 * Builds an eight-byte frame that selects one of four baud rates. A USB flag is combined into the
 * same setting byte, and any other rate throws.
 */
using System;

namespace TrackIt
{
    public static class FastBaudSend
    {
        public static byte[] GetPacket(bool usb, uint baud)
        {
            // 0x18 marks USB, and the low two bits below it carry the rate code.
            byte type = usb ? (byte)0x18 : (byte)0x00;

            switch (baud)
            {
                // Each faster rate sets its code and then jumps to the shared return. For example,
                // usb with 460800 gives 0x18 | 2 = 0x1A, which is sent as 0x3A.
                case 921600:
                    type |= 3;
                    goto case 115200;
                case 460800:
                    type |= 2;
                    goto case 115200;
                case 230400:
                    type |= 1;
                    goto case 115200;
                case 115200:
                    return new byte[] { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x37, (byte)(0x20 + type), 0x0D };
                // Any rate not listed, including rates between the listed ones, raises
                // ArgumentException.
                default:
                    throw new ArgumentException("Incorrect baud");
            }
        }
    }
}
