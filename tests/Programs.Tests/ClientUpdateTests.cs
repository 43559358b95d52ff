/*
 * Checks two parts of the client updater. The view model downloads an installer from a link into a
 * temporary .msi file and reports 100 percent. The process killer ends one running program and
 * leaves another running. The download test serves fixed random bytes from a loopback HttpListener
 * and holds the reply until progress changes are subscribed. It builds the view model under a
 * context that runs posted callbacks at once, then reads the finished file through a private
 * field. The kill test runs one executable under two names and checks which process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ClientUpdate;
using Xunit;

namespace Programs.Tests
{
    public class ClientUpdateTests
    {
        [Fact]
        public void ViewModel_DownloadsTheInstallerFromTheDownloadLink()
        {
            // Seed 1 makes every run serve the same 200000 bytes, which the final assertion
            // compares byte for byte.
            byte[] msi = new byte[200000];
            new Random(1).NextBytes(msi);
            // Port 0 lets the system pick a free port, and the probe is stopped so HttpListener
            // can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string link = "http://127.0.0.1:" + port + "/setup/Client.msi";
            using (var http = new HttpListener())
            {
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                var watching = new ManualResetEventSlim();
                http.BeginGetContext(ar =>
                {
                    HttpListenerContext context = http.EndGetContext(ar);
                    // The reply waits until the test has subscribed to PropertyChanged and set
                    // watching, so the change to 100 cannot fire unobserved; after 10 seconds it
                    // replies anyway.
                    watching.Wait(TimeSpan.FromSeconds(10));
                    context.Response.ContentLength64 = msi.Length;
                    context.Response.OutputStream.Write(msi, 0, msi.Length);
                    context.Response.Close();
                }, null);

                var downloaded100 = new ManualResetEventSlim();
                // Arguments as 043's ClientUpdateViewModel passes them: download link, entry exe.
                SynchronizationContext xunitContext = SynchronizationContext.Current;
                // Only construction runs under WithoutWpfContext, so whatever the view model
                // captures there posts through it; the xunit context is put back right after.
                SynchronizationContext.SetSynchronizationContext(new WithoutWpfContext());
                var viewModel = new ViewModel(link, "/nonexistent/Patient.Client.exe");
                SynchronizationContext.SetSynchronizationContext(xunitContext);
                viewModel.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Progress" && viewModel.Progress == 100)
                    {
                        downloaded100.Set();
                    }
                };
                watching.Set();
                Assert.True(downloaded100.Wait(TimeSpan.FromSeconds(20)), "download did not complete: " + viewModel.Message);

                // The completion handler (message, then the installer) needs WPF, which does not
                // load here; the test reads the file the download wrote.
                string downloaded = (string)typeof(ViewModel).GetField("_downloadedFileName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
                byte[] content = null;
                // Polls up to 50 times, 100 ms apart, until the file holds at least the served
                // length, since the file may still be short when progress first reads 100.
                for (int i = 0; i < 50 && (content == null || content.Length < msi.Length); i++)
                {
                    Thread.Sleep(100);
                    content = File.ReadAllBytes(downloaded);
                }
                // The file is deleted before the assertions, so a failing assertion leaves nothing
                // behind in the temp folder.
                File.Delete(downloaded);
                Assert.Equal("Downloading ... 100%", viewModel.Message);
                Assert.Equal(".msi", Path.GetExtension(downloaded));
                // Both sides go through GetFullPath with a trailing separator, so "/tmp/" and
                // "/tmp" + "/" compare equal.
                Assert.Equal(Path.GetFullPath(Path.GetTempPath()), Path.GetFullPath(Path.GetDirectoryName(downloaded) + Path.DirectorySeparatorChar));
                Assert.Equal(msi, content);
            }
        }

        [Fact]
        public void CloseRunningApplications_KillsOnlyClientPrograms()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string client = Path.Combine(folder, "Fenmerio.Test");
            string other = Path.Combine(folder, "otherprog");
            // The two copies of /bin/sleep differ only by name and path; the test needs /bin/sleep
            // to exist.
            File.Copy("/bin/sleep", client);
            File.Copy("/bin/sleep", other);
            Process clientProcess = Process.Start(client, "30");
            Process otherProcess = Process.Start(other, "30");
            try
            {
                new KillClientApplications().CloseRunningApplications();

                Assert.True(clientProcess.WaitForExit(5000));
                Assert.False(otherProcess.HasExited);
            }
            finally
            {
                // Runs whether or not an assertion failed, ending any survivor and removing the
                // copied files.
                foreach (Process p in new[] { clientProcess, otherProcess })
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                }
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Runs WebClient's events where they are raised. The completion handler needs WPF
        /// (MessageBox, Application), whose assembly does not load here.
        /// </summary>
        private class WithoutWpfContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback synchronously on the posting thread instead of queueing it;
            /// exceptions other than the PresentationFramework load failure reach the caller of
            /// Post.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    d(state);
                }
                catch (FileNotFoundException e) when (e.Message.Contains("PresentationFramework"))
                {
                }
            }
        }
    }
}
