/*
 * Splits the ForeSight oximeter byte stream into comma-separated text lines ending in CR or LF.
 * Each call first drops leading bytes that cannot start a line, then looks for the first CR or LF.
 * A non-empty line before it is decoded as ASCII, split on commas and parsed into a new
 * FSoximeter_CSVdata, which replaces dataMessage only on success. The line is removed whether or
 * not it parsed.
 */
using log4net;
using System;
using System.Text;
using VitalSignsCommon;

namespace FSoximeter_Data
{
    class FSoximeter_RX_Buffer : VitalSignsIO_RX_BufferBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FSoximeter_RX_Buffer));
        public override int BufferSize { get { return 200; } }

        public bool TryParseNextMessage( ref FSoximeter_CSVdata dataMessage)
        {
            _Discard_RX_rubbish();
            int msgLen = -1;
            for (int i = 0; i < _readBufferOffset; i++)
            {
                // No CR or LF yet means the line is incomplete, so it stays buffered for the next
                // read.
                if (_readBuffer[i] == 13 || _readBuffer[i] == 10) // possible trailing CR or LF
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
                string[] dataCols = strData.Split(new[] { ','});
                // Expected Examples- 0,0,0,000 or 56,57,49,000
                FSoximeter_CSVdata csvDataP = new FSoximeter_CSVdata();
                if (csvDataP.ParseData(dataCols))
                {
                    goodData = true;
                    dataMessage  = csvDataP;
                }

                // Only the line text is removed. The CR or LF left at the front is dropped by the
                // next _Discard_RX_rubbish call, because it is not an accepted start character.
                _PopBytes(msgLen);
            }
            return goodData;
        }

        private void _Discard_RX_rubbish()
        {
            try
            {
                // Clearing when full keeps a stream without line ends from filling the buffer for
                // good.
                if (IsFull)
                {
                    ClearBuffer();
                    return;
                }
                int firstEOL = -1;
                for (int i = 0; i < _readBufferOffset; i++)
                {
                    byte b = _readBuffer[i];
                    // Digits, space, comma and minus can begin a line. If none is present, nothing
                    // is dropped and the buffer waits for more data.
                    if (  (b >= '0' && b <= '9') || (b == ' '|| b == ','  || b == '-'))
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
