/*
 * Checks the photic settings against fixed ranges and packs them into a nine-byte frame, with each
 * value offset by 0x20.
 */
using System;

namespace TrackIt
{
    public static class PhoticHeartbeatSend
    {
        /// <summary>
        /// The defaults are 0 Hz, 10 ms, intensity 7 and normal power. All three ranges are checked
        /// before anything is built, so invalid input never yields a partial frame.
        /// </summary>
        public static byte[] GetPacket(int frequency = 0, int duration = 10, int intensity = 7, bool hipower = false)
        {
            if (frequency < 0 || frequency > 60)
                throw new ArgumentException("Frequency must be positive and no more than 60 Hz");

            if (duration < 1 || duration > 100)
                throw new ArgumentException("Duration must be no less than 1 ms and no more than 100 ms");

            if (intensity < 1 || intensity > 7)
                throw new ArgumentException("Intensity must be no less than 1 and no more than 7");

            // Bytes 2 to 5 are placeholders that are overwritten below, while bytes 6 and 7 stay
            // 0x20.
            byte[] res = { 0x1C, 0x68, 0x00, 0x00, 0x00, 0x00, 0x20, 0x20, 0x0D };

            // For example, 10 Hz, 20 ms and intensity 5 give 0x2A, 0x34 and 0x25.
            res[2] = (byte)(frequency + 0x20);
            res[3] = (byte)(duration + 0x20);
            res[4] = (byte)(intensity + 0x20);
            // High power is a single flag byte, 0x21 when on and 0x20 when off.
            res[5] = hipower ? (byte)0x21 : (byte)0x20;

            return res;
        }
    }
}
