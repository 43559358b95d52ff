using System.Diagnostics;
using System.IO;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class ReaderServerTests
    {
        /// <summary>
        /// The reader server started from its console: with no database to reach it logs the failure,
        /// goes to Error and opens no endpoint (ReaderServerLogics._Start).
        /// </summary>
        [Fact]
        public void ReaderServerWithoutDatabaseStopsBeforeOpeningEndpoints()
        {
            var exe = Path.GetFullPath(Path.Combine(typeof(ReaderServerTests).Assembly.Location,
                "../../../../../013_ralvaTraSignum/ReaderServer/bin/Debug/Signum.Reader.Server.exe"));
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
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
                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(30000));
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();

                Assert.Contains("Starting from console", output);
                Assert.DoesNotContain("Listening @", output);
                Assert.Contains("ERROR", output);
            }
        }
    }
}
