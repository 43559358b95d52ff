using System.Text;

namespace SelraLor.Tools
{
    public static class StringHelper
    {
        /// <summary>
        /// UTF8 bytes of text in a zero-padded array of exactly size bytes; longer text is cut and
        /// the error message says so (null when it fit).
        /// </summary>
        public static byte[] GetBytesRightPad(string text, int size, out string errorMsg)
        {
            errorMsg = null;
            var result = new byte[size];
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            if (bytes.Length > size)
            {
                errorMsg = string.Format("'{0}' is longer than {1} bytes and was cut.", text, size);
            }
            System.Buffer.BlockCopy(bytes, 0, result, 0, System.Math.Min(size, bytes.Length));
            return result;
        }

        /// <summary>
        /// Text of a zero-padded byte array up to the first NUL; null array gives an empty string.
        /// </summary>
        public static string GetString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            int length = System.Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }
    }
}
