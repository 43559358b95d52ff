using System;
using System.IO;
using System.Threading;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Recorder;
using Toolbox.Utils.Interfaces;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class Mends47FileAssemblerTests : IDisposable
    {
        private readonly string _examPath = Path.Combine(Path.GetTempPath(), "013fa2_" + Guid.NewGuid().ToString("N"));

        public Mends47FileAssemblerTests()
        {
            Directory.CreateDirectory(_examPath);
        }

        public void Dispose()
        {
            Directory.Delete(_examPath, true);
        }

        [Fact]
        public void ARepeatedFinalizeLeavesTheVerifiedFileClosed()
        {
            var assembler = new FileAssembler2(_examPath);
            var fileId = Guid.NewGuid();
            var checksum = VideoPacket.FileLengthString + "1000";
            assembler.AddChunkToFile(fileId, 0, new byte[1000], null, "video.avi");
            assembler.AddChunkToFile(fileId, -1, new byte[0], checksum, "video.avi");
            var until = DateTime.Now.AddSeconds(20);
            while (assembler.GetVerifyStatus(fileId) != VerificationStatus.Succeeded && DateTime.Now < until)
                Thread.Sleep(50);
            Assert.Equal(VerificationStatus.Succeeded, assembler.GetVerifyStatus(fileId));

            // the client repeats the finalize call
            assembler.AddChunkToFile(fileId, -1, new byte[0], checksum, "video.avi");

            // nothing holds the file open any more
            using (File.Open(Path.Combine(_examPath, "video.avi"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }
    }
}
