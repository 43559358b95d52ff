// The static members of EncodeDecode used by Toolbox.Utils.Compression; the lossless coding is done
// with Deflate.
using System;
using System.IO;
using System.IO.Compression;

namespace Toolbox.Compressor
{
    public unsafe partial class EncodeDecode
    {
        public static byte[] Compress(byte[] buffer)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
                    deflate.Write(buffer, 0, buffer.Length);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Restores the bytes into workBuffer and returns them as an array of their own length. When
        /// they do not fit, workBuffer itself is returned (full), so a caller can retry with a larger one.
        /// </summary>
        public static byte[] DeCompress(byte[] buffer, byte[] workBuffer)
        {
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(buffer), CompressionMode.Decompress))
            {
                int total = 0, read;
                while (total < workBuffer.Length && (read = inflate.Read(workBuffer, total, workBuffer.Length - total)) > 0)
                    total += read;
                if (total == workBuffer.Length)
                    return workBuffer;
                byte[] ret = new byte[total];
                Buffer.BlockCopy(workBuffer, 0, ret, 0, total);
                return ret;
            }
        }
    }
}
