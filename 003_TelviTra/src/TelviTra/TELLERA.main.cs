/*
 * Drives a group of amplifiers over TCP on behalf of an SDK caller. Connect starts a worker thread
 * that loops every 10 ms: it reconnects when needed, checks amplifier serial numbers, resumes or
 * restarts sampling, drains telegrams and data packets from each amplifier, and runs any SDK
 * command waiting in _A_SDK_Commands. The same thread pushes data, event and once-per-second
 * status packets into the caller's shared response queue. Commands go out as telegrams, and the
 * thread then polls incoming telegrams until the reply helper in _TCP_Connections has a reply from
 * every amplifier or times out. Shared state lives in _state and _TCP_Connections, and
 * _timeOfConnect is the flag Connect polls.
 */
using log4net;
using SybeTix;
using SelraLor;
using SelraLor.Packets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace TelviTra
{
    /// <summary>
    /// Implements ISimpleAmplifier. Public methods either read _state directly or hand work to the
    /// worker thread through _A_SDK_Commands. Every telegram exchange runs on the worker thread, so
    /// _TCP_Connections is only driven from there once Connect has started it.
    /// </summary>
    public class TELLERA_Amplifiers_main : ISimpleAmplifier
    {
        /// <summary>
        /// Queue owned by the caller and passed in through the constructor. The worker enqueues
        /// data packets, event packets and periodic status packets here, and the caller dequeues
        /// them from its own thread.
        /// </summary>
        protected ConcurrentQueue<CyverixPacket> _responseQueue;

        /// <summary>
        /// Amplifier count. It bounds every per-amplifier loop and sizes the packet-count array, so
        /// amplifier indices run from 0 to this value minus one.
        /// </summary>
        protected uint _number_of_amplifiers;

        protected uint _data_port_of_first_amplifier;

        /// <summary>
        /// A single object covers every amplifier. It also owns ReplyHelper, which records which
        /// reply kind is awaited, its timeout, and which amplifiers have answered.
        /// </summary>
        protected TELLERA_TCP_Connection _TCP_Connections;

        /// <summary>
        /// Holds everything learned from the amplifiers and from SDK commands: record state,
        /// status, setup, exam info, data queues, events and sample counters.
        /// </summary>
        protected TELLERA_Amplifiers_State _state;

        /// <summary>
        /// Replaced with a new thread on each Connect. Disposing and a failed Connect wait on it
        /// through Helpers.WaitForThreadExitOrAbort.
        /// </summary>
        protected Thread _workThreadHandle;

        /// <summary>
        /// Chosen once in the constructor to match the packet layout. Every data packet read from
        /// any amplifier passes through it.
        /// </summary>
        protected TELLERA_Callback_ProcessDataPacket _process_data_packet;

        /// <summary>
        /// Keeps the connection-attempt log line to one entry per 60 s, because a connection
        /// attempt can be made on every pass of the worker loop.
        /// </summary>
        protected Stopwatch _tryConnectLoggingTimer = Stopwatch.StartNew();

        /// <summary>
        /// Relative path of the serial-number file. It is written when exam info is set, read when
        /// checking amplifiers after a connect, and removed at end of recording or when no exam is
        /// running.
        /// </summary>
        protected string FN_TELLERA_SerialNumbers { get; set; } = "TELLERA_SerialNumbers.bin";

        /// <summary>
        /// The worker loop runs while this is true. Connect sets it before starting the thread, and
        /// a failed Connect or Disposing clears it to end the loop.
        /// </summary>
        protected bool _shouldRun = true;

        /// <summary>
        /// Stays at DateTime.MinValue until the first successful amplifier connect. Connect polls
        /// it to learn that the worker connected, and later connects use a non-MinValue value to
        /// raise a reconnect event.
        /// </summary>
        protected DateTime _timeOfConnect = DateTime.MinValue;

        /// <summary>
        /// Measures the time since the last state query or data resume. A ping goes out only after
        /// _ping_interval_ms passes without such traffic.
        /// </summary>
        protected Stopwatch _pingTimer = Stopwatch.StartNew();

        /// <summary>
        /// Paces the status packet sent to the SDK to one every 1000 ms or more.
        /// </summary>
        protected Stopwatch _sdk_statusTimer = Stopwatch.StartNew();

        /// <summary>
        /// Counts data errors reported by _state. The worker reconnects when more than 50 errors
        /// fall within the last minute.
        /// </summary>
        protected DataErrorCounter _dataErrorCounter = new DataErrorCounter();

        /// <summary>
        /// While sampling, a gap longer than 15 s since the last data packet makes the worker close
        /// the connection and reconnect, and the reconnect path then resumes the data transfer.
        /// </summary>
        protected readonly long _data_timeout_ms = 15000L;

        /// <summary>
        /// Time allowed for all amplifiers to answer one try of a command. With _cmd_retry at 10, a
        /// command that never gets a full set of replies waits about 10 × 300 = 3000 ms before
        /// giving up.
        /// </summary>
        protected readonly long _cmd_timeout_ms = 300L;

        /// <summary>
        /// Single wait, with no retry, for the record-state commands: clear record state, start
        /// sampling and stop sampling.
        /// </summary>
        protected readonly long _cmd_rec_timeout_ms = 2000L;

        protected readonly int _cmd_retry = 10;

        /// <summary>
        /// The ping is sent only when no reply is being awaited and this much time has passed since
        /// the ping timer was last restarted.
        /// </summary>
        protected readonly long _ping_interval_ms = 10000L;

        /// <summary>
        /// Mailbox between the caller and the worker. Execute_A_Command posts into it, and the
        /// worker takes the command and stores the response.
        /// </summary>
        protected A_SDK_Commands _A_SDK_Commands = new A_SDK_Commands();

        private static log4net.ILog _logger = LogManager.GetLogger(typeof(TELLERA_Amplifiers_main));

        /// <summary>
        /// Derived from the SDK recording command. It decides the test signal that _StartSampling
        /// sends with the IMP telegram.
        /// </summary>
        protected enum TELLERA_Mode
        {
            FENVEZA,
            Impedance,
            Calibration
        }

        /// <summary>
        /// Builds the state before the TCP connection, because the connection is sized from the
        /// state's data packet descriptor. The delegate is then picked to match that descriptor's
        /// packet type.
        /// </summary>
        public TELLERA_Amplifiers_main(uint number_of_amplifiers, uint data_port_of_first_amplifier, uint number_of_headboxes, HeadBoxType headBoxType, ConcurrentQueue<CyverixPacket> responseQueue)
        {
            _logger.Debug($"TELLERA_Amplifiers_main - ctor - num.amps={number_of_amplifiers}" + $", first port={data_port_of_first_amplifier}" + $", num.headboxes={number_of_headboxes}, headbox type={headBoxType}.");
            _responseQueue = responseQueue;
            _number_of_amplifiers = number_of_amplifiers;
            _data_port_of_first_amplifier = data_port_of_first_amplifier;
            // Exactly one headbox selects the 32-channel 16-bit layout, and any other count, 0
            // included, selects the 64-channel 16-bit layout. Example: 2 headboxes give
            // D64ch_16bit.
            _state = new TELLERA_Amplifiers_State(_number_of_amplifiers, (number_of_headboxes == 1) ? TELLERA_DataPacketType.D32ch_16bit : TELLERA_DataPacketType.D64ch_16bit, number_of_headboxes, headBoxType);
            _TCP_Connections = new TELLERA_TCP_Connection(_data_port_of_first_amplifier, _number_of_amplifiers, _state.DataPacketDescriptor.DataPacketSize);
            // Maps each packet layout to its deserializer. A new layout needs a case here as well
            // as a handler method.
            switch (_state.DataPacketDescriptor.Type)
            {
                case TELLERA_DataPacketType.D64ch_32bit:
                    _process_data_packet = _Process_TELLERA_DataPacket_64ch_32bit;
                    break;
                case TELLERA_DataPacketType.D64ch_16bit:
                    _process_data_packet = _Process_TELLERA_DataPacket_64ch_16bit;
                    break;
                case TELLERA_DataPacketType.D32ch_32bit:
                    _process_data_packet = _Process_TELLERA_DataPacket_32ch_32bit;
                    break;
                case TELLERA_DataPacketType.D32ch_16bit:
                    _process_data_packet = _Process_TELLERA_DataPacket_32ch_16bit;
                    break;
            }
            // Marshal.SizeOf throws when a struct cannot be marshaled, so a bad layout shows up
            // here at construction. The sizes themselves are not kept.
            Marshal.SizeOf<TELLERA_DataHeader>();
            Marshal.SizeOf<DataPoint_Header>();
            Marshal.SizeOf<DataPoint_32ch_16bit>();
            Marshal.SizeOf<DataPoint_64ch_16bit>();
            Marshal.SizeOf<DataPoint_32ch_32bit>();
            Marshal.SizeOf<DataPoint_64ch_32bit>();
        }

        /// <summary>
        /// Starts a fresh worker thread, then polls every 50 ms until the worker records a
        /// successful connect or timeout_mS runs out. Example: a timeout of 1000 ms allows about 20
        /// polls. On timeout the worker is told to stop and joined. Any exception is logged and the
        /// method returns false.
        /// </summary>
        public bool Connect(long timeout_mS)
        {
            try
            {
                _logger.Debug($"Connect - timeout {timeout_mS} ms");
                // Closes existing connections first, so the new worker finds no client connected
                // and begins with a fresh connect attempt.
                _TCP_Connections.Close();
                _shouldRun = true;
                _workThreadHandle = new Thread(_TELLERA_Comms_WorkThread);
                _workThreadHandle.Name = "EMSworkThread";
                _workThreadHandle.Priority = ThreadPriority.AboveNormal;
                _workThreadHandle.Start(this);
                bool result = false;
                Stopwatch stopwatch = Stopwatch.StartNew();
                while (stopwatch.ElapsedMilliseconds < timeout_mS)
                {
                    if (_timeOfConnect != DateTime.MinValue)
                    {
                        result = true;
                        break;
                    }
                    Thread.Sleep(50);
                }
                // The worker would otherwise keep retrying in the background. Clearing _shouldRun
                // before the join lets its loop exit.
                if (!result)
                {
                    _logger.Debug("Connect - unsuccessful.");
                    _shouldRun = false;
                    Helpers.WaitForThreadExitOrAbort(ref _workThreadHandle, 50, 300);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error("Connect failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Stops the worker before disposing the state, because the worker loop reads and writes
        /// _state on every pass. Exceptions are logged, not thrown.
        /// </summary>
        public void Disposing()
        {
            try
            {
                _logger.Debug("Disposing");
                _shouldRun = false;
                Helpers.WaitForThreadExitOrAbort(ref _workThreadHandle, 50, 300);
                _state.Disposing();
            }
            catch (Exception ex)
            {
                _logger.Error("Disposing failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Only posts the command. The worker runs it in _Handle_A_Command, and only on a pass
        /// where the amplifiers are connected. timeout_mS is passed through to the mailbox
        /// unchanged.
        /// </summary>
        public A_SDK_Response Execute_A_Command(A_SDK_Command command, int timeout_mS = 600)
        {
            return _A_SDK_Commands.Execute_A_Command(command, timeout_mS);
        }

        public AmplifierSetupResponse GetAmplifierSetupResponse()
        {
            return _state.GetAmplifierSetupResponse();
        }

        public AmplifierStatus GetAmplifierStatus()
        {
            // Always reports the amplifiers as connected. The worker's periodic status instead
            // passes the connection state seen on that pass.
            return _state.Get_SDK_AmplifierStatus(isAmplifiersConnected: true);
        }

        public AmplifierVersionInfo GetAmplifierVersionInfo()
        {
            return _state.Get_SDK_AmplifierVersionInfo();
        }

        public ExamInfo GetExamInfo()
        {
            return _state.ExamInfo;
        }

        /// <summary>
        /// Recognises three keys. An unknown key, or a value that does not parse as the key's type,
        /// is ignored with no log entry. Example: "TELLERA_RecordAutoRestartEveryHours" with "6"
        /// sets 6 hours, while "six" leaves the setting unchanged.
        /// </summary>
        public void SetAmplifierSpecialSetting(string key, string value)
        {
            if (key == "TELLERA_EnableRecordAutoRestart")
            {
                if (bool.TryParse(value, out var isEnabled))
                {
                    _state.ScheduledRestartRecording.IsAutoRestartEnabled = isEnabled;
                    _logger.Info($"Set user option: TELLERA_EnableRecordAutoRestart={isEnabled}");
                }
            }
            else if (key == "TELLERA_RecordAutoRestartEveryHours")
            {
                if (int.TryParse(value, out var hours))
                {
                    _state.ScheduledRestartRecording.RestartEveryHours = hours;
                    _logger.Info($"Set user option: TELLERA_RecordAutoRestartEveryHours={hours}");
                }
            }
            else if (key == "TELLERA_BatteryLevelLowEvent" && byte.TryParse(value, out var threshold))
            {
                _logger.Info($"Set user option: TELLERA_BatteryLevelLowEvent={threshold}");
                _state.SetBatteryLowLevelEventThreshold(threshold);
            }
        }

        /// <summary>
        /// Main loop. Each pass runs in this order: connect if needed, handle restarts, check the
        /// data timeout and error count, read telegrams, read data, run a pending SDK command,
        /// forward data packets and events, send status, ping, and handle reply timeouts. Any
        /// exception escaping the loop ends the thread, and the finally block closes the
        /// connections.
        /// </summary>
        protected void _TELLERA_Comms_WorkThread(object thisInstance)
        {
            _logger.Info("_TELLERA_Comms_WorkThread started");
            try
            {
                // Restarting the timers here means the first status packet is due 1 s after start
                // and the first ping about 10 s after start.
                _sdk_statusTimer.Restart();
                _pingTimer.Restart();
                _tryConnectLoggingTimer.Restart();
                bool isConnected = false;
                // Clears any reply expectation left over from a previous worker, so the first
                // command waits on its own replies only.
                _TCP_Connections.ReplyHelper.Reset();
                while (_shouldRun)
                {
                    isConnected = _TCP_Connections.IsClientsConnected();
                    // A connect attempt uses a 300 ms TCP timeout and is repeated on each pass
                    // until it succeeds. The right-hand call only runs while not connected.
                    if (!isConnected && _Try_Connect_TELLERA_amplifiers(300L))
                    {
                        isConnected = true;
                        // On a reconnect after an amplifier error that needs a sampling restart,
                        // the shutdown state is cleared first. Sampling is then restarted over the
                        // connection that was just opened, and continue starts the next pass from
                        // the top.
                        if (_state.IsNeedRestartSamplingOnTELLERAError())
                        {
                            _state.ClearShutdownState();
                            _RestartSampling(isResetConnection: false);
                            continue;
                        }
                        // If sampling was active before the connection dropped, the data transfer
                        // is resumed on the new connection.
                        if (_state.IsEMSsampling)
                        {
                            if (_state.IsRecordingCommand_RecordFENVEZA)
                            {
                                // While recording FENVEZA, data resumes right after the last processed
                                // block (catch-up), so nothing recorded during the drop is lost.
                                _ResumeDataTransfer((uint)_state.LastProcessedDataBlockNumber.Get, isCatchup: true);
                            }
                            else
                            {
                                // When not recording FENVEZA, data resumes from the block just before
                                // the current end of the recording, so the backlog is skipped. A
                                // null length gives block 0. Example: a length of 120 blocks
                                // resumes at block 119.
                                uint blockNumber = (_state.GetRecordingLengthInBlocks() - 1) ?? 0u;
                                _state.SetNextExpectedDataBlockNumber(blockNumber);
                                _ResumeDataTransfer(blockNumber, isCatchup: false);
                            }
                        }
                    }
                    // Checked on every pass, connected or not. A restart for a recording error
                    // reconnects from scratch and also pushes back the next scheduled restart.
                    if (_state.IsAnyAmplifierNeedsRestart())
                    {
                        _logger.Warn("We are restarting sampling because of Recording error");
                        _RestartSampling(isResetConnection: true);
                        _state.ScheduledRestartRecording.SetNextScheduledRestart();
                    }
                    if (isConnected && _state.IsEMSsampling)
                    {
                        // Closing the connection and continuing makes the next pass reconnect.
                        // Because sampling is still marked active, the reconnect path then resumes
                        // the data transfer.
                        if (_TCP_Connections.TimeSinceLastDataPacket_ms() > _data_timeout_ms)
                        {
                            _logger.Warn($"Data timeout ({_data_timeout_ms} ms) - retry connect and resume data transfer.");
                            _TCP_Connections.Close();
                            _state.ClearStartupState();
                            continue;
                        }
                        // Each pass that sees a data error adds one error. Example: when the 51st
                        // error within the last minute arrives, the counter is cleared and the
                        // connection is reset as for a data timeout.
                        if (_state.IsDataError())
                        {
                            _dataErrorCounter.AddError();
                            int lastMinuteErrorCount = _dataErrorCounter.GetLastMinuteErrorCount();
                            if (lastMinuteErrorCount > 50)
                            {
                                _dataErrorCounter.ClearErrors();
                                _TCP_Connections.Close();
                                _state.ClearStartupState();
                                _logger.Warn($"Data error counter ({lastMinuteErrorCount}) - try resume.");
                                continue;
                            }
                        }
                        // A scheduled restart applies only while recording FENVEZA and only while
                        // connected.
                        if (_state.IsRecordingCommand_RecordFENVEZA && _state.ScheduledRestartRecording.IsRestartRecordingNeeded)
                        {
                            _DoScheduledRestartRecording();
                        }
                    }
                    // Telegrams are drained before data on each pass, so state updates are applied
                    // before newly arrived data is queued.
                    _ReadAndProcess_Telegrams_from_all_amplifiers();
                    _ReadAndProcess_Data_from_all_amplifiers();
                    // While disconnected a command stays in the mailbox until a later pass finds
                    // the amplifiers connected.
                    if (isConnected && _A_SDK_Commands.HasCommand)
                    {
                        _Handle_A_Command();
                    }
                    // Returns null when no SDK data packet is ready. Otherwise every returned
                    // packet is forwarded in order.
                    List<CyverixPacket> dataPackets = _state.GetNext_SDK_DataPacket();
                    if (dataPackets != null)
                    {
                        foreach (CyverixPacket dataPacket in dataPackets)
                        {
                            _responseQueue.Enqueue(dataPacket);
                        }
                    }
                    if (_state.HasAnyEvents())
                    {
                        // Every event drained on this pass is stamped with the same latest sample
                        // count and an info byte of 0.
                        List<EventTypeEnum> fromEventQueue = _state.GetFromEventQueue();
                        ulong latestSampleCountValue = _state.LatestSampleCountValue;
                        foreach (EventTypeEnum eventType in fromEventQueue)
                        {
                            _Enqueue_SDK_EventPacket(eventType, latestSampleCountValue, 0);
                        }
                    }
                    // Sent even while disconnected, so the SDK keeps getting the connection state
                    // at least once per second.
                    if (_sdk_statusTimer.ElapsedMilliseconds >= 1000)
                    {
                        _sdk_statusTimer.Restart();
                        CyverixPacket cyverixPacket = new CyverixPacket();
                        cyverixPacket.SetPayload(_state.Get_SDK_AmplifierStatus(isConnected));
                        _responseQueue.Enqueue(cyverixPacket);
                    }
                    // The ping expects a TEL_A_DUMMY reply within 2000 ms. It is sent only when no
                    // other reply is awaited, so it cannot overwrite the expectation of a command
                    // in progress.
                    if (isConnected && !_TCP_Connections.IsWaitingForReplies && _pingTimer.ElapsedMilliseconds >= _ping_interval_ms)
                    {
                        _TX_Ping_and_set_timeout(2000L);
                        _pingTimer.Restart();
                    }
                    // After the timeout is logged the waiting flag is cleared, so a later ping can
                    // be sent again.
                    if (_TCP_Connections.IsReplyTimeout)
                    {
                        _logger.Info("TELLERA amplifier(s) did not respond to packet" + $" ({_TCP_Connections.ExpectedReply}) within timeout\n" + _TCP_Connections.ReplyHelper.GetLogMessage());
                        _TCP_Connections.ResetIsWaitingForReplies();
                    }
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled exception in _TELLERA_Comms_WorkThread", ex);
            }
            finally
            {
                _logger.Debug("finally called");
                _TCP_Connections.Close();
            }
            _logger.Info("_TELLERA_Comms_WorkThread ends");
        }

        /// <summary>
        /// Connection sequence: TCP connect, wait for startup telegrams, query record state and
        /// extended status with retries, interrupt any data transfer, then check serial numbers.
        /// Returns true only after every step passes. A missing state reply or a serial mismatch
        /// closes the connection and clears the startup state. A TCP failure only marks the state
        /// NotConnected.
        /// </summary>
        protected bool _Try_Connect_TELLERA_amplifiers(long timeout_ms)
        {
            try
            {
                if (_tryConnectLoggingTimer.ElapsedMilliseconds > 60000)
                {
                    _logger.Info("_Try_Connect_TELLERA_amplifiers (logged once per minute)");
                    _tryConnectLoggingTimer.Restart();
                }
                if (_TCP_Connections.Connect(timeout_ms))
                {
                    _state.SetConnectionState(TELLERA_ConnectionState.Connecting);
                    _TCP_Connections.ResetTimeSinceLastDataPacket();
                    _TCP_Connections.ReplyHelper.SetWaitForReplies(Telegram.TEL_A_STARTUP, 1500L);
                    // Gives the amplifiers up to 1500 ms to send their startup telegram. The
                    // result is not checked, so the state query below runs either way.
                    _RX_wait_for_responses_from_all_amplifiers(isLogMissingReplies: false, "");
                    if (_GetNewState_wait_with_retry(_cmd_timeout_ms, _cmd_retry))
                    {
                        // Any running data transfer is interrupted as soon as the state is known.
                        // Data only flows again after a later _ResumeDataTransfer, from the worker
                        // loop or a recording command.
                        _StopDataTransfer();
                        bool isSerialNumbersOk = _VerifyConnectedAmplifiersSerialNumbers();
                        _state.IsSerialNumbersOk = isSerialNumbersOk;
                        if (!isSerialNumbersOk)
                        {
                            _TCP_Connections.Close();
                            _state.ClearStartupState();
                            return false;
                        }
                        _state.SetConnectionState(TELLERA_ConnectionState.Connected);
                        // The first connect leaves _timeOfConnect at MinValue and raises no event.
                        // Every later successful connect queues TelleraAutoReconnect.
                        if (_timeOfConnect != DateTime.MinValue)
                        {
                            _state.EnqueueEvent(EventTypeEnum.TelleraAutoReconnect);
                        }
                        _timeOfConnect = DateTime.UtcNow;
                        return true;
                    }
                    _logger.Warn("Did not receive state from all amplifiers.");
                    _TCP_Connections.Close();
                    _state.ClearStartupState();
                }
                else
                {
                    _state.SetConnectionState(TELLERA_ConnectionState.NotConnected);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_Retry_Connect_TELLERA_amplifiers failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns false for any zero serial number, or for a mismatch with the saved file. Returns
        /// true when the file is absent, unreadable (zero amplifiers), or left over while no exam
        /// is being recorded, in which case it is deleted. Exceptions are logged and the method
        /// returns true.
        /// </summary>
        protected bool _VerifyConnectedAmplifiersSerialNumbers()
        {
            try
            {
                TELLERA_SerialNumbers connectedAmplifiersSerialNumbers = _state.GetConnectedAmplifiersSerialNumbers();
                if (connectedAmplifiersSerialNumbers.IsAnySerialNumberZero())
                {
                    _logger.Error($"Amplifier(s) with serial number 0 are not accepted for recording [{connectedAmplifiersSerialNumbers}]");
                    return false;
                }
                if (!ReadWriteToFile.FileExists(FN_TELLERA_SerialNumbers))
                {
                    return true;
                }
                if (!_state.HasExamInfo || !_state.IsRecordingCommand_AnyRecordingMode)
                {
                    _logger.Error("Serial numbers file exists - but we are not recording an exam. Deleting the file and ignoring.");
                    _Delete_ConnectedAmplifiersSerialNumbers_File();
                    return true;
                }
                TELLERA_SerialNumbers ser = TELLERA_SerialNumbers.MakeNew();
                // The freshly made struct is passed along with the file name. A result that
                // reports zero amplifiers is taken as an invalid file below.
                TELLERA_SerialNumbers file = ReadWriteToFile.ReadStructFromFile(FN_TELLERA_SerialNumbers, ser);
                if (file.NumberOfAmplifiers == 0)
                {
                    _logger.Error("Loaded serial numbers file is invalid. Ignoring error.");
                    return true;
                }
                if (connectedAmplifiersSerialNumbers.Compare(ref file) != 0)
                {
                    _logger.Error($"Connected amplifier(s) [{connectedAmplifiersSerialNumbers}]" + $" do not match" + $" expected amplifier(s) serial numbers [{file}]");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_VerifyConnectedAmplifiersSerialNumbers failed. Error: ", ex);
            }
            return true;
        }

        /// <summary>
        /// Saves the amplifiers connected when exam info is set.
        /// _VerifyConnectedAmplifiersSerialNumbers later compares against this file after each
        /// reconnect during the exam.
        /// </summary>
        protected void _Save_ConnectedAmplifiersSerialNumbers_ToFile()
        {
            try
            {
                TELLERA_SerialNumbers connectedAmplifiersSerialNumbers = _state.GetConnectedAmplifiersSerialNumbers();
                _logger.Debug("(Save) Connected amplifier(s): " + connectedAmplifiersSerialNumbers.ToString());
                ReadWriteToFile.WriteStructToFile(connectedAmplifiersSerialNumbers, FN_TELLERA_SerialNumbers);
            }
            catch (Exception ex)
            {
                _logger.Error("_SaveConnectedAmplifiersSerialNumbers failed. Error: ", ex);
            }
        }

        protected void _Delete_ConnectedAmplifiersSerialNumbers_File()
        {
            try
            {
                _logger.Info("Delete ConnectedAmplifiersSerialNumbers File");
                ReadWriteToFile.Remove(FN_TELLERA_SerialNumbers);
            }
            catch (Exception ex)
            {
                _logger.Error("_Delete_ConnectedAmplifiersSerialNumbers_File failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Sets catch-up mode, then discards queued data and buffered stream bytes, so nothing
        /// received before the resume mixes with the resumed blocks. It then asks every amplifier
        /// to continue from blk_no. The data timeout, status timer and ping timer restart whether
        /// or not all replies arrived. Returns whether they did.
        /// </summary>
        protected bool _ResumeDataTransfer(uint blk_no, bool isCatchup)
        {
            try
            {
                _logger.Info("Resume data transfer - block number=" + blk_no.ToString());
                // Catch-up mode is set before the queues are cleared and the telegram is sent, so
                // every block received after the resume is handled in that mode.
                _state.InitiateCatchup(isCatchup);
                _state.ClearDataQueues();
                _TCP_Connections.ClearDataStreamAndBuffers();
                bool result = _TX_CONTINUE_DATA_TRANSFER_wait_with_retry(blk_no, _cmd_timeout_ms, _cmd_retry);
                _TCP_Connections.ResetTimeSinceLastDataPacket();
                _sdk_statusTimer.Restart();
                _pingTimer.Restart();
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error("_ResumeDataTransfer failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Calibration takes precedence over FENVEZA. A command that is neither maps to Impedance.
        /// </summary>
        protected TELLERA_Mode _ConvertRecordingCommandToTELLERA_Mode(RecordingCommand command)
        {
            if (command.IsAnyCalibrationMode)
            {
                return TELLERA_Mode.Calibration;
            }
            if (command.IsAnyFENVEZAMode)
            {
                return TELLERA_Mode.FENVEZA;
            }
            return TELLERA_Mode.Impedance;
        }

        /// <summary>
        /// Resets the sample counter, then clears record state, configures master/slave, CH22 mode
        /// and the test signal, starts sampling and queries state. The individual step results are
        /// not checked. Success means every amplifier reports SS_STARTED after the final state
        /// query. Exceptions are logged and the same state check decides the result.
        /// </summary>
        protected bool _StartSampling(TELLERA_Mode tellera_mode)
        {
            try
            {
                _state.ResetDataSampleCounter();
                _TX_CLEAR_RECORD_STATE_wait(_cmd_rec_timeout_ms);
                _TX_MASTER_SLAVE_wait_with_retry(_cmd_timeout_ms, _cmd_retry);
                _TX_SetCh22mode_wait_with_retry(_state.Ch22Mode, _cmd_timeout_ms, _cmd_retry);
                // With FENVEZA, the impedance/calibration signal is sent with amplitude 0 and
                // frequency 0. Impedance uses a 3, sine, 20 Hz signal; calibration uses 14,
                // rectangle, 1 Hz.
                byte amplitude = 0;
                byte frequency = 0;
                ImpMode mode = ImpMode.Sine;
                if (tellera_mode == TELLERA_Mode.Impedance)
                {
                    amplitude = 3;
                    mode = ImpMode.Sine;
                    frequency = 20;
                }
                else if (tellera_mode == TELLERA_Mode.Calibration)
                {
                    amplitude = 14;
                    mode = ImpMode.Rectangle;
                    frequency = 1;
                }
                _TX_IMP_wait_with_retry(amplitude, mode, frequency, _cmd_timeout_ms, _cmd_retry);
                _TX_START_SAMPLING_wait(_cmd_rec_timeout_ms);
                _GetNewState_wait_with_retry(_cmd_timeout_ms, _cmd_retry);
                // Example: Impedance logs "Amp: 30 uV, Frequency: 20 Hz, Sine wave.", since the
                // amplitude byte 3 is multiplied by 10 for the log. For FENVEZA the signal details
                // are left out of the log.
                string arg = $"Amp: {amplitude * 10} uV, Frequency: {frequency} Hz, {mode} wave.";
                _logger.Info($"{tellera_mode} mode started{((tellera_mode == TELLERA_Mode.FENVEZA) ? "" : arg)}");
            }
            catch (Exception ex)
            {
                _logger.Error("_StartSampling failed. Error: ", ex);
            }
            return _state.AllAmplifiersRecordState == TELLERA_RecordState.SS_STARTED;
        }

        /// <summary>
        /// Sends stop sampling, re-queries state, and reports success only when every amplifier
        /// reads SS_STOPPED. Any other state is logged as an error.
        /// </summary>
        protected bool _StopSampling()
        {
            TELLERA_RecordState recordState = TELLERA_RecordState.SS_STOPPED;
            try
            {
                _TX_STOP_SAMPLING_wait(_cmd_rec_timeout_ms);
                _GetNewState_wait_with_retry(_cmd_timeout_ms, _cmd_retry);
                recordState = _state.AllAmplifiersRecordState;
                if (recordState != TELLERA_RecordState.SS_STOPPED)
                {
                    _logger.Error("Recording state unexpected - should be " + $"{TELLERA_RecordState.SS_STOPPED} but is {recordState}.");
                }
                else
                {
                    _logger.Info("Stopped");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_StopSampling failed. Error: ", ex);
            }
            return recordState == TELLERA_RecordState.SS_STOPPED;
        }

        /// <summary>
        /// Sends the interrupt only while clients are connected. Otherwise it does nothing.
        /// </summary>
        protected void _StopDataTransfer()
        {
            try
            {
                if (_TCP_Connections.IsClientsConnected())
                {
                    _logger.Info("Stop data transfer from amplifier.");
                    _TX_INTERRUPT_DATA_TRANSFERE_wait_with_retry(_cmd_timeout_ms, _cmd_retry);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_StopDataTransfer failed. Error: ", ex);
            }
        }

        /// <summary>
        /// The restart flag in the state is held for the whole sequence and cleared in finally,
        /// even on exceptions. A failed reconnect is logged, but stop and start are still
        /// attempted. Sampling always restarts in FENVEZA mode, with a new sample-count offset,
        /// from block 0 with no catch-up. Success and failure are each reported to the SDK.
        /// </summary>
        protected void _RestartSampling(bool isResetConnection)
        {
            try
            {
                _logger.Info($"Restart recording intiated (isResetConnection={isResetConnection}).");
                _state.RestartRecordingState.Set(isRestartRecording: true);
                _StopDataTransfer();
                if (isResetConnection)
                {
                    _TCP_Connections.Close();
                    _state.ClearStartupState();
                    // Reconnecting here allows 5000 ms for the TCP connect instead of the 300 ms
                    // used on each pass of the worker loop.
                    if (!_Try_Connect_TELLERA_amplifiers(5000L))
                    {
                        _logger.Fatal("Connecting to amplifier(s) failed. Can't restart recording.");
                    }
                }
                _StopSampling();
                if (_StartSampling(TELLERA_Mode.FENVEZA))
                {
                    _state.CalculateNextSDKSampleCountOffset();
                    _ResumeDataTransfer(0u, isCatchup: false);
                    // The restarted event carries the newly computed SDK sample-count offset
                    // rather than the latest sample count.
                    _Enqueue_SDK_EventPacket(EventTypeEnum.TelleraRecordingRestarted, _state.SDKSampleCountOffset.Get);
                }
                else
                {
                    _logger.Error("Restart recording failed for one or more amplifiers.");
                    _state.EnqueueEvent(EventTypeEnum.TelleraRecordingStateError);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_RestartRecording failed. Error: ", ex);
                _state.EnqueueEvent(EventTypeEnum.TelleraRecordingStateError);
            }
            finally
            {
                _state.RestartRecordingState.Set(isRestartRecording: false);
            }
        }

        /// <summary>
        /// The event is stamped with the sample count reached before the restart. After the
        /// restart, the next scheduled restart time is set.
        /// </summary>
        protected void _DoScheduledRestartRecording()
        {
            try
            {
                _logger.Info("Performing scheduled restart recording.");
                _Enqueue_SDK_EventPacket(EventTypeEnum.TelleraScheduledRestartRecording, _state.LatestSampleCountValue);
                _RestartSampling(isResetConnection: false);
                _state.ScheduledRestartRecording.SetNextScheduledRestart();
            }
            catch (Exception ex)
            {
                _logger.Error("_DoScheduledRestartRecording failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Reads at most one buffer per amplifier per call. A buffer can hold several telegrams,
        /// which _Process_Telegram_Packets splits.
        /// </summary>
        protected void _ReadAndProcess_Telegrams_from_all_amplifiers()
        {
            try
            {
                for (uint ampNo = 0u; ampNo < _number_of_amplifiers; ampNo++)
                {
                    TELLERA_Telegram_buffer telegramBuffer = _TCP_Connections.ReadTelegram(ampNo);
                    if (telegramBuffer != null)
                    {
                        _Process_Telegram_Packets(telegramBuffer);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_ReadAndProcess_Telegrams_from_all_amplifiers failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Drains each amplifier in turn. Amplifiers after 0 stop once they have given as many
        /// packets as amplifier 0 did in this call, which keeps the amplifiers in step. Example:
        /// amplifier 0 gives 3 packets, so amplifier 1 stops after its 3rd. If amplifier 0 gives
        /// none, the equality never holds and amplifier 1 is drained fully. Returns amplifier 0's
        /// count.
        /// </summary>
        protected uint _ReadAndProcess_Data_from_all_amplifiers()
        {
            uint[] packetCounts = new uint[_number_of_amplifiers];
            try
            {
                for (uint ampNo = 0u; ampNo < _number_of_amplifiers; ampNo++)
                {
                    TELLERA_Data_Packet_buffer data;
                    while ((data = _TCP_Connections.ReadDataPacket(ampNo)) != null)
                    {
                        packetCounts[ampNo]++;
                        _process_data_packet(data);
                        if (ampNo != 0 && packetCounts[ampNo] == packetCounts[0])
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_ReadAndProcess_Data_from_all_amplifiers failed. Error: ", ex);
            }
            return packetCounts[0];
        }

        /// <summary>
        /// Deserializes the raw buffer into the layout struct, tags it with the amplifier number,
        /// and queues it in the state. A packet that fails is logged and dropped.
        /// </summary>
        private void _Process_TELLERA_DataPacket_64ch_32bit(TELLERA_Data_Packet_buffer data)
        {
            try
            {
                TELLERA_Data_64ch_32bit dataPacket = Serialization.Deserialize<TELLERA_Data_64ch_32bit>(data.Buffer);
                TELLERA_Data telleraData = TELLERA_Data.MakeNew(data.AmplifierNumber, dataPacket);
                _state.QueueData(telleraData);
            }
            catch (Exception ex)
            {
                _logger.Error("_Process_TELLERA_DataPacket_64ch_32bit failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Same steps as the 64-channel 32-bit handler, for the 64-channel 16-bit layout.
        /// </summary>
        private void _Process_TELLERA_DataPacket_64ch_16bit(TELLERA_Data_Packet_buffer data)
        {
            try
            {
                TELLERA_Data_64ch_16bit dataPacket = Serialization.Deserialize<TELLERA_Data_64ch_16bit>(data.Buffer);
                TELLERA_Data telleraData = TELLERA_Data.MakeNew(data.AmplifierNumber, dataPacket);
                _state.QueueData(telleraData);
            }
            catch (Exception ex)
            {
                _logger.Error("_Process_TELLERA_DataPacket_64ch_32bit failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Same steps as the 64-channel 32-bit handler, for the 32-channel 16-bit layout.
        /// </summary>
        private void _Process_TELLERA_DataPacket_32ch_16bit(TELLERA_Data_Packet_buffer data)
        {
            try
            {
                TELLERA_Data_32ch_16bit dataPacket = Serialization.Deserialize<TELLERA_Data_32ch_16bit>(data.Buffer);
                TELLERA_Data telleraData = TELLERA_Data.MakeNew(data.AmplifierNumber, dataPacket);
                _state.QueueData(telleraData);
            }
            catch (Exception ex)
            {
                _logger.Error("_Process_TELLERA_DataPacket_32ch_16bit failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Same steps as the 64-channel 32-bit handler, for the 32-channel 32-bit layout.
        /// </summary>
        private void _Process_TELLERA_DataPacket_32ch_32bit(TELLERA_Data_Packet_buffer data)
        {
            try
            {
                TELLERA_Data_32ch_32bit dataPacket = Serialization.Deserialize<TELLERA_Data_32ch_32bit>(data.Buffer);
                TELLERA_Data telleraData = TELLERA_Data.MakeNew(data.AmplifierNumber, dataPacket);
                _state.QueueData(telleraData);
            }
            catch (Exception ex)
            {
                _logger.Error("_Process_TELLERA_DataPacket_32ch_16bit failed. Error: ", ex);
            }
        }

        /// <summary>
        /// The state builds the packet from the event type, sample count and info byte, and it
        /// joins the same queue as data and status packets.
        /// </summary>
        private void _Enqueue_SDK_EventPacket(EventTypeEnum ev_type, ulong smpl_cntr, byte info_byte = 0)
        {
            try
            {
                _logger.Info("_Enqueue_SDK_EventPacket: " + ev_type.ToString());
                CyverixPacket cyverixPacket = _state.Make_SDK_EventPacket(ev_type, smpl_cntr, info_byte);
                _responseQueue.Enqueue(cyverixPacket);
            }
            catch (Exception ex)
            {
                _logger.Error("_Enqueue_SDK_EventPacket failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Takes one command, dispatches it, and always stores a response in finally, so the
        /// mailbox gets an answer even when a handler throws. An unknown command kind keeps the
        /// None response and is logged. An exception turns the response into Error.
        /// </summary>
        protected void _Handle_A_Command()
        {
            A_SDK_Response response = A_SDK_Response.MakeNew(A_RspType.None);
            try
            {
                A_SDK_Command command = _A_SDK_Commands.GetCommand();
                _logger.Info("_Handle_A_Command - " + $"{command}");
                switch (command.CmdType)
                {
                    case A_CmdType.ExamInfo:
                        response = _SDK_cmd_ExamInfo(command.ExamInfo);
                        break;
                    case A_CmdType.AmplifierSetup:
                        response = _SDK_cmd_AmplifierSetup(command.AmplifierSetup);
                        break;
                    case A_CmdType.RecordingCommand:
                        response = _SDK_cmd_RecordingCommand(command.RecordingCommand);
                        break;
                    case A_CmdType.StopAll:
                        response = _SDK_cmd_EndOfRecording();
                        break;
                    case A_CmdType.SetDateTime:
                        // Reported as Success in every case, because _TX_SET_TIME_wait returns
                        // nothing and catches its own errors.
                        _TX_SET_TIME_wait(command.DateTime, _cmd_timeout_ms);
                        response = A_SDK_Response.MakeNew(A_RspType.Success);
                        break;
                    case A_CmdType.AbortCatchup:
                        response = _SDK_cmd_AbortCatchup();
                        break;
                    default:
                        _logger.Error($"Unknown command {command.CmdType}.");
                        break;
                }
                if (response.rspType == A_RspType.None)
                {
                    _logger.Error("_Handle_A_Command - " + $"Unexpected response: {response}");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_Handle_A_Command failed. Error: ", ex);
                response.rspType = A_RspType.Error;
            }
            finally
            {
                _A_SDK_Commands.SetResponse(response);
            }
        }

        /// <summary>
        /// Refused with Busy while every amplifier reports SS_STARTED. Otherwise it stores the exam
        /// info and saves the connected serial numbers, which ties the exam to these amplifiers.
        /// </summary>
        private A_SDK_Response _SDK_cmd_ExamInfo(ExamInfo examInfo)
        {
            try
            {
                _logger.Debug("Exam info command: " + examInfo);
                if (_state.AllAmplifiersRecordState == TELLERA_RecordState.SS_STARTED)
                {
                    _logger.Warn("Unable to set exam ID, amplifier is busy recording.");
                    return A_SDK_Response.MakeNew(A_RspType.Busy);
                }
                _state.SetExamInfo(examInfo);
                _Save_ConnectedAmplifiersSerialNumbers_ToFile();
                return A_SDK_Response.MakeNew(A_RspType.Success);
            }
            catch (Exception ex)
            {
                _logger.Error(" _ProcessExamInfofailed. Error: ", ex);
            }
            return A_SDK_Response.MakeNew(A_RspType.Error);
        }

        /// <summary>
        /// Success or InvalidAmplifierSetup follows the state's own validation of the setup. Error
        /// is returned only on an exception.
        /// </summary>
        protected A_SDK_Response _SDK_cmd_AmplifierSetup(AmplifierSetup amplifierSetup)
        {
            try
            {
                return A_SDK_Response.MakeNew(_state.SetAmplifierSetup(amplifierSetup) ? A_RspType.Success : A_RspType.InvalidAmplifierSetup);
            }
            catch (Exception ex)
            {
                _logger.Error("_Set_AmplifierSetup failed. Error: ", ex);
            }
            return A_SDK_Response.MakeNew(A_RspType.Error);
        }

        /// <summary>
        /// The command is stored first in every case. A stop interrupts the transfer, stops
        /// sampling, and on a confirmed stop clears queues, buffers and the sample counter before
        /// returning Stopped. A start needs a valid setup, then starts sampling in the mapped mode
        /// and resumes from block 0. Any other outcome returns Error.
        /// </summary>
        protected A_SDK_Response _SDK_cmd_RecordingCommand(RecordingCommand recordingCommand)
        {
            try
            {
                _logger.Info($"Recording command: {recordingCommand}");
                _state.SetRecordingCommand(recordingCommand);
                if (recordingCommand.IsStopMode)
                {
                    _StopDataTransfer();
                    if (_StopSampling())
                    {
                        _state.ClearDataQueues();
                        _TCP_Connections.ClearDataStreamAndBuffers();
                        _state.ResetDataSampleCounter();
                        return A_SDK_Response.MakeNew(A_RspType.Stopped);
                    }
                }
                else
                {
                    if (!_state.HasAmplifierSetup)
                    {
                        _logger.Debug("Cannot start. No amplifier setup");
                        return A_SDK_Response.MakeNew(A_RspType.NoAmplifierSetup);
                    }
                    if (!_state.IsAmplifierSetupValid)
                    {
                        _logger.Debug("Cannot start. Amplifier setup invalid");
                        return A_SDK_Response.MakeNew(A_RspType.InvalidAmplifierSetup);
                    }
                    TELLERA_RecordState allAmplifiersRecordState = _state.AllAmplifiersRecordState;
                    // An unexpected state is only logged. Sampling is still started.
                    if (allAmplifiersRecordState != TELLERA_RecordState.SS_STOPPED)
                    {
                        _logger.Warn("Unexpected amplifier sampling state. " + $"Should be STOPPED but is {allAmplifiersRecordState}.");
                    }
                    TELLERA_Mode tellera_mode = _ConvertRecordingCommandToTELLERA_Mode(recordingCommand);
                    if (_StartSampling(tellera_mode))
                    {
                        // The data clock is reset before the resume, so the 15 s data timeout
                        // cannot fire while the start sequence completes.
                        _TCP_Connections.ResetTimeSinceLastDataPacket();
                        _state.CalculateNextSDKSampleCountOffset();
                        _ResumeDataTransfer(0u, isCatchup: false);
                        return A_SDK_Response.MakeNew(A_RspType.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_ProcessRecordingCommand failed. Error: ", ex);
            }
            return A_SDK_Response.MakeNew(A_RspType.Error);
        }

        /// <summary>
        /// Touches only local state and the serial-number file. No telegram is sent to the
        /// amplifiers.
        /// </summary>
        protected A_SDK_Response _SDK_cmd_EndOfRecording()
        {
            try
            {
                _state.ClearExamInfo();
                _state.ClearDataQueues_ResetSampleCounter();
                _Delete_ConnectedAmplifiersSerialNumbers_File();
                return A_SDK_Response.MakeNew(A_RspType.Success);
            }
            catch (Exception ex)
            {
                _logger.Error("_SDK_cmd_EndOfRecording failed. Error: ", ex);
            }
            return A_SDK_Response.MakeNew(A_RspType.Error);
        }

        /// <summary>
        /// A null catch-up info returns Error. When 10 or fewer blocks are missing, or the
        /// recording is 10 blocks or shorter, the code only leaves catch-up mode. Otherwise it
        /// interrupts the transfer and resumes at the last recorded block without catch-up.
        /// Example: a length of 500 blocks with 200 missing resumes at block 499.
        /// </summary>
        private A_SDK_Response _SDK_cmd_AbortCatchup()
        {
            try
            {
                _logger.Info("Abort catchup command received.");
                CatchupInfo catchupInfo = _state.CalculateSecondsForCatchup();
                if (catchupInfo != null)
                {
                    _logger.Debug(catchupInfo.ToString());
                    if (catchupInfo.Missing_blocks <= 10 || catchupInfo.Cur_rec_len_in_blocks <= 10)
                    {
                        _state.InitiateCatchup(isCatchup: false);
                        return A_SDK_Response.MakeNew(A_RspType.Success);
                    }
                    if (_TCP_Connections.IsClientsConnected())
                    {
                        _StopDataTransfer();
                    }
                    uint blockNumber = catchupInfo.Cur_rec_len_in_blocks - 1;
                    _state.SetNextExpectedDataBlockNumber(blockNumber);
                    if (_ResumeDataTransfer(blockNumber, isCatchup: false))
                    {
                        _logger.Debug("Queue Event - Abort Catchup");
                        _state.EnqueueEvent(EventTypeEnum.TelleraCatchupAborted);
                        return A_SDK_Response.MakeNew(A_RspType.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_AbortCatchup failed. Error: ", ex);
            }
            return A_SDK_Response.MakeNew(A_RspType.Error);
        }

        /// <summary>
        /// The extended status is queried only if the record state query succeeded. The ping timer
        /// restarts either way, and the reported sampling state is checked only when both queries
        /// succeeded.
        /// </summary>
        protected bool _GetNewState_wait_with_retry(long timeout_tx_ms, int retry)
        {
            bool isOk = _TX_GetRecordStatePacket_wait_with_retry(timeout_tx_ms, retry) && _TX_GetStatusExPacket_wait_with_retry(timeout_tx_ms, retry);
            _pingTimer.Restart();
            if (isOk)
            {
                _state.VerifyReportedSamplingState();
            }
            return isOk;
        }

        protected bool _TX_GetStatusExPacket_wait_with_retry(long timeout_ms, int retry)
        {
            try
            {
                // The request carries 1 when any amplifier currently has an extended-status error,
                // otherwise 0.
                byte[] packet = Serialization.Serialize<GetStatusEx>(GetStatusEx.MakeNew((byte)(_state.IsAnyAmplifierStatusExError() ? 1u : 0u)));
                return _TX_Telegram_wait_with_retry(packet, timeout_ms, retry, Telegram.TEL_A_GET_STATUS_EX);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_GetStatusExPacket_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        protected bool _TX_GetRecordStatePacket_wait_with_retry(long timeout_ms, int retry)
        {
            try
            {
                byte[] packet = Serialization.Serialize<GetRecordState>(GetRecordState.MakeNew());
                return _TX_Telegram_wait_with_retry(packet, timeout_ms, retry, Telegram.TEL_A_GET_RECORD_STATE);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_GetRecordStatePacket_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Does not wait. It arms the reply helper for TEL_A_DUMMY with timeout_ms, and the worker
        /// loop later sees either the reply or IsReplyTimeout.
        /// </summary>
        protected void _TX_Ping_and_set_timeout(long timeout_ms)
        {
            try
            {
                byte[] packet = Serialization.Serialize<TELLERA_Ping>(TELLERA_Ping.MakeNew());
                _TCP_Connections.SendTelegramToAllAmplifiers(packet, timeout_ms, Telegram.TEL_A_DUMMY);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_Ping failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Makes up to retry attempts, sleeping 5 ms after each failure. Example: with retry 10 and
        /// every attempt failing, failedTries reaches 10 and the error log reports 10 tries.
        /// </summary>
        protected bool _TX_MASTER_SLAVE_wait_with_retry(long timeout_ms, int retry)
        {
            _logger.Info("TX MASTER_SLAVE");
            bool isOk = false;
            int failedTries = 0;
            while (retry > 0)
            {
                retry--;
                isOk = _TX_MASTER_SLAVE_wait(timeout_ms);
                if (isOk)
                {
                    break;
                }
                failedTries++;
                Thread.Sleep(5);
            }
            if (!isOk)
            {
                _logger.Error("Did not receive new TEL_A_MASTER_SLAVE from all amplifiers.\n" + _TCP_Connections.ReplyHelper.GetLogMessage() + $" After trying {failedTries} times ({timeout_ms} ms each try).");
            }
            return isOk;
        }

        /// <summary>
        /// Each amplifier gets its own telegram with the same sampling rate and patient id and its
        /// 1-based position (amplifier 0 sends 1). It then waits for a MASTER_SLAVE reply from all
        /// of them.
        /// </summary>
        protected bool _TX_MASTER_SLAVE_wait(long timeout_ms)
        {
            try
            {
                ushort sampling_rate = _state.AmplifierSetup.header.sampling_rate;
                uint patientId = _state.PatientId;
                for (int i = 0; _number_of_amplifiers > i; i++)
                {
                    byte[] packet = Serialization.Serialize<SetMasterSlave>(SetMasterSlave.MakeNew(sampling_rate, patientId, (byte)(i + 1)));
                    _TCP_Connections.SendTelegram((uint)i, packet);
                }
                _TCP_Connections.ReplyHelper.SetWaitForReplies(Telegram.TEL_A_MASTER_SLAVE, _cmd_timeout_ms);
                return _RX_wait_for_responses_from_all_amplifiers(isLogMissingReplies: false, "");
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_MASTER_SLAVE_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Sends the CH22 mode to every amplifier and waits for TEL_A_CH22_TO_DC replies, retrying
        /// up to retry times.
        /// </summary>
        protected bool _TX_SetCh22mode_wait_with_retry(byte mode, long timeout_ms, int retry)
        {
            try
            {
                _logger.Info($"TX Set CH22 mode = {mode} (0=analog, 1=DC)");
                byte[] packet = Serialization.Serialize<TELLERA_SetCH22Mode>(TELLERA_SetCH22Mode.MakeNew(mode));
                return _TX_Telegram_wait_with_retry(packet, timeout_ms, retry, Telegram.TEL_A_CH22_TO_DC, isLogMissingReplies: true, null);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_SetCh22mode_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Sent with no reply kind registered, and the wait's result is discarded. Whether sampling
        /// started is judged by the state query in _StartSampling.
        /// </summary>
        protected void _TX_START_SAMPLING_wait(long timeout_ms)
        {
            try
            {
                _logger.Info("TX START_SAMPLING");
                ushort sampling_rate = _state.AmplifierSetup.header.sampling_rate;
                uint patientId = _state.PatientId;
                byte[] packet = Serialization.Serialize<StartSampling>(StartSampling.MakeNew(sampling_rate, patientId));
                _TCP_Connections.SendTelegramToAllAmplifiers(packet, timeout_ms, Telegram.Unknown);
                _RX_wait_for_responses_from_all_amplifiers(isLogMissingReplies: false, "");
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_START_SAMPLING_wait_for_responses failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Asks every amplifier to send data from blk_no and waits for
        /// TEL_A_CONTINUE_DATA_TRANSFERE replies, with retries.
        /// </summary>
        protected bool _TX_CONTINUE_DATA_TRANSFER_wait_with_retry(uint blk_no, long timeout_ms, int retry)
        {
            try
            {
                _logger.Info("TX CONTINUE_DATA_TRANSFER - block number=" + blk_no.ToString());
                byte[] packet = Serialization.Serialize<TELLERA_ContinueDataTransfer>(TELLERA_ContinueDataTransfer.MakeNew(blk_no));
                return _TX_Telegram_wait_with_retry(packet, timeout_ms, retry, Telegram.TEL_A_CONTINUE_DATA_TRANSFERE, isLogMissingReplies: true, null);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_CONTINUE_DATA_TRANSFER_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// The success reply expected here is TEL_A_INTERRUPT_DATA_TRANSFERE_X. A plain
        /// TEL_A_INTERRUPT_DATA_TRANSFERE reply is only logged by _Process_One_Telegram.
        /// </summary>
        protected bool _TX_INTERRUPT_DATA_TRANSFERE_wait_with_retry(long timeout_ms, int retry)
        {
            try
            {
                _logger.Info("TX INTERRUPT_DATA_TRANSFERE");
                byte[] packet = Serialization.Serialize<TELLERA_ContinueDataTransfer>(TELLERA_InterruptDataTransfer.MakeNew());
                return _TX_Telegram_wait_with_retry(packet, timeout_ms, retry, Telegram.TEL_A_INTERRUPT_DATA_TRANSFERE_X, isLogMissingReplies: true, null);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_INTERRUPT_DATA_TRANSFERE_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Like start sampling: no reply kind is registered and the result is not returned.
        /// _StopSampling judges the outcome from the state query that follows.
        /// </summary>
        protected void _TX_STOP_SAMPLING_wait(long timeout_ms)
        {
            try
            {
                _logger.Info("TX STOP_SAMPLING");
                byte[] packet = Serialization.Serialize<StopSampling>(StopSampling.MakeNew());
                _TCP_Connections.SendTelegramToAllAmplifiers(packet, timeout_ms, Telegram.Unknown);
                _RX_wait_for_responses_from_all_amplifiers(isLogMissingReplies: false, "");
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_STOP_SAMPLING_wait_for_responses failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Sent once with no retry. Its outcome is not checked, and _StartSampling continues
        /// regardless.
        /// </summary>
        protected void _TX_CLEAR_RECORD_STATE_wait(long timeout_ms)
        {
            try
            {
                _logger.Info("TX CLEAR_RECORD_STATE");
                byte[] packet = Serialization.Serialize<TELLERA_ClearRecordState>(TELLERA_ClearRecordState.MakeNew());
                _TCP_Connections.SendTelegramToAllAmplifiers(packet, timeout_ms, Telegram.Unknown);
                _RX_wait_for_responses_from_all_amplifiers(isLogMissingReplies: false, "");
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_CLEAR_RECORD_STATE_wait_for_responses failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Sends the same time to every amplifier and waits once. The result is not reported back
        /// to the caller.
        /// </summary>
        protected void _TX_SET_TIME_wait(DateTime dateTime, long timeout_ms)
        {
            try
            {
                _logger.Info("TX SET_TIME - " + dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                byte[] packet = Serialization.Serialize<TELLERA_SetTime>(TELLERA_SetTime.MakeNew(dateTime));
                _TCP_Connections.SendTelegramToAllAmplifiers(packet, timeout_ms, Telegram.Unknown);
                _RX_wait_for_responses_from_all_amplifiers(isLogMissingReplies: false, "");
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_SET_TIME (" + dateTime.ToString("yyyy-MM-dd HH:mm:ss") + ") failed. Error:", ex);
            }
        }

        /// <summary>
        /// The amplitude, waveform and frequency come from _StartSampling. The command waits for
        /// TEL_A_IMP replies, with retries.
        /// </summary>
        protected bool _TX_IMP_wait_with_retry(byte amplitude, ImpMode mode, byte frequency, long timeout_ms, int retry)
        {
            try
            {
                _logger.Info($"TX IMP - amplitude={amplitude}, mode={mode}, frequency={frequency}.");
                byte[] packet = Serialization.Serialize<StartImpCal>(StartImpCal.MakeNew(amplitude, mode, frequency));
                return _TX_Telegram_wait_with_retry(packet, timeout_ms, retry, Telegram.TEL_A_IMP, isLogMissingReplies: true, null);
            }
            catch (Exception ex)
            {
                _logger.Error("_TX_to_all_amplifiers_IMP_wait_for_responses failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Needs the reply helper to be armed first by a send or SetWaitForReplies, since it loops
        /// until the helper's timeout. Telegrams are polled every 5 ms until all amplifiers have
        /// replied. The helper is reset afterwards in both outcomes, so the next command starts
        /// clean.
        /// </summary>
        protected bool _RX_wait_for_responses_from_all_amplifiers(bool isLogMissingReplies, string err_msg)
        {
            bool result = false;
            try
            {
                while (!_TCP_Connections.ReplyHelper.IsTimeout)
                {
                    _ReadAndProcess_Telegrams_from_all_amplifiers();
                    if (_TCP_Connections.ReplyHelper.HasAllReplies())
                    {
                        result = true;
                        break;
                    }
                    Thread.Sleep(5);
                }
                if (isLogMissingReplies && !result)
                {
                    _logger.Error("Did not receive new " + err_msg + " from all amplifiers.\n" + _TCP_Connections.ReplyHelper.GetLogMessage());
                }
                _TCP_Connections.ReplyHelper.Reset();
            }
            catch (Exception ex)
            {
                _logger.Error("_RX_wait_for_responses_from_all_amplifiers failed. Error: ", ex);
            }
            return result;
        }

        /// <summary>
        /// For each try, it stops without sending if clients are disconnected. Otherwise it sends
        /// to all amplifiers, polls until every reply or the timeout arrives, then resets the
        /// helper. It stops on success. With Telegram.Unknown only one try is made. Example: retry
        /// 10 and timeout 300 mean up to 10 sends, about 3 s. Returns whether all replies arrived.
        /// </summary>
        protected bool _TX_Telegram_wait_with_retry(byte[] packet, long timeout_ms, int retry, Telegram expected_reply, bool isLogMissingReplies = true, string err_msg = null)
        {
            if (expected_reply == Telegram.Unknown)
            {
                _logger.Warn("_TX_Telegram_wait_with_retry called when no reply expected.");
            }
            int failedTries = 0;
            bool hasAllReplies = false;
            // When no message is given, the expected reply's name is used in the log text.
            err_msg = err_msg ?? expected_reply.ToString();
            while (retry > 0)
            {
                retry--;
                if (!_TCP_Connections.IsClientsConnected())
                {
                    _logger.Error("Connection lost can't send command.");
                    break;
                }
                _TCP_Connections.SendTelegramToAllAmplifiers(packet, timeout_ms, expected_reply);
                while (!_TCP_Connections.ReplyHelper.IsTimeout)
                {
                    _ReadAndProcess_Telegrams_from_all_amplifiers();
                    if (_TCP_Connections.ReplyHelper.HasAllReplies())
                    {
                        hasAllReplies = true;
                        break;
                    }
                    Thread.Sleep(5);
                }
                if (!hasAllReplies)
                {
                    failedTries++;
                }
                _TCP_Connections.ReplyHelper.Reset();
                if (hasAllReplies || expected_reply == Telegram.Unknown)
                {
                    break;
                }
            }
            // Logged only after a real failed try. A loop that ended because the connection was
            // lost before any send does not log here.
            if (isLogMissingReplies && !hasAllReplies && failedTries > 0)
            {
                _logger.Error("Did not receive new " + err_msg + " from all amplifiers.\n" + _TCP_Connections.ReplyHelper.GetLogMessage() + $" After trying {failedTries} times ({timeout_ms} ms each try).");
            }
            return hasAllReplies;
        }

        /// <summary>
        /// Splits a buffer holding several telegrams. Each pass reads the type at the head of the
        /// buffer, looks up its byte length, processes the telegram and pops that many bytes.
        /// Example: a 6-byte STARTUP followed by a 3-byte DUMMY takes two passes and empties 9
        /// bytes. An unknown type clears the rest of the buffer, because its length, and so the
        /// next boundary, cannot be known.
        /// </summary>
        protected void _Process_Telegram_Packets(TELLERA_Telegram_buffer pkt_buf)
        {
            try
            {
                while (pkt_buf.PktLen > 0)
                {
                    Telegram packetType = pkt_buf.PacketType;
                    int length = _Get_RX_Telegram_ExpectedLength(packetType);
                    if (length == 0)
                    {
                        _logger.Error($"Unexpected packet type ({packetType})" + $" from amp.{pkt_buf.AmplifierNumber}. Clear buffer.");
                        pkt_buf.ClearBuffer();
                        break;
                    }
                    _Process_One_Telegram(pkt_buf.AmplifierNumber, packetType, length, pkt_buf.Buffer);
                    pkt_buf.PopBytes(length);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_Process_Telegram_Packets - failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Status telegrams (record state, extended status, startup, shutdown) are deserialized and
        /// stored in the state for amp_no. Acknowledgement telegrams are only logged. A type with
        /// no case here is ignored.
        /// </summary>
        protected void _Process_One_Telegram(uint amp_no, Telegram pkt_type, int telegram_len, byte[] buffer)
        {
            try
            {
                switch (pkt_type)
                {
                    case Telegram.TEL_A_GET_RECORD_STATE:
                        {
                            RecordState recordState = Serialization.Deserialize<RecordState>(buffer);
                            _state.UpdateRecordState(amp_no, ref recordState);
                            break;
                        }
                    case Telegram.TEL_A_GET_STATUS_EX:
                        {
                            TELLERA_StatusEx statusEx = Serialization.Deserialize<TELLERA_StatusEx>(buffer);
                            _state.UpdateStatusEx(amp_no, ref statusEx);
                            break;
                        }
                    case Telegram.TEL_A_STARTUP:
                        {
                            TELLERA_Startup startup = Serialization.Deserialize<TELLERA_Startup>(buffer);
                            _state.UpdateStartupState(amp_no, ref startup);
                            break;
                        }
                    case Telegram.TEL_A_SHUTDOWN:
                        {
                            TELLERA_ShutDown shutDown = Serialization.Deserialize<TELLERA_ShutDown>(buffer);
                            _state.UpdateShutdownState(amp_no, ref shutDown);
                            _logger.Info($"RX - amp.{amp_no} :: {pkt_type}" + ", " + shutDown.ToString());
                            break;
                        }
                    case Telegram.TEL_A_INTERRUPT_DATA_TRANSFERE:
                        _logger.Debug($"RX - amp.{amp_no} :: {pkt_type}");
                        break;
                    case Telegram.TEL_A_INTERRUPT_DATA_TRANSFERE_X:
                        _logger.Debug($"RX - amp.{amp_no} :: {pkt_type}");
                        break;
                    case Telegram.TEL_A_CONTINUE_DATA_TRANSFERE:
                        // The status struct is parsed only when the telegram is at least as long
                        // as the struct. Shorter replies are only counted as acknowledgements.
                        if (telegram_len >= Marshal.SizeOf<TELLERA_ContinueDataTransferStatus>())
                        {
                            TELLERA_ContinueDataTransferStatus continueStatus = Serialization.Deserialize<TELLERA_ContinueDataTransferStatus>(buffer);
                            _logger.Info($"RX - amp.{amp_no} :: {pkt_type} " + continueStatus);
                        }
                        break;
                    case Telegram.TEL_A_IMP:
                        _logger.Debug($"RX - amp.{amp_no} :: {pkt_type}");
                        break;
                    case Telegram.TEL_A_MASTER_SLAVE:
                        {
                            MasterSlaveState masterSlaveState = Serialization.Deserialize<MasterSlaveState>(buffer);
                            _logger.Debug($"RX - amp.{amp_no} :: {pkt_type} - option={masterSlaveState.option}");
                            break;
                        }
                    case Telegram.TEL_A_CH22_TO_DC:
                        _logger.Debug($"RX - amp.{amp_no} :: {pkt_type}");
                        break;
                    case Telegram.TEL_A_DUMMY:
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_Process_One_Telegram failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Byte length of each telegram type, used to step through a buffer. 0 means unknown, and
        /// the caller then discards the buffer. Adding a telegram type needs both a length here and
        /// a case in _Process_One_Telegram.
        /// </summary>
        protected int _Get_RX_Telegram_ExpectedLength(Telegram pkt_type)
        {
            int result = 0;
            switch (pkt_type)
            {
                case Telegram.TEL_A_GET_RECORD_STATE:
                    result = 79;
                    break;
                case Telegram.TEL_A_GET_STATUS_EX:
                    result = 52;
                    break;
                case Telegram.TEL_A_STARTUP:
                    result = 6;
                    break;
                case Telegram.TEL_A_SHUTDOWN:
                    result = 5;
                    break;
                case Telegram.TEL_A_INTERRUPT_DATA_TRANSFERE:
                case Telegram.TEL_A_INTERRUPT_DATA_TRANSFERE_X:
                case Telegram.TEL_A_IMP:
                    result = 1;
                    break;
                case Telegram.TEL_A_DUMMY:
                    result = 3;
                    break;
                case Telegram.TEL_A_MASTER_SLAVE:
                case Telegram.TEL_A_CH22_TO_DC:
                case Telegram.TEL_A_CONTINUE_DATA_TRANSFERE:
                    result = 2;
                    break;
            }
            return result;
        }
    }
}
