/*
 * Holds one parsed packet from the module: header values, up to 4 sample sets of 8 channel values
 * with their timestamps, and per-channel minimum, maximum and range values, of which the range
 * feeds the impedance averages.
 */
namespace WiBNAccess
{
	internal class WiBNRecord
	{
		public const uint PacketTypeData            = 2;
		public const uint PacketTypeImpedance       = 3;//Usb Packet
		public const uint PacketTypeImpedanceBlue   = 4;//Blue Packet no Leading NL

		/// <summary>
		/// One device timestamp per sample set; NumSets says how many of the 4 are filled.
		/// </summary>
		public int[]  MilliSecs       = new int[4];
		public uint TransmitterID;
		public uint VoltsTimes10;
		public uint BlockNum;
		public uint NumSets;
		public uint PacketType;
		public bool HasImpedance;
	
		public int[,] DataValues      = new int[4, 8];
		public int[]  MinDataValue    = new int[8];
		public int[]  MaxDataValue    = new int[8];
		public int[]  RangeDataValue  = new int[8];

		public WiBNRecord()
		{
		}
	}

}
