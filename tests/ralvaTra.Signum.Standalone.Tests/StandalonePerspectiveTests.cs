/*
 * Exports the fixture's Signum exam to EDF in a per-test temporary directory, opens the EDF
 * through StandaloneReader, and checks that perspective info can be asked for on its own.
 * _WriteEdf opens the fixture exam, writes the EDF from it and closes the source in a finally
 * block, so the source is closed even when the export throws.
 */
using System;
using System.IO;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.FileFormats.Tests;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.Standalone.Tests
{
    public class StandalonePerspectiveTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "standalone_" + Guid.NewGuid().ToString("N"));

        public StandalonePerspectiveTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string _WriteEdf()
        {
            var examId = Guid.NewGuid();
            var source = new SignumDataAccessWithVerification();
            Assert.True(source.Open(examId, ExamFixture.Write(_dir, examId), true));
            var edfPath = Path.Combine(_dir, "exam.edf");
            try
            {
                // ExamInfo ties the export to the fixture's exam id and start time; the patient
                // and visit infos carry nothing beyond the patient id.
                new EdfDataAccess().CreateFrom(source, new PatientInfo { Id = "P1" }, new ExamInfo { ExamId = examId, Id = "E1", RecordedDate = ExamFixture.Start }, new VisitInfo(), edfPath, new TaskProgress());
            }
            finally
            {
                source.Close();
            }
            return edfPath;
        }

        /// <summary>
        /// The review asks for each config info type on its own (hash-checked cache), so the
        /// perspectives come without the montages.
        /// </summary>
        [Fact]
        public void PerspectivesAskedForWithoutMontagesAreReturned()
        {
            using (var reader = new StandaloneReader(_WriteEdf(), new Version(1, 1)))
            {
                // Guid.Empty serves as the access code.
                Assert.True(reader.Open(Guid.Empty));

                var info = reader.GetCachedConfigInfoMD5(InfoTypes.PerspectiveInfo, "");

                // The reply must carry the perspective info type and a non-empty info payload.
                Assert.Equal(InfoTypes.PerspectiveInfo, info.InfoType);
                Assert.NotEmpty(info.Info);
            }
        }
    }
}
