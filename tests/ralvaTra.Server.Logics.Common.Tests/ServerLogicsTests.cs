/*
 * Exercises the ServerLogicsBase lifecycle through TestLogics. TestLogics records every status
 * change, console message and tooltip in lists that handlers may fill from other threads. It also
 * counts admin-host starts and can make _Start throw. Start returns before the work is done, so
 * each test polls with WaitFor until the status it expects appears. TestService puts TestLogics
 * into ralvaTraServiceBase so that a console-started service can be restarted through AdminHost
 * and stopped again. That test checks the complete status sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ralvaTra.Server.Logics.Common;
using Xunit;

namespace ralvaTra.Server.Logics.Common.Tests
{
    /// <summary>
    /// A server that does its work in _Start. The admin host is a named pipe, which does not listen
    /// under Mono, so this server only counts its starts unless asked to keep the base host.
    /// </summary>
    public class TestLogics : ServerLogicsBase
    {
        /// <summary>
        /// All three lists are written under a lock inside event handlers, and WaitFor reads
        /// Statuses under the same lock.
        /// </summary>
        public readonly List<ServerStatus> Statuses = new List<ServerStatus>();
        public readonly List<string> Console = new List<string>();
        public readonly List<string> ToolTips = new List<string>();
        public int AdminHostStarts;
        public bool FailStart;
        public bool KeepBaseAdminHost;

        public TestLogics()
        {
            // Records the Status property at the moment the event fires, not a value from the
            // event arguments.
            StatusChanged += (s, e) => { lock (Statuses) Statuses.Add(Status); };
            ConsoleMessageReady += (s, e) => { lock (Console) Console.Add(e.Message); };
            ToolTipMessageReady += (s, e) => { lock (ToolTips) ToolTips.Add(e.Message); };
        }

        public override string ServerName { get { return "TestServer"; } }

        protected override void _Initialize()
        {
            // The base reports the entry assembly's folder; the test host has no entry assembly.
        }

        protected override void _Start()
        {
            // The class has a field named Console, so the system console must be written to by its
            // full name. The first test expects this line to be captured.
            System.Console.WriteLine("work started");
            // Throwing after the console line lets a test follow the failure path into the Error
            // status and the "Error!" tooltip.
            if (FailStart)
                throw new InvalidOperationException("port in use");
        }

        protected override void _Stop()
        {
        }

        protected override void _StartAdminHost()
        {
            // Counted on every call, even when the base host is not started, so tests can tell how
            // many times the base asked for it.
            AdminHostStarts++;
            if (KeepBaseAdminHost)
                base._StartAdminHost();
        }

        protected override void _StopAdminHost()
        {
        }

        /// <summary>
        /// Polls every 10 ms for up to 10 seconds until status has been recorded at least count
        /// times. A count of 2, for example, waits for the Started after a restart. On timeout it
        /// throws and lists every status seen.
        /// </summary>
        public void WaitFor(ServerStatus status, int count = 1)
        {
            var until = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < until)
            {
                lock (Statuses)
                    if (Statuses.FindAll(s => s == status).Count >= count)
                        return;
                Thread.Sleep(10);
            }
            throw new TimeoutException("Status " + status + " not reached: " + string.Join(",", Statuses));
        }
    }

    public class TestService : ralvaTraServiceBase
    {
        /// <summary>
        /// _logics is set to a TestLogics by _CreateServerLogics, so this cast holds once the
        /// service has created its logics.
        /// </summary>
        public TestLogics Logics { get { return (TestLogics)_logics; } }
        public string ConsoleText { get { return _consoleBuilder.ToString(); } }

        protected override void _CreateServerLogics()
        {
            _logics = new TestLogics();
        }

        public void StopFromConsole()
        {
            // Exposes the protected OnStop so the test can stop the service the way the service
            // host would.
            OnStop();
        }
    }

    public class ServerLogicsTests
    {
        [Fact]
        public void ServerStartsReportsEachStatusCapturesConsoleAndStops()
        {
            // This test leaves RedirectConsoleOutput at its default and expects "work started" to
            // be captured. The original writer is therefore restored in finally for the tests that
            // follow.
            var original = Console.Out;
            var logics = new TestLogics();
            try
            {
                logics.Start();
                logics.WaitFor(ServerStatus.Started);
                logics.Stop();
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Equal(new List<ServerStatus> { ServerStatus.Initializing, ServerStatus.Starting, ServerStatus.Started, ServerStatus.Stopping, ServerStatus.Stopped }, logics.Statuses);
            Assert.Equal(ServerStatus.Stopped, logics.Status);
            Assert.Contains("work started", logics.Console);
            Assert.Equal(1, logics.AdminHostStarts);
        }

        [Fact]
        public void FailedStartEndsInErrorWithTheErrorToolTip()
        {
            // With redirection off the process console is left alone, so nothing has to be
            // restored.
            var logics = new TestLogics { FailStart = true, RedirectConsoleOutput = false };

            logics.Start();
            logics.WaitFor(ServerStatus.Error);

            Assert.Equal(new List<ServerStatus> { ServerStatus.Initializing, ServerStatus.Starting, ServerStatus.Error }, logics.Statuses);
            Assert.Contains("Error!", logics.ToolTips);
        }

        [Fact]
        public void AdminHostWithoutNameIsAnErrorBeforeTheServerStarts()
        {
            // The base admin host is kept, and the test expects Error without any Started.
            var logics = new TestLogics { KeepBaseAdminHost = true, RedirectConsoleOutput = false };

            logics.Start();
            logics.WaitFor(ServerStatus.Error);

            Assert.DoesNotContain(ServerStatus.Started, logics.Statuses);
        }

        [Fact]
        public void RestartIsRefusedBeforeTheFirstStart()
        {
            var logics = new TestLogics { RedirectConsoleOutput = false };

            // Restart before any Start returns false and raises no status change.
            Assert.False(logics.Restart());
            Assert.Empty(logics.Statuses);
        }

        [Fact]
        public void ServiceStartedFromConsoleIsRestartedThroughTheAdminHostKeepingThePipe()
        {
            var service = new TestService();
            service.StartFromConsole();
            service.Logics.WaitFor(ServerStatus.Started);

            // AdminHost finds the running server through the instance the service registered.
            new AdminHost().Restart();
            service.Logics.WaitFor(ServerStatus.Started, 2);
            service.StopFromConsole();

            Assert.Equal(new List<ServerStatus> { ServerStatus.Initializing, ServerStatus.Starting, ServerStatus.Started,
                ServerStatus.Stopping, ServerStatus.Stopped, ServerStatus.Starting, ServerStatus.Started,
                ServerStatus.Stopping, ServerStatus.Stopped }, service.Logics.Statuses);
            // The restart keeps the admin host open, so it was opened only by the first start.
            Assert.Equal(1, service.Logics.AdminHostStarts);
        }
    }
}
