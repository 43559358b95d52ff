/*
 * Checks how an exam object behaves around reopening and pending info changes. Each test writes
 * fixture exams into its own temporary directory. It builds an exam whose storage is named by the
 * SignumDataAccess assembly and type names, and disposes it in finally so its files are released
 * before the directory is deleted. The cases are a second open on the same exam, an event read
 * while a label write is pending, and a rejected deletion that must stay pending.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.Server;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    public class ExamOpenAndPendingLabelTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "exam_open_" + Guid.NewGuid().ToString("N"));

        public ExamOpenAndPendingLabelTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SecondOpenOnTheSameExamOpensTheNewFile()
        {
            var firstId = Guid.NewGuid();
            var secondId = Guid.NewGuid();
            // The two files go into separate subdirectories with different exam ids, so the second
            // Open targets a distinct file.
            var first = ExamFixture.Write(Directory.CreateDirectory(Path.Combine(_dir, "a")).FullName, firstId);
            var second = ExamFixture.Write(Directory.CreateDirectory(Path.Combine(_dir, "b")).FullName, secondId);
            var exam = new FENVEZAExam(Guid.NewGuid(), typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, null);
            try
            {
                Assert.True(exam.Open(firstId, first, true));
                Assert.True(exam.Open(secondId, second, true));

                // After the second Open the exam must report the second path and that file's two
                // segments rather than keep the first file.
                Assert.Equal(second, exam.FilePath);
                Assert.Equal(2, exam.Segments.Count);
            }
            finally
            {
                exam.Dispose();
            }
        }

        [Fact]
        public void EventsReadWhileALabelIsPendingHoldOnlyTheEvents()
        {
            var examId = Guid.NewGuid();
            var path = ExamFixture.Write(_dir, examId);
            var exam = new FENVEZAExam(Guid.NewGuid(), typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, null);
            try
            {
                Assert.True(exam.Open(examId, path, true));
                // The label is only queued by WriteInfo, so the event collection read next must
                // hold just the single "eyes closed" event and not the pending label.
                exam.WriteInfo(DateTime.Now, new Label("Cz", new SeriesDescription(SeriesDescriptions.FENVEZA), null));

                var events = (EventCollection)exam.ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);

                Assert.Equal("eyes closed", Assert.Single(events).Annotation);
            }
            finally
            {
                exam.Dispose();
            }
        }

        [Fact]
        public void AChangeTheStorageRejectsStaysPending()
        {
            var examId = Guid.NewGuid();
            var path = ExamFixture.Write(_dir, examId);
            var exam = new FENVEZAExam(Guid.NewGuid(), typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, null);
            try
            {
                Assert.True(exam.Open(examId, path, false));
                // the Signum storage deletes only events, so deleting a label throws
                exam.DeleteInfo(new Label("Cz", new SeriesDescription(SeriesDescriptions.FENVEZA), null));

                // The exception from SaveInfoChanges must leave the queued deletion in place, so
                // PendingChanges is still true afterwards.
                Assert.Throws<NotImplementedException>(() => exam.SaveInfoChanges());

                Assert.True(exam.PendingChanges);
            }
            finally
            {
                exam.Dispose();
            }
        }
    }
}
