/*
 * Reads one recording block in two phases. ReadBlockData parses the header from
 * BlockInfoHeader.Address onward, one field after another. It builds the channel list from
 * per-channel electrode code, sensitivity and unit entries, and records where the sample rows
 * begin. ReadChannelData must come later: it seeks relative to that recorded position, reads a
 * byte range and splits it into rows of one sample per channel followed by an event mark. Both
 * phases depend on LengthOfOneData, ChannelNumber, MarkEventDataFlag and ADOffsetValue. Errors are
 * logged with log4net and leave partly filled results.
 */
using ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    /// <summary>
    /// Reads an FENVEZA recording block header and its channel list, then reads sample rows on demand
    /// from ChannelDataPosition.
    /// </summary>
    public class FenvezaDataBlock
    {
        #region Fields
        private const int _dataNameBytes = 16; // バイト fixed 16
        private const int _dataTypeBytes = 1; // バイト fixed 1
        private const int _startTimeBytes = 6; // バイト fixed 6
        /// <summary>
        /// Supplied by the constructor and possibly shared; every read moves its Position.
        /// </summary>
        private readonly FileStream _fileStream = null;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(FenvezaDataBlock));
        #endregion

        #region Properties
        public List<FenvezaChannel> Channels { get; set; } = new List<FenvezaChannel>();
        public List<string> EventMarkData { get; set; } = new List<string>();
        #endregion

        #region Constructors
        public FenvezaDataBlock() { }

        public FenvezaDataBlock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }
        #endregion

        #region Public methods
        #region Block data

        public int BlockId { get; set; }

        public string DataName { get; set; }

        public string DataType { get; set; }

        public int LengthOfOneData { get; set; }

        public int MarkEventDataFlag { get; set; }

        /// <summary>
        /// Recording start time
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Sampling frequency(Hz)
        /// </summary>
        public int SampleRate { get; set; }

        /// <summary>
        /// Number of samples in block
        /// </summary>
        public int SampleNumber { get; set; }

        /// <summary>
        /// AD zero offset value
        /// Offset of value when converting to physical value
        /// </summary>
        public int ADOffsetValue { get; set; }

        /// <summary>
        /// AD conversion value range
        /// Range of values when converting to physical values
        /// </summary>
        public int ADValue { get; set; }

        /// <summary>
        /// Save bits per data
        /// </summary>
        public int BitLengthOfOneData { get; set; }

        /// <summary>
        /// Data compression flag
        /// </summary>
        public int DataCompressionFlag { get; set; }

        /// <summary>
        /// Channels number
        /// </summary>
        public int ChannelNumber { get; set; }

        /// <summary>
        /// MEG/FENVEZA/EMG data recording block header information
        /// </summary>
        public BlockInfo BlockInfoHeader { get; set; }

        /// <summary>
        /// Absolute stream offset of the first sample row, set at the end of ReadBlockData;
        /// ReadChannelData positions are relative to it.
        /// </summary>
        public long ChannelDataPosition { get; private set; }

        public TimeSpan BlockDuration { get; set; }
        #endregion

        public void ReadBlockData()
        {
            try
            {
                // Without a stream nothing is read; ReadChannelData has no such check and needs a
                // stream.
                if (_fileStream == null) return;

                // BlockInfoHeader must be set. Only this first read is given an explicit address;
                // the later reads pass 0 and take the fields in order.
                BlockId = FenvezaHelper.ReadBytes<byte>(_fileStream, BlockInfoHeader.Address, 0, CharacterType.ASCII);
                DataName = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _dataNameBytes, CharacterType.ASCII);
                DataType = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _dataTypeBytes, CharacterType.ASCII);

                // Width in bytes of one sample. ReadChannelData uses it both as the sample stride
                // and as the size of its copy buffer.
                LengthOfOneData = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                // Used as a byte count: each row's stride includes this many bytes after the
                // channel samples.
                MarkEventDataFlag = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                // The six start-time bytes come between the mark flag and the sample rate, and
                // ReadStartTime reads them directly from the stream.
                StartTime = ReadStartTime();

                // Only the low 14 bits are kept, e.g. a raw 0x81F4 becomes 0x01F4 = 500.
                SampleRate = FenvezaHelper.ReadBytes<ushort>(_fileStream, 0, 0, CharacterType.ASCII) & 0x3FFF;
                SampleNumber = FenvezaHelper.ReadBytes<int>(_fileStream, 0, 0, CharacterType.ASCII);
                ADOffsetValue = FenvezaHelper.ReadBytes<ushort>(_fileStream, 0, 0, CharacterType.ASCII);
                ADValue = FenvezaHelper.ReadBytes<ushort>(_fileStream, 0, 0, CharacterType.ASCII);
                BitLengthOfOneData = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                DataCompressionFlag = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                // A single byte, so at most 255 channels; the loop below reads one entry per
                // channel.
                ChannelNumber = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);

                // Channels is not cleared first, so a second ReadBlockData call appends another
                // set of channels.
                for (int i = 0; i < ChannelNumber; i++)
                {
                    long electrodeCode = FenvezaHelper.ReadBytes<long>(_fileStream, 0, 0, CharacterType.ASCII);
                    int pysicalMaximum = 3200;
                    // Codes 42 through 75 inclusive get a physical maximum of 12002 (74 and 75 are
                    // listed separately but extend the same run); every other code gets 3200.
                    if ((42 <= electrodeCode && electrodeCode <= 73) || electrodeCode == 74 || electrodeCode == 75)
                        pysicalMaximum = 12002;

                    // Initializer members are evaluated in the order written, so the sensitivity
                    // byte is read before the unit byte. The unit byte is mapped through
                    // FenvezaChannelUnits.ChannelUnits, and the code is looked up in
                    // AppendixA.ElectrodeCodes. If a lookup throws, the loop ends in the catch and
                    // the channels added before it are kept.
                    Channels.Add(new FenvezaChannel
                    {
                        ElectrodeCode = electrodeCode,
                        Name = AppendixA.ElectrodeCodes[electrodeCode],
                        Sensitivity = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII).ToString(),
                        Unit = FenvezaChannelUnits.ChannelUnits[FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII)],
                        PhysicalMaximum = pysicalMaximum
                    });
                }

                // What follows the channel table is sample data, and this offset anchors every
                // later ReadChannelData call.
                ChannelDataPosition = _fileStream.Position;
                // The duration is SampleNumber divided by 10, in seconds, e.g. 3000 gives 300 s.
                BlockDuration = TimeSpan.FromSeconds(SampleNumber / 10d);

            }
            catch (Exception ex)
            {
                _logger.Error("Error with reading FENVEZA data block. " + ex.Message);
            }
        }

        /// <summary>
        /// position is a byte offset from ChannelDataPosition, and blocksCount is a byte count, not
        /// a row count. ReadBlockData must have run first.
        /// </summary>
        public void ReadChannelData(int position, int blocksCount)
        {
            // This is set outside the try, so a missing stream throws to the caller instead of
            // being logged.
            _fileStream.Position = position + ChannelDataPosition;

            // Channel data and EventMarkData are replaced, not appended, on each call.
            foreach (var channel in Channels)
                channel.Data.Clear();
            EventMarkData.Clear();

            int offset = 0;
            try
            {
                // Clamps the byte count to what remains: with 100 bytes left, a request for 4400
                // reads 100. A start past the end makes the count negative, and the array
                // allocation throws, which is logged.
                if (_fileStream.Position + blocksCount > _fileStream.Length)
                    blocksCount = (int)(_fileStream.Length - _fileStream.Position);

                byte[] buffer = new byte[blocksCount];
                // Sized to LengthOfOneData. BitConverter.ToUInt16 needs at least 2 bytes, so a
                // smaller width throws and is logged.
                byte[] block = new byte[LengthOfOneData];

                _fileStream.Read(buffer, 0, blocksCount);
                // Row size is channels × sample width + mark bytes. For example, 21 channels of 2
                // bytes with a 2-byte mark give 44-byte rows, so 4400 bytes yield 100 rows. A
                // trailing partial row is ignored, and a zero row size throws
                // DivideByZeroException, which is logged.
                var allRows = blocksCount / ((ChannelNumber * LengthOfOneData) + MarkEventDataFlag);
                for (int i = 0; i < allRows; i++)
                {
                    for (int channelNumber = 0; channelNumber < ChannelNumber; channelNumber++)
                    {
                        Array.Copy(buffer, offset, block, 0, block.Length);
                        // Reads the first two bytes in the machine's byte order, subtracts
                        // ADOffsetValue and keeps the result as a signed 16-bit value, e.g. 2148 −
                        // 2048 = 100.
                        var channelData = (short)(BitConverter.ToUInt16(block, 0) - ADOffsetValue);
                        Channels[channelNumber].Data.Add(channelData);

                        offset += LengthOfOneData;
                    }
                    // The mark is decoded from LengthOfOneData bytes copied at the row's mark
                    // position, while the offset below advances by MarkEventDataFlag bytes.
                    Array.Copy(buffer, offset, block, 0, block.Length);
                    string eventMarkData = FenvezaHelper.ReadString(block, CharacterType.ASCII);
                    EventMarkData.Add(eventMarkData);

                    offset += MarkEventDataFlag;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Error with reading FENVEZA data. Start position: {0}, blocksCount: {1}. {2}{3}",
                    offset, blocksCount, Environment.NewLine, ex.Message));
            }
        }

        /// <summary>
        /// Builds a yyyyMMddHHmmss string from the next six stream bytes, turning each 4-bit half
        /// of a byte into one digit.
        /// </summary>
        private DateTime ReadStartTime()
        {
            byte[] buffer = new byte[1];
            string startTime = "";
            for (int i = 0; i < _startTimeBytes; i++)
            {
                _fileStream.Read(buffer, 0, buffer.Length);
                string binaryMessage = "";
                // The helper's text is treated as the byte's bits, high half first. Any length
                // other than 8 leaves this byte's digits empty.
                var binaryString = FenvezaHelper.ConvertBytesToString(buffer);
                if (binaryString.Length == 8)
                {
                    // For example, bits 00100011 give 2 and 3, which are appended as 23.
                    int ten = Convert.ToInt32(binaryString.Substring(0, 4), 2);
                    int digit = Convert.ToInt32(binaryString.Substring(4, 4), 2);
                    binaryMessage = $"{ten}{digit}";
                }

                // The first byte holds a two-digit year, so the century prefix is chosen before it
                // is appended. If this first value is empty, Convert.ToInt32 throws, and
                // ReadBlockData logs it.
                if (startTime.Length == 0)
                {
                    int tempYear = Convert.ToInt32(binaryMessage);
                    int tempShortYear = Convert.ToInt32(DateTime.Now.ToString("yy"));
                    int tempLongYear = Convert.ToInt32(DateTime.Now.Year.ToString().Substring(0, 2));

                    // A year above the current two-digit year goes in the previous century. With a
                    // current two-digit year of 25 and century digits 20, a stored 98 gets prefix
                    // 19 and a stored 12 gets prefix 20.
                    startTime = tempYear > tempShortYear ? (tempLongYear - 1).ToString() : (tempLongYear).ToString();
                }

                startTime += binaryMessage;
            }

            // If parsing fails, TryParseExact leaves dateTime as DateTime.MinValue, and that
            // becomes StartTime.
            DateTime.TryParseExact(startTime, DateTimePatterns.yyyyMMddHHmmss, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime);
            return dateTime;
        }
        #endregion 
    }
}
