/*
 * Saves enough state during a recording for it to be resumed after the process ends unexpectedly,
 * and restores it on the next start. While running, it listens to the info manager. Exam details
 * are cached in memory, a switch of the recording command to Record writes a marker file with exam
 * id, path, start counter and access, and each info of the listed types is serialized to its own
 * file. On construction, if the marker is present, it reads these back, reinitializes the file
 * writer, republishes the infos and issues a recording command. A static lock, shared by all
 * instances and the static IsPowerLoss check, guards most of this file work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using log4net;

using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;

using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class PowerLossRecovery
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PowerLossRecovery));
        private readonly ExtendedInfoManager _infoManager;
        private readonly FileWriteProcessor _fileWriteProcessor;

        private static readonly object _powerlossLock = new object();
        private string _examPath;
        private Guid _examId;
        private ulong _counterAtStart;
        private RecordingCommand _currentRecordingCommand;

        /// <summary>
        /// The marker's lines are exam id, exam path, start counter and access, in that order. A
        /// null access writes an empty fourth line, which is read back as an empty string.
        /// </summary>
        private static readonly string _powerlossFilePath = Path.Combine(Patient.Data.CommonPaths.CommonAppDataClient, "RecordingFile.powerloss");
        
        private const string _powerlossExtension = ".powerloss";
        /// <summary>
        /// These are the info types whose latest value is saved to a per-type file and replayed on
        /// recovery. Matching uses the exact runtime type, so subclasses are not included.
        /// </summary>
        private static readonly List<Type> _powerlossInfoTypes = new List<Type>()
            {
                typeof(GeneratorConfiguration),
                typeof(VideoDescription),
                typeof(HelpPageInfo),
                typeof(AmplifierSetup),
                typeof(ConnectionV1)
            };

        private string _access = null;

        public RecordingModes _desiredRecordingMode;
        public PowerLossRecovery(ExtendedInfoManager infoManager, FileWriteProcessor fileWriteProcessor)
        {
            _infoManager = infoManager;
            _fileWriteProcessor = fileWriteProcessor;

            // Recovery runs before the InfoChanged subscription, so the infos it republishes are
            // not written back to disk by _InfoChanged.
            _CheckPowerLoss();
            _infoManager.InfoChanged += _InfoChanged;
        }

        public RecordingModes DesiredRecordingMode
        {
            get
            {
                lock (_powerlossLock)
                {
                    return _desiredRecordingMode;
                }
            }
            set
            {
                lock (_powerlossLock)
                {
                    _desiredRecordingMode = value;
                }
            }
        }

        private void _CheckPowerLoss()
        {
            try
            {
                lock (_powerlossLock)
                {
                    if (!IsPowerLoss)
                    {
                        _logger.InfoFormat("NOT Powerloss Recovery");
                        return;
                    }

                    _logger.Info("Starting Powerloss Recovery");

                    var powerLossInfo = File.ReadAllLines(_powerlossFilePath);
                    // The first entry must parse as a Guid, or the call throws into the catch. An
                    // unparsable counter leaves _counterAtStart at 0, because the TryParse result
                    // is ignored.
                    _examId = new Guid(powerLossInfo[0]);
                    _examPath = powerLossInfo[1];
                    ulong.TryParse(powerLossInfo[2], out _counterAtStart);
                    if (powerLossInfo.Length > 3)
                    {
                        _access = powerLossInfo[3];
                    }

                    // The writer's end time is read before the recovery info is built, so that it
                    // can be included as FileEndTime.
                    var endTime = _fileWriteProcessor.PLRInitializeTimeFromFile(_examId, _examPath);

                    var plrPacket = new PowerLossRecoveryInfo { ExamId = _examId, ExamPath = _examPath, CounterAtStart = _counterAtStart, Access = _access, FileEndTime = endTime };
                    _infoManager.SetInfo(plrPacket);

                    foreach (var infoType in _powerlossInfoTypes)
                    {
                        var info = _DeserializeFromFile(infoType) as IInfoBase;

                        if (info != null)
                        {
                            // The recording mode comes from the restored AmplifierSetup. Without
                            // that file the mode stays at its default value.
                            if (info.InfoType == InfoTypes.AmplifierSetup)
                            {
                                DesiredRecordingMode = ((AmplifierSetup)info).RecordingMode;
                            }

                            _infoManager.SetInfo(info);
                        }
                    }

                    _fileWriteProcessor.PowerLossRecovery(_examId, _examPath);
                    // This is published last, after the restored infos and the writer's recovery.
                    // The third argument is true when the mode includes the Signal flag: a mode of
                    // Signal alone gives true, and a mode without that bit gives false.
                    _infoManager.SetInfo(new RecordingCommandInfo(DesiredRecordingMode, AmplifierModes.PatientRecording, (DesiredRecordingMode & RecordingModes.Signal) == RecordingModes.Signal, false));

                    _logger.Info("Finalizing Powerloss Recovery");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // On any failure, every powerloss file except the ConnectionV1 ones is deleted, so
                // the next start sees no power loss, and the writer is reset.
                Stop();
                _fileWriteProcessor.Reset();

            }
        }

        private void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            lock (_powerlossLock)
            {
                if (e.InfoType == InfoTypes.RecorderCommandInfo)
                {
                    var recorderCommandInfo = (RecordingCommandInfo)e.Info;
                    // Only a change of the Record flag is acted on, and repeated commands with the
                    // same flag return early. Only the switch to recording rewrites the marker
                    // with the cached exam fields.
                    if (recorderCommandInfo.RecordingCommand.Record == _currentRecordingCommand.Record)
                        return;

                    _currentRecordingCommand = recorderCommandInfo.RecordingCommand;

                    if (!recorderCommandInfo.RecordingCommand.Record)
                        return;

                    // FileMode.Create truncates any existing marker.
                    using (var powerlossFile = new FileStream(_powerlossFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 0x2000, FileOptions.WriteThrough | FileOptions.SequentialScan))
                    {
                        using (var writer = new StreamWriter(powerlossFile))
                        {
                            string[] lines =
                            {
                                _examId.ToString("d"),
                                _examPath,
                                _counterAtStart.ToString(),
                                _access
                            };
                            foreach (var line in lines)
                                writer.WriteLine(line);
                            powerlossFile.Flush(true);
                        }
                    }
                }
                else if (e.InfoType == ExtensionInfoTypes.ExamInfo)
                {
                    // Exam fields are only cached here; they reach disk on the next switch to
                    // recording or on SetNewExam.
                    _examId = ((ExamInfo)e.Info).ExamId;
                    _examPath = ((ExamInfo)e.Info).RecordedPath;
                    _counterAtStart = ((ExamInfo)e.Info).CounterAtStart;
                }
                else if (_powerlossInfoTypes.Contains(e.Info.GetType()))
                {
                    _SerializeToFile(e.Info);
                }
            }
        }

        public string Access
        {
            get => _access;
            set => _access = value;
        }

        public static bool IsPowerLoss
        {
            get
            {
                lock (_powerlossLock)
                {
                    try
                    {
                        _logger.DebugFormat("Power loss file '{0}' exists: {1}", _powerlossFilePath, File.Exists(_powerlossFilePath));
                        if (File.Exists(_powerlossFilePath))
                        {
                            _logger.DebugFormat("Power loss file contents:\n{0}", File.ReadAllText(_powerlossFilePath));
                        }

                        // A file with fewer than two lines counts as no power loss, so an empty
                        // marker returns false. Any exception is logged and also yields false.
                        return File.Exists(_powerlossFilePath) && File.ReadAllLines(_powerlossFilePath).Length >= 2;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }

                    return false;
                }
            }
        }

        internal void Stop()
        {
            try
            {
                lock (_powerlossLock)
                {
                    // The pattern matches the marker and each per-type snapshot. Paths containing
                    // ConnectionV1 are kept, so the connection snapshot survives a stop.
                    var powerlossFiles = Directory.GetFiles(CommonPaths.CommonAppDataClient, "*.powerloss");
                    if (powerlossFiles == null)
                        return;

                    foreach (var powerlossExtension in powerlossFiles)
                    {
                        if (!powerlossExtension.Contains("ConnectionV1"))
                            File.Delete(powerlossExtension);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void _SerializeToFile(object info)
        {
            try
            {
                // This overwrites the previous snapshot of the same type, so only the latest info
                // per type is kept. Failures are only logged.
                File.WriteAllBytes(_GetFileName(info.GetType()), Tools.DataContractSerialize(info, info.GetType(), false));
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private static object _DeserializeFromFile(Type type)
        {
            try
            {
                var fileName = _GetFileName(type);
                if (File.Exists(fileName))
                {
                    // A missing file and a deserialization error both give null, which the
                    // recovery loop skips.
                    return Tools.DataContractDeserialize(File.ReadAllBytes(fileName), type, false);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }

        private static string _GetFileName(Type infoType)
        {
            var folderPath = Patient.Data.CommonPaths.CommonAppDataClient;
            // The concatenation uses Type.ToString, the namespace-qualified name, so a type Foo in
            // namespace A.B maps to A.B.Foo.powerloss. This is also why the ConnectionV1 filter in
            // Stop matches by path text.
            var fileName = infoType + _powerlossExtension;
            return Path.Combine(folderPath, fileName);
        }

        internal void SetNewExam()
        {
            // Unlike _InfoChanged, this writes the marker unconditionally, using whatever exam
            // fields the last ExamInfo set.
            if (File.Exists(_powerlossFilePath))
            {
                _logger.Info("Deleting powerloss file " + _powerlossFilePath);
                File.Delete(_powerlossFilePath);
            }

            using (var powerlossFile = new FileStream(_powerlossFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 0x2000, FileOptions.WriteThrough | FileOptions.SequentialScan))
            {
                using (var writer = new StreamWriter(powerlossFile))
                {
                    _logger.Info("Writing new powerloss file for  " + _examId.ToString("d"));
                    string[] lines =
                    {
                        _examId.ToString("d"),
                        _examPath,
                        _counterAtStart.ToString(),
                        _access
                    };
                    foreach (var line in lines)
                        writer.WriteLine(line);
                    powerlossFile.Flush(true);
                }
            }
        }
    }
}
