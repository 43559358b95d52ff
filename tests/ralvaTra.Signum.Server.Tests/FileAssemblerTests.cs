using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Recorder;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class FileAssemblerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own directory, so tests running in parallel share no files.
        /// Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _examPath = Path.Combine(Path.GetTempPath(), "013fa_" + Guid.NewGuid().ToString("N"));

        public FileAssemblerTests()
        {
            Directory.CreateDirectory(_examPath);
        }

        public void Dispose()
        {
            Directory.Delete(_examPath, true);
        }

        /// <summary>Uploads exam.e as a zip in 1000-byte chunks, then the end chunk with the zip's MD5.</summary>
        private static byte[] _Content()
        {
            var content = new byte[25000];
            // Seed 1 gives the same content on every run. Random bytes hardly compress, so the zip
            // still spans about 25 chunks of 1000 bytes.
            new Random(1).NextBytes(content);
            return content;
        }

        private Guid _Upload(FileAssembler assembler, byte[] content, Action<byte[]> corrupt)
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(source);
            File.WriteAllBytes(Path.Combine(source, "exam.e"), content);
            var zip = source + ".zip";
            ZipFile.CreateFromDirectory(source, zip);
            // The checksum is taken before corrupt runs, so a changed byte makes the reassembled
            // zip disagree with the checksum the end chunk announces.
            var checksum = Tools.GetChecksum(zip, FileShare.Read);
            var bytes = File.ReadAllBytes(zip);
            File.Delete(zip);
            Directory.Delete(source, true);
            corrupt(bytes);

            var fileId = Guid.NewGuid();
            // Chunk indexes count from 0, and the last chunk may be shorter than 1000 bytes. Only
            // the end chunk carries a checksum.
            for (int chunk = 0; chunk * 1000 < bytes.Length; chunk++)
                assembler.AddChunkToFile(fileId, chunk, bytes.Skip(chunk * 1000).Take(1000).ToArray(), null, "exam.e");
            // Index -1 with no data is the end chunk that starts verification.
            assembler.AddChunkToFile(fileId, -1, new byte[0], checksum, "exam.e");
            return fileId;
        }

        private static VerificationStatus _Wait(FileAssembler assembler, Guid fileId)
        {
            var until = DateTime.Now.AddSeconds(20);
            var status = assembler.GetVerifyStatus(fileId);
            // Verification runs in the background. Status 0 counts as not started, like Busy.
            // After 20 s the last status is returned, so the assert shows what it was.
            while ((status == VerificationStatus.Busy || status == 0) && DateTime.Now < until)
            {
                Thread.Sleep(50);
                status = assembler.GetVerifyStatus(fileId);
            }
            return status;
        }

        [Fact]
        public void ChunksOfAnUploadAreReassembledAndUnpacked()
        {
            var content = _Content();
            var assembler = new FileAssembler(_examPath);

            var fileId = _Upload(assembler, content, bytes => { });

            Assert.Equal(VerificationStatus.Succeeded, _Wait(assembler, fileId));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_examPath, "exam.e")));
        }

        [Fact]
        public void ACorruptChunkFailsVerificationAndLeavesNoFile()
        {
            var content = _Content();
            var assembler = new FileAssembler(_examPath);

            // Byte 1500 lies in the second chunk.
            var fileId = _Upload(assembler, content, bytes => bytes[1500] ^= 0xFF);

            Assert.Equal(VerificationStatus.Failed, _Wait(assembler, fileId));
            Assert.False(File.Exists(Path.Combine(_examPath, "exam.e")));
        }

        [Fact]
        public void AFileAlreadyInPlaceIsVerifiedWhenFinishedAgainAfterARestart()
        {
            var path = Path.Combine(_examPath, "exam.e");
            File.WriteAllBytes(path, _Content());
            var assembler = new FileAssembler(_examPath);
            var fileId = Guid.NewGuid();

            // No chunks are sent. The end chunk alone, carrying the checksum of the file already
            // in place, must verify it.
            assembler.AddChunkToFile(fileId, -1, new byte[0], Tools.GetChecksum(path, FileShare.Read), "exam.e");

            Assert.Equal(VerificationStatus.Succeeded, _Wait(assembler, fileId));
        }

        [Fact]
        public void ARepeatedFinalizeLeavesTheVerifiedFileClosed()
        {
            var assembler = new FileAssembler2(_examPath);
            var fileId = Guid.NewGuid();
            // Here the checksum is the length prefix followed by the expected length, 1000, which
            // equals the one chunk sent.
            var checksum = VideoPacket.FileLengthString + "1000";
            assembler.AddChunkToFile(fileId, 0, new byte[1000], null, "video.avi");
            assembler.AddChunkToFile(fileId, -1, new byte[0], checksum, "video.avi");
            Assert.Equal(VerificationStatus.Succeeded, _Wait(assembler, fileId));

            // the client repeats the finalize call
            assembler.AddChunkToFile(fileId, -1, new byte[0], checksum, "video.avi");

            // nothing holds the file open any more
            using (File.Open(Path.Combine(_examPath, "video.avi"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }
    }
}
