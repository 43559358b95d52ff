/*
 * Base for amplifier drivers that turns hardware input or file playback into one stream of
 * packets, pulled through GetNextPacket. Callers push configuration with SetupAmplifier and
 * SetRecordingCommand and call CheckAmplifierSetup periodically. These apply the setup before the
 * recording command, and reconfigure when the reported AmplifierStatus drifts from the command.
 * Packets come first from a concurrent queue (status, info, issue and version packets), then from
 * the subclass generators, or from a file generator when file playback is enabled. A sample
 * counter anchored at _start and guarded by _timeLock gives each data packet its timestamp and
 * duration, while _generatelockobject serialises configuration with data generation.
 */
using System;
using System.IO;
using log4net;
using Toolbox.Utils;
using System.Collections.Concurrent;
using System.Configuration;
using Toolbox.Utils.ExtensionMethods;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
    [Serializable]
    public abstract class AmplifierBase
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(AmplifierBase));
        /// <summary>
        /// Returns the last command stored by _ProcessRecorderCommand, which may have been rebuilt
        /// there rather than being the exact object passed in.
        /// </summary>
        public RecordingCommand CurrentRecordingCommand => _recordingCommand;

        public AmplifierConnection GetLastConnection => _lastConnection;

        #region Member Variables
        /// <summary>
        /// This one object is refilled by _OnGetAmplifierStatus on each AmplifierStatus read; in
        /// file playback it is replaced by a new synthesized instance instead. GetNextPacket reads
        /// this field directly, without refreshing it.
        /// </summary>
        protected AmplifierStatus _amplifierStatus = new AmplifierStatus();
        /// <summary>
        /// Holds at most one pending press; the getter clears it, so each press is reported once.
        /// </summary>
        private DateTime? _lastPatientButtonPressedTime;
        private readonly object _patientButtonLock = new object();
        private DateTime _lastStatusCheck;

        /// <summary>
        /// Serves as the limit for both consecutive mismatched status checks and reconfiguration
        /// attempts in _ConfigureRecordingCommandRetryMechanism.
        /// </summary>
        private readonly int MAXINCORRECTAMPLIFIERSTATUS = 6;
        #endregion
        public AmplifierBase()
        {
            // A missing or non-numeric AmplifierStatusCheckIntervalMs setting falls back to 500
            // ms.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["AmplifierStatusCheckIntervalMs"], out int interval))
            {
                interval = 500;
            }
            // File playback and version info are set up inside the try, so an exception is logged
            // and construction still completes with the interval set below.
            try
            {
                var recordFromFileSettings = new RecordFromFileSettings().ReadExamInfo();
                _InitializeDataFromFileGenerator(recordFromFileSettings);
                _softwareVersionInfo = new SoftwareVersionInfo(Tools.BuildNumber);
                _softwareVersionInfo.ConnectedAmplifierInfo = new ConnectedAmplifierInfo();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            _statusCheckInterval = TimeSpan.FromMilliseconds(interval);
            _logger.InfoFormat("Amplifier status check interval set at {0:c}", _statusCheckInterval);

        }
        /// <summary>
        /// Serialises configuration in SetupAmplifier, SetRecordingCommand and CheckAmplifierSetup
        /// with data generation in GetNextPacket.
        /// </summary>
        protected readonly object _generatelockobject = new object();
        /// <summary>
        /// Guards _start and _count, the pair from which every FENVEZA timestamp is derived.
        /// </summary>
        protected readonly object _timeLock = new object();

        /// <summary>
        /// Holds out-of-band packets; GetNextPacket drains this queue before it generates any data.
        /// </summary>
        protected ConcurrentQueue<IPacket> _packetQueue = new ConcurrentQueue<IPacket>();

        private readonly TimeSpan _statusCheckInterval;
        /// <summary>
        /// Counts samples since _start. Zero means the clock has not been anchored yet, and
        /// _CheckTime treats it like a pending reset.
        /// </summary>
        protected ulong _count = 0;
        /// <summary>
        /// Set by ResetTime and consumed by the next _CheckTime call, so the re-anchor uses that
        /// packet's PC time.
        /// </summary>
        protected volatile bool _resetTime;
        protected DateTime _start;


        /// <summary>
        /// You must use _generatelockobject in the users of this, and check if it is null.
        /// </summary>
        protected AmplifierSetup _amplifierSetup;
        /// <summary>
        /// Reentrancy guard. While it is true, SetupAmplifier and _ConfigureRecordingCommand return
        /// without touching the hardware, and GetNextPacket skips its periodic status packet.
        /// </summary>
        protected bool _isConfiguringAmplifier;

        protected AmplifierConnection _lastConnection;
        protected RecordingCommand _recordingCommand = new RecordingCommand();
        private DateFromFileGenerator _dataFromFileGenerator;
        /// <summary>
        /// False from the start of SetRecordingCommand until a send succeeds or no change is
        /// needed; CheckAmplifierSetup re-sends the command while it is false.
        /// </summary>
        private volatile bool _hasAppliedRecordingCommand;
        protected IExamInfo _examInfo;
        protected IPatientInfo _patientInfo;
        protected string _amplifierSpecialSettings;
        /// <summary>
        /// Set false by every SetupAmplifier call and true only once the setup is processed; while
        /// it is false, _ConfigureRecordingCommand and CheckAmplifierSetup apply the setup first.
        /// </summary>
        protected volatile bool _hasAppliedAmplifierSetup;

        /// <summary>
        /// Counts consecutive status checks that found a mismatch; it is reset after a retry or
        /// when the status matches.
        /// </summary>
        private int checkAmplifierStatusCount;
        /// <summary>
        /// Counts reconfigurations made during the current mismatch streak; it is reset when the
        /// amplifier is disconnected or the status matches.
        /// </summary>
        private int _amplifiercommandretries = 0;
        private volatile bool _isPowerLossRecovery;
        protected SoftwareVersionInfo _softwareVersionInfo;

        /// <summary>
        /// Enables file playback only when the settings ask for a file and the exam file exists;
        /// otherwise any existing generator is disposed and cleared. An exception is logged, and
        /// the generator ends up null.
        /// </summary>
        private void _InitializeDataFromFileGenerator(RecordFromFileModel recordFromFileInfo)
        {
            try
            {
                var fileName = recordFromFileInfo.ExamPath;
                if ((recordFromFileInfo != null && !File.Exists(fileName)) || !recordFromFileInfo.UseFileToRecordFrom)
                {
                    if (_dataFromFileGenerator != null)
                    {
                        _dataFromFileGenerator.Dispose();
                    }
                    _dataFromFileGenerator = null;
                }
                else
                {
                    _dataFromFileGenerator = new DateFromFileGenerator(fileName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                if (_dataFromFileGenerator != null)
                {
                    _dataFromFileGenerator.Dispose();
                    _dataFromFileGenerator = null;
                }
            }

        }

        /// <summary>
        /// Read under _timeLock so it stays consistent with concurrent re-anchoring in _CheckTime
        /// and _ResetTimeCounters.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                lock (_timeLock)
                {
                    return _start;
                }
            }
        }

        /// <summary>
        /// Passes the AmplifierStatus property, which refreshes the status from the subclass or
        /// from file settings before the packet is queued.
        /// </summary>
        protected void _SendStatusPacket()
        {
            _packetQueue.Enqueue(new AmplifierStatusPacket(AmplifierStatus));
        }

        protected void _SendIssuePacket(IssuePacket packet)
        {
            _packetQueue.Enqueue(packet);
        }

        /// <summary>Returns microvolts per lsb.</summary>
        public static double GetResolution(Guid amplifierId, Guid AmplifierInputTypeId, int HardwareChannel, double dcFilterValue)
        {

            // The input-type and vital-signs checks run before any amplifier-specific rule, so
            // Xpod, external vital-signs and sample-counter channels keep their fixed resolution
            // on every amplifier. An amplifier that matches none of the checks gets 0.
            if (AmplifierInputTypeId == AmplifierInputTypes.Xpod)
            {
                return 1;
            }

            if (ralvaTra.Signum.Data.VitalSignsHelpers.VShelper.IsExternalVitalSignsChannel(HardwareChannel))
            {
                return ralvaTra.Signum.Data.VitalSignsHelpers.VShelper.GetResolutionForVitalSignsSignal(HardwareChannel);
            }

            if (AmplifierInputTypeId == AmplifierInputTypes.SampleCounter)
            {
                return 1;
            }

            if (AmplifierConstants.IsTrackitAmplifier(amplifierId))
            {
                return AmplifierConstants.GetTrackitResolution(HardwareChannel);
            }

            if (amplifierId == AmplifierConstants.BEMicro)
            {
                return AmplifierConstants.GetBEMicroResolution(HardwareChannel, AmplifierInputTypeId);

            }

            if (amplifierId == AmplifierConstants.BEProLight)
            {
                return AmplifierConstants.GetBEProLightResolution(HardwareChannel, AmplifierInputTypeId);
            }

            if (amplifierId == AmplifierConstants.SOLTEZA_WiFENVEZA_100)
            {
                return AmplifierConstants.SOLTEZA_Resolution;
            }

            if (AmplifierConstants.IsLifelinesAmplifier_R40orNewer(amplifierId))
            {
                return AmplifierConstants.GetAmplifierResolution(HardwareChannel, dcFilterValue, amplifierId);
            }

            if (AmplifierConstants.IsStratusAmplifier(amplifierId))
            {
                return AmplifierConstants.GetStratusAmplifierResolution((ushort)HardwareChannel, dcFilterValue);
            }

            if (AmplifierConstants.IsTELLERAAmplifier(amplifierId))
            {
                return AmplifierConstants.GetTELLERAAmplifierResolution((ushort)HardwareChannel);
            }


            return 0;
        }

        /// <summary>
        /// Follows the same order as GetResolution: Xpod, external vital-signs and sample-counter
        /// channels get a zero offset on any amplifier, checked before the amplifier-specific rules
        /// below.
        /// </summary>
        public static double GetOffset(Guid amplifierId, Guid AmplifierInputTypeId, int HardwareChannel, double dcFilterValue, double currentValue)
        {

            if (AmplifierInputTypeId == AmplifierInputTypes.Xpod)
            {
                return 0;
            }

            if (ralvaTra.Signum.Data.VitalSignsHelpers.VShelper.IsExternalVitalSignsChannel(HardwareChannel))
            {
                return 0;
            }

            if (AmplifierInputTypeId == AmplifierInputTypes.SampleCounter)
            {
                return 0;
            }

            // Only Stratus and TELLERA amplifiers override the offset. For all others the caller's
            // current value is returned unchanged.
            if (AmplifierConstants.IsStratusAmplifier(amplifierId))
            {
                return AmplifierConstants.GetStratusAmplifierOffset((ushort)HardwareChannel, dcFilterValue);
            }

            if (AmplifierConstants.IsTELLERAAmplifier(amplifierId))
            {
                return AmplifierConstants.GetTELLERAAmplifierOffset();
            }


            return currentValue;
        }

        /// <summary>
        /// Queues the current setup as an info packet, followed by a fresh status packet, so
        /// consumers receive them in that order.
        /// </summary>
        protected void _NotifyAmplifierSetupChanged()
        {
            _packetQueue.Enqueue(new InfoPacket(_amplifierSetup));
            _SendStatusPacket();
        }

        /// <summary>
        /// The consumer calls this repeatedly; each call returns at most one packet, or null when
        /// nothing is ready.
        /// </summary>
        public IPacket GetNextPacket()
        {
            // Queues at most one status packet per interval. For example, with 500 ms and calls
            // every 100 ms, about every fifth call queues one. None is queued while configuring.
            if ((DateTime.Now - _lastStatusCheck) > _statusCheckInterval && !_isConfiguringAmplifier)
            {
                _lastStatusCheck = DateTime.Now;
                _SendStatusPacket();
            }

            if (_packetQueue.TryDequeue(out IPacket retVal))
            {
                // A queued status is dropped (null is returned) when its mode differs from the
                // stored status mode and neither mode is Stop, as with Impedance against
                // FENVEZAData. A change to or from Stop passes through.
                if (retVal.PacketType == PacketTypes.AmplifierStatusPacket)
                {
                    var mode = ((retVal as AmplifierStatusPacket).AmplifierStatus.Mode);
                    var currentMode = _amplifierStatus.Mode;
                    if (currentMode != mode && currentMode != AmplifierModes.Stop && mode != AmplifierModes.Stop)
                    {
                        _logger.Info($"Recording mode has changed on Amplifier, from status: {currentMode}, from packet {mode}");
                        return null;
                    }
                }
                return retVal;
            }

            // Reached only when the queue is empty. For a disconnected amplifier it runs the
            // subclass's _CheckAmplifierConnection hook, which is empty by default.
            if (AmplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Disconnected)
                _CheckAmplifierConnection();

            // Data is generated only when the reported mode and the commanded mode agree, under
            // _generatelockobject so configuration cannot change setup or command mid-packet. Any
            // other mode, such as Stop, yields null.
            switch (AmplifierStatus.Mode)
            {
                case AmplifierModes.FENVEZAData:
                    {
                        lock (_generatelockobject)
                        {
                            if (_recordingCommand.AmplifierMode == AmplifierModes.FENVEZAData)
                            {
                                return _GenerateFENVEZAData();
                            }

                            return null;
                        }
                    }

                case AmplifierModes.Impedance:
                    {
                        lock (_generatelockobject)
                        {
                            if (_recordingCommand.AmplifierMode == AmplifierModes.Impedance)
                            {
                                return _OnGenerateImpedanceData();
                            }

                            return null;
                        }
                    }
            }

            return null;
        }
        protected virtual void _CheckAmplifierConnection()
        {

        }
        protected abstract IPacket _OnGenerateFENVEZAData();

        private IPacket _GenerateFENVEZAData()
        {
            // When file playback is enabled, it takes over from the subclass generator.
            return IsGeneratingDataFromFile ? _GenerateFENVEZADataFromFile() : _OnGenerateFENVEZAData();
        }

        private bool IsGeneratingDataFromFile => _dataFromFileGenerator != null;

        /// <summary>
        /// Stamps file packets with the current PC time and with the FENVEZA clock, using channel
        /// 0's sample count as the packet length; packets that are not storage packets pass through
        /// unchanged.
        /// </summary>
        protected virtual IPacket _GenerateFENVEZADataFromFile()
        {
            IPacket p = _dataFromFileGenerator.GenerateFENVEZADataFromFile(_amplifierSetup);
            if (p is StoragePacket sp)
            {
                sp.PCTime = TimeTools.Now;
                var timeAndDuration = _CheckTime(sp.PCTime, sp[0].Count);
                sp.Timestamp = timeAndDuration.TimeStamp;
                sp.Duration = timeAndDuration.Duration;
                return sp;
            }
            else
            {
                return p;
            }
        }


        protected abstract IPacket _OnGenerateImpedanceData();

        /// <summary>
        /// Only sets the flag; _CheckTime applies the reset to the next packet.
        /// </summary>
        public virtual void ResetTime()
        {
            lock (_timeLock)
            {
                _logger.Debug("ResetTime - FENVEZA time will be reset when next data packet is handled");
                _resetTime = true;
            }
        }

        /// <summary>
        /// This re-anchors immediately at the current FENVEZA time, unlike ResetTime, which waits for
        /// the next packet.
        /// </summary>
        public void _ResetTimeCounters()
        {
            lock (_timeLock)
            {
                _start = _CurrentTime;
                _count = 0;
            }
        }

        /// <summary>
        /// The timestamp is the clock before samplesNow is added, and the duration is the span
        /// those samples cover. Example: at 250 Hz with _start 10:00:00 and _count 500, the
        /// timestamp is 10:00:02; samplesNow 250 raises _count to 750, so the duration is 1 s.
        /// </summary>
        protected virtual TimeAndDuration _CheckTime(DateTime PCTime, int samplesNow, bool ensureSegmentBreak = false)
        {
            lock (_timeLock)
            {
                // The first packet after start or after ResetTime re-anchors the clock. _start
                // becomes the later of the computed FENVEZA time and the PC time, rounded to a second,
                // so FENVEZA time never moves backwards. With ensureSegmentBreak, at least one extra
                // second is added so a visible gap separates the segments.
                if (_count == 0 || _resetTime)
                {
                    var currentTime = ensureSegmentBreak
                        ? Tools.Max(_CurrentTime + TimeSpan.FromSeconds(1), PCTime).RoundToSecond(true, 0)
                        : Tools.Max(_CurrentTime, PCTime).RoundToSecond();

                    _logger.Debug("The gap in fenveza time is: " + (currentTime - _CurrentTime).TotalMilliseconds + " ms");
                    _start = currentTime;
                    _count = 0;
                    _resetTime = false;
                    _logger.InfoFormat("Resetting Time in for recording to: " + _start.ToString());
                }

                TimeAndDuration retval = new TimeAndDuration();
                retval.TimeStamp = _CurrentTime;
                _count += (ulong)samplesNow;

                retval.Duration = _CurrentTime - retval.TimeStamp;

                return retval;
            }

        }

        /// <summary>
        /// Computed as _start plus counted samples over CommonSamplingRate; for example, 1000
        /// samples at 500 Hz gives _start + 2 s. Needs _amplifierSetup to be set.
        /// </summary>
        protected DateTime _CurrentTime
        {
            get
            {
                lock (_timeLock)
                {
                    return _start + Tools.FromSeconds(_count / (double)_amplifierSetup.CommonSamplingRate);
                }
            }
        }

        /// <summary>
        /// Gives the time of the sample that lies the given number of positions past the current
        /// count, without advancing the count.
        /// </summary>
        protected DateTime _CurrentTimeOfSample(int samples)
        {
            lock (_timeLock)
            {
                return _start + Tools.FromSeconds((_count + (ulong)samples) / (double)_amplifierSetup.CommonSamplingRate);
            }
        }

        /// <summary>
        /// Works from an absolute sample index rather than _count, so the result does not depend on
        /// packets already counted. Example: at 200 Hz, samplesFromStart 400 and samplesNow 100
        /// give _start + 2 s, lasting 0.5 s.
        /// </summary>
        public TimeAndDuration GetTimeAndDuration(ulong samplesFromStart, ulong samplesNow)
        {
            lock (_timeLock)
            {
                TimeAndDuration retval = new TimeAndDuration()
                {
                    TimeStamp = _start + Tools.FromSeconds(samplesFromStart / (double)_amplifierSetup.CommonSamplingRate),
                    Duration = Tools.FromSeconds(samplesNow / (double)_amplifierSetup.CommonSamplingRate)
                };
                return retval;
            }

        }

        /// <summary>
        /// Stores the command and returns whether the amplifier must be reconfigured. That holds
        /// when the record-to-amplifier flag changed, a headbox change was requested, or the mode
        /// differs from the previous command or the reported status. Mode changes and Record
        /// toggles also reset the clock and restart file playback.
        /// </summary>
        protected virtual bool _ProcessRecorderCommand(RecordingCommand command)
        {
            _logger.Debug($"_ProcessRecorderCommand - {command}");

            bool retval = _recordingCommand.RecordToAmplifier != command.RecordToAmplifier || command.ChangeHeadbox;


            if (command.AmplifierMode != _recordingCommand.AmplifierMode || command.AmplifierMode != AmplifierStatus.Mode)
            {
                retval = true;
                ResetTime();
                _ResetRecordFromFile();

            }
            else
            {
                if (command.Record != _recordingCommand.Record)
                {
                    ResetTime();
                    _ResetRecordFromFile();
                }
            }

            // Replaced even when no reconfiguration is needed, so later status checks compare
            // against the newest command.
            _recordingCommand = command;

            // When PC recording is requested while the amplifier reports Stop, the stored command
            // is rebuilt from its recording and amplifier modes, with the last two arguments fixed
            // to true and false.
            if (_recordingCommand.RecordToPC && AmplifierStatus.Mode == AmplifierModes.Stop)
            {
                //Its a case of only premium radio
                _recordingCommand = new RecordingCommand(_recordingCommand.RecordingMode, _recordingCommand.AmplifierMode, true, false);
                _logger.Debug($"_recordingCommand = new {_recordingCommand}");
            }

            return retval;
        }

        /// <summary>
        /// Does nothing when no file is being played back.
        /// </summary>
        private void _ResetRecordFromFile()
        {
            if (_dataFromFileGenerator == null)
            {
                return;
            }
            _dataFromFileGenerator.ResetRecordFromFile();
        }

        public ulong SamplesFromStart
        {
            get
            {
                lock (_timeLock)
                {
                    return _count;
                }
            }
        }

        /// <summary>
        /// Holds _generatelockobject throughout, so no packet is generated from a half-applied
        /// command. A command that needs no change is marked applied and skips both the hardware
        /// and the version-info packet.
        /// </summary>
        public void SetRecordingCommand(RecordingCommand info)
        {
            lock (_generatelockobject)
            {

                _logger.Info($"SetRecordingCommand - {info}");
                _hasAppliedRecordingCommand = false;

                if (!_ProcessRecorderCommand(info))
                {
                    _logger.Info("Not Changing recording format because we are already in correct state");
                    _hasAppliedRecordingCommand = true;
                    return;
                }

                _ConfigureRecordingCommand();
                // Starting a recording queues the version info ahead of the data packets that
                // follow, because GetNextPacket drains the queue first.
                if (info.Record)
                {
                    _EnqueueSoftwareVersionInfoPacket();
                }
            }
        }

        protected void _ConfigureRecordingCommand()
        {
            // Reentrant calls return at once and leave _hasAppliedRecordingCommand as it is, so
            // CheckAmplifierSetup can send the command later.
            if (_isConfiguringAmplifier)
            {
                return;
            }

            // The setup is applied before the guard is raised below, because SetupAmplifier itself
            // returns early while _isConfiguringAmplifier is true.
            if (!_hasAppliedAmplifierSetup)
            {
                SetupAmplifier(_amplifierSetup);
            }

            // The finally clears the guard even if the send throws, so later configuration is not
            // blocked.
            _isConfiguringAmplifier = true;
            try
            {
                _logger.Info("_SendRecordingCommandToAmplifier, Configuring Amplifier");
                _hasAppliedRecordingCommand = _SendRecordingCommandToAmplifier();
            }
            finally
            {
                _isConfiguringAmplifier = false;
            }
        }

        protected abstract bool _SendRecordingCommandToAmplifier();

        protected abstract bool _ProcessAmplifierSetup(AmplifierSetup info);

        public AmplifierSetup AmplifierSetup => _amplifierSetup;
        /// <summary>
        /// Each read refreshes the status. File playback builds a connected, data-sending status
        /// from the current command; otherwise the subclass fills the existing instance.
        /// </summary>
        public AmplifierStatus AmplifierStatus
        {
            get
            {
                if (IsGeneratingDataFromFile)
                {
                    _amplifierStatus = new AmplifierStatus();
                    _PopulateDataFromFileStatus(_amplifierStatus);
                }
                else
                {
                    _OnGetAmplifierStatus(_amplifierStatus);
                }
                return _amplifierStatus;
            }
        }

        private void _PopulateDataFromFileStatus(AmplifierStatus status)
        {
            status.Mode = _recordingCommand.AmplifierMode;
            status.IsSendingDataToPC = true;
            status.ConnectionStatus = AmplifierConnectionStatuses.Connected;
            status.IsRecording = _recordingCommand.RecordToAmplifier;
            status.IsDataGenerated = true;
        }

        protected virtual void _OnGetAmplifierStatus(AmplifierStatus statusToReturn)
        {
        }

        public virtual bool IsConnected => AmplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Connected;

        /// <summary>
        /// Read-and-clear: the first read after a press returns its time, and later reads return
        /// null until another press is recorded.
        /// </summary>
        public DateTime? LastPatientButtonPressTime
        {
            get
            {
                lock (_patientButtonLock)
                {
                    try
                    {
                        return _lastPatientButtonPressedTime;
                    }
                    finally
                    {
                        _lastPatientButtonPressedTime = null;
                    }
                }
            }
            protected set
            {
                lock (_patientButtonLock)
                {
                    _lastPatientButtonPressedTime = value;
                }
            }
        }

        /// <summary>
        /// Null input gives a packet with empty results. A length that differs from the expected
        /// impedance channel count gives null, which GetNextPacket passes on as no packet.
        /// Otherwise the on-channel values are labelled, then the reference and poly hooks adjust
        /// the results, in that order.
        /// </summary>
        protected IPacket _CreateImpedancePacket(double[] impedance)
        {
            ImpedanceResults impResults = new ImpedanceResults();

            if (null == impedance)
            {
                _logger.Error("Error: impedance data is null!");
                return new ImpedancePacket(impResults);
            }

            if (_GetImpedanceChannelCount() != impedance.Length)
            {
                _logger.Error("Error: Amplifier Channels on does not equal impedance channels count");
                return null;
            }
            _ImpedanceValuesToImpedanceResult(impedance, impResults);
            _AddRefToImpedanceResults(impedance, impResults);
            _RemovePolyFromResultsIfAppropriate(impResults);


            return new ImpedancePacket(impResults);
        }

        /// <summary>
        /// Maps the first on-channel-count values to the on-channels' labels in order, after the
        /// subclass hook may alter negative values in place; that change also lands in the caller's
        /// array.
        /// </summary>
        private void _ImpedanceValuesToImpedanceResult(double[] impedance, ImpedanceResults impedanceResults)
        {
            for (int i = 0; i < _GetOnChannelCount(); i++)
            {
                _ChangeNegativeValues(ref impedance[i]);
                impedanceResults.AddorUpdate(_amplifierSetup.OnChannels[i].LabelName, impedance[i]);
            }
        }

        protected virtual void _ChangeNegativeValues(ref double impedance)
        {
        }

        protected virtual void _RemovePolyFromResultsIfAppropriate(ImpedanceResults impResults)
        {
        }

        protected virtual void _AddRefToImpedanceResults(double[] impedance, ImpedanceResults impResults)
        {
        }

        /// <summary>
        /// Defaults to the on-channel count, so by default the array must have exactly one value
        /// per on-channel.
        /// </summary>
        protected virtual int _GetImpedanceChannelCount()
        {
            return _GetOnChannelCount();
        }

        protected virtual int _GetOnChannelCount() => _amplifierSetup.OnChannels.Count;


        /// <summary>
        /// Set from PowerLossRecoveryInfo in SetInfo.
        /// </summary>
        protected DateTime PLRFileEndTime { get; private set; }

        /// <summary>
        /// Dispatches on InfoType. Exam and patient info are cast to concrete types, so a
        /// mismatched object throws InvalidCastException. A second power-loss info throws
        /// InvalidOperationException from IsPowerLossRecovery before PLRFileEndTime changes. Other
        /// info types are ignored.
        /// </summary>
        public virtual void SetInfo(IInfoBase info)
        {
            if (info.InfoType == ExtensionInfoTypes.ExamInfo)
            {
                _examInfo = (ExamInfo)info;
            }
            else if (info.InfoType == ExtensionInfoTypes.PatientInfo)
            {
                _patientInfo = (PatientInfo)info;
            }
            else if (info.InfoType == InfoTypes.PowerLossRecoveryInfo)
            {
                IsPowerLossRecovery = true;
                var plrInfo = info as PowerLossRecoveryInfo;
                PLRFileEndTime = plrInfo.FileEndTime;
            }
            else if (info.InfoType == InfoTypes.AmplifierSpecialSettingsInfo)
            {
                var amplifierSpecialSettingsInfo = info as AmplifierSpecialSettingsInfo;
                _amplifierSpecialSettings = amplifierSpecialSettingsInfo?.SettingsString;
            }
        }

        /// <summary>
        /// Runs periodically, and the order matters: it skips when disconnected or configuring,
        /// applies a pending setup, then a pending recording command. Status is compared only once
        /// both are applied, on a later call after the command has been sent.
        /// </summary>
        public void CheckAmplifierSetup()
        {
            lock (_generatelockobject)
            {
                if (IsConnected == false)
                {
                    return;
                }

                if (_isConfiguringAmplifier == true)
                {
                    return;
                }

                if (_hasAppliedAmplifierSetup == false)
                {
                    SetupAmplifier(_amplifierSetup);
                }

                if (!_hasAppliedRecordingCommand)
                {
                    _ConfigureRecordingCommand();
                    return;
                }

                _CheckAmpStatus();


            }
        }

        /// <summary>
        /// Compares the reported status with the command and feeds each mismatch into the retry
        /// counter; a full match clears both counters.
        /// </summary>
        protected virtual void _CheckAmpStatus()
        {
            if (AmplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Disconnected)
            {
                _amplifiercommandretries = 0;
            }

            // The headbox is not required, the PC gets no data, and the recording flag already
            // matches. Stop is the accepted state here even though FENVEZA data was commanded, so no
            // retry is counted.
            if (!_recordingCommand.HeadboxOn && !AmplifierStatus.IsSendingDataToPC && _recordingCommand.RecordToAmplifier == _amplifierStatus.IsRecording
                                             && AmplifierStatus.Mode == AmplifierModes.Stop && _recordingCommand.AmplifierMode == AmplifierModes.FENVEZAData)
            {
                _logger.Debug("Special case, We have turned the headbox on by demand and the trackit is in correct recording status");
                checkAmplifierStatusCount = 0;
                return;
            }

            // A mode mismatch counts as a mismatch, and so does a headbox commanded on while the
            // PC receives no data.
            var conditionMode = AmplifierStatus.Mode != _recordingCommand.AmplifierMode;
            var conditionHeadbox = !AmplifierStatus.IsSendingDataToPC && _recordingCommand.HeadboxOn;

            if (conditionMode || conditionHeadbox)
            {
                _ConfigureRecordingCommandRetryMechanism();
                return;
            }

            if (_recordingCommand.RecordToAmplifier != _amplifierStatus.IsRecording)
            {
                _logger.InfoFormat("Recording to amplifier status: {0} on amplifier not same os in command: {1}",
                    _amplifierStatus.IsRecording, _recordingCommand.RecordToAmplifier);
                _ConfigureRecordingCommandRetryMechanism();
                return;
            }

            _amplifiercommandretries = 0;
            checkAmplifierStatusCount = 0;
        }

        /// <summary>
        /// With MAXINCORRECTAMPLIFIERSTATUS at 6, the 7th consecutive mismatch triggers a
        /// reconfiguration and restarts the count. After 6 reconfigurations, further mismatches are
        /// only counted until _CheckAmpStatus resets the retries.
        /// </summary>
        protected virtual void _ConfigureRecordingCommandRetryMechanism()
        {
            checkAmplifierStatusCount++;
            if (checkAmplifierStatusCount > MAXINCORRECTAMPLIFIERSTATUS 
                && (_amplifiercommandretries < MAXINCORRECTAMPLIFIERSTATUS))
            {
                _amplifiercommandretries++;
                _logger.Info("Current RecordingMode is: " + _recordingCommand.RecordingMode.ToString());
                _logger.Info("Current Status:" + AmplifierStatus.Mode.ToString() + ", Setting the AmplifierStatus to what is Should be! = " + _recordingCommand.AmplifierMode.ToString());
                _ConfigureRecordingCommand();
                checkAmplifierStatusCount = 0;
            }
        }

        /// <summary>
        /// Stores the setup even when disconnected or mid-configuration; it then stays unapplied
        /// until CheckAmplifierSetup or _ConfigureRecordingCommand applies it. A null setup is
        /// ignored and changes nothing.
        /// </summary>
        public void SetupAmplifier(AmplifierSetup info)
        {
            _logger.Debug("SetupAmplifier");
            lock (_generatelockobject)
            {
                if (info == null)
                {
                    return;
                }

                // Counters are reset while the old setup is still in place. _CurrentTime is then
                // computed at the old rate and becomes the new _start, with _count at 0. Without
                // this, samples counted at the old rate would be rescaled by the new rate and FENVEZA
                // time would jump.
                if (_amplifierSetup != null && info.CommonSamplingRate != _amplifierSetup.CommonSamplingRate)
                {
                    _ResetTimeCounters();
                }

                _hasAppliedAmplifierSetup = false;
                _amplifierSetup = info;

                if (IsConnected == false)
                {
                    return;
                }

                if (_isConfiguringAmplifier == true)
                {
                    return;
                }

                _isConfiguringAmplifier = true;

                try
                {
                    // File playback needs no hardware: the clock is flagged for reset, the setup
                    // counts as applied, and info and status packets are queued.
                    if (IsGeneratingDataFromFile)
                    {
                        ResetTime();
                        _hasAppliedAmplifierSetup = true;
                        _NotifyAmplifierSetupChanged();
                    }
                    else
                    {
                        _hasAppliedAmplifierSetup = _ProcessAmplifierSetup(info);
                    }
                }

                finally
                {
                    _isConfiguringAmplifier = false;
                }
            }
        }
        /// <summary>
        /// Can be set to true once. Any set after it is true throws, while setting false leaves it
        /// settable.
        /// </summary>
        public bool IsPowerLossRecovery
        {
            protected get { return _isPowerLossRecovery; }
            set
            {
                if (_isPowerLossRecovery)
                {
                    throw new InvalidOperationException("Can only set IsPowerLossRecovery property once");
                }
                _isPowerLossRecovery = value;
                _logger.Info("Setting Powerloss Recovery to: " + _isPowerLossRecovery.ToString());
            }
        }


        protected virtual void _OnStopAll()
        {
            if (_dataFromFileGenerator != null)
            {
                _dataFromFileGenerator.Dispose();
            }

        }

        /// <summary>
        /// Identity by default; subclasses can map hardware channel numbers before use.
        /// </summary>
        protected virtual int _PreProcessHardwareChannel(int hwChannel)
        {
            return hwChannel;
        }

        private void _EnqueueSoftwareVersionInfoPacket()
        {
            var infoPacket = new InfoPacket(Tools.Clone(_softwareVersionInfo));
            _packetQueue.Enqueue(infoPacket);
        }

        /// <summary>
        /// Queues a version-info packet only when the update reports a change, so repeated
        /// identical reports add nothing. Failures are logged, not thrown.
        /// </summary>
        protected void _UpdateAmpVersionInfo(string name, string serialNo, int? id, int? locId, string moduleSerialNo = null, string versionsFPGAs = null)
        {
            try
            {
                if (_softwareVersionInfo.ConnectedAmplifierInfo.UpdateAmplifierInfo(name, serialNo, id, locId, moduleSerialNo, versionsFPGAs))
                {
                    _EnqueueSoftwareVersionInfoPacket();
                }
            }
            catch (Exception e)
            {
                _logger.Error("_UpdateAmpVersionInfo failed.", e);
            }
        }

        /// <summary>
        /// Overload that passes no id and no location id.
        /// </summary>
        protected void _UpdateAmpVersionInfo(string name, string serialNo, string serialNumber3 = null, string vseFPGA = null)
        {
            _UpdateAmpVersionInfo(name, serialNo, null, null, serialNumber3, vseFPGA);
        }

        protected void _UpdateAmpFirmwareVersionInfo(string firmvareVersion)
        {
            try
            {
                if (_softwareVersionInfo.ConnectedAmplifierInfo.UpdateFirmwareVersion(firmvareVersion))
                {
                    _EnqueueSoftwareVersionInfoPacket();
                }
            }
            catch (Exception e)
            {
                _logger.Error("_UpdateAmpFirmwareVersionInfo failed.", e);
            }
        }

        protected void _UpdateAmpPCUTypeVersionInfo(AmplifierConstants.PCUTypes type)
        {
            try
            {
                var typeString = AmplifierConstants.GetPCUTypeName(type);
                if (_softwareVersionInfo.ConnectedAmplifierInfo.UpdatePCUType(typeString))
                {
                    _EnqueueSoftwareVersionInfoPacket();
                }
            }
            catch (Exception e)
            {
                _logger.Error("_UpdateAmpPCUTypeVersionInfo failed.", e);
            }
        }

        protected void _UpdateAmpConnectionType(AmplifierConnectionType connectionType)
        {
            try
            {
                if (_softwareVersionInfo.ConnectedAmplifierInfo.UpdateConnectionType(connectionType))
                {
                    _EnqueueSoftwareVersionInfoPacket();
                }
            }
            catch (Exception e)
            {
                _logger.Error("_UpdateAmpConnectionType failed.", e);
            }
        }

        /// <summary>
        /// By default, takes the resolution stored in the channel description.
        /// </summary>
        protected virtual double _GetResolution(ChannelDescription desc)
        {
            return desc.Resolution;
        }

        protected virtual int _ProcessValue(int value, int channel)
        {
            return value;
        }

        /// <summary>
        /// A null timer is ignored. The handler is detached before the timer is stopped and
        /// disposed.
        /// </summary>
        protected void _DisposeTimer(System.Timers.Timer timer, System.Timers.ElapsedEventHandler func)
        {
            // Stop the Timer if it's running.
            if (timer != null)
            {
                // Removed the Elapsed event-handler.
                timer.Elapsed -= func;

                timer.Stop();
                timer.Dispose();

                timer = null;
            }
        }
    }
}
