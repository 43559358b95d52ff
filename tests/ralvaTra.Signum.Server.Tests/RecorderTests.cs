using System;
using System.IO;
using System.Linq;
using ralvaTra.Branding;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class RecorderTests : IDisposable
    {
        private const int Rate = 256;
        private static readonly DateTime Start = new DateTime(2024, 1, 2, 3, 4, 5);
        /// <summary>
        /// Each test instance gets its own directory, so parallel runs share no exam files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "013rec_" + Guid.NewGuid().ToString("N"));

        /// <summary>The online import service writing into the exam the session holds (no patient service here).</summary>
        private class ExamRecorder : ralvaTra.Signum.Server.Recorder.Recorder
        {
            private class State : SessionStateBase { public State() : base(null) { } }
            /// <summary>
            /// The exam is set directly, so the recorder writes into the test's exam without a
            /// session to look it up.
            /// </summary>
            public ExamRecorder(FENVEZAExam exam) : base(Guid.NewGuid(), true) { _Exam = exam; }
            protected override SessionStateBase _GetSessionState() => new State();
        }

        public RecorderTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static StoragePacket Second(DateTime timestamp)
        {
            var packet = new StoragePacket { Timestamp = timestamp, Duration = TimeSpan.FromSeconds(1), BaseSamplingRate = new SamplingRate(Rate) };
            var serie = new StorageSerieShort("Fp1", 0, new SamplingRate(Rate), 0, 0.1, SeriesDescriptions.FENVEZA);
            // Each second restarts at 0 because 256 is not a multiple of 50. Sample 256 reads back
            // as 0, not 256 % 50 = 6.
            serie.Add(Enumerable.Range(0, Rate).Select(n => (short)(n % 50)).ToArray());
            packet.Add(serie);
            return packet;
        }

        private static AmplifierSetup Setup()
        {
            var input = new AmplifierInput { AmplifierInputId = Guid.NewGuid() };
            return new AmplifierSetup
            {
                Name = "home", AmplifierSetupId = Guid.NewGuid(), CommonSamplingRate = new SamplingRate(Rate),
                Channels = new ChannelDescriptions(new[] { new ChannelDescription
                {
                    // The channel is tied to the amplifier input by id, and its name Fp1 matches
                    // the serie in each packet.
                    Name = "Fp1", AmplifierInputId = input.AmplifierInputId, ChannelIndex = 0, LabelType = "FENVEZA", TraceName = "Fp1-Ref",
                    SamplingRate = new SamplingRate(Rate), Resolution = 0.1, DataType = typeof(short).FullName,
                    SeriesDescriptionId = SeriesDescriptions.FENVEZA, DatasourceId = DatasourceTypes.RawData, PhysicalDimension = "uV",
                } }),
                Amplifier = new AmplifierDescription { AmplifierDescriptionId = Guid.NewGuid(), Name = "home amplifier", AmplifierInputs = new[] { input } },
            };
        }

        /// <summary>
        /// The calls FENVEZAFileMonitorRecorderNic1 makes in BZip2 mode: plain infos (one of them null),
        /// then Stop + Start with the setup and the first packet, then WritePacket.
        /// </summary>
        [Fact]
        public void HomeRecorderTransferInBZip2IsWrittenToTheExam()
        {
            var examId = Guid.NewGuid();
            var path = Path.Combine(_dir, examId + BrandHelper.GetBrand().GetFENVEZAFileExtension());
            var exam = new FENVEZAExam(Guid.NewGuid(), typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, null);
            exam.Create(examId, "tester", path);
            var recorder = new ExamRecorder(exam);
            var compression = PacketCompression.BZip2;

            // A null notch info is sent on purpose, and the recorder must accept it without
            // failing.
            recorder.WriteInfo(ExtensionInfoTypes.NotchFrequencyInfo, Start, Tools.DataContractSerialize((NotchFrequencyInfo)null));
            recorder.WriteInfo(InfoTypes.LabelCollectionInfo, Start,
                Tools.DataContractSerialize(new LabelCollection(new[] { new Label("Fp1", new SeriesDescription(SeriesDescriptions.FENVEZA), null) })));
            // Stop comes before any Start, as the home recorder sends it, so Stop on a recorder
            // that is not running must be accepted.
            recorder.Stop();
            // The first second travels with Start. The compression byte tells the recorder how to
            // decode it and the packets that follow.
            recorder.Start(Tools.DataContractSerialize(Setup()), PacketSerializer.Serialize(Second(Start), compression), (byte)compression);
            var next = Second(Start.AddSeconds(1));
            recorder.WritePacket(next.PacketHeader.PacketType, PacketSerializer.Serialize(next, compression));
            recorder.Stop();
            // The exam is disposed so that the file can be opened again below.
            exam.Dispose();

            var written = new FENVEZAExam(Guid.NewGuid(), typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, null);
            Assert.True(written.Open(examId, path, true));
            // The packet sent with Start plus the one written afterwards make 2 s.
            Assert.Equal(2, written.Segments.ExamDuration.TotalSeconds);
            IPacket packet;
            var labels = written.Labels.ToArray();
            written.Read(Start, 2, labels, out packet);
            written.Close();
            Assert.Equal("Fp1", Assert.Single(labels).Name);
            // For sample n, the expected value is n % 256 % 50. For example, n = 300 gives 44 % 50
            // = 44.
            Assert.Equal(Enumerable.Range(0, 2 * Rate).Select(n => (short)(n % Rate % 50)), (short[])((StoragePacket)packet)[0].Samples);
        }
    }
}
