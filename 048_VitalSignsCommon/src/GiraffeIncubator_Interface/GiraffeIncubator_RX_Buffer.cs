/*
 * Splits the Giraffe incubator byte stream into comma-separated text lines ending in CR or LF, and
 * hands each to a caller-owned GiraffeIncubatorData that is updated in place. Each call drops
 * leading bytes that cannot start a line and finds the first CR or LF. It parses the ASCII text
 * before that character and removes the text whether or not it parsed.
 */
using log4net;
using System;
using System.Text;

using VitalSignsCommon;

namespace GiraffeIncubator_Interface
{
    class GiraffeIncubator_RX_Buffer : VitalSignsIO_RX_BufferBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GiraffeIncubator_RX_Buffer));

        public override int BufferSize { get { return 400; } }

        /// <summary>
        /// Returns true only when a complete line parsed. An incomplete line stays buffered.
        /// </summary>
        public bool TryParseNextMessage(GiraffeIncubatorData gi_Data)
        {
            _Discard_RX_rubbish();
            int msgLen = -1;
            for (int i = 0; i < _readBufferOffset; i++)
            {
                if (_readBuffer[i] == 0x0D || _readBuffer[i] == 0x0A) // possible trailing CR or LF
                {
                    msgLen = i;
                    break;
                }
            }
            bool goodData = false;
            if (msgLen > 0)
            {
                byte[] msgByteData = new byte[msgLen];
                Buffer.BlockCopy(_readBuffer, 0, msgByteData, 0, msgLen);

                string strData = Encoding.ASCII.GetString(msgByteData);
                string[] dataCols = strData.Split(new[] { ',' });
                if (gi_Data.ParseData(dataCols))
                {
                    goodData = true;
                }

                // The CR or LF left at the front is discarded on the next call, since it is not an
                // accepted start character.
                _PopBytes(msgLen);
            }
            return goodData;
        }
        private void _Discard_RX_rubbish()
        {
            try
            {
                // A full buffer with no line end is emptied so reading can continue.
                if (IsFull)
                {
                    ClearBuffer();
                    return;
                }
                int firstEOL = -1;
                for (int i = 0; i < _readBufferOffset; i++)
                {
                    byte b = _readBuffer[i];
                    // Upper-case letters, digits, comma, minus and underscore can begin a line,
                    // which covers the HYB_ prefix. If none is present, nothing is dropped.
                    if ((b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || (b == ','  || b == '-' || b == '_'))
                    {
                        firstEOL = i;
                        break;
                    }
                }
                if (firstEOL > 0)
                {
                    _logger.Debug("_Discard_RX_rubbish - " + firstEOL.ToString() + "bytes discarded.");
                    _PopBytes(firstEOL);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("error in _Discard_RX_rubbish.", ex);
            }
        }

    }

}
