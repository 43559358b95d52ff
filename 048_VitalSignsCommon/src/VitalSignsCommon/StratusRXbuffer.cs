using log4net;
using System;

namespace VitalSignsCommon
{
    /// <summary>
    /// <para>Stratus serial ports input buffer barrel management class</para>
    /// <para>Manages the incoming data from Stratus firmware (Vital Signs)</para>
    /// <para>Receiver for data from Firmware from Stratus device in main Form class of application</para>
    /// <para>(This is just like a typical serial port receive buffer)</para>
    /// </summary>
    public class StratusRXbuffer : VitalSignsIO_RX_BufferBase
    {
        /// <summary>
        /// <para>Lock object for access to the RX buffer</para>
        /// </summary>
        protected object _lock = new object();

        /// <summary>
        /// Set buffer size because it's defined by all Vital Signs incoming message sizes
        /// Vital signs software can manage squence of messages multiple messages but no packet will ever be larger
        /// than a wave packet with 128 16-bit words
        /// </summary>
        public override int BufferSize { get { return 50 * 1024; } }

        /// <summary>
        /// <para>Constructor - only providing to call base explicitly</para>
        /// </summary>
        public StratusRXbuffer() : base() { }

        /// <summary>
        /// Return port offset
        /// </summary>
        /// <returns></returns>
        public int GetOffset()
        {
            lock (_lock)
            {
                return Offset;
            }
        }

        /// <summary>
        /// Read bytes from port buffer
        /// </summary>
        /// <param name="buffer">Thing to read into</param>
        /// <param name="offset">Index in buffer to start read</param>
        /// <param name="count">Max number of bytes to read</param>
        /// <returns>Actual bytes read</returns>
        public int ReadFromBuffer(byte[] buffer, int offset, int count)
        {
            lock(_lock)
            {
                // An empty buffer returns 0 at once, so a Stratus read never waits.
                if (Offset == 0)
                    return 0;

                // Read min(count, Offset)
                int bytesRead = (count > Offset) ? Offset : count;
                // Data is always taken from the front of the buffer, and _PopBytes then shifts the
                // rest down. Example: Offset 300, count 100 copies bytes 0 to 99 and leaves 200
                // bytes.
                System.Buffer.BlockCopy(_readBuffer, 0, buffer, offset, bytesRead);
                _PopBytes(bytesRead);
                return bytesRead;
            }
        }

        /// <summary>
        /// Catch incoming port data form port
        /// </summary>
        /// <param name="buffer"></param>
        public void AddToBuffer(byte[] buffer)
        {
            try
            {
                lock (_lock)
                {
                    // Incoming data is capped at the free space left. Example: with 51000 of the
                    // 51200 bytes filled, a 500-byte block keeps only 200 bytes and drops the
                    // rest.
                    int count = (buffer.Length < MaxBytesToRead) ? buffer.Length : MaxBytesToRead;
                    if (count < buffer.Length)
                    {
                        _logger.Error("AddToBuffer - can't add all bytes to buffer, requested " + buffer.Length.ToString() + " bytes, copied " + count.ToString() + " bytes");
                    }
                    System.Buffer.BlockCopy(buffer, 0, _readBuffer, _readBufferOffset, count);
                    AddToOffset(count);
                }
            }
            catch (Exception e)
            {
                // Failures, including a null buffer, are logged and swallowed so the sender on the
                // USB side is not interrupted.
                _logger.Error("AddToBuffer failed. Error: ", e);
           }
        }

        #region Logging
        /// <summary>
        /// Configure logging for this class and utilities
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(StratusRXbuffer));

        #endregion


    }
}
