using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace TelviTra
{
	/// <summary>
	/// Receive buffer of one amplifier's telegram link. Telegrams are framed by the caller, which
	/// knows their lengths: it reads PacketType at the front, then pops that many bytes.
	/// </summary>
	public class TELLERA_Telegram_buffer
	{
		public uint AmplifierNumber { get; }
		public byte[] Buffer { get; }
		public int PktLen { get; protected set; }
		public Stopwatch Time_since_rx_packet { get; } = Stopwatch.StartNew();

		public TELLERA_Telegram_buffer(uint amplifier_number, int buffer_size)
		{
			AmplifierNumber = amplifier_number;
			Buffer = new byte[buffer_size];
		}

		public Telegram PacketType => PktLen > 0 ? (Telegram)Buffer[0] : Telegram.Unknown;

		public void ClearBuffer()
		{
			PktLen = 0;
		}

		public void PopBytes(int count)
		{
			count = Math.Min(count, PktLen);
			Array.Copy(Buffer, count, Buffer, 0, PktLen - count);
			PktLen -= count;
		}

		/// <summary>
		/// Appends what the stream has available, without blocking. True when the buffer holds data.
		/// </summary>
		public bool ReadTelegram(NetworkStream stream)
		{
			if (stream.DataAvailable && PktLen < Buffer.Length)
			{
				int read = stream.Read(Buffer, PktLen, Buffer.Length - PktLen);
				if (read <= 0)
				{
					throw new IOException("Telegram link closed by the amplifier.");
				}
				PktLen += read;
				Time_since_rx_packet.Restart();
			}
			return PktLen > 0;
		}

		public void SendTelegram(NetworkStream stream, byte[] packet)
		{
			if (stream == null)
			{
				throw new IOException("Telegram link not connected.");
			}
			stream.Write(packet, 0, packet.Length);
			stream.Flush();
		}
	}

	/// <summary>
	/// Receive buffer of one amplifier's data link. Data packets have a fixed size; a packet is
	/// complete when the buffer is full.
	/// </summary>
	public class TELLERA_Data_Packet_buffer
	{
		public uint AmplifierNumber { get; }
		public byte[] Buffer { get; }
		public Stopwatch Time_since_rx_packet { get; } = Stopwatch.StartNew();
		protected int _fill;

		public TELLERA_Data_Packet_buffer(uint amplifier_number, ushort data_pkt_size)
		{
			AmplifierNumber = amplifier_number;
			Buffer = new byte[data_pkt_size];
		}

		/// <summary>
		/// Reads what is available towards the next packet, without blocking. True when a whole
		/// packet is in Buffer; the next call starts a new one.
		/// </summary>
		public bool ReadDataPacket(NetworkStream stream)
		{
			if (_fill == Buffer.Length)
			{
				_fill = 0;
			}
			while (_fill < Buffer.Length && stream.DataAvailable)
			{
				int read = stream.Read(Buffer, _fill, Buffer.Length - _fill);
				if (read <= 0)
				{
					throw new IOException("Data link closed by the amplifier.");
				}
				_fill += read;
			}
			if (_fill == Buffer.Length)
			{
				Time_since_rx_packet.Restart();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drops the partial packet and discards what arrives on the stream for wait_ms.
		/// </summary>
		public void ClearDataBufferAndStream(NetworkStream stream, int wait_ms)
		{
			_fill = 0;
			if (stream == null)
			{
				return;
			}
			byte[] discard = new byte[4096];
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < wait_ms)
			{
				if (stream.DataAvailable)
				{
					stream.Read(discard, 0, discard.Length);
				}
				else
				{
					System.Threading.Thread.Sleep(10);
				}
			}
		}
	}

	/// <summary>
	/// Tracks one expected reply telegram from every amplifier, with a timeout.
	/// </summary>
	public class TELLERA_ReplyHelper
	{
		protected int[] _replies_outstanding;
		protected Stopwatch _timer = new Stopwatch();
		protected long _timeout_ms;

		public Telegram ExpectedReply { get; protected set; } = Telegram.Unknown;
		public bool IsWaitingForReplies { get; protected set; }

		public TELLERA_ReplyHelper(uint number_of_amplifiers)
		{
			_replies_outstanding = new int[number_of_amplifiers];
		}

		/// <summary>
		/// With Telegram.Unknown no reply counts, so the wait only ends by timeout.
		/// </summary>
		public void SetWaitForReplies(Telegram expected_reply, long timeout_ms)
		{
			ExpectedReply = expected_reply;
			_timeout_ms = timeout_ms;
			for (int i = 0; i < _replies_outstanding.Length; i++)
			{
				_replies_outstanding[i] = 1;
			}
			IsWaitingForReplies = true;
			_timer.Restart();
		}

		public void DecrementRepliesCounter(uint amplifier_number, Telegram telegram)
		{
			if (IsWaitingForReplies && telegram == ExpectedReply && telegram != Telegram.Unknown && _replies_outstanding[amplifier_number] > 0)
			{
				_replies_outstanding[amplifier_number]--;
			}
		}

		public bool HasAllReplies()
		{
			return IsWaitingForReplies && ExpectedReply != Telegram.Unknown && _replies_outstanding.All(n => n <= 0);
		}

		/// <summary>
		/// True once the timeout has passed, and whenever nothing is being waited for.
		/// </summary>
		public bool IsTimeout => !IsWaitingForReplies || _timer.ElapsedMilliseconds >= _timeout_ms;

		public void Reset()
		{
			IsWaitingForReplies = false;
			ExpectedReply = Telegram.Unknown;
			_timer.Reset();
			for (int i = 0; i < _replies_outstanding.Length; i++)
			{
				_replies_outstanding[i] = 0;
			}
		}

		public string GetLogMessage()
		{
			var missing = Enumerable.Range(0, _replies_outstanding.Length).Where(i => _replies_outstanding[i] > 0);
			return $"Expected reply {ExpectedReply}, waited {_timer.ElapsedMilliseconds} ms, missing from amplifier(s): [{string.Join(", ", missing)}]";
		}
	}
}
