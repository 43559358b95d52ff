using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelraLor;
using SelraLor.Packets;

namespace SybeTix.Tests
{
    /// <summary>
    /// Serves the Stratus protocol on 127.0.0.1 (a free port unless one is given) for one client: each packet read goes
    /// to the connection's SendPacket, the reply goes back with the request's sequence id, and
    /// what the connection queues (status, data) is sent after it. With connection null nothing
    /// is answered.
    /// </summary>
    public sealed class StratusTestPeer : IDisposable
    {
        readonly TcpListener _listener;
        readonly IStratusConnection _connection;
        readonly StratusCryptoHelper _crypto;
        readonly Thread _thread;
        volatile bool _run = true;

        public int Port { get; }

        public StratusTestPeer(IStratusConnection connection, StratusCryptoHelper crypto, int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _connection = connection;
            _crypto = crypto;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _thread = new Thread(_Serve) { IsBackground = true };
            _thread.Start();
        }

        void _Serve()
        {
            try
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    var rx = new StratusRXBuffer(256 * 1024);
                    while (_run)
                    {
                        // Reads only what has arrived, so queued data keeps flowing while the client is quiet.
                        if (client.Available > 0 && rx.ReadFromNetworkStream(stream) > 0)
                        {
                            List<int> sizes = rx.GetPackets() ?? new List<int>();
                            int offset = 0;
                            foreach (int size in sizes)
                            {
                                var request = StratusPacketHelper.Parse(rx.RxBuffer, offset, size, _crypto);
                                offset += size;
                                if (_connection != null)
                                {
                                    _Write(stream, _connection.SendPacket(request, 1), ((Header)request.GetHeader()).sequence_id);
                                }
                            }
                            rx.PopBytes(offset);
                        }
                        if (_connection != null)
                        {
                            foreach (IStratusPacket p in _connection.Flush())
                            {
                                _Write(stream, p, 0);
                            }
                        }
                        Thread.Sleep(5);
                    }
                }
            }
            catch (Exception)
            {
                // Listener stopped or client gone: the peer ends.
            }
        }

        void _Write(NetworkStream stream, IStratusPacket packet, byte sequenceId)
        {
            packet.SetHeader(new Header { packet_type = packet.GetPacketType(), sequence_id = sequenceId });
            byte[] bytes = StratusPacketHelper.ToArray(packet, _crypto);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _run = false;
            _listener.Stop();
            _thread.Join(2000);
        }
    }
}
