/*
 * Checks the standalone side without a reader server: the config cache with and without a config
 * server, and the standalone reader and exam on an EDF exported from the fixture exam.
 * ThrowingReader fakes a config server whose every call fails, to show which failures the cache
 * turns into null. The reader tests pass infos to a supplier as serialized data contracts keyed by
 * info type and supplier id, then read packets by that id. The conversion test writes the EDF back
 * to the Signum format and reopens it with the standalone exam.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ralvaTra.Branding;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.FileFormats.Tests;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.Standalone.Tests
{
    public class StandaloneTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "standalone_" + Guid.NewGuid().ToString("N"));

        public StandaloneTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>A config server reader whose GetConfigInfo throws the given exception.</summary>
        private class ThrowingReader : RealProxy
        {
            /// <summary>
            /// The exception given back for every call made through the proxy.
            /// </summary>
            private readonly Exception _error;
            public ThrowingReader(Exception error) : base(typeof(IReader)) { _error = error; }
            public override IMessage Invoke(IMessage msg)
            {
                // Every call on the transparent proxy, whatever the method, ends in a
                // ReturnMessage holding the exception, so the caller sees it thrown.
                return new ReturnMessage(_error, (IMethodCallMessage)msg);
            }
        }

        /// <summary>
        /// Without a config server the default perspective opens on a montage and an event palette
        /// that the same cache supplies.
        /// </summary>
        [Fact]
        public void DefaultPerspectiveUsesMontageAndPaletteOfTheCache()
        {
            // Null reader and null version mean no config server, so all infos come from the
            // built-in configuration.
            var cache = new StandaloneConfigCache(null, null);

            // Single also asserts that exactly one perspective is supplied.
            var perspective = (Perspective)cache.GetConfigInfo(InfoTypes.PerspectiveInfo).Single();
            var montages = cache.GetConfigInfo(InfoTypes.MontageInfo).Cast<Montage>();
            var palettes = cache.GetConfigInfo(InfoTypes.EventPaletteInfo).Cast<EventPalette>();

            // The perspective's montage id and palette id must each match an entry of the same
            // cache.
            Assert.Contains(montages, m => m.MontageId == perspective.MontageId);
            Assert.Contains(palettes, p => p.EventPaletteId == perspective.EventPaletteId);
        }

        [Fact]
        public void ConfigServerThatDoesNotKnowTheInfoGivesNullOtherErrorsAreThrown()
        {
            // The two proxies differ in their exception: one is a plain Exception with the message
            // "Unrecognized info type", the other an InvalidOperationException.
            var unknown = new StandaloneConfigCache((IReader)new ThrowingReader(new Exception("Unrecognized info type")).GetTransparentProxy(), new Version(1, 1));
            var broken = new StandaloneConfigCache((IReader)new ThrowingReader(new InvalidOperationException("down")).GetTransparentProxy(), new Version(1, 1));

            // The first must come back as null, and the second must propagate out of
            // GetConfigInfo.
            Assert.Null(unknown.GetConfigInfo(InfoTypes.MontageInfo));
            Assert.Throws<InvalidOperationException>(() => broken.GetConfigInfo(InfoTypes.MontageInfo));
        }

        /// <summary>The Signum exam of the fixture exported to EDF.</summary>
        private string _WriteEdf()
        {
            var examId = Guid.NewGuid();
            // The fixture exam written by ExamFixture.Write is opened through the verifying access
            // and exported to EDF. The finally block closes the source even when the export
            // throws.
            var source = new SignumDataAccessWithVerification();
            Assert.True(source.Open(examId, ExamFixture.Write(_dir, examId), true));
            var edfPath = Path.Combine(_dir, "exam.edf");
            try
            {
                new EdfDataAccess().CreateFrom(source, new PatientInfo { Id = "P1" }, new ExamInfo { ExamId = examId, Id = "E1", RecordedDate = ExamFixture.Start }, new VisitInfo(), edfPath, new TaskProgress());
            }
            finally
            {
                source.Close();
            }
            return edfPath;
        }

        private static void _SetInfo(StandaloneReader reader, Guid infoType, object info, Guid supplier)
        {
            // Serializes the data contract with the info's runtime type, so the reader receives
            // the concrete class rather than the declared object type.
            reader.SetInfo(Tools.DataContractSerialize(info, info.GetType(), false), infoType, supplier);
        }

        /// <summary>
        /// The standalone reader opens an EDF file as the view models do (with an empty access
        /// code), gives its segments and pages its samples through a data supplier.
        /// </summary>
        [Fact]
        public void StandaloneReaderOpensAnEdfFileAndReadsItsInfosAndPackets()
        {
            using (var reader = new StandaloneReader(_WriteEdf(), new Version(1, 1)))
            {
                Assert.True(reader.Open(Guid.Empty));
                var segments = Tools.DataContractDeserialize<Segments>(reader.GetExamData(InfoTypes.Segments));
                Assert.Equal(ExamFixture.Start, segments.First().StartTime);

                // The supplier is identified by the Guid returned here; every following SetInfo
                // and ReadPackets call names it.
                var supplier = reader.NewDataSupplier(DataSupplierTypes.RawDataSupplier, ExamFixture.DisplayId);
                var display = DisplayInfo.CreateWithDefaults();
                display.SetDuration(TimeSpan.FromSeconds(1));
                _SetInfo(reader, InfoTypes.DisplayInfo, display, supplier);
                _SetInfo(reader, InfoTypes.Segments, new Segments(segments, true), supplier);
                _SetInfo(reader, InfoTypes.MontageInfo, new Montage("test", Guid.NewGuid(), ExamFixture.DisplayId, new[] { new MontageTrace("Fp1"), new MontageTrace("Fp2") }, 0), supplier);
                _SetInfo(reader, InfoTypes.AllChannelInfo, new AllChannelControl(100, 100), supplier);

                // One second from the fixture's start must yield exactly one data packet, with the
                // fixture's channels in order.
                var packet = Assert.Single(reader.ReadPackets(ExamFixture.Start, TimeSpan.FromSeconds(1), supplier).OfType<DataPacket>());
                Assert.Equal(ExamFixture.Channels, packet.Select(s => s.Name));
                // within one step (0.1 µV) of the recording's resolution, which the EDF export rescales
                Assert.Equal(0.1 * ExamFixture.Sample(1, 5), packet[1].Samples[5], 0.1);
            }
        }

        /// <summary>
        /// The opened EDF file is exported to the own (Signum) format, which opens and gives back
        /// the channels and samples.
        /// </summary>
        [Fact]
        public void StandaloneReaderConvertsTheEdfFileToTheOwnFormat()
        {
            var edfPath = _WriteEdf();
            var target = Path.Combine(_dir, "converted" + BrandHelper.GetBrand().GetFENVEZAFileExtension());
            using (var reader = new StandaloneReader(edfPath, new Version(1, 1)))
            {
                Assert.True(reader.Open(Guid.Empty));
                // ConvertFile runs while the reader is open; the using block disposes the reader
                // before the converted file is reopened.
                reader.ConvertFile(target, new ExamInfo { ExamId = Guid.NewGuid(), Id = "E1", Path = edfPath, RecordedDate = ExamFixture.Start }, new PatientInfo { Id = "P1" });
            }

            // The standalone exam gets no data access names, and a config cache with no config
            // server.
            var exam = new StandaloneFENVEZAExam(Guid.NewGuid(), null, null, new StandaloneConfigCache(null, null));
            Assert.True(exam.Open(Guid.NewGuid(), target, true));
            try
            {
                exam.Read(ExamFixture.Start, 1, null, out IPacket packet);
                var storage = (StoragePacket)packet;
                Assert.Equal(ExamFixture.Channels, storage.Select(s => s.Name));
                // The converted samples must equal the fixture's values exactly over the first
                // second (n = 0 to Rate − 1). The EDF read above allows one 0.1 µV step instead.
                Assert.Equal(Enumerable.Range(0, ExamFixture.Rate).Select(n => ExamFixture.Sample(1, n)), ((StorageSerieShort)storage[1]).Samples);
            }
            finally
            {
                exam.Close();
            }
        }

        /// <summary>
        /// EDF open: the standalone exam opens an EDF file by its extension with the built-in
        /// configuration (no config server) and reads back its channels and samples.
        /// </summary>
        [Fact]
        public void StandaloneExamOpensAnEdfFileWithTheBuiltInConfig()
        {
            var edfPath = _WriteEdf();

            var exam = new StandaloneFENVEZAExam(Guid.NewGuid(), null, null, new StandaloneConfigCache(null, null));
            // The path ends in .edf, and the exam opens it with no data access type named.
            Assert.True(exam.Open(Guid.NewGuid(), edfPath, true));
            try
            {
                exam.Read(ExamFixture.Start, 1, null, out IPacket packet);
                var storage = (StoragePacket)packet;
                // Only the channel count is checked here, while channel 1's samples must match the
                // fixture exactly.
                Assert.Equal(ExamFixture.Channels.Length, storage.Count());
                Assert.Equal(Enumerable.Range(0, ExamFixture.Rate).Select(n => ExamFixture.Sample(1, n)), ((StorageSerieShort)storage[1]).Samples);
            }
            finally
            {
                exam.Close();
            }
        }
    }
}
