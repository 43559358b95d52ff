/*
 * Formats a byte range as text rows of up to eight bytes, each row prefixed by its index in the
 * whole array as three hex digits. For example, start 8 and count 10 give a leading blank line,
 * then a row "008" with eight bytes and a row "010" with two.
 */
using System.Text;

namespace WiBNAccess
{
    class HexDump
    {
        public static string DumpBytes(byte[] bytes, int start, int count)
        {
            StringBuilder sb = new StringBuilder();
            int endBytes = start + count - 1;
            sb.AppendLine();
            for (int i = start; i <= endBytes; i += 8)
            {
                sb.AppendFormat("  {0} ", i.ToString("X3"));
                for (int j = 0; j < 8; j++) 
                {
                    if ((i + j) <= endBytes)
                    {
                        sb.AppendFormat(" {0}", bytes[i + j].ToString("X2"));
                    }                    
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

      
   }
}
