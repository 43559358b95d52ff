/*
 * Runs one amplifier connection on a background thread and lets other threads send requests
 * through it. Connect registers the IP address with the connection, opens it and starts the
 * worker. The worker loop keeps checking the socket, draining queued packets and forwarding
 * whatever request sits in the single _current_pkt2Send slot. SendPacket fills that slot and then
 * polls until its own Pkt2Send object comes back as _current_response, so only one request is in
 * flight at a time. When the loop ends for any reason, the connection is disposed.
 */
using log4net;
using SelraLor;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static System.Net.Mime.MediaTypeNames;

namespace SybeTix
{
    public class StratusAmpConnectionWorkThread
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(StratusAmpConnectionWorkThread));

        /// <summary>
        /// Set by Connect and cleared by Close, by a failed Connect or by the worker's exit; null
        /// means no usable connection.
        /// </summary>
        protected IStratusConnection _connection;

        protected System.Threading.Thread _workThreadHandle;

        protected string _IPV4address = "";
        protected bool _shouldRun = true;

        /// <summary>
        /// Guards the request and response slots shared between callers of SendPacket and the
        /// worker thread.
        /// </summary>
        protected object _lock_currentPacketToSend = new object();

        /// <summary>
        /// Holds at most one pending request; the worker takes it and sets the slot back to null.
        /// </summary>
        protected Pkt2Send _current_pkt2Send;
        /// <summary>
        /// Holds the last forwarded request with its reply attached; SendPacket matches it by
        /// reference against its own Pkt2Send.
        /// </summary>
        protected Pkt2Send _current_response;

        /// <summary>
        /// The same object moves from the request slot to the response slot, which is how a caller
        /// recognises its own reply.
        /// </summary>
        protected class Pkt2Send
        {
            public IStratusPacket SendPkt;
            public int Timeout_mS;
            public IStratusPacket ResponsePkt;
        }

        /// <summary>
        /// True only while a connection object is held for this exact address string; the socket
        /// state is not checked.
        /// </summary>
        public bool HasConnection(string IPV4address)
        {
            return ((null != _connection) && (_IPV4address == IPV4address));
        }

        public bool Connect(IStratusConnection connection, string IPV4address)
        {
            try
            {
                string connectionType = connection.GetType().ToString();

                // Stops any running worker and disposes any earlier connection before the new one
                // is stored.
                Close();

                _logger.Debug("Connect - on IP: " + IPV4address + " - connection object type: " + connectionType);

                _connection = connection;
                _IPV4address = IPV4address;

                StratusAmplifierConnectionParams connectionParams = StratusAmplifierTools.GetStratusAmplifierConnectionParams();

                StratusPacket packetIP = new();
                List<IPaddrAndType> ipEntries = new List<IPaddrAndType> { new IPaddrAndType { IP = IPV4address, Type = EthernetType.ETHERNET_WIFI } };

                // The connection kind is taken from the runtime type's full name, so renaming or
                // moving that class changes this flag.
                bool isConfigConnection = (connectionType == "SybeTix.ConfigConnection");

                packetIP.SetPayload(new SetIPaddress(ipEntries, connectionParams.IV, connectionParams.KEY, isConfigConnection));

                // Sent before Connect so the connection has the address, IV and KEY when it opens;
                // with a zero timeout no reply is returned here.
                _connection.SendPacket(packetIP, 0);

                if (_connection.Connect())
                {
                    _StartWorkThread();
                    return true;
                }
                else
                {
                    // On a failed open the connection is disposed here, because no worker exists
                    // yet to do it.
                    _connection.Dispose();
                    _connection = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Connect failed. Error: ", e);

                // Dispose only if the failure came after the new connection was stored; otherwise
                // the passed connection is left to the caller.
                if (ReferenceEquals(_connection, connection))
                {
                    _connection.Dispose();
                    _connection = null;
                }
            }

            return false;
        }

        public void Close()
        {
            if (null != _workThreadHandle)
            {
                _logger.Debug("Close");

                // The worker reads _shouldRun once per pass, so it finishes its current step
                // before exiting.
                _shouldRun = false;
                Helpers.WaitForThreadExitOrAbort(ref _workThreadHandle, 25, 500);
            }

            // Covers the case where no worker ran, since otherwise only the worker's exit disposes
            // the connection.
            if (null != _connection)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Blocks the caller until the worker has forwarded the packet and stored its reply, or
        /// until timeout_mS passes. Returns null when the slot stays busy, on a timeout, or on an
        /// exception.
        /// </summary>
        public IStratusPacket SendPacket(IStratusPacket packet_to_send, int timeout_mS)
        {
            try
            {
                Pkt2Send toSend = new Pkt2Send() { SendPkt = packet_to_send, Timeout_mS = timeout_mS };

                int attemptFailCountDown = 5;
                bool succeededToSend = false;
                // The pre-decrement gives four tries at the slot with a 50 mS sleep after each
                // miss, so a busy slot makes the call give up after about 200 mS.
                while (0 < --attemptFailCountDown)
                {
                    lock (_lock_currentPacketToSend)
                    {
                        if (null == _current_pkt2Send)
                        {
                            succeededToSend = true;
                            _current_pkt2Send = toSend;
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(50);
                }

                if (!succeededToSend)
                {
                    _logger.Error("SendPacket failed. Timout waiting for work thread.");
                    return null;
                }

                IStratusPacket ret = null;
                // The timeout counts from the moment the slot was taken, not from the call; with
                // 600 mS the reply is checked about 12 times. A timeout of 0 or less skips the
                // wait and returns null.
                Stopwatch sw = Stopwatch.StartNew();
                // Only the response that belongs to this request is taken.
                while (sw.ElapsedMilliseconds < timeout_mS)
                {
                    lock (_lock_currentPacketToSend)
                    {
                        if (null != _current_response && ReferenceEquals(_current_response, toSend))
                        {
                            ret = _current_response.ResponsePkt;
                            _current_response = null;
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(50);
                }

                if (null == ret)
                {
                    _logger.Error(string.Format("SendPacket - no response received within timeout {0} mS.", timeout_mS));
                }

                return ret;

            }
            catch (Exception e)
            {
                _logger.Error("SendPacket failed. Error: ", e);
            }

            return null;
        }

        //----------------------------------------------------------------------

        protected void _StartWorkThread()
        {
            try
            {
                _shouldRun = true;

                _workThreadHandle = new System.Threading.Thread(_WorkThread);
                _workThreadHandle.Name = "WorkThread";
                _workThreadHandle.Start(this);
            }
            catch (Exception e)
            {
                _logger.Error("_StartWorkThread failed. Error: ", e);
            }
        }

        /// <summary>
        /// Each pass confirms the socket, drains packets queued by the connection, pauses 10 mS,
        /// and then forwards a pending request. A failed socket check or any exception ends the
        /// loop, and the finally disposes the connection, after which HasConnection reports false.
        /// </summary>
        protected void _WorkThread(object thisInstance)
        {
            _logger.Debug("_WorkThread started");

            try
            {
                Stopwatch watchDog = Stopwatch.StartNew();

                while (_shouldRun)
                {
                    if (!_IsConnectedSocket())
                    {
                        _logger.Warn("Socket not connected for some reason.");
                        break;
                    }

                    // Drained packets are only checked for the Status type; every other packet is
                    // dropped here.
                    var flushList = _connection.Flush();
                    foreach (IStratusPacket p in flushList)
                    {
                        if ((int)StratusPacketTypes.Status == p.GetPacketType())
                        {
                            _logger.Debug("got status");
                            // The watchdog restarts on each Status packet and on each forwarded
                            // request.
                            watchDog.Restart();
                        }
                    }
                    System.Threading.Thread.Sleep(10);

                    // The connection's SendPacket runs while this lock is held, so callers polling
                    // in SendPacket wait until it returns.
                    lock (_lock_currentPacketToSend)
                    {
                        if (null != _current_pkt2Send)
                        {
                            // The request object moves to the response slot before the send, and
                            // the request slot is freed afterwards so the next caller can take it.
                            _current_response = _current_pkt2Send;
                            // The caller's timeout is passed on; when the connection is a
                            // ConnectionBase, a positive value returns the reply directly, while 0
                            // queues it and leaves ResponsePkt null.
                            _current_response.ResponsePkt = _connection.SendPacket(_current_pkt2Send.SendPkt, _current_pkt2Send.Timeout_mS);
                            _current_pkt2Send = null;

                            watchDog.Restart();
                        }
                    }
                }
            }
            catch (StratusConnectionException e)
            {
                _logger.Error("StratusConnectionException - " + e.Message);
            }
            catch (Exception e)
            {
                _logger.Error("Unhandled exception in _WorkThread", e);
            }
            finally
            {
                if (null != _connection)
                {
                    _connection.Dispose();
                    _connection = null;
                }
            }

            _logger.Debug("_WorkThread ends");
        }

        /// <summary>
        /// Asks the connection for its TCP status with a zero timeout; a null reply, a payload of
        /// another type and any exception all count as not connected.
        /// </summary>
        protected bool _IsConnectedSocket()
        {
            try
            {
                StratusPacket packetReq = new();
                packetReq.SetPayload(new GetConnectionTcpStatus());
                IStratusPacket stratusPkt = _connection.SendPacket(packetReq, 0);

                return null == stratusPkt ? false : (stratusPkt.GetPayload() as ConnectionTcpStatus).IsConnectedSocket();
            }
            catch (Exception e)
            {
                _logger.Error("_IsConnectedSocket failed. Error: ", e);
            }

            return false;
        }
    }
}
