using System;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DeviceBlock
{
    /// <summary>
    /// The 128-byte device block at the start of every FENVEZA file: block id (1), device type (16),
    /// the name of the next linked file (16) and, at 40H, the recording date and time (14,
    /// "yyyyMMddHHmmss").
    /// </summary>
    public class DeviceBlock
    {
        private const int _dateTimeOffset = 0x40;
        private readonly FileStream _fileStream;

        public DeviceBlock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }

        public string BlockId { get; set; }
        public string DeviceType { get; set; } = "";
        public string NextFile { get; set; } = "";
        public DateTime DateTime { get; set; }

        public void ReadBlockData()
        {
            _fileStream.Position = 0;
            BlockId = FenvezaHelper.ReadBytes<string>(_fileStream, 0, 1, CharacterType.ASCII);
            DeviceType = FenvezaHelper.ReadBytes<string>(_fileStream, 0, 16, CharacterType.ASCII).Trim();
            NextFile = FenvezaHelper.ReadBytes<string>(_fileStream, 0, 16, CharacterType.ASCII).Trim();
            var dateTime = FenvezaHelper.ReadBytes<string>(_fileStream, _dateTimeOffset, 14, CharacterType.ASCII);
            DateTime = FenvezaHelper.GetDateTimeValue(dateTime, DateTimePatterns.yyyyMMddHHmmss);
        }
    }
}
