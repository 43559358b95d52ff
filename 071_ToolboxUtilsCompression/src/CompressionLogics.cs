using System;
using System.Configuration;
using System.ServiceModel.Channels;
using Toolbox.Compressor;

namespace Toolbox.Utils.Compression
{
    /// <summary>
    /// Contient les fonctions de compression, décompression
    /// </summary>
    public class CompressionLogics
    {
        private static readonly object _bufferManLock = new object();
        private static BufferManager _bufferMan;
        private int _decompressExpansionFactor;

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        /// <param name="decompressExpansionFactor">facteur d'expansion de la décompression</param>
        public CompressionLogics(int decompressExpansionFactor = 10)
        {
            // The pool is static and shared by all instances. The lock makes sure it is created
            // only once, so only the first constructor reads the settings; later instances reuse
            // that pool.
            lock (_bufferManLock)
            {
                if (_bufferMan == null)
                {
                    int maxBufferPoolSize = 10485760;
                    int maxBufferSize = 1048576;
                    int parsed;
                    // Missing or non-numeric settings keep the defaults of 10 MiB for the pool and
                    // 1 MiB per buffer.
                    if (Int32.TryParse(ConfigurationManager.AppSettings["CompressionLogicsMaxPoolSize"],
                                   out parsed))
                        maxBufferPoolSize = parsed;
                    if (Int32.TryParse(ConfigurationManager.AppSettings["CompressionLogicsMaxBufferSize"], out parsed))
                        maxBufferSize = parsed;

                    _bufferMan = BufferManager.CreateBufferManager(maxBufferPoolSize, maxBufferSize);
                }
            }

            _decompressExpansionFactor = decompressExpansionFactor;
        }

        /// <summary>
        /// Compresser
        /// </summary>
        /// <param name="buffer">valeur à compresser</param>
        public Byte[] Compress(Byte[] buffer)
        {
            if (buffer == null)
                return null;

            return EncodeDecode.Compress(buffer);
        }

        /// <summary>
        /// Décompresser
        /// </summary>
        /// <param name="buffer">valeur à décompresser. La valeur ne doit pas être null.</param>
        /// <param name="originalLength">taille d'origine si connue, sinon 0</param>
        public Byte[] Decompress(Byte[] buffer, int originalLength = 0)
        {
            if (buffer == null || buffer.Length == 0)
                return buffer;

            // When the length is unknown, it is estimated from the expansion factor: a 1000-byte
            // input with factor 10 starts with a 10000-byte buffer.
            int originalLen = originalLength > 0 ? originalLength : buffer.Length * _decompressExpansionFactor;

            byte[] workBuffer = null;

            try
            {
                return _Decompress(buffer, _bufferMan.TakeBuffer, originalLen, out workBuffer);
            }
            finally
            {
                // The final work buffer goes back to the pool even when decompression throws.
                if (workBuffer != null)
                    _bufferMan.ReturnBuffer(workBuffer);
            }
        }

        /// <summary>
        /// Decompresser
        /// </summary>
        /// <param name="buffer">valeur à décompresser. La valeur ne doit pas être null.</param>
        /// <param name="estimatedCompressionRatio">valeur du ratio d'expansion de la data lors de la décompression</param>
        /// <returns>Data décompressé</returns>
        public static byte[] SimpleDecompress(byte[] buffer, int estimatedCompressionRatio = 10)
        {
            if (buffer == null || buffer.Length == 0)
                return buffer;

            // These are plain allocations, so nothing is returned to the pool.
            Func<int, byte[]> newByte = s => new byte[s];

            int originalLen = buffer.Length * estimatedCompressionRatio;

            byte[] workBuffer;
            return _Decompress(buffer, newByte, originalLen, out workBuffer);
        }

        private static byte[] _Decompress(byte[] buffer, Func<int, byte[]> getWorkBuffer, int initialSize, out byte[] workBuffer)
        {
            int workBufferLen = initialSize;

            while (true)
            {
                // TakeBuffer may hand back a larger array than asked for, so the check below uses
                // workBuffer.Length, not workBufferLen.
                workBuffer = getWorkBuffer(workBufferLen);

                var decompressedBuffer = EncodeDecode.DeCompress(buffer, workBuffer);

                // A result as long as the work buffer may have been cut short, so only a strictly
                // shorter result counts as complete; otherwise retry with double the size.
                if (decompressedBuffer.Length < workBuffer.Length)
                    return decompressedBuffer;

                workBufferLen *= 2;
            }
        }
    }
}
