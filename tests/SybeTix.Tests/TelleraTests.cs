/*
 * Tests the bridge that serves TELLERA amplifiers through the Stratus packet interface. The tests
 * run it against an in-process fake amplifier that dials into the bridge's data port and the
 * telegram port one above it. The fake announces startup and answers record-state, status,
 * continue and interrupt telegrams; once continued, it streams numbered data blocks. FreePortPair
 * finds two adjacent free ports. The tests check that firmware and serial are reported and that a
 * recording amplifier's block comes out as Stratus Data. They also check that a failed connect
 * does not prevent a later one and that the TCP client connects after its telegram port was busy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SelraLor;
using SelraLor.Packets;
using TelviTra;
using Xunit;

namespace SybeTix.Tests
{
    public class TelleraTests
    {
        /// <summary>
        /// A TELLERA amplifier as the bridge sees it: it connects in on the data port and on the
        /// telegram port (data port + 1), announces itself, and answers the connect sequence.
        /// </summary>
        sealed class FakeTelleraAmplifier : IDisposable
        {
            readonly TcpClient _data = new TcpClient();
            readonly TcpClient _telegram = new TcpClient();
            readonly Thread _thread;
            volatile bool _run = true;
            readonly bool _isRecording;
            /// <summary>
            /// Zero means no data is streaming; a continue telegram sets it to the first block, 10.
            /// </summary>
            uint _nextBlock;
            /// <summary>
            /// Paces the data blocks, one each time more than 50 ms have passed.
            /// </summary>
            readonly Stopwatch _dataTimer = Stopwatch.StartNew();

            /// <summary>A recording amplifier reports it has recorded 10 blocks and, once asked to
            /// continue the data transfer, sends blocks 10, 12, ... every 50 ms, with channel c of
            /// sample s at 32767 + 100 * c + s.</summary>
            public FakeTelleraAmplifier(int dataPort, bool isRecording = false)
            {
                _isRecording = isRecording;
                _thread = new Thread(() => _Serve(dataPort)) { IsBackground = true };
                _thread.Start();
            }

            void _Serve(int dataPort)
            {
                try
                {
                    // The bridge listens only after its work thread started; retry for a while.
                    for (int i = 0; i < 100 && !_telegram.Connected; i++)
                    {
                        try { _data.Connect(IPAddress.Loopback, dataPort); _telegram.Connect(IPAddress.Loopback, dataPort + 1); }
                        catch (SocketException) { Thread.Sleep(50); }
                    }
                    NetworkStream ns = _telegram.GetStream();
                    // The amplifier speaks first: a startup telegram code followed by five zero
                    // bytes.
                    _Send(ns, new byte[] { (byte)Telegram.TEL_A_STARTUP, 0, 0, 0, 0, 0 });
                    var buffer = new byte[1024];
                    while (_run)
                    {
                        // Blocks go out on the data socket, not the telegram one, and only after a
                        // continue telegram. This check runs before the read, so blocks keep
                        // flowing while no telegram arrives.
                        if (_nextBlock > 0 && _dataTimer.ElapsedMilliseconds > 50)
                        {
                            _Send(_data.GetStream(), Serialization.Serialize(_MakeDataPacket(_nextBlock)));
                            _nextBlock += 2;
                            _dataTimer.Restart();
                        }
                        if (!ns.DataAvailable) { Thread.Sleep(5); continue; }
                        int n = ns.Read(buffer, 0, buffer.Length);
                        // Each byte read is taken as a telegram code. Cases with arguments advance
                        // i past them, so argument bytes are not matched as codes, and bytes
                        // matching no case are passed over.
                        for (int i = 0; i < n; i++)
                        {
                            switch ((Telegram)buffer[i])
                            {
                                case Telegram.TEL_P_GET_RECORD_STATE:
                                    var recordState = RecordState.MakeNew();
                                    recordState.record_state = _isRecording ? TELLERA_RecordState.SS_STARTED : TELLERA_RecordState.SS_STOPPED;
                                    // Ten recorded blocks; streaming after a continue starts at
                                    // block 10.
                                    recordState.len_in_blocks = 10;
                                    _Send(ns, Serialization.Serialize(recordState));
                                    break;
                                case Telegram.TEL_P_GET_STATUS_EX:
                                    i++; // option byte
                                    var status = TELLERA_StatusEx.MakeNew();
                                    Encoding.ASCII.GetBytes("FW1.2").CopyTo(status.firmware_version, 0);
                                    status.sampling_status = _isRecording ? TELLERA_RecordState.SS_STARTED : TELLERA_RecordState.SS_STOPPED;
                                    // Serial digits '1' to '4' are what the firmware test expects
                                    // to read back as "1234".
                                    status.SN_01 = (byte)'1'; status.SN_02 = (byte)'2'; status.SN_03 = (byte)'3'; status.SN_04 = (byte)'4';
                                    _Send(ns, Serialization.Serialize(status));
                                    break;
                                case Telegram.TEL_P_CONTINUE_DATA_TRANSFERE:
                                    // The requested block number is skipped, not read, so
                                    // streaming always restarts at block 10.
                                    i += 4; // block number
                                    _Send(ns, new byte[] { (byte)Telegram.TEL_A_CONTINUE_DATA_TRANSFERE, 0 });
                                    _nextBlock = 10;
                                    break;
                                case Telegram.TEL_P_INTERRUPT_DATA_TRANSFERE:
                                    i += 4; // unused block number
                                    _Send(ns, new byte[] { (byte)Telegram.TEL_A_INTERRUPT_DATA_TRANSFERE_X });
                                    break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Bridge closed the links.
                }
            }

            /// <summary>
            /// Builds one block of 14 samples by 32 channels. Numbering is block / 2 * 14 + s + 1,
            /// so block 10 holds samples 71 to 84 and block 12 starts at 85; the numbers stay
            /// contiguous although blocks step by 2.
            /// </summary>
            static TELLERA_Data_32ch_16bit _MakeDataPacket(uint block)
            {
                var packet = new TELLERA_Data_32ch_16bit { data_point = new DataPoint_32ch_16bit[14] };
                packet.header.SetBlockNumber(block);
                for (int s = 0; s < 14; s++)
                {
                    packet.data_point[s].dp_header.SetDataPointNumber((uint)(block / 2 * 14 + s + 1));
                    // Values above 32767 wrap through ushort into short: channel 2, sample 1 gives
                    // 32968, stored as -32568 with the same bits.
                    packet.data_point[s].data = Enumerable.Range(0, 32).Select(c => (short)(ushort)(32767 + 100 * c + s)).ToArray();
                }
                return packet;
            }

            static void _Send(NetworkStream ns, byte[] bytes) { ns.Write(bytes, 0, bytes.Length); }

            /// <summary>
            /// Stops the loop and waits up to 2 seconds before closing both sockets.
            /// </summary>
            public void Dispose()
            {
                _run = false;
                _thread.Join(2000);
                _data.Close();
                _telegram.Close();
            }
        }

        /// <summary>
        /// Takes a system-chosen first port, then checks that port + 1 can be bound too, as the
        /// bridge uses both. Each attempt frees both ports before returning, and after 20 failed
        /// attempts it throws.
        /// </summary>
        static int FreePortPair()
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                var first = new TcpListener(IPAddress.Any, 0);
                first.Start();
                int port = ((IPEndPoint)first.LocalEndpoint).Port;
                var second = new TcpListener(IPAddress.Any, port + 1);
                try
                {
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (SocketException) { }
                finally { first.Stop(); }
            }
            throw new InvalidOperationException("No free port pair.");
        }

        [Fact]
        public void Bridge_ConnectsToAmplifier_AndReportsItsFirmwareAndSerial()
        {
            int port = FreePortPair();
            var bridge = new TELLERA_Amplifiers(1, (uint)port, 1, HeadBoxType.Numerical);
            using (new FakeTelleraAmplifier(port))
            {
                try
                {
                    // Connect is expected to succeed once the fake has dialed into both ports.
                    Assert.True(bridge.Connect());

                    var request = new StratusPacket();
                    request.SetPayload(new AmplifierVersionInfoRequest());
                    // The version reply is expected to carry the firmware text and serial digits
                    // from the fake's status answer.
                    var version = (AmplifierVersionInfo)bridge.SendPacket(request, 1).GetPayload();

                    Assert.Equal("FW1.2", version.GetFirmwareVersion());
                    Assert.Equal("1234", version.GetSerialNumber());
                }
                finally
                {
                    bridge.Dispose();
                }
            }
        }

        [Fact]
        public void Bridge_ResumesRecordingAmplifier_AndTurnsItsBlockIntoStratusData()
        {
            int port = FreePortPair();
            var bridge = new TELLERA_Amplifiers(1, (uint)port, 1, HeadBoxType.Numerical);
            using (new FakeTelleraAmplifier(port, isRecording: true))
            {
                try
                {
                    var setup = new AmplifierSetup
                    {
                        header = new AmplifierSetupHeader { sampling_rate = 250, input_count = 2 },
                        inputs = new List<InputDescription> { new InputDescription { hardware_input_id = 1 }, new InputDescription { hardware_input_id = 3 } }
                    };
                    var setupPacket = new StratusPacket();
                    setupPacket.SetPayload(setup);

                    Assert.True(bridge.Connect());
                    // The bridge may still be resuming the data transfer and answer busy for a while.
                    IPayload setupReply = null;
                    // Up to 10 attempts; a reply that is not a setup response is taken as busy,
                    // and the packet is sent again.
                    for (int i = 0; i < 10 && !(setupReply is AmplifierSetupResponse); i++)
                    {
                        setupReply = bridge.SendPacket(setupPacket, 1).GetPayload();
                    }
                    Assert.IsType<AmplifierSetupResponse>(setupReply);

                    Data data = null;
                    var sw = Stopwatch.StartNew();
                    while (data == null && sw.ElapsedMilliseconds < 5000)
                    {
                        // Polls the bridge's queued packets every 20 ms for up to 5 seconds,
                        // taking the first Data packet that holds samples.
                        data = bridge.Flush().Select(p => p.GetPayload()).OfType<Data>().FirstOrDefault(d => d.data_array.Length > 0);
                        Thread.Sleep(20);
                    }

                    Assert.NotNull(data);
                    // 14 samples, one fake block's worth.
                    Assert.Equal(14, data.header.number_of_samples);
                    // Sample 1 of input 3 (channel index 2): raw 32767 + 201, offset removed, sign
                    // reversed, big-endian.
                    int index = (1 * 2 + 1) * 2;
                    Assert.Equal(-201, (short)(data.data_array[index] << 8 | data.data_array[index + 1]));
                }
                finally
                {
                    bridge.Dispose();
                }
            }
        }

        [Fact]
        public void Amplifier_ConnectAfterAFailedConnect_Connects()
        {
            int port = FreePortPair();
            var amplifier = new TELLERA_Amplifiers_main(1, (uint)port, 1, HeadBoxType.Numerical, new System.Collections.Concurrent.ConcurrentQueue<StratusPacket>());
            try
            {
                // Nothing is dialing in yet, so the connect with limit 300 fails.
                Assert.False(amplifier.Connect(300));
                using (new FakeTelleraAmplifier(port))
                {
                    // The same instance is expected to connect, after its failed attempt, once the
                    // fake runs.
                    Assert.True(amplifier.Connect(10000));
                }
            }
            finally
            {
                amplifier.Disposing();
            }
        }

        [Fact]
        public void Client_TelegramPortBusyOnce_ListensAgainAndConnects()
        {
            int port = FreePortPair();
            var client = new TELLERA_TCP_Client(0, (uint)port, 100);
            var blocker = new TcpListener(IPAddress.Any, port + 1);
            // Holding the telegram port makes the first TryConnect fail.
            blocker.Start();
            Assert.False(client.TryConnect());
            blocker.Stop();
            try
            {
                // The port is free again but no peer has dialed in, so this attempt still reports
                // false.
                Assert.False(client.TryConnect());
                using (var data = new TcpClient())
                using (var telegram = new TcpClient())
                {
                    // The test plays the amplifier, dialing the data port and then the telegram
                    // port.
                    data.Connect(IPAddress.Loopback, port);
                    telegram.Connect(IPAddress.Loopback, port + 1);
                    bool connected = false;
                    // Up to 20 tries, 50 ms apart, for the client to take both links.
                    for (int i = 0; i < 20 && !connected; i++) { connected = client.TryConnect(); Thread.Sleep(50); }
                    Assert.True(connected);
                }
            }
            finally
            {
                client.Close();
            }
        }
    }
}
