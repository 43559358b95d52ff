/*
 * Feeds hand-built frames through StratusLink to EGOS600_SerialIO and checks the numeric values it
 * yields and the connection status it reports. One test sends a clean frame preceded by noise. The
 * other sends a frame with a wrong checksum, then a good one.
 */
using System;
using System.Linq;
using EGOS600_Data;
using VitalSignsCommon;
using Xunit;

namespace VitalSignsCommon.Tests
{
    public class EGOS600Tests
    {
        // Measuring message ('#') of a one-channel device (equipment code 12): frame counter at 5,
        // probe status at 20, then five big-endian floats; framed EF EF EF len ... checksum FE FE FE.
        private static byte[] MeasuringFrame(float nirs, bool badChecksum = false)
        {
            byte[] payload = new byte[38];                  // index 0 here is frame index 4
            payload[0] = (byte)'#';
            payload[4] = 7;                                 // frame counter
            payload[5] = 12;                                // equipment code: 1 channel
            payload[16] = 0x12;                             // probe status: card2 = 1, card1 = 2
            float[] values = { nirs, 1f, 2f, 3f, 4f };
            for (int i = 0; i < values.Length; i++)
            {
                byte[] b = BitConverter.GetBytes(values[i]);
                // BitConverter uses the host's byte order, and reversing turns little-endian bytes
                // into the big-endian floats the frame carries. The floats go at payload offsets
                // 17, 21, 25, 29 and 33.
                Array.Reverse(b);
                Buffer.BlockCopy(b, 0, payload, 17 + 4 * i, 4);
            }
            // The checksum is the sum of every payload byte before it, truncated to 8 bits.
            // badChecksum adds 1 so that the check fails.
            int sum = payload.Take(payload.Length - 1).Sum(b => b);
            payload[payload.Length - 1] = (byte)(sum + (badChecksum ? 1 : 0));
            // The length byte is the payload size, 38.
            return new byte[] { 0xEF, 0xEF, 0xEF, (byte)payload.Length }
                .Concat(payload).Concat(new byte[] { 0xFE, 0xFE, 0xFE }).ToArray();
        }

        [Fact]
        public void MeasuringFrameFromStream_GivesChannelValuesAndConnects()
        {
            using (var link = new StratusLink(new EGOS600_SerialIO()))
            {
                // Some noise before the frame start is skipped.
                link.Send(new byte[] { 0x00, 0x31 }.Concat(MeasuringFrame(65.5f)).ToArray());

                // Five floats give five values, so waiting for five means the whole frame was
                // parsed. link.Data is always read under its lock because it fills while the test
                // polls.
                Assert.True(StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Count >= 5; }));
                SpiNumericData nirs;
                lock (link.Data) nirs = link.Data.First(d => d.DataType == SpiDataCode.cNI1);
                // 65.5 is exact as a float, so the decoded value equals it exactly.
                Assert.Equal(65.5, nirs.Value);
                Assert.Equal(SpiUnitCode.percent, nirs.UnitType);
                Assert.Equal(VitalSignsDeviceSlot.VS_1_Slot, nirs.DeviceSlot);
                Assert.Equal(SpiValidityState.Valid, nirs.ParameterStatus.Validity);
                // GRL1 carries 4, the last of the five floats.
                lock (link.Data) Assert.Equal(4.0, link.Data.First(d => d.DataType == SpiDataCode.GRL1).Value);
                Assert.True(StratusLink.WaitFor(() => link.Device.GetStatus() == VS_StatusChanged.Connected));
                Assert.Contains(link.Device.GetAllNumericParameters(), d => d.DataType == SpiDataCode.cNI1 && d.Value == 65.5);
            }
        }

        [Fact]
        public void FrameWithBadChecksum_IsDroppedAndNextFrameIsRead()
        {
            using (var link = new StratusLink(new EGOS600_SerialIO()))
            {
                link.Send(MeasuringFrame(40f, badChecksum: true));
                // The bad frame yields no data within 300 ms and leaves the device NotConnected.
                // The good frame that follows is still found, so reading recovers after a dropped
                // frame.
                System.Threading.Thread.Sleep(300);
                lock (link.Data) Assert.Empty(link.Data);
                Assert.Equal(VS_StatusChanged.NotConnected, link.Device.GetStatus());

                link.Send(MeasuringFrame(41f));
                Assert.True(StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Any(d => d.DataType == SpiDataCode.cNI1); }));
                lock (link.Data) Assert.Equal(41.0, link.Data.First(d => d.DataType == SpiDataCode.cNI1).Value);
            }
        }
    }
}
