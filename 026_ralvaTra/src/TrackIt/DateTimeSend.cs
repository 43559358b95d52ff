/*
 * Builds a 13-byte frame that carries a full date and time, with each field stored as 0x20 plus
 * its value.
 */
using System;

namespace TrackIt
{
    public static class DateTimeSend
    {
        public static byte[] GetPacket(DateTime dateTime)
        {
            // The year is stored as years since 2000, so 2024 becomes 0x20 + 24 = 0x38.
            return new byte[] { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x23, (byte)(0x20 + dateTime.Year - 2000), 
                (byte)(0x20 + dateTime.Month), (byte)(0x20 + dateTime.Day), (byte)(0x20 + dateTime.Hour), (byte)(0x20 + dateTime.Minute), 
                (byte)(0x20 + dateTime.Second), 0x0D };
        }
    }
}
