using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ralvaTra.Signum.Data;
using Xunit;

namespace VideoLaunch32.Tests
{
    public class VideoLaunch32Tests
    {
        /// <summary>
        /// The built exe under mono, started as 013's VideoStreamProxy starts it; collects what
        /// log4net writes to the console.
        /// </summary>
        private sealed class Launched : IDisposable
        {
            private readonly Process _process;
            private readonly StringBuilder _output = new StringBuilder();

            public Launched(string arguments)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoLaunch32.exe");
                _process = new Process
                {
                    StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                    }
                };
                _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.Start();
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            public string Log { get { lock (_output) return _output.ToString(); } }

            /// <summary>Waits at most 30 s for the text to appear in the log.</summary>
            public bool WaitFor(string text)
            {
                var watch = Stopwatch.StartNew();
                while (!Log.Contains(text) && !_process.HasExited && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(50);
                }
                return Log.Contains(text);
            }

            public bool WaitForExit(int milliseconds)
            {
                if (!_process.WaitForExit(milliseconds))
                {
                    return false;
                }
                // Lets the output readers take the last lines.
                _process.WaitForExit();
                return true;
            }

            public void Dispose()
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                }
                _process.WaitForExit();
                _process.Dispose();
            }
        }

        [Fact]
        public void StartedWithAGuid_OpensItsPipeEndpointAndWaits()
        {
            var instanceId = Guid.NewGuid();
            using (var launched = new Launched(instanceId.ToString()))
            {
                Assert.True(launched.WaitFor("Logics has Started"), launched.Log);
                // Mono opens the net.pipe host (its listener is a Unix socket that never hands
                // over a channel), so the code logs the endpoint instead of "Can't start proxy".
                Assert.Contains("INFO  VideoLaunch32.Logics - VideoLaunch32: Listening @ VideoPipeStream_IConfigureVideoService on " + VideoPipeHelper.GetEndpoint(instanceId).Uri, launched.Log);
                Assert.DoesNotContain("Can't start proxy", launched.Log);
                // The open host keeps the running count at one, so Main keeps waiting.
                Assert.False(launched.WaitForExit(500), launched.Log);
            }
            File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_VideoStreamHelper\\" + instanceId));
        }

        [Fact]
        public void StartedWithANonGuidArgument_LogsInvalidArgumentsAndEnds()
        {
            using (var launched = new Launched("not-a-guid"))
            {
                Assert.True(launched.WaitForExit(30000), launched.Log);
                Assert.Contains("ERROR VideoLaunch32.Program - Invalid arguments", launched.Log);
                Assert.DoesNotContain("About to Create Logics", launched.Log);
            }
        }

        [Fact]
        public void EndpointAddresses_FollowStreamAndEndpointIndex_PastTheLastStreamEmpty()
        {
            var instanceId = Guid.NewGuid();
            var service = new ConfigureVideoService(instanceId);

            // 013's VideoStreamProxy asks for the addresses of a stream after setting the counts.
            Assert.True(service.SetVideoEndpointCount(2, 1));
            var endpoints = service.GetVideoStreamEndpoints(1);

            Assert.Equal(new Uri("net.pipe://localhost/VideoSources/" + instanceId + "/1/0"), Assert.Single(endpoints).Uri);
            Assert.Empty(service.GetVideoStreamEndpoints(2));
        }
    }
}
