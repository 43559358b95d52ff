/*
 * Writes a three-second, two-channel exam into a temporary folder through SignumDataAccess and
 * reads it back through DataSupplier in two ways: page by page through a bipolar montage, and as
 * one raw read over a data access that stops giving samples after its first second. Each test
 * instance creates its own folder in the constructor and deletes it with its contents in Dispose,
 * so exam files of different tests never share a folder. Second and Setup supply the samples and
 * the amplifier setup that _WriteExam stores, and the expected values in both tests follow from
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralvaTra.Branding;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    /// <summary>A Signum file that reads at most its first second; reads after it give an info packet.</summary>
    public class OneSecondDataAccess : SignumDataAccess
    {
        /// <summary>
        /// Only a read at or before the first segment's start gives samples, and its duration is
        /// capped at one second; any later read returns the labels as an InfoPacket.
        /// </summary>
        protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet)
        {
            // The comparison is strict, so a read exactly at the start still reaches the base
            // class; a read at start + 1 s does not.
            if (dateTime > Segments.GetStartTime(0))
                packet = new InfoPacket(Labels);
            else
                base._Read(dateTime, Math.Min(duration, 1), labels, out packet);
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so each test gets a
    /// fresh folder.
    /// </summary>
    public class DataSupplierTests : IDisposable
    {
        /// <summary>
        /// Samples per second per channel, so each one-second packet and each one-second page holds
        /// 256 samples.
        /// </summary>
        private const int Rate = 256;
        private static readonly string[] Channels = { "Fp1", "Fp2" };
        private static readonly DateTime Start = new DateTime(2024, 1, 2, 3, 4, 5);
        /// <summary>
        /// The GUID in "N" format makes the folder name unique for each instance.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "013ds_" + Guid.NewGuid().ToString("N"));

        public DataSupplierTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>One second of Fp1 = 10 + n % 50 µV and Fp2 = 2 µV (stored as short at 0.1 µV).</summary>
        private static StoragePacket Second(DateTime timestamp)
        {
            var packet = new StoragePacket { Timestamp = timestamp, Duration = TimeSpan.FromSeconds(1), BaseSamplingRate = new SamplingRate(Rate) };
            for (int c = 0; c < Channels.Length; c++)
            {
                // The series stores shorts with a resolution of 0.1, and the channel's position c
                // is its index.
                var serie = new StorageSerieShort(Channels[c], (short)c, new SamplingRate(Rate), 0, 0.1, SeriesDescriptions.FENVEZA);
                // Fp1 stores 100 + 10 * (n % 50), e.g. n = 3 gives 130, read as 13 µV; Fp2 stores
                // 20, read as 2 µV.
                serie.Add(Enumerable.Range(0, Rate).Select(n => (short)(c == 0 ? 100 + 10 * (n % 50) : 20)).ToArray());
                packet.Add(serie);
            }
            return packet;
        }

        private static AmplifierSetup Setup()
        {
            // One input per channel; ChannelDescription i refers to input i by its id.
            var inputs = Channels.Select(name => new AmplifierInput { AmplifierInputId = Guid.NewGuid() }).ToArray();
            return new AmplifierSetup
            {
                Name = "test",
                AmplifierSetupId = Guid.NewGuid(),
                CommonSamplingRate = new SamplingRate(Rate),
                Channels = new ChannelDescriptions(Channels.Select((name, i) => new ChannelDescription
                {
                    Name = name, AmplifierInputId = inputs[i].AmplifierInputId, ChannelIndex = (short)i, LabelType = "FENVEZA",
                    TraceName = name + "-Ref", SamplingRate = new SamplingRate(Rate), Resolution = 0.1, DataType = typeof(short).FullName,
                    SeriesDescriptionId = SeriesDescriptions.FENVEZA, DatasourceId = DatasourceTypes.RawData, PhysicalDimension = "uV",
                })),
                // after Channels: setting the amplifier resolves the channels' inputs
                Amplifier = new AmplifierDescription { AmplifierDescriptionId = Guid.NewGuid(), Name = "test amplifier", AmplifierInputs = inputs },
            };
        }

        /// <summary>An exam of three seconds written through the Signum file format (024).</summary>
        private string _WriteExam(Guid examId)
        {
            var path = Path.Combine(_dir, "exam" + BrandHelper.GetBrand().GetFENVEZAFileExtension());
            var access = new SignumDataAccess();
            // The first second goes in with StartRecording2, the next two through Write, so the
            // exam covers Start to Start + 3 s before StopRecording and Close.
            access.Create(examId, "tester", path);
            access.WriteInfo(DateTime.Now, new LabelCollection(Channels.Select(name => new Label(name, new SeriesDescription(SeriesDescriptions.FENVEZA), null))));
            access.StartRecording2(Setup(), Second(Start));
            access.Write(Second(Start.AddSeconds(1)));
            access.Write(Second(Start.AddSeconds(2)));
            access.StopRecording();
            access.Close();
            return path;
        }

        [Fact]
        public void DataSupplierReadsTheExamPageByPageThroughItsMontage()
        {
            var examId = Guid.NewGuid();
            var path = _WriteExam(examId);
            var displayId = ContextTypes.MontageTypeId.ReviewMontage;
            // The exam loads its data access by assembly and type name; here it is the plain
            // SignumDataAccess.
            var exam = new FENVEZAExam(Guid.NewGuid(), typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, null);
            Assert.True(exam.Open(examId, path, true));
            var supplier = new DataSupplier(DataSupplierTypes.RawDataSupplier2, displayId);
            supplier.Open(exam);
            supplier.SetInfo(exam.Labels);
            // the recorded segments bound the pages (as ClassifyHelper and ExamDataHashProvider set them)
            supplier.SetInfo(exam.Segments);
            // A single trace, Fp1 minus Fp2, so the first series of each page's DataPacket is that
            // difference.
            supplier.SetInfo(new Montage("Fp1-Fp2", Guid.NewGuid(), displayId, new[] { new MontageTrace("Fp1", "Fp2") }, 0));
            supplier.SetInfo(new AllChannelControl(100, 100, new Filter[0]));

            var pages = new List<DataSerie>();
            // One-second pages from Start; over three recorded seconds this gives three pages.
            supplier.StartContinuousRead(TimeSpan.FromSeconds(1), TimeSpan.Zero, Start);
            IPacket[] packets;
            // GetNext returns false once no page is left, and each page must hold exactly one
            // DataPacket.
            while (supplier.GetNext(out packets))
                pages.Add(packets.OfType<DataPacket>().Single()[0]);
            supplier.Close();
            exam.Close();

            Assert.Equal(3, pages.Count);
            foreach (var page in pages)
            {
                Assert.Equal(Rate, page.Count);
                // Fp1 - Fp2 = 10 + n % 50 - 2 µV; the filter stage reads 0.125 s ahead (its FIR delay),
                // which the recording does not have at the end of the last page
                int valid = page == pages.Last() ? Rate - Rate / 8 : Rate;
                for (int n = 0; n < valid; n++)
                    Assert.Equal(8 + n % 50, page.Samples[n], 6);
            }
        }

        [Fact]
        public void RawReadStopsAtAReadThatGivesNoTimePacket()
        {
            var examId = Guid.NewGuid();
            var path = _WriteExam(examId);
            // OneSecondDataAccess makes every read after the start give an info packet instead of
            // samples.
            var exam = new FENVEZAExam(Guid.NewGuid(), typeof(OneSecondDataAccess).Assembly.FullName, typeof(OneSecondDataAccess).FullName, null);
            Assert.True(exam.Open(examId, path, true));
            var supplier = new DataSupplier(DataSupplierTypes.RealRawDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
            supplier.Open(exam);
            supplier.SetInfo(exam.Labels);
            supplier.SetInfo(exam.Segments);

            // Asks for all three seconds, although only the first can come back as data.
            var packets = supplier.Read(Start, TimeSpan.FromSeconds(3));
            supplier.Close();
            exam.Close();

            // The early stop must not leave null entries in the returned array.
            Assert.DoesNotContain(null, packets);
            // the one second read before the info packet comes out
            Assert.Equal(Rate, Assert.Single(packets.OfType<DataPacket>())[0].Count);
        }
    }
}
