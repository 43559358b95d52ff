/*
 * Tests the parsing of device data for several vital-sign sources. It covers IEEE 11073 FLOAT
 * decoding, through the helper and through an MDS_Msg given big-endian bytes. It also checks NIRS
 * channel parsing under a comma-decimal culture and EGOS600 frames, where an alarm message does
 * not stop later readings. Giraffe incubator lines that overflow the buffer or carry an unknown
 * flag are checked too. The EGOS and Giraffe tests push bytes through StratusLink and poll its
 * Data list under a lock. A last test checks that a closed serial port keeps its name but throws
 * when used.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using EGOS600_Data;
using GiraffeIncubator_Interface;
using MDS_Data;
using NIRS_Data;
using VitalSignsCommon;
using Xunit;

namespace VitalSignsCommon.Tests
{
    public class DeviceDataParsingTests
    {
        // IEEE 11073 FLOAT-Type: signed 8-bit exponent, signed 24-bit mantissa, reserved infinities.
        [Theory]
        [InlineData(0x00000048u, 72.0)]
        [InlineData(0xFFFFFF38u, -20.0)]                   // exponent -1, mantissa -200
        [InlineData(0x007FFFFEu, double.PositiveInfinity)]
        [InlineData(0x00800002u, double.NegativeInfinity)]
        public void MdsFloatType_DecodesSignedMantissaAndInfinities(uint raw, double expected)
        {
            // For 0x00000048 the exponent byte is 0 and the mantissa is 0x48 = 72, so the value is
            // 72 * 10^0 = 72. The mantissas 0x7FFFFE and 0x800002 are the reserved positive and
            // negative infinities.
            Assert.Equal(expected, MDS_Helpers.FloattypeToValue(raw), 6);
            // On a little-endian host, reversing GetBytes puts the most significant byte first,
            // which is the order the message reader is given here.
            var msg = new MDS_Msg { MsgData = BitConverter.GetBytes(raw).Reverse().ToArray() };
            Assert.Equal(expected, msg.ReadFloat(), 4);
        }

        [Fact]
        public void NirsChannel_ParsesDotDecimalsUnderCommaCulture()
        {
            // 51 columns set to "0"; the asserts below show that indexes 4, 9 and 10 feed RSO2,
            // UAL and LAL.
            string[] cols = Enumerable.Repeat("0", 51).ToArray();
            cols[3] = "L"; cols[4] = "72.5"; cols[6] = "7"; cols[9] = "85.5"; cols[10] = "50.5";
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent parse would
            // misread "72.5". The finally block restores the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var ch = new NIRS_Format1_ChannelData();
                Assert.True(ch.ParseData(cols, 1));
                Assert.Equal(72.5, ch.RSO2);
                Assert.Equal(85.5, ch.UAL);
                Assert.Equal(50.5, ch.LAL);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        /// <summary>
        /// Overwrites the last payload byte with the byte-truncated sum of the bytes before it. It
        /// then wraps the payload as three 0xEF, a length byte, the payload and three 0xFE. For
        /// example, '%', 0, 1, 0, 0 has the sum 0x25 + 1 = 0x26, so the last byte becomes 0x26 and
        /// the length byte is 5.
        /// </summary>
        private static byte[] EgosFrame(params byte[] payload)
        {
            payload[payload.Length - 1] = (byte)payload.Take(payload.Length - 1).Sum(b => b);
            return new byte[] { 0xEF, 0xEF, 0xEF, (byte)payload.Length }
                .Concat(payload).Concat(new byte[] { 0xFE, 0xFE, 0xFE }).ToArray();
        }

        // One-channel measuring message (equipment code 12) with the given NIRS value.
        private static byte[] EgosMeasuring(float nirs)
        {
            // 38 bytes: '#' at 0, equipment code 12 at 5, the float big-endian at 17 to 20, and
            // the last byte left for the checksum.
            byte[] payload = new byte[38];
            payload[0] = (byte)'#';
            payload[5] = 12;
            byte[] b = BitConverter.GetBytes(nirs);
            Array.Reverse(b);
            Buffer.BlockCopy(b, 0, payload, 17, 4);
            return EgosFrame(payload);
        }

        [Fact]
        public void Egos600_AlarmFromOneChannelDevice_KeepsReading()
        {
            using (var link = new StratusLink(new EGOS600_SerialIO()))
            {
                link.Send(EgosMeasuring(40f));
                Assert.True(StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Any(d => d.DataType == SpiDataCode.cNI1); }));
                // The value 41 is sent only after the alarm message, so the wait below passes only
                // if reading goes on past the alarm.
                link.Send(EgosFrame((byte)'%', 0, 0x01, 0, 0));   // alarm message, channel 1 alarm nibble
                Thread.Sleep(100);
                link.Send(EgosMeasuring(41f));
                Assert.True(StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Any(d => d.DataType == SpiDataCode.cNI1 && d.Value == 41.0); }));
            }
        }

        /// <summary>
        /// Builds one CR LF delimited line of 20 comma-separated fields, all "0" except fields 0,
        /// 1, 7, 8, 9, 12 and 13.
        /// </summary>
        private static byte[] GiraffeLine(string temp1, char col8 = 'O')
        {
            string[] cols = Enumerable.Repeat("0", 20).ToArray();
            cols[0] = "HYB_1"; cols[1] = temp1; cols[7] = "P"; cols[8] = col8.ToString(); cols[9] = "C";
            cols[12] = "A"; cols[13] = "B";
            return Encoding.ASCII.GetBytes("\r\n" + string.Join(",", cols) + "\r\n");
        }

        /// <summary>
        /// Sends the line repeatedly, each time waiting up to 200 ms for a T1 value equal to
        /// expected, until 3 s have passed; returns false on timeout.
        /// </summary>
        private static bool SendUntilTemp(StratusLink link, string temp1, double expected)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(3);
            while (DateTime.UtcNow < end)
            {
                link.Send(GiraffeLine(temp1));
                if (StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Any(d => d.DataType == SpiDataCode.T1 && d.Value == expected); }, 200))
                    return true;
            }
            return false;
        }

        [Fact]
        public void Giraffe_LineLongerThanBuffer_IsDroppedAndLaterLinesAreRead()
        {
            using (var link = new StratusLink(new GiraffeIncubator_SerialIO()))
            {
                link.Send(Encoding.ASCII.GetBytes(new string('A', 450)));   // fills the 400-byte buffer
                Thread.Sleep(100);
                Assert.True(SendUntilTemp(link, "36.5", 36.5));
            }
        }

        [Fact]
        public void Giraffe_LineWithUnknownFlagLetter_IsNotPublished()
        {
            using (var link = new StratusLink(new GiraffeIncubator_SerialIO()))
            {
                link.Send(GiraffeLine("30.0", col8: 'X'));
                Assert.True(SendUntilTemp(link, "36.5", 36.5));
                // Locks Data, as the link's own readers do, while checking that 30.0 was never
                // published.
                lock (link.Data) Assert.DoesNotContain(link.Data, d => d.DataType == SpiDataCode.T1 && d.Value == 30.0);
            }
        }

        [Fact]
        public void RegularPort_AfterClose_IsKeptAsAPortThatIsNotOpen()
        {
            var port = new VS_SerialPort("COM250", new SerialIOsettings());
            port.Close();

            // "Not open" is what Base reads as a lost port and reopens.
            Assert.Throws<InvalidOperationException>(() => port.BytesToRead);
            Assert.Throws<InvalidOperationException>(() => port.Write(new byte[1], 0, 1));
            // The name stays readable after Close.
            Assert.Equal("COM250", port.PortName);
        }
    }
}
