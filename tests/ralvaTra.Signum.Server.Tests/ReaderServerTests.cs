using System.Diagnostics;
using System.IO;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class ReaderServerTests
    {
        /// <summary>
        /// The reader server started from its console (-console under Mono): with no database to reach it logs the failure,
        /// goes to Error and opens no endpoint (ReaderServerLogics._Start).
        /// </summary>
        [Fact]
        public void ReaderServerWithoutDatabaseStopsBeforeOpeningEndpoints()
        {
            // CodeBase: the test assembly may run from a shadow copy
            var exe = Path.GetFullPath(Path.Combine(new System.Uri(typeof(ReaderServerTests).Assembly.CodeBase).LocalPath,
                "../../../../../013_ralvaTraSignum/ReaderServer/bin/Debug/Signum.Reader.Server.exe"));
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" -console")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            using (var process = Process.Start(start))
            {
                System.Threading.Thread.Sleep(8000);
                try { process.StandardInput.WriteLine(); } catch (IOException) { } // ended already: the output tells why
                Assert.True(process.WaitForExit(30000));
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();

                Assert.Contains("Starting from console", output);
                Assert.DoesNotContain("Listening @", output);
                // No database settings: the connection has no data source, so the start fails.
                Assert.Contains("Error when starting Signum.Reader.Server", output);
                Assert.Contains("Data Source", output);
            }
        }
    }
}
