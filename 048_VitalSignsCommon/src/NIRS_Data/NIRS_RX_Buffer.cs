/*
 * Pulls complete text lines out of a received byte buffer and turns each one into a NIRS_Format1
 * record. Each TryParseNextMessage call first drops leading bytes of value 32 or below. It then
 * finds the first CR or LF, decodes the bytes before it as ASCII, splits them on spaces and passes
 * the columns to NIRS_Format1.ParseData. The read buffer and its fill count come from the base
 * class and are shared by all three methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



namespace NIRS_Data
{
    public class NIRS_RX_Buffer : VitalSignsCommon.VitalSignsIO_RX_BufferBase
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(NIRS_RX_Buffer));

        /// <summary>
        /// Returns false when no CR or LF is in the filled part of the buffer yet, leaving the
        /// partial line for a later call; nirsDataMessage is replaced only when ParseData succeeds.
        /// </summary>
        public bool TryParseNextMessage(ref NIRS_Format1 nirsDataMessage)
        {
            _Discard_RX_rubbish();

            int dataIndex = -1;
            for(int i=0; i < _readBufferOffset; i++)
            {
                if(_readBuffer[i] == 13 || _readBuffer[i] == 10) // Newline or carriage return
                {
                    dataIndex = i;
                    break;
                }
            }

            bool dataFound = false;
            // A dataIndex of -1 (no terminator) or 0 (terminator at the very start) skips parsing
            // and consumes nothing.
            if(dataIndex > 0)
            {
                byte[] lineData = new byte[dataIndex];
                Buffer.BlockCopy(_readBuffer, 0, lineData, 0, dataIndex);
                String lineString = System.Text.Encoding.ASCII.GetString(lineData);

                string[] cols = _SplitLineToCols(lineString);
                var parsedMessage = new NIRS_Format1();
                if (parsedMessage.ParseData(cols))
                {
                    nirsDataMessage = parsedMessage;
                    dataFound = true;
                }

                // The line is popped whether or not it parsed, so a malformed line does not hold
                // up later ones; the terminator is not counted here and, being below 33, is
                // dropped by the next discard pass.
                _PopBytes(dataIndex);
            }

            return dataFound;
        }

        /// <summary>
        /// Each run of characters ended by a space becomes one column, and runs of several spaces
        /// add no empty columns, e.g. "12 ab  c " gives ["12","ab","c"]; characters after the last
        /// space form no column.
        /// </summary>
        private string[] _SplitLineToCols(string nirsDataLine)
        {
            List<string> cols = new List<string>();

            int strPos = 0;
            int lastWhite = 0;
            for(; strPos < nirsDataLine.Length; strPos++)
            {
                if(nirsDataLine[strPos] == ' ')
                {
                    if (strPos > lastWhite)
                    {
                        string data = nirsDataLine.Substring(lastWhite, strPos - lastWhite).Trim();
                        if (data.Length > 0)
                            cols.Add(data);
                    }
                    lastWhite = strPos+1;
                }
            }

            return cols.ToArray();
        }

        /// <summary>
        /// Removes everything before the first byte above 32 (space, CR, LF and other control
        /// bytes), so a line's first column starts at index 0; if the buffer holds only such bytes,
        /// nothing is removed.
        /// </summary>
        private void _Discard_RX_rubbish()
        {
            try
            {
                int firstValidDataByteIndex = -1;
                for (int i = 0; i < _readBufferOffset; i++)
                {
                    if (_readBuffer[i] > 32)
                    {
                        firstValidDataByteIndex = i;
                        break;
                    }
                }

                if (firstValidDataByteIndex > 0)
                {
                    _logger.Debug("_Discard_RX_rubbish - " + firstValidDataByteIndex + "bytes discarded.");
                    _PopBytes(firstValidDataByteIndex);
                }
            }
            catch(Exception ex)
            {
                _logger.Error("error in _Discard_RX_rubbish.", ex);
            }
        }

    }
}
