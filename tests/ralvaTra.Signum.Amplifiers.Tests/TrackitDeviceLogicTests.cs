/*
 * Tests DeviceLogic and TrackitDevice over FakeLink, an IDeviceCommunication that hands out queued
 * bytes at most five per Read, so packets arrive split across reads, and that records every write
 * and can answer it through Reply. Packets are built as SOP, type, body, EOP. Connected creates a
 * logic, registers a message collector, connects and waits for the connected message; handlers run
 * on the logic's own threads, so results go into concurrent queues or locked lists and are polled
 * by WaitFor for up to five seconds. Each test calls CloseAll in finally to stop the logic's
 * threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using TrackIt;
using WiBNAccess;
using Xunit;

namespace ralvaTra.Signum.Amplifiers.Tests
{
    public class TrackitDeviceLogicTests
    {
        /// <summary>
        /// An open link whose device sends the queued bytes, a few per read, and answers writes through Reply.
        /// </summary>
        class FakeLink : IDeviceCommunication
        {
            /// <summary>
            /// Concurrent because the test thread enqueues while the logic's reader thread
            /// dequeues.
            /// </summary>
            public readonly ConcurrentQueue<byte> Rx = new ConcurrentQueue<byte>();
            /// <summary>
            /// Guarded by a lock on itself; WrittenPackets returns a snapshot under the same lock.
            /// </summary>
            public readonly List<byte[]> Written = new List<byte[]>();
            /// <summary>
            /// The default answers nothing, so writes get no reply.
            /// </summary>
            public Func<byte[], byte[]> Reply = packet => null;

            public void Send(params byte[] bytes) { foreach (var b in bytes) Rx.Enqueue(b); }
            public bool Open() { return true; }
            public bool Close() { return true; }
            public bool IsOpened() { return true; }
            public bool SetBaud(uint baud) { return true; }
            /// <summary>
            /// Sleeps 1 ms when empty to avoid a busy loop, then reports whether data has arrived.
            /// </summary>
            public bool WaitForRX() { if (Rx.IsEmpty) Thread.Sleep(1); return !Rx.IsEmpty; }
            public uint ReadDataWaiting() { return (uint)Rx.Count; }
            public bool IsSerial() { return true; }

            public uint Read(byte[] buffer, uint limit)
            {
                uint n = 0;
                // The count is checked before TryDequeue, so no byte is removed and lost beyond
                // the cap; a 10-byte packet read with limit 64 comes out as two reads of 5.
                while (n < Math.Min(limit, 5) && Rx.TryDequeue(out buffer[n]))
                    n++;
                return n;
            }

            public uint Write(byte[] data)
            {
                // Recorded before the reply is queued, so a packet is in Written before its answer
                // can be read.
                lock (Written) Written.Add(data);
                var reply = Reply(data);
                // The reply is queued in Rx and read later by the logic's reader like any other
                // device data.
                if (reply != null) Send(reply);
                return (uint)data.Length;
            }

            public byte[][] WrittenPackets() { lock (Written) return Written.ToArray(); }
        }

        static byte[] Packet(byte type, params byte[] body)
        {
            return new byte[] { Constants.SOP, type }.Concat(body).Concat(new[] { Constants.EOP }).ToArray();
        }

        static byte[] Heartbeat(Trackit1Statuses s1, Trackit2Statuses s2, Trackit3Statuses s3, BlueToothStatuses bt)
        {
            // The four status bytes are encoded with TrackitHelper's double-character encoding
            // before framing.
            return Packet(Constants.HB, TrackitHelper.EncodeToDoubleCharacter(new[] { (byte)s1, (byte)s2, (byte)s3, (byte)bt }));
        }

        /// <summary>Headbox samples of type 2 (two characters per sample, offset 32) for three channels.</summary>
        static readonly byte[] HeadboxPacket = Packet(Constants.HD, 0x20 + 0x1A, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26);

        static bool WaitFor(Func<bool> condition)
        {
            // The condition is checked once more after the deadline, so the result reflects the
            // last state seen.
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(5);
            return condition();
        }

        static DeviceLogic Connected(FakeLink link, List<DeviceMessage> messages, int rateIntervalMs = 1000, int rateTooLowMs = 30000)
        {
            var logic = new DeviceLogic(link, 5000, rateIntervalMs, rateTooLowMs, false, null);
            // Registered before Connect so the connected message cannot be missed.
            logic.RegisterDeviceMessage((s, m) => { lock (messages) messages.Add(m); });
            logic.Connect();
            Assert.True(WaitFor(() => { lock (messages) return messages.Any(m => m.IsConnected()); }));
            return logic;
        }

        [Fact]
        public void Packets_split_over_reads_are_framed_and_dispatched_to_their_handlers()
        {
            var link = new FakeLink();
            var messages = new List<DeviceMessage>();
            var heartbeats = new ConcurrentQueue<HeartbeatResponse>();
            var headbox = new ConcurrentQueue<HeadboxData>();
            var logic = Connected(link, messages);
            try
            {
                logic.RegisterHeartbeat(heartbeats.Enqueue);
                logic.RegisterHeadbox((s, d) => headbox.Enqueue(d));
                // Noise before the first SOP is skipped.
                link.Send(0x41, 0x42);
                // Status Acquiring with the headbox on; the asserts expect both flags in
                // CurrentStatus and in a device message.
                link.Send(Heartbeat(Trackit1Statuses.Acquiring, 0, 0, BlueToothStatuses.Headbox));
                link.Send(HeadboxPacket);

                Assert.True(WaitFor(() => heartbeats.Count == 1 && headbox.Count == 1));
                Assert.True(logic.CurrentStatus.IsAcquiring);
                Assert.True(logic.CurrentStatus.HeadboxOn);
                // Six sample characters at two per sample give three channels.
                Assert.Equal(3, headbox.Single().ChannelCount());
                // With the second and third statuses zero, the heartbeat's mode is expected to be
                // FENVEZA.
                Assert.Equal(DeviceModes.FENVEZA, ((AmplifierHeartbeatResponse)heartbeats.Single()).TrackitStatus.Mode);
                lock (messages)
                    Assert.Contains(messages, m => m.IsAmplifierConnected() && m.IsAquiring() && m.HeadboxOn);
            }
            finally
            {
                logic.CloseAll();
            }
        }

        [Fact]
        public void Samples_in_impedance_mode_go_to_the_impedance_handler_unless_impedance_mode_is_ignored()
        {
            var link = new FakeLink();
            var headbox = new ConcurrentQueue<HeadboxData>();
            var impedance = new ConcurrentQueue<HeadboxData>();
            var logic = Connected(link, new List<DeviceMessage>());
            try
            {
                logic.RegisterHeadbox((s, d) => headbox.Enqueue(d));
                logic.RegisterImpedancedata((s, d) => impedance.Enqueue(d));
                // Same heartbeat as above but with ImpedanceCheckOn in the third status.
                var impedanceStatus = Heartbeat(Trackit1Statuses.Acquiring, 0, Trackit3Statuses.ImpedanceCheckOn, BlueToothStatuses.Headbox);

                link.Send(impedanceStatus);
                link.Send(HeadboxPacket);
                Assert.True(WaitFor(() => impedance.Count == 1));
                Assert.Equal(DeviceModes.Impedance, logic.CurrentStatus.Mode);

                // After this, the same heartbeat and samples must reach the headbox handler, the
                // status must not be impedance, and the impedance queue must keep its single
                // earlier entry.
                logic.SetIgnoreImpedanceMode(true);
                link.Send(impedanceStatus);
                link.Send(HeadboxPacket);
                Assert.True(WaitFor(() => headbox.Count == 1));
                Assert.False(logic.CurrentStatus.IsImpedance);
                Assert.Single(impedance);
            }
            finally
            {
                logic.CloseAll();
            }
        }

        [Fact]
        public void Heartbeat_brings_a_front_panel_heartbeat_only_once_per_interval()
        {
            var link = new FakeLink();
            var logic = Connected(link, new List<DeviceMessage>());
            try
            {
                logic.SendHeartbeat();
                logic.SendHeartbeat();
                // Two heartbeat calls must write three packets: heartbeat, front panel heartbeat,
                // heartbeat, so the second call adds no front panel heartbeat.
                Assert.True(WaitFor(() => link.WrittenPackets().Length == 3));
                var written = link.WrittenPackets();
                Assert.Equal(HeartbeatSend.Packet, written[0]);
                Assert.Equal(FrontPanelHeartbeatSend.GetPacket(), written[1]);
                Assert.Equal(HeartbeatSend.Packet, written[2]);
            }
            finally
            {
                logic.CloseAll();
            }
        }

        [Fact]
        public void SetDateTime_is_true_on_ACK_and_false_on_NACK()
        {
            var link = new FakeLink();
            // Status body sent with both the ACK and the NACK answers.
            var status = TrackitHelper.EncodeToDoubleCharacter(new byte[] { 1, 0, 0, 0 });
            var logic = Connected(link, new List<DeviceMessage>());
            try
            {
                var time = new DateTime(2024, 3, 5, 10, 20, 30);
                // ACK only for the exact packet DateTimeSend builds for this time; any other
                // packet gets no answer.
                link.Reply = p => p.SequenceEqual(DateTimeSend.GetPacket(time)) ? Packet(Constants.ACK, status) : null;
                Assert.True(logic.SetDateTime(time));
                // Every packet is now answered with NACK.
                link.Reply = p => Packet(Constants.NACK, status);
                Assert.False(logic.SetDateTime(time));
            }
            finally
            {
                logic.CloseAll();
            }
        }

        [Fact]
        public void Data_rate_too_low_for_longer_than_allowed_drops_the_connection()
        {
            var link = new FakeLink();
            var messages = new List<DeviceMessage>();
            // A 20 ms rate interval and a zero allowed duration make a low rate count at once.
            var logic = Connected(link, messages, rateIntervalMs: 20, rateTooLowMs: 0);
            try
            {
                // No data is sent, so this bound cannot be reached.
                logic.SetDataRateLowerBounds(1000000);
                // Longer than the 20 ms interval, so a rate has been measured before the first
                // check.
                Thread.Sleep(60);
                logic.CheckAverageDataRate();
                Thread.Sleep(5);
                // The first check alone must not disconnect; only the second one is expected to.
                lock (messages) Assert.DoesNotContain(messages, m => m.IsDisconneced());
                logic.CheckAverageDataRate();
                Assert.True(WaitFor(() => { lock (messages) return messages.Any(m => m.IsDisconneced()); }));
            }
            finally
            {
                logic.CloseAll();
            }
        }

        /// <summary>A device logic whose Connect returns only once the device has reported itself connected.</summary>
        class ConnectedDuringConnect : DeviceLogic
        {
            /// <summary>
            /// Same arguments that Connected uses by default.
            /// </summary>
            public ConnectedDuringConnect(FakeLink link) : base(link, 5000, 1000, 30000, false, null) { }

            /// <summary>
            /// Blocks until the device has reported itself connected, so that report arrives while
            /// Connect is still running, the case this test covers.
            /// </summary>
            public override void Connect()
            {
                var connected = new ManualResetEventSlim();
                // Registered before base.Connect so the connected message is not missed.
                RegisterDeviceMessage((s, m) => { if (m.IsConnected()) connected.Set(); });
                base.Connect();
                // Waits at most five seconds and returns even without the message.
                connected.Wait(5000);
            }
        }

        [Fact]
        public void Device_reported_connected_while_Connect_runs_starts_its_heartbeat()
        {
            var link = new FakeLink();
            var messages = new List<DeviceMessage>();
            var device = new TrackitDevice(new ConnectedDuringConnect(link), (s, m) => { lock (messages) messages.Add(m); }, h => { });
            try
            {
                // IsRunning is expected to be true as soon as the constructor returns.
                Assert.True(device.IsRunning);
                // A heartbeat packet must be written and no disconnect reported after the
                // connection came in during Connect.
                Assert.True(WaitFor(() => link.WrittenPackets().Any(p => p.SequenceEqual(HeartbeatSend.Packet))));
                lock (messages) Assert.DoesNotContain(messages, m => m.IsDisconneced());
            }
            finally
            {
                device.CloseAll();
            }
        }

        [Fact]
        public void WiBN_channel_ids_and_indexes_map_back_and_forth()
        {
            var reader = new WiBNReader();
            // Every index from 0 to 16 inclusive must come back unchanged after conversion to a
            // channel id and back.
            for (int ix = 0; ix <= 16; ix++)
                Assert.Equal(ix, reader.ChannelIdToChannelIndex(reader.ChannelIxToChannelId(ix)));
        }
    }
}
