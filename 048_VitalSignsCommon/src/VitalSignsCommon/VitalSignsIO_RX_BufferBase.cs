using log4net;
using System;


namespace VitalSignsCommon
{
    /// <summary>
    /// <para>Serial ports input buffer barrel management class</para>
    /// <para>Manages the incoming data from Vital Signs firmware</para>
    /// <para>Receiver for data from Firmware from device at the device level</para>
    /// <para>(This is just like a typical serial port receive buffer)</para>
    /// </summary>
    public class VitalSignsIO_RX_BufferBase
    {
        /// <summary>
        /// <para>Memory buffer for RX from device (independent buffer by port)</para>
        /// </summary>
        protected byte[] _readBuffer;

        /// <summary>
        /// <para>RX buffer offset in bytes for buffer barrel</para>
        /// </summary>
        protected int _readBufferOffset;

        /// <summary>
        /// <para>Constructor - creates _readBuffer</para>
        /// </summary>
        public VitalSignsIO_RX_BufferBase()
        {
            // BufferSize is virtual and is called from the constructor, so a derived override must
            // not depend on its own fields being set. StratusRXbuffer gets 51200 bytes this way.
            _readBuffer = new Byte[BufferSize];
        }

        #region Attributes

        /// <summary>
        /// Set buffer size because it's defined by all Vital Signs incoming message sizes
        /// Vital signs software can manage multiple squence of messages but no packet will ever be larger
        /// than a wave packet with 128 16-bit words
        /// </summary>
        public virtual int BufferSize { get { return 10000; } }

        /// <summary>
        /// <para>Returns pointer to the serial RX buffer</para>
        /// </summary>
        public byte[] RxBuffer { get { return _readBuffer; } }

        /// <summary>
        /// <para>Returns offset of RX serial buffer</para>
        /// </summary>
        public int Offset { get { return _readBufferOffset; } }

        // How many bytes we have left to fill the buffer
        public int MaxBytesToRead { get { return _readBuffer.Length - _readBufferOffset; } }

        /// <summary>
        /// True if wrote bytes since last read/purge
        /// </summary>
        public bool HasData { get { return _readBufferOffset != 0; } }

        /// <summary>
        /// True if the buffer is within one character full of the end of the buffer and needs flushing
        /// </summary>
        public bool IsFull { get { return _readBufferOffset >= BufferSize - 1; } }

        #endregion
        #region member functions

        /// <summary>
        /// <para>Adds to offset - normally adding number of bytes read</para>
        /// </summary>
        /// <param name="offset">A count by which to increment the offset after read returns the number of bytes read</param>
        public void AddToOffset(int offset)
        {
            // No bounds check is made. The caller must pass a count that keeps the offset within
            // the buffer length.
            _readBufferOffset += offset;
        }

        /// <summary>
        /// <para>Clears the serial buffer offset</para>
        /// <para>Effectively clears all data currently not read from the buffer</para>
        /// </summary>
        public void ClearBuffer()
        {
            // Only the offset is reset. Old bytes stay in the array and are overwritten by later
            // reads.
            _readBufferOffset = 0;
        }

        #endregion

        #region helper functions

        /// <summary>
        /// <para>For a receive buffer, this must be able to squeeze bytes between each previous buffer iteration
        /// the algorithm does a BlockMove down the memory area behind the bytes so they are lost and then darkens
        /// the hole behind it in the memory chunk</para>
        /// </summary>
        /// <param name="numBytes">How many bytes to get rid of from the front of the data</param>
        protected void _PopBytes(int numBytes)
        {
            try
            {
                int cnt = _readBufferOffset - numBytes;
                if (cnt > 0)	// is there anything left to slide
                {
                    // The remaining bytes slide to the front. Example: offset 300, pop 100 moves
                    // bytes 100 to 299 down to 0 to 199, then clears 200 to 299.
                    System.Buffer.BlockCopy(_readBuffer, numBytes, _readBuffer, 0, cnt);
                    Array.Clear(_readBuffer, cnt, numBytes);	// darken behind it
                    _readBufferOffset -= numBytes;
                }
                else		// it'll all gone - no blockmove required
                {
                    // Popping at least as many bytes as are held empties the buffer. Clearing
                    // numBytes past the array length throws, which the catch below logs.
                    Array.Clear(_readBuffer, 0, numBytes);	// no bytes left to blank out in the buffer
                    _readBufferOffset = 0;
                }
            }
            catch(Exception e)
            {
                _logger.Error("Error in _PopBytes.", e);
            }
        }

        #endregion

        #region Logging
        /// <summary>
        /// Configure logging for this class and utilities
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(VitalSignsIO_RX_BufferBase));

        #endregion


    }
}
