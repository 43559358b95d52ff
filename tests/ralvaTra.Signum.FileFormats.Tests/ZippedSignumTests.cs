/*
 * Writes an exam with ExamFixture and opens it through ExportFENVEZAExam.
 * ZippedSignumDataAccess.CreateFrom then packs it into an .ieegz file. The zip's static info is
 * read back with ZippedExamInfoProvider, and a copy is opened for reading to check its segments
 * and first second of samples. The second test expects a request to open an .ieegz for writing to
 * throw NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.FileFormats.ZippedSignum;
using ralvaTra.Signum.Server;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    public class ZippedSignumTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ieegz_" + Guid.NewGuid().ToString("N"));

        public ZippedSignumTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ExamZippedToIeegzOpensAgainThroughItsStaticInfo()
        {
            var examId = Guid.NewGuid();
            var examPath = ExamFixture.Write(Directory.CreateDirectory(Path.Combine(_dir, "src")).FullName, examId);
            var zipPath = Path.Combine(_dir, "exam.ieegz");
            // Given SignumDataAccess's assembly name and full type name, which the zip's info
            // later reports as IDataAccessClassName.
            var exam = new ExportFENVEZAExam(examId, typeof(SignumDataAccess).Assembly.GetName().Name, typeof(SignumDataAccess).FullName, null);
            Assert.True(exam.Open(examId, examPath, true));
            try
            {
                // Inside try so the exported exam is closed even if zipping throws.
                new ZippedSignumDataAccess().CreateFrom(exam, new PatientInfo { Id = "P1" }, new ExamInfo { ExamId = examId, Id = "E1" }, new VisitInfo(), zipPath, new TaskProgress());
            }
            finally
            {
                exam.Close();
            }

            var info = new ZippedExamInfoProvider();
            Assert.True(info.Open(zipPath));
            Assert.Equal("E1", info.Exam.Id);
            Assert.Equal(typeof(SignumDataAccess).FullName, info.Info.IDataAccessClassName);

            var zipped = new ZippedSignumDataAccess();
            Directory.CreateDirectory(Path.Combine(_dir, "open"));
            var copy = Path.Combine(_dir, "open", "exam.ieegz");
            File.Copy(zipPath, copy);
            Assert.True(zipped.Open(examId, copy, true));
            try
            {
                Assert.Equal(2, zipped.Segments.Count);
                // Reading from the fixture start with length 1 should return ExamFixture.Rate
                // samples of channel 0, each equal to ExamFixture.Sample(0, n).
                zipped.Read(ExamFixture.Start, 1, null, out IPacket packet);
                Assert.Equal(Enumerable.Range(0, ExamFixture.Rate).Select(n => ExamFixture.Sample(0, n)), ((StorageSerieShort)((StoragePacket)packet)[0]).Samples);
            }
            finally
            {
                zipped.Close();
            }
        }

        [Fact]
        public void IeegzOpenedForWritingIsRefused()
        {
            // The last argument false is refused, while the test above opens with true.
            Assert.Throws<NotSupportedException>(() => new ZippedSignumDataAccess().Open(Guid.NewGuid(), Path.Combine(_dir, "exam.ieegz"), false));
        }
    }
}
