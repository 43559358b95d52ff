/*
 * Tests a file that holds several named streams. A file is created with a type GUID, streams are
 * added, written, flushed and closed, and then the file is reopened read-only or read-write and
 * read back. The tests also cover interleaved growth, truncation, a reader picking up a writer's
 * later appends through RefreshRead, and exclusive per-stream locks. Each test instance gets its
 * own temporary path, which Dispose deletes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Toolbox.StructuredFile;
using Xunit;

#pragma warning disable xUnit1031 // the lock is a Monitor: the test must stay on one thread

namespace Toolbox.StructuredFile.Tests
{
    public class StructuredFileStreamTests : IDisposable
    {
        /// <summary>
        /// The file-type GUID is given to New and checked by Open. A StructuredFileStream built
        /// with any other GUID refuses the file with InvalidDataException.
        /// </summary>
        private static readonly Guid _type = new Guid("6E1C2F0A-5B7D-4C8E-9A21-3D4F5B6C7D8E");
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sfs");

        public void Dispose()
        {
            File.Delete(_path);
        }

        /// <summary>
        /// Rewinds to the start and reads the whole stream in one Read call, so it relies on that
        /// call returning every byte.
        /// </summary>
        private static byte[] ReadAll(Stream s)
        {
            var b = new byte[s.Length];
            s.Position = 0;
            s.Read(b, 0, b.Length);
            return b;
        }

        /// <summary>
        /// Byte i is (i·7 + seed) truncated to 8 bits, so Bytes(3, 1) is 1, 8, 15, and different
        /// seeds give different contents.
        /// </summary>
        private static byte[] Bytes(int count, int seed)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        [Fact]
        public void NamedStreamsWrittenClosedAndReopenedReadBack()
        {
            var file = new StructuredFileStream(_type);
            file.New(_path);
            var header = file.AddStream("Header", 1024);
            var events = file.AddStream("Events", 1024);
            header.Write(Encoding.UTF8.GetBytes("<header/>"), 0, 9);
            events.Write(Encoding.UTF8.GetBytes("<events/>"), 0, 9);
            file.Flush(true);
            file.Close();

            var reopened = new StructuredFileStream(_type);
            // With true the file opens read-only, as IsReadOnly then confirms. Only the two
            // streams that were added exist.
            reopened.Open(_path, true);

            Assert.True(reopened.IsReadOnly);
            Assert.False(reopened.HasStream("Segments"));
            Assert.Equal("<header/>", Encoding.UTF8.GetString(ReadAll(reopened.GetStream("Header"))));
            Assert.Equal("<events/>", Encoding.UTF8.GetString(ReadAll(reopened.GetStream("Events"))));
            reopened.Close();
        }

        [Fact]
        public void OpenWithAnotherFileTypeGuidIsRefused()
        {
            var file = new StructuredFileStream(_type);
            file.New(_path);
            file.Close();

            var other = new StructuredFileStream(Guid.NewGuid());
            Assert.Throws<InvalidDataException>(() => other.Open(_path, true));
        }

        [Fact]
        public void StreamsGrownPastOnePartitionReadBackWhole()
        {
            var a = Bytes(1000, 1);
            var b = Bytes(700, 2);

            var file = new StructuredFileStream(_type);
            file.New(_path);
            var sa = file.AddStream("A", 64);
            var sb = file.AddStream("B", 100);
            // Interleaved writes make the partitions of A and B alternate in the file.
            for (int i = 0; i < 10; i++)
            {
                // Ten rounds of 100 bytes to A and 70 bytes to B write all 1000 and 700 bytes.
                // These totals are far beyond the 64 and 100 given when the streams were added.
                sa.Write(a, i * 100, 100);
                sb.Write(b, i * 70, 70);
            }
            file.Close();

            var reopened = new StructuredFileStream(_type);
            reopened.Open(_path, false);
            Assert.Equal(a, ReadAll(reopened.GetStream("A")));
            Assert.Equal(b, ReadAll(reopened.GetStream("B")));
            reopened.Close();
        }

        [Fact]
        public void StreamCutToZeroAndRewrittenKeepsOnlyTheNewContent()
        {
            var file = new StructuredFileStream(_type);
            file.New(_path);
            var s = file.AddStream("Events", 32);
            s.Write(Bytes(200, 3), 0, 200);
            s.SetLength(0);
            // The position is reset explicitly after the cut, so the 10 new bytes land at offset 0
            // and none of the old 200 bytes remain.
            s.Position = 0;
            s.Write(Bytes(10, 4), 0, 10);
            file.Close();

            var reopened = new StructuredFileStream(_type);
            reopened.Open(_path, true);
            Assert.Equal(Bytes(10, 4), ReadAll(reopened.GetStream("Events")));
            reopened.Close();
        }

        [Fact]
        public void ReaderRefreshSeesWhatTheWriterAppendedAfterTheReaderOpened()
        {
            var writer = new StructuredFileStream(_type);
            writer.New(_path);
            var ws = writer.AddStream("DataBlocks", 16);
            ws.Write(Bytes(10, 5), 0, 10);
            // Flushing makes the first 10 bytes visible to a reader that opens the file
            // afterwards.
            writer.Flush();

            var reader = new StructuredFileStream(_type);
            reader.Open(_path, true);
            var rs = (PartStream)reader.GetStream("DataBlocks");
            Assert.Equal(10, rs.Length);

            ws.Write(Bytes(50, 6), 0, 50);
            writer.Flush();

            // RefreshRead rereads the stream from the file and returns its whole content: the 10
            // original bytes followed by the 50 appended.
            Assert.Equal(Bytes(10, 5).Concat(Bytes(50, 6)).ToArray(), rs.RefreshRead());
            reader.Close();
            writer.Close();
        }

        [Fact]
        public void StreamLockKeepsOtherThreadsOutUntilDisposed()
        {
            var file = new StructuredFileStream(_type);
            file.New(_path);
            var s = (PartStream)file.AddStream("Events", 1024);

            Task other;
            using (s.GetStreamLock(FileAccessor.lockType.Exclusive))
            {
                Assert.True(s.IsLocked);
                other = Task.Run(() => { using (s.GetStreamLock(FileAccessor.lockType.Exclusive)) { } });
                // The other task must still be blocked 200 ms later while this thread holds the
                // exclusive lock. It gets through only once the using block releases that lock.
                Assert.False(other.Wait(200));
            }
            Assert.True(other.Wait(5000));
            Assert.False(s.IsLocked);
            file.Close();
        }
    }
}
