/*
 * Runs a separate spike and seizure detection process on Source's file and collects the events it
 * writes, using files in the temp folder as the only channel back. StartPersystDetection deletes
 * stale error files and starts the process with the exam id and file path. It then polls a
 * progress file named after the exam id every three seconds, mapping its value to 0–99 in
 * Progress, which raises ProgressChanged. A run is killed after 60 minutes without a progress
 * increase, and a non-zero exit code throws. On success the events file is deserialized into
 * DetectedEvents, and the side files created next to the source are deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using ralvaTra.Patient.Data;
using Toolbox.Utils;


namespace ralvaTra.Signum.Server
{
    public class PersystSpikeAndSeizureDetector : IDataBlockClassifier
    {
        public IDataAccess2 Source { private get; set; }

        /// <summary>
        /// Raised synchronously from the Progress setter on whichever thread sets it, and carries
        /// the current Error as well.
        /// </summary>
        public event EventHandler<DetectionProgressArgs> ProgressChanged;

        /// <summary>
        /// Filled by StartPersystDetection and never cleared, so repeated runs append to earlier
        /// results.
        /// </summary>
        private readonly List<EventMarker> _detectedEvents;

        /// <summary>
        /// Volatile so that a reader on another thread sees the latest value written by the polling
        /// loop.
        /// </summary>
        private volatile int _progress;

        /// <summary>
        /// Held in a field while the using block runs; the process object is disposed when that
        /// block exits.
        /// </summary>
        private Process _process;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(PersystSpikeAndSeizureDetector));
        private string _error;

        /// <summary>
        /// Every assignment raises ProgressChanged even when the value is unchanged, and the
        /// polling loop assigns it on each read of the progress file.
        /// </summary>
        public virtual int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                if (ProgressChanged != null)
                    ProgressChanged(this, new DetectionProgressArgs(_progress, _error));
            }
        }

        public PersystSpikeAndSeizureDetector()
        {
            _detectedEvents = new List<EventMarker>();
        }

        #region IDataBlockClassifier Members

        double IDataBlockClassifier.Classify(DataSerie serie, bool useblocksize = true)
        {
            throw new NotImplementedException();
        }

        void IDataBlockClassifier.Classify(DateTime start, TimeSpan recSecs)
        {
            this.StartPersystDetection();
        }

        #endregion

        public void StartPersystDetection()
        {
            // Stale error files from an earlier run are removed first, so the exit-code check
            // below cannot report an old message.
            _CleanupErrorCodeFiles();
            var examId = this.Source.ExamId.ToString();


            var sourceName = this.Source.FilePath;
            try
            {
                using (_process = new Process())
                {
                    // The exam id and the quoted source path are the only arguments, and the same
                    // id names the progress and result files in the temp folder.
                    var arguments = examId + " \"" + sourceName + "\"";
                    _process.StartInfo = new ProcessStartInfo("Patient.PSSpikeAndSeizure.exe",
                        arguments);

                    _process.StartInfo.CreateNoWindow = true;
                    _process.StartInfo.UseShellExecute = false;
                    _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    if (!_process.Start())
                    {
                        throw new Exception("Spike and Seizure detection did not start successfully");
                    }

                    // Wait for the Patient.PSSpikeAndSeizure to create its progress file
                    Thread.Sleep(5000);


                    var maxtimeinactive = TimeSpan.FromMinutes(60); // Don't wait longer than 60 minutes if progress isn't changing
                    // Restarted only when progress increases; if the value stays put, the
                    // stopwatch runs past maxtimeinactive and the process is killed.
                    var inactsw = Stopwatch.StartNew();
                    // Each pass waits up to three seconds in WaitForExit, so the progress file is
                    // read about every three seconds until exit or the inactivity kill.
                    do
                    {
                        if (_process.HasExited)
                        {
                            break;
                        }

                        if (inactsw.Elapsed > maxtimeinactive)
                        {
                            _logger.Info("Killing Patient.PSSpikeAndSeizure.exe due to inactivity");
                            _process.Kill();
                            break;
                        }

                        // Check for progress file
                        try
                        {
                            var progressFilePath = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizureProgress.txt");
                            if (File.Exists(progressFilePath))
                            {
                                var progressTxt = File.ReadAllText(progressFilePath);
                                // Parsed as a fraction in invariant culture. For example, 0.5
                                // gives 49.5 to compare against Progress, and Progress becomes 49
                                // after truncation. Scaling by 99 means 100 is never reached here.
                                var progressDouble = double.Parse(progressTxt, CultureInfo.InvariantCulture);
                                if ((progressDouble * 99.0) > this.Progress)
                                {
                                    _logger.DebugFormat("Progress increased ({0:P1})", progressDouble);
                                    inactsw.Restart();
                                }
                                else
                                    _logger.DebugFormat("Patient.PSSpikeAndSeizure.exe has been inactive for {0:t}",
                                        inactsw.Elapsed);

                                // toggle progress bar
                                Progress = (int)(progressDouble * 99.0);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Read or parse failures, for instance while the process is still
                            // writing the file, are logged and polling continues.
                            _logger.Error(ex);
                        }
                    } while (!_process.WaitForExit(3000));
                    inactsw.Stop();
                    _tryToDeleteFile(Path.Combine(Path.GetTempPath(), examId + "SpikeSeizureProgress.txt"));

                    // Wait for the process to exit
                    while (!_process.HasExited)
                    {
                        Thread.Sleep(1000);
                    }

                    Thread.Sleep(1000);

                    // Check exit code
                    if (_process.ExitCode != 0)
                    {
                        // The error file's text, if present, becomes the exception message;
                        // otherwise a generic message is thrown, and the outer catch records it in
                        // Error.
                        _logger.Error("PSSpikeAndSeizure failed. Exit code: " + _process.ExitCode);
                        var psErrorStr = Path.Combine(Path.GetTempPath(), "PersystError.error");

                        if (File.Exists(psErrorStr))
                        {
                            throw new Exception(File.ReadAllText(psErrorStr));
                        }

                        throw new Exception("Persyst detection did not run successfully, check install & licenses");
                    }
                }

                try
                {
                    // Set to 99 before results are read; nothing in this method sets 100.
                    Progress = 99;
                    var detFile = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizure.txt");
                    _logger.Info("Reading detection file: " + detFile);
                    // parse file
                    if (File.Exists(detFile))
                    {
                        var bytes = File.ReadAllBytes(detFile);
                        // The result file holds a DataContract-serialized EventMarker array, and
                        // it is deleted only after a successful read and add.
                        var evts = bytes.DataContractDeserialize<EventMarker[]>();
                        _detectedEvents.AddRange(evts);
                        // The count logged is the whole list, including events kept from earlier
                        // runs.
                        _logger.DebugFormat("Successfully read {0} detected events", _detectedEvents.Count);
                        _tryToDeleteFile(detFile);
                    }
                    else
                        _logger.Error("Detection file doesn't exist");
                }
                catch (Exception ex)
                {
                    // Failures while reading results are logged rather than thrown, so a missing
                    // or unreadable file ends the run with no new events and no error.
                    _logger.Error(ex);
                }
                finally
                {
                    // Runs whether or not reading succeeded, but not when the process stage threw,
                    // because that exception leaves before this try is reached.
                    _DeletePersystFiles(sourceName);
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, and the exception is rethrown unchanged to the caller.
                Error = ex.Message;
                throw;
            }
        }

        public List<EventMarker> DetectedEvents
        {
            get { return _detectedEvents; }
        }

        /// <summary>
        /// Each file is deleted in its own try, so a failure on one does not stop the other;
        /// failures only produce a warning.
        /// </summary>
        private static void _CleanupErrorCodeFiles()
        {
            try
            {
                var errorMsgPath = Path.Combine(Path.GetTempPath(), "PersystError.error");
                if (File.Exists(errorMsgPath))
                    File.Delete(errorMsgPath);
            }
            catch (Exception ex)
            {
                _logger.Warn("Error cleaning up persyst error file.", ex);
            }

            try
            {
                var errorCodePath = Path.Combine(Path.GetTempPath(), "PersystErrorCode.err");
                if (File.Exists(errorCodePath))
                    File.Delete(errorCodePath);
            }
            catch (Exception ex)
            {
                _logger.Warn("Error cleaning up persyst error code file.", ex);
            }
        }

        /// <summary>
        /// Deletes files that share the source's directory and base name; for example, dir/exam.ext
        /// leads to dir/exam.lay, dir/exam.mg2, dir/exam.mg2.indx, dir/exam.mg2.xml and
        /// dir/exam.sd4.
        /// </summary>
        private static void _DeletePersystFiles(string source)
        {
            try
            {
                var sFile = Path.GetDirectoryName(source);
                var fname = Path.GetFileNameWithoutExtension(source);
                _tryToDeleteFile(Path.Combine(sFile, fname + ".lay"));
                _tryToDeleteFile(Path.Combine(sFile, fname + ".mg2"));
                _tryToDeleteFile(Path.Combine(sFile, fname + ".mg2.indx"));
                _tryToDeleteFile(Path.Combine(sFile, fname + ".mg2.xml"));
                _tryToDeleteFile(Path.Combine(sFile, fname + ".sd4"));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so only real failures, such as a locked
        /// file, are logged.
        /// </summary>
        private static void _tryToDeleteFile(string deleteFile)
        {
            try
            {
                File.Delete(deleteFile);
            }
            catch (Exception ex)
            {
                _logger.Error("Deleting file failed", ex);
            }
        }

        public Guid LicensedOperationId
        {
            get { return LicensedOperations.PersystSeizureDetection; }
        }

        /// <summary>
        /// Snapshot passed with ProgressChanged, holding the progress value and the Error text at
        /// the moment the event was raised.
        /// </summary>
        public class DetectionProgressArgs : EventArgs
        {
            public int Progress { get; private set; }
            public string Error { get; private set; }

            public DetectionProgressArgs(int progress, string error)
            {
                this.Progress = progress;
                this.Error = error;
            }
        }
        /// <summary>
        /// Set only by the catch in StartPersystDetection and never cleared when a run starts, so
        /// an old message remains, and is carried in later progress events, until it is replaced.
        /// </summary>
        public string Error
        {
            get { return _error; }
            private set
            {
                _error = value;
            }
        }

        public string ClassifierName => "Persyst Spike & Seizure Detection";
    }
}
