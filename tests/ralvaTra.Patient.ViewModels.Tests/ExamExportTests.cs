/*
 * Checks that an exam export refuses a server export task that finished with errors, and downloads
 * the exported file once that task has completed. Each test gets its own ClientLogics. The test
 * publishes the server task's status through _ServerTask before it constructs ExamExport, so the
 * status is already in the TaskManager when the export starts. The download test serves one HTTP
 * response from a local HttpListener. It then waits for the export's Finished event, compares the
 * saved bytes and checks the status reported for the client-side task.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.Interfaces;
using Xunit;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// An exam exported on the server is downloaded by the client once the server's export task
    /// has completed.
    /// </summary>
    public class ExamExportTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with fresh logics
        /// and fresh ids.
        /// </summary>
        private readonly ClientLogics _logics;
        private readonly Guid _examId = Guid.NewGuid();
        private readonly Guid _serverTaskId = Guid.NewGuid();

        public ExamExportTests()
        {
            // Use is empty, but calling it runs TestFolders' static constructor. That constructor
            // creates Root and sets XDG_DATA_HOME before the client source below is created.
            TestFolders.Use();
            // The random suffix keeps the client source's name different in every test instance.
            _logics = new PatientClientSource("export " + Guid.NewGuid()).ClientLogics;
        }

        private void _ServerTask(TaskStatus status)
        {
            // Registers or updates the task under _serverTaskId, tied to _examId, with the given
            // status. It is a ServerTask that starts now and has DateTime.MaxValue as its end
            // time.
            _logics.TaskManager.UpdateTask(new TaskItem(_serverTaskId, _examId, status, Guid.Empty, 0, 0, "Export", null, TaskType.ServerTask,
                Guid.Empty, "Export", null, DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Full));
        }

        [Fact]
        public void AFailedServerExportIsNotDownloaded()
        {
            _ServerTask(TaskStatus.CompletedWithErrors);

            // Assert.Throws requires exactly System.Exception, not a subclass, so a more specific
            // exception type would fail this test.
            var ex = Assert.Throws<Exception>(() => new ExamExport(_logics, _examId, _serverTaskId, "http://127.0.0.1:1/none", Path.Combine(TestFolders.Root, "failed.eeg")));
            Assert.Equal("The export task failed on the server", ex.Message);
        }

        [Fact]
        public void ACompletedServerExportIsDownloaded()
        {
            var content = new byte[] { 10, 20, 30, 40 };
            // Binding to port 0 makes the OS pick a free loopback port. The listener is stopped
            // right away so that HttpListener can take the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            try
            {
                // A pool thread serves exactly one request: GetContext blocks until the export
                // connects, then the four bytes are written with their length and the response is
                // closed.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    var context = http.GetContext();
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    context.Response.Close();
                });
                TaskStatus? downloadStatus = null;
                // Keeps the status of the last event for any task other than the server task,
                // which is the task the export itself reports.
                _logics.TaskManager.NewInfoReady += (s, e) => { if (e.TaskId != _serverTaskId) downloadStatus = e.TaskStatus; };
                _ServerTask(TaskStatus.Completed);
                var dest = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".eeg");
                var finished = new ManualResetEventSlim();

                var export = new ExamExport(_logics, _examId, _serverTaskId, "http://127.0.0.1:" + port + "/exam", dest);
                // Wait returns false after 20 seconds without Finished, so a stuck export fails
                // the assertion instead of hanging the run.
                export.Finished += finished.Set;

                Assert.True(finished.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(content, File.ReadAllBytes(dest));
                Assert.Equal(TaskStatus.Completed, downloadStatus);
            }
            finally
            {
                // Closing in finally frees the port even when an assertion has failed.
                http.Close();
            }
        }
    }
}
