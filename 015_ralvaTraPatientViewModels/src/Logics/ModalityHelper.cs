/*
 * Watches a modality recorder's recording area on disk and passes patient data to the recorder.
 * The rec-area folder is read lazily from a registry value that the modality configuration names.
 * GetExamPathInRecArea polls that folder for the newest exam data file and remembers its path.
 * StartDetectRecordingSplit then polls on a background task for further files sharing that file's
 * name prefix, raising RecordingSplit for each one until StopDetectRecordingSplit clears the
 * shared flag or the token is cancelled. WritePatientInfo loads the recorder communicator named in
 * the configuration and adds or updates the patient there, and the IPreventFromExiting message
 * names the modality and the monitored folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using Microsoft.Win32;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Logics
{
    internal class ModalityHelper : IPreventFromExiting
    {
        internal enum RecorderType
        {
            Trackit,
            NicOne
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ModalityHelper));

        private string _modalityName;
        private string _examPath;
        private bool _detectRecordingSplits;
        /// <summary>
        /// Cached after the first successful read of _RecorderType.
        /// </summary>
        private RecorderType? _recorderType;
        private string _recAreaPath;
        private readonly ModalityXmlFileHelper _modality;

        /// <summary>
        /// Resolved once from the modality configuration. An unsupported recorder throws
        /// NotSupportedException on every read, because nothing is cached in that case.
        /// </summary>
        internal RecorderType _RecorderType
        {
            get
            {
                if (_recorderType == null)
                    _recorderType = _GetRecorderType();

                return _recorderType.Value;
            }
        }

        internal string _RecAreaPath
        {
            get
            {
                // An empty value also triggers a new registry read, so only a non-empty path stays
                // cached.
                if (string.IsNullOrEmpty(_recAreaPath))
                    _recAreaPath = _GetRecAreaPath();
                return _recAreaPath;
            }
        }

        public Guid AccessCode { get; set; }
        public ModalityXmlFileHelper Modality => _modality;

        /// <summary>
        /// Reading this message can trigger the registry lookup behind _RecAreaPath, and so it can
        /// throw when the value is missing.
        /// </summary>
        string IPreventFromExiting.Message => string.Format(Strings.CentrumUnableToExitBecauseMonitoringRecAreaString, _modalityName, _RecAreaPath);

        public ModalityHelper(string modalityName, ModalityXmlFileHelper modality)
        {
            _modalityName = modalityName;
            _modality = modality;
        }

        internal event Action<string, DateTime> RecordingSplit;

        /// <summary>
        /// Blocks until a file with the configured exam data extension, created at or after
        /// timeThreshold, appears anywhere under the rec area. It stores that file's path in
        /// _examPath, which StartDetectRecordingSplit later uses for its pattern. Passing force
        /// makes the search ignore the split-detection flag, and cancellation surfaces as
        /// OperationCanceledException.
        /// </summary>
        internal string GetExamPathInRecArea(DateTime timeThreshold, CancellationToken ct)
        {
            var dirInfo = new DirectoryInfo(_RecAreaPath);

            _examPath = _GetNewestFileFromRecArea(dirInfo, $"*{_modality.RecordNode.ExamDataFileExtension}", timeThreshold, ct, out timeThreshold, true);

            Thread.Sleep(500); //to prevent lost last sample

            return _examPath;
        }

        /// <summary>
        /// Returns true without doing anything when no recorder communicator is configured, and
        /// also returns true after logging any exception. A false result therefore means only that
        /// the communicator call returned a non-zero value.
        /// </summary>
        internal bool WritePatientInfo(Data.Patient patient, bool update = false)
        {
            try
            {
                if (string.IsNullOrEmpty(_modality.RecordNode.IRecorderCommunicatorClassName) || string.IsNullOrEmpty(_modality.RecordNode.IRecorderCommunicatorAssemblyName))
                    return true;

                var irc = Toolbox.Utils.AssemblyLoader.GetAssemblyByName(_modality.RecordNode.IRecorderCommunicatorAssemblyName).CreateInstance(_modality.RecordNode.IRecorderCommunicatorClassName) as IRecorderCommunicator;

                // Missing values are sent as defaults: a null height or weight becomes 0, and a
                // null date of birth becomes DateTime.MinValue.
                var height = patient.Height ?? 0;
                var weight = patient.Weight ?? 0;
                var dateOfBirth = patient.DateOfBirth ?? DateTime.MinValue;

                // Updates go to the recorder at once, whereas adding a patient first waits for the
                // recorder to run.
                if (update)
                {
                    _logger.Info("Updating patient info. PatientId: " + patient.PatientId);
                    return irc.UpdatePatientInfo(patient.FirstName, patient.LastName, patient.MiddleNames, patient.Id, patient.PatientId.ToString(),
                        patient.StreetAddress, patient.Country, (int)patient.Gender, patient.City, patient.PostalCode, patient.Telephone, (float)height, (float)weight,
                        dateOfBirth, patient.Notes, (int)patient.HandDominance) == 0;
                }

                _logger.Info("Adding patient info. PatientId: " + patient.PatientId);

                // Polls every 500 ms and blocks the calling thread until the recorder reports that
                // it is running.
                while (!irc.IsRecorderRunning())
                {
                    _logger.Debug("Waiting while recorder not running");
                    Thread.Sleep(500);
                }

                return irc.AddPatientInfo(patient.FirstName, patient.LastName, patient.MiddleNames, patient.Id, patient.PatientId.ToString(),
                    patient.StreetAddress, patient.Country, (int)patient.Gender, patient.City, patient.PostalCode, patient.Telephone, (float)height, (float)weight,
                    dateOfBirth, patient.Notes, (int)patient.HandDominance) == 0;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return true;
        }

        /// <summary>
        /// Expects _examPath to hold the current exam file, as set by GetExamPathInRecArea, because
        /// every search pattern is built from it. The first round considers only files created
        /// after this call.
        /// </summary>
        internal void StartDetectRecordingSplit(CancellationToken ct)
        {
            _detectRecordingSplits = true;
            var timeThreshold = DateTime.Now;

            _logger.Info("Starting DetectRecordingSplit thread");

            Task.Factory.StartNew(() =>
            {
                _logger.Info($"Monitoring rec area directory: {_RecAreaPath}");

                var dirInfo = new DirectoryInfo(_RecAreaPath);

                try
                {
                    while (true)
                    {
                        // The pattern keeps the part of the current file name before the first
                        // underscore, plus its extension; for example, C:\Rec\ABC_001.e gives
                        // ABC*.e. The helper returns the newest match other than the current path
                        // and hands back the directory's last write time as the next threshold, so
                        // the next round only sees files created at or after that time.
                        _examPath = _GetNewestFileFromRecArea(dirInfo, $"{Path.GetFileNameWithoutExtension(_examPath).Split('_').First()}*{Path.GetExtension(_examPath)}", timeThreshold, ct, out timeThreshold);
                        // Once StopDetectRecordingSplit has cleared the flag, the helper returns
                        // an empty string and the task ends here without raising the event.
                        if (!_detectRecordingSplits) return;
                        if (RecordingSplit != null)
                        {
                            _logger.Info("Raising RecordingSplit event");
                            // A failing handler is only logged, so monitoring keeps running.
                            try
                            {
                                RecordingSplit(_examPath, timeThreshold);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("RecordingSplit Action error.", ex);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown after logging, so the task ends with that
                    // exception; other exceptions are logged and end the task without rethrowing.
                    _logger.Info("DetectRecordingSplit operation was cancelled");
                    throw;
                }
                catch (ThreadAbortException)
                {
                    _logger.Info("DetectRecordingSplit thread was aborted");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Polls every half second until a matching file exists or the search is abandoned. Each
        /// round first honours cancellation and then, unless force is set, returns an empty string
        /// with DateTime.MinValue once split detection is off. It skips rounds in which the
        /// directory has not been written since timeThreshold. Matching files are searched in all
        /// subdirectories, must be created at or after timeThreshold and must differ from _examPath
        /// ignoring case. lastWriteTime reports the directory's write time, not the file's.
        /// </summary>
        private string _GetNewestFileFromRecArea(DirectoryInfo dirInfo, string searchPattern, DateTime timeThreshold, CancellationToken ct, out DateTime lastWriteTime, bool force = false)
        {
            IEnumerable<FileInfo> newestFiles;

            while (true)
            {
                if (ct.IsCancellationRequested)
                {
                    _logger.Info("Calling ThrowIfCancellationRequested.");
                    ct.ThrowIfCancellationRequested();
                }
                else
                {
                    if (!_detectRecordingSplits && !force)
                    {
                        lastWriteTime = DateTime.MinValue;
                        return string.Empty;
                    }
                }

                Thread.Sleep(500);

                dirInfo.Refresh();
                if (dirInfo.LastWriteTime < timeThreshold)
                    continue;

                lastWriteTime = dirInfo.LastWriteTime;

                Thread.Sleep(500);

                newestFiles = dirInfo.EnumerateFiles(searchPattern, SearchOption.AllDirectories)
                    .Where(f => f.CreationTime >= timeThreshold && !f.FullName.Equals(_examPath, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f.CreationTime)
                    .ToArray();
                if (newestFiles.Count() > 0)
                    break;
            }

            // The files are sorted ascending by creation time, so the last entry is the newest.
            var newestFile = newestFiles.Last().FullName;

            _logger.Info($"Found {newestFiles.Count()} new file(s): {newestFile}");

            return newestFile;
        }

        internal void StopDetectRecordingSplit()
        {
            _logger.Info("StopDetectRecordingSplit called.");
            // The monitoring task sees the cleared flag at the start of its next polling round and
            // ends without raising RecordingSplit; searches made with force ignore it.
            _detectRecordingSplits = false;
        }

        private RecorderType _GetRecorderType()
        {
            // NicOne is checked first, so it wins when both recorder flags are set.
            if (_modality.RecordNode.IsNicOneRecorder)
                return RecorderType.NicOne;
            if (_modality.RecordNode.IsTrackitRecorder)
                return RecorderType.Trackit;
            throw new NotSupportedException("the recorder is not supported");
        }

        private string _GetRecAreaPath()
        {
            // The value must exist and be a string. A missing key or value, or a value of another
            // type, throws InvalidOperationException whose message names the recorder type and the
            // modality.
            if (!(Registry.GetValue(_modality.RecordNode.RecAreaRegistryKey, _modality.RecordNode.RecAreaRegistryValue, null) is string recAreaPath))
                throw new InvalidOperationException(string.Format(Strings.InvalidModalityConfigurationRegistryKeyNotFoundString, _RecorderType, _modalityName));
            return recAreaPath;
        }
    }
}
