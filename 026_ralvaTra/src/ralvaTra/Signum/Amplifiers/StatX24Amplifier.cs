/*
 * Adapts the Stratus interface amplifier to the StatX24 device. Incoming headbox packets are
 * dropped unless their sample counter rises. Counter gaps in data about to be filed are bridged
 * with a flatline or turned into a segment break. Status counters are masked to 27 bits, recording
 * commands map to normal, ambulatory or impedance mode, and module, SD card and storage faults are
 * reported to clients. _lastSampleCounterFromAmplifier is shared between _OnHeadboxData and
 * StopAll: StopAll zeroes it, so the next stream is accepted from any counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using SybeTix;
using SelraLor;
using SelraLor.Tools;
using SelraLor.Packets;
using static SelraLor.Packets.StratusPacket;
using ralvaTra.Patient.Extensions;


namespace ralvaTra.Signum.Amplifiers
{
    class StatX24Amplifier : StratusInterfaceAmplifier
    {
        #region Implementation

        /// <summary>
        /// Highest headbox sample counter accepted so far; zero means nothing has been accepted
        /// yet, and then any counter passes.
        /// </summary>
        protected long _lastSampleCounterFromAmplifier = 0;
        /// <summary>
        /// Number of consecutive rejected headbox packets; each accepted packet resets it to zero.
        /// </summary>
        int _oldDataCount = 0;

        public StatX24Amplifier() : base()
        {
       
            _ampBehaviour = StratusAmpBehaviour.StopAll_SendEndOfRecording | StratusAmpBehaviour.DoNotSetDefaultGainAfterDCFilterForInputs;
        }


        #region confirmed needed to be overrided
        /// <summary>
        /// Checks that the first counter of a batch about to be filed continues from the last filed
        /// batch. A zero expected counter means there is no previous batch, so no gap check runs.
        /// Example at 250 Hz with 1000 expected and 1200 received: the gap is 200 samples, or 0.8
        /// s, which is under 0.95 s, so it is flatline-filled. A gap of 300 samples (1.2 s) calls
        /// ResetTime instead, giving a segment break.
        /// </summary>
        protected override void _SampleContinuityCheckIfAppropriate(long sampleCounterFirst, ref List<StratusHeadboxData> list)
        {
            // A counter earlier than expected is only logged; the batch is still filed unchanged.
            if (sampleCounterFirst < _nextSampleCounterToFileInOnGenerateFENVEZAData)
            {
                string message = "Older data going to file than was last written. This should never happen. Expected to receive sample: " 
                                     + _nextSampleCounterToFileInOnGenerateFENVEZAData.ToString() + "but received sample: " + sampleCounterFirst.ToString();
                _logger.Error(message);
            }
            else if ((sampleCounterFirst != _nextSampleCounterToFileInOnGenerateFENVEZAData) && (_nextSampleCounterToFileInOnGenerateFENVEZAData != 0))
            {
                _logger.Info("Gap into file: [_latestCounterToFileInOnGenerateFENVEZAData, sampleCounterFirst-1]"
                    + "  = [" + _nextSampleCounterToFileInOnGenerateFENVEZAData.ToString() + ", " + (sampleCounterFirst - 1).ToString() + "]");
                var samplesInGap = sampleCounterFirst - _nextSampleCounterToFileInOnGenerateFENVEZAData;
                double segmentBreakDurationThreshold_Seconds = 0.95;
                double secondsInGap = samplesInGap / (double) _amplifierSetup.CommonSamplingRate;
                if (segmentBreakDurationThreshold_Seconds < secondsInGap)
                {
                    _logger.Info("Segment break created due to counter gap");
                    ResetTime();
                }
                else
                {
                    _logger.Info("Flatline used to fill gap");
                    // The fill covers samplesInGap samples starting at the expected counter, built
                    // from the last filed list. The new batch is appended after the fill, so the
                    // combined list starts at the expected counter.
                    var filledList = _stratusDataHelper.FlatlineFill(_nextSampleCounterToFileInOnGenerateFENVEZAData, _latestList, samplesInGap);
                    filledList.AddRange(list);
                    list = filledList;
                }
            }
            // The next expected counter is the first packet's counter plus this total. For
            // example, a first counter of 1000 and two packets of 32 samples give 1064. After a
            // flatline fill, list[0] is the fill's first packet.
            var headboxSampleCount = list.Sum(x => x.Data.header.number_of_samples);
            if (_recordingCommand.RecordToPC)
            {
                _nextSampleCounterToFileInOnGenerateFENVEZAData = (long) list[0].Data.header.sample_counter + headboxSampleCount;
                _latestList  = list;
            }
            else
            {
                // When not recording to the PC the expectation is cleared, so the next batch skips
                // the gap check.
                _nextSampleCounterToFileInOnGenerateFENVEZAData = 0;
            }
        }

        /// <summary>
        /// Always sends the OS time; this override checks no condition.
        /// </summary>
        protected override void _SendOSTimeIfAppropriate(IStratusConnection connection)
        {
            _SendOSTime(connection);
        }

        protected override void _SendStopIfNeededToChangeReordingMode()
        {
            // No need to do anything, since the StatX24 support
            // recording mode change while streaming
        }

        /// <summary>
        /// After a NACK to a recording command, exam info is resent only when an exam id is
        /// available; otherwise nothing is sent.
        /// </summary>
        protected override void _SendExamInfoOnNackFromRecordingCommand()
        {
            bool missingExamInfo = _examInfo?.ExamId == null;
            if(missingExamInfo == false)
            {
                _SendExamInfo(_stratusConnection, _examInfo.ExamId);
            }
        }

        protected override void _SendExamInfoIfRecordingStartingAndHasNotBeenSent(OperationFlags flags, RecordingMode mode)
        {
            // The exam id is copied under the read lock so that the send below uses a stable value
            // outside the lock.
            Guid examInfoId = Guid.Empty;
            _examInfoLock.EnterReadLock();
            bool haveExamInfo;
            try
            {
                haveExamInfo = (_examInfo?.ExamId != null);
                if (haveExamInfo)
                    examInfoId = _examInfo.ExamId;
            }
            finally { _examInfoLock.ExitReadLock(); }

            // Exam info is sent only in ambulatory mode. In every other mode the same warning is
            // logged, including when an id exists.
            if (haveExamInfo && (mode == RecordingMode.ambulatory))
            {
                _SendExamInfo(_stratusConnection, examInfoId);
            }
            else
            {
                _logger.Warn("_SendRecordingCommandToAmplifier StatX24 (recMode: " + mode.ToString() + ") - ExamId missing");
            }
        }

        protected override ulong _GetCounterFromStatus(SelraLor.Packets.AmplifierStatus status)
        {
            // Keeps the low 27 bits. For example, 134217728 + 5 yields 5, so the counter wraps to
            // zero after its maximum.
            return status.sample_counter & 134217727; //2^27-1;
        }

        #endregion


        #region HandleAmplifierStatusError
        /// <summary>
        /// Each of these fault handlers sends an active issue packet identified by its own key
        /// string through the base class.
        /// </summary>
        protected override void _HandleInvalidModuleConnected()
        {
            var issuePacket = new IssuePacket(new IssuePacketHeader(IssueStatus.Active, "InvalidStatX24ModuleConnected", ""));
            base._SendIssuePacket(issuePacket);
        }

        protected override void _HandleNoModuleConnected()
        {
            var issuePacket = new IssuePacket(new IssuePacketHeader(IssueStatus.Active, "NoStatX24ModuleConnected", ""));
            base._SendIssuePacket(issuePacket);
        }

        protected override void _HandleSDCardFailure()
        {
            var issuePacket = new IssuePacket(new IssuePacketHeader(IssueStatus.Active, "SDCardFailed", ""));
            base._SendIssuePacket(issuePacket);
        }

        /// <summary>
        /// Zeroes the remaining storage and queues a status packet so that clients see the full
        /// storage, then returns true to the caller.
        /// </summary>
        protected override bool _HandleStorageFullEvent()
        {
            _logger.Warn("Ending recording becacuse storage is full on amplifier");
            _amplifierStatus.InternalStorageRemainingMB = 0;
            _packetQueue.Enqueue(new AmplifierStatusPacket(_amplifierStatus));
            return true;
        }
        #endregion


        /// <summary>
        /// The last accepted counter is cleared before stopping, so after a restart the first
        /// headbox packet is accepted whatever its counter.
        /// </summary>
        public override void StopAll(bool continueAmbulatoryRecording = false)
        {
            _lastSampleCounterFromAmplifier = 0;
            base.StopAll(continueAmbulatoryRecording);
        }

        /// <summary>
        /// The result is ambulatory exactly when the new command is in ambulatory mode and records.
        /// Impedance mode overrides that, and every other case is normal.
        /// </summary>
        protected override RecordingMode _SoftwareToAmpRecordingMode(ralvaTra.Signum.Data.RecordingCommand recordingCommand)
        {
            // StatX24 does not support Holter
            RecordingMode recMode = RecordingMode.normal;
            if ((!_recordingCommand.Record || recordingCommand.Record))
            {
                if ((recordingCommand.AmplifierMode == AmplifierModes.Ambulatory) && recordingCommand.Record)
                {
                    recMode = RecordingMode.ambulatory;
                }
            }
            if (recordingCommand.AmplifierMode == AmplifierModes.Impedance)
            {
                recMode = RecordingMode.impedance;
            }
            return recMode;
        }


        /// <summary>
        /// A packet is queued only if its counter is higher than the last accepted one, or if
        /// nothing has been accepted yet. Equal or lower counters are logged and dropped.
        /// </summary>
        protected override void _OnHeadboxData(StratusHeadboxData data)
        {
            if((_lastSampleCounterFromAmplifier == 0) ||
                (_lastSampleCounterFromAmplifier < (long)data.Data.header.sample_counter))
            {
                _headboxQueue.Enqueue(data);
                _lastSampleCounterFromAmplifier = (long)data.Data.header.sample_counter;
                _oldDataCount = 0;
            }
            else
            {
                _logger.Error(string.Format("Older data coming from amplifier, sample counter: {0}, expected to receive {1}", (long) data.Data.header.sample_counter, _lastSampleCounterFromAmplifier + 1));
                // The post-increment compares before counting, so the reset happens on the 1002nd
                // consecutive rejection. After that, the next packet is accepted whatever its
                // counter.
                if(1000 < _oldDataCount++)
                {
                    // Rejected older data more than 1000 times in a row
                    // Start accepting data again
                    _lastSampleCounterFromAmplifier = 0;
                }
            }
        }
        #endregion
    }  // End  class StatX24Amplifier        
}
