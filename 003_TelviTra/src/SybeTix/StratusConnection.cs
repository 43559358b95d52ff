using SelraLor;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace SybeTix
{
    /// <summary>
    /// Wraps one TcpAmplifierClient. The client exists only after a SetIPaddress layer packet has
    /// been handled. Connect, SendPacket to the amplifier, and Flush all depend on that packet
    /// coming first.
    /// </summary>
    public class StratusConnection : IDisposable, IStratusConnection
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusConnection));

        // auto generate proper instnace ID per class instance and client...
        private byte _instanceId;
        private TcpAmplifierClient _client;

        private static object _lock_sequenceID = new object();
        /// <summary>
        /// Shared by every instance. It supplies both instance IDs and packet sequence IDs, so the
        /// values interleave across connections.
        /// </summary>
        private static int _sequenceID = 1;
        private int _sendPacketThreadID;

        protected bool _isRestrictConnectionToUsbOnly;

        protected int _port;

        private DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // File transfer timeouts (ms): silence while downloading, reply to a data chunk, and reply
        // to the last chunk, which the amplifier first checks against its MD5.
        public const int ftr_rsp_timeout = 5000;
        public const int ftr_data_timeout = 2000;
        public const int ftr_data_last_pkt_timeout = 10000;

        protected List<IPaddrAndType> _ip_list = new List<IPaddrAndType>();

        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// Default port 4445.
        /// </summary>
        public StratusConnection()
        {
            _port = 4445;
            _sendPacketThreadID = -1;
            _instanceId = _GetNextSequenceID();
            _logger.Debug(string.Format("ctor 'main' - instanceID={0}", _instanceId));
        }

        public StratusConnection(int port)
        {
            _port = port;
            _sendPacketThreadID = -1;
            _instanceId = _GetNextSequenceID();
            _logger.Debug(string.Format("ctor port={0} - instanceID={1}", port, _instanceId));
        }

        /// <summary>
        /// Replaces any existing client. Encryption is set up only when both IV and key are given;
        /// otherwise the client gets a null crypto helper.
        /// </summary>
        protected void _InitClient(byte[] iv, byte[] key)
        {
            _logger.Debug("_InitClient");
            _DisposeClient();
            StratusCryptoHelper crypto_helper = null;
            if (iv != null && key != null)
            {
                crypto_helper = new StratusCryptoHelper(iv, key);
            }

            _client = new TcpAmplifierClient(_ip_list, _port, _instanceId, crypto_helper, _isRestrictConnectionToUsbOnly);
        }

        protected void _DisposeClient()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        public void Dispose()
        {
            _DisposeClient();
            _logger.Debug(string.Format("dtor - instanceID={0}", _instanceId));
        }

        // Basic approach is this. The exported CLI uses this SendPacket() call to send stuff to the Amplifier.
        // - If this is one of the layer packets (packet GetPacketType() < 4096) it is handled specially in _HandleLayerPacket()
        // - ELSE it is a 'real' packet for the amplifier, so we generate a next header and the client sends it to the amplifier
        //   - if the client timeout is 0, it is a non-blocking call, so once it sends the amplifier command it returns nothing right away
        //   - if the client timeout >0, the client centre is waiting for an amplifier response packet with the given sequence ID.
        public IStratusPacket SendPacket(IStratusPacket packet, int timeout = 0)
        {
            if (packet == null)
            {
                _logger.Error("Send packet should not be called on null packet. Nothing done.");
                return null;
            }
            ushort type = packet.GetPacketType();
            // StratusPacketTypes 0x1000 = 4096 (STRATUS_PACKET_TYPE_MACC_STRATUS_ACK) - is the first real amp-reply packet command...
            if (type < (ushort)StratusPacketTypes.StratusAck)
            {
                return _HandleLayerPacket(packet, timeout);
            }

            // Note: The export layer dll queries the SDK layer dll from different
            // threads seemingly at will. So remember the thread that first sends a packet.
            _sendPacketThreadID = _sendPacketThreadID < 0 ? Thread.CurrentThread.ManagedThreadId : _sendPacketThreadID;

            // Each real packet gets a fresh ID from the shared counter, and the response is
            // matched by that ID.
            byte seqID = _GetNextSequenceID();
            var header = new Header { packet_type = type, sequence_id = seqID };
            packet.SetHeader(header);

            // A negative timeout also reaches the else branch. It sends the packet and returns
            // null without polling.
            if (timeout == 0)
            {
                // this tells it to simply send the packet to the amplifier once without waiting for the response...
                _client.SendPacket(packet, 0);
            }
            else
            {
                // We know that timeout is a positive int...
                _client.SendPacket(packet, timeout);
                var timer = Stopwatch.StartNew();
                // Polls every 20 ms. Returns null on timeout, and also when the client is disposed
                // during the wait.
                while (timer.ElapsedMilliseconds < timeout)
                {
                    if (_client == null)
                    {
                        // we must have disconnected...
                        return null;
                    }
                    StratusPacket response;
                    if (_client.TryGetPacketResponse(seqID, out response))
                    {
                        return response;
                    }
                    Thread.Sleep(20);
                }
            }
            return null;
        }

        private IStratusPacket _HandleLayerPacket(IStratusPacket packet, int timeout)
        {
            var packetType = (StratusPacketTypes)packet.GetPacketType();
            var payload = packet.GetPayload();
            switch (packetType)
            {
                case StratusPacketTypes.StratusSetIpaddrForConnection:
                    var setIpaddr = payload as SetIPaddress;
                    // The stored list is replaced even when a client already exists.
                    _ip_list = setIpaddr.GetIPlist();
                    _isRestrictConnectionToUsbOnly = (setIpaddr.is_USB_only != 0);
                    byte[] crypto_iv = null;
                    byte[] crypto_key = null;
                    if (setIpaddr.crypto_iv != null && setIpaddr.crypto_key != null)
                    {
                        crypto_iv = setIpaddr.crypto_iv;
                        crypto_key = setIpaddr.crypto_key;
                    }
                    _logger.Debug(string.Format("_HandleLayerPacket - SetIPaddressForConnectionCommand - {0}", setIpaddr));
                    // An existing client only takes the new address list and USB flag. The IV and
                    // key in this packet apply only when a client is first created.
                    if (_client != null)
                    {
                        _client.UpdateIPlist(_ip_list, _isRestrictConnectionToUsbOnly);
                    }
                    else
                    {
                        _InitClient(crypto_iv, crypto_key);
                    }
                    break;
                // Answered from local socket state without contacting the amplifier.
                case StratusPacketTypes.StratusConnectionTcpStatus:
                    return _GetConnectionTcpStatus();
                case StratusPacketTypes.StratusReadEvents:
                    _logger.Error("StratusReadEvents no longer supported.");
                    break;
            }
            return null;
        }

        private IStratusPacket _GetConnectionTcpStatus()
        {
            ConnectionTcpStatus payload = new ConnectionTcpStatus
            {
                client_connected = (byte)((_client == null) || !_client.IsConnectedSocket() ? 0 : 1),
            };

            StratusPacket packet = new StratusPacket();
            packet.SetPayload(payload);

            return packet;
        }

        private byte _GetNextSequenceID()
        {
            lock (_lock_sequenceID)
            {
                // IDs run from 1 to 255 and then wrap to 1, never 0. At 255 the counter is set to
                // 0, and the increment then gives 1. The lock makes the compare and the increment
                // one step.
                int maxValue = (int)byte.MaxValue;
                int resetValue = 0;
                Interlocked.CompareExchange(ref _sequenceID, resetValue, maxValue);
                return (byte)Interlocked.Increment(ref _sequenceID);
            }
        }

        /// <summary>
        /// Returns false when no client exists yet. After a successful connect, it waits 200 ms
        /// before returning true.
        /// </summary>
        public bool Connect()
        {
            if (_client != null)
            {
                // Note - this gets called from Datarecorder/Connection.cs Connect()
                // when attempting to connect to the amplifier. That will happen when doing
                // certain tests/firmware update scenarios in the Config or PFT which
                // will trigger a change to the connection IP address and the SetIpaddr
                // packet will get sent. Since UI response is typically so much faster
                // than the encypted SetIpAddr packet connection, we don't want to create
                // too many connection attempts with different IP address until the final
                // one...
                if (_client.Connect())
                {
                    Thread.Sleep(200);
                    return true;
                }
            }
            return false;
        }

        public bool IsConnected()
        {
            return _client != null && _client.IsConnectedSocket();
        }

        public List<IStratusPacket> Flush()
        {
            return _client.Flush();
        }
    }
}
