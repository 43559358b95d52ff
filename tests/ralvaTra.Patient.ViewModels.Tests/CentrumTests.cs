/*
 * Covers the CentrumAPI entry points: creating an instance when no server answers, the address a
 * ConnectionV1 builds, and the progress that reaches a subscribed callback. The progress test
 * feeds task updates into a PatientClientSource's TaskManager and expects TaskUpdated to report
 * only running updates of the monitored exam, scaled from a fraction to a percentage. The
 * constructor calls TestFolders.Use before each test.
 */
using System;
using System.Collections.Generic;
using CentrumAPI;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using Xunit;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// The API for outside systems (CentrumAPI): its sign-in and the progress it reports for an
    /// exported exam.
    /// </summary>
    public class CentrumTests
    {
        public CentrumTests()
        {
            TestFolders.Use();
        }

        [Fact]
        public void NoInstanceWhenTheServerCannotBeReached()
        {
            // With nothing listening on the loopback address, CreateInstance returns null rather
            // than throwing.
            Assert.Null(Centrum.CreateInstance("127.0.0.1", "api", "secret"));
        }

        [Fact]
        public void TheConnectionCreateInstanceMakesPointsAtTheDefaultPort()
        {
            var connection = new ConnectionV1 { Host = "localhost", ConnectionScheme = Scheme.net_tcp, Identity = "localhost" };
            // The address is made of the scheme, the host, the default TCP port and the
            // PatientServiceUP path.
            Assert.Equal("net.tcp://localhost:" + BindingsFactory.DefaultTcpPort + "/PatientServiceUP", connection.LocationString);
        }

        [Fact]
        public void ProgressOfTheMonitoredExamIsReportedInPercentUntilDone()
        {
            var logics = new PatientClientSource("centrum " + Guid.NewGuid()).ClientLogics;
            // a subscribed client arms the patient client's idle shutdown; it must not end the test run
            logics.ExecuteShutdown += delegate { };
            var callback = new ServiceCallback();
            var examId = Guid.NewGuid();
            var reported = new List<double>();
            callback.TaskUpdated += (s, e) => reported.Add(e.TaskInfo.Progress);
            // The exam is set to be monitored before the callback subscribes, so every update that
            // arrives is already filtered to that exam.
            callback.MonitorExam(examId);
            logics.SubscribeClient(callback);
            var taskId = Guid.NewGuid();

            foreach (var progress in new[] { 0.25, 1.0 })
                logics.TaskManager.UpdateTask(new TaskItem(taskId, examId, progress < 1 ? TaskStatus.RunningOnClient : TaskStatus.Completed, Guid.Empty,
                    progress, 0, "Export", null, TaskType.Export, Guid.Empty, "Export", null, DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Full));
            logics.TaskManager.UpdateTask(new TaskItem(Guid.NewGuid(), Guid.NewGuid(), TaskStatus.RunningOnClient, Guid.Empty,
                0.5, 0, "Other", null, TaskType.Export, Guid.Empty, "Export", null, DateTime.UtcNow, DateTime.MaxValue, AccessLevel.Full));

            // Traced: 0.25 for the monitored exam is reported as 25; the 1.0 update is Completed
            // and adds nothing; the 0.5 update belongs to another exam and is dropped.
            Assert.Equal(new[] { 25.0 }, reported);
        }
    }
}
