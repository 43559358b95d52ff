using log4net;
using SybeTix;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SelraLor
{
    /// <summary>
    /// Defines a TCP connection to an amplifier
    /// </summary>
    public abstract class TcpConnectionBase : ConnectionBase
    {
        /// <summary>
        /// Logger instance for this class
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(TcpConnectionBase));

        /// <summary>
        /// Lock around sequence id
        /// </summary>
        static object _lock_sequenceID = new object();


        /// <summary>
        /// static sequence id
        /// </summary>
        static int _sequenceID = 1;

        /// <summary>
        /// instance sequence id
        /// </summary>
        protected byte _instanceId;


        /// <summary>
        /// the tcp client instance
        /// </summary>
        protected TcpAmplifierClient _client;


        protected string _ipAddress = "127.0.0.1";
        protected int _port = 3400;

        
        /// <summary>
        /// Constructor
        /// </summary>
        public TcpConnectionBase()
        {
            // Each instance takes its id once, at construction, from a counter shared by all
            // connections.
            _logger.Debug("TcpConnectionBase ctor called");
            // The id is passed to the client built in _InitClient, so reconnects reuse the same
            // id.
            _instanceId = _GetNextSequenceID();            
        }


        /// <summary>
        /// Flush
        /// </summary>
        /// <returns></returns>
        public override List<IStratusPacket> Flush()
        {
            // Forwards to the current client. After _DisposeClient, _client is null until the next
            // _InitClient.
            return _client.Flush();
        }

        /// <summary>
        /// Queries whether we have a connection
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // A disposed or never-created client counts as not connected; no exception is raised.
            if (_client != null)
            {
                return _client.IsConnectedSocket();
            }
            return false;
        }

        #region internal
        /// <summary>
        /// Always replaces any existing client. The address and port are read only here, so a
        /// changed _ipAddress takes effect on the next init.
        /// </summary>
        protected void _InitClient()
        {
            _DisposeClient();

            List<IPaddrAndType> ethernetAddresses = new List<IPaddrAndType>()
            {
                new IPaddrAndType()
                {
                    IP=_ipAddress,
                    Type=SelraLor.Packets.EthernetType.C000_Subnet_Static
                }
            };

            // The single entry is typed as a static subnet address built from _ipAddress.
            _client = new TcpAmplifierClient(ethernetAddresses, _port, _instanceId, null, false);
        }

        protected void _DisposeClient()
        {
            // Nulling after Dispose makes this idempotent and lets IsConnected report false.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }





        /// <summary>
        /// gets the next sequence id in a thread safe way. Rolls over to 1
        /// </summary>
        /// <returns></returns>
        protected byte _GetNextSequenceID()
        {
            // The lock makes the reset-then-increment pair atomic across threads. The Interlocked
            // calls alone would leave a gap between the two steps.
            lock (_lock_sequenceID)
            {
                // When the counter reaches 255 it is reset to 0, so the increment below yields 1.
                // Ids cycle through 1..255 and never return 0. The first id issued is 2, because
                // the counter starts at 1.
                Interlocked.CompareExchange(ref _sequenceID, 0, 255);
                return (byte)Interlocked.Increment(ref _sequenceID);
            }
        }

        /// <summary>
        /// connect subfunction
        /// </summary>
        /// <returns></returns>
        protected override bool _Connect()
        {
            // Any previous client is dropped, so every connect starts from a fresh socket.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }

            if (_client == null)
                _InitClient();

            // A failed Connect leaves the new client in place. IsConnected then reports that
            // socket's state.
            if (_client == null || !_client.Connect())
            {
                return false;
            }

            // A successful connect returns only after a fixed 200 ms delay.
            Thread.Sleep(200);
            return true;

        }

        /// <summary>
        /// dispose subfunction
        /// </summary>
        protected override void _Dispose()
        {
            _DisposeClient();
        }

        /// <summary>
        /// Responds to SetIpAddress - for this type of connection
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="response"></param>
        protected override void _ProcessSetIPaddressForConnection(StratusPacket packet, StratusPacket response)
        {
            var setIPaddress=packet.GetPayload() as SetIPaddress;
            // This only stores the address. The live connection is unchanged until the next
            // _Connect or _InitClient.
            _ipAddress = setIPaddress.GetIP();
            _logger.Debug($"_ProcessSetIPaddressForConnection - IP={_ipAddress}");
            _RespondAck(response, AckStatus.Success);
        }

        /// <summary>
        /// Responds to sockets status
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="response"></param>
        protected override void _ProcessGetConnectionTcpStatus(StratusPacket packet,StratusPacket response)
        {
            // Reports 1 only when a client exists and its socket is connected, and 0 otherwise.
            ConnectionTcpStatus connectionTcpStatus = new ConnectionTcpStatus()
            {
                client_connected = (byte)((_client != null && _client.IsConnectedSocket()) ? 1 : 0)
            };

            _logger.Debug($"_ProcessGetConnectionTcpStatus - client_connected={connectionTcpStatus.client_connected}");

            response.SetPayload(connectionTcpStatus);
        }
        #endregion

    }
}
