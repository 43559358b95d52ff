using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using SelraLor.Utils;
using System.IO;

namespace TelviTra
{
	/// <summary>
	/// Owns one amplifier's two listening ports: data on DataPort and telegram (command) on
	/// DataPort + 1. It is a server; the amplifier connects in. Both links must be up before
	/// IsConnected reports true.
	/// </summary>
	public class TELLERA_TCP_Client
	{
		#region Fields

		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_TCP_Client));
		public uint AmplifierNumber;
		public uint DataPort;

		// Tcp listeners
		protected TcpListener _tcp_listener_telegram;
		protected TcpListener _tcp_listener_data;

		// Tcp clients
		protected TcpClient _telegram_client = null;
		protected TcpClient _data_client = null;

		// Network streams
		protected NetworkStream _data_stream = null;
		protected NetworkStream _telegram_stream = null;

		// Packet buffers
		protected TELLERA_Telegram_buffer _telegram_Buffer;
		protected TELLERA_Data_Packet_buffer _data_buffer;

		protected Stopwatch _telegram_connection_accepted_timer = new Stopwatch();
		protected Stopwatch _data_connection_accepted_timer = new Stopwatch();
		/// <summary>
		/// A link that is up alone for longer than this (25 s) while its partner never arrives
		/// causes the whole client, listeners included, to be closed and rebuilt.
		/// </summary>
		protected long _connection_accepted_timeout_ms = 25000;

		protected bool IsError;
		/// <summary>
		/// Cleared by Close, so the "already connected" message is logged once per connection
		/// cycle.
		/// </summary>
		protected bool _isTryConnectAlreadyConnectedLogged; // Prevent the logger from producing spam
		#endregion

		#region Constructors and Destructors

		public TELLERA_TCP_Client(uint amplifierNumber, uint data_port, ushort data_pkt_size)
		{
			AmplifierNumber = amplifierNumber;
			DataPort = data_port;

			// Create objects
			_telegram_Buffer = new TELLERA_Telegram_buffer(amplifierNumber, 1024);
			_data_buffer = new TELLERA_Data_Packet_buffer(amplifierNumber, data_pkt_size);

			_logger.Debug(String.Format("Amp.{0} - Data buffer len={1}", AmplifierNumber, _data_buffer.Buffer.Length));
		}
		#endregion //End of Constructors and Destructors

		#region Connect/Disconnect API

		/// <summary>
		/// Check if Clients are connected
		/// </summary>
		/// <returns></returns>
		public bool IsConnected()
		{
			try
			{
				// Listeners must exist as well as clients: after Close the listeners are null and
				// this returns false even if stale clients were left.
				if (IsError == false && _tcp_listener_data != null && _tcp_listener_telegram != null && _IsClientsConnected())
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("IsConnected failed - amplifier {0}. Error: ", AmplifierNumber), ex);
			}
			return false;
		}

		/// <summary>
		/// Check if both Tcp clients are connected
		/// </summary>
		/// <returns></returns>
		protected bool _IsClientsConnected()
		{
			return _IsTelegramClientConnected() && _IsDataClientConnected();
		}

		/// <summary>
		/// Check if data Tcp client is connected
		/// </summary>
		protected bool _IsDataClientConnected()
		{
			return _data_client != null && _data_client.Connected && _data_stream != null;
		}

		/// <summary>
		/// Check if Telegram Tcp client is connected
		/// </summary>
		protected bool _IsTelegramClientConnected()
		{
			return _telegram_client != null && _telegram_client.Connected && _telegram_stream != null;
		}

		/// <summary>
		/// Try to obtain Tcp sockets for this amplifier
		/// </summary>
		/// <returns></returns>
		public bool TryConnect()
		{
			try
			{
				// The first call only starts listening and returns false; connections are accepted
				// on later calls, so callers must poll.
				if (_tcp_listener_data == null || _tcp_listener_telegram == null)
				{
					_StartListen();
					return false;
				}

				// IsError is set by a failed read or send. Both clients are dropped together so
				// the amplifier reconnects on both ports. The listeners stay open.
				if (IsError)
				{
					_logger.Debug(String.Format("TryConnect - amp.{0} - IsError=true", AmplifierNumber));
					CloseClients();
					IsError = false;
				}

				if (_IsClientsConnected())
				{
					if (_isTryConnectAlreadyConnectedLogged == false)
					{
						// Report only first time.
						_logger.Debug(String.Format("TryConnect - amp.{0} - already connected.", AmplifierNumber));
						_isTryConnectAlreadyConnectedLogged = true;
					}
					return true;
				}

				// Close any pending connections which are taking more than specified time
				if (_IsTelegramClientConnected())
				{
					if (_telegram_connection_accepted_timer.ElapsedMilliseconds > _connection_accepted_timeout_ms)
					{
						_HandleConnectionPendingTimeout("Data");
					}
				}
				else if (_tcp_listener_telegram.Pending())
				{
					_AcceptTelegramConnection();
				}

				if (_IsDataClientConnected())
				{
					if (_data_connection_accepted_timer.ElapsedMilliseconds > _connection_accepted_timeout_ms)
					{
						_HandleConnectionPendingTimeout("Telegram");
					}
				}
				else if (_tcp_listener_data.Pending())
				{
					_AcceptDataConnection();
				}

				return _IsClientsConnected();
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("TryConnect amplifier {0} failed. Error: ", AmplifierNumber), ex);
			}
			return false;
		}

		protected void _HandleConnectionPendingTimeout(string portname)
		{
			if (this.Close())
			{
				_logger.Info("Timeout waiting for " + portname + " port connection");
			}
		}



		/// <summary>
		/// Start listening
		/// </summary>
		/// <returns></returns>
		protected bool _StartListen()
		{
			try
			{
				_tcp_listener_data = new TcpListener(IPAddress.Any, (int)DataPort);
				_tcp_listener_data.Start();

				// The telegram port is always the data port plus one. The connection class spaces
				// amplifiers two ports apart so these pairs never overlap.
				_tcp_listener_telegram = new TcpListener(IPAddress.Any, (int)DataPort + 1);
				_tcp_listener_telegram.Start();
				_logger.Info(String.Format("Start listening on {0},{1} ports from amplifier {2}.", DataPort, DataPort + 1, AmplifierNumber));
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("_StartListen - for amplifier {0} failed.", AmplifierNumber), ex);
				Close();
			}
			return false;
		}

		/// <summary>
		/// Accept a pending connection request (Telegram port)
		/// </summary>
		/// <returns></returns>
		protected bool _AcceptTelegramConnection()
		{
			try
			{
				_telegram_client = _tcp_listener_telegram.AcceptTcpClient();
				_telegram_stream = _telegram_client.GetStream();
				// Bytes left from an earlier connection would misalign packet framing, so the
				// buffer is emptied on every new accept.
				_telegram_Buffer.ClearBuffer();
				_telegram_connection_accepted_timer.Restart();
				_logger.Info(String.Format("Connection (Telegram) to amplifier {0} accepted.", AmplifierNumber));
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("_AcceptTelegramConnection - for amplifier {0} failed.", AmplifierNumber), ex);
				// Only the client is nulled. A stream obtained before a failure could remain.
				// _IsTelegramClientConnected still reports false because it checks the client
				// first.
				_telegram_client = null;
			}
			return false;
		}

		/// <summary>
		/// Accept a pending connection request (Data port)
		/// </summary>
		/// <returns></returns>
		protected bool _AcceptDataConnection()
		{
			try
			{
				_data_client = _tcp_listener_data.AcceptTcpClient();
				_data_stream = _data_client.GetStream();

				// Discards whatever the amplifier has already queued on the fresh data link before
				// packets are read, using 250 as the wait argument.
				_data_buffer.ClearDataBufferAndStream(_data_stream,250); // changed to 250 according to HNT200CU SDK
				_data_connection_accepted_timer.Restart();
				_logger.Info(String.Format("Connection (Data) to amplifier {0} accepted.", AmplifierNumber));
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("_AcceptDataConnection - for amplifier {0} failed.", AmplifierNumber), ex);
				_data_client = null;
			}
			return false;
		}

		/// <summary>
		/// Close and release all objects
		/// </summary>
		public bool Close()
		{
			// Returns true if anything was actually open. Callers use this to log only when a real
			// close happened.
			bool result = false;
			try
			{
				result = CloseClients();

				if (_tcp_listener_telegram != null)
				{
					_tcp_listener_telegram.Stop();
					_tcp_listener_telegram = null;
					result = true;
				}

				if (_tcp_listener_data != null)
				{
					_tcp_listener_data.Stop();
					_tcp_listener_data = null;
					result = true;
				}

				_isTryConnectAlreadyConnectedLogged = false;
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("Close for amplifier {0} failed. Error: ", AmplifierNumber), ex);
			}

			return result;
		}

		/// <summary>
		/// Close both TcpClients
		/// </summary>
		public bool CloseClients()
		{
			// Each stream is disposed before its client, and every field is nulled, so a repeated
			// call is a no-op that returns false.
			bool result = false;
			if (_telegram_stream != null)
			{
				_telegram_stream.Dispose();
				_telegram_stream = null;
				result = true;
			}

			if (_telegram_client != null)
			{
				_telegram_client.Close();
				_telegram_client = null;
				result = true;
			}

			if (_data_stream != null)
			{
				_data_stream.Dispose();
				_data_stream = null;
				result = true;
			}

			if (_data_client != null)
			{
				_data_client.Close();
				_data_client = null;
				result = true;
			}
			return result;
		}
		#endregion

		#region Communication API
		/// <summary>
		/// Read a telegram packet from Telegram stream on specific amplifier. Subsequent calls will only read bytes from the stream until at least one packet is receive.
		/// </summary>
		/// <returns>The internal receive buffer. Use TELLERA_Telegram_buffer.PacketType to read the received packet type.</returns>
		public TELLERA_Telegram_buffer ReadTelegram()
		{
			try
			{
				if (_IsTelegramClientConnected())
				{
					if (_telegram_Buffer.ReadTelegram(_telegram_stream))
					{
						return _telegram_Buffer;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("ReadTelegram from amplifier {0} failed. Error: ", AmplifierNumber), ex);
				IsError = true;
			}
			return null;
		}

		/// <summary>
		/// Send a telegram packet to the remote computer
		/// </summary>
		/// <param name="packet">A buffer containing the packet to send.</param>
		/// <returns></returns>
		public bool SendTelegram(byte[] packet)
		{
			try
			{
				//Send packet
				_telegram_Buffer.SendTelegram(_telegram_stream, packet);
				Telegram packetType = (Telegram)packet[0];
				return true;
			}
			catch (SocketException ex)
			{
				_logger.Error(String.Format("SendTelegram for amplifier {0} failed.", AmplifierNumber) + String.Format(" SocketErrorCode={0}, Error: ", ex.ErrorCode), ex);
			}
			catch (IOException ex)
			{
				_logger.Error(String.Format("SendTelegram for amplifier {0} failed. Error: ", AmplifierNumber), ex);
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("SendTelegram to amplifier {0} failed. Error: ", AmplifierNumber), ex);
			}
			// Any failure falls through to here, so the next TryConnect closes and re-accepts both
			// links.
			IsError = true;
			return false;
		}

		/// <summary>
		/// Clear Data Tcp stream
		/// </summary>
		public void ClearDataStreamAndBuffer()
		{
			_logger.Debug(String.Format("ClearDataStreamAndBuffer for amplifier {0}.", AmplifierNumber));
			// Uses a longer wait argument (1000) than the one used on accept.
			_data_buffer.ClearDataBufferAndStream(_data_stream, 1000);
		}

		/// <summary>
		/// Read a data packet from remote computer
		/// </summary>
		/// <returns></returns>
		public TELLERA_Data_Packet_buffer ReadDataPacket()
		{
			try
			{
				if (_IsDataClientConnected())
				{
					if (_data_buffer.ReadDataPacket(_data_stream))
					{
						return _data_buffer;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("ReadDataPacket from amplifier {0} failed. Error: ", AmplifierNumber), ex);
				IsError = true;
			}
			return null; //Read failed.
		}

		/// <summary>
		/// Measures time since the last packet received on this link.
		/// </summary>
		public long TimeSinceLastDataPacket_ms { get { return _data_buffer.Time_since_rx_packet.ElapsedMilliseconds; } }
		public long TimeSinceLastTelegramPacket_ms { get { return _telegram_Buffer.Time_since_rx_packet.ElapsedMilliseconds; } }


		public void ResetTimeSinceLastDataPacket()
		{
			_data_buffer.Time_since_rx_packet.Restart();
		}


		#endregion //Communication API


	}
}
