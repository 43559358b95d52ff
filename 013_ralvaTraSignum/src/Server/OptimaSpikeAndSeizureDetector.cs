/*
 * Runs spike and seizure detection for Source in a separate detector process and turns its console
 * output into events, progress and errors. RunDetection builds the command line, starts the
 * process at below-normal priority and reads its stdout and stderr asynchronously. Event batches
 * and progress reports arrive on stdout, while unexpected stderr lines set Error. A polling loop
 * on the calling thread checks every five seconds. It kills the process when Error is set or
 * progress has been silent longer than WaitForProgressTimeout, and then throws. Results accumulate
 * in DetectedEvents; new batches are also pushed through NewEventsDetected and progress through
 * ProgressChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Data;
using log4net;

namespace ralvaTra.Signum.Server
{
    public class OptimaSpikeAndSeizureDetector : IDataBlockClassifier
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OptimaSpikeAndSeizureDetector));

        public bool RelayOutputToConsole { get; set; }
        public TimeSpan WaitForProgressTimeout { get; set; }
        public List<EventMarker> DetectedEvents { get; private set; }
        public int Progress { get; set; }
        public string Error { get; private set; }

        public IDataAccess2 Source { private get; set; }
        public string DetectionProtocol { get; set; }
        public event Action<EventMarker[]> NewEventsDetected;
        public event Action<double> ProgressChanged;

        /// <summary>
        /// MaxValue means the -i argument is left off, so by default the detector gets no report
        /// interval.
        /// </summary>
        public TimeSpan ReportEventsInterval { get; set; } = TimeSpan.MaxValue;
        public string DbConnectionString { get; set; }

        /// <summary>
        /// Count of DetectedEvents already handed to NewEventsDetected. It only advances when a
        /// handler is attached, so events that arrived with no subscriber are delivered with the
        /// next batch once one subscribes. Neither this nor DetectedEvents is reset between runs,
        /// so a second run appends to the first run's events.
        /// </summary>
        private int _currentEventsIndex;

        public OptimaSpikeAndSeizureDetector()
        {
            DetectedEvents = new List<EventMarker>();
            WaitForProgressTimeout = TimeSpan.FromMinutes(15);
        }

        public void RunDetection()
        {
            if (Source == null)
                throw new InvalidOperationException("Must set the Source property first");

            _RunInNewProcess();
        }

        double IDataBlockClassifier.Classify(DataSerie serie, bool useblocksize)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The start time and length are not passed on; this simply runs RunDetection on Source.
        /// </summary>
        void IDataBlockClassifier.Classify(DateTime start, TimeSpan recSecs)
        {
            this.RunDetection();
        }

        private void _RunInNewProcess()
        {
            // Each value is quoted, and quotes inside the protocol are escaped with a backslash,
            // so a protocol a"b is sent as -p "a\"b".
            var arguments = $"\"{Source.FilePath}\"";
            if (DetectionProtocol != null)
            {
                var protocol = DetectionProtocol.Replace("\"", "\\\"");
                arguments += $" -p \"{protocol}\"";
            }

            if (ReportEventsInterval < TimeSpan.MaxValue)
                arguments += $" -i {ReportEventsInterval}";

            if (!String.IsNullOrEmpty(DbConnectionString))
                arguments += $" -db \"{Convert.ToBase64String(Encoding.UTF8.GetBytes(DbConnectionString))}\"";

            // Cleared for each run because the loop below treats any non-null Error as failure.
            Error = null;
            var psi = new ProcessStartInfo("Signum.Optima.Detector.exe", arguments);
            psi.CreateNoWindow = true;
            // Redirecting the output streams requires UseShellExecute to be false.
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            using (var process = System.Diagnostics.Process.Start(psi))
            {
                process.PriorityClass = ProcessPriorityClass.BelowNormal;
                // Watchdog timestamp, updated by the stdout handler on each progress line and
                // compared by the polling loop below.
                var lastProgressChangedTime = DateTime.Now;

                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                // Null or empty lines and the two known harmless messages are ignored; among all
                // other lines, the last one received wins.
                process.ErrorDataReceived += (sender, args) =>
                    {
                        var data = args.Data;
                        _logger.InfoFormat("Error data received: {0}", data);
                        _WriteToConsole(data);
                        if (String.IsNullOrEmpty(data))
                            return;
                        if (data.Contains("QApplication was not created in the main() thread"))
                        {
                            // Skip this error message, which we get when connecting via WPF
                            return;
                        }
                        if (data.Contains("Data requested within a gap"))
                        {
                            return;
                        }
                        // Any other stderr line is recorded and thrown on the caller of
                        // RunDetection once the process has been stopped.
                        Error = data;
                    };
                process.OutputDataReceived += (sender, args) =>
                    {
                        var data = args.Data;
                        _logger.DebugFormat("Output data received: {0}", data);
                        _WriteToConsole(data);
                        if (data == null)
                            return;
                        // A line starting with '<' is treated as one DataContract-serialized
                        // EventMarker array encoded in UTF-8.
                        if (data.StartsWith("<"))
                        {
                            var evts = Encoding.UTF8.GetBytes(data).DataContractDeserialize<EventMarker[]>();
                            DetectedEvents.AddRange(evts);
                            if (_currentEventsIndex < DetectedEvents.Count && NewEventsDetected != null)
                            {
                                NewEventsDetected.Invoke(DetectedEvents.Skip(_currentEventsIndex).ToArray());
                                _currentEventsIndex = DetectedEvents.Count;
                            }
                        }
                        else if (data.StartsWith("Progress"))
                        {
                            // A line such as Progress=0.42 yields 0.42, which is stored as 42 in
                            // Progress while ProgressChanged receives the fraction itself;
                            // double.Parse uses the current culture.
                            var progressStr = data.Split(new[] { '=' }).Last();
                            var progress = double.Parse(progressStr);
                            Progress = (int)Math.Round(100 * progress);

                            if (ProgressChanged != null)
                                ProgressChanged.Invoke(progress);

                            lastProgressChangedTime = DateTime.Now;
                        }
                    };

                // Wakes every five seconds until exit. An Error kills the process and falls
                // through to the throw below. A stall longer than WaitForProgressTimeout, 15
                // minutes by default, kills the process and throws at once.
                while (!process.WaitForExit(5000))
                {
                    if (Error != null)
                    {
                        process.Kill();
                        break;
                    }
                    var timeSinceProgressChanged = DateTime.Now - lastProgressChangedTime;
                    if (timeSinceProgressChanged > WaitForProgressTimeout)
                    {
                        process.Kill();
                        throw new Exception(
                            $"An unknown error occured during the spike and seizure detection (progress hasn't changed for {timeSinceProgressChanged} minutes)");
                    }
                }
                // The parameterless WaitForExit also waits for redirected output to be processed,
                // so Error holds the final stderr line before it is checked.
                process.WaitForExit();
                if (Error != null)
                    throw new Exception(Error);
            }
        }

        /// <summary>
        /// Writes only when RelayOutputToConsole is set, in yellow, and restores the previous
        /// colour even if writing throws.
        /// </summary>
        private void _WriteToConsole(string msg)
        {
            if (!RelayOutputToConsole)
                return;
            var oldColor = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(msg);
            }
            finally
            {
                Console.ForegroundColor = oldColor;
            }
        }

        public Guid LicensedOperationId => LicensedOperations.OptimaSeizureDetection;
        public string ClassifierName => "Optima Spike & Seizure Detection";
    }
}
