/*
 * Starts the proxy executable under mono in a fresh temporary working folder and drives it as a
 * client would. The first test builds a net.tcp channel from NicOnePipeHelper's binding and
 * endpoint for a new guid, retrying until a Ping gets through. It then opens a small recording,
 * checks the reported path, and expects the proxy to exit once the channel and its factory are
 * closed. The second test snapshots the lengths of the proxy's log files before starting it. It
 * then reads only what was appended afterwards, so output from earlier runs cannot satisfy the
 * assertion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Signum.FileFormats.NicOne32;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    /// <summary>
    /// Starts Signum.NicOneProxy.exe under Mono the way NicOne32 does, but over net.tcp.
    /// </summary>
    public class NicOneProxyTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder under the
        /// temp path.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "nicone_" + Guid.NewGuid().ToString("N"));

        public NicOneProxyTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // An IOException from the recursive delete is swallowed so cleanup does not turn into
            // a test failure; other exception types still propagate.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static string ProxyExe()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test's base directory, one parent at a time, until it reaches a
            // folder that contains the proxy project folder. The exe path is then built from that
            // folder's Debug build output.
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "011_ralvaTraSignumNicOneProxy")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "011_ralvaTraSignumNicOneProxy", "bin", "Debug", "Signum.NicOneProxy.exe");
        }

        private Process StartProxy(string arguments)
        {
            // The exe path is quoted so a path with spaces stays one argument to mono, and the
            // test arguments follow it.
            var start = new ProcessStartInfo("mono", "\"" + ProxyExe() + "\" " + arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = _dir,
            };
            return Process.Start(start);
        }

        /// <summary>
        /// Lengths of the proxy's logs (log4net writes them under the exe's folder; a proxy takes
        /// the next free name, Signum.NicOneProxy_A.log and on, when one is in use).
        /// </summary>
        private static Dictionary<string, long> LogLengths()
        {
            var logs = Path.Combine(Path.GetDirectoryName(ProxyExe()), "Logs");
            // Maps each matching log file to its current length in bytes, or gives an empty map
            // when the Logs folder does not exist yet.
            return Directory.Exists(logs) ? Directory.GetFiles(logs, "Signum.NicOneProxy*.log").ToDictionary(f => f, f => new FileInfo(f).Length) : new Dictionary<string, long>();
        }

        /// <summary>What the proxies logged since lengths were taken.</summary>
        private static string LoggedSince(Dictionary<string, long> lengths)
        {
            var text = new StringBuilder();
            foreach (var log in LogLengths().Keys)
            {
                // FileShare.ReadWrite lets the file be opened while a proxy process still has it
                // open for writing.
                using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // A log missing from the earlier snapshot, such as a newly taken _A name, is
                    // read from offset 0.
                    stream.Position = lengths.TryGetValue(log, out var offset) ? offset : 0;
                    text.Append(new StreamReader(stream).ReadToEnd());
                }
            }
            return text.ToString();
        }

        [Fact]
        public void ProxyOverTcpOpensForClientAndExitsWhenClientCloses()
        {
            var guid = Guid.NewGuid();
            var recording = Path.Combine(_dir, "study.e");
            // A 16-byte file of zeros is enough for the Open call below to succeed.
            File.WriteAllBytes(recording, new byte[16]);
            // The guid and the binding switch make two arguments; the second test shows that three
            // are rejected.
            var proxy = StartProxy(guid + " UseTCPBinding");
            try
            {
                ChannelFactory<IDataAccessPipe> factory = null;
                IDataAccessPipe pipe = null;
                // Up to 40 attempts 250 ms apart give the proxy about 10 seconds to start
                // listening. Each failed attempt aborts its factory and builds a new one.
                for (int attempt = 0; pipe == null && attempt < 40; attempt++)
                {
                    try
                    {
                        factory = new ChannelFactory<IDataAccessPipe>(NicOnePipeHelper.CreateNicOneBindingTcp(true), NicOnePipeHelper.GetEndpoint(guid, "net.tcp"));
                        var candidate = factory.CreateChannel();
                        // Creating a WCF channel does not connect it, so Ping is the call that
                        // proves the proxy is listening.
                        candidate.Ping();
                        pipe = candidate;
                    }
                    catch (Exception)
                    {
                        // not listening yet
                        try { factory?.Abort(); } catch (Exception) { }
                        Thread.Sleep(250);
                    }
                }
                Assert.NotNull(pipe);

                Assert.True(pipe.Open(guid, recording, true));
                Assert.Equal(recording, pipe.GetFilePath());

                ((ICommunicationObject)pipe).Close();
                factory.Close();
                Assert.True(proxy.WaitForExit(20000), "proxy still running after its client closed");
            }
            finally
            {
                // Runs even when an assertion fails, so no mono process outlives the test.
                if (!proxy.HasExited) proxy.Kill();
            }
        }

        [Fact]
        public void ProxyWithWrongArgumentCountLogsAndExits()
        {
            // Taken before the start so only this run's output is searched.
            var lengths = LogLengths();
            var proxy = StartProxy("a b c");
            Assert.True(proxy.WaitForExit(20000));
            Assert.Contains("Parameter count is not 1 or 2 but 3", LoggedSince(lengths));
        }
    }
}
