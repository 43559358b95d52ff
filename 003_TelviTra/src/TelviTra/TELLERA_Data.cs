/*
 * Brings the four fixed-layout data packet structs into one common form. The descriptor derives
 * packet size, samples per packet, channel count and sample width from the packet type. Each
 * MakeNew overload splits a packet into its data point headers and one sample array per data
 * point. TELLERA_MultiData lines up the packets of all amplifiers for one block, so that a single
 * channel index can run across them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SelraLor.Packets;

namespace TelviTra
{
	/// <summary>
	/// Size and sample format of the data packets of one TELLERA_DataPacketType.
	/// </summary>
	public class TELLERA_DataPacketDescriptor
	{
		public TELLERA_DataPacketType Type { get; }
		public ushort DataPacketSize { get; }
		public int NumberOfSamplesPerDataPacket { get; }
		public int NumberOfChannels { get; }
		public int BytesData { get; }
		public bool Is16bit => BytesData == 2;
		public int PhysicalMin { get; }
		public int PhysicalMax { get; }
		public long DigitalMin { get; }
		public long DigitalMax { get; }
		public DataInterpretationEnum DataInterpretation => DataInterpretationEnum.Integer;

		public TELLERA_DataPacketDescriptor(TELLERA_DataPacketType type)
		{
			Type = type;
			switch (type)
			{
				case TELLERA_DataPacketType.D64ch_32bit:
					// The size is the marshalled size of the packet struct, so it follows any
					// change to that struct's fields.
					DataPacketSize = (ushort)Marshal.SizeOf<TELLERA_Data_64ch_32bit>();
					NumberOfSamplesPerDataPacket = 3;
					NumberOfChannels = 64;
					break;
				case TELLERA_DataPacketType.D32ch_32bit:
					DataPacketSize = (ushort)Marshal.SizeOf<TELLERA_Data_32ch_32bit>();
					NumberOfSamplesPerDataPacket = 7;
					NumberOfChannels = 32;
					break;
				case TELLERA_DataPacketType.D64ch_16bit:
					DataPacketSize = (ushort)Marshal.SizeOf<TELLERA_Data_64ch_16bit>();
					NumberOfSamplesPerDataPacket = 7;
					NumberOfChannels = 64;
					break;
				// Any type not listed above, including an undefined value, is taken as 32 channels
				// of 16-bit samples, 14 per packet.
				default:
					DataPacketSize = (ushort)Marshal.SizeOf<TELLERA_Data_32ch_16bit>();
					NumberOfSamplesPerDataPacket = 14;
					NumberOfChannels = 32;
					break;
			}
			// Only the two 32-bit types use 4 bytes, which also makes Is16bit false for them.
			BytesData = (type == TELLERA_DataPacketType.D64ch_32bit || type == TELLERA_DataPacketType.D32ch_32bit) ? 4 : 2;
			// Ranges as the TELLERA_64 mock configuration: 32-bit full scale is +-107374 uV; the
			// 16-bit samples are 0.1 uV per count.
			PhysicalMax = Is16bit ? 3277 : 107374;
			// The range is symmetric: for example, 16-bit samples span -3277 to 3277.
			PhysicalMin = -PhysicalMax;
			DigitalMin = Is16bit ? short.MinValue : int.MinValue;
			DigitalMax = Is16bit ? short.MaxValue : int.MaxValue;
		}
	}

	/// <summary>
	/// One received data packet of one amplifier, in a common form for all packet types.
	/// </summary>
	public class TELLERA_Data
	{
		public uint AmplifierNumber { get; protected set; }
		public uint BlockNumber { get; protected set; }
		public DataPoint_Header[] Headers { get; protected set; }
		/// <summary>Samples by data point, then channel. 16-bit samples are kept as stored (unsigned with offset).</summary>
		public int[][] Samples { get; protected set; }

		/// <summary>
		/// Each header stands for one data point, so this counts time points, not channel values.
		/// </summary>
		public int NumberOfSamples => Headers.Length;
		public uint FirstSampleCounter => Headers[0].GetDataPointNumber();
		public uint LastSampleCounter => Headers[Headers.Length - 1].GetDataPointNumber();

		protected static TELLERA_Data _Make(uint amplifier_number, TELLERA_DataHeader header, DataPoint_Header[] headers, int[][] samples)
		{
			return new TELLERA_Data() { AmplifierNumber = amplifier_number, BlockNumber = header.GetBlockNumber(), Headers = headers, Samples = samples };
		}

		public static TELLERA_Data MakeNew(uint amplifier_number, TELLERA_Data_64ch_32bit packet)
		{
			return _Make(amplifier_number, packet.header, packet.data_point.Select(dp => dp.dp_header).ToArray(), packet.data_point.Select(dp => dp.data).ToArray());
		}

		public static TELLERA_Data MakeNew(uint amplifier_number, TELLERA_Data_32ch_32bit packet)
		{
			return _Make(amplifier_number, packet.header, packet.data_point.Select(dp => dp.dp_header).ToArray(), packet.data_point.Select(dp => dp.data).ToArray());
		}

		public static TELLERA_Data MakeNew(uint amplifier_number, TELLERA_Data_64ch_16bit packet)
		{
			// Each short is read as ushort before it widens, so -1 is stored as 65535. This keeps
			// the 16-bit samples in their unsigned stored form.
			return _Make(amplifier_number, packet.header, packet.data_point.Select(dp => dp.dp_header).ToArray(), packet.data_point.Select(dp => dp.data.Select(s => (int)(ushort)s).ToArray()).ToArray());
		}

		public static TELLERA_Data MakeNew(uint amplifier_number, TELLERA_Data_32ch_16bit packet)
		{
			return _Make(amplifier_number, packet.header, packet.data_point.Select(dp => dp.dp_header).ToArray(), packet.data_point.Select(dp => dp.data.Select(s => (int)(ushort)s).ToArray()).ToArray());
		}
	}

	/// <summary>
	/// The packets with the same block number from all amplifiers. Channel numbers run on across
	/// the amplifiers: amplifier 1 starts after the channels of amplifier 0.
	/// </summary>
	public class TELLERA_MultiData
	{
		protected List<TELLERA_Data> _datas;

		public TELLERA_MultiData(List<TELLERA_Data> datas)
		{
			_datas = datas;
		}

		/// <summary>
		/// These read amplifier 0's packet only, taking the other packets to share its block and
		/// counters. An empty list throws here.
		/// </summary>
		public uint BlockNumber => _datas[0].BlockNumber;
		public uint FirstSampleCounter => _datas[0].FirstSampleCounter;
		public uint LastSampleCounter => _datas[0].LastSampleCounter;
		public int NumberOfSamples => _datas[0].NumberOfSamples;

		public DataPoint_Header GetDataPoint_Header(int amplifier_number, int data_point)
		{
			return _datas[amplifier_number].Headers[data_point];
		}

		protected int _GetSample(int data_point, int channel)
		{
			// With 32 channels each, channel 40 maps to amplifier 1 (40 / 32), channel 8 (40 %
			// 32). This relies on every amplifier having amplifier 0's channel count.
			int channels_per_amplifier = _datas[0].Samples[data_point].Length;
			return _datas[channel / channels_per_amplifier].Samples[data_point][channel % channels_per_amplifier];
		}

		/// <summary>
		/// The cast keeps the low 16 bits, which gives back the stored 16-bit value.
		/// </summary>
		public ushort GetDataSample16bit(int data_point, int channel) { return (ushort)_GetSample(data_point, channel); }
		public int GetDataSample32bit(int data_point, int channel) { return _GetSample(data_point, channel); }
	}
}
