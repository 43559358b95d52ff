using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.FENVEZA
{
    /// <summary>
    /// Reads the little-endian fields of the FENVEZA files. An offset above zero seeks there first;
    /// zero continues from the current position. Strings take count bytes; numbers their own size.
    /// </summary>
    internal static class FenvezaHelper
    {
        public static T ReadBytes<T>(FileStream stream, long offset, int count, CharacterType characterType)
        {
            if (offset > 0)
            {
                stream.Position = offset;
            }

            var type = typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)ReadString(Read(stream, count), characterType);
            }

            var buffer = Read(stream, type == typeof(byte) ? 1 : System.Runtime.InteropServices.Marshal.SizeOf(type));
            object value;
            if (type == typeof(byte)) value = buffer[0];
            else if (type == typeof(ushort)) value = BitConverter.ToUInt16(buffer, 0);
            else if (type == typeof(short)) value = BitConverter.ToInt16(buffer, 0);
            else if (type == typeof(uint)) value = BitConverter.ToUInt32(buffer, 0);
            else if (type == typeof(int)) value = BitConverter.ToInt32(buffer, 0);
            else if (type == typeof(long)) value = BitConverter.ToInt64(buffer, 0);
            else throw new NotSupportedException(type.Name);
            return (T)value;
        }

        /// <summary>
        /// Decodes the bytes and drops the trailing NUL padding; spaces are kept, so fixed-width
        /// fields keep their width.
        /// </summary>
        public static string ReadString(byte[] bytes, CharacterType characterType)
        {
            var encoding = characterType == CharacterType.ShiftJIS ? Encoding.GetEncoding(932) : Encoding.ASCII;
            return encoding.GetString(bytes).TrimEnd('\0');
        }

        /// <summary>
        /// Each byte as eight binary digits, most significant first: 0x25 gives "00100101".
        /// </summary>
        public static string ConvertBytesToString(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        }

        /// <summary>
        /// Time fields may carry separators ("10:20:30"); they are dropped before the pattern is
        /// applied. An unreadable value gives zero.
        /// </summary>
        public static TimeSpan GetTimeSpanValue(string value, string pattern)
        {
            var digits = (value ?? "").Trim().Replace(":", "");
            TimeSpan.TryParseExact(digits, pattern, CultureInfo.InvariantCulture, out TimeSpan result);
            return result;
        }

        /// <summary>
        /// An unreadable value gives DateTime.MinValue.
        /// </summary>
        public static DateTime GetDateTimeValue(string value, string pattern)
        {
            DateTime.TryParseExact((value ?? "").Trim(), pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result);
            return result;
        }

        /// <summary>
        /// An empty or unreadable value gives 0.
        /// </summary>
        public static double ConvertToDouble(string value)
        {
            double.TryParse((value ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double result);
            return result;
        }

        private static byte[] Read(FileStream stream, int count)
        {
            var buffer = new byte[count];
            if (stream.Read(buffer, 0, count) < count)
            {
                throw new EndOfStreamException();
            }
            return buffer;
        }
    }
}
