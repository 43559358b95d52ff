/*
 * Accepts TCP connections and reads framed Stratus packets from each one until both a
 * NetworkStatusInfo and an AmplifierVersionInfo packet have arrived, then answers with one
 * encrypted Ack. Start binds the socket and begins accepting. Each accept callback starts the next
 * accept, then splits the received byte stream into whole packets and hands each one to
 * _ProcessIncomingPacket. That method stores the payload and sets the matching flag, which both
 * the read loop and IsNetworkStatusReceived check. The crypto helper built from the constructor's
 * iv and key both parses incoming packets and encodes the Ack.
 */
using SelraLor;
using SelraLor.Packets;
using System;
using System.Net;
using System.Net.Sockets;
using log4net;

namespace SybeTix
{
    public class StratusReconnectServerEndpoint
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusReconnectServerEndpoint));

        protected StratusCryptoHelper _cryptoHelper;
        protected Socket _listenerSocket;

        protected NetworkStatusInfo _networkStatus;
        protected AmplifierVersionInfo _amplifierVersion;

        /// <summary>
        /// Set by _ProcessIncomingPacket and not cleared anywhere in this class, so they keep their
        /// values for later connections.
        /// </summary>
        protected bool _haveNetworkStatus;
        protected bool _haveAmpVersion;

        /// <summary>
        /// True only once both payload kinds have been stored, so both getters below then return
        /// received data.
        /// </summary>
        public bool IsNetworkStatusReceived { get { return (_haveNetworkStatus && _haveAmpVersion); } }
        public NetworkStatusInfo NetworkStatusInfo { get { return _networkStatus; } }
        public AmplifierVersionInfo AmplifierVersionInfo { get { return _amplifierVersion; } }

        public StratusReconnectServerEndpoint(byte[] iv, byte[] key)
        {
            _cryptoHelper = new StratusCryptoHelper(iv, key);
        }

        public void Dispose()
        {
            Stop();
        }

        public void Start(IPEndPoint localEndPoint)
        {
            // Create a TCP/IP socket.  
            try
            {
                _listenerSocket = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _listenerSocket.Bind(localEndPoint);
                // Allows a backlog of 10 pending connections; only the first accept starts here,
                // and each later one starts from the callback.
                _listenerSocket.Listen(10);
                _listenerSocket.BeginAccept(_ProcessConnection, _listenerSocket);
            }
            catch (Exception e)
            {
                _logger.Error("Prepare socket server failed. Error: ", e);
            }
        }

        /// <summary>
        /// Closing the listener ends the pending BeginAccept; its callback's EndAccept then throws,
        /// and that exception is caught and logged below.
        /// </summary>
        public void Stop()
        {
            _listenerSocket.Close();   
        }

        private void _ProcessConnection(IAsyncResult result)
        {
            try
            {
                _logger.Debug("_ProcessConnection");
                byte[] bytes = new byte[8192];
                using (var socket = _listenerSocket.EndAccept(result))
                {
                    // Starts the next accept before reading, so another client can connect while
                    // this one is served on this callback's thread.
                    _listenerSocket.BeginAccept(_ProcessConnection, _listenerSocket);
                    int bytes_received;
                    int held = 0;
                    // New data is written after any held bytes of a split packet; Receive returns
                    // 0 when the peer closes, which ends the loop.
                    while ((bytes_received = socket.Receive(bytes, held, bytes.Length - held, SocketFlags.None)) > 0)
                    {
                        _logger.Debug("_ProcessConnection - client.Receive - bytes: " + bytes_received);
                        bytes_received += held;
                        int packet_size = 0;
                        // Example: with 100 bytes buffered and packets of 40 and 80 bytes, the
                        // first packet is processed and packet_size becomes 40; the remaining 60
                        // bytes are fewer than 80, so the loop stops.
                        while (bytes_received - packet_size >= StratusPacketHelper.SizeOfHeader &&
                               bytes_received - packet_size >= StratusPacketHelper.GetTotalPacketLength(bytes, packet_size))
                        {
                            // handle case of multiple packets in the tcp stream; a split packet waits for the next read...
                            int numBytes = bytes_received - packet_size;
                            var bytes2 = new byte[numBytes];
                            Buffer.BlockCopy(bytes, packet_size, bytes2, 0, numBytes);
                            packet_size += _ProcessIncomingPacket(bytes2, numBytes);
                        }
                        // In that example held becomes 60, and bytes 40 to 99 move to the start of
                        // the buffer for the next Receive.
                        held = bytes_received - packet_size;
                        Buffer.BlockCopy(bytes, packet_size, bytes, 0, held);
                        if (_haveNetworkStatus && _haveAmpVersion)
                        {
                            break;
                        }
                    }
                    // If the peer closed before both packets arrived, no Ack is sent; the using
                    // block closes the socket either way.
                    if (_haveNetworkStatus && _haveAmpVersion)
                    {
                        _logger.Debug("_ProcessConnection - Send Ack");
                        var packet = new StratusPacket();
                        packet.SetPayload(new Ack { status = (byte)AckStatus.StratusNoError });
                        packet.SetHeader(new Header { packet_type = StratusPacketType.Ack, sequence_id = 1 });
                        var bytesOut = StratusPacketHelper.ToArray(packet, _cryptoHelper);
                        socket.Send(bytesOut);
                        _haveNetworkStatus = true;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("_ProcessConnection failed. Error: ", e);
            }
        }

        // return number of bytes that the packet consumes...
        protected int _ProcessIncomingPacket(byte[] bytes, int bytes_received)
        {
            var packet = StratusPacketHelper.Parse(bytes, _cryptoHelper);
            if (packet.GetPacketType() == (ushort)StratusPacketTypes.StratusNetworkStatusInfo)
            {
                _logger.Debug("_ProcessIncomingPacket - NetworkStatusInfo");
                var payload = (NetworkStatusInfo)packet.GetPayload();
                _networkStatus = payload;
                _haveNetworkStatus = true;
                return StratusPacketHelper.GetTotalPacketLength(bytes, 0);
            }
            else if (packet.GetPacketType() == (ushort)StratusPacketTypes.StratusAmplifierVersionInfo)
            {
                _logger.Debug("_ProcessIncomingPacket - AmplifierVersionInfo");
                var payload = (AmplifierVersionInfo)packet.GetPayload();
                _amplifierVersion = payload;
                _haveAmpVersion = true;
                return StratusPacketHelper.GetTotalPacketLength(bytes, 0);
            }
            throw new Exception("Unexpected packet type in _ProcessIncomingPacket");
        }
    }
}
