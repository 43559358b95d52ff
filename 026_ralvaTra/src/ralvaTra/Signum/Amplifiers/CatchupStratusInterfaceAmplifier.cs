/*
 * Extends a Stratus amplifier interface with catch-up: when the live sample counter jumps, the
 * missing samples are fetched from the amplifier over a second connection. While that happens,
 * live packets are shown at once but held back from the file. _ProcessData handles each live
 * packet, detects gaps, and starts _CatchupTask on a background task through the
 * _onlyToScreenAndBuffer flag. It routes each packet either to the headbox queue or to both the
 * wait queue and the skip-file queue. The catch-up task pulls segment info, requests chunks,
 * enqueues the recovered packets, then drains the wait queue so the file stays in sample order.
 * _OnGenerateFENVEZAData turns the queues into storage packets, and the flags are cleared when the
 * task ends, on StopAll or on a user abort.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.Utils;
using SelraLor;
using SelraLor.Packets;
using System.IO;
using DataType = SelraLor.Packets.DataType;
using AmplifierStatus = ralvaTra.Signum.Data.AmplifierStatus;

namespace ralvaTra.Signum.Amplifiers {
    using Data = SelraLor.Packets.Data;
    internal class CatchupStratusInterfaceAmplifier : StratusInterfaceAmplifier {
        public CatchupStratusInterfaceAmplifier() : base() {
            // Sets the stop behaviour used by the base class, and loads the catch-up settings
            // before any packet is handled. Those settings (enable flag, buffer limits, chunk
            // size, event creation) are read throughout the catch-up path.
            _ampBehaviour = StratusAmpBehaviour.StopAll_SendEndOfRecording;
            _settings.LoadSettings();
        }

        protected static ILog _logger = LogManager.GetLogger(typeof(CatchupStratusInterfaceAmplifier));

        /// <summary>
        /// Catch-up counts as in progress from the moment _ProcessData swaps the flag from 0 to 1
        /// until the background task, StopAll or abort resets it.
        /// </summary>
        protected override bool _IsCatchupInProgress => (_onlyToScreenAndBuffer==1);

        /// <summary>
        /// Amplifier-reported missing ranges are stored here so that _ProcessData can skip a
        /// catch-up for a gap the amplifier has already declared as lost.
        /// </summary>
        protected override void _ProcessMissingDataPacket(StratusPacket data) {
            MissingData missingData = (MissingData)data.GetPayload();
            _missingDataCollection.AddItem(missingData);
        }

        /// <summary>
        /// Runs for every live data packet. It checks the sample counter against the last one seen,
        /// possibly starts a catch-up or records a new gap, then queues the packet. It returns the
        /// packet's sample count.
        /// </summary>
        protected override int _ProcessData(StratusPacket data) {
            Data packet = (Data)data.GetPayload();
            DataType dataType = (DataType)packet.header.data_type;
            // Impedance packets never wait for catch-up; they are queued directly further down
            // even while a catch-up is running.
            bool isImpedanceData = (dataType == DataType.IMPEDANCE_RESPONSE || dataType == DataType.IMPEDANCE_TRENDING);

            long curPkt_SampleCounter = (long)packet.header.sample_counter;
            short curPktNumberOfSamples = packet.header.number_of_samples;
            // Every packet is registered with its data type so that later gap and drop checks can
            // tell whether a sample counter lies inside an impedance period.
            _impedanceSegments.Add(_amplifierSetup.CommonSamplingRate.Numerator, dataType, (ulong)curPkt_SampleCounter, curPktNumberOfSamples);

            if (_expectedSampleCounter != curPkt_SampleCounter) {
                _logger.Debug("_ProcessData - Sample drop detected - Expected SC: " + _expectedSampleCounter + ", got=> SC:" + curPkt_SampleCounter + " - Num:" + curPktNumberOfSamples);
            }

            // The expected next counter is the first sample after this packet, e.g. a packet at
            // 1000 with 50 samples makes 1050 expected. A mismatch is only logged here; gap
            // handling uses _latestSampleCounterReceived instead.
            _expectedSampleCounter = curPkt_SampleCounter + curPktNumberOfSamples;

            if (_testThrowingAwayDataPackages) {
                if (curPkt_SampleCounter > 5000 &&
                    curPkt_SampleCounter % 2500 >= 0 && curPkt_SampleCounter % 2000 < 150) {
                    return 0;
                }
            }

            // _latestSampleCounterReceived holds the last sample of the previous packet, so a
            // contiguous packet gives exactly 1: previous packet 1000+50 samples gives 1049, next
            // packet at 1050 gives 1. Before the first packet it is null and counts as 0.
            long counterChangeSinceLastSample = curPkt_SampleCounter - (_latestSampleCounterReceived ?? 0);
            // A packet that does not move the counter forward is rejected by throwing, except for
            // counter 0. For example, latest 1049 and a packet at 1049 gives 0 and throws.
            if (counterChangeSinceLastSample <= 0 && curPkt_SampleCounter != 0) {
                _logger.Error("Should never process older samples than the one with _LatestSampleCounterReceived\n" +
                              "counterChangeSinceLastSample: " + counterChangeSinceLastSample + ", currentSampleCount: " +
                              curPkt_SampleCounter + ", _LatestSampleCounterReceived: " + _latestSampleCounterReceived);
                throw new Exception("Should never process older samples than the one with _LatestSampleCounterReceived");
            }

            // Any difference above 1 means samples are missing. With latest 1049 and a packet at
            // 1100 the change is 51, so 1050..1099 are absent.
            bool wasSampleMissing = (counterChangeSinceLastSample > 1);
            // Only checked once a previous counter exists. On the very first packet there is
            // nothing to compare against, and the catch-up below starts because HasValue is false.
            if (wasSampleMissing && _latestSampleCounterReceived.HasValue) {
                // A gap that lands inside an impedance segment is not caught up.
                if (_impedanceSegments.IsFound((ulong) curPkt_SampleCounter)) {
                    _logger.Debug("Detected drop is inside an Impedance segment - skipping catchup");
                    wasSampleMissing = false;
                }

                if (curPkt_SampleCounter > (_latestSampleCounterReceived ?? 0)) {
                    // The gap starts one past the last received sample. With latest 1049 and
                    // current 1100, start is 1050 and len is 50, covering 1050..1099.
                    ulong start = (ulong) (_latestSampleCounterReceived ?? 0) + 1;
                    ulong len = (ulong)curPkt_SampleCounter - start;
                    if (_missingDataCollection.IsMissing(start, len)) {
                        _logger.Debug("Dropped sample(s) has already been reported as dropped by the amplifier, skipping catchup");
                        wasSampleMissing = false;
                    }

                    // Missing-data reports older than the gap start are dropped so the collection
                    // only holds ranges that can still match a later gap.
                    _missingDataCollection.RemoveAllLessThan(start);
                }
            }

            if (_settings.CatchupEnabled) {
                // A catch-up is considered on a detected gap or on the first packet ever, when the
                // last counter is still unknown. With catch-up disabled, packets are just queued
                // normally.
                if (wasSampleMissing || !_latestSampleCounterReceived.HasValue) {
                    _logger.Debug("[latest SC:" + _latestSampleCounterReceived + ", current SC:" + curPkt_SampleCounter +
                                  "] possible gap in sample counter from amp");
                    // Exchange returns the old value, so only the call that changes the flag from
                    // 0 to 1 launches a task. Gaps found while a catch-up runs go to the gap list
                    // in the else branch instead.
                    if (Interlocked.Exchange(ref _onlyToScreenAndBuffer, 1) == 0) {
                        // The last counter is copied before the task starts, because this method
                        // overwrites _latestSampleCounterReceived after queuing the packet.
                        long? latest_SC_received = _latestSampleCounterReceived;
                        Task.Run(() => {
                            try {
                                _CatchupTask(latest_SC_received, curPkt_SampleCounter);
                            } catch (Exception ex) {
                                _logger.Error("Uncaught exception in _CatchupTask", ex);
                            }

                            // The final drain and the flag reset run under the same lock that
                            // _ProcessData takes when it chooses a queue. Because of that, no live
                            // packet can enter the wait queue after the drain and before the flag
                            // is cleared.
                            lock (_catchupWaitBufferLock) {
                            try {
                                _EmptyCatchupWaitBuff();
                            } catch (Exception ex) {
                                _logger.Error("Uncaught exception in _EmptyCatchupWaitBuffer", ex);
                            }

                            _logger.Debug("Catchup finished. Clear _OnlyToScreenAndBuffer and _EmptyingCatchupWaitBuffer flags.");
                            // Clearing the flag here routes the following live packets straight to
                            // the headbox queue again.
                            Interlocked.Exchange(ref _onlyToScreenAndBuffer, 0);
                            Interlocked.Exchange(ref _emptyingCatchupWaitBuffer, 0);
                            }
                        });
                    } else {
                        // The gap is computed the same way as above, e.g. latest 1049 and current
                        // 1100 gives start 1050 and length 50. The running catch-up task picks it
                        // up through _gapsInCatchupList.
                        long startOfGap = _latestSampleCounterReceived.Value + 1;
                        long gapLength = curPkt_SampleCounter - startOfGap;
                        _logger.Debug("Adding gap starting at " + startOfGap + " of length " + gapLength);
                        if (gapLength > 0) {
                            _gapsInCatchupList.AddGap(startOfGap, gapLength);
                        } else {
                            _logger.Error("Can't add segment to Catchup queue that has zero or negative length.");
                        }
                    }
                }
            }

            // While the catch-up task empties the wait queue, new live packets must not be queued
            // ahead of the older buffered ones. This thread therefore polls every 50 ms until the
            // flag drops.
            bool waitedForCatchupBuffer = _emptyingCatchupWaitBuffer == 1;
            if (waitedForCatchupBuffer) {
                _logger.Debug("Wait while catchup buffer is emptied.");
            }

            while (_emptyingCatchupWaitBuffer == 1) {
                Thread.Sleep(50);
            }

            if (waitedForCatchupBuffer) {
                _logger.Debug("Catchup buffer is empty.");
            }

            // Live packets are stamped with the PC time at arrival; recovered packets get their
            // time from segment info instead.
            StratusHeadboxData d = new StratusHeadboxData {
                Data = packet,
                PCTime = TimeTools.Now
            };

            lock (_catchupWaitBufferLock) {
                // Packets go straight to the headbox queue when no catch-up runs, or when they are
                // impedance data.
                if (_onlyToScreenAndBuffer == 0 || isImpedanceData) {
                    _AddDataToQueue(d);
                } else {
                    // During catch-up the packet goes into two queues. The skip-file queue makes
                    // it visible now without writing it to file. The wait queue holds it so it
                    // reaches the file later, after the recovered samples before it.
                    d.PathThroughProcess = StratusHeadboxData.DataPathThroughProcessEnum.SkipFile;
                    _waitingForCatchupQueue.Enqueue(d);
                    _skipFileQueue.Enqueue(d);
                }
            }


            // Stores the last sample of this packet, e.g. counter 1000 with 50 samples stores
            // 1049, which the next call compares against.
            _latestSampleCounterReceived = curPkt_SampleCounter + (curPktNumberOfSamples - 1);

            return packet.header.number_of_samples;
        }

        /// <summary>
        /// Moves everything still in the wait queue into the headbox queue, marked to skip live
        /// view because those packets were already shown. An empty queue returns without setting
        /// the emptying flag.
        /// </summary>
        private void _EmptyCatchupWaitBuff() {
            _logger.Debug("_EmptyCatchupWaitBuff starts.");

            StratusHeadboxData data;

            _waitingForCatchupQueue.TryPeek(out data);
            if (data == null) {
                return;
            }
            ulong fromSampleCounter = data.Data.header.sample_counter;
            ulong toSampleCounter = 0;

            // Set only after a packet is known to be present, so _ProcessData waits only while
            // there is real work to drain.
            Interlocked.Exchange(ref _emptyingCatchupWaitBuffer, 1);
            while (_waitingForCatchupQueue.TryDequeue(out data)) {
                data.PathThroughProcess = StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView;
                _AddDataToQueue(data);
                toSampleCounter = data.Data.header.sample_counter;
            }

            _logger.Debug("_EmptyCatchupWaitBuff finished. From catchup wait buffer to headbox queue [" + fromSampleCounter + ", " + toSampleCounter + "]");
        }

        /// <summary>
        /// Runs on a background task. It checks that a catch-up makes sense, establishes the last
        /// sample already held, then loops: fetch segment info, request the missing segments, and
        /// drain the wait queue up to the next open gap. It repeats while gaps remain and the
        /// buffer limits and abort flag allow.
        /// </summary>
        private void _CatchupTask(long? latest_SC_received, long nextPkt_SampleCounter) {
            _logger.Info("Catchup task starting. latest_SC_received: " + latest_SC_received + ", nextPkt_SampleCounter: " + nextPkt_SampleCounter);

            // Has not received status after connection was established
            for (int ampIsPauseCounter = 0; !_hasReceivedAmpStatus && ampIsPauseCounter < 20; ampIsPauseCounter++) {
                // Waits at most 20 × 50 ms = 1 s for a first status, because _IsInRecordingMode
                // reads that status.
                _logger.Debug("Has not received amplifier status after connection was established");
                System.Threading.Thread.Sleep(50);
            }

            _logger.Debug("Before check is in recording mode");
            string ampStatusStr;
            if (!_IsInRecordingMode(out ampStatusStr)) {
                _logger.Debug("Do not perform catchup because we are not recording. Mode: " + ampStatusStr);
                return;
            }


            _logger.Debug("Before checking if we in the beginning of the file");
            // No catch-up during the first five seconds of samples; at 256 Hz the threshold is 5 ×
            // 256 = 1280, so a next packet at counter 1000 returns here.
            if (nextPkt_SampleCounter < (5 * _stratusDataHelper.SamplingRate)) {
                _logger.Debug("Do not perform catchup when the recording is just starting");
                return;
            }

            _logger.Debug("Before checking reading the last sample from file");
            // Without a known last counter, or if segment info has no counter from the file yet,
            // the value is read from the recorded file in the exam work area. That file value
            // replaces the last counter only when the last counter was null.
            if (latest_SC_received == null || !_latestSegmInfo.HasLatestSampleCounterFromFile()) {
                _logger.Debug("Attempts to read last received count from file");

                string recordedFile = _GetExamWorkarea();

                if (recordedFile == null ||
                    !_latestSegmInfo.ReadLatestSampleCounterFromFile(recordedFile, out long? lastReceivedCount)) {
                    _logger.Debug("Do not perform catchup because unable to read latest sample counter from file");
                    return;
                } else if (latest_SC_received == null) {
                    latest_SC_received = lastReceivedCount;
                }
            } else {
                _logger.Debug("lastReceivedCount = " + latest_SC_received);
            }

            // This counter tracks the last sample placed in order during catch-up, and is advanced
            // by each accepted recovered packet.
            _latestReceivedCatchupSampleCounter = latest_SC_received.Value;

            int countGapsInCatchupQueue = 0;

            try {
                do {
                    // Gives the counter up to which recovered samples are wanted in this round,
                    // either the sample after the first recorded gap or nextPkt_SampleCounter, and
                    // reports how many gaps are queued.
                    long sampleAfterGapWeAreFilling = _gapsInCatchupList.GetSampleCounterAfterFirstGap(nextPkt_SampleCounter, out countGapsInCatchupQueue);

                    //Request what the amplifier has buffered that has not been written to file yet (including the sample 
                    //between _LatestReceivedCatchupSampleCounter and nextPkt_SampleCounter)
                    if (_GetCurrentSegInfoFromAmp(_latestReceivedCatchupSampleCounter, nextPkt_SampleCounter)) {
                        //Ask for and receive the missing segments from the amp and enter them in the catchup wait buffer
                        _RequestAndReceiveMissingSegments(sampleAfterGapWeAreFilling);

                        // Buffered live packets may be released up to one sample before the next
                        // unfilled gap. Releasing packets past that point would write them ahead
                        // of samples not yet recovered.
                        long emptyBufferUntil = _gapsInCatchupList.GetFirstGapSampleCounterOrMax() - 1;

                        _logger.Debug("emptyBufferUntil: " + emptyBufferUntil);

                        _waitingForCatchupQueue.TryPeek(out var dataForLogging);
                        ulong fromSampleCounterForLogging = 0;
                        if (dataForLogging != null) {
                            fromSampleCounterForLogging = dataForLogging.Data.header.sample_counter;
                        }

                        //Empty the waiting-catchup-wait buffer until "emptyBufferUntil" sample counter
                        long toSampleCounterForLogging = 0;
                        while (_waitingForCatchupQueue.TryDequeue(out dataForLogging)) {
                            dataForLogging.PathThroughProcess = StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView;
                            _AddDataToQueue(dataForLogging);
                            // Marks the end as the first sample after the packet, e.g. counter
                            // 2000 with 50 samples gives 2050.
                            toSampleCounterForLogging = (long)dataForLogging.Data.header.sample_counter + dataForLogging.Data.header.number_of_samples;
                            _logger.Debug("from _WaitingForCatchupQueue, sample counter = " + dataForLogging.Data.header.sample_counter);

                            // Once a released packet reaches the limit, the catch-up counter is
                            // set to the limit so the next round starts requesting right after it.
                            // Later packets stay in the wait queue.
                            if (toSampleCounterForLogging >= emptyBufferUntil) {
                                _latestReceivedCatchupSampleCounter = emptyBufferUntil;
                                break;
                            }
                        }
                        _logger.Debug("From wait buffer to headbox queue [" + fromSampleCounterForLogging + ", " + toSampleCounterForLogging + "]");

                        // The gap count is re-read because _ProcessData may add gaps while this
                        // round runs; the loop ends when it reaches 0 or catch-up must stop.
                        countGapsInCatchupQueue = _gapsInCatchupList.GetGapCount();
                        _logger.Debug("countGapsInCatchupQueue: " + countGapsInCatchupQueue);
                    }
                } while (countGapsInCatchupQueue > 0 && _IsKeepGoingWithCatchup());
            } catch (Exception ex) {
                _logger.Error("Catchup failed", ex);
            }

            // The abort flag is reset so a later catch-up can run even after a user abort or
            // StopAll ended this one.
            _userAbortedCatchup = false;
            _logger.Info("Catchup task ends.");
        }

        /// <summary>
        /// Asks the amplifier which data segments it holds around the two counters, and stores the
        /// answer in _latestSegmInfo for missing-segment lookup and time stamps. It returns false
        /// when no usable answer arrives.
        /// </summary>
        private bool _GetCurrentSegInfoFromAmp(long currentSampleCount, long nextPkt_SampleCounter) {
            _logger.Debug("Request segment info from amplifier that includes currentSampleCount (" + currentSampleCount + ") and nextPkt_SampleCounter (" + nextPkt_SampleCounter+ ")");
            DataSegmentRequest req = CatchupHelper.MakeDataSegmentRequest(currentSampleCount, nextPkt_SampleCounter);

            StratusPacket resp;

            int retries = 0;
            DataSegmentInfo segInfo;
            long lastSampleCounterInSegInfo;
            while (true) {
                resp = _SendPacket<DataSegmentRequest>(_stratusConnection, req, 1000);

                // A null response is retried up to five times, sleeping 1.5 s each. The sixth
                // null, or a bad-packet response, makes the method return false.
                if(resp == null && retries< 5 ) {
                    _logger.Debug("Retry number: " + retries + " while attempting to obtain data segment info");
                    retries++;
                    System.Threading.Thread.Sleep(1500);
                } else
                {
                    if(resp == null || resp.GetPacketType() == PacketType.BAD_PACKET_RESPONSE) {
                        return false;
                    }

                    segInfo = (DataSegmentInfo)resp.GetPayload();
                    // Segments are sorted by start so that Last() is the segment reaching
                    // furthest.
                    segInfo.segments.Sort((x, y) => x.sample_counter.CompareTo(y.sample_counter));
                    // Gives the first sample after the newest segment, e.g. start 2000 with length
                    // 500 gives 2500.
                    lastSampleCounterInSegInfo = (long)(segInfo.segments.Last().sample_counter + segInfo.segments.Last().segment_length);
                    retries++;
                    // Repeats every 500 ms until the amplifier's data reaches currentSampleCount,
                    // e.g. 2500 ≥ 2400 stops. It also stops after more than 10 tries in total,
                    // counting the null retries, and then uses the last answer.
                    if (retries > 10 || lastSampleCounterInSegInfo >= currentSampleCount) {
                        break;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }

            _logger.Debug("Seg info requested " + retries + " times until it contained the currently received sample\n" +
                          "DataSegmentInfo received: " + segInfo.ToString());

            _latestSegmInfo.SetSegmentInfoFromAmp(segInfo, _stratusDataHelper.SamplingRate);
            return true;
        }

        /// <summary>
        /// Checked between chunks and between rounds. Catch-up stops when the wait buffer is too
        /// long or too big, or after StopAll or a user abort.
        /// </summary>
        private bool _IsKeepGoingWithCatchup() {
            if (!_IsWaitingForCatchupDataBufferSizeOK()) {
                return false;
            } else if (_userAbortedCatchup) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if the time and size of packets that are in the buffer but hasn't been
        /// written to file due to catchup is valid - if too big, catcup will halt until space
        /// is freed up
        /// </summary>
        /// <returns>true if buffer size is ok</returns>
        private bool _IsWaitingForCatchupDataBufferSizeOK() {
            // Each queued item is one packet, so the samples of all queued packets are summed
            // before comparing against the sample limit.
            int countPackets = _waitingForCatchupQueue.Count();
            // Each queued item is one packet, so summing header sample counts gives the buffered
            // length in samples.
            int countSamples = _waitingForCatchupQueue.Sum(x => (int)x.Data.header.number_of_samples);
            //Check time accumulated in buffer
            if (countSamples > _settings.MaxTimeLengthCatchupBuffer * _stratusDataHelper.SamplingRate) {
                return false;
            }

            //Check size accumulated in buffer
            if (80 * countPackets + _stratusDataHelper.ExpectedBytesPerSample * countSamples > _settings.MaxSizeCatchupBuffer) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats until segment info reports nothing missing or catch-up must stop. Each pass
        /// opens a fresh catch-up connection, requests each missing segment in order, and disposes
        /// the connection again.
        /// </summary>
        private void _RequestAndReceiveMissingSegments(long sampleAfterGapWeAreFilling) {
            IStratusConnection catchupConnection = null;
            while (_IsKeepGoingWithCatchup()) {
                List<DataSegment>
                    missingSegments = _latestSegmInfo.GetMissingSegments(_latestReceivedCatchupSampleCounter + 1,
                        sampleAfterGapWeAreFilling,
                        out long countOfSamplesToRequest);

                // The remaining sample count is published for the status report, and chunk
                // completions subtract from it.
                _countOfSamplesToRequest.LockWriteAndSet(countOfSamplesToRequest);

                if (missingSegments.Count == 0) {
                    //No more data needed
                    break;
                }

                try {
                    catchupConnection = _CreateCatchupConnection();
                    _logger.Debug("Establish catchup connection");
                    if (catchupConnection.Connect()) {
                        _logger.Debug("Successfully connected to catchup connection.");
                        foreach (DataSegment seg in missingSegments) {
                            _logger.Debug("Segment to be requested: [" + seg.sample_counter + ", " +
                                          (seg.sample_counter + seg.segment_length) + "] seg=" + seg);

                            //We subtract by 1 here because _RequestAndReceiveMissingSegment() will increment it 
                            //before when we request the first missing chunk
                            _latestReceivedCatchupSampleCounter = (long)seg.sample_counter - 1;
                            // A failed segment ends this pass. The outer loop then asks segment
                            // info again, so the failed part can be requested on a new connection.
                            if (!_RequestAndReceiveMissingSegment(catchupConnection, seg)) {
                                break;
                            }
                        }
                    } else {
                        _logger.Debug("Unable to connect to catchup connection");
                    }
                } catch (Exception ex) {
                    _logger.Error("Catchup failed.", ex);
                }

                // The connection is disposed after every pass, including when Connect or a request
                // failed or threw.
                if (catchupConnection != null) {
                    _logger.Debug("Dispose() called on catchup connection.");
                    catchupConnection.Dispose();
                    catchupConnection = null;
                }
            }
        }

        /// <summary>
        /// Splits one missing segment into chunks, requests them one after another, and adds a
        /// start event plus a stop event that reflects how much of the segment arrived.
        /// </summary>
        private bool _RequestAndReceiveMissingSegment(IStratusConnection catchupConnection, DataSegment seg) {
            _logger.Debug("_RequestAndReceiveMissingSegment: " + seg);

            //Split the segment up into requests of at most the configured chunk size
            List<DataRequest> chunks = CatchupHelper.SplitSegmentIntoRequests(seg, _amplifierSetup, _settings.ChunkSizeMillisec);

            _AddCatchupEvent((long)seg.sample_counter, (long)seg.segment_length, true);

            //Request each chunk and then receive them
            foreach (var c in chunks) {
                _logger.Debug(CatchupHelper.MakeDataRequestLogString(c, "Requesting: "));
                if (!_RequestAndReceiveMissingChunk(catchupConnection, c)) {
                    // The stop event covers what arrived before the failing chunk, e.g. a segment
                    // at 1000 failing on a chunk at 1600 gives 600 samples.
                    long len = (long)(c.intervals[0].start_sample - seg.sample_counter);
                    _AddCatchupEvent((long)c.intervals[0].start_sample, len, false);
                    return false;
                }

                long countOfSamplesToRequest = _countOfSamplesToRequest.LockWriteAndSubtract((long)CatchupHelper.GetTotalSamplesInRequest(c));
                _logger.Debug("_CountOfSamplesToRequest updated: " + countOfSamplesToRequest);

                //Check if we should continue with the catchup
                if (!_IsKeepGoingWithCatchup()) {
                    // After an abort the covered length is the segment length minus the samples
                    // still to request. For example, length 1000 with 400 still open gives 600,
                    // and the event is placed at start + 600.
                    long len = (long)seg.segment_length - countOfSamplesToRequest;
                    _AddCatchupEvent((long)seg.sample_counter + len, len, false);
                    return false;
                }
            }

            _AddCatchupEvent((long)(seg.sample_counter + seg.segment_length), (long)seg.segment_length, false);
            return true;
        }

        /// <summary>
        /// Sends one chunk request, waits for an ACK, then polls the connection until all requested
        /// samples arrive. It gives up after 2 s without progress or when a packet is rejected.
        /// </summary>
        private bool _RequestAndReceiveMissingChunk(IStratusConnection catchupConnection, DataRequest chunk) {
            _logger.Debug("_RequestAndReceiveMissingChunk - " + CatchupHelper.MakeDataRequestLogString(chunk, ""));

            StratusPacket response = _SendPacket<DataRequest>(catchupConnection, chunk, 1000);
            if (!_IsAck(response)) {
                _logger.Error("Did not receive ACK for the data request of segment: start_sample = " +
                              chunk.intervals[0].start_sample + ", sample_count = " + chunk.intervals[0].sample_count);
                return false;
            }

            uint countSamples = 0, lastCountSamples = 0;

            CRC32 crc32 = new CRC32();

            Stopwatch timeoutCalculator = Stopwatch.StartNew();
            while (timeoutCalculator.Elapsed < TimeSpan.FromSeconds(2) && countSamples < chunk.intervals[0].sample_count) {
                // The stopwatch is restarted whenever the count grew since the last poll, so the 2
                // s limit is an inactivity timeout, not a total time.
                if (lastCountSamples < countSamples)
                    timeoutCalculator = Stopwatch.StartNew();

                lastCountSamples = countSamples;

                if (!FlushCatchup(catchupConnection, crc32, ref countSamples)) {
                    return false;
                }
            }

            if (countSamples < chunk.intervals[0].sample_count) {
                string msg = "Did not receive all the samples in the requested segment. samplesRceived=" + countSamples + ", chunk.sample_count=" +
                             chunk.intervals[0].sample_count;
                _logger.Error(msg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles every packet returned by one Flush. Data packets add their sample count and are
        /// processed in order; button events become patient markers; other packet types are
        /// ignored.
        /// </summary>
        private bool FlushCatchup(IStratusConnection catchupConnection, CRC32 crc32, ref uint samplesRceived) {
            var packets = catchupConnection.Flush();
            foreach (StratusPacket packet in packets) {
                if (packet.GetPacketType() == PacketType.DATA) {
                    var payload = (Data)packet.GetPayload();
                    // Samples are counted before processing, so a rejected packet still adds to
                    // the count, but false stops the chunk anyway.
                    samplesRceived += (uint)payload.header.number_of_samples;

                    if (!_ProcessSingleCatchupDataPacket(packet, crc32)) {
                        return false;
                    }
                } else if (packet.GetPacketType() == PacketType.EVENT) {
                    _ProcessSingleCatchupEventPacket(packet);
                }
            }

            return true;
        }

        /// <summary>
        /// Check crc32, convert to headbox data, move sample counter ahead and 
        /// make sure time was correct or set sampleDrop flag
        /// </summary>
        /// <param name="packet">packet from amplifier</param>
        /// <param name="crc32">Global instance of CRC32 class</param>
        /// <returns>true if packet was processed</returns>
        private bool _ProcessSingleCatchupDataPacket(StratusPacket packet, CRC32 crc32) {
            var payloadData = (Data)packet.GetPayload();

            StratusHeadboxData data = new StratusHeadboxData {
                Data = payloadData,
                PathThroughProcess = StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView
            };
            
            // The CRC is only checked when the packet is not already marked bad and carries a
            // non-zero CRC.
            if (!payloadData.IsCrc32Bad && payloadData.header.crc32 != 0) {
                if (crc32.Calculate(payloadData.data_array) != payloadData.header.crc32) {
                    _logger.Error("Received data - CRC32 verify failed. Setting CRC32 bad flag on data packet: " + data.PCTime + ", SC=" +
                           payloadData.header.sample_counter + ", " + payloadData.header.number_of_samples + " samples.");
                    payloadData.header.flags |= 0x1; //Set first bit to 1 = CRC32 bad
                    // A bad packet is rejected only when segment info wants a retry for this
                    // counter. Otherwise it is kept with the bad flag, and
                    // _InsertInvalidDataEventsIfNeeded later marks its range.
                    if (_latestSegmInfo.RetryCatchupForThisSampleCounter(payloadData.header.sample_counter)) {
                        return false;
                    }
                }
            }

            long sampleCounter = (long)data.Data.header.sample_counter;
            long numberOfSamples = data.Data.header.number_of_samples;
            // Recovered samples arrived late, so their time comes from the amplifier segment info
            // rather than the PC clock.
            data.PCTime = _latestSegmInfo.TimeStampOfSample(sampleCounter);

            long diff = sampleCounter - _latestReceivedCatchupSampleCounter;
            // Packets must follow each other exactly, e.g. after 1049 only a packet at 1050 is
            // accepted. Any other counter rejects the packet, which fails the current chunk.
            if (diff != 1) {
                _logger.Warn("Catchup sample with sample counter = " + sampleCounter + " but expected sample counter = " + (_latestReceivedCatchupSampleCounter + 1));
                return false;
            }

            // Stores the last sample of this packet, e.g. 1050 with 50 samples gives 1099.
            _latestReceivedCatchupSampleCounter = sampleCounter + (numberOfSamples - 1);

            _headboxQueue.Enqueue(data);
            return true;
        }

        private void _ProcessSingleCatchupEventPacket(StratusPacket packet) {
            var payloadData = (Event)packet.GetPayload();
            _logger.Debug("_ProcessSingleCatchupEventPacket - Type: " + payloadData.GetEventType() + ", SampleCounter: " + payloadData.sample_counter);
            // Only button events are turned into markers, placed at the time of their sample
            // counter.
            if (payloadData.GetEventType() == EventTypeEnum.EVENT_BUTTON) {
                EventMarker marker = new EventMarker(_latestSegmInfo.TimeStampOfSample((long)payloadData.sample_counter), TimeSpan.Zero, EventTypes.PatientEvent, null, "System");
                _logger.DebugFormat("Adding PatientEvent - start time set at: {0:o}", marker.StartTime);

                InfoPacket packetToQueue = new InfoPacket(marker);
                _packetQueue.Enqueue(packetToQueue);
            }
        }

        private volatile bool _userAbortedCatchup;

        /// <summary>
        /// Sets the abort flag and clears both catch-up flags before the base stop, so a running
        /// catch-up ends and _ProcessData no longer holds packets back.
        /// </summary>
        public override void StopAll(bool continueAmbulatoryRecording = false) {
            _logger.Debug("StopAll called.");
            _userAbortedCatchup = true;
            Interlocked.Exchange(ref _onlyToScreenAndBuffer, 0);
            Interlocked.Exchange(ref _emptyingCatchupWaitBuffer, 0);
            base.StopAll(continueAmbulatoryRecording);
        }
        protected override void _OnDisconnected() {
            base._OnDisconnected();
        }

        private bool _testThrowingAwayDataPackages = false;
        /// <summary>
        /// 0 means live packets go to the file path; 1 means catch-up runs and they go to the wait
        /// and skip-file queues. Changed only through Interlocked.Exchange.
        /// </summary>
        private int _onlyToScreenAndBuffer = 0;
        /// <summary>
        /// 1 while buffered packets are being released; _ProcessData sleeps until it is back to 0.
        /// </summary>
        private int _emptyingCatchupWaitBuffer = 0;
        private readonly object _catchupWaitBufferLock = new object();
        /// <summary>
        /// Null until the first live packet; afterwards it holds the last sample counter of the
        /// newest live packet.
        /// </summary>
        private long? _latestSampleCounterReceived = null;
        private long _latestReceivedCatchupSampleCounter = 0;

        private LatestDataSegmentInfo _latestSegmInfo = new LatestDataSegmentInfo();

        private ConcurrentQueue<StratusHeadboxData> _waitingForCatchupQueue = new ConcurrentQueue<StratusHeadboxData>(); //Holds packets received live while catching up
        private LockedInt64 _countOfSamplesToRequest = new LockedInt64();

        protected CatchupSettings _settings = new CatchupSettings();

        //This list keeps track of what sample counters are not yet received from the amp
        private GapsInCatchupList _gapsInCatchupList = new GapsInCatchupList();

        //Let everyone know we are in Impedance or Impedance-Trending mode - no catchup in this period
        private ImpedanceSegments _impedanceSegments = new ImpedanceSegments();

        //Packets reported missing by the amplifier in its communication with the PC
        private MissingDataCollection _missingDataCollection = new MissingDataCollection();

        /// <summary>
        /// Holds live packets shown during catch-up. _OnGenerateFENVEZAData empties it in one
        /// batch.
        /// </summary>
        private ConcurrentQueue<StratusHeadboxData> _skipFileQueue = new ConcurrentQueue<StratusHeadboxData>();
        /// <summary>
        /// Makes the generator alternate, so a non-empty skip-file queue cannot starve the headbox
        /// queue.
        /// </summary>
        private bool _lastPacketWasSkipFile = false;
        private long _expectedSampleCounter;

        /// <summary>
        /// Builds one storage packet per call. It takes either the whole skip-file queue or a
        /// contiguous run of headbox packets sharing one path, then sets time and duration and
        /// picks the storage packet type from that path. It returns null when there is nothing to
        /// send or the series cannot be added.
        /// </summary>
        protected override IPacket _OnGenerateFENVEZAData() {
            StratusHeadboxData toGenerateFrom = null;
            List<StratusHeadboxData> list = new List<StratusHeadboxData>();
            StratusHeadboxData.DataPathThroughProcessEnum ret = StratusHeadboxData.DataPathThroughProcessEnum.Default;
            if (_skipFileQueue.Count > 0 && !_lastPacketWasSkipFile) {
                ret = StratusHeadboxData.DataPathThroughProcessEnum.SkipFile;
                while (_skipFileQueue.TryDequeue(out toGenerateFrom)) {
                    list.Add(toGenerateFrom);
                }
                _lastPacketWasSkipFile = true;
            } else {
                if (_headboxQueue.TryDequeue(out toGenerateFrom)) {
                    list.Add(toGenerateFrom);
                    ret = toGenerateFrom.PathThroughProcess;
                    ulong expectedSC = toGenerateFrom.Data.header.sample_counter + (ulong)toGenerateFrom.Data.header.number_of_samples;
                    //Look for contiguous blocks
                    while (_headboxQueue.TryPeek(out toGenerateFrom)) {
                        if (toGenerateFrom.PathThroughProcess != ret) {
                            break;
                        }
                        if (toGenerateFrom.Data.header.sample_counter != expectedSC) {
                            _logger.Debug("Non-contiguous packet - SC: " + toGenerateFrom.Data.header.sample_counter + " - expected: " + expectedSC);
                            break;
                        }
                        expectedSC = toGenerateFrom.Data.header.sample_counter + (ulong)toGenerateFrom.Data.header.number_of_samples;
                        list.Add(toGenerateFrom);
                        _headboxQueue.TryDequeue(out toGenerateFrom);
                    }
                }
                _lastPacketWasSkipFile = false;
            }
            if (list == null || list.Count == 0) {
                return null;
            }

            StratusHeadboxData first = list.First();
            long curFirstSampleCounter = (long)first.Data.header.sample_counter;

            // Skip-file batches are not checked for continuity, because they may arrive around
            // gaps that catch-up is still filling.
            if ((ret & StratusHeadboxData.DataPathThroughProcessEnum.SkipFile) != 0) {
                //Skip detecting skipped sample counters
            } else
            {
                _CheckSampleCounterContinuityToFile(curFirstSampleCounter, ref list);
            }

            int numberOfSamples = list.Sum(x => x.Data.header.number_of_samples);

            TimeAndDuration timeAndDuration;

            if (ret==StratusHeadboxData.DataPathThroughProcessEnum.SkipFile) {
                // Skip-file data is timed from segment info, and its duration is samples over
                // rate, e.g. 100 samples at 256 Hz gives 0.390625 s.
                timeAndDuration = new TimeAndDuration()
                {
                    TimeStamp = _latestSegmInfo.TimeStampOfSample(curFirstSampleCounter),
                    Duration = Toolbox.Utils.Tools.FromSeconds(numberOfSamples / (double)_amplifierSetup.CommonSamplingRate)
                };
            } else
            {
                // Data on other paths is timed from the first packet's PCTime, and CRC-bad runs in
                // it get invalid-data markers.
                timeAndDuration = _CheckTime(first.PCTime, numberOfSamples, false);
                _InsertInvalidDataEventsIfNeeded(list);
            }

            StoragePacket storagePacket;

            if (ret == StratusHeadboxData.DataPathThroughProcessEnum.SkipLiveView) {
                storagePacket = new StoragePacketSkipLive();
            } else if (ret == StratusHeadboxData.DataPathThroughProcessEnum.SkipFile) {
                storagePacket = new StoragePacketSkipFile();
            } else {
                storagePacket = new StoragePacket();
            }

            if (_stratusDataHelper.AddStorageSerieInt(list, timeAndDuration, storagePacket, true)) {
                return storagePacket;
            }

            return null;
        }


        /// <summary>
        /// Scans the packets in order and emits one invalid-data event per run of CRC-bad packets.
        /// A run ends at the first good packet's counter or at the end of the last packet.
        /// Exceptions are logged and swallowed.
        /// </summary>
        protected void _InsertInvalidDataEventsIfNeeded(List<StratusHeadboxData> dataList) {
            try {
                DateTime start = DateTime.MinValue;
                ulong sampleCounterOfFirstSampleInBadPacket = 0;
                foreach (var data in dataList) {
                    if (data.Data.IsCrc32Bad) {
                        // A start counter of 0 means no run is open, so only the first bad packet
                        // of a run sets the start time and counter.
                        if (sampleCounterOfFirstSampleInBadPacket == 0) {
                            start = data.PCTime;
                            sampleCounterOfFirstSampleInBadPacket = data.Data.header.sample_counter;
                        }
                    } else if (sampleCounterOfFirstSampleInBadPacket != 0) {
                        _EnqueueInvalidDataEvent(start, sampleCounterOfFirstSampleInBadPacket, data.Data.header.sample_counter);
                        sampleCounterOfFirstSampleInBadPacket = 0;
                    }
                }

                if (sampleCounterOfFirstSampleInBadPacket != 0) {
                    var data = dataList.Last();
                    ulong sampleCounterOfLastSample = data.Data.header.sample_counter + (ulong)data.Data.header.number_of_samples; //last sample in last packet (not included) = what we sent in jump request to amp
                    _EnqueueInvalidDataEvent(start, sampleCounterOfFirstSampleInBadPacket, sampleCounterOfLastSample);
                }

            } catch (Exception ex) {
                _logger.Error("_InsertInvalidDataEventsIfNeeded failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Converts the counter span to a duration, e.g. 128 samples at 256 Hz gives 500 ms. With a
        /// rate of 0 the duration is zero.
        /// </summary>
        protected void _EnqueueInvalidDataEvent(DateTime startTime, ulong startSC, ulong endSC) {
            var sampleRate = (double)_amplifierSetup.CommonSamplingRate;
            var lenInSamplesUlong = endSC - startSC;
            var duration = TimeSpan.FromMilliseconds(sampleRate > 0 ? (1000.0 / sampleRate) * lenInSamplesUlong : 0);
            _logger.Debug("Creating Invalid Data Event marker. StartTime=" + startTime + ", duration=" + duration);
            var marker = new EventMarker(startTime, duration, EventTypes.InvalidData, "CRC32 bad", "System", true);
            _packetQueue.Enqueue(new InfoPacket(marker));
        }


        /// <summary>
        /// Catch-up requires bits 0x04 and 0x02 of operation_flags both set and a non-zero
        /// recording_mode. The flag text is built for logging either way, under the status read
        /// lock.
        /// </summary>
        private bool _IsInRecordingMode(out string modeFlags) {
            modeFlags = "";
            _stratusAmpStatusLock.EnterReadLock();
            try {
                bool isSendingdataToHost = ((_stratusAmpStatus.operation_flags & 0x04) != 0);
                bool isWritingToInternalStorage = ((_stratusAmpStatus.operation_flags & 0x02) != 0);
                bool isStop = _stratusAmpStatus.recording_mode == 0;
                modeFlags = "isSendingdataToHost: " + isSendingdataToHost +
                            ", isWritingToInternalStorage: " + isWritingToInternalStorage +
                            ", isStop: " + isStop +
                            ", operation_flags: " + _stratusAmpStatus.operation_flags +
                            ", recording_mode: " + _stratusAmpStatus.recording_mode;
                return isSendingdataToHost && isWritingToInternalStorage && !isStop;
            } finally {
                _stratusAmpStatusLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Polls up to 20 × 100 ms = 2 s for the exam info, and returns the folder of the recorded
        /// path, or null if it never appears.
        /// </summary>
        protected string _GetExamWorkarea() {
            int waitIterations = 0;
            int waitIterationMs = 100;

            string recordedFile = null;
            bool examInfoIsNotNull = false;
            for (; waitIterations < 20; waitIterations++) {
                _examInfoLock.EnterReadLock();
                try {
                    examInfoIsNotNull = _examInfo != null;
                    if (examInfoIsNotNull) {
                        _logger.Debug("Did get _examInfo after wait of " + (waitIterations / 10.0) + " seconds.");
                        recordedFile = Path.GetDirectoryName(_examInfo.RecordedPath);
                        break;
                    }
                } finally {
                    _examInfoLock.ExitReadLock();
                }


                System.Threading.Thread.Sleep(waitIterationMs);
            }
            if (!examInfoIsNotNull) {
                string msg = "Did not get _examInfo after wait of " + (waitIterationMs * waitIterations / 1000.0) + " seconds.";
                _logger.Error(msg);
            }
            return recordedFile;
        }

        protected override void _RemoveDataIfExamIdsDontMatch(bool noExamIdOnAmp, bool isExamIdSoftware, Guid? examIdFromAmp, Guid examIdSoftware, int timeout) {
            // Removal is sent only when the amplifier has an exam id, the software id is present,
            // and the two differ.
            if (!noExamIdOnAmp && isExamIdSoftware && examIdFromAmp != examIdSoftware) {
                _SendRemoveDataFromAmp(Guid.Empty, timeout);
            }
        }

        protected override bool _RemoveDataIfAppropriate(StratusPacket response) {
            // Only a bad-packet response is treated as reason to remove data.
            if (response.GetPacketType() == PacketType.BAD_PACKET_RESPONSE) {
                return true;
            }

            return false;
        }
        public override void SetInfo(IInfoBase info) {
            // An abort request clears the queued gaps and sets the abort flag, so the running
            // catch-up stops at its next check. The info is always passed on to the base.
            if (info.InfoType == InfoTypes.CatchupCommandInfo) {
                if ((info as CatchupCommandInfo).AbortCatchup) {
                    _gapsInCatchupList.ClearList();
                    _userAbortedCatchup = true;
                }
            }
            base.SetInfo(info);
        }

        protected override void _OnGetAmplifierStatus(AmplifierStatus statusToReturn) {
            statusToReturn.CatchupInProgress = _onlyToScreenAndBuffer == 1;

            if (statusToReturn.CatchupInProgress) {
                double samplingRate = _stratusDataHelper.SamplingRate;
                // Remaining time is the samples still to request plus the samples in queued gaps,
                // each divided by the rate and truncated. For example, 1000 and 600 samples at 256
                // Hz give 3 + 2 = 5 s.
                int secondsInRequest = (int)(_countOfSamplesToRequest.LockReadAndGet() / samplingRate);
                int secondsOfGaps = (int)(_gapsInCatchupList.GetTotalSamples() / samplingRate);
                statusToReturn.SecMissingInCatchup = secondsInRequest + secondsOfGaps;
            } else {
                statusToReturn.SecMissingInCatchup = 0;
            }

            base._OnGetAmplifierStatus(statusToReturn);
        }

        /// <summary>
        /// Queues a start or stop marker at the time of startSample, with the length given in
        /// seconds. It does nothing when disabled in settings, and only logs on errors.
        /// </summary>
        protected virtual void _AddCatchupEvent(long startSample, long length, bool start) {
            try {
                if (_settings.CreateCatchupEvent == false)
                    return;
                var time = _latestSegmInfo.TimeStampOfSample(startSample);
                var sec = length / (double)_amplifierSetup.CommonSamplingRate;
                _logger.Debug(string.Format("Adding catchup event at {0} for counter {1}", time, startSample));
                if (start) {
                    var comment = "Start catch up for " + sec + " s";
                    var packetToQueue = new InfoPacket(new EventMarker(time, TimeSpan.Zero, EventTypes.CatchupStart, comment, "System"));
                    _packetQueue.Enqueue(packetToQueue);
                } else {
                    var comment = "Caught up " + sec + " s Successfully";
                    var packetToQueue = new InfoPacket(new EventMarker(time, TimeSpan.Zero, EventTypes.CatchupStop, comment, "System"));
                    _packetQueue.Enqueue(packetToQueue);
                }
            } catch (Exception ex) {
                _logger.Error("_AddCatchupEvent failed. Error: ", ex);
            }
        }

        protected override void _AddDropEvent(long sample_counter_start, long length) {
            try {
                // True here means no impedance overlap, so the full drop is reported at the end.
                bool hasImpedanceOverlap = true;
                UInt64 cut_len = (UInt64)length;
                UInt64 sample_counter_start_u64 = (UInt64)sample_counter_start;
                UInt64 sample_counter_end = sample_counter_start_u64 + (cut_len > 0 ? cut_len - 1 : 0);
                var overlappingImpSeg = _impedanceSegments.GetOverlappingSegment(sample_counter_start_u64, (UInt64)length);
                if (overlappingImpSeg != null) {
                    hasImpedanceOverlap = false;

                    // Only the parts outside the impedance segment that exceed three seconds of
                    // samples are reported, e.g. 768 at 256 Hz.
                    ulong cut_threshold = (ulong)_amplifierSetup.CommonSamplingRate.Numerator * (5/*sec*/ - 2/*sec in imp*/);
                    ulong before_overlap_len = sample_counter_start_u64 < overlappingImpSeg.SampleCounterStart ? overlappingImpSeg.SampleCounterStart - sample_counter_start_u64 : 0;
                    // Example: a drop at 1000 with length 2000 ends at 2999. Against an impedance
                    // segment 1500..2500 this gives 500 samples before and 499 after; neither
                    // exceeds 768, so nothing is reported.
                    ulong after_overlap_len = sample_counter_end > overlappingImpSeg.SampleCounterEnd ? sample_counter_end - overlappingImpSeg.SampleCounterEnd : 0;
                    _logger.Debug("_AddDropEvent skipped because it's inside Impedance segment. sample_counter_start=" + sample_counter_start + ", length=" + length + " (beforeImpLength=" + before_overlap_len + ", afterImpLength=" + after_overlap_len + ") - Impedance segment: " + overlappingImpSeg);

                    if(before_overlap_len>cut_threshold) {
                        base._AddDropEvent(sample_counter_start, (long)before_overlap_len);
                    }

                    if(after_overlap_len>cut_threshold) { 
                        base._AddDropEvent((long)overlappingImpSeg.SampleCounterEnd, (long)after_overlap_len);
                    }
                }

                if (hasImpedanceOverlap) {
                    base._AddDropEvent(sample_counter_start, length);
                }
            } catch (Exception ex) {
                _logger.Error("_AddDropEvent failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Waits up to 5 × 200 ms for the setup to name the catch-up connection and assembly, and
        /// loads the connection from that assembly. It sets the IP address before returning, and
        /// returns null if the loaded object is not an IStratusConnection.
        /// </summary>
        private IStratusConnection _CreateCatchupConnection() {
            string connectionName = AmplifierSetup?.ExternalCatchupConnectionName;
            _logger.Debug("connectionName: " + connectionName);
            string externalAssembly = AmplifierSetup?.ExternalAssembly;
            int ampSetupWaitCount = 0;
            while ((string.IsNullOrEmpty(connectionName) || string.IsNullOrEmpty(externalAssembly)) && ampSetupWaitCount < 5) {
                ampSetupWaitCount++;
                Thread.Sleep(200);
                connectionName = AmplifierSetup?.ExternalCatchupConnectionName;
                externalAssembly = AmplifierSetup?.ExternalAssembly;
            }

            _logger.Debug("ampSetupWaitCount = " + ampSetupWaitCount);

            if (connectionName == null) {
                _logger.Error("connectionName is null");
            }
            var connectionInstance = AssemblyLoader.GetConnectionFromAssembly(connectionName, externalAssembly);
            var catchupConnection = connectionInstance as IStratusConnection;

            _SetIPAddressIfNeeded(catchupConnection);
            return catchupConnection;
        }

        public override void Dispose() {
            // Disposes the locked counter and segment info before the base class.
            _countOfSamplesToRequest.Dispose();
            _latestSegmInfo.Dispose();
            base.Dispose();
        }
    }
}
