/*
 * Tests the IntelliVue driver (MDS_Comms) over the Stratus serial path by building RS232 frames
 * byte by byte and reading back the frames the driver writes. U16/U32 and the builder methods nest
 * length-prefixed blocks into a remote operation, and Frame wraps it with a header, a checksum and
 * byte stuffing. Unframe reverses that so the checks can index into the driver's payloads.
 * ConnectedMonitor plays the monitor's side of the association in a fixed order (request seen,
 * create event sent, connected, first poll seen) before each test feeds it a poll result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MDS_Data;
using VitalSignsCommon;
using Xunit;

namespace VitalSignsCommon.Tests
{
    public class MdsCommsTests
    {
        #region IntelliVue RS232 frames written by the test

        /// <summary>
        /// Each value becomes two big-endian bytes, and only its low 16 bits are kept, so
        /// U16(0xE100) gives E1 00.
        /// </summary>
        private static List<byte> U16(params int[] values)
        {
            var b = new List<byte>();
            foreach (int v in values) { b.Add((byte)(v >> 8)); b.Add((byte)v); }
            return b;
        }

        /// <summary>
        /// Splits the value into its high and low 16-bit halves, so 0x1234 gives 00 00 12 34.
        /// </summary>
        private static List<byte> U32(uint v) { return U16((int)(v >> 16), (int)(v & 0xFFFF)); }

        // Session/presentation header (E1 00, context 2), remote operation header and the
        // invoke/result header around the command data.
        private static byte[] RemoteOperation(int roType, int command, List<byte> data)
        {
            // The length field data.Count + 6 also counts the three 16-bit fields after it. The
            // payload then has E1 at index 0, the operation type at 4–5 and the command at 10–11,
            // which are the offsets the checks below read.
            var p = U16(0xE100, 2, roType, data.Count + 6, 1, command, data.Count);
            p.AddRange(data);
            return p.ToArray();
        }

        // CRC-16/X.25, computed bit by bit, sent low byte first.
        private static ushort Fcs(IEnumerable<byte> bytes)
        {
            int crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                // Reflected shift with polynomial 0x8408, starting from 0xFFFF and complemented at
                // the end.
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            return (ushort)~crc;
        }

        private static byte[] Frame(byte[] payload, bool corruptFcs = false)
        {
            // Header is 0x11, 0x01 and the payload length big-endian, and the checksum covers this
            // header and the payload.
            var f = new List<byte> { 0x11, 0x01, (byte)(payload.Length >> 8), (byte)payload.Length };
            f.AddRange(payload);
            // XOR with 0x0100 flips the lowest bit of the checksum's high byte, which is the
            // second checksum byte sent, so the frame carries a wrong checksum.
            ushort fcs = (ushort)(Fcs(f) ^ (corruptFcs ? 0x0100 : 0));
            f.Add((byte)fcs); f.Add((byte)(fcs >> 8));
            var framed = new List<byte> { 0xC0 };
            foreach (byte b in f)
            {
                // Any C0, C1 or 7D inside the frame would look like a flag or an escape, so it is
                // sent as 7D followed by the byte XOR 0x20, for example C0 as 7D E0.
                if (b == 0xC0 || b == 0xC1 || b == 0x7D) { framed.Add(0x7D); framed.Add((byte)(b ^ 0x20)); }
                else framed.Add(b);
            }
            framed.Add(0xC1);
            return framed.ToArray();
        }

        private static byte[] Unframe(byte[] frame)
        {
            var b = new List<byte>();
            // Skips the start and end flags and turns each 7D pair back into one byte.
            for (int i = 1; i < frame.Length - 1; i++)
                b.Add(frame[i] == 0x7D ? (byte)(frame[++i] ^ 0x20) : frame[i]);
            // Drops the 4 header bytes and the 2 checksum bytes, so a 10-byte payload comes back
            // from 16 unstuffed bytes.
            return b.Skip(4).Take(b.Count - 6).ToArray();
        }

        private static byte[] MdsCreateEvent()
        {
            var createInfo = U16(33, 0, 0, 0, 0);                  // MDS object, empty attribute list
            var arg = U16(33, 0, 0);
            arg.AddRange(U32(0x1234));                              // event time
            // Length field is createInfo.Count, here 10 bytes for its five 16-bit values.
            arg.AddRange(U16(3334, createInfo.Count));              // NOM_NOTI_MDS_CREAT
            arg.AddRange(createInfo);
            return RemoteOperation(1, 1, arg);                      // ROIV, confirmed event report
        }

        private static List<byte> NuObs(int physioId, int unit, uint value)
        {
            // Each observation is 10 bytes: id, a zero word, unit and a 32-bit value.
            var b = U16(physioId, 0, unit);
            b.AddRange(U32(value));
            return b;
        }

        // Extended poll result with HR 72 /min and NBP 120/80 (93) mmHg (compound value).
        private static byte[] PollResult()
        {
            var hr = U16(0x0950, 10); hr.AddRange(NuObs(0x4182, 2720, 72));
            var nbpValues = new List<byte>();
            nbpValues.AddRange(NuObs(0x4A05, 3872, 120));
            nbpValues.AddRange(NuObs(0x4A06, 3872, 80));
            nbpValues.AddRange(NuObs(0x4A07, 3872, 93));
            // Three observations make 30 bytes of values. The outer length of 34 also counts the
            // count word (3) and the inner length word (30).
            var nbp = U16(0x094B, nbpValues.Count + 4, 3, nbpValues.Count); nbp.AddRange(nbpValues);
            var obs1 = U16(0x10, 1, hr.Count); obs1.AddRange(hr);
            var obs2 = U16(0x11, 1, nbp.Count); obs2.AddRange(nbp);
            // Each length counts only what follows it: hr is 14 bytes, obs1 20 and obs2 44 (6 +
            // 38), so the context length is 64.
            var context = U16(0, 2, obs1.Count + obs2.Count); context.AddRange(obs1); context.AddRange(obs2);

            var reply = U16(1, 0); reply.AddRange(U32(0));
            reply.AddRange(new byte[] { 0x20, 0x19, 0x12, 0x31, 0x01, 0x33, 0x25, 0x00 });
            reply.AddRange(U16(1, 6, 0, 1, context.Count)); reply.AddRange(context);
            var result = U16(33, 0, 0, 61755, reply.Count); result.AddRange(reply);
            // Operation type 2 with command 7 is the reply to the driver's poll request, which
            // carries type 1 and command 7.
            return RemoteOperation(2, 7, result);                   // RORS, confirmed action
        }

        #endregion

        /// <summary>
        /// Returns only after the driver has sent its first poll request, so a poll result sent
        /// afterwards answers an outstanding request.
        /// </summary>
        private static StratusLink ConnectedMonitor()
        {
            var link = new StratusLink(new MDS_Comms());
            // Subscribing to HR and NBP selects the numerics that the first test expects to come
            // out.
            link.Device.SubScribe(new List<SpiDataCode> { SpiDataCode.HR, SpiDataCode.NBP });
            // The driver asks for an association (session header CN_SPDU 0x0D) ...
            Assert.True(StratusLink.WaitFor(() => { lock (link.Written) return link.Written.Any(w => Unframe(w)[0] == 0x0D); }));
            // ... and answers the monitor's MDS create event, which completes the connection.
            link.Send(Frame(MdsCreateEvent()));
            Assert.True(StratusLink.WaitFor(() => link.Device.GetStatus() == VS_StatusChanged.Connected));
            // Wait for the first extended poll request (ROIV, confirmed action).
            Assert.True(StratusLink.WaitFor(() => { lock (link.Written) return link.Written.Select(Unframe).Any(p => p[0] == 0xE1 && p[4] == 0 && p[5] == 1 && p[11] == 7); }));
            return link;
        }

        [Fact]
        public void PollResultFrames_GiveSubscribedNumericsWithBloodPressureParts()
        {
            using (var link = ConnectedMonitor())
            {
                lock (link.Written)
                {
                    // Type 2 with command 1 is the driver's result for the create event report
                    // that ConnectedMonitor sent.
                    var result = link.Written.Select(Unframe).First(p => p[0] == 0xE1 && p[4] == 0 && p[5] == 2);
                    Assert.Equal(1, result[11]);                    // event report result sent back
                }

                link.Send(Frame(PollResult()));

                // Waits until both numerics have arrived, up to WaitFor's default 3 seconds.
                Assert.True(StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Count >= 2; }));
                SpiNumericData hr, nbp;
                lock (link.Data)
                {
                    // Single also requires that each code was reported exactly once for this one
                    // poll result.
                    hr = link.Data.Single(d => d.DataType == SpiDataCode.HR);
                    nbp = link.Data.Single(d => d.DataType == SpiDataCode.NBP);
                }
                Assert.Equal(72.0, hr.Value);
                Assert.Equal(SpiUnitCode.bpm, hr.UnitType);
                Assert.Equal(120.0, nbp.SystolicValue);
                Assert.Equal(80.0, nbp.DiastolicValue);
                Assert.Equal(93.0, nbp.Value);
                Assert.Equal(SpiUnitCode.mmHg, nbp.UnitType);
                // Only the two subscribed parameters are held, and NBP counts once even though it
                // carries three values.
                Assert.Equal(2, link.Device.GetAllNumericParameters().Count);
                lock (link.Status) Assert.Contains(VS_StatusChanged.Connected, link.Status);
            }
        }

        [Fact]
        public void FrameWithBadFcs_IsRejectedOnceConnected()
        {
            using (var link = ConnectedMonitor())
            {
                // A frame that differs only in its checksum must produce no data.
                link.Send(Frame(PollResult(), corruptFcs: true));
                // A fixed pause instead of WaitFor, because the expected outcome is that nothing
                // happens, and 300 ms is the time allowed for it.
                System.Threading.Thread.Sleep(300);
                lock (link.Data) Assert.Empty(link.Data);

                // The same frame with a correct checksum still goes through, so the link stays
                // usable after a rejected frame.
                link.Send(Frame(PollResult()));
                Assert.True(StratusLink.WaitFor(() => { lock (link.Data) return link.Data.Any(d => d.DataType == SpiDataCode.HR); }));
            }
        }
    }
}
