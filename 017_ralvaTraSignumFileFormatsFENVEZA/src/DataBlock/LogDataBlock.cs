/*
 * Reads an event log block at BlockInfoHeader.Address: a header giving the table size, then one
 * fixed-layout entry per event. Only entries with a name and a valid clock time are kept. If the
 * header's SubEventLogBlock has a non-zero address, a second table there is read, and its fine
 * time parts are added to the already-read events, matched by table index. The stream position is
 * restored after the sub-event pass; errors are logged and stop reading.
 */
using ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    public class LogDataBlock
    {
        #region Fields
        private const int _dataNameBytes = 16; // バイト fixed 16
        private const int _eventNameBytes = 20; // バイト fixed 20
        private const int _elapsedTimeBytes = 6; // バイト fixed 6
        private const int _clockTimeBytes = 14; // バイト fixed 14
        private const int _subEventElapsedTimeHhhhBytes = 4;
        private const int _subEventElapsedTimeCccuuuBytes = 6;
        private const int _subEventClockTimeYyyyBytes = 4;
        private const int _subEventClockTimeCccuuuBytes = 6;
        private const int _subEventReservedBytes = 5;
        private readonly FileStream _fileStream = null;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(LogDataBlock));
        #endregion

        #region Properties
        /// <summary>
        /// Not cleared by ReadBlockData, so each call appends.
        /// </summary>
        public List<LogEvent> Events { get; set; } = new List<LogEvent>();
        #endregion

        #region Constructors
        public LogDataBlock() { }

        public LogDataBlock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }
        #endregion

        #region Public methods
        #region Block data

        public int BlockId { get; set; }

        public string DataName { get; set; }

        public byte TableType { get; set; }

        public byte TableNumber { get; set; }

        public int LengthOfOneEvent { get; set; }

        /// <summary>
        /// Event log block header information.
        /// </summary>
        public BlockInfo BlockInfoHeader { get; set; }

        /// <summary>
        /// Encoding for event names and every sub-event field; must be set before ReadBlockData.
        /// </summary>
        internal CharacterType Encoding { get; set; }
        #endregion

        public void ReadBlockData()
        {
            try
            {
                if (_fileStream == null) return;

                BlockId = FenvezaHelper.ReadBytes<byte>(_fileStream, BlockInfoHeader.Address, 0, CharacterType.ASCII);
                DataName = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _dataNameBytes, CharacterType.ASCII);

                TableType = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                TableNumber = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                LengthOfOneEvent = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);

                for (int i = 0; i < TableNumber; i++)
                {
                    LogEvent eventLog = new LogEvent();
                    // Index is the entry's position in the table. It is kept because skipped
                    // entries leave gaps in Events, and the sub-event table is matched by this
                    // position.
                    eventLog.Index = i;

                    eventLog.EventName = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _eventNameBytes, Encoding);

                    var elapsedTime = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _elapsedTimeBytes, CharacterType.ASCII);
                    eventLog.ElapsedTime = FenvezaHelper.GetTimeSpanValue(elapsedTime, DateTimePatterns.hhmmss);

                    var clockTimeString = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _clockTimeBytes, CharacterType.ASCII);
                    eventLog.ClockTime = FenvezaHelper.GetDateTimeValue(clockTimeString, DateTimePatterns.byyMMddHHmmssb);

                    eventLog.BlockNo = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                    eventLog.SystemEventCode = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                    var eventType = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                    // Only the flag from IsSystemEventType is stored, not the raw type byte.
                    eventLog.SystemEventType = IsSystemEventType(eventType);
                    eventLog.EventPage = FenvezaHelper.ReadBytes<ushort>(_fileStream, 0, 0, CharacterType.ASCII);

                    // Entries with an empty name or a clock time of DateTime.MinValue are read but
                    // not kept; the stream still moves past them.
                    if (!string.IsNullOrEmpty(eventLog.EventName) && eventLog.ClockTime != DateTime.MinValue)
                        Events.Add(eventLog);
                }

                // SubEventLogBlock starts as an empty entry with Address 0, so the second pass
                // runs only when a caller has set an address.
                if (BlockInfoHeader.SubEventLogBlock.Address > 0)
                {
                    // Saved so that, once the sub-event pass is done, the caller sees the stream
                    // where the main table ended.
                    var originalPosition = _fileStream.Position;
                    _fileStream.Position = BlockInfoHeader.SubEventLogBlock.Address;

                    // These reads overwrite the main block's BlockId, DataName, TableType,
                    // TableNumber and LengthOfOneEvent, so after the call those properties
                    // describe the sub-event block.
                    BlockId = FenvezaHelper.ReadBytes<byte>(_fileStream, BlockInfoHeader.SubEventLogBlock.Address, 0, CharacterType.ASCII);
                    DataName = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _dataNameBytes, CharacterType.ASCII);

                    TableType = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                    TableNumber = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                    LengthOfOneEvent = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);
                    // Each sub-event entry is read as fields of width 20 + 4 + 6 + 4 + 6 + 5 = 45,
                    // in this order; only the two 6-wide parts are used.
                    for (int i = 0; i < TableNumber; i++)
                    {
                        // The name and the 4-wide hour part are read only to move past them.
                        FenvezaHelper.ReadBytes<string>(_fileStream, 0, _eventNameBytes, Encoding);
                        FenvezaHelper.ReadBytes<string>(_fileStream, 0, _subEventElapsedTimeHhhhBytes, Encoding);

                        var elapsedTimeSubEvent = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _subEventElapsedTimeCccuuuBytes, Encoding);
                        var time1 = FenvezaHelper.GetTimeSpanValue(elapsedTimeSubEvent, DateTimePatterns.cccuuu);
                        // A zero or unparsed value leaves the event unchanged. A positive value is
                        // added to the ElapsedTime of the main event with the same index, e.g. a
                        // parsed 250 ms turns 00:01:05 into 00:01:05.250.
                        if (time1.Ticks > 0)
                        {
                            // If the main entry at this index was filtered out, no event matches
                            // and the value is dropped.
                            var logEvent = Events.FirstOrDefault(x => x.Index == i);
                            if (logEvent != null)
                                logEvent.ElapsedTime = logEvent.ElapsedTime.Add(time1);
                        }

                        // The 4-wide year part is skipped; only the 6-wide part adjusts ClockTime,
                        // in the same way as the elapsed time.
                        FenvezaHelper.ReadBytes<string>(_fileStream, 0, _subEventClockTimeYyyyBytes, Encoding);
                        var clockTimeSubEvent = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _subEventClockTimeCccuuuBytes, Encoding);
                        var time2 = FenvezaHelper.GetTimeSpanValue(clockTimeSubEvent, DateTimePatterns.cccuuu);
                        if (time2.Ticks > 0)
                        {
                            var logEvent = Events.FirstOrDefault(x => x.Index == i);
                            if (logEvent != null)
                                logEvent.ClockTime = logEvent.ClockTime.Add(time2);
                        }

                        // The reserved bytes are read to keep the next entry aligned.
                        FenvezaHelper.ReadBytes<string>(_fileStream, 0, _subEventReservedBytes, Encoding);
                    }

                    // Not reached if an exception occurs during the sub-event pass; the stream is
                    // then left inside the sub-event table.
                    _fileStream.Position = originalPosition;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error with reading LogDataBlock. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the first character of ConvertBytesToString's output for the byte is
        /// 0. This is the same text form ReadStartTime splits into halves, so 00000101 gives true
        /// and 10000101 gives false.
        /// </summary>
        private bool IsSystemEventType(byte eventTypeValue)
        {
            string row = FenvezaHelper.ConvertBytesToString(new byte[] { eventTypeValue })[0].ToString();
            if (row == "0") return true;
            return false;
        }
        #endregion
    }
}
