/*
 * Fetches a stored exam from an amplifier over a StratusConnection on a background thread and
 * passes every payload it receives to a callback supplied by the caller. TryFetch starts
 * _fetchThread, which connects and then runs a small state machine. The machine first checks the
 * exam id and that the exam is not still recording. It then gathers each data segment with its
 * amplifier setup, and finally requests each segment's samples and drains the connection until
 * that segment's length has arrived. The worker thread writes progress counters, exam times and
 * ExitCode for callers to poll. Cancel sets a manual-reset event that each stage checks between
 * requests and packets, and the worker always ends by passing an EndOfRecording to the callback.
 */
using log4net;
using SelraLor.Packets;
using SelraLor;
using System;
using System.Diagnostics;

namespace SybeTix
{
    /// <summary>
    /// Attempt a fetch operation to retrieve exam stored on amplifie's sde
    /// </summary>
    public class StratusAmplifierFetch : IDisposable
    {
        /// <summary>
        /// IsTrying is set by TryFetch and cleared when the worker thread finishes.
        /// IsFetchFinishedOk becomes true only after every segment's data has been counted in.
        /// </summary>
        public bool IsTrying { get; private set; }
        public bool IsFetchFinishedOk { get; private set; }

        /// <summary>
        /// The segment-info stage rebuilds TotalSamplesToFetch as the sum of segment_length. The
        /// data stage rebuilds FetchedSamples from the number_of_samples in the Data packets, so
        /// the two can be compared as progress.
        /// </summary>
        public ulong TotalSamplesToFetch { get; private set; }
        public ulong FetchedSamples { get; private set; }
        /// <summary>
        /// ExitCode stays at its default while no stage has recorded an error. The worker's finally
        /// block turns that default into Success.
        /// </summary>
        public StratusAmplifierFetchExitCode ExitCode { get; private set; }

        /// <summary>
        /// Each stage method returns the next state. Cancelled has no case in the switch; when a
        /// stage returns it, the next loop pass sees the still-set event and records the Cancelled
        /// exit code.
        /// </summary>
        private enum FetchOp
        {
            GetExamId = 0,
            GetSegmentsInfo = 1,
            GetSegmentsData = 2,
            Cancelled = 3,
            End = 4,
        }

        /// <summary>
        /// These stay MinValue unless the segment-info stage finds at least one segment.
        /// </summary>
        public System.DateTime ExamStartTime { get; private set; } = DateTime.MinValue;
        public System.DateTime ExamEndTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Pairs a segment with the setup that applies to it, so its sampling rate is available for
        /// EndTime and the setup can go to the callback before the segment's data.
        /// </summary>
        private struct FetchSegmentInfo
        {
            public DataSegment dataSegment;
            public AmplifierSetupResponse amplifierSetup;

            /// <summary>
            /// Builds a request with one interval covering the whole segment: it starts at
            /// sample_counter and runs for segment_length samples, cast to uint.
            /// </summary>
            public DataRequest MakeDataRequest()
            {
                DataRequest dataReq = new DataRequest();
                dataReq.header.interval_count = 1;

                DataRequestInterval dri = new DataRequestInterval
                {
                    start_sample = this.dataSegment.sample_counter,
                    sample_count = (uint)this.dataSegment.segment_length
                };
                dataReq.intervals.Add(dri);

                return dataReq;
            }

            public System.DateTime StartTime
            {
                get
                {
                    return dataSegment.GetTimeStampSafe();
                }
            }

            /// <summary>
            /// The duration uses integer division. For example, 2500 samples at 1000 Hz gives
            /// 2500/1000 = 2 seconds, so the fractional half second is dropped. A zero rate gives
            /// zero duration, and a start with no ticks gives MinValue.
            /// </summary>
            public System.DateTime EndTime
            {
                get
                {
                    DateTime start = StartTime;
                    if (start.Ticks > 0)
                    {
                        ulong samplingRate = this.amplifierSetup.header.sampling_rate;
                        ulong numSamples = this.dataSegment.segment_length;
                        TimeSpan durationTotalSeconds = TimeSpan.FromSeconds(samplingRate > 0 ? (numSamples / samplingRate) : 0);
                        return start + durationTotalSeconds;
                    }
                    return DateTime.MinValue;
                }
            }
        }

        protected System.Threading.Thread _workThread;
        /// <summary>
        /// Once Set, a ManualResetEvent stays signalled, so every later cancellation check in the
        /// worker sees it.
        /// </summary>
        public System.Threading.ManualResetEvent _cancelEvent = new System.Threading.ManualResetEvent(false);

        protected System.Guid _examId;
        public delegate void ProcessAmplifierDataCallBack(IPayload packet);
        protected ProcessAmplifierDataCallBack _processAmplifierDataCallBack;
        protected string _amplifier_ip_address;
        protected int _amplifier_port;
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusAmplifierFetch));
        private System.Collections.Generic.List<FetchSegmentInfo> _fetchSegmentInfos = new System.Collections.Generic.List<FetchSegmentInfo>();

        /// <summary>
        /// The constructor only stores its arguments; no connection is attempted until TryFetch
        /// runs the worker.
        /// </summary>
        public StratusAmplifierFetch(System.Guid examId, ProcessAmplifierDataCallBack processAmplifierDataCallBack, string ip_addr = "172.27.27.1", int port = 4446)
        {
            _logger.Info("Instance created - examId: " + examId.ToString() + ", IPaddr: " + ip_addr + ", port: " + port.ToString());
            this._examId = examId;
            this._processAmplifierDataCallBack = processAmplifierDataCallBack;
            this._amplifier_ip_address = ip_addr;
            this._amplifier_port = port;
        }

        /// <summary>
        /// Attempt a fetch operation using DataSegmentRequest and 2 x DataRequest
        /// </summary>
        public void TryFetch()
        {
            try
            {
                _logger.Debug("TryFetch");
                this.IsTrying = true;
                this.IsFetchFinishedOk = false;

                // TryFetch returns at once; all network work happens on this thread. Failing to
                // start it records StartWorkThreadFailed.
                _workThread = new System.Threading.Thread(this._fetchThread);
                _workThread.Start();
            }
            catch (Exception e)
            {
                _logger.Error("TryFetch failed. Error: ", e);
                this.ExitCode = StratusAmplifierFetchExitCode.StartWorkThreadFailed;
            }
        }

        /// <summary>
        /// Only the cancel event is released here; the worker thread is neither stopped nor joined.
        /// </summary>
        public void Dispose()
        {
            _cancelEvent.Dispose();
        }

        public void Cancel()
        {
            _cancelEvent.Set();
        }

        /// <summary>
        /// Combined use of 3 requests to get exam with given id
        /// </summary>
        private void _fetchThread()
        {
            _logger.Debug("_fetchThread Started");
            StratusConnection connection = null;
            try
            {
                connection = _tryConnect();
                // Returning here still runs the finally block, so the callback gets EndOfRecording
                // and IsTrying is cleared.
                if(connection == null)
                {
                    _logger.Error("Can't connect to amplifier to fetch files.");
                    this.ExitCode = StratusAmplifierFetchExitCode.CantConnectToAmplifier;
                    return;
                }

                FetchOp currentOperation = FetchOp.GetExamId;
                while(currentOperation != FetchOp.End)
                {
                    // The check runs before each stage, so a cancel between stages ends the fetch
                    // without sending another request.
                    if(_IsCancelled())
                    {
                        this.ExitCode = StratusAmplifierFetchExitCode.Cancelled;
                        currentOperation = FetchOp.Cancelled;
                        break;
                    }

                    switch (currentOperation)
                    {
                        case FetchOp.GetExamId:
                            currentOperation = _DoGetExamInfoOperation(connection);
                            break;
                        case FetchOp.GetSegmentsInfo:
                            currentOperation = _DoGetSegmentsInfoOperation(connection);
                            break;
                        case FetchOp.GetSegmentsData:
                            currentOperation = _DoGetSegmentsDataOperation(connection);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("_fetchThread - Error: ", e);
                this.ExitCode = StratusAmplifierFetchExitCode.UnexpectedError;
            }
            finally
            {
                // This runs on every outcome, including connect failure, cancellation and
                // exceptions, so consumers can rely on it as the end marker.
                _NotifyEndOfTransfer();

                // The default value means no stage recorded an error.
                if(ExitCode == default(StratusAmplifierFetchExitCode))
                {
                    ExitCode = StratusAmplifierFetchExitCode.Success;
                }
                else
                {
                    _logger.Error("Fetch ExitCode: " + ExitCode.ToString());
                }

                this.IsTrying = false;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
            _logger.Debug("_fetchThread Ends");
        }

        public bool IsCancelled()
        {
            return _IsCancelled();
        }
        private bool _IsCancelled()
        {
            // WaitOne(0) tests the event without blocking.
            return _cancelEvent.WaitOne(0);
        }

        /// <summary>
        /// Returns an open connection or null. A connection that reports not connected, or any
        /// exception, is disposed and swallowed, so the caller only has to test for null.
        /// </summary>
        private StratusConnection _tryConnect()
        {
            StratusConnection connection = null;
            try
            {
                _logger.Debug("_tryConnect on: " + _amplifier_ip_address + ", port: " + _amplifier_port.ToString());
                connection = StratusAmplifierTools.MakeConnection(_amplifier_ip_address, _amplifier_port);

                if(connection.IsConnected())
                {
                    _logger.Debug("Connected on: " + _amplifier_ip_address + ", port: " + _amplifier_port.ToString());
                    return connection;
                }

                //In case of errors, returns null
                connection.Dispose();
            }
            catch (Exception)
            {
                if(connection != null)
                {
                    connection.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Exceptions are logged and turned into null, as is a response that is not a
        /// StratusPacket, so callers treat null as CommunicationsFailure. The default timeout is
        /// 1000 ms.
        /// </summary>
        private StratusPacket _SendPacket(IStratusConnection connection, IPayload key, int timeout = 1000)
        {
            try
            {
                IStratusPacket packet = new StratusPacket();
                packet.SetPayload(key);

                IStratusPacket response = connection.SendPacket(packet, timeout);
                return response as StratusPacket;
            }
            catch (Exception e)
            {
                _logger.Error("_SendPacket failed. Error: ", e);
                return null;
            }
        }

        private FetchOp _DoGetExamInfoOperation(StratusConnection connection)
        {
            _logger.Debug("GetExamInfo");
            IStratusPacket response = this._SendPacket(connection, default(ExamInfoRequest));
            if(response == null)
            {
                this.ExitCode = StratusAmplifierFetchExitCode.CommunicationsFailure;
                _logger.Error("No Exam Id received from amplifier.");
                return FetchOp.End;
            }

            // The cast expects an ExamInfo payload. Any other payload throws, and the worker's
            // catch records UnexpectedError.
            ExamInfo rsp = (ExamInfo)response.GetPayload();
            System.Guid rq_examId = rsp.GetExamID();
            _logger.Info("Response to ExamInfoRequest is ExamInfo packet with guid=" + rq_examId.ToString());

            if(rq_examId == this._examId)
            {
                _logger.Info("Exam Id from amplifier is a match to requested exam to fetch.");
                // A missing status reply does not stop the fetch. The fetch ends as still
                // recording only when the mode is Recording or ImpedanceMeasurement and the
                // ExamRunning flag is set.
                IStratusPacket response2 = this._SendPacket(connection, default(AmplifierStatusRequest));
                if(response2 != null)
                {
                    AmplifierStatus ampStatus = (AmplifierStatus)response2.GetPayload();
                    _logger.Info("Amplifier status: " + ampStatus.ToLogString(null));

                    RecordingMode recordingMode = (RecordingMode)ampStatus.recording_mode;
                    OperationFlags operationFlags = (OperationFlags)ampStatus.operation_flags;
                    if(recordingMode == RecordingMode.Recording || recordingMode == RecordingMode.ImpedanceMeasurement)
                    {
                        if (operationFlags.HasFlag(OperationFlags.ExamRunning))
                        {
                            _logger.Error("Exam is still recording.");
                            this.ExitCode = StratusAmplifierFetchExitCode.RequestedExamIsStillRecording;
                            return FetchOp.End;
                        }
                    }
                }

                return FetchOp.GetSegmentsInfo;
            }

            // An id from the amplifier that differs from the requested one ends the fetch without
            // asking for any segments.
            this.ExitCode = StratusAmplifierFetchExitCode.RequestedExamIdNoMatch;
            return FetchOp.End;
        }

        private FetchOp _DoGetSegmentsInfoOperation(StratusConnection connection)
        {
            // These are reset so the totals reflect only this pass.
            this.TotalSamplesToFetch = 0;
            _fetchSegmentInfos.Clear();

            DataSegmentRequest rq = new DataSegmentRequest();
            rq.request_type = 0;
            IStratusPacket response = this._SendPacket(connection, rq);
            if (response == null)
            {
                this.ExitCode = StratusAmplifierFetchExitCode.CommunicationsFailure;
                _logger.Error("No Segment info received from amplifier.");
                return FetchOp.End;
            }

            DataSegmentInfo segmentInfo = (DataSegmentInfo)response.GetPayload();
            // Segments are sorted by ascending sample_counter. This makes the first entry give the
            // exam start time and the last the end time, and data is then requested in that order.
            segmentInfo.segments.Sort((x, y) => x.sample_counter.CompareTo(y.sample_counter));

            foreach (DataSegment segment in segmentInfo.segments)
            {
                if (_IsCancelled())
                {
                    return FetchOp.Cancelled;
                }

                //Getting AmplifierSetup for onto segment
                AmplifierSetupRequest setupReq = new AmplifierSetupRequest();
                setupReq.sample_counter = segment.sample_counter; //Setting sample counter will return setup for the segment it is contained

                response = this._SendPacket(connection, setupReq);
                if (response == null)
                {
                    this.ExitCode = StratusAmplifierFetchExitCode.CommunicationsFailure;
                    _logger.Error("GetAmplifierSetup failed for segment: " + segment.ToString());
                    return FetchOp.End;
                }

                AmplifierSetupResponse setupRsp = (AmplifierSetupResponse)response.GetPayload();
                FetchSegmentInfo segInfo = new FetchSegmentInfo();
                segInfo.dataSegment = segment;
                segInfo.amplifierSetup = setupRsp;
                this._fetchSegmentInfos.Add(segInfo);

                // The total counts declared segment lengths, not samples received.
                this.TotalSamplesToFetch += segment.segment_length;
            }

            //Update time statistics based on segment info
            if(_fetchSegmentInfos.Count > 0)
            {
                ExamStartTime = _fetchSegmentInfos[0].StartTime;
                ExamEndTime = _fetchSegmentInfos[_fetchSegmentInfos.Count - 1].EndTime;
            }

            //Invoke callback to pass segment info along
            this._processAmplifierDataCallBack.Invoke(segmentInfo);
            return FetchOp.GetSegmentsData;
        }

        private FetchOp _DoGetSegmentsDataOperation(StratusConnection connection)
        {
            this.FetchedSamples = 0;
            // For each segment, in sorted order, the setup goes to the callback first, then the
            // data is requested and drained from the connection.
            foreach (FetchSegmentInfo segInfo in _fetchSegmentInfos)
            {
                if (_IsCancelled())
                {
                    return FetchOp.Cancelled;
                }

                this._processAmplifierDataCallBack.Invoke(segInfo.amplifierSetup);
                _logger.Info("Processing segment :: SC: " + segInfo.dataSegment.sample_counter + ", len: " + segInfo.dataSegment.segment_length);

                IStratusPacket response = this._SendPacket(connection, segInfo.MakeDataRequest());
                // No reply or a Nack ends the whole fetch; no later segment is attempted.
                if (response == null || response.GetPacketType() == (ushort)StratusPacketTypes.Nack)
                {
                    this.ExitCode = StratusAmplifierFetchExitCode.CommunicationsFailure;
                    _logger.Error("Data request failed for segment: " + segInfo.dataSegment);
                    return FetchOp.End;
                }

                ulong dataCountSegment = segInfo.dataSegment.segment_length;
                ulong receivedDataThisSegment = 0;

                // The stopwatch restarts on every received packet, so the 1000 ms limit measures
                // silence, not the total segment time. Empty polls sleep 20 ms between tries.
                Stopwatch stopWatch = Stopwatch.StartNew();
                // Completion is judged by counted samples. For example, a 5000-sample segment
                // received in Data packets of 2000 counts 2000, 4000, then 6000 and exits after
                // the third.
                while (receivedDataThisSegment < dataCountSegment)
                {
                    if (_IsCancelled())
                    {
                        return FetchOp.Cancelled;
                    }

                    System.Collections.Generic.List<IStratusPacket> packets = connection.Flush();
                    if (packets == null || packets.Count == 0)
                    {
                        if (stopWatch.ElapsedMilliseconds > 1000)
                        {
                            this.ExitCode = StratusAmplifierFetchExitCode.CommunicationsFailure;
                            _logger.Error("Fetch timeout while waiting for amplifier data.");
                            return FetchOp.End;
                        }
                        System.Threading.Thread.Sleep(20);
                        continue;
                    }

                    foreach (IStratusPacket packetBase in packets)
                    {
                        if (_IsCancelled())
                        {
                            return FetchOp.Cancelled;
                        }

                        //Reset timeout if a packet is successfuly received
                        stopWatch.Restart();

                        // Packet types other than Data and Event are ignored, although they still
                        // restarted the timeout above.
                        switch ((StratusPacketTypes)packetBase.GetPacketType())
                        {
                            case StratusPacketTypes.Data:
                                ulong dataReceived = this._ProcessData(packetBase as StratusPacket);
                                receivedDataThisSegment += dataReceived;
                                this.FetchedSamples += dataReceived;
                                break;
                            case StratusPacketTypes.Event: //fetched data shouldn't contain amp events, but maybe? if so, process it
                                this._ProcessAmpEvent(packetBase as StratusPacket);
                                break;
                        }      
                    }
                }
            }

            _logger.Info("Fetch finished successfully");
            this.IsFetchFinishedOk = true;
            return FetchOp.End;
        }

        /// <summary>
        /// The returned count drives segment completion and FetchedSamples. An override must return
        /// the samples it consumed, or the loop above waits until the timeout.
        /// </summary>
        protected virtual ulong _ProcessData(StratusPacket packet)
        {
            Data amplifierData = (Data)packet.GetPayload();
            this._processAmplifierDataCallBack.Invoke(amplifierData);
            return (ulong)amplifierData.header.number_of_samples;
        }

        protected void _ProcessAmpEvent(StratusPacket packet)
        {
            Event data = (Event)packet.GetPayload();
            _logger.Debug("_ProcessAmpEvent - Type: " + data.GetEventType().ToString() + ", SampleCounter: " + data.sample_counter.ToString());
            this._processAmplifierDataCallBack.Invoke(data);
        }

        /// <summary>
        /// A fresh EndOfRecording is handed to the callback as the final payload of a fetch.
        /// </summary>
        protected void _NotifyEndOfTransfer()
        {
            EndOfRecording data = new EndOfRecording();
            _logger.Debug("Signal end of transfer");
            this._processAmplifierDataCallBack.Invoke(data);
        }
    }
}
