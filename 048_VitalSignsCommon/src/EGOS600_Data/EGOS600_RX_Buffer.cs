/*
 * Frames EGOS600 messages out of the raw serial receive buffer. A frame is three 0xEF bytes, a
 * length byte, that many payload bytes and three 0xFE bytes, so a length of 10 makes a 17-byte
 * frame. IsNextMessageReady drops bytes ahead of a header, waits for a whole frame and checks its
 * trailer. The caller then parses the frame at the buffer start and must call PopMessage to remove
 * it.
 */
using log4net;
using System;
using VitalSignsCommon;

namespace EGOS600_Data
{
    class EGOS600_RX_Buffer : VitalSignsIO_RX_BufferBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(EGOS600_RX_Buffer));
        public override int BufferSize { get { return 500; } }

        public bool IsNextMessageReady()
        {
            // Nothing is scanned until 9 bytes are buffered, the size of a frame with a two-byte
            // payload.
            if (_readBufferOffset < 9) 
                return false;

            _Discard_RX_rubbish();

            if (_readBufferOffset <= 3 || (_readBuffer[0] != 0xEF || _readBuffer[1] != 0xEF || _readBuffer[2] != 0xEF))
            {
                return false; // not enough data or not a valid packet start
            }
            byte dataLength = _readBuffer[3];
            // Waits until the header, payload and trailer are all buffered.
            if (_readBufferOffset < 4 + dataLength + 3)
            {
                return false; // didn't receive enough bytes yet.
            }

            int terminationOffset = 4 + dataLength;
            if (_readBuffer[terminationOffset] != 0xFE || _readBuffer[terminationOffset + 1] != 0xFE || _readBuffer[terminationOffset + 2] != 0xFE)
            {
                // Dropping the three header bytes makes the next call search for the following
                // 0xEF triple.
                _PopBytes(3); // Invalid message, skip 3 bytes and try to re-sync
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the length byte at index 3, so it is only meaningful right after
        /// IsNextMessageReady has returned true.
        /// </summary>
        public void PopMessage()
        {
            byte dataLength = _readBuffer[3];
            int totalPayloadLength = 4 + dataLength + 3;
            _PopBytes(totalPayloadLength);
        }
        /// <summary>
        /// A full buffer is emptied outright. Otherwise everything before the first 0xEF triple is
        /// dropped, or the whole content if no triple is found.
        /// </summary>
        private void _Discard_RX_rubbish()
        {
            try
            {
                if (IsFull)
                {
                    ClearBuffer();
                    return;
                }
                int firstEOL = -1;
                for (int i = 0; i < _readBufferOffset; i++)
                {
                    if (_readBuffer[i] == 0xEF && _readBuffer[i+1] == 0xEF && _readBuffer[i+2] == 0xEF)
                    {
                        firstEOL = i;
                        break;
                    }
                }
                int nDiscardedbytes = firstEOL >= 0 ? firstEOL : _readBufferOffset;
                if (nDiscardedbytes > 0)
                {
                    _logger.Debug("_Discard_RX_rubbish - " + nDiscardedbytes.ToString() + "bytes discarded.");
                    _PopBytes(nDiscardedbytes);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("error in _Discard_RX_rubbish.", ex);
            }
        }

    }

}
