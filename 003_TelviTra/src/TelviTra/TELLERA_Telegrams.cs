/*
 * Defines the packed byte layouts of the telegrams exchanged with an amplifier: the replies, the
 * data packet headers and the commands the host sends. Each reply struct decides IsValid only by
 * comparing its leading type code with the code it expects. Each command gets its code through a
 * MakeNew factory. Fixed arrays are declared with SizeConst so that the marshaller moves exactly
 * that many bytes. The MakeNew methods allocate those arrays at their full length. Data point and
 * block numbers travel as big-endian byte arrays converted through TELLERA_Helper. The plain
 * UInt16 and UInt32 fields marshal in the platform's byte order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SelraLor.Tools;

namespace TelviTra
{
	// TELLERA telegrams as they travel on the telegram port: the first byte is the Telegram code,
	// the rest is packed (Pack = 1). The sizes of the replies match _Get_RX_Telegram_ExpectedLength.

	/// <summary>Header of one data point: sensor/status bytes and a big-endian data point number.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DataPoint_Header
	{
		public sbyte position_sensor;
		/// <summary>Bit 0 is the patient button.</summary>
		public byte bit_array;
		/// <summary>Battery on even data points, pleth (0-127 %) on odd ones.</summary>
		public byte batt_pleth;
		public byte header_buffer;
		/// <summary>
		/// SetDataPointNumber always supplies exactly the four bytes that this SizeConst declares.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] data_point_number_array;

		/// <summary>
		/// Number 1 is stored as {0, 0, 0, 1}. An unset, null array reads as 0.
		/// </summary>
		public uint GetDataPointNumber() { return TELLERA_Helper.GetUInt32(data_point_number_array); }
		public void SetDataPointNumber(uint number) { data_point_number_array = TELLERA_Helper.GetBytes(number); }
	}

	/// <summary>Header of a data packet: the big-endian block number (two per packet).</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_DataHeader
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] block_number_array;

		public uint GetBlockNumber() { return TELLERA_Helper.GetUInt32(block_number_array); }
		public void SetBlockNumber(uint number) { block_number_array = TELLERA_Helper.GetBytes(number); }
	}

	/// <summary>TEL_A_GET_RECORD_STATE, 79 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct RecordState
	{
		public Telegram pkt_type;
		public UInt32 patient_id;
		public UInt32 sampling_rate;
		public UInt32 len_in_blocks;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
		public byte[] start_time;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
		public byte[] end_time;
		public TELLERA_RecordState record_state;
		public TELLERA_RecordState sub_record_state;
		public byte SN_01;
		public byte SN_02;
		public byte SN_03;
		public byte SN_04;
		public UInt32 SD_Transfer_retry_Error_count;
		public UInt32 SD_Write_Error_count;
		public UInt32 SD_READ_Error_count;
		public UInt32 BUFFER_Overflow_Error_count;
		public UInt32 sd_size_KB;
		public UInt32 sd_free_KB;

		/// <summary>
		/// A zeroed or differently typed struct fails this check, which is how callers tell that no
		/// record state has been received.
		/// </summary>
		public bool IsValid => pkt_type == Telegram.TEL_A_GET_RECORD_STATE;

		public static RecordState MakeNew()
		{
			// Both time arrays are allocated at their declared 18 bytes, zero-filled.
			return new RecordState() { pkt_type = Telegram.TEL_A_GET_RECORD_STATE, start_time = new byte[18], end_time = new byte[18] };
		}
	}

	/// <summary>TEL_A_GET_STATUS_EX, 52 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_StatusEx
	{
		public Telegram pkt_type;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
		public byte[] firmware_version;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
		public byte[] wlan_version;
		public byte SN_01;
		public byte SN_02;
		public byte SN_03;
		public byte SN_04;
		/// <summary>1 for 64 channels, 0 for 32.</summary>
		public byte channel_info;
		public TELLERA_StatusError fatal_error;
		public TELLERA_RecordState sampling_status;
		public byte cnt_of_records;

		public bool IsValid => pkt_type == Telegram.TEL_A_GET_STATUS_EX;

		public static TELLERA_StatusEx MakeNew()
		{
			return new TELLERA_StatusEx() { pkt_type = Telegram.TEL_A_GET_STATUS_EX, firmware_version = new byte[22], wlan_version = new byte[21] };
		}

		public string GetFirwareVersion() { return firmware_version == null ? null : StringHelper.GetString(firmware_version); }
		public string GetSerialNumber() { return Encoding.ASCII.GetString(new[] { SN_01, SN_02, SN_03, SN_04 }); }
		/// <summary>
		/// Packs the four serial bytes most significant first: bytes 0x41, 0x42, 0x43, 0x44 give
		/// 0x41424344. GetSerialNumber returns the same bytes as ASCII text.
		/// </summary>
		public UInt32 GetSerialNumberValue() { return (UInt32)(SN_01 << 24 | SN_02 << 16 | SN_03 << 8 | SN_04); }
	}

	/// <summary>TEL_A_STARTUP, 6 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_Startup
	{
		public Telegram pkt_type;
		public TELLERA_StatusError fatal_error;
		public TELLERA_RecordState record_state;
		public UInt16 cnt_of_records;
		public byte reserved;

		public bool IsValid => pkt_type == Telegram.TEL_A_STARTUP;
	}

	/// <summary>TEL_A_SHUTDOWN, 5 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_ShutDown
	{
		public Telegram pkt_type;
		public TELLERA_StatusError fatal_error;
		public TELLERA_RecordState record_state;
		public UInt16 reserved;

		public bool IsValid => pkt_type == Telegram.TEL_A_SHUTDOWN;

		public override string ToString() { return $"fatal_error={fatal_error}, record_state={record_state}"; }
	}

	/// <summary>TEL_A_CONTINUE_DATA_TRANSFERE, 2 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_ContinueDataTransferStatus
	{
		public Telegram pkt_type;
		public byte status;

		public override string ToString() { return $"status={status}"; }
	}

	/// <summary>Serial numbers of the connected amplifiers, saved to file while an exam records.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_SerialNumbers
	{
		/// <summary>
		/// serial_numbers always has this many slots. Only the first NumberOfAmplifiers of them are
		/// compared, printed or checked for zero.
		/// </summary>
		public const int MaxAmplifiers = 8;
		public byte NumberOfAmplifiers;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxAmplifiers)]
		public UInt32[] serial_numbers;

		public static TELLERA_SerialNumbers MakeNew() { return new TELLERA_SerialNumbers() { serial_numbers = new UInt32[MaxAmplifiers] }; }

		/// <summary>
		/// amplifier_number is a 0-based index into serial_numbers, so a value of 8 or more throws.
		/// </summary>
		public void SetSerialNumber(byte amplifier_number, ref TELLERA_StatusEx statusEx) { serial_numbers[amplifier_number] = statusEx.GetSerialNumberValue(); }

		/// <summary>
		/// A slot that SetSerialNumber has never filled stays 0, so this reports that the set is
		/// incomplete.
		/// </summary>
		public bool IsAnySerialNumberZero() { return serial_numbers.Take(NumberOfAmplifiers).Any(sn => sn == 0); }

		/// <summary>Returns a CompareSerial value: 0 when equal.</summary>
		public int Compare(ref TELLERA_SerialNumbers other)
		{
			// The counts are checked before any serial: 2 amplifiers against 3 returns
			// NumberOfAmplifiers even if the first two serials agree.
			if (NumberOfAmplifiers != other.NumberOfAmplifiers)
				return (int)CompareSerial.NumberOfAmplifiers;
			for (int i = 0; i < NumberOfAmplifiers; i++)
			{
				if (serial_numbers[i] != other.serial_numbers[i])
					return (int)CompareSerial.SerialNumberMisMatch;
			}
			return (int)CompareSerial.NoError;
		}

		/// <summary>
		/// A null array prints as an empty string. Each serial prints as eight hex digits, so 258
		/// becomes 00000102.
		/// </summary>
		public override string ToString() { return string.Join(", ", (serial_numbers ?? new UInt32[0]).Take(NumberOfAmplifiers).Select(sn => sn.ToString("X8"))); }
	}

	// Commands to the amplifier.

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct GetRecordState
	{
		public Telegram pkt_type;
		public static GetRecordState MakeNew() { return new GetRecordState() { pkt_type = Telegram.TEL_P_GET_RECORD_STATE }; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct GetStatusEx
	{
		public Telegram pkt_type;
		public byte option;
		public static GetStatusEx MakeNew(byte option) { return new GetStatusEx() { pkt_type = Telegram.TEL_P_GET_STATUS_EX, option = option }; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_Ping
	{
		public Telegram pkt_type;
		public static TELLERA_Ping MakeNew() { return new TELLERA_Ping() { pkt_type = Telegram.TEL_P_DUMMY }; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SetMasterSlave
	{
		public Telegram pkt_type;
		/// <summary>
		/// This struct carries the sampling rate as 16 bits, while RecordState reports it in a
		/// 32-bit field.
		/// </summary>
		public UInt16 sampling_rate;
		public UInt32 patient_id;
		/// <summary>1-based index of the amplifier; 1 is the master.</summary>
		public byte amplifier_index;
		public static SetMasterSlave MakeNew(ushort sampling_rate, uint patient_id, byte amplifier_index)
		{
			return new SetMasterSlave() { pkt_type = Telegram.TEL_P_MASTER_SLAVE, sampling_rate = sampling_rate, patient_id = patient_id, amplifier_index = amplifier_index };
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_SetCH22Mode
	{
		public Telegram pkt_type;
		/// <summary>0 analog, 1 DC.</summary>
		public byte mode;
		public static TELLERA_SetCH22Mode MakeNew(byte mode) { return new TELLERA_SetCH22Mode() { pkt_type = Telegram.TEL_P_CH22_TO_DC, mode = mode }; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct StartSampling
	{
		public Telegram pkt_type;
		public UInt16 sampling_rate;
		public UInt32 patient_id;
		public static StartSampling MakeNew(ushort sampling_rate, uint patient_id)
		{
			return new StartSampling() { pkt_type = Telegram.TEL_P_START_SAMPLING, sampling_rate = sampling_rate, patient_id = patient_id };
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct StopSampling
	{
		public Telegram pkt_type;
		public static StopSampling MakeNew() { return new StopSampling() { pkt_type = Telegram.TEL_P_STOP_SAMPLING }; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_ClearRecordState
	{
		public Telegram pkt_type;
		public static TELLERA_ClearRecordState MakeNew() { return new TELLERA_ClearRecordState() { pkt_type = Telegram.TEL_P_CLEAR_RECORD_STATE }; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_ContinueDataTransfer
	{
		public Telegram pkt_type;
		/// <summary>
		/// Unlike the header block numbers, this field is a plain UInt32, so it is not converted
		/// with TELLERA_Helper.GetBytes.
		/// </summary>
		public UInt32 block_number;
		public static TELLERA_ContinueDataTransfer MakeNew(uint block_number)
		{
			return new TELLERA_ContinueDataTransfer() { pkt_type = Telegram.TEL_P_CONTINUE_DATA_TRANSFERE, block_number = block_number };
		}
	}

	/// <summary>Same layout as TELLERA_ContinueDataTransfer (it is sent as one); the block number is unused.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_InterruptDataTransfer
	{
		public Telegram pkt_type;
		public UInt32 block_number;
		public static TELLERA_InterruptDataTransfer MakeNew() { return new TELLERA_InterruptDataTransfer() { pkt_type = Telegram.TEL_P_INTERRUPT_DATA_TRANSFERE }; }
	}

	/// <summary>The time travels as 18 ASCII characters, "yyyy-MM-ddHH:mm:ss", as in RecordState.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_SetTime
	{
		public Telegram pkt_type;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
		public byte[] time;
		public static TELLERA_SetTime MakeNew(DateTime dateTime)
		{
			// The format has no separator between date and time, so a four-digit year gives
			// exactly the 18 characters that SizeConst declares.
			return new TELLERA_SetTime() { pkt_type = Telegram.TEL_P_SET_TIME, time = Encoding.ASCII.GetBytes(dateTime.ToString("yyyy-MM-ddHH:mm:ss")) };
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct StartImpCal
	{
		public Telegram pkt_type;
		/// <summary>Tens of microvolts; 0 switches the signal off.</summary>
		public byte amplitude;
		public ImpMode mode;
		public byte frequency;
		public static StartImpCal MakeNew(byte amplitude, ImpMode mode, byte frequency)
		{
			return new StartImpCal() { pkt_type = Telegram.TEL_P_IMP, amplitude = amplitude, mode = mode, frequency = frequency };
		}
	}
}
