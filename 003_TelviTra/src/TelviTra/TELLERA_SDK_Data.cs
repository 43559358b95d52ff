/*
 * Packed packet layouts made of one TELLERA header and then a fixed count of data points. Sample
 * bytes without point headers are 3×64×4 = 768 for 64 channels at 32 bits, while 7×32×4, 7×64×2
 * and 14×32×2 each give 896.
 */
using System.Runtime.InteropServices;

namespace TelviTra
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_Data_64ch_32bit
	{
		public TELLERA_DataHeader header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public DataPoint_64ch_32bit[] data_point;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_Data_32ch_32bit
	{
		public TELLERA_DataHeader header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public DataPoint_32ch_32bit[] data_point;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_Data_64ch_16bit
	{
		public TELLERA_DataHeader header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public DataPoint_64ch_16bit[] data_point;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TELLERA_Data_32ch_16bit
	{
		public TELLERA_DataHeader header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
		public DataPoint_32ch_16bit[] data_point;
	}
}
