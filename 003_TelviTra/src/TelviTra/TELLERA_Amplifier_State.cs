/*
 * Keeps the host's view of one amplifier, built from what arrives on its links. Telegram replies
 * overwrite the stored RecordState, StatusEx, startup and shutdown structs. Data packets go
 * through QueueData, which accepts only a block number above the last accepted one and passes the
 * battery reading to the trend and the low-battery event. The consumer reads with PeekData and
 * removes with DequeueData, so a packet stays queued until it is dequeued. ClearDataQueue resets
 * the order check and the data-error flag together. TELLERA_Helper holds the error classifications
 * and the big-endian conversions that the telegram structs use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SelraLor.Packets;

namespace TelviTra
{
	/// <summary>
	/// State of one amplifier: its last telegrams, its queue of received data packets and its
	/// battery, read from the data point headers.
	/// </summary>
	public class TELLERA_Amplifier_State
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(TELLERA_Amplifier_State));

		protected uint _amplifier_number;
		protected TELLERA_Callback_EnqueueEvent _enqueueEvent;
		protected Queue<TELLERA_Data> _dataQueue = new Queue<TELLERA_Data>();
		/// <summary>
		/// Null after construction and after ClearDataQueue, so the next block number is accepted
		/// whatever it is. After block 5, a block 5 or 4 is rejected.
		/// </summary>
		protected uint? _lastQueuedBlockNumber;
		/// <summary>
		/// Holds the previous low/not-low result, so the battery-low event fires only when the
		/// state changes from not low to low, not on every packet.
		/// </summary>
		protected bool _isBatteryLow;

		public TELLERA_DataPacketDescriptor DataPacketDescriptor { get; }
		public TELLERA_ConnectionState ConnectionState { get; set; }

		public RecordState RecordState { get; protected set; }
		public TELLERA_StatusEx StatusEx { get; protected set; }
		/// <summary>The status received during the current connect, before the state is Connected.</summary>
		public TELLERA_StatusEx PreliminaryStatusEx { get; protected set; }
		public TELLERA_Startup StartupState { get; protected set; }
		public TELLERA_ShutDown ShutdownState { get; protected set; }

		/// <summary>Set when a packet arrives out of block order; cleared with the queue.</summary>
		public bool IsDataError { get; protected set; }

		public double? BatteryVoltage { get; protected set; }
		/// <summary>Below this voltage a battery-low event is raised; 0 disables it.</summary>
		public double BatteryLowLevelEventVoltage { get; set; }
		public TELLERA_BatteryTrend BatteryVoltageTrend { get; } = new TELLERA_BatteryTrend();

		public TELLERA_Amplifier_State(uint amplifier_number, TELLERA_DataPacketType dataPacketType, TELLERA_Callback_EnqueueEvent enqueueEvent)
		{
			_amplifier_number = amplifier_number;
			_enqueueEvent = enqueueEvent;
			DataPacketDescriptor = new TELLERA_DataPacketDescriptor(dataPacketType);
		}

		public void Disposing()
		{
			ClearDataQueue();
		}

		/// <summary>
		/// A record state that has not been received has a default pkt_type, fails IsValid and
		/// reads as SS_STOPPED. The sampling state falls back to this value when no valid status is
		/// stored.
		/// </summary>
		public TELLERA_RecordState TELLERA_RecordState => RecordState.IsValid ? RecordState.record_state : TELLERA_RecordState.SS_STOPPED;
		public TELLERA_RecordState TELLERA_SamplingState => StatusEx.IsValid ? StatusEx.sampling_status : TELLERA_RecordState;

		public uint InternalStorage_KB => RecordState.sd_size_KB;
		public uint InternalStorageRemaining_KB => RecordState.sd_free_KB;

		/// <summary>channel_info 1 means 64 channels. Without a status there is nothing to compare.</summary>
		public bool ChannelInfoMatchesDataPacketType()
		{
			// For example, channel_info 0 with a 64-channel packet type compares false with true
			// and reports a mismatch.
			return !StatusEx.IsValid || (StatusEx.channel_info == 1) == (DataPacketDescriptor.NumberOfChannels == 64);
		}

		public void UpdateRecordState(ref RecordState state) { RecordState = state; }

		public void UpdateStatusEx(ref TELLERA_StatusEx statusEx)
		{
			// Both copies take the new status. ClearStartupState resets only the preliminary one,
			// so StatusEx keeps its last value through a reconnect.
			PreliminaryStatusEx = statusEx;
			StatusEx = statusEx;
		}

		public void UpdateStartupState(ref TELLERA_Startup startup)
		{
			_logger.Info($"Amp.{_amplifier_number} startup - fatal_error={startup.fatal_error}, record_state={startup.record_state}");
			StartupState = startup;
		}

		public void UpdateShutdownState(ref TELLERA_ShutDown shutdown) { ShutdownState = shutdown; }

		public void ClearShutdownState() { ShutdownState = new TELLERA_ShutDown(); }

		public void ClearStartupState()
		{
			StartupState = new TELLERA_Startup();
			PreliminaryStatusEx = new TELLERA_StatusEx();
		}

		public void ClearDataQueue()
		{
			_dataQueue.Clear();
			_lastQueuedBlockNumber = null;
			IsDataError = false;
		}

		public void QueueData(TELLERA_Data data)
		{
			// A rejected packet is neither queued nor used for the battery. IsDataError stays set
			// until ClearDataQueue.
			if (_lastQueuedBlockNumber.HasValue && data.BlockNumber <= _lastQueuedBlockNumber.Value)
			{
				_logger.Warn($"Amp.{_amplifier_number} - block {data.BlockNumber} after block {_lastQueuedBlockNumber.Value}.");
				IsDataError = true;
				return;
			}
			_lastQueuedBlockNumber = data.BlockNumber;
			_UpdateBattery(data);
			_dataQueue.Enqueue(data);
		}

		public TELLERA_Data PeekData() { return _dataQueue.Count > 0 ? _dataQueue.Peek() : null; }

		public void DequeueData()
		{
			if (_dataQueue.Count > 0)
				_dataQueue.Dequeue();
		}

		/// <summary>
		/// Even data points carry the battery as (volts - 2) * 100.
		/// </summary>
		protected void _UpdateBattery(TELLERA_Data data)
		{
			// When no header is even, including on an empty array, FirstOrDefault on this struct
			// gives a default header with a null number array, and the check below skips the
			// update.
			DataPoint_Header header = data.Headers.FirstOrDefault(h => h.GetDataPointNumber() % 2 == 0);
			if (header.data_point_number_array == null)
				return;

			// For example, batt_pleth 170 gives 2.0 + 1.70 = 3.70 V.
			double voltage = 2.0 + header.batt_pleth / 100.0;
			BatteryVoltage = voltage;
			BatteryVoltageTrend.Add(voltage);

			// With a threshold of 3.5 V, readings of 3.6, 3.4 and 3.3 raise one event, at 3.4.
			bool isLow = BatteryLowLevelEventVoltage > 0 && voltage < BatteryLowLevelEventVoltage;
			if (isLow && !_isBatteryLow)
			{
				_enqueueEvent?.Invoke(_amplifier_number, EventTypeEnum.STRATUS_EVENT_BATTERY_LOW);
			}
			_isBatteryLow = isLow;
		}
	}

	/// <summary>
	/// Battery trend over the last minutes of voltages.
	/// </summary>
	public class TELLERA_BatteryTrend
	{
		protected static readonly TimeSpan _window = TimeSpan.FromMinutes(5);
		protected static readonly TimeSpan _minSpan = TimeSpan.FromMinutes(1);
		protected const double _threshold_V = 0.02;
		protected Queue<Tuple<DateTime, double>> _values = new Queue<Tuple<DateTime, double>>();

		public void Add(double voltage)
		{
			DateTime now = DateTime.UtcNow;
			// One value per 10 s is plenty for a trend.
			if (_values.Count > 0 && now - _values.Last().Item1 < TimeSpan.FromSeconds(10))
				return;
			_values.Enqueue(Tuple.Create(now, voltage));
			// The value just added has age zero, so it always survives and Peek never runs on an
			// empty queue.
			while (now - _values.Peek().Item1 > _window)
				_values.Dequeue();
		}

		public BatteryTrend GetTrend()
		{
			// The trend needs at least two values that span a minute. For example, a first value
			// of 3.90 V and a last of 3.85 V give a diff of -0.05, below -0.02, so the trend is
			// Down.
			if (_values.Count < 2 || _values.Last().Item1 - _values.Peek().Item1 < _minSpan)
				return BatteryTrend.Unknown;
			double diff = _values.Last().Item2 - _values.Peek().Item2;
			if (diff > _threshold_V)
				return BatteryTrend.Up;
			if (diff < -_threshold_V)
				return BatteryTrend.Down;
			return BatteryTrend.Steady;
		}
	}

	public static class TELLERA_Helper
	{
		public static bool IsSDcardError(TELLERA_StatusError error)
		{
			return error == TELLERA_StatusError.FATAL_ERROR_SD_NOT_INSERTED
				|| error == TELLERA_StatusError.FATAL_ERROR_SD_INIT
				|| error == TELLERA_StatusError.FATAL_ERROR_SD_CORRUPTED
				|| error == TELLERA_StatusError.FATAL_ERROR_SD_READ
				|| error == TELLERA_StatusError.FATAL_ERROR_SD_WRITE
				|| error == TELLERA_StatusError.FATAL_ERROR_MOUNT_FS;
		}

		/// <summary>Negative record states are error stops.</summary>
		public static bool IsRecordStateError(TELLERA_RecordState state) { return state < 0; }

		/// <summary>Errors a restart of the recording recovers from: lost data or a data flow that never started.</summary>
		public static bool IsRestartRequiredError(TELLERA_StatusError error)
		{
			return error == TELLERA_StatusError.FATAL_ERROR_BUFFER_OVERFLOW
				|| error == TELLERA_StatusError.FATAL_ERROR_SD_READ
				|| error == TELLERA_StatusError.FATAL_ERROR_SD_WRITE
				|| error == TELLERA_StatusError.FATAL_ERROR_TEL_CONTINUE_SAMPLING_NOT_STARTED;
		}

		public static uint GetUInt32(byte[] bigEndian)
		{
			// Reads the first four bytes most significant first: {0, 0, 1, 2} gives 258, and a
			// null array gives 0.
			return bigEndian == null ? 0 : (uint)(bigEndian[0] << 24 | bigEndian[1] << 16 | bigEndian[2] << 8 | bigEndian[3]);
		}

		public static byte[] GetBytes(uint value)
		{
			// Inverse of GetUInt32: 258 becomes {0, 0, 1, 2}.
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}
	}
}
