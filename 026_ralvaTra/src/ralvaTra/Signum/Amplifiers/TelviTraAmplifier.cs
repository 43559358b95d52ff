using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.DataConverters;
using Toolbox.Utils;
using log4net;
using Toolbox.PellaNix;
using SelraLor;
using SelraLor.Packets;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.ExtensionMethods;
using RecordingMode = SelraLor.Packets.RecordingMode;

namespace ralvaTra.Signum.Amplifiers
{
    /// <summary>
    /// TELLERA amplifier over Stratus. It adds catchup after a lost connection, power loss recovery and
    /// gap timestamping.
    /// </summary>
    internal class TelviTraAmplifier : StratusInterfaceAmplifier
    {
        #region fields and properties

        protected static ILog _logger = LogManager.GetLogger(typeof(TelviTraAmplifier));

        private long? _latestSampleCounterReceived = null;
        private long? _latestImpedanceSampleCounterReceived = 0;

        //current for TELLERA unit: bit 31: catchup in progress, bits 30-0: seconds missing

        protected uint _catchup_status = 0;

        #endregion
        #region constructor
        public TelviTraAmplifier()
        {
            // The connection is kept open after stopping, and end of recording is sent on stop.
            _ampBehaviour = StratusAmpBehaviour.StopAll_SendEndOfRecording | StratusAmpBehaviour.DoNotDisposeConnection;
            _recordingCommandTimeout_ms = 30000;    //Ema_064 will typically take more than 8 sec to start the recording... 
        }
        #endregion

        #region Data processing

        protected override int _ProcessData(SelraLor.Packets.StratusPacket data)
        {
            SelraLor.Packets.Data stratusData = (SelraLor.Packets.Data)data.GetPayload();
            long sampleCounterNow = (long)stratusData.header.sample_counter;
            short samplesCountNow = stratusData.header.number_of_samples;
            // When no packet has been seen yet, the previous counter counts as 0, so the change
            // equals the current counter.
            long counterChangeSinceLastSample = sampleCounterNow - (_latestSampleCounterReceived ?? 0);

            // The check only applies once something has been filed and the counter is non-zero. A
            // repeated or older counter is treated as fatal here, not as a gap.
            if (this._nextSampleCounterToFileInOnGenerateFENVEZAData != 0 && counterChangeSinceLastSample <= 0 && sampleCounterNow != 0) // diff should never be 0
            {
                _logger.Error("Should never process older samples than the one with _LatestSampleCounterReceived\n" +
                         $"counterChangeSinceLastSample: {counterChangeSinceLastSample}, currentSampleCount: {sampleCounterNow}, _LatestSampleCounterReceived: {this._latestSampleCounterReceived}");
                throw new Exception("Should never process older samples than the one with _LatestSampleCounterReceived");
            }

            // The change is measured from the last sample of the previous packet, so a contiguous
            // packet gives exactly 1. Anything above 1 means samples are missing.
            bool sampleCounterChanged = counterChangeSinceLastSample > 1;

            // The first packet has nothing to measure a gap from, so the gap stays 0 and only the
            // log entry is written.
            long gapLengthSamples = 0;
            if (sampleCounterChanged || this._latestSampleCounterReceived == null)
            {
                _logger.Debug($"[latest SC:{this._latestSampleCounterReceived}, current SC:{sampleCounterNow}] possible gap in sample counter from amp");
                if (this._latestSampleCounterReceived != null)
                {
                    long sampleCounterGapStart = (long)this._latestSampleCounterReceived + 1;
                    gapLengthSamples = sampleCounterNow - sampleCounterGapStart;
                    _logger.Debug($"Adding gap starting at {sampleCounterGapStart} of length {gapLengthSamples}");
                }
            }

            DateTime sampleTime = TimeTools.Now;
            // Only catchup packets that arrive after a gap are shifted in time. All other packets
            // get the current PC time.
            if (gapLengthSamples > 0 && stratusData.header.IsTELLERA_CatchupFlag())
            {
                //There has been non-catchup packets after this batch marked _CatchupNeeded - calculate timestamp back in time based on the knowledge of # of missing samples
                //if it already has been tagged as a catchup, ignore this for now and do like normal
                if (!_CurrentTime.Equals(DateTime.MinValue))
                {
                    // Worked example: a gap of 500 samples at 250 Hz is 2 s, so the timestamp
                    // becomes the current FENVEZA time plus 2000 ms.
                    double gap = (gapLengthSamples / _fenvezaSamplingRate) * 1000;        //Gap in ms
                    sampleTime = _CurrentTime.Add(TimeSpan.FromMilliseconds(gap));
                    _logger.Info($"There is gap in catchup, Set PCTime of packet to {sampleTime} instead of {TimeTools.Now}");
                }
            }

            // Catchup packets are marked so they skip the live view but are still stored.
            StratusHeadboxData h = new StratusHeadboxData { Data = stratusData, PCTime = sampleTime,
                                                            PathThroughProcess = stratusData.header.IsTELLERA_CatchupFlag() ? StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView : StratusHeadboxData.DataPathThroughProcessEnum.Default };
            this._AddDataToQueue(h);
            // This holds the counter of the last sample in this packet, not the first. For
            // example, counter 1000 with 32 samples gives 1031.
            _latestSampleCounterReceived = (long)stratusData.header.sample_counter + (samplesCountNow -1);

            //update if we are receiving impedance
            if (stratusData.header.data_type == (byte)SelraLor.Packets.DataType.IMPEDANCE)
            {
                // This is compared against the next file counter in _AddDropEvent, to tell a
                // switch from impedance apart from a real drop.
                _latestImpedanceSampleCounterReceived = _latestSampleCounterReceived;
            }

            return stratusData.header.number_of_samples;
        }

        /// <summary>
        /// Merges queued packets into one storage packet. Merging stops at the first packet with a
        /// different path or a non-contiguous sample counter, and that packet stays queued for the
        /// next call.
        /// </summary>
        protected override IPacket _OnGenerateFENVEZAData()
        {
            StratusHeadboxData data = null;
            List<StratusHeadboxData> dataList = new List<StratusHeadboxData>();
            StratusHeadboxData.DataPathThroughProcessEnum pathThroughProcess = StratusHeadboxData.DataPathThroughProcessEnum.Default;

            if (this._headboxQueue.TryDequeue(out data))
            {
                dataList.Add(data);
                pathThroughProcess = data.PathThroughProcess;
                
                // This is the counter the next packet must start at to be merged. For example,
                // counter 1000 with 32 samples expects 1032.
                ulong nextitemSampleCounter = data.Data.header.sample_counter + (ulong)data.Data.header.number_of_samples;
                while (this._headboxQueue.TryPeek(out data))
                {
                    if (data.PathThroughProcess != pathThroughProcess)
                        break;

                    if (data.Data.header.sample_counter != nextitemSampleCounter)
                    {
                        _logger.Debug("Non-contiguous packet - SC: " + data.Data.header.sample_counter + " - expected: " + nextitemSampleCounter);
                        break;
                    }
                    nextitemSampleCounter = data.Data.header.sample_counter + (ulong)data.Data.header.number_of_samples;

                    dataList.Add(data);
                    // The packet is only dequeued after it has passed both checks. A rejected
                    // packet is left at the head of the queue.
                    this._headboxQueue.TryDequeue(out data);
                }
            }

            if (dataList == null || dataList.Count == 0)
                return null;
            
            StratusHeadboxData firstItem = dataList.First();
            long sampleCounterStart = (long)firstItem.Data.header.sample_counter;

            // This is a flag test. Any path that includes SkipFile bypasses the continuity check
            // against the file.
            if ((pathThroughProcess & StratusHeadboxData.DataPathThroughProcessEnum.SkipFile) == 0)
            {
                this._CheckSampleCounterContinuityToFile(sampleCounterStart, ref dataList);
            }

            int samplesNow = dataList.Sum(x => x.Data.header.number_of_samples);
            // Only packets whose path is exactly SkipLiveView are treated as catchup when handling
            // power loss.
            TimeAndDuration tadNow = this._CheckTimeAndHandlePowerloss(firstItem.PCTime, samplesNow, pathThroughProcess == StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView);

            StoragePacket storagePacket;
            if (pathThroughProcess == StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView)
            {
                storagePacket = new StoragePacketSkipLive();
            }
            else
            {
                storagePacket = new StoragePacket();
            }
            if (this._stratusDataHelper.AddStorageSerieInt(dataList, tadNow, storagePacket, true))
            {
                return storagePacket;
            }
            return null;
        }

        /// <summary>
        /// Handles power loss recovery for the first block only, while FENVEZA time is still unset.
        /// After that it falls through to _CheckTime.
        /// </summary>
        protected TimeAndDuration _CheckTimeAndHandlePowerloss(DateTime PCTime, int samplesNow, bool catchupPacket)
        {
            lock (_timeLock)
            {
                if (this.IsPowerLossRecovery)
                {
                    if (this._CurrentTime.Equals(DateTime.MinValue))
                    {
                        // The recovered start is aligned to a whole second.
                        PCTime = PCTime.RoundToSecond();
                        if (!catchupPacket)
                        {
                            // A live packet starts FENVEZA time at now.
                            this._start = PCTime;
                            _logger.Info("powerloss recovery(Now) - set _start value to: " + _start.ToString("yyyy-MM-dd HH:mm:ss,fff"));
                        }
                        else if ((_catchup_status & 0x80000000) != 0)
                        {
                            int secondsMissed = (int)(_catchup_status & 0x7FFFFFFF);
                            // Bit 31 of _catchup_status flags catchup in progress, and bits 30-0
                            // hold the missing seconds. For example, 0x8000003C means catchup with
                            // 60 s missing.
                            DateTime nextEndTime = PCTime.Subtract(TimeSpan.FromSeconds(secondsMissed));
                            this._start = (nextEndTime > PLRFileEndTime) ? nextEndTime : PLRFileEndTime;
                            _logger.Info($"powerloss recovery(catchup {secondsMissed}s) - set _start value to:" + " " + _start.ToString("yyyy-MM-dd HH:mm:ss,fff"));
                        }
                        else
                        {
                            // Catchup without the amplifier's flag falls back to the end of the
                            // interrupted file.
                            this._start = PLRFileEndTime;
                            _logger.Info("powerloss recovery(PLRFileEndTime) - set _start value to: " + _start.ToString("yyyy-MM-dd HH:mm:ss,fff"));
                        }

                        // Clearing _resetTime before reading _CurrentTime keeps the start just set
                        // from being overwritten by a reset.
                        this._resetTime = false;
                        TimeAndDuration tadPowerLoss = new TimeAndDuration();
                        tadPowerLoss.TimeStamp = this._CurrentTime;  //first time is now since _resettime = false
                        this._count += (ulong)samplesNow;
                        tadPowerLoss.Duration = this._CurrentTime - tadPowerLoss.TimeStamp;

                        return tadPowerLoss;
                    }
                }
            }
            return this._CheckTime(PCTime, samplesNow); //do the normal thing for the rest of the samples
        }

        /// <summary>
        /// Returns the timestamp and duration of the next samplesNow samples, and advances _count.
        /// Time is reset when _count is 0 or a reset was requested.
        /// </summary>
        protected override TimeAndDuration _CheckTime(DateTime PCTime, int samplesNow, bool ensureSegmentBreak = false)
        {
            lock (_timeLock)
            {
                bool powerLossStartSet = false;
                if (this.IsPowerLossRecovery)
                {
                    if (this._CurrentTime.Equals(DateTime.MinValue))
                    {
                        // This is reached when the first block did not go through
                        // _CheckTimeAndHandlePowerloss. The start then comes straight from the end
                        // of the interrupted file.
                        this._start = PLRFileEndTime;
                        _logger.Info($"Power loss recovery - set _start value to: " + _start.ToString("yyyy-MM-dd HH:mm:ss,fff"));

                        this._resetTime = false;
                        powerLossStartSet = true;
                    }
                }

                // The power loss start must not be replaced by a reset on the same call.
                if (!powerLossStartSet && (_count == 0  || this._resetTime))
                {
                    _logger.Info($"Reset time parameters. ensureSegmentBreak={ensureSegmentBreak}," +
                                 $" samplesNow={samplesNow} (_CurrentTime={this._CurrentTime.ToString("yyyy-MM-dd HH:mm:ss.fff")})");

                    //Calcualate new time - use current FENVEZA time for floor...
                    DateTime time;
                    if (ensureSegmentBreak)
                    {
                        // When a segment break is needed, the new start is at least one second
                        // after the current FENVEZA time, and rounded by RoundToSecond(true), so the
                        // new segment cannot touch the old one.
                        time = Toolbox.Utils.Tools.Max(this._CurrentTime + TimeSpan.FromSeconds(1), PCTime).RoundToSecond(true);
                    }
                    else
                    {
                        // Taking the later of FENVEZA time and PC time keeps FENVEZA time from ever going
                        // backwards on a reset.
                        time = Toolbox.Utils.Tools.Max(this._CurrentTime, PCTime).RoundToSecond();
                    }
                    _logger.Debug($"The gap in fenveza time is: " + (time - _CurrentTime).TotalMilliseconds + " ms");
                    
                    this._start = time;
                    this._count = 0;
                    this._resetTime = false;

                    _logger.Info("Resetting FENVEZA time to: " + _start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " (current PCTime is: " + PCTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }

                TimeAndDuration tad = new TimeAndDuration();
                tad.TimeStamp = this._CurrentTime;  //first time is now since _resettime = false
                // Adding the samples advances _CurrentTime, so Duration is the length of this
                // block.
                this._count += (ulong)samplesNow;
                tad.Duration = this._CurrentTime - tad.TimeStamp;

                return tad;
            }
        }

        protected override void _AddDropEvent(long sample_counter_start, long length)
        {
            // While the impedance counter has reached the next counter expected on file, the gap
            // comes from the change of mode. In that case no drop event is added.
            var impCounter = this._latestImpedanceSampleCounterReceived;
            var fenvezaCounter = this._nextSampleCounterToFileInOnGenerateFENVEZAData;
            // If the impedance counter is null, this comparison is false and the drop event is
            // added.
            if (impCounter >= fenvezaCounter)
            {
                _logger.Info("Switching from Impedance, do not add drop event");
                return;
            }
            base._AddDropEvent(sample_counter_start, length);
        }

        protected override void _ProcessAmplifierStatus(SelraLor.Packets.StratusPacket data)
        {
            SelraLor.Packets.AmplifierStatus status = (SelraLor.Packets.AmplifierStatus)data.GetPayload();
            if (status.ethernet_ip != null)
            {
                uint prevState = this._catchup_status;
                // The TELLERA unit reports its catchup state in the first four bytes of the
                // ethernet_ip field.
                this._catchup_status = BitConverter.ToUInt32(status.ethernet_ip, 0);
                // The log entry is only written on the transition into catchup, not on every
                // status packet.
                if ((prevState & 0x80000000) == 0 && (this._catchup_status & 0x80000000) != 0)
                    _logger.Info($"Catchup initiated - Seconds for catchup={(this._catchup_status & 0x7FFFFFFF)}");
            }
            base._ProcessAmplifierStatus(data);
        }

        protected override void _OnGetAmplifierStatus(ralvaTra.Signum.Data.AmplifierStatus statusToReturn)
        {
            statusToReturn.CatchupInProgress = (this._catchup_status & 0x80000000) != 0;
            statusToReturn.SecMissingInCatchup = statusToReturn.CatchupInProgress ? (int)(this._catchup_status & 0x7FFFFFFF) : 0;
            base._OnGetAmplifierStatus(statusToReturn);
        }

        protected override OperationFlags _SoftwareToAmpOperationFlags(ralvaTra.Signum.Data.RecordingCommand recordingCommand)
        {
            OperationFlags operation = base._SoftwareToAmpOperationFlags(recordingCommand);
            if (recordingCommand.Record)
            {
                // Catchup on the unit is only enabled for commands that record.
                operation |= OperationFlags.TELLERA_ENABLE_CATCHUP;
            }
            return operation;
        }

        public override void SetInfo(IInfoBase info)
        {
            //Process Command from MainWindow saying that the user wants to abort the current catchup
            if (info.InfoType == InfoTypes.CatchupCommandInfo && (info as CatchupCommandInfo).AbortCatchup)
            {
                _logger.Info("Processing Catchup Abort command from user.");
                ParameterInfoRequest payload;
                payload = new ParameterInfoRequest();
                payload.SetParameterType(ParameterType.TELLERA_CATCHUP_ABORT);
                StratusPacket ackData = this._SendPacket<ParameterInfoRequest>(_stratusConnection, payload);
                // Only a reply of this packet type is read as a ParameterInfo. Any other reply, or
                // no reply, is just logged.
                if (ackData != null && ackData.GetPacketType() == (ushort)StratusPacketTypes.ParameterInfo)
                {
                    ParameterInfo pi = (ParameterInfo)ackData.GetPayload();
                    ParameterType pType = (ParameterType)pi.parameterType;
                    string value = pi.GetStringValue();
                    _logger.Info(string.Format("Response to abort catchup {0} {1}", pType, value));
                }
                else
                {
                    _logger.Warn("Got no response to Abort Catchup request.");
                }
            }
            //ensure called after handling custom commands as this will fwd command to the virtual amp for some commands
            base.SetInfo(info);
        }

        #endregion

        #region Stratus Communication

        protected override void _SendOSTimeIfAppropriate(SelraLor.IStratusConnection connection)
        {
            // TELLERA always receives the OS time, without the base class's conditions.
            _SendOSTime(connection);
        }
        #endregion

        #region Impedance

        protected override void _ConfigureImpedanceCalculators(RecordingMode recordingMode)
        {
            // Impedance calculators are only configured for impedance-only recording.
            if (recordingMode == RecordingMode.IMPEDANCE) // check impedance only
            {
                this._stratusDataHelper.ConfigureImpedanceCalculators(this._NotchFrequency);
            }
        }
        #endregion

        #region Other
        protected override void _SendEndOfRecording()
        {
            base._SendEndOfRecording();
            //To avoid unnecessary files polling for existing at the next recording
            _DeleteTELLERAFiles();
        }
        /// <summary>
        /// Removes the TELLERA state files from the common application data folder. Missing files are
        /// skipped. An error is logged and stops the remaining deletes, but it is never thrown.
        /// </summary>
        private void _DeleteTELLERAFiles()
        {
            try
            {
                string [] TELLERAFiles = {
                  "TELLERA_SerialNumbers.bin",
                  "TELLERA_ExamID.bin",
                  "TELLERA_SampleCountOffset.bin",
                };

                foreach (string name in TELLERAFiles)
                {
                    string testPath = Path.Combine(CommonPaths.CommonAppDataClient, name);
                    if (File.Exists(testPath))
                    {
                        _logger.Info("Deleting " + name);
                        File.Delete(testPath);
                    }
                }
            }
            catch (Exception errCode)
            {
                _logger.Error(errCode);
            }
        }

        #endregion
    }
}
