/*
 * Checks the native exam format end to end. Fixture exams are written into a per-instance
 * temporary directory and opened through the verifying access class. That class must report both
 * segments, the channel labels, the samples, the event and the as-recorded montage. It must pass a
 * CRC check on unchanged data and fail it once one sample is altered. Another test rewrites the
 * block XML of a fresh file into an older shape without an amplifier setup and checks that it
 * still opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ralvaTra.Branding;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using Toolbox.StructuredFile;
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
                // The exam end must be one second past the second segment's start, the end of the
                // last segment.
                Assert.Equal(new[] { ExamFixture.Start, ExamFixture.SecondSegment }, access.Segments.Select(s => s.StartTime));
                Assert.Equal(ExamFixture.SecondSegment.AddSeconds(1), access.Segments.ExamEndTime);
                Assert.Equal(ExamFixture.Channels, access.Labels.Select(l => l.Name));

                var packet = Read(access, ExamFixture.Start, 2);
                for (int c = 0; c < ExamFixture.Channels.Length; c++)
                    Assert.Equal(Enumerable.Range(0, 2 * ExamFixture.Rate).Select(n => ExamFixture.Sample(c, n)), ((StorageSerieShort)packet[c]).Samples);

                // Verification info is looked up by time, and a packet read straight from the file
                // must verify fully, with unverified at 0.
                Assert.True(access.HasExamDataVerificationInfo(ExamFixture.Start));
                Assert.True(access.VerifyExamDataIntegrity(packet, out double unverified));
                Assert.Equal(0, unverified, 3);

                var events = (EventCollection)access.ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);
                var evt = events.Single(e => e.Annotation == "eyes closed");
                Assert.Equal(ExamFixture.Start.AddSeconds(1), evt.StartTime);

                // The as-recorded montage for the fixture's display id must be the single
                // "Referential" montage with one trace per channel.
                var montage = access.GetAsRecordedMontageCollection(ExamFixture.DisplayId).Single();
                Assert.Equal("Referential", montage.Name);
                Assert.Equal(ExamFixture.Channels.Length, montage.Traces.Count);
            }
            finally
            {
                access.Close();
            }
        }

        /// <summary>
        /// An older layout: the block holds its channel descriptions but no amplifier setup, and no
        /// montage was written.
        /// </summary>
        [Fact]
        public void FileWithoutMontagesWhoseBlockHasNoAmplifierSetupOpens()
        {
            var examId = Guid.NewGuid();
            var writer = new SignumDataAccess();
            // Labels are written first, then one packet is recorded, and StopRecording and Close
            // end the file before it is reopened raw below.
            var path = writer.Create(examId, "tester", Path.Combine(_dir, "legacy" + BrandHelper.GetBrand().GetFENVEZAFileExtension()));
            writer.WriteInfo(DateTime.Now, new LabelCollection(ExamFixture.Channels.Select(name => new Label(name, new SeriesDescription(SeriesDescriptions.FENVEZA), null))));
            writer.StartRecording2(ExamFixture.Setup(), ExamFixture.Packet(ExamFixture.Start, 0));
            writer.StopRecording();
            writer.Close();

            // The container is opened with this fixed Guid, and its DataBlocks stream is read
            // whole and decoded as UTF-8 XML.
            var file = new StructuredFileStream(new Guid("FF300ABB-505F-4C5A-866C-08867761CDF5"));
            file.Open(path, false);
            var blocks = file.GetStream("DataBlocks");
            var bytes = new byte[blocks.Length];
            blocks.Read(bytes, 0, bytes.Length);
            var xml = Encoding.UTF8.GetString(bytes);
            // Group 1 captures the namespace declaration of the amplifier setup element and group
            // 2 the inner XML of its Channels list; Success shows the written shape still matches.
            var setup = Regex.Match(xml, "<AmplifierSetup (xmlns:a=\"[^\"]*\")>.*<a:Channels>(.*)</a:Channels>.*</AmplifierSetup>");
            Assert.True(setup.Success);
            // The setup becomes a nil element, and the nil Descriptions element with the same
            // namespace declaration becomes a filled one holding the captured channels, giving
            // channel descriptions but no setup.
            xml = xml.Replace(setup.Value, "<AmplifierSetup i:nil=\"true\"/>")
                .Replace("<Descriptions i:nil=\"true\" " + setup.Groups[1].Value + "/>", "<Descriptions " + setup.Groups[1].Value + ">" + setup.Groups[2].Value + "</Descriptions>");
            bytes = Encoding.UTF8.GetBytes(xml);
            // SetLength(0) and Position 0 drop the old bytes, so a shorter rewritten XML leaves no
            // stale tail behind.
            blocks.SetLength(0);
            blocks.Position = 0;
            blocks.Write(bytes, 0, bytes.Length);
            file.Close();

            var access = new SignumDataAccess();
            // Open must succeed on this older layout, which also has no montages.
            Assert.True(access.Open(examId, path, true));
            access.Close();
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
                // Sample 10 of channel 1 was changed after the read, so the packet no longer
                // matches its stored CRC and verification must fail.
                Assert.False(access.VerifyExamDataIntegrity(packet, out _));
            }
            finally
            {
                access.Close();
            }
        }
    }
}
