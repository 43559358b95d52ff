using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace SelraLor
{
	/// <summary>
	/// One queued outgoing packet. A sequenceID of 0 means no response is expected.
	/// </summary>
	public class SendPacketInfo
	{
		public IStratusPacket packet;
		public byte sequenceID;
		public int timeout_ms;
	}

	/// <summary>
	/// Owns the amplifier connection. A single work thread connects, reconnects, writes queued
	/// packets, reads and parses replies, and switches to a better link when a NetworkStatus packet
	/// reports one.
	/// </summary>
	public class TcpAmplifierClient : IDisposable
	{
		protected static ILog _logger = LogManager.GetLogger(typeof(TcpAmplifierClient));
		/// <summary>
		/// No data for this long, 3000 ms by default, counts as a lost connection. A longer
		/// per-packet timeout can raise it until a reply arrives.
		/// </summary>
		private static int _defaultTimeout_mS = 3000;

		StratusCryptoHelper _cryptoHelper;
		long _totalPacketsWritten = 0;
		long _totalPacketsRead = 0;

		TcpClient _tcpClient;
		bool _isTcpConnected = false;

		ConnectionHelper _connectionHelper;
		int _port;
		IPaddrAndType _connectedAddrAndType;
		TcpConnectionHelper _betterConnectionHelper;

		IStratusPacket _authenticatePacket;

		ConcurrentQueue<SendPacketInfo> _sendPacketsQueue = new ConcurrentQueue<SendPacketInfo>();
		PendingPackets _pendingPacketsHelper = new PendingPackets();
		int _currentTimeout_mS = _defaultTimeout_mS;
		ConcurrentQueue<StratusPacket> _readPacketsQueue = new ConcurrentQueue<StratusPacket>();

		// gets set to false when the thread loop should exit
		long _isRunning = 1;

		// the thread that opens a connection and perform communication
		Thread _thread;

		// how many bytes to allocate when storing data that was read from the amplifier
		StratusRXBuffer _rxBuffer = new StratusRXBuffer(256 * 1024);

		byte _instanceId;

		public TcpAmplifierClient(
			List<IPaddrAndType> ip_list,
			int port,
			byte instanceId,
			StratusCryptoHelper cryptoHelper,
			bool isRestrictConnectionToUsbOnly)
		{
			_instanceId = instanceId;
			_cryptoHelper = cryptoHelper;
			_totalPacketsWritten = 0;

			_connectionHelper = new ConnectionHelper();
			_connectionHelper.UpdateIPlist(ip_list, isRestrictConnectionToUsbOnly);
			_port = port;

			_logger.Debug(string.Format(
				"ctor called. instanceID={0}, IP={1}",
				instanceId,
				_ipPortString));

			// The connection is made on the work thread, so Connect only polls for it.
			_thread = new Thread(_WorkThread);
			_thread.IsBackground = true;
			_thread.Start();
		}

		/// <summary>
		/// free up all
		/// </summary>
		public void Dispose()
		{
			_logger.Debug(string.Format("Dispose() - instanceID={0},", _instanceId));

			// exit the worker loop
			Interlocked.Exchange(ref _isRunning, 0);

			// wait for thread to exit
			_WaitForThreadToStopOrAbort(_thread);

			_connectedAddrAndType = null;

			// clear out the send queue
			SendPacketInfo packetInfo;
			while (_sendPacketsQueue.TryDequeue(out packetInfo)) { }

			// close the tcp connection
			if (_tcpClient != null)
			{
				try
				{
					if (_isTcpConnected)
					{
						_tcpClient.GetStream().Flush();
					}
				}
				catch (Exception ex)
				{
					_logger.Error("Dispose failed. Error: ", ex);
				}

				try
				{
					_tcpClient.Close();
				}
				catch (Exception ex)
				{
					_logger.Error("Dispose failed. Error: ", ex);
				}

				_tcpClient = null;
				_isTcpConnected = false;
			}

			_logger.Debug(
				string.Format("Connection disposed - (instanceID:{0}) ", _instanceId)
				+ string.Format("Packets written={0}, Packets read={1}", _totalPacketsWritten, _totalPacketsRead));
		}

		/// <summary>
		/// Updates the list of IPs to connect to.
		/// </summary>
		/// <param name="list"></param>
		internal void UpdateIPlist(List<IPaddrAndType> list, bool isRestrictConnectionToUsbOnly)
		{
			_connectionHelper.UpdateIPlist(list, isRestrictConnectionToUsbOnly);
		}

		/// <summary>
		/// Tries to open a communication channel.
		/// </summary>
		/// <returns></returns>
		internal bool Connect()
		{
			_logger.Debug(string.Format("Connect() - instanceID={0}, IP={1}.", _instanceId, _ipPortString));

			// wait for some time for the connection to be established
			try
			{
                // Polls about 499 times at 10 ms, roughly 5 seconds, before giving up.
                int tries = 500;
				while (--tries > 0)
				{
					if (_isTcpConnected)
					{
						return true;
					}

					Thread.Sleep(10);
				}
			}
			catch(Exception ex)
			{
				_logger.Error("Exception when attempting tcp connection to amplifier " + _ipPortString, ex);
			}

			// connection wasn't made
			return false;
		}

		/// <summary>
		/// If TCP conneciton is open.
		/// </summary>
		/// <returns></returns>
		public bool IsConnectedSocket()
		{
			return _isTcpConnected;
		}

		/// <summary>
		/// Sends a packet to the amplifier.
		/// </summary>
		/// <param name="packet"></param>
		/// <returns></returns>
		public void SendPacket(IStratusPacket packet, int timeout_mS)
		{
			_totalPacketsWritten++;

			Header h = (Header)packet.GetHeader();
			byte sequenceID = h.sequence_id;
			// Sequence id 0 marks a packet with no reply, so it is not tracked as pending.
			if (sequenceID > 0)
			{
				_pendingPacketsHelper.AddPendingPacket(h.sequence_id, timeout_mS);
			}

			// Only queued here. The work thread does the actual write, so all socket writes happen
			// on one thread.
			_sendPacketsQueue.Enqueue(new SendPacketInfo() { packet = packet, sequenceID = sequenceID, timeout_ms = timeout_mS });
		}

		/// <summary>
		/// Searches for a match to the given sequence id in the previously sent out packets and tries to extract
		/// the response. Returns false if not found.
		/// </summary>
		/// <param name="sequenceID"></param>
		/// <param name="arrived"></param>
		/// <returns></returns>
		internal bool TryGetPacketResponse(byte sequenceID, out StratusPacket arrived)
		{
			return _pendingPacketsHelper.TryGetPacketResponse(sequenceID, out arrived);
		}

		/// <summary>
		/// Returns all packets that were read from stream.
		/// </summary>
		/// <returns></returns>
		public List<IStratusPacket> Flush()
		{
			List<IStratusPacket> packets = new List<IStratusPacket>();

			StratusPacket packet;
			while (_readPacketsQueue.TryDequeue(out packet))
			{
				packets.Add(packet);
			}

			return packets;
		}

		/// <summary>
		/// The main work thread for this channel.
		/// </summary>
		private void _WorkThread()
		{
			_logger.Debug(string.Format("_WorkThread thread started. instanceID={0}, IP={1}", _instanceId, _ipPortString));

			TcpConnectionHelper tcpConnectionHelper = null;
			while (Interlocked.Read(ref _isRunning) > 0)
			{
				if (!_isTcpConnected)
				{
					// still need to connect

					if (tcpConnectionHelper == null)
					{
						// start the process that tries to connect
						tcpConnectionHelper = new TcpConnectionHelper(_connectionHelper, _port);
					}

					// The helper keeps retrying on its own thread, and this loop checks it every
					// 10 ms.
					if (tcpConnectionHelper.IsConnected)
					{
						// tcp connection to amplifier achieved
						_SetConnectionFromHelper(tcpConnectionHelper);
						tcpConnectionHelper = null;
					}
					else
					{
						Thread.Sleep(10);
						continue;
					}
				}
				else
				{
					// Swaps to the faster link only once its helper has a TCP connection, so the
					// current link stays in use until then.
					if (_betterConnectionHelper != null && _betterConnectionHelper.IsConnected)
					{
						_SetConnectionFromHelper(_betterConnectionHelper);
						_betterConnectionHelper = null;
					}
				}

				// write packets
				try
				{
					SendPacketInfo packetInfo;
					if (_sendPacketsQueue.TryDequeue(out packetInfo))
					{
						if (_WritePacket(packetInfo.packet))
						{
							// Raises the lost-connection timeout only for tracked packets whose
							// timeout is longer than the default. The value is restored when any
							// sequenced reply arrives.
							if (packetInfo.sequenceID > 0 && packetInfo.timeout_ms > _defaultTimeout_mS)
							{
								// we're waiting for a response to this packet
								_currentTimeout_mS = packetInfo.timeout_ms;
							}
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error("_WorkThread - send packet exception: ", ex);
				}

				// read data
				_ReadPackets();

				// check to see if we're not wasting time out here
				if (_rxBuffer.TimeSinceLastSuccessfulNetworkStreamRead() > TimeSpan.FromMilliseconds(_currentTimeout_mS))
				{
					_logger.Info(string.Format("Connection to amplifier lost. Will try to reconnect. instanceID={0}, IP={1}", _instanceId, _ipPortString));
					_ResetConnection();
				}

				Thread.Sleep(10);
			}

			if (tcpConnectionHelper != null)
			{
				tcpConnectionHelper.Close();
			}

			if (_betterConnectionHelper != null)
			{
				_betterConnectionHelper.Close();
			}

			_logger.Debug(string.Format("_WorkThread thread ends (instanceID={0}).", _instanceId));
		}

		private void _ResetConnection()
		{
			if (_tcpClient != null)
			{
				_logger.Debug(string.Format("_ResetConnection - instanceID={0}.", _instanceId));
				_tcpClient.Close();
			}

			// The loop sees this flag and starts a new TcpConnectionHelper on its next pass.
			_isTcpConnected = false;
		}

		private void _SetConnectionFromHelper(TcpConnectionHelper tcpConnectionHelper)
		{
			try
			{
                IPaddrAndType tcpAddrType = tcpConnectionHelper.IpAddrAndType;
				_logger.Info(string.Format("Set connection to {0} - instanceID={1}.", tcpAddrType, _instanceId));

				_connectedAddrAndType = tcpConnectionHelper.IpAddrAndType;

				// The old link is closed before the new one is taken, so only one socket is ever
				// held.
				if (_tcpClient != null)
				{
					_tcpClient.Close();
				}

				// Drops any partial packet left over from the old link.
				_rxBuffer.Clear();

				_tcpClient = tcpConnectionHelper.TransferTcpClient();
				_isTcpConnected = true;
				// Restarts the silence timer so the new link is not judged lost from the old
				// link's last read.
				_rxBuffer.ResetReadTimeoutTimer();

				tcpConnectionHelper.Close();

				// Replays the last Authenticate packet because a new link must authenticate again
				// before use.
				if (_authenticatePacket != null)
				{
					_WritePacket(_authenticatePacket);
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_SetConnectionFromHelper failed. Error: ", ex);
			}
		}

		private void _ReadPackets()
		{
			try
			{
				int bytesRead = _rxBuffer.ReadFromNetworkStream(_tcpClient.GetStream());
				if (bytesRead > 0)
				{
					// The sizes are consecutive packet lengths from the start of the buffer. Only
					// their sum is popped, so a trailing partial packet stays for the next read.
					List<int> sizes = _rxBuffer.GetPackets();
					if (sizes != null && sizes.Count > 0)
					{
						int totalSizes = 0;
						int offset = 0;
						byte[] rxBuffer = _rxBuffer.RxBuffer;
						foreach(int packetLength in sizes)
						{
							_ParsePacket(rxBuffer, offset, packetLength);

							// move off to the next packet
							offset += packetLength;

							// add up the total amount of bytes read
							totalSizes += packetLength;
						}

						// pop off the used bytes
						_rxBuffer.PopBytes(totalSizes);
					}
				}
			}
			catch (TimeoutException ex)
			{
				_logger.Error("Timeout while reading from tcp connection to amplifier "  + _ipPortString, ex);
				_ResetConnection();
			}
			catch (System.IO.IOException ex)
			{
				// will get here when the amp gets connected in MasterSlave
				// this isn't an error and shouldn't be logged
				bool isExpectedException = false;
				if (ex.InnerException != null
					&& ex.InnerException.GetType() == typeof(SocketException))
				{
					SocketException SE = ex.InnerException as SocketException;
					if (SE != null
						&& SE.SocketErrorCode == SocketError.TimedOut)
					{
						isExpectedException = true;
					}
				}

				if(!isExpectedException)
				{
					_logger.Error("IO exception while reading from tcp connection to amplifier " + _ipPortString, ex);
				}

				_ResetConnection();
			}
			catch (Exception ex)
			{
				_logger.Error("Exception while reading from tcp connection to amplifier " + _ipPortString, ex);
				_ResetConnection();
			}
		}

		/// <summary>
		/// Parses a packet that arrived through the network connection.
		/// </summary>
		/// <param name="packetLength"></param>
		private void _ParsePacket(byte[] buffer, int offset, int packetLength)
		{
			try
			{
				StratusPacket packet = (StratusPacket)StratusPacketHelper.Parse(buffer, offset, packetLength, _cryptoHelper);

				bool isOutput = true;

				Header h = (Header)packet.GetHeader();
				byte sequenceID = h.sequence_id;
				if (sequenceID > 0)
				{
					// A reply claimed by a pending request is not passed to the read queue.
					isOutput = !_pendingPacketsHelper.StorePendingPacketResponse(packet, sequenceID);
					_currentTimeout_mS = _defaultTimeout_mS; // received an answer, reset
				}

				if (h.GetPacketType() == PacketType.NetworkStatus)
				{
					// NetworkStatus packets update the address list and may also be queued as
					// output.
					_ProcessNetworkStatusPacket(packet);
				}

				if (isOutput)
				{
					_totalPacketsRead++;
					_readPacketsQueue.Enqueue(packet);
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_ParsePackets failed. Error: ", ex);
			}
		}

		private void _ProcessNetworkStatusPacket(StratusPacket packet)
		{
			try
			{
				_connectionHelper.UpdateIPlist((NetworkStatusInfo)packet.GetPayload());

				if (_isTcpConnected)
				{
					// we're currently connected

					// see if we're already connected to the best available connection
					EthernetType currentType = _connectedAddrAndType != null ? _connectedAddrAndType.Type : EthernetType.Unknown;
					EthernetType bestType = _connectionHelper.GetBestConnection();
					// Compares ethernet types by their enum order, where a higher value counts as
					// better.
					if (bestType > currentType)
					{
						// the best connection is better then our current connection
						string description = string.Format("Better connection is available {0}.", bestType);
						// Without a stored Authenticate packet the new link could not be
						// authenticated, so no switch is started.
						if (_authenticatePacket == null)
						{
							// can't switch connection without the authentication packet
							description += " But we don't have the authentication packet - can't switch connection.";
						}
						else
						{
							description += string.Format(" Will try switching from {0}.", currentType);
						}

						_logger.Info(description);

						// close the old connection if we had one going
						if (_betterConnectionHelper != null)
						{
							_betterConnectionHelper.Close();
						}

						if (_authenticatePacket != null)
						{
							// start the connection helper, when done we will replace the currently connected channel to the better channel
							_betterConnectionHelper = new TcpConnectionHelper(_connectionHelper.GetConnection(bestType), _port);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessNetworkStatusPacket failed. Error: ", ex);
			}
		}

		/// <summary>
		/// Writes a packet to the network stream.
		/// </summary>
		/// <param name="packet"></param>
		/// <returns>True if written OK</returns>
		private bool _WritePacket(IStratusPacket packet)
		{
			try
			{
				if (packet.GetPacketType() == PacketType.Authenticate)
				{
					_logger.Info(string.Format("Sending Authenticate packet - instanceID={0}.", _instanceId));
					// Keeps the last Authenticate packet sent so it can be replayed after a
					// reconnect or a link switch.
					_authenticatePacket = packet;
				}

				byte[] array = StratusPacketHelper.ToArray(packet, _cryptoHelper);
				_tcpClient.GetStream().Write(array, 0, array.Length);
				_tcpClient.GetStream().Flush();
			}
			catch (InvalidOperationException ex)
			{
				_logger.Error("Invalid Operation Exception when writing to tcp connection to amplifier " + _ipPortString, ex);
				_ResetConnection();
				return false;
			}
			catch (Exception ex)
			{
				_logger.Error("Exception when writing to tcp connection to amplifier " + _ipPortString, ex);
				_ResetConnection();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Super thread waiting.
		/// </summary>
		/// <param name="thread"></param>
		private void _WaitForThreadToStopOrAbort(Thread thread)
		{
			bool exited = false;

			try
			{
				// allow the thread to exit
				exited = thread.Join(1000);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}

			if (!exited)
			{
				try
				{
					// abort the thread
					thread.Abort();
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
			}
		}

		protected string _ipPortString
		{
			get
			{
				return string.Format("({0} and port {1})", _connectionHelper.GetIPlistString(), _port);
			}
		}
	}
}
