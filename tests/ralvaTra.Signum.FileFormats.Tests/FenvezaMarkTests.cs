/*
 * Checks that FenvezaDataBlock reads rows that interleave samples and marks. Reading the same byte
 * window twice must leave one sample and one mark per row. The temporary file gets a unique name
 * and is deleted in Dispose after the test.
 */
using System;
using System.IO;
using ralvaTra.Signum.FileFormats.FENVEZA.DataBlock;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    public class FenvezaMarkTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "marks_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void ReadingTheSameWindowTwiceGivesOneMarkPerRow()
        {
            // three rows of one 2-byte sample and a 2-byte mark
            File.WriteAllBytes(_file, new byte[] { 1, 0, (byte)'A', 0, 2, 0, (byte)'B', 0, 3, 0, (byte)'C', 0 });
            using (var stream = File.OpenRead(_file))
            {
                // One 2-byte sample then a 2-byte mark per row, so 12 bytes are three rows; the
                // little-endian pairs 1 0, 2 0 and 3 0 give samples 1, 2 and 3.
                var block = new FenvezaDataBlock(stream) { LengthOfOneData = 2, MarkEventDataFlag = 2, ChannelNumber = 1 };
                block.Channels.Add(new FenvezaChannel());

                block.ReadChannelData(0, 12);
                // A second read of the same range must replace the channel data and marks, not add
                // a second copy to them.
                block.ReadChannelData(0, 12);

                Assert.Equal(new short[] { 1, 2, 3 }, block.Channels[0].Data);
                Assert.Equal(new[] { "A", "B", "C" }, block.EventMarkData);
            }
        }
    }
}
