/*
 * Computes the standard reflected CRC-32 (polynomial 0xEDB88320) over a byte array, using a
 * 256-entry table the constructor builds once per instance.
 */
namespace SelraLor
{
    public class CRC32
    {
        protected uint[] _table = new uint[256];

        public CRC32()
        {
            uint poly = 0xedb88320;

            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int a = 8; a > 0; a--)
                {
                    if (( crc & 1) > 0)
                        crc = (crc >> 1) ^ poly;
                    else
                        crc >>= 1;
                }
                _table[i] = crc;
            }
        }

        /// <summary>
        /// Calculate 32 bit checksum
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public uint Calculate(byte[] data)
        {
            uint crc = uint.MaxValue;
            for (int v = 0; v < data.Length; v++)
            {
                // Each byte indexes the table with the low eight bits of crc XOR that byte,
                // folding eight bit steps into one lookup.
                crc = (crc >> 8) ^ _table[(crc ^ data[v]) & 0xff];
            }

            // Inverting the all-ones start makes ASCII "123456789" give the well-known 0xCBF43926,
            // and an empty array gives 0.
            return crc ^ uint.MaxValue;
        }
    }
}
