/*
 * Two client tests. The first checks that a ClientId file that does not parse as a Guid leads to a
 * new, non-empty id. The second serves a zipped recording from a local HttpListener and checks
 * that ExamExport has unpacked it to the target file by the time Finished fires. The export test
 * records the server task as completed in the TaskManager, starts ExamExport with the URL, and
 * watches NewInfoReady for the status of any task other than the server task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.FileFormats.ZippedSignum;
using Toolbox.Utils;
using Xunit;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// The client keeps one identity across runs, stored in the ClientId file.
    /// </summary>
    public class ClientIdTests
    {
        [Fact]
        public void AClientIdFileThatHoldsNoGuidGetsANewIdNotTheEmptyOne()
        {
            TestFolders.Use();
            var path = Path.Combine(CommonPaths.LocalAppData, "ClientId");
            // Text that is not a Guid makes the client create a new id instead of reusing the
            // file's content.
            File.WriteAllText(path, "not a client id");

            var id = new ClientLogics(false).ClientId;

            // Other tests' clients may read the file at the same time, so only the kept id is
            // checked, not which client wrote it.
            Assert.NotEqual(Guid.Empty, id);
            // Guid.Parse throws if the file does not afterwards hold a Guid, and the Guid it holds
            // must not be the empty one.
            Assert.NotEqual(Guid.Empty, Guid.Parse(File.ReadAllText(path)));
        }
    }

    /// <summary>
    /// An export downloaded as an archive is unpacked to the chosen file.
    /// </summary>
    public class ExamUnzipTests
    {
        private readonly ClientLogics _logics;
        private readonly Guid _examId = Guid.NewGuid();
        private readonly Guid _serverTaskId = Guid.NewGuid();

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets fresh exam and task ids
        /// and a client source with a new name.
        /// </summary>
        public ExamUnzipTests()
        {
            TestFolders.Use();
            _logics = new PatientClientSource("export " + Guid.NewGuid()).ClientLogics;
        }

        [Fact]
        public void TheUnpackedRecordingIsInPlaceWhenTheDownloadIsReportedFinished()
        {
            var recording = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".eeg");
            var content = new byte[] { 1, 2, 3, 4, 5 };
            File.WriteAllBytes(recording, content);
            var archive = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".zip");
            // The archive holds the recording together with a serialized ZippedSignumStaticInfo
            // entry that carries the recording's file name.
            var staticInfo = Tools.DataContractSerialize(new ZippedSignumStaticInfo { FENVEZAFileName = Path.GetFileName(recording) });
            Zipper.Zip(archive, recording, new TaskProgress(), new List<Zipper.ZipFileInfo> { new Zipper.ZipFileInfo { FileInfo = new FileInfo(recording) } },
                staticInfo, ZippedSignumStaticInfo.StaticInfoEntryName, null, 0);
            var body = File.ReadAllBytes(archive);

            // A listener on port 0 is given a free port by the system; it is stopped at once so
            // that HttpListener can bind to the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            try
            {
                // The pool thread answers a single request, sending the archive bytes with their
                // length; GetContext blocks until the download connects.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    var context = http.GetContext();
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                TaskStatus? downloadStatus = null;
                // Updates for the server task are ignored, so downloadStatus ends up holding the
                // last status of the download's own task.
                _logics.TaskManager.NewInfoReady += (s, e) => { if (e.TaskId != _serverTaskId) downloadStatus = e.TaskStatus; };
                _logics.TaskManager.UpdateTask(new TaskItem(_serverTaskId, _examId, TaskStatus.Completed, Guid.Empty, 0, 0, "Export", null, TaskType.ServerTask,
                    Guid.Empty, "Export", null, DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Full));
                var dest = Path.Combine(TestFolders.Root, Guid.NewGuid() + ".eeg");
                bool? inPlaceWhenFinished = null;
                var finished = new ManualResetEventSlim();

                var export = new ExamExport(_logics, _examId, _serverTaskId, "http://127.0.0.1:" + port + "/exam", dest, unzip: true);
                // Whether the file exists is read inside the handler, so the test requires the
                // file to be in place at the moment Finished fires.
                export.Finished += () => { inPlaceWhenFinished = File.Exists(dest); finished.Set(); };

                // The wait is limited to 20 seconds, so a download that never finishes fails here
                // instead of hanging the run.
                Assert.True(finished.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(inPlaceWhenFinished);
                Assert.Equal(content, File.ReadAllBytes(dest));
                Assert.Equal(TaskStatus.Completed, downloadStatus);
            }
            finally
            {
                // Closing in finally frees the port and the listener even when an assert fails.
                http.Close();
            }
        }
    }
}
