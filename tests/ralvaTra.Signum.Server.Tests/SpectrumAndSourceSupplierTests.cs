/*
 * Writes short two-channel exams of known sines into a per-test temporary directory, reopens them
 * as exams and reads them through data suppliers to check the spectrum chain and the source
 * (unmixing) chain. Each test builds the exam with _OpenExam and then a supplier with
 * _OpenSupplier, reads one span, and closes the supplier before the exam. The source test fills
 * StoredMatricesDataAccess.Stored before opening, because the exam creates its data access itself
 * from the type's assembly and full name. Expected values are computed again from Sample and
 * rounded as the storage rounds them, so they match the stored shorts.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Branding;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.Server.Packets;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    /// <summary>A Signum file whose source matrices are the ones the test stores.</summary>
    public class StoredMatricesDataAccess : SignumDataAccess
    {
        /// <summary>
        /// Static because the exam creates this type by name, so the test cannot hand it an
        /// instance. Entries must be in ascending Timestamp order for ReadMatrix's LastOrDefault to
        /// find the latest one.
        /// </summary>
        public static MatrixPacket[] Stored = new MatrixPacket[0];

        public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
        {
            // Picks the latest matrix at or before the asked time. With matrices at 0 s and 8 s, a
            // read at 7 s gets the first and a read at 9 s the second. Before the first matrix, or
            // with the empty array, it gives null.
            return Stored.LastOrDefault(m => m.Timestamp <= timestamp);
        }
    }

    public class SpectrumAndSourceSupplierTests : IDisposable
    {
        private const int Rate = 256;
        private static readonly string[] Channels = { "Fp1", "Fp2" };
        private static readonly DateTime Start = new DateTime(2024, 1, 2, 3, 4, 5);
        /// <summary>
        /// A fresh directory for each test instance, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "013ss_" + Guid.NewGuid().ToString("N"));
        private readonly Guid _examId = Guid.NewGuid();
        private static readonly Guid DisplayId = ContextTypes.MontageTypeId.ReviewMontage;

        public SpectrumAndSourceSupplierTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Fp1 = 50 µV 10 Hz sine, Fp2 = 20 µV 3 Hz sine (stored as short at 0.1 µV).</summary>
        private static double Sample(int channel, int n)
        {
            // Channel 0 at n = 32 gives 50·sin(2π·10·32/256) = 50·sin(2.5π) = 50 µV.
            return channel == 0 ? 50 * Math.Sin(2 * Math.PI * 10 * n / Rate) : 20 * Math.Sin(2 * Math.PI * 3 * n / Rate);
        }

        private static StoragePacket Second(int second)
        {
            var packet = new StoragePacket { Timestamp = Start.AddSeconds(second), Duration = TimeSpan.FromSeconds(1), BaseSamplingRate = new SamplingRate(Rate) };
            for (int c = 0; c < Channels.Length; c++)
            {
                // Resolution 0.1 makes one stored step 0.1 µV, the same Resolution that Setup's
                // channel descriptions declare.
                var serie = new StorageSerieShort(Channels[c], (short)c, new SamplingRate(Rate), 0, 0.1, SeriesDescriptions.FENVEZA);
                // Sample indices continue across seconds (second 2 covers n = 512 to 767), so the
                // sine has no jump at packet borders. Values are stored in 0.1 µV steps, so 50 µV
                // becomes 500.
                serie.Add(Enumerable.Range(second * Rate, Rate).Select(n => (short)Math.Round(10 * Sample(c, n))).ToArray());
                packet.Add(serie);
            }
            return packet;
        }

        private static AmplifierSetup Setup()
        {
            // One amplifier input per channel; each channel description below points to its input
            // through AmplifierInputId.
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
                Amplifier = new AmplifierDescription { AmplifierDescriptionId = Guid.NewGuid(), Name = "test amplifier", AmplifierInputs = inputs },
            };
        }

        /// <summary>An exam of the given seconds written through the Signum file format (024), opened as the reader opens it.</summary>
        private FENVEZAExam _OpenExam(int seconds, Type dataAccessType)
        {
            var path = Path.Combine(_dir, "exam" + BrandHelper.GetBrand().GetFENVEZAFileExtension());
            var access = new SignumDataAccess();
            // The steps run in this order: create, write the labels, start the recording with
            // second 0, write the rest, stop, close. The file is reopened for reading only after
            // Close.
            access.Create(_examId, "tester", path);
            // the exam's labels name the sources too (the reader passes the exam's labels down the chain)
            access.WriteInfo(DateTime.Now, new LabelCollection(Channels.Select(name => new Label(name, SeriesDescriptions.FENVEZA))
                .Concat(new[] { new Label("Source1", SeriesDescriptions.FENVEZASource), new Label("Source2", SeriesDescriptions.FENVEZASource) })));
            access.StartRecording2(Setup(), Second(0));
            // Second 0 already went into StartRecording2, so the loop adds seconds 1 to seconds −
            // 1 and the exam spans exactly the given seconds.
            for (int s = 1; s < seconds; s++)
                access.Write(Second(s));
            access.StopRecording();
            access.Close();

            // The data access is named by type, which is how the source test gets
            // StoredMatricesDataAccess's ReadMatrix behind the exam.
            var exam = new FENVEZAExam(Guid.NewGuid(), dataAccessType.Assembly.FullName, dataAccessType.FullName, null);
            Assert.True(exam.Open(_examId, path, true));
            return exam;
        }

        private DataSupplier _OpenSupplier(Guid supplierType, FENVEZAExam exam, params MontageTrace[] traces)
        {
            var supplier = new DataSupplier(supplierType, DisplayId);
            // The supplier is opened on the exam before it receives the exam's labels and
            // segments, then the montage of the given traces and a channel control with no
            // filters.
            supplier.Open(exam);
            supplier.SetInfo(exam.Labels);
            supplier.SetInfo(exam.Segments);
            supplier.SetInfo(new Montage("test", Guid.NewGuid(), DisplayId, traces, 0));
            supplier.SetInfo(new AllChannelControl(100, 100, new Filter[0]));
            return supplier;
        }

        private static MatrixPacket Matrix(int second, double a, double b, double c, double d)
        {
            // Fills the 2×2 matrix row by row: a and b form the first row, c and d the second.
            var matrix = new MatrixPacket(2, 2) { Timestamp = Start.AddSeconds(second), SeriesDescriptionId = SeriesDescriptions.FENVEZA };
            matrix[0, 0] = a;
            matrix[0, 1] = b;
            matrix[1, 0] = c;
            matrix[1, 1] = d;
            return matrix;
        }

        [Fact]
        public void SpectrumSupplierGivesOneSpectrumPerTraceWithItsSinePeak()
        {
            var exam = _OpenExam(4, typeof(SignumDataAccess));
            var supplier = _OpenSupplier(DataSupplierTypes.SpectrumDataSupplier, exam, new MontageTrace("Fp1"), new MontageTrace("Fp2"));
            // At 256 samples per second, 0.5 Hz bins put 10 Hz in bin 20 and 3 Hz in bin 6, so
            // each peak lies exactly on a bin.
            supplier.SetInfo(new SpectrumInfo { FrequencyResolution = 0.5, WindowType = WindowType.Hann });

            var packets = supplier.Read(Start, TimeSpan.FromSeconds(4));
            supplier.Close();
            exam.Close();

            // only spectra come out (PsdFeaturesProvider takes the first packet as one)
            var spectra = Assert.IsType<SpectrumPacket>(Assert.Single(packets));
            Assert.Equal(Start, spectra.Timestamp);
            Assert.Equal(new[] { "Fp1", "Fp2" }, spectra.Select(s => s.Name));
            Assert.All(spectra, s => Assert.Equal(0.5, s.FrequencyResolution, 9));
            // The Nyquist frequency is half the rate: 256 / 2 = 128 Hz.
            Assert.Equal(128, spectra[0].NyquistFrequency(), 9);
            Assert.Equal(10, spectra[0].PeakFrequency(), 9);
            Assert.Equal(3, spectra[1].PeakFrequency(), 9);
        }

        [Fact]
        public void SourceSupplierUnmixesEachMatrixBlockWithItsStoredMatrix()
        {
            // one matrix for the block from 0 s, another for the block from 8 s
            StoredMatricesDataAccess.Stored = new[] { Matrix(0, 1, 1, 1, -1), Matrix(8, 2, 0, 0, 2) };
            // Ten seconds, so the read spans both matrix blocks.
            var exam = _OpenExam(10, typeof(StoredMatricesDataAccess));
            var supplier = _OpenSupplier(DataSupplierTypes.ICARawDataSupplier, exam, new MontageTrace("Source1"), new MontageTrace("Source2"));

            var packet = Assert.Single(supplier.Read(Start, TimeSpan.FromSeconds(10)).OfType<DataPacket>());
            supplier.Close();
            exam.Close();

            Assert.Equal(new[] { "Source1", "Source2" }, packet.Select(s => s.Name));
            // Samples 100 and 1892 fall before the 8 s border (n = 2048); samples 2148 and 2404
            // fall after it.
            foreach (int n in new[] { 100, 7 * Rate + 100, 8 * Rate + 100, 9 * Rate + 100 })
            {
                // Rounding 10 × the sine and dividing by 10 gives the µV value the exam holds
                // after storing it as 0.1 µV steps.
                double fp1 = Math.Round(10 * Sample(0, n)) / 10, fp2 = Math.Round(10 * Sample(1, n)) / 10;
                // The first matrix, [1 1; 1 −1], gives Source1 = Fp1 + Fp2 and Source2 = Fp1 −
                // Fp2. The second, [2 0; 0 2], doubles each channel.
                Assert.Equal(n < 8 * Rate ? fp1 + fp2 : 2 * fp1, packet[0].Samples[n], 6);
                Assert.Equal(n < 8 * Rate ? fp1 - fp2 : 2 * fp2, packet[1].Samples[n], 6);
            }
        }

        [Fact]
        public void SourceSupplierFailsWhereNoSourceMatrixIsStored()
        {
            // a Signum file stores no source matrices: the exam reads none
            var exam = _OpenExam(2, typeof(SignumDataAccess));
            var supplier = _OpenSupplier(DataSupplierTypes.ICARawDataSupplier, exam, new MontageTrace("Fp1"));

            // With plain SignumDataAccess no matrix exists for the asked time, so Read must throw.
            // The supplier and the exam are closed after the assertion.
            var error = Assert.Throws<InvalidOperationException>(() => supplier.Read(Start, TimeSpan.FromSeconds(2)));
            Assert.Contains("No source matrix", error.Message);
            supplier.Close();
            exam.Close();
        }
    }
}
