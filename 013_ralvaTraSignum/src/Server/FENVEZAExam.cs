/*
 * Runs an external spike and seizure detection executable over a whole exam file, not over single
 * series. While the process runs, it polls a progress file in the temp folder, turns the value
 * into the Progress property and ProgressChanged events, and kills the process after 60 minutes
 * without progress. After a zero exit code it deserializes the detected EventMarker array from a
 * result file into DetectedEvents, then deletes the intermediate files next to the exam file. On
 * failure it stores the message in Error and rethrows. Classify needs the source to be set first,
 * through the constructor or Source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;
using Toolbox.PellaNix;
using Toolbox.Utils;

namespace ralvaTra.Signum.Server
{
    public class PersystClassifyHelper : IDataBlockClassifier
    {
        private IDataAccess _source;
        private List<EventMarker> _detectedEvents;
        /// <summary>
        /// Volatile because the polling thread writes it while other threads may read Progress.
        /// </summary>
        private volatile int _progress;
        private Process _process;
        private string _error;

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(PersystClassifyHelper));

        public event EventHandler<DetectionProgressArgs> ProgressChanged;


        public virtual int Progress
        {
            get { return _progress; }
            // Each assignment raises ProgressChanged, even when the value is unchanged, and passes
            // along the current Error.
            set
            {
                _progress = value;
                if (ProgressChanged != null)
                    ProgressChanged(this, new DetectionProgressArgs(_progress, _error));
            }
        }

        public PersystClassifyHelper()
        {
            _detectedEvents = new List<EventMarker>();
        }

        public PersystClassifyHelper(IDataAccess source)
            : this()
        {
            _source = source;
        }

        public IDataAccess2 Source
        {
            set { _source = value; }
        }

        public Guid LicensedOperationId => ralvaTra.Patient.Data.LicensedOperations.PersystSeizureDetection;

        public string ClassifierName => "Persyst spike and seizure detection";

        /// <summary>Persyst runs on the whole exam file, not on single series.</summary>
        public double Classify(DataSerie serie, bool useblocksize = true)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The start and length arguments are ignored; the exam id and file path come from the
        /// source.
        /// </summary>
        public void Classify(DateTime start, TimeSpan recSecs)
        {
            StartPersystDetection(_source.ExamId.ToString(), _source.FilePath);
        }

        public void StartPersystDetection(string examId, string source)
        {
            // Runs before starting, so an error file left by an earlier run is not read as this
            // run's error message.
            _CleanupErrorCodeFiles();
            try
            {
                try
                {
                    _process = new Process();
                    // The path is quoted so that spaces in it stay a single argument.
                    string arguments = examId + " \"" + source + "\"";
                    _process.StartInfo = new ProcessStartInfo("Patient.PSSpikeAndSeizure.exe", arguments);
                    _process.StartInfo.CreateNoWindow = true;
                    // UseShellExecute must be false for CreateNoWindow to take effect.
                    _process.StartInfo.UseShellExecute = false;
                    _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    if (!_process.Start())
                        throw new Exception("Spike and Seizure detection did not start successfully");
                    Thread.Sleep(5000);

                    // This is an inactivity limit, not a total limit: the stopwatch is restarted
                    // whenever the reported progress exceeds the stored Progress.
                    TimeSpan waitTime = TimeSpan.FromMinutes(60);
                    var activeStopWatch = Stopwatch.StartNew();
                    do
                    {
                        if (_process.HasExited)
                            break;

                        if (activeStopWatch.Elapsed > waitTime)
                        {
                            _logger.Info("Killing Patient.PSSpikeAndSeizure.exe due to inactivity");
                            _process.Kill();
                            break;
                        }

                        try
                        {
                            // The file holds a fraction, which is scaled by 99 so polling never
                            // reports 100. For example, 0.5 becomes Progress 49.
                            string progressFile = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizureProgress.txt");

                            if (File.Exists(progressFile))
                            {
                                string sizeStr = File.ReadAllText(progressFile);
                                // Parsed with the invariant culture so a dot decimal separator
                                // works on any locale. Read or parse failures, such as a partly
                                // written file, are logged and polling continues.
                                var sizeNumerical = double.Parse(sizeStr, CultureInfo.InvariantCulture);
                                if (sizeNumerical * 99 > Progress)
                                {
                                    _logger.DebugFormat("Progress increased ({0:P1})", sizeNumerical);
                                    activeStopWatch.Restart();
                                }
                                else
                                {
                                    _logger.DebugFormat("Patient.PSSpikeAndSeizure.exe has been inactive for {0:t}", activeStopWatch.Elapsed);
                                }
                                Progress = (int)(sizeNumerical * 99);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                    while (!_process.WaitForExit(3000));
                    activeStopWatch.Stop();
                    string progressFileName = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizureProgress.txt");
                    _tryToDeleteFile(progressFileName);

                    // After Kill the process may still be running, and ExitCode can only be read
                    // once it has exited.
                    while (!_process.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                    Thread.Sleep(1000);
                    // Any nonzero code throws. The inner finally still disposes the process, and
                    // the outer catch sets Error. The result file is read and the intermediate
                    // files are deleted only after a zero exit code.
                    if (_process.ExitCode != 0)
                    {
                        _logger.Error("PSSpikeAndSeizure failed. Exit code: " + _process.ExitCode);
                        string errorFilePath = Path.Combine(Path.GetTempPath(), "PersystError.error");
                        string errorCodePath = Path.Combine(Path.GetTempPath(), "PersystErrorCode.err");
                        if (File.Exists(errorFilePath))
                        {
                            string err = File.ReadAllText(errorFilePath);
                            // The text of the error file becomes the exception message.
                            throw new Exception(err);
                        }

                        throw new Exception("Persyst detection did not run successfully, check install & licenses");
                    }
                }
                finally
                {
                    _process.Dispose();
                }

                try
                {
                    Progress = 99;
                    string spikeFile = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizure.txt");
                    _logger.Info("Reading detection file: " + spikeFile);

                    if (File.Exists(spikeFile))
                    {
                        byte[] fileData = File.ReadAllBytes(spikeFile);

                        // AddRange appends, so events from earlier runs on the same instance stay
                        // in the list.
                        var spikes = fileData.DataContractDeserialize<EventMarker[]>();
                        _detectedEvents.AddRange(spikes);
                        _logger.DebugFormat("Successfully read {0} detected events", _detectedEvents.Count);
                        _tryToDeleteFile(spikeFile);
                    }
                    else
                    {
                        _logger.Error("Detection file doesn't exist");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                finally
                {
                    _DeletePersystFiles(source);
                }
            }
            catch (Exception ex)
            {
                // Error is set before rethrowing, but no ProgressChanged event is raised for it.
                Error = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Each file is deleted in its own try, so a failure on the first one does not stop the
        /// second.
        /// </summary>
        private static void _CleanupErrorCodeFiles()
        {
            try
            {
                string errorFilePath = Path.Combine(Path.GetTempPath(), "PersystError.error");
                if (File.Exists(errorFilePath))
                {
                    File.Delete(errorFilePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error cleaning up persyst error file.", ex);
            }
            try
            {
                string errorFilePath = Path.Combine(Path.GetTempPath(), "PersystErrorCode.err");
                if (File.Exists(errorFilePath))
                {
                    File.Delete(errorFilePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error cleaning up persyst error code file.", ex);
            }
        }

        /// <summary>
        /// Removes files that share the source's base name in its directory. For example,
        /// dir/exam.e leads to dir/exam.lay, exam.mg2, exam.mg2.indx, exam.mg2.xml and exam.sd4.
        /// </summary>
        private static void _DeletePersystFiles(string source)
        {
            try
            {
                string dir = Path.GetDirectoryName(source);
                string name = Path.GetFileNameWithoutExtension(source);
                string file = Path.Combine(dir, name + ".lay");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".mg2");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".mg2.indx");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".mg2.xml");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".sd4");
                _tryToDeleteFile(file);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so cleanup never interrupts the caller.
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

        /// <summary>
        /// Afterwards IsDataAccessClosed is true, and _source must be set again before Classify or
        /// another close.
        /// </summary>
        public void CloseDataAccess()
        {
            _source.Close();
            _source = null;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions.
        /// </summary>
        public List<EventMarker> DetectedEvents
        {
            get { return _detectedEvents; }
        }

        public bool IsDataAccessClosed
        {
            get { return _source == null; }
        }

        public string Error
        {
            get { return _error; }
            private set { _error = value; }
        }

        public class DetectionProgressArgs : EventArgs
        {
            public DetectionProgressArgs(int progress, string error)
            {
                Progress = progress;
                Error = error;
            }
            public int Progress { get; private set; }
            public string Error { get; private set; }
        }
    }
}
