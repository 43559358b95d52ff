using SelraLor;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using log4net;

namespace SybeTix
{
    /// <summary>
    /// Listens on port 4448 on every IPv4 address of this host. It waits for the amplifier's
    /// network status and version packets, decrypted with the given IV and key.
    /// </summary>
    public class StratusReconnectServer : IDisposable
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusReconnectServer));
        
        protected byte[] _iv;
        protected byte[] _key;

        protected NetworkStatusInfo _networkStatus;
        public NetworkStatusInfo NetworkStatusInfo { get { return _networkStatus; } }
        protected AmplifierVersionInfo _amplifierVersion;
        public AmplifierVersionInfo AmplifierVersionInfo { get { return _amplifierVersion; } }

        protected List<StratusReconnectServerEndpoint> _endpoints = new List<StratusReconnectServerEndpoint>();

        public StratusReconnectServer(byte[] iv, byte[] key)
        {
            _iv = iv;
            _key = key;
        }

        public void Dispose()
        {
            Stop();
        }

        public bool Start()
        {
            try
            {
                // For each network adapter, create a new socket server and wait for a "SetIPAddress" packet from the amp...
                // NOTE - Sometimes, for some reason, some adpters we try to use throw an error when calling Socket.Bind() with SocketError 10049
                // "Cannot assign requested address". We still want to listen on any other IP addresses available so just skip the bad ones...
                foreach (var ipAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork) // ipv4 only
                    {
                        var localEndPoint = new IPEndPoint(ipAddress, 4448);
                        var endpoint = new StratusReconnectServerEndpoint(_iv, _key);
                        endpoint.Start(localEndPoint);
                        _endpoints.Add(endpoint);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Start failed. Error: ", e);
                // Any failure discards every endpoint started so far, so the server ends up either
                // fully started or empty.
                foreach (var endpoint in _endpoints)
                {
                    endpoint.Dispose();
                }
                _endpoints.Clear();
                return false;
            }
            return true;
        }

        public void Stop()
        {
            foreach (var endpoint in _endpoints)
            {
                endpoint.Dispose();
            }
            _endpoints.Clear();
        }

        /// <summary>
        /// Takes status and version from the first endpoint that received both. These copies stay
        /// readable after Stop.
        /// </summary>
        public bool IsNetworkStatusReceived()
        {
            bool isReceived = false;
            foreach (var endpoint in _endpoints)
            {
                if (endpoint.IsNetworkStatusReceived)
                {
                    _networkStatus = endpoint.NetworkStatusInfo;
                    _amplifierVersion = endpoint.AmplifierVersionInfo;
                    isReceived = true;
                    break;
                }
            }
            return isReceived;
        }
    }
}
