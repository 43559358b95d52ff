/*
 * Exercises the Stratus connection stack end to end and in pieces. The end-to-end test serves a
 * MockAmplifier through StratusTestPeer over encrypted loopback TCP and reaches it through
 * StratusAmplifierTools.MakeConnection. Other tests cover a peer that never replies, direct calls
 * to the mock and to TELLERA_64, the mapping of A_SDK_Response results to Ack or Nack, and
 * StratusReconnectServerEndpoint receiving raw amplifier writes. Both ends of each link build
 * their crypto from the same connection parameters, so packets written on one side parse on the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SelraLor;
using SelraLor.Packets;
using Xunit;

namespace SybeTix.Tests
{
    public class StratusConnectionTests
    {
        /// <summary>
        /// Builds the crypto helper from the IV and KEY of the standard connection parameters, the
        /// same values the connection and the reconnect endpoint use.
        /// </summary>
        static StratusCryptoHelper ZeroKeyCrypto()
        {
            var p = StratusAmplifierTools.GetStratusAmplifierConnectionParams();
            return new StratusCryptoHelper(p.IV, p.KEY);
        }

        static StratusPacket Packet(IPayload payload)
        {
            var packet = new StratusPacket();
            packet.SetPayload(payload);
            return packet;
        }

        /// <summary>
        /// Builds a setup whose input_count matches the number of inputs added. Inputs get hardware
        /// ids 1..n, labels C1..Cn and the amplifier's own sampling rate.
        /// </summary>
        static AmplifierSetup Setup(ushort samplingRate, int inputs)
        {
            var setup = new AmplifierSetup
            {
                header = new AmplifierSetupHeader { sampling_rate = samplingRate, input_count = (ushort)inputs },
                inputs = new List<InputDescription>()
            };
            for (int i = 0; i < inputs; i++)
            {
                var input = new InputDescription { hardware_input_id = (ushort)(i + 1), channel_sampling_rate = samplingRate };
                input.SetLabel("C" + (i + 1));
                setup.inputs.Add(input);
            }
            return setup;
        }

        [Fact]
        public void MockAmplifierOverEncryptedTcp_AnswersVersionAndStatus_AndSendsData()
        {
            // The finally block disposes the mock inside the using blocks, so the mock is disposed
            // before the connection and the peer.
            var mock = new MockAmplifier();
            using (var peer = new StratusTestPeer(mock, ZeroKeyCrypto()))
            using (StratusConnection conn = StratusAmplifierTools.MakeConnection("127.0.0.1", peer.Port))
            {
                try
                {
                    Assert.True(conn.IsConnected());

                    // Each request waits up to 2000 ms for its reply, which the peer sends back
                    // with the request's sequence id.
                    var version = conn.SendPacket(Packet(new AmplifierVersionInfoRequest()), 2000);
                    Assert.Equal((ushort)StratusPacketTypes.AmplifierVersionInfoResponse, version.GetPacketType());
                    Assert.Equal("StatX24", ((AmplifierVersionInfo)version.GetPayload()).GetAmplifierName());

                    var status = conn.SendPacket(Packet(new AmplifierStatusRequest()), 2000);
                    Assert.IsType<AmplifierStatus>(status.GetPayload());

                    // The order matters. ExamInfo comes before the recording command, because the
                    // mock answers a RecordingCommand sent without exam info with a Nack, as the
                    // test further down shows.
                    var exam = new ExamInfo();
                    exam.SetExamID(Guid.NewGuid());
                    Assert.IsType<Ack>(conn.SendPacket(Packet(exam), 2000).GetPayload());
                    Assert.IsType<AmplifierSetupResponse>(conn.SendPacket(Packet(Setup(250, 4)), 2000).GetPayload());
                    // The started status is read from the Ack the mock returns for the FENVEZA
                    // recording command.
                    var started = conn.SendPacket(Packet(new RecordingCommand { recording_mode = (byte)RecordingMode.FENVEZA }), 2000);
                    Assert.Equal((byte)Ack.RecordingCommand_Status.fenveza_started, ((Ack)started.GetPayload()).status);

                    Data data = null;
                    var sw = Stopwatch.StartNew();
                    // Data is pushed by the peer after each pass over the mock's queue and is not
                    // a reply to any request. The loop therefore polls Flush every 20 ms for up to
                    // 5 s.
                    while (data == null && sw.ElapsedMilliseconds < 5000)
                    {
                        data = conn.Flush().Select(p => p.GetPayload()).OfType<Data>().FirstOrDefault();
                        Thread.Sleep(20);
                    }
                    Assert.NotNull(data);
                    Assert.True(data.header.number_of_samples > 0);
                    // The 4 matches the four inputs configured by Setup(250, 4), leaving 2 bytes
                    // per input per sample. For example, 10 samples give 80 bytes.
                    Assert.Equal(data.header.number_of_samples * 4 * 2, data.data_array.Length);
                }
                finally
                {
                    mock.Dispose();
                }
            }
        }

        [Fact]
        public void SendPacket_PeerNeverAnswers_ReturnsNullAfterTimeout()
        {
            // A peer built with a null connection reads requests but never answers them.
            using (var peer = new StratusTestPeer(null, ZeroKeyCrypto()))
            using (StratusConnection conn = StratusAmplifierTools.MakeConnection("127.0.0.1", peer.Port))
            {
                var sw = Stopwatch.StartNew();
                Assert.Null(conn.SendPacket(Packet(new AmplifierStatusRequest()), 300));
                // The 300 ms timeout must actually be waited out. The upper bound of 2000 ms
                // allows for slow machines.
                Assert.InRange(sw.ElapsedMilliseconds, 250, 2000);
            }
        }

        [Fact]
        public void AmplifierSetupRequest_WrittenAndParsed_KeepsItsSampleCounter()
        {
            var crypto = ZeroKeyCrypto();
            // Eight different bytes in the counter make any truncation or byte-order slip show up
            // as a different value.
            var packet = Packet(new AmplifierSetupRequest { sample_counter = 0x0102030405060708UL });
            // The header is set here because ToArray writes the header's type and sequence id.
            // Sequence id 7 is arbitrary.
            packet.SetHeader(new Header { packet_type = packet.GetPacketType(), sequence_id = 7 });

            byte[] bytes = StratusPacketHelper.ToArray(packet, crypto);
            var parsed = StratusPacketHelper.Parse(bytes, 0, bytes.Length, crypto);

            Assert.Equal(0x0102030405060708UL, ((AmplifierSetupRequest)parsed.GetPayload()).sample_counter);
        }

        [Fact]
        public void MockAmplifier_RecordingCommandWithoutExamInfo_IsRefused()
        {
            var mock = new MockAmplifier();
            try
            {
                // Calls the mock directly without TCP, with no ExamInfo sent first.
                var reply = mock.SendPacket(Packet(new RecordingCommand { recording_mode = (byte)RecordingMode.FENVEZA }), 1);
                Assert.Equal((byte)NackStatus.configuration_not_found, ((Nack)reply.GetPayload()).error_code);
            }
            finally
            {
                mock.Dispose();
            }
        }

        [Fact]
        public void A_SDK_Response_ErrorsBecomeNacks_StoppedBecomesAck()
        {
            var busy = new StratusPacket();
            // Busy maps to NACK_BUSY, Timeout maps to NACK_SYS_FAIL, and Stopped gives an Ack with
            // STOPPED rather than a Nack.
            A_SDK_Response.MakeNew(A_RspType.Busy).SetSelraLor_AckNackResponse(busy);
            Assert.Equal((byte)NackStatus.NACK_BUSY, ((Nack)busy.GetPayload()).error_code);

            var timeout = new StratusPacket();
            A_SDK_Response.MakeNew(A_RspType.Timeout).SetSelraLor_AckNackResponse(timeout);
            Assert.Equal((byte)NackStatus.NACK_SYS_FAIL, ((Nack)timeout.GetPayload()).error_code);

            var stopped = new StratusPacket();
            A_SDK_Response.MakeNew(A_RspType.Stopped).SetSelraLor_AckNackResponse(stopped);
            Assert.Equal((byte)AckStatus.STOPPED, ((Ack)stopped.GetPayload()).status);
        }

        [Fact]
        public void TelleraBridge_WithoutAmplifiers_AnswersVersionRequest()
        {
            var bridge = new TELLERA_64();
            // With no amplifiers attached, the bridge still answers a version request itself,
            // under the name TELLERA.
            var reply = bridge.SendPacket(Packet(new AmplifierVersionInfoRequest()), 1);
            Assert.Equal("TELLERA", ((AmplifierVersionInfo)reply.GetPayload()).GetAmplifierName());
        }

        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 5)] // three packets in one read, the last one split across two reads
        public void ReconnectEndpoint_AmplifierSendsNetworkStatusAndVersionInOneWrite_GetsAck(int statusPackets, int heldBack)
        {
            // Binding to port 0 and stopping at once obtains a free loopback port, which the
            // endpoint then takes because Start needs an explicit address.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var p = StratusAmplifierTools.GetStratusAmplifierConnectionParams();
            var crypto = ZeroKeyCrypto();
            var endpoint = new StratusReconnectServerEndpoint(p.IV, p.KEY);
            endpoint.Start(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
            try
            {
                var version = new AmplifierVersionInfo();
                version.SetAmplifierName("Amp7");
                var status = Packet(new NetworkStatusInfo { network_infos = new List<NetworkStatusItem>() });
                var versionPacket = Packet(version);
                status.SetHeader(new Header { packet_type = status.GetPacketType() });
                versionPacket.SetHeader(new Header { packet_type = versionPacket.GetPacketType() });
                byte[] statusBytes = StratusPacketHelper.ToArray(status, crypto);
                // The status packet is repeated statusPackets times, then the version packet
                // follows, all in one buffer. This is what a single amplifier write would carry.
                byte[] bytes = Enumerable.Repeat(statusBytes, statusPackets).SelectMany(b => b).Concat(StratusPacketHelper.ToArray(versionPacket, crypto)).ToArray();

                using (var amp = new System.Net.Sockets.TcpClient())
                {
                    // NoDelay disables Nagle coalescing, so the first write leaves before the
                    // held-back tail instead of being merged with it.
                    amp.NoDelay = true;
                    amp.Connect(System.Net.IPAddress.Loopback, port);
                    amp.GetStream().Write(bytes, 0, bytes.Length - heldBack);
                    Thread.Sleep(300);
                    // After 300 ms the last heldBack bytes are sent. The endpoint must keep the
                    // partial packet buffered and complete it, not drop it.
                    amp.GetStream().Write(bytes, bytes.Length - heldBack, heldBack);
                    amp.ReceiveTimeout = 3000;
                    var reply = new byte[256];
                    // The single read waits up to 3000 ms. One 256-byte buffer is enough for the
                    // Ack the endpoint sends.
                    int n = amp.GetStream().Read(reply, 0, reply.Length);

                    Assert.IsType<Ack>(StratusPacketHelper.Parse(reply, 0, n, crypto).GetPayload());
                }
                // The endpoint must have recorded both the network status and the version name
                // from the packets it received.
                Assert.True(endpoint.IsNetworkStatusReceived);
                Assert.Equal("Amp7", endpoint.AmplifierVersionInfo.GetAmplifierName());
            }
            finally
            {
                endpoint.Dispose();
            }
        }

        [Fact]
        public void ReconnectEndpoint_AfterAConnectionClosedWithoutData_AcceptsTheNext()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var p = StratusAmplifierTools.GetStratusAmplifierConnectionParams();
            var crypto = ZeroKeyCrypto();
            var endpoint = new StratusReconnectServerEndpoint(p.IV, p.KEY);
            endpoint.Start(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
            try
            {
                // The first client connects and closes without sending anything. The endpoint must
                // still accept and answer the second client.
                using (var first = new System.Net.Sockets.TcpClient())
                {
                    first.Connect(System.Net.IPAddress.Loopback, port);
                }
                var status = Packet(new NetworkStatusInfo { network_infos = new List<NetworkStatusItem>() });
                var versionPacket = Packet(new AmplifierVersionInfo());
                status.SetHeader(new Header { packet_type = status.GetPacketType() });
                versionPacket.SetHeader(new Header { packet_type = versionPacket.GetPacketType() });
                byte[] bytes = StratusPacketHelper.ToArray(status, crypto).Concat(StratusPacketHelper.ToArray(versionPacket, crypto)).ToArray();

                using (var amp = new System.Net.Sockets.TcpClient())
                {
                    amp.Connect(System.Net.IPAddress.Loopback, port);
                    amp.GetStream().Write(bytes, 0, bytes.Length);
                    amp.ReceiveTimeout = 3000;
                    var reply = new byte[256];
                    int n = amp.GetStream().Read(reply, 0, reply.Length);

                    Assert.IsType<Ack>(StratusPacketHelper.Parse(reply, 0, n, crypto).GetPayload());
                }
            }
            finally
            {
                endpoint.Dispose();
            }
        }
    }
}
