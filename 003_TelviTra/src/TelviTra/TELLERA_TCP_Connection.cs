using System;
using System.Linq;
using System.Diagnostics;
using SelraLor.Utils;

namespace TelviTra
{
	/// <summary>
	/// Fans out to a fixed array of amplifier clients, indexed 0..n-1. Amplifier i listens on
	/// data_port + 2i and data_port + 2i + 1; for example, with base 4000 and two amplifiers the
	/// ports are 4000/4001 and 4002/4003.
	/// </summary>
	public class TELLERA_TCP_Connection
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_TCP_Connection));
		protected uint _number_of_amplifiers;
		protected TELLERA_TCP_Client[] _TELLERA_Clients;
		public TELLERA_ReplyHelper ReplyHelper;

		public TELLERA_TCP_Connection(uint data_port, uint number_of_amplifiers, ushort data_pkt_size)
		{
			_number_of_amplifiers = number_of_amplifiers;
			_TELLERA_Clients = new TELLERA_TCP_Client[_number_of_amplifiers];

			for (uint i = 0; i < _number_of_amplifiers; i++)
			{
				uint port = data_port + i * 2;
				_TELLERA_Clients[i] = new TELLERA_TCP_Client(i, port, data_pkt_size);
			}
			ReplyHelper = new TELLERA_ReplyHelper(_number_of_amplifiers);

		}

		public bool IsClientsConnected()
		{
			try
			{
				uint connected_clients = 0;

				for (uint i = 0; i < _number_of_amplifiers; i++)
				{
					if (_TELLERA_Clients[i].IsConnected())
					{
						connected_clients++;
					}
				}

				// All-or-nothing: one missing amplifier makes the whole set count as disconnected.
				return connected_clients == _number_of_amplifiers;
			}
			catch (Exception ex)
			{
				_logger.Error("IsClientsConnected failed. Error: ", ex);
			}
			return false;
		}

		/// <summary>
		/// Try to obtain all the necessary network sockets for all amplifiers
		/// </summary>
		/// <returns></returns>
		public bool Connect(long timeout_mS)
		{
			bool result = false;
			try
			{
				uint connected_clients = 0;
				Stopwatch sw = Stopwatch.StartNew();

				// The count is rebuilt each pass because a client can drop while others connect.
				// The 50 ms sleep keeps the polling from spinning. A timeout of zero or less never
				// polls and fails at once.
				while (connected_clients < _number_of_amplifiers && sw.ElapsedMilliseconds < timeout_mS)
				{
					connected_clients = 0;
					for (uint i = 0; i < _number_of_amplifiers; i++)
					{
						if (_TELLERA_Clients[i].TryConnect())
						{
							connected_clients++;
						}
					}
					System.Threading.Thread.Sleep(50);
				}

				// Verify that all clients are connected
				if (connected_clients == _number_of_amplifiers)
				{
					result = true;
					_logger.Info("AcceptTcpClient(s) - TELLERA Amplifier(s) connected.");
				}
				else
				{
					// A partial connect is not rolled back here. Listeners and accepted clients
					// stay open for the next attempt or for Close.
					if (connected_clients > 0)
					{
						_logger.Warn("Connected amplifiers count not equal to number of amplifiers. Count=" + connected_clients + " - ABORT connect");
					}
					return false;
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Connect failed. Error: ", ex);
			}

			return result;
		}

		/// <summary>
		/// Close and release all objects
		/// </summary>
		public void Close()
		{
			try
			{
				bool reported = false;
				for (uint i = 0; i < _number_of_amplifiers; i++)
				{
					reported |= _TELLERA_Clients[i].Close();
				}

				if (reported)
				{
					_logger.Info("Connections to amplifier(s) closed.");
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Close failed. Error: ", ex);
			}
		}

		/// <summary>
		/// Read a telegram packet is avaliable
		/// </summary>
		/// <returns></returns>
		public TELLERA_Telegram_buffer ReadTelegram(uint amplifier_number)
		{
			try
			{
				TELLERA_Telegram_buffer packet = _TELLERA_Clients[amplifier_number].ReadTelegram();
				if (packet != null)
				{
					Telegram telegram = packet.PacketType;
					// Each received telegram decrements the reply count for its type, so replies
					// are counted only when read through this method.
					ReplyHelper.DecrementRepliesCounter(amplifier_number, telegram);
					return packet;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("ReadTelegram from amplifier {0} failed. Error: ", amplifier_number), ex);
			}

			return null;
		}

		/// <summary>
		/// Send a telegram packet to the specific remote amplifier
		/// </summary>
		/// <param name="amplifier_number"></param>
		/// <param name="packet"></param>
		public void SendTelegram(uint amplifier_number, byte[] packet)
		{
			try
			{
				_TELLERA_Clients[amplifier_number].SendTelegram(packet);
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("SendTelegram to amplifier {0} failed. Error: ", amplifier_number), ex);
			}
		}

		/// <summary>
		/// Send a telegram packet to all amplifiers, and set up waiting for all of them to reply with the expected reply.
		/// </summary>
		/// <param name="packet"></param>
		/// <param name="timeout_mS"></param>
		/// <param name="expected_reply"></param>
		public void SendTelegramToAllAmplifiers(byte[] packet, long timeout_mS, Telegram expected_reply)
		{
			// Send failures are logged per amplifier and not reported back. The reply wait is
			// still armed for all amplifiers, so a failed send surfaces as a reply timeout.
			for (uint i = 0; i < _number_of_amplifiers; i++)
			{
				SendTelegram(i, packet);
			}
			ReplyHelper.SetWaitForReplies(expected_reply, timeout_mS);
		}

		/// <summary>
		/// Clear input data streams & buffers
		/// </summary>
		public void ClearDataStreamAndBuffers()
		{
			for (uint i = 0; i < _number_of_amplifiers; i++)
			{
				_TELLERA_Clients[i].ClearDataStreamAndBuffer();
			}
		}

		public TELLERA_Data_Packet_buffer ReadDataPacket(uint amplifier_number)
		{
			try
			{
				return _TELLERA_Clients[amplifier_number].ReadDataPacket();
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("ReadDataPacket from amp.{0} failed. Error: ", amplifier_number), ex);
			}
			return null;
		}

		// Return the time since last reading a data-packet from any amplifier
		public long TimeSinceLastDataPacket_ms()
		{
			long time = 0;
			for (int i = 0; i < _number_of_amplifiers; i++)
			{
				time = Math.Max(time, _TELLERA_Clients[i].TimeSinceLastDataPacket_ms);
			}
			return time;
		}

		public void ResetTimeSinceLastDataPacket()
		{
			for (int i = 0; i < _number_of_amplifiers; i++)
			{
				_TELLERA_Clients[i].ResetTimeSinceLastDataPacket();
			}
		}

		// Return the time since last reading a telegram-packet from any amplifier
		public long TimeSinceLastTelegramPacket_mS()
		{
			long time = 0;
			for (int i = 0; i < _number_of_amplifiers; i++)
			{
				time = Math.Max(time, _TELLERA_Clients[i].TimeSinceLastTelegramPacket_ms);
			}
			return time;
		}


		// Reply Helper
		public bool IsReplyTimeout { get { return ReplyHelper.IsWaitingForReplies && ReplyHelper.IsTimeout; } }
		public Telegram ExpectedReply { get { return ReplyHelper.ExpectedReply; } }
		public bool IsWaitingForReplies { get { return ReplyHelper.IsWaitingForReplies; } }

		public void ResetIsWaitingForReplies()
		{
			ReplyHelper.Reset();
		}



	}
}
