/*
 * Simulates an amplifier behind the ConnectionBase packet handlers: every _Process override
 * answers with a payload built from State or fresh defaults, an ACK or a NACK. A recording command
 * sets the mode, disposes any running Generator and starts a new one for FENVEZA or impedance
 * data. Generator output, a status packet every second and, when State.IsAnt() holds, a periodic
 * trigger event all go into the shared _responseQueue. Starting FENVEZA opens a data segment;
 * impedance, stop or a generator gap closes it, and segment, status and sample-counter state are
 * written to files. The constructor reads that state back and restarts the generator for the saved
 * mode, so the files must be read before _PLR_setStatus runs.
 */
using log4net;
using SybeTix;
using SelraLor.Packets;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SelraLor
{
    /// <summary>
    /// Simulated amplifier: answers device commands from local state, runs a Generator for FENVEZA or
    /// impedance data, and enqueues a status packet every second. Counters, segments, status and
    /// setup are read back from files at construction, so a restart resumes where it stopped.
    /// </summary>
    public class MockAmplifier : ConnectionBase
    {
        private static log4net.ILog _logger = LogManager.GetLogger(typeof(MockAmplifier));

        /// <summary>
        /// Built from the MockAmp app setting; holds setup, status, exam info, the latest sample
        /// counter and the current segment, plus the file reads and writes this class calls on it.
        /// </summary>
        State _state;
        /// <summary>
        /// Active data source; null until a recording command or power-loss recovery starts one,
        /// and replaced on each recording command.
        /// </summary>
        Generator _generator;
        /// <summary>
        /// Calls _StatusTimer_Elapsed every second until _Dispose disposes it.
        /// </summary>
        Timer _statusTimer;
        /// <summary>
        /// Started in the constructor and never stopped; its millisecond reading throttles how
        /// often the sample counter is written to file.
        /// </summary>
        Stopwatch _watch = new Stopwatch();
        /// <summary>
        /// Simulated storage: _maxRemainingMB is reported as internal_storage_mb and _remainingMB
        /// counts down from it and wraps, see _StatusTimer_Elapsed.
        /// </summary>
        int _maxRemainingMB;
        int _remainingMB;
        /// <summary>
        /// Simulated battery percentage; counts down once per status tick and wraps.
        /// </summary>
        int _batteryLevel;
        /// <summary>
        /// Stopwatch reading, in ms, at the last sample-counter write.
        /// </summary>
        long _elapsed;
        /// <summary>
        /// Unix epoch in UTC, the base for _GetSecSinceEpoch.
        /// </summary>
        static DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        Random _rnd = new Random();
        /// <summary>
        /// Status ticks since the last trigger event; only advanced when State.IsAnt() holds.
        /// </summary>
        int _triggerCount;

        public MockAmplifier()
        {
            _batteryLevel = 100;
            _maxRemainingMB = 30;
            _remainingMB = (UInt16)_maxRemainingMB;

            var programDataForMockAmp = ConfigurationManager.AppSettings["MockAmp"];
            _state = new State(programDataForMockAmp);

            // All four reads happen before _PLR_setStatus, which needs the saved status, setup and
            // counter to restart a generator where it stopped.
            _state.ReadLatestSampleCounterFromFile();
            _state.ReadCurrentDataSegmentfromFile();
            _state.ReadCurrentAmplifierStatusFromFile();
            _state.ReadAmplifierSetupFromFile();

            // Any generator is restarted before the timer starts, so the first status packet
            // already sees a running source.
            _PLR_setStatus();
            AutoResetEvent autoEvent = new AutoResetEvent(true);
            // First tick after 1000 ms, then every 1000 ms, on a thread-pool thread.
            _statusTimer = new Timer(_StatusTimer_Elapsed, autoEvent, 1000, 1000);
            _watch.Start();
        }


        /// <summary>
        /// There is no link to open, so connecting always succeeds.
        /// </summary>
        protected override bool _Connect()
        {
            return true;
        }

        /// <summary>
        /// Disposes the generator before the timer and nulls both fields, so a second call finds
        /// nothing left to dispose.
        /// </summary>
        protected override void _Dispose()
        {
            if (_generator != null)
            {
                _generator.Dispose();
                _generator = null;
            }
            if (_statusTimer != null)
            {
                _statusTimer.Dispose();
                _statusTimer = null;
            }
        }

        /// <summary>
        /// Configuration is acknowledged but not stored; the request handler below returns a
        /// default AmplifierConfiguration.
        /// </summary>
        protected override void _ProcessAmplifierConfiguration(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessAmplifierConfigurationRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(new AmplifierConfiguration());
        }

        protected override void _ProcessAmplifierSetup(StratusPacket packet, StratusPacket response)
        {
            // Setup changes are refused with amplifier_busy while a recording command is held and
            // the mode is not zero; a false return from SetAmplifierSetup gets the same NACK.
            if (_state.HasRecordingCommand && _state.Status.recording_mode != 0)
            {
                _logger.Debug("Unable to set amplifier setup, amplifier is busy recording.");
                _RespondNack(response, NackStatus.amplifier_busy);
                return;
            }
            if (_state.SetAmplifierSetup((AmplifierSetup)packet.GetPayload()))
            {
                // Echoes the setup as State formats it after storing it.
                response.SetPayload(_state.GetAmplifierSetupResponse());
            }
            else
            {
                _RespondNack(response, NackStatus.amplifier_busy);
            }
        }

        protected override void _ProcessAmplifierSetupRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(_state.GetAmplifierSetupResponse());
        }

        protected override void _ProcessAmplifierStatusRequest(StratusPacket packet, StratusPacket response)
        {
            // Returns the status last stored, which the status timer refreshes every second.
            response.SetPayload(_state.Status);
        }

        protected override void _ProcessAmplifierVersionInfoRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(_state.GetVersionInfo());
        }

        protected override void _ProcessAuthenticationKey(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessAvailableWifiNetworksRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(new AvailableWifiNetworks());
        }

        protected override void _ProcessCalibration(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessDaisyChainRequest(StratusPacket packet, StratusPacket response)
        {
            DaisyChain dc = new DaisyChain();
            response.SetPayload(dc);
        }

        protected override void _ProcessDataSegmentRequest(StratusPacket packet, StratusPacket response)
        {
            // Read from the segment file on each request, so it includes every segment closed by
            // _SetEndOfCurrentDataSegment.
            var dataSegmentInfo = _state.GetDataSegmentInfoFromFile();
            response.SetPayload(dataSegmentInfo);
        }

        protected override void _ProcessDeblock(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        /// <summary>
        /// State handles the end of recording and any generator is disposed before the ACK; the
        /// open data segment is not closed here.
        /// </summary>
        protected override void _ProcessEndOfRecording(StratusPacket packet, StratusPacket response)
        {
            _logger.Debug("End of recording.");
            _state.ProcessEndOfRecording();
            if (_generator != null)
            {
                _generator.Dispose();
            }
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessExamInfo(StratusPacket packet, StratusPacket response)
        {
            // Same busy rule as for amplifier setup: no exam change while a recording command is
            // held with a non-zero mode.
            if (_state.HasRecordingCommand && _state.Status.recording_mode != 0)
            {
                _logger.Debug("Unable to set exam ID, amplifier is busy recording.");
                _RespondNack(response, NackStatus.amplifier_busy);
                return;
            }
            _state.SetExamInfo((ExamInfo)packet.GetPayload());
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessExamInfoRequest(StratusPacket packet, StratusPacket response)
        {
            // A null exam_id counts as no exam info and is answered with configuration_not_found.
            if (_state.ExamInfo.exam_id == null)
            {
                _logger.Debug("Exam info does not exist in Mock.");
                _RespondNack(response, NackStatus.configuration_not_found);
                return;
            }
            response.SetPayload(_state.ExamInfo);
        }

        protected override void _ProcessHostInfoRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(new HostInfo());
        }

        protected override void _ProcessImpedanceConfiguration(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessImpedanceThreshold(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessInterfaceSetup(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessInterfaceSetupRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(new InterfaceSetup());
        }

        protected override void _ProcessNetworkStatusRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(new NetworkStatusInfo());
        }

        /// <summary>
        /// Setting the OS time is refused; only the request form answers, with a default OSTime.
        /// </summary>
        protected override void _ProcessOSTime(StratusPacket packet, StratusPacket response)
        {
            _RespondNack(response, NackStatus.subcommand_not_supported);
        }

        protected override void _ProcessOSTimeRequest(StratusPacket packet, StratusPacket response)
        {
            response.SetPayload(new OSTime());
        }

        protected override void _ProcessPing(StratusPacket packet, StratusPacket response)
        {
            Pong pong = new Pong();
            // Whole seconds since the Unix epoch and the current sample counter; host_time is left
            // at 0.
            pong.timestamp = _GetSecSinceEpoch();
            pong.sample_counter = _state.LatestSampleCounter;
            pong.host_time = 0;
            response.SetPayload(pong);
        }

        protected override void _ProcessRecordingCommand(StratusPacket packet, StratusPacket response)
        {
            // Exam info must exist (else configuration_not_found), then amplifier setup (else
            // amplifier_setup_not_found); only then does the mode change.
            if (_state.HasExamInfo)
            {
                if (_state.HasAmplifierSetup)
                {
                    // Mode and flags are copied from the command into the status, which is stored
                    // back and written to file after the branch.
                    AmplifierStatus status = _state.Status;
                    RecordingCommand recordingCommand = (RecordingCommand)packet.GetPayload();
                    status.recording_mode = recordingCommand.recording_mode;
                    status.operation_flags = recordingCommand.operation_flags;
                    // Any running generator is disposed first, so each branch starts with no
                    // active source; the stop branch leaves it that way.
                    if(_generator != null)
                    {
                        _generator.Dispose();
                    }
                    Ack ack = new Ack();
                    if (status.recording_mode == (byte)RecordingMode.fenveza)
                    {
                        // Opens a segment at the current sample counter, and the generator then
                        // counts on from that same value at the stored sampling rate and input
                        // count.
                        _SetBeginningOfCurrentDataSegment();
                        _generator = new Generator(_state.AmplifierType, _state.LatestSampleCounter, _state.AmplifierSetup.header.sampling_rate, _state.AmplifierSetup.header.input_count, DataType.fenveza);
                        // Data packets go to the response queue, and gaps close the open segment
                        // and open the next one.
                        _generator.DataReady += _Generator_DataReady;
                        _generator.DataGap += _Generator_Gap;
                        ack.status = (byte)Ack.RecordingCommand_Status.fenveza_started; // FENVEZA Mode
                        _logger.Debug("FENVEZA mode started");
                    }
                    else if (status.recording_mode == (byte)RecordingMode.impedance)
                    {
                        // Impedance ends the open FENVEZA segment. The generator runs at a fixed rate
                        // of 1 and uses the same sample counter.
                        _SetEndOfCurrentDataSegment(_state.LatestSampleCounter);

                        // Example: an input_count of 8 on StatX24 gives the impedance generator 9
                        // inputs.
                        int inputCount = _state.AmplifierSetup.header.input_count;
                        if (_state.AmplifierType == SDKAmplifiers.StatX24)
                        {
                            inputCount++; // mock adds an extra input for ground input
                        }
                        _generator = new Generator(_state.AmplifierType, _state.LatestSampleCounter, 1, inputCount, DataType.impedance);
                        _generator.DataReady += _Generator_DataReady;
                        _generator.DataGap += _Generator_Gap;
                        ack.status = (byte)Ack.RecordingCommand_Status.impedance_started;
                        _logger.Debug("Impedance started.");

                    }
                    else
                    {   // stop          
                        // Closes the open segment at the current counter and, with no restart
                        // offset, leaves no segment open.
                        _SetEndOfCurrentDataSegment(_state.LatestSampleCounter); 
                        ack.status = (byte)Ack.RecordingCommand_Status.recording_stopped;
                        _logger.Debug("Recording stopped.");
                    }
                    response.SetPayload(ack);
                    // Stored back and persisted, so a restart resumes this mode through
                    // _PLR_setStatus.
                    _state.Status = status;
                    _state.WriteCurrentAmplifierStatusToFile();
                }
                else
                {
                    _logger.Debug("Cannot start. No amplifier setup");
                    _RespondNack(response, NackStatus.amplifier_setup_not_found);
                }
            }
            else
            {
                // Reached when exam info is missing; the NACK sent is configuration_not_found.
                _logger.Debug("Cannot start. No amplifier setup.");
                _RespondNack(response, NackStatus.configuration_not_found);
            }
        }

        protected override void _ProcessRemoveData(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessSendSerialData(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessSerialInterfaceConfiguration(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessTriggerOutputConfiguration(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        // The mock has no link of its own: the address is taken as is and it always counts as connected.
        protected override void _ProcessSetIPaddressForConnection(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessGetConnectionTcpStatus(StratusPacket packet, StratusPacket response)
        {
            // Reports a connected client in every case.
            response.SetPayload(new ConnectionTcpStatus() { client_connected = 1 });
        }

        protected override void _ProcessParameterInfoRequest(StratusPacket packet, StratusPacket response)
        {
            _RespondNack(response, NackStatus.subcommand_not_supported);
        }

        protected override void _ProcessUnknownPacket(StratusPacket packet, StratusPacket response)
        {
            _RespondNack(response, NackStatus.subcommand_not_supported);
        }

        protected override void _ProcessUpdateFirmware(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessWifiConnect(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        protected override void _ProcessWifiForget(StratusPacket packet, StratusPacket response)
        {
            _RespondAck(response, AckStatus.ok);
        }

        /// <summary>
        /// Runs once a second: takes the stored status, fills in simulated storage, battery and the
        /// current sample counter, stores it back, queues it as an unsolicited packet, then checks
        /// for a trigger event.
        /// </summary>
        private void _StatusTimer_Elapsed(object sender)
        {
            StratusPacket packet = new StratusPacket();
            AmplifierStatus status = _state.Status;
            status.internal_storage_mb = (UInt16)_maxRemainingMB;
            // remaining_mb cycles 29 down to 1: at 1 the value resets to 30 and the decrement
            // below makes it 29.
            if (_remainingMB == 1)
            {
                _remainingMB = (UInt16)_maxRemainingMB;
            }
            _remainingMB--;
            status.remaining_mb = (UInt16)_remainingMB;
            status.sample_counter = _state.LatestSampleCounter;
            // battery_level runs 99 down to 0 on the first pass, then 100 down to 0: at 0 it
            // resets to 101 before the decrement.
            if (_batteryLevel == 0)
            {
                _batteryLevel = 101;
            }

            _batteryLevel--;
            status.battery_level = (byte)_batteryLevel;
            _state.Status = status;
            packet.SetPayload(status);
            // Goes into the same queue as command responses and generator data.
            _responseQueue.Enqueue(packet);
            _SendEventTriggerIfAppropriate();
        }

        private void _SendEventTriggerIfAppropriate()
        {
            if(_state.IsAnt())
            {
                // The post-increment compares the old value, so an event goes out on the 31st tick
                // (old value 30) and the count restarts at 0, about one trigger every 31 seconds.
                if (_triggerCount++ == 30)
                {
                    SelraLor.Packets.StratusPacket packet = new SelraLor.Packets.StratusPacket();
                    SelraLor.Packets.Event e = new SelraLor.Packets.Event();
                    e.event_type_id = (byte)Event.Type.Trigger;
                    e.sample_counter = _state.LatestSampleCounter;
                    // info is 0 to 254, since Random.Next excludes its upper bound.
                    e.info = (byte)_rnd.Next(0, 255);
                    packet.SetPayload(e);
                    _responseQueue.Enqueue(packet);
                    _triggerCount = 0;
                }
            }
        }

        /// <summary>
        /// Raised by the generator: queues the data packet and advances the shared sample counter
        /// to the last sample in it, which ping, status and segment code then read.
        /// </summary>
        private void _Generator_DataReady(object sender, Generator.EventDataArgs e)
        {
            _responseQueue.Enqueue(e.Data);
            _state.LatestSampleCounter = e.LastSampleCounter;
            // Persists the counter at most once per 100 ms of stopwatch time, on a pool task so
            // the callback does not wait for the file write. Example: events at 50, 120 and 180 ms
            // write only at 120; the next write needs more than 220 ms.
            if (_watch.ElapsedMilliseconds - _elapsed > 100)
            {
                Task.Run(() => _state.WriteLatestSampleCounterToFile());
                _elapsed = _watch.ElapsedMilliseconds;
            }
        }

        private void _Generator_Gap(object sender, Generator.EventGapArgs e)
        {
            // A gap closes the open segment at e.SampleCounter and opens the next one e.Length
            // samples later.
            _SetEndOfCurrentDataSegment(e.SampleCounter, e.Length);
        }

        /// <summary>
        /// Opens a segment at the current counter and time with length 0, and persists it so a
        /// restart keeps it open.
        /// </summary>
        private void _SetBeginningOfCurrentDataSegment()
        {
            DataSegment segment;
            segment.time_stamp = _GetSecSinceEpoch();
            segment.sample_counter = _state.LatestSampleCounter;
            segment.segment_length = 0;
            _state.CurrentDataSegment = segment;
            _state.WriteCurrentDataSegmentToFile();
        }

        /// <summary>
        /// Closes the open segment at endAt, appends it to the segment list in the segment-info
        /// file, then either marks no segment open (alsoStartNewAfter 0) or opens one
        /// alsoStartNewAfter samples after endAt. Example: a segment opened at 1000 and a gap at
        /// 4000 of 250 samples store a length of 3000 and open the next at 4250.
        /// </summary>
        private void _SetEndOfCurrentDataSegment(ulong endAt, int alsoStartNewAfter = 0)
        {
            DataSegment lastOpenSegment = _state.CurrentDataSegment;
            // UInt64.MaxValue - 1 is the marker this method writes for no open segment, so with
            // none open there is nothing to close.
            if (lastOpenSegment.sample_counter == UInt64.MaxValue - 1)
            {
                return; // not started
            }

            // Length is the number of samples from the segment start to endAt.
            if (endAt > lastOpenSegment.sample_counter)
            {
                lastOpenSegment.segment_length = endAt - lastOpenSegment.sample_counter;
            }
            else
            {
                // skipped some samples from last segment. end segment since this things stops anyway.
                lastOpenSegment.segment_length = 0;
                _logger.Error("Ending segment before it was started. Setting segment length to zero.");
            }
            DataSegmentInfo info = new DataSegmentInfo();
            info.segments = new System.Collections.Generic.List<DataSegment>();

            // The whole list is rebuilt: previous segments are copied from file, the count is one
            // more than the stored count, and the file is rewritten; a null read starts from a
            // count of 0.
            DataSegmentInfo previousInfo = _state.ReadDataSegmentInfoFromFile();
            if (previousInfo == null)
            {
                previousInfo = new DataSegmentInfo();
                previousInfo.header.segment_count = 0;
            }
            info.header.segment_count = (ushort)(previousInfo.header.segment_count + 1);

            if (previousInfo.segments != null)
            {
                foreach (DataSegment segment in previousInfo.segments)
                {
                    info.segments.Add(segment);
                }
            }
            info.segments.Add(lastOpenSegment);
            _state.WriteDataSegmentInfoToFile(info);

            // The not-started marker is also written to the segment file, so a restart does not
            // reopen the closed segment.
            if (alsoStartNewAfter == 0)
            {
                DataSegment notStartedSegment;
                notStartedSegment.time_stamp = 0;
                notStartedSegment.sample_counter = UInt64.MaxValue - 1;
                notStartedSegment.segment_length = 0;
                _state.CurrentDataSegment = notStartedSegment;
            }
            else
            {
                // start new segment after "alsoStartNewAfter" samples from the "endAt" sample.
                DataSegment currentSegment;
                currentSegment.time_stamp = _GetSecSinceEpoch();
                currentSegment.segment_length = 0;
                currentSegment.sample_counter = (endAt + (ulong)alsoStartNewAfter);
                _state.CurrentDataSegment = currentSegment;
            }
            // Written in both branches, so the file always matches the segment now held in State.
            _state.WriteCurrentDataSegmentToFile();
        }

        /// <summary>
        /// Power-loss recovery at construction: for a saved FENVEZA or impedance mode it restarts a
        /// generator from the saved counter with the same parameters as _ProcessRecordingCommand,
        /// without touching segments; any other mode starts nothing.
        /// </summary>
        void _PLR_setStatus()
        {
            AmplifierStatus status = _state.Status;

            if (status.recording_mode == (byte)RecordingMode.fenveza)
            {
                _logger.Info("Mock FENVEZA mode started in powerloss recovery");
                _generator = new Generator(_state.AmplifierType, _state.LatestSampleCounter, _state.AmplifierSetup.header.sampling_rate, _state.AmplifierSetup.header.input_count, DataType.fenveza);
                _generator.DataReady += _Generator_DataReady;
                _generator.DataGap += _Generator_Gap;                
            }
            else if (status.recording_mode == (byte)RecordingMode.impedance)
            {
                _logger.Info("Mock Impedance started in powerloss recovery");

                int inputCount = _state.AmplifierSetup.header.input_count;

                if (_state.AmplifierType == SDKAmplifiers.StatX24)
                {
                    inputCount++; // mock adds an extra input for ground input
                }
                _generator = new Generator(_state.AmplifierType, _state.LatestSampleCounter, 1, inputCount, DataType.impedance);
                _generator.DataReady += _Generator_DataReady;
                _generator.DataGap += _Generator_Gap;

            }

            _state.Status = status;
        }

        private static double _GetSecSinceEpoch()
        {
            // Ticks divided by 10,000,000 in integer arithmetic, so the result is a whole number
            // of seconds.
            return (DateTime.UtcNow - _epoch).Ticks / 10000000;
        }
    }
}
