/*
 * Tests of PatientClientSource's task handling against a Fake<IPatientData>, which records the
 * names of called methods in Calls and returns values set with Answer. Every test builds its own
 * client and reaches the task list through ClientLogics.TaskManager. The report upload tests start
 * the Unix "true" program and wait for it to exit, so the id they pass belongs to a program that
 * has already ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Xunit;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// The patient client's task list as its service (PatientClientSource) uses it: transfers,
    /// cancelling, hiding and report uploads.
    /// </summary>
    public class TaskManagerTests
    {
        /// <summary>
        /// Server fake; tests inspect its Calls list to see which requests the client forwarded.
        /// </summary>
        private readonly Fake<IPatientData> _server = new Fake<IPatientData>();
        private readonly PatientClientSource _client;
        /// <summary>
        /// One exam shared by every task that _Task builds, so IsTransferringExam can be asked
        /// about it.
        /// </summary>
        private readonly Guid _examId = Guid.NewGuid();

        public TaskManagerTests()
        {
            // Must run before the client is created, because TestFolders' static constructor
            // redirects XDG_DATA_HOME before any product class reads its settings folder.
            TestFolders.Use();
            _client = new PatientClientSource("tasks " + Guid.NewGuid());
            // Routes the client's server calls to the fake.
            _client.ClientLogics.LoginState.PatientData = _server.Instance;
        }

        private TaskManager Tasks
        {
            get { return _client.ClientLogics.TaskManager; }
        }

        private TaskItem _Task(TaskStatus status, TaskType type = TaskType.FileTransferTask, Guid? id = null)
        {
            // Only id, status and type vary between tasks; every other argument is the same for
            // all of them.
            return new TaskItem(id ?? Guid.NewGuid(), _examId, status, Guid.Empty, 0, 0, "task", null, type, Guid.Empty, "task", null,
                DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Full);
        }

        [Fact]
        public void AnExamIsTransferringWhileOneOfItsTransfersRuns()
        {
            // Three updates, one of which repeats the same status for the same id, must raise
            // exactly two NewInfoReady notices.
            int notices = 0;
            Tasks.NewInfoReady += (s, e) => notices++;
            var transfer = _Task(TaskStatus.Transferring);

            Tasks.UpdateTask(transfer);
            // Same TaskItemId as before, so this updates the existing task rather than adding a
            // second one.
            Tasks.UpdateTask(_Task(TaskStatus.Transferring, id: transfer.TaskItemId));
            Assert.True(_client.IsTransferringExam(_examId));

            Tasks.UpdateTask(_Task(TaskStatus.Completed, id: transfer.TaskItemId));
            Assert.False(_client.IsTransferringExam(_examId));
            Assert.Equal(2, notices);
        }

        [Fact]
        public void CancellingAnUnknownTaskIsAFault()
        {
            // An id the task list has never seen is expected to throw FaultException.
            Assert.Throws<FaultException>(() => _client.CancelTask(Guid.NewGuid()));
        }

        [Fact]
        public void CancellingAServerTaskAsksTheServer()
        {
            var serverTask = _Task(TaskStatus.Processing, TaskType.ServerTask);
            Tasks.UpdateTask(serverTask);

            // A task of type ServerTask is cancelled by forwarding CancelTask to the server.
            _client.CancelTask(serverTask.TaskItemId);

            Assert.Contains("CancelTask", _server.Calls);
        }

        [Fact]
        public void HidingCompletedTasksKeepsTheRunningOnes()
        {
            var done = _Task(TaskStatus.Completed);
            var running = _Task(TaskStatus.Transferring);
            Tasks.UpdateTask(done);
            Tasks.UpdateTask(running);

            // Expected to call the server and also drop completed tasks locally; GetTaskStatus
            // then gives null for the removed task and keeps the running one.
            _client.HideAllCompletedTasksForUser2();

            Assert.Contains("HideAllCompletedTasksForUser2", _server.Calls);
            Assert.Null(Tasks.GetTaskStatus(done.TaskItemId));
            Assert.Equal(TaskStatus.Transferring, Tasks.GetTaskStatus(running.TaskItemId));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFileThatCannotJoinATransferIsLoggedInsteadOfEndingTheClient(bool systemJob)
        {
            var log = new MemoryAppender();
            // Adds a memory appender to the root logger so logged events can be searched below.
            BasicConfigurator.Configure(log);
            var path = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".eeg");
            var accessCode = Guid.NewGuid();
            // Creating and then finalizing the job leaves it closed, so the file sets below are
            // expected to fail.
            _client.AddFileToFileTransferJob(accessCode, path, Guid.NewGuid());
            _client.FinalizeFileTransferJob(accessCode);

            // The job is finalized, so adding another file to it fails on the background thread.
            var files = new[] { new ImportFileInfo(path, new string[0]) };
            // The theory covers both the system and the user variant of setting a job's files.
            if (systemJob)
                _client.SetSystemTransferJobFiles(accessCode, files);
            else
                _client.SetTransferJobFiles(accessCode, files);

            // The failure happens on a background thread, so the test polls up to ten seconds for
            // a logged event from PatientClientSource's logger whose message object is the
            // exception.
            Assert.True(SpinWait.SpinUntil(() => log.GetEvents().Any(e => e.LoggerName == typeof(PatientClientSource).FullName && e.MessageObject is Exception), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AnEditedReportIsUploadedWhenItsProgramHasEnded()
        {
            var path = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".docx");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            byte[] uploaded = null;
            // Captures the second argument of UploadDocument, the uploaded bytes.
            _server.Answer("UploadDocument", a => { uploaded = (byte[])a[1]; return true; });
            var ended = Process.Start("true");
            ended.WaitForExit();

            // The assertions follow without waiting, so the upload is expected to finish before
            // CreateReportUploadJob returns.
            _client.CreateReportUploadJob(path, Guid.NewGuid(), ended.Id, true);

            Assert.Equal(new byte[] { 1, 2, 3 }, uploaded);
            Assert.Equal(0, Tasks.OpenReportsToSendCount);
        }

        [Fact]
        public void AnUnchangedReportIsNotUploaded()
        {
            var path = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".docx");
            File.WriteAllBytes(path, new byte[] { 4, 5 });
            var ended = Process.Start("true");
            ended.WaitForExit();

            // The checksum is computed from the same two bytes as the file, so the report counts
            // as unchanged.
            Tasks.AddReportUploadJob(path, Tools.GetChecksum(new byte[] { 4, 5 }), Guid.NewGuid(), ended.Id, true);

            Assert.DoesNotContain("UploadDocument", _server.Calls);
        }
    }
}
