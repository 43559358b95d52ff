/*
 * Byte-packed sample layouts, each a header followed by a fixed-size array of 32 or 64 channel
 * values of 16 or 32 bits.
 */
using System;
using System.Runtime.InteropServices;

namespace TelviTra
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DataPoint_64ch_16bit
	{
		public DataPoint_Header dp_header;

		/// <summary>
		/// Marshaling lays out exactly 64 Int16 slots, 128 bytes, right after the header with no
		/// padding because Pack is 1; the 32-channel 16-bit variant takes 64 bytes and the 32-bit
		/// variants take 256 and 128.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public Int16[] data;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DataPoint_32ch_16bit
	{
		public DataPoint_Header dp_header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public Int16[] data;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DataPoint_64ch_32bit
	{
		public DataPoint_Header dp_header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public Int32[] data;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DataPoint_32ch_32bit
	{
		public DataPoint_Header dp_header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public Int32[] data;
	}
}
