/*
 * Turns raw received bytes into queued MDS_Msg objects. Bytes collect in the base class's
 * _readBuffer up to Offset; AssembleMDSframes drops bytes before the next 0xC0, unescapes up to
 * the 0xC1 EOF into _tmpBuf, checks CRC and header, and queues the payload. Callers then drain the
 * queue with GetNextFrame, which returns null when it is empty.
 */
using log4net;
using System;
using System.Collections.Generic;
using VitalSignsCommon;

namespace MDS_Data
{
    public class MDS_RX_Buffer : VitalSignsIO_RX_BufferBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(MDS_RX_Buffer));

        /// <summary>
        /// FIFO of complete messages, filled by _AssembleFrame and drained by GetNextFrame.
        /// </summary>
        private Queue<MDS_Msg> _mds_rx_frames = new Queue<MDS_Msg>();

        /// <summary>
        /// Scratch space for one unescaped frame; a frame that reaches 2000 bytes without an EOF is
        /// dropped one byte at a time.
        /// </summary>
        private byte[] _tmpBuf = new byte[2000];

        public MDS_Msg GetNextFrame()
        {
            if (_mds_rx_frames.Count > 0)
            {
                return _mds_rx_frames.Dequeue();
            }

            return null;
        }

        public int FrameCount
        {
            get
            {
                return _mds_rx_frames.Count;
            }
        }

        /// <returns>true if one or more complete frames found</returns>
        public bool AssembleMDSframes(MDS_ConnectState connectState)
        {
            try
            {
                // Keeps going while a BOF sits at index 0, more than 8 bytes are buffered and an
                // EOF follows it; a false from _AssembleFrame means the frame is incomplete and
                // more data must arrive first.
                while (_DiscardRubbish() && // Discard anything that is not 0xC0
                       Offset > 8 &&        // Make sure at least enough data for a message
                       Array.IndexOf<byte>(_readBuffer, 0xC1, 0, Offset) > 0)
                {
                    if (!_AssembleFrame(connectState)) { break; }
                }

            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled exception in AssembleMDSframes. Reset buffer to try again.", ex);
                // Any exception throws away all buffered bytes so the next call starts from fresh
                // data.
                _readBufferOffset = 0;
            }

            // Also true when frames from earlier calls are still waiting in the queue.
            return _mds_rx_frames.Count > 0;
        }

        /// <returns>true if frame found</returns>
        private bool _AssembleFrame(MDS_ConnectState connectState)
        {
            // Starts at 1 because index 0 holds the BOF that _DiscardRubbish left there.
            int byteScan = 1;
            int tmpByteOffset = 0;
            bool foundFrame = false;

            // Scan bytes in readBuffer looking for an EOF

            for (; byteScan < this.Offset; byteScan++)
            {
                byte byteScanVal = _readBuffer[byteScan];

                if (tmpByteOffset >= _tmpBuf.Length)
                {
                    _logger.Error("Frame of data RX too long. Discarding one byte.");
                    _PopBytes(1);
                    return true;
                }

                if (byteScanVal == 0xC1)
                {
                    foundFrame = true;
                    byteScan++;         // Scan past the EOF
                    break;
                }

                // An escape as the last buffered byte returns false, so the pair is decoded once
                // its second byte arrives.
                if (byteScanVal == 0x7D)
                {
                    // Byte transparency coding.  To escape a byte to not be interpreted as EOF, use the escape character
                    // followed by the original byte XORed with 0x20

                    if (byteScan + 1 >= this.Offset)
                    {
                        return false;                           // Can't process more right now, wait for more to arrive
                    }

                    byteScanVal = _readBuffer[++byteScan];
                    byteScanVal ^= 0x20;

                    _tmpBuf[tmpByteOffset++] = byteScanVal;
                }
                else
                {
                    _tmpBuf[tmpByteOffset++] = byteScanVal;
                }
            }

            if (foundFrame == false)
            {
                return false;
            }

            // Before Connected the CRC result is ignored and frames pass on the header check
            // alone.
            if (MDS_CRC.VerifyCRC(_tmpBuf, tmpByteOffset) || (connectState < MDS_ConnectState.Connected))
            {
                var lenFromHeader = (_tmpBuf[2] << 8) + _tmpBuf[3];

                // lenFromHeader must equal the unescaped length minus 6, the 4 header bytes plus 2
                // trailing bytes that are not copied: 30 unescaped bytes need length 24, and bytes
                // 4 to 27 become MsgData.
                if (_tmpBuf[0] != 0x11 || _tmpBuf[1] != 0x01 || lenFromHeader != tmpByteOffset - 6)
                {
                    _logger.Error("Invalid frame of data RX. Discarding one byte.");
                    // Popping one byte removes this BOF, so the next _DiscardRubbish moves on to
                    // the following 0xC0, and returning true keeps the outer loop running.
                    _PopBytes(1);
                    return true;
                }

                MDS_Msg newRx = new MDS_Msg();

                newRx.MsgData = new byte[lenFromHeader];
                Array.Copy(_tmpBuf, 4, newRx.MsgData, 0, lenFromHeader);
                newRx.RX_TimeUTC = DateTime.UtcNow;
                _mds_rx_frames.Enqueue(newRx);
            }
            else
            {
                _logger.Error("CRC error. Discarding one byte");
                _PopBytes(1);
                return true;
            }

            // byteScan counts the BOF, every raw byte including escape bytes, and the EOF.
            _PopBytes(byteScan);
            return true;
        }

        /// <summary>
        /// eofPos is the index of the first 0xC0. Bytes before it are dropped, or every buffered
        /// byte when there is none; the result says whether one was found.
        /// </summary>
        private bool _DiscardRubbish()
        {
            int eofPos = Array.IndexOf<byte>(_readBuffer, 0xC0, 0, Offset);
            int discardCount = eofPos > 0 ? eofPos : eofPos < 0 ? Offset : 0;

            if (discardCount > 0)
            {
                _logger.Debug("Discarding RX bytes (before the BOF) " + discardCount);
                _PopBytes(discardCount);
            }

            return eofPos >= 0;
        }
    }
}
