using System;
using System.IO;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    public class SignumExamTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "signum_" + Guid.NewGuid().ToString("N"));

        public SignumExamTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static StoragePacket Read(SignumDataAccessWithVerification access, DateTime start, double seconds)
        {
            access.Read(start, seconds, null, out IPacket packet);
            return (StoragePacket)packet;
        }

        [Fact]
        public void WrittenExamPassesCrcAndReadsBackSegmentsSamplesEventsAndMontage()
        {
            var examId = Guid.NewGuid();
            var path = ExamFixture.Write(_dir, examId);

            var access = new SignumDataAccessWithVerification();
            Assert.True(access.Open(examId, path, true));
            try
            {
                // The ten-second jump between packets yields two segments, starting at Start and
                // at SecondSegment.
                Assert.Equal(new[] { ExamFixture.Start, ExamFixture.SecondSegment }, access.Segments.Select(s => s.StartTime));
                // The exam ends at the end of the last one-second packet.
                Assert.Equal(ExamFixture.SecondSegment.AddSeconds(1), access.Segments.ExamEndTime);
                Assert.Equal(ExamFixture.Channels, access.Labels.Select(l => l.Name));

                // Two seconds from Start spans the first two packets, so samples 0 to 511 must
                // come back unbroken.
                var packet = Read(access, ExamFixture.Start, 2);
                for (int c = 0; c < ExamFixture.Channels.Length; c++)
                    Assert.Equal(Enumerable.Range(0, 2 * ExamFixture.Rate).Select(n => ExamFixture.Sample(c, n)), ((StorageSerieShort)packet[c]).Samples);

                Assert.True(access.HasExamDataVerificationInfo(ExamFixture.Start));
                Assert.True(access.VerifyExamDataIntegrity(packet, out double unverified));
                // Zero unverified time, to three decimals: the whole read is covered by
                // verification data.
                Assert.Equal(0, unverified, 3);

                var events = (EventCollection)access.ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);
                var evt = events.Single(e => e.Annotation == "eyes closed");
                Assert.Equal(ExamFixture.Start.AddSeconds(1), evt.StartTime);

                var montage = access.GetAsRecordedMontageCollection(ExamFixture.DisplayId).Single();
                Assert.Equal("Referential", montage.Name);
                Assert.Equal(ExamFixture.Channels.Length, montage.Traces.Count);
            }
            finally
            {
                access.Close();
            }
        }

        [Fact]
        public void ChangedSampleFailsCrcVerification()
        {
            var examId = Guid.NewGuid();
            var path = ExamFixture.Write(_dir, examId);

            var access = new SignumDataAccessWithVerification();
            Assert.True(access.Open(examId, path, true));
            try
            {
                var packet = Read(access, ExamFixture.Start, 1);
                ((StorageSerieShort)packet[1]).SetSample(10, 12345);
                Assert.False(access.VerifyExamDataIntegrity(packet, out _));
            }
            finally
            {
                access.Close();
            }
        }
    }
}
