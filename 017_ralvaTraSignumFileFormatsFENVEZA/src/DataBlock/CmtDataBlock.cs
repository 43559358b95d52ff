/*
 * Reads the comment table into Events, starting wherever the stream already stands. It reads a
 * count and then that many fixed-width records of time and text, each becoming a LogEvent with its
 * index. The parameterless constructor has no stream, so ReadBlockData needs the stream
 * constructor.
 */
using System.Collections.Generic;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    /// <summary>
    /// Comment table of a ".CMT" file, right after its control block: a ushort count, then per
    /// comment its clock time (14, "yyyyMMddHHmmss") and text (128).
    /// </summary>
    public class CmtDataBlock
    {
        private const int _clockTimeBytes = 14;
        private const int _commentBytes = 128;
        private readonly FileStream _fileStream;

        public CmtDataBlock() { }

        public CmtDataBlock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }

        public List<LogEvent> Events { get; } = new List<LogEvent>();

        public void ReadBlockData()
        {
            // Clearing first makes a repeated read replace the events rather than append to them.
            Events.Clear();
            // Offset 0 continues from the current position, and a ushort caps the table at 65535
            // entries.
            int count = FenvezaHelper.ReadBytes<ushort>(_fileStream, 0, 0, CharacterType.ASCII);
            for (int i = 0; i < count; i++)
            {
                // An unreadable time yields DateTime.MinValue. A truncated file throws
                // EndOfStreamException mid-loop, leaving the earlier events in Events.
                var clockTime = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _clockTimeBytes, CharacterType.ASCII);
                var comment = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _commentBytes, CharacterType.ASCII);
                Events.Add(new LogEvent
                {
                    Index = i,
                    ClockTime = FenvezaHelper.GetDateTimeValue(clockTime, DateTimePatterns.yyyyMMddHHmmss),
                    EventName = comment.Trim()
                });
            }
        }
    }
}
