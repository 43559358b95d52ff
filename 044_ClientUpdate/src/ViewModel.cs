/*
 * Drives the update. Construction starts an asynchronous download of the URL into a temp .msi
 * file, then kills the client processes. WebClient events update the bindable Progress and Message
 * properties. When the download succeeds, the installer runs and is awaited on a background task.
 * After that, the executable is started on the UI thread and the application shuts down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace ClientUpdate
{
    public class ViewModel : INotifyPropertyChanged
    {
        private WebClient _client;
        private string _downloadedFileName;
        private string _executable;
        private int _progress;
        private string _message;

        public ViewModel(string url, string executable)
        {
            _executable = executable;
            _client = new WebClient();
            _client.DownloadProgressChanged += _DownloadProgressChanged;
            _client.DownloadFileCompleted += _DownloadFileCompleted;
            // The random name gets an msi extension and is placed in the temp folder, so
            // Process.Start later opens it with the installer association.
            _downloadedFileName = Path.GetRandomFileName();
            _downloadedFileName = Path.ChangeExtension(_downloadedFileName, "msi");
            _downloadedFileName = Path.Combine(Path.GetTempPath(), _downloadedFileName);
            // The download starts before the kill and runs alongside it; kill exceptions are
            // swallowed, so construction still completes.
            _client.DownloadFileAsync(new Uri(url), _downloadedFileName);
            try
            {
                new KillClientApplications().CloseRunningApplications();
            }
            catch { }
        }

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }

        private void _DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // After an error the method returns early, so nothing is installed and the window
            // stays open.
            if (e.Error != null)
            {
                Message = e.Error.Message;
                MessageBox.Show(e.ToString());
                return;
            }
            Message = "Download complete";
            // This overwrites the previous message at once, so the bound view shows only this one.
            Message = "Installing ...";

            Task.Factory.StartNew(() =>
            {
               
                // The sleeps and WaitForExit block, so they run off the UI thread: a two-second
                // wait, then a check once a second until the file exists.
                System.Threading.Thread.Sleep(2000);
                while (!File.Exists(_downloadedFileName))
                {
                    System.Threading.Thread.Sleep(1000);
                }
                Process fileProcess =  Process.Start(_downloadedFileName);
                fileProcess.WaitForExit();
                // Shutdown runs through the dispatcher, and a failed executable start is ignored
                // so shutdown still happens.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        Process.Start(_executable);
                    }
                    catch
                    {
                    }
                    Application.Current.Shutdown(0);
                });
            });
        }

        private void _DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Percentages run from 0 to 100 and drive both the text and the bar.
            Message = "Downloading ... " + e.ProgressPercentage.ToString() + "%";
            Progress = e.ProgressPercentage;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
