using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.FileFormats.Tests;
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
            private readonly Exception _error;
            public ThrowingReader(Exception error) : base(typeof(IReader)) { _error = error; }
            public override IMessage Invoke(IMessage msg)
            {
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
            var cache = new StandaloneConfigCache(null, null);

            var perspective = (Perspective)cache.GetConfigInfo(InfoTypes.PerspectiveInfo).Single();
            var montages = cache.GetConfigInfo(InfoTypes.MontageInfo).Cast<Montage>();
            var palettes = cache.GetConfigInfo(InfoTypes.EventPaletteInfo).Cast<EventPalette>();

            Assert.Contains(montages, m => m.MontageId == perspective.MontageId);
            Assert.Contains(palettes, p => p.EventPaletteId == perspective.EventPaletteId);
        }

        [Fact]
        public void ConfigServerThatDoesNotKnowTheInfoGivesNullOtherErrorsAreThrown()
        {
            var unknown = new StandaloneConfigCache((IReader)new ThrowingReader(new Exception("Unrecognized info type")).GetTransparentProxy(), new Version(1, 1));
            var broken = new StandaloneConfigCache((IReader)new ThrowingReader(new InvalidOperationException("down")).GetTransparentProxy(), new Version(1, 1));

            Assert.Null(unknown.GetConfigInfo(InfoTypes.MontageInfo));
            Assert.Throws<InvalidOperationException>(() => broken.GetConfigInfo(InfoTypes.MontageInfo));
        }

        /// <summary>
        /// EDF open: the standalone exam opens an EDF file by its extension with the built-in
        /// configuration (no config server) and reads back its channels and samples.
        /// </summary>
        [Fact]
        public void StandaloneExamOpensAnEdfFileWithTheBuiltInConfig()
        {
            var examId = Guid.NewGuid();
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

            var exam = new StandaloneFENVEZAExam(Guid.NewGuid(), null, null, new StandaloneConfigCache(null, null));
            Assert.True(exam.Open(Guid.NewGuid(), edfPath, true));
            try
            {
                exam.Read(ExamFixture.Start, 1, null, out IPacket packet);
                var storage = (StoragePacket)packet;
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
