/*
 * Extracts every entry of one zip file into a target folder with DotNetZip, overwriting files that
 * already exist. Unzip runs on the calling thread, and UnzipAsync runs the same work on a
 * thread-pool task. Status goes from NotStarted to Processing and ends as Completed or Failed.
 * Handlers of the end event can read the outcome, because Status and CompressError are set before
 * it is raised.
 */
using System;
using Ionic.Zip;
using log4net;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils
{
    /// <summary>
    /// Unpacks a zip archive into a folder, one entry at a time, reporting each finished entry
    /// through ProgressChanged and the end of the run through CompressionCompleted. A failure is
    /// kept in CompressError and the status becomes Failed.
    /// </summary>
    public class CompressViewModel
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CompressViewModel));
        private readonly string _zipFilePath;

        public event EventHandler<CompressProgressEventArgs> ProgressChanged;
        public event EventHandler CompressionCompleted;

        public CompressViewModel(string zipFilePath)
        {
            _zipFilePath = zipFilePath;
        }

        public TaskStatus Status { get; private set; } = TaskStatus.NotStarted;
        public Exception CompressError { get; private set; }

        public void UnzipAsync(string targetDirectory, string password = null)
        {
            // The returned task is dropped, so callers learn of the end only through
            // CompressionCompleted, and both events are raised on a pool thread.
            System.Threading.Tasks.Task.Run(() => Unzip(targetDirectory, password));
        }

        public void Unzip(string targetDirectory, string password)
        {
            Status = TaskStatus.Processing;
            try
            {
                using (var zipFile = ZipFile.Read(_zipFilePath))
                {
                    // Set before the loop, so it applies to every entry extracted below.
                    zipFile.Password = password;
                    int fileNumber = 0;
                    foreach (var entry in zipFile)
                    {
                        entry.Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
                        fileNumber++;
                        // Progress counts whole entries. With 4 entries the second reports 2 / 4.0
                        // = 0.5; the double cast stops integer division from giving 0. Per-file
                        // progress is always 1, because an entry is reported only after it has
                        // been extracted.
                        ProgressChanged?.Invoke(this, new CompressProgressEventArgs
                        {
                            CurrentFileNumber = fileNumber,
                            CurrentFileName = entry.FileName,
                            CurrentFileCompressionProgress = 1,
                            TotalCompressionProgress = fileNumber / (double)zipFile.Count,
                            FileCount = zipFile.Count
                        });
                    }
                }
                Status = TaskStatus.Completed;
            }
            catch (Exception ex)
            {
                // An exception thrown by a ProgressChanged handler also lands here and marks the
                // run Failed, even when files were already extracted.
                _logger.Error("Unzip of " + _zipFilePath + " failed", ex);
                CompressError = ex;
                Status = TaskStatus.Failed;
            }
            // Outside the try, so it is raised after both success and failure.
            CompressionCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
