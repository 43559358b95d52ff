using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using log4net;
using SelraLor;
using SelraLor.Packets;
using System.Linq;

namespace TelviTra
{
    public class TELLERA_Amplifiers_State
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TELLERA_Amplifiers_State));

        public bool IsSerialNumbersOk { get; set; } = true;

        // File names where session specific data is saved.
        protected string FN_examID { get; set; } = "TELLERA_ExamID.bin";

        protected string FN_amplifierSetup { get; set; } = "TELLERA_AmplifierSetup.bin";

        protected string FN_recordingCommand { get; set; } = "TELLERA_RecordingCommand.bin";

        // Amplifier static data
        protected uint _number_of_amplifiers;
        protected uint _max_number_of_channels;
        protected HeadBoxType _first_headbox_type;

        public TELLERA_DataPacketDescriptor DataPacketDescriptor => _amp_state[0].DataPacketDescriptor;

        // event queue
        protected Queue<EventTypeEnum> _eventQueue = new Queue<EventTypeEnum>();

        // Only generate PatientButton or BTSX OnBattery events if more time than this has passed since the last event.
        private const int _batteryButtonEventFilterTimeMinutes = 10;
        protected DateTime _lastBatteryLowEventTime = DateTime.MinValue;
        protected DateTime _lastOnBatteryEventTime = DateTime.MinValue;

        protected TELLERA_Amplifier_State[] _amp_state;

        // Datablock and sample counter management
        public FileBackedSampleCountValue LastProcessedDataBlockNumber = new FileBackedSampleCountValue("TELLERA_LastProcessedDataBlock.txt", true);

        public bool HasExamInfo => ExamInfo.GetExamID() != Guid.Empty;
        public ExamInfo ExamInfo { get; set; }


        public FileBackedSampleCountValue SDKSampleCountOffset = new FileBackedSampleCountValue("TELLERA_SampleCountOffset.bin", false);
        public ulong LatestSampleCountValue => SDKSampleCountOffset.Get + TELLERASampleCounter;

        public uint TELLERASampleCounter { get; set; } // (block-number * SamplesPerPacket)+1

        // Catchup related
        protected bool _isDataError;
        protected bool _isCatchup;
        protected DateTime _catchupStartTime = DateTime.MinValue;

        public bool HasAmplifierSetup => AmplifierSetup == null ? false : AmplifierSetup.header.input_count > 0;
        public bool IsAmplifierSetupValid => HasAmplifierSetup ? _VerifyAmplifierSetup() : false;

        public AmplifierSetup AmplifierSetup { get; set; } = null;

        /// <summary>
        /// The patient id is taken from the first four bytes of the exam GUID, read as a UInt32.
        /// </summary>
        public uint PatientId => BitConverter.ToUInt32(ExamInfo.GetExamID().ToByteArray(), 0);

        protected RecordingCommand _recordingCommand { get; private set; }

        public byte Ch22Mode { get; set; }

        public TELLERA_RestartRecording RestartRecordingState = new TELLERA_RestartRecording();


        public TELLERA_ScheduledRestartRecording ScheduledRestartRecording = new TELLERA_ScheduledRestartRecording();

        public TELLERA_Amplifiers_State(uint number_of_amplifiers, TELLERA_DataPacketType dataPacketType, uint number_of_headboxes, HeadBoxType headBoxType)
        {
            // Each headbox provides 32 channels. This product sets the highest hardware input id
            // that _VerifyAmplifierSetup accepts.
            _max_number_of_channels = number_of_headboxes * 32;

            _number_of_amplifiers = number_of_amplifiers;
            _first_headbox_type = headBoxType;
            _amp_state = new TELLERA_Amplifier_State[_number_of_amplifiers];

            for (uint n = 0; n < _number_of_amplifiers; ++n)
            {
                _amp_state[n] = new TELLERA_Amplifier_State(n,
                        dataPacketType,
                        new TELLERA_Callback_EnqueueEvent(_EnqueueEvent));
            }

            // Load the saved recording command. If not existing, it will return the default.
            _recordingCommand = ReadWriteToFile.ReadPacket(FN_recordingCommand, new RecordingCommand());

            // Load the saved exam id. If not existing, it will return the default.
            ExamInfo = ReadWriteToFile.ReadPacket(FN_examID, new ExamInfo());

            // Read amplifier setup from datafile. If not existing, it will return the default.
            AmplifierSetup setup = new AmplifierSetup
            {
                header = new AmplifierSetupHeader
                {
                    input_count = 0,
                    sampling_rate = 256
                },
                inputs = new List<InputDescription>()
            };
            // If no setup file exists, the default setup has zero inputs, so HasAmplifierSetup
            // stays false until a real setup is set.
            AmplifierSetup = ReadWriteToFile.ReadPacket(FN_amplifierSetup, setup);


            _logger.Debug($"TELLERA_Amplifiers_State ctor called.\nExamId from file={ExamInfo.GetExamID().ToString("d")}" +
                    $"\nAmplifierSetup from file num_channels={AmplifierSetup.header.input_count}" +
                    $"\nRecordingCommand from file: {_recordingCommand}");

        }


        public void Disposing()
        {
            for (int amplifier_number = 0; amplifier_number < _number_of_amplifiers; amplifier_number++)
            {
                _amp_state[amplifier_number].Disposing();
            }
            LastProcessedDataBlockNumber.Save();
        }


        public void EnqueueEvent(EventTypeEnum evnt)
        {
            _eventQueue.Enqueue(evnt);
        }

        protected void _EnqueueEvent(uint amplifier_number, EventTypeEnum evnt)
        {
            _logger.Debug($"_EnqueueEvent amp={amplifier_number} {evnt}");
            _eventQueue.Enqueue(evnt);
        }

        /// <summary>
        /// true if events are queued.
        /// </summary>
        /// <returns></returns>
        public bool HasAnyEvents() { return _eventQueue.Count > 0; }

        /// <summary>
        /// Retrun a list containing the events removed from the head of
        /// the event queue.
        /// </summary>
        /// <returns></returns>
        public List<EventTypeEnum> GetFromEventQueue()
        {
            List<EventTypeEnum> returned_events = new List<EventTypeEnum>();
            while (_eventQueue.Count > 0)
            {
                EventTypeEnum evnt = _eventQueue.Dequeue();
                if (evnt == EventTypeEnum.STRATUS_EVENT_ON_BATTERIES)
                {
                    // An on-battery or battery-low event is dropped when the same kind was last
                    // sent less than ten minutes ago. The time of the last event is updated only
                    // when an event is actually returned.
                    if (_timeSinceLastOnBatteryEvent.TotalMinutes < _batteryButtonEventFilterTimeMinutes)
                        evnt = EventTypeEnum.NONE;
                }
                else if (evnt == EventTypeEnum.STRATUS_EVENT_BATTERY_LOW)
                {
                    if (_timeSinceLastBatteryLowEvent.TotalMinutes < _batteryButtonEventFilterTimeMinutes)
                        evnt = EventTypeEnum.NONE;
                }

                if (evnt != EventTypeEnum.NONE)
                { // Keep track on the most recent time when these events are sent.
                    returned_events.Add(evnt);
                    if (evnt == EventTypeEnum.STRATUS_EVENT_ON_BATTERIES)
                        _lastOnBatteryEventTime = DateTime.UtcNow;
                    if (evnt == EventTypeEnum.STRATUS_EVENT_BATTERY_LOW)
                        _lastBatteryLowEventTime = DateTime.UtcNow;
                }
            }
            return returned_events;
        }

        protected TimeSpan _timeSinceLastBatteryLowEvent => DateTime.UtcNow - _lastBatteryLowEventTime;
        protected TimeSpan _timeSinceLastOnBatteryEvent => DateTime.UtcNow - _lastOnBatteryEventTime;

        // Data sample counter management

        /// <summary>
        /// Sets the last processed data block number and the matching TELLERA sample counter.
        /// </summary>
        /// <param name="blk_no"></param>
        public void SetNextExpectedDataBlockNumber(uint blk_no)
        {
            LastProcessedDataBlockNumber.SetAndSave(blk_no);
            uint samples_per_packet = (uint)DataPacketDescriptor.NumberOfSamplesPerDataPacket;
            // Block numbers advance by two per data packet, so halving gives the packet index.
            // Example: blk_no 10 with 16 samples per packet gives 10 / 2 * 16 + 1 = 81. The
            // division is integer, so an odd blk_no rounds down to the same packet as the even one
            // below it.
            uint sample_counter = blk_no / 2 * samples_per_packet + 1;
            TELLERASampleCounter = sample_counter;
        }

        public void CalculateNextSDKSampleCountOffset()
        {
            string time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss,fff");
            if (SDKSampleCountOffset.SampleCountTimeStamp.HasValue)
            {
                TimeSpan diff = DateTime.UtcNow - SDKSampleCountOffset.SampleCountTimeStamp.Value;

                double sampling_rate = AmplifierSetup.header.sampling_rate;
                // The offset grows by the number of samples that would have been taken since the
                // stored timestamp. Example: 2 s at 256 Hz gives 2000 / (1000 / 256) = 512
                // samples.
                ulong cnt = (ulong)(diff.TotalMilliseconds / (1000.0 / sampling_rate));

                ulong prevSampleCounterOffset = SDKSampleCountOffset.Get;
                ulong new_SampleCountOffset = prevSampleCounterOffset + cnt;

                _logger.Info($"Set new SDKSampleCountOffset: old={prevSampleCounterOffset}, new={new_SampleCountOffset}, timestamp to {time}");
                SDKSampleCountOffset.SetAndSave(new_SampleCountOffset);
            }
            else
            {
                _logger.Info($"Set SDKSampleCountOffset to 0, timestamp to " + time);
                SDKSampleCountOffset.SetAndSave(0);
            }
        }

        /// <summary>
        /// Update the current sample and block numbers, and check for errors
        /// </summary>
        /// <param name="block_number"></param>
        /// <param name="sample_counter"></param>
        /// <param name="num_samples"></param>
        /// <returns></returns>
        public bool UpdateDataSampleCounter(uint block_number, uint sample_counter, int num_samples)
        {

            ulong last = LastProcessedDataBlockNumber.Get;
            // The block number is widened to long before subtracting, so a block number lower than
            // the last one gives a negative diff instead of wrapping around.
            long diff = block_number - (long)last;

            // A jump of more than 1000 blocks in either direction is rejected as garbage. The
            // check is skipped while last is 0, which is the state right after a reset.
            if (last > 0 && (diff > 1000 || diff < -1000))
            {
                _logger.Debug("Garbage data block: " + block_number + " expected " + (last + 2) + " - ignoring it");
                return false;
			}

            LastProcessedDataBlockNumber.Update(block_number);
            
            if (TELLERASampleCounter > 0)
            {
                ulong expected = TELLERASampleCounter + (ulong)num_samples;
                if (expected != sample_counter)
                    _logger.Debug($"Unexpected sample counter {sample_counter} expected {expected}");
            }
            TELLERASampleCounter = sample_counter;

            return true;
        }

        public void ResetDataSampleCounter()
        {
            _logger.Info($"ResetDataSampleCounter");
            LastProcessedDataBlockNumber.SetAndSave(0);

            TELLERASampleCounter = 0;
        }

        public bool IsDataError()
        {
            bool ret = _isDataError;
            for (uint amplifier_number = 0; amplifier_number < _number_of_amplifiers; amplifier_number++)
            {
                ret |= _amp_state[amplifier_number].IsDataError;
            }

            return ret;
        }

        /// <summary>
        /// Clears all data queues and the sample number.
        /// </summary>
        public void ClearDataQueues_ResetSampleCounter()
        {
            _logger.Debug($"ClearDataQueues_ResetSampleCounter");
            ClearDataQueues();

            ResetDataSampleCounter();

            // Don't clear the record command, will not get it again when staring a restart recording.

            SDKSampleCountOffset.Delete();

            // Clear scheduled recording states
            RestartRecordingState.Clear();
            ScheduledRestartRecording.Delete();
        }

        /// <summary>
        /// Clears all data queues.
        /// </summary>
        public void ClearDataQueues()
        {
            _isDataError = false;

            for (uint amplifier_number = 0; amplifier_number < _number_of_amplifiers; amplifier_number++)
                _amp_state[amplifier_number].ClearDataQueue();

            IsPatientButtonPushed = false;
        }

        /// <summary>
        /// Queue an incoming TELLERA data block for the connection_state thread to process.
        /// </summary>
        /// <param name="data"></param>
        public void QueueData(TELLERA_Data data)
        {
            ulong last = LastProcessedDataBlockNumber.Get;

            // Check that we have not already handled this block.
            if (data.BlockNumber <= last)
            {
                _logger.Debug("QueueData - Amp." + data.AmplifierNumber + 
                    " - BlockNumber (" + data.BlockNumber + ") is less than or equal to " +
                    "LastProcessedDataBlockNumber (" + last + ")." +
                    " Ignoring this block.");

                // When we receive a lot of old packages, something is wrong.
                if (last - data.BlockNumber > 50) // 50 is a bit arbitrary ...
                {
                    _logger.Error("Incoming data block (" + data.BlockNumber + ") VS expected data block difference" +
                                   " (" + last + ") too high. Data Error.");
                    _isDataError = true;
                }

                return;
            }
            _amp_state[data.AmplifierNumber].QueueData(data);
        }

        private void _UpdateSpO2Data(TELLERA_MultiData data, int dp)
        {
            DataPoint_Header hdr = data.GetDataPoint_Header(0, dp);

            // Only the low byte of the data point number selects which SpO2 field this header
            // carries: 0 is status, 1 is pulse, 2 is SpO2. Other values are ignored.
            uint data_point_number = (ushort)(hdr.GetDataPointNumber() & 0xff);

            if (data_point_number == 0)
            {
                _latestSpO2Data.Status = hdr.header_buffer;
            }
            else if (data_point_number == 1)
            {
                // The pulse header byte carries only the low seven bits. The two low bits of the
                // status byte, read from data point 0, supply bits 7 and 8. This only works
                // because data point 0 is processed before data point 1 within the same packet.
                short pulse = (short)(hdr.header_buffer + ((_latestSpO2Data.Status & 3) << 7));
                // A combined value of 511 (all nine bits set) and an SpO2 value of 127 are both
                // reported as zero.
                if (pulse == 511) pulse = 0;
                _latestSpO2Data.Pulse = pulse;
            }
            else if (data_point_number == 2)
            {
                short spo2 = hdr.header_buffer;
                if (spo2 == 127) spo2 = 0;
                _latestSpO2Data.SpO2 = spo2;
            }
        }


        protected SpO2Data _latestSpO2Data;


        /// <summary>
        /// Get the next batch of SDK packets that can be made from buffered data.
        /// </summary>
        /// <returns></returns>
        public List<StratusPacket> GetNext_SDK_DataPacket()
        {
            try
            {
                List<StratusPacket> sdk_packets = new List<StratusPacket>();

                int total_number_of_samples = 0;
                uint FirstSampleCounter = 0;
                uint BlockNumber = 0;

                TELLERA_MultiData data;

                while ((data = _GetNext_TELLERA_DataBlock()) != null)
                {

                    int data_packet_number_of_samples = DataPacketDescriptor.NumberOfSamplesPerDataPacket;
                    FirstSampleCounter = data.FirstSampleCounter;
                    BlockNumber = data.BlockNumber;

                    DataType data_type = (_recordingCommand.Mode == RecordingMode.STRATUS_DATA_MODE_MOTION_EVENT)?
                        DataType.STRATUS_DATA_MOTION_EVENT: DataType.STRATUS_DATA_CONTINUOUS;

                    Data sdk_data_packet = new Data();

                    sdk_data_packet.header.data_type = (byte)data_type;
                    // The SDK sample counter is the persisted offset plus the amplifier's own
                    // counter. This keeps the counter continuous across sessions in which the
                    // amplifier counter restarts.
                    sdk_data_packet.header.sample_counter = SDKSampleCountOffset.Get + FirstSampleCounter;
                    sdk_data_packet.header.number_of_samples = (short)data_packet_number_of_samples;
                    sdk_data_packet.header.SetTELLERA_CatchupFlag(_isCatchup);

                    int number_of_inputs = AmplifierSetup.header.input_count;

                    int data_point_stride = DataPacketDescriptor.BytesData;

                    int data_array_length = data_packet_number_of_samples * number_of_inputs * data_point_stride;
                    sdk_data_packet.data_array = new byte[data_array_length];

                    int data_array_index = 0;

                    for (int dp = 0; dp < data_packet_number_of_samples; dp++)
                    {
                        if (_first_headbox_type == HeadBoxType.Sleep)
                        {
                            _UpdateSpO2Data(data, dp);
                        }

                        for (int channel_index = 0; channel_index < number_of_inputs; channel_index++)
                        {
                            ushort hardware_input_id = AmplifierSetup.inputs[channel_index].hardware_input_id;

                            if (DataPacketDescriptor.Is16bit)
                            {
                                if (_first_headbox_type == HeadBoxType.Sleep)
                                {
                                    // On a Sleep headbox, inputs 8 and 9 carry the latest decoded
                                    // SpO2 and pulse values instead of raw samples. They repeat
                                    // the same value on every data point until a new header
                                    // updates them.
                                    if (hardware_input_id == 8)
                                    {
                                        byte[] bytes = BitConverter.GetBytes(_latestSpO2Data.SpO2);
                                        // BitConverter gives little-endian bytes on this platform,
                                        // and the reverse makes each 16-bit sample big-endian in
                                        // the SDK packet. The 32-bit branch below does not reverse
                                        // its bytes, so it stays in machine byte order.
                                        Array.Reverse(bytes);
                                        bytes.CopyTo(sdk_data_packet.data_array, data_array_index);
                                    }
                                    else if (hardware_input_id == 9)
                                    {
                                        byte[] bytes = BitConverter.GetBytes(_latestSpO2Data.Pulse);
                                        Array.Reverse(bytes);
                                        bytes.CopyTo(sdk_data_packet.data_array, data_array_index);
                                    }
                                    else
                                    {
                                        // The 16-bit raw sample is stored with an offset of 32767,
                                        // so subtracting it centres the value on zero.
                                        // hardware_input_id is 1-based, which is why one is
                                        // subtracted to get the channel index in the block.
                                        short sample = (short)(data.GetDataSample16bit(dp, hardware_input_id - 1) - 32767);
                                        // Channel 22 keeps its sign only when it is in the
                                        // Ch22Mode 1 (EKG) configuration. Every other channel is
                                        // sign-inverted.
                                        short outSample = (hardware_input_id == 22 && Ch22Mode == 1) ? sample : _ReversePolarity(sample);
                                        byte[] bytes = BitConverter.GetBytes(outSample);
                                        Array.Reverse(bytes);
                                        bytes.CopyTo(sdk_data_packet.data_array, data_array_index);
                                    }
                                }
                                else
                                {
                                    short outSample = _ReversePolarity((short)(data.GetDataSample16bit(dp, hardware_input_id - 1) - 32767));
                                    byte[] bytes = BitConverter.GetBytes(outSample);
                                    Array.Reverse(bytes);
                                    bytes.CopyTo(sdk_data_packet.data_array, data_array_index);
                                }
                            }
                            else
                            {
                                BitConverter.GetBytes(data.GetDataSample32bit(dp, hardware_input_id - 1)).CopyTo(sdk_data_packet.data_array, data_array_index);
                            }
                            data_array_index += data_point_stride;
                        }
                    }

                    // After each block this holds the block's last sample counter.
                    // UpdateDataSampleCounter then stores that counter from the final block of the
                    // batch.
                    FirstSampleCounter = data.LastSampleCounter;

                    StratusPacket sdk_packet = new StratusPacket();

                    sdk_packet.SetPayload(sdk_data_packet);

                    sdk_packets.Add(sdk_packet);

                    _Process_TELLERA_DataPointHeaders(data, sdk_packets);

                    total_number_of_samples += data_packet_number_of_samples;
                }

                if (total_number_of_samples != 0)
                {
                    // The counters advance only once per batch, using the last block's numbers. If
                    // the block is rejected, the packets already built are dropped and null is
                    // returned.
                    if (!UpdateDataSampleCounter(BlockNumber, FirstSampleCounter, total_number_of_samples))
                        return null;
                }

                return sdk_packets;
            }
            catch (Exception e)
            {
                _logger.Error("GetNext_SDK_DataPacket failed. Error: ", e);
            }
            return null;
        }


        /// <summary>
        /// Get the next batch of TELLERA data that can be made from buffered data.
        /// </summary>
        /// <returns></returns>
        protected TELLERA_MultiData _GetNext_TELLERA_DataBlock()
        {
            List<TELLERA_Data> datas = new List<TELLERA_Data>();

            uint blk_no = 0;

            // A multi-amplifier block is built only when every amplifier has a block queued and
            // all of those blocks share the same block number. If any queue is empty, nothing is
            // dequeued, so the waiting blocks stay for the next call.
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
            {
                // Look at the next packet in the queue.
                TELLERA_Data nextBlock = _amp_state[amp_no].PeekData();

                // If it is null, there are no more data blocks for this amp.
                if (nextBlock == null)
                    return null;
                if (amp_no == 0)
                    blk_no = nextBlock.BlockNumber;
                else if (blk_no != nextBlock.BlockNumber)
                {
                    // The data is left queued and a data error is flagged, so the mismatch blocks
                    // all further output until the queues are cleared.
                    _logger.Warn("_GetNext_TELLERA_DataBlock - block numbers are different. Amp.0 block number=" + datas[0].BlockNumber + ", amp." + amp_no + " block number=" + nextBlock.BlockNumber);
                    _isDataError = true;
                    return null;
                }

                datas.Add(nextBlock);
            }

            // Remove them from the queues.
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                _amp_state[amp_no].DequeueData();

            // Return the multidata
            return new TELLERA_MultiData(datas);
        }


        /// <summary>
        /// Checks for changes to patient button and other events which may go in the header part of the data_packet.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sdk_packets"></param>
        protected void _Process_TELLERA_DataPointHeaders(TELLERA_MultiData data, List<StratusPacket> sdk_packets)
        {
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
            {
                for (int i = 0; i < data.NumberOfSamples; i++)
                {
                    DataPoint_Header header = data.GetDataPoint_Header(amp_no, i);
                    {
                        bool isPatientButtonPushed = ((header.bit_array & 1) == 1);

                        // The patient button is read only from amplifier 0. An event packet is
                        // made only on the change from released to pushed, and its sample counter
                        // is the raw data point number, without the SDK offset.
                        if (amp_no == 0 && UpdatePatientButton(isPatientButtonPushed))
                        {
                            // If changes in patient button events are desired, also generate an event packet
                            // for the SDK here
                            // No Amp number for patient button events in SDK.

                            StratusPacket sdk_packet = Make_SDK_EventPacket(EventTypeEnum.STRATUS_EVENT_PATIENT_BUTTON,
                                header.GetDataPointNumber());

                            if (sdk_packet != null)
                                sdk_packets.Add(sdk_packet);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Creating a SDK event packet. If the the timestamp is not important, use 0.
        /// </summary>
        /// <param name="ev_type"></param>
        /// <param name="smpl_cntr"></param>
        /// <param name="info_byte"></param>
        /// <returns></returns>
        public StratusPacket Make_SDK_EventPacket(EventTypeEnum ev_type, ulong smpl_cntr, byte info_byte = 0)
        {
            try
            {
                StratusPacket sdk_packet = new StratusPacket();

                sdk_packet.SetPayload(new Event
                {
                    event_type_id = (byte)ev_type,
                    sample_counter = smpl_cntr,
                    info = info_byte
                });

                return sdk_packet;
            }
            catch (Exception e)
            {
                _logger.Error("Make_SDK_EventPacket failed. Error: ", e);
            }
            return null;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private short _ReversePolarity(short value)
        {
            // Negating short.MinValue would overflow back to itself, so it is clamped to
            // short.MaxValue.
            return (short)((value == short.MinValue) ? short.MaxValue : -value);
        }


        public bool InitiateCatchup(bool isCatchup)
        {
            try
            {
                // Catchup is reset first, so a failed or too-short calculation leaves catchup off.
                _isCatchup = false;
                _catchupStartTime = DateTime.MinValue;

                if (isCatchup)
                {
                    CatchupInfo cif = CalculateSecondsForCatchup();
                    if (cif != null && cif.Missing_samples > 0)
                    {
                        _logger.Debug(cif);
                        // There is a slight offset between blocks catchup and last processed block, depending
                        // on sampling rate and data packet block size - see CalculateSecondsForCatchup.
                        // This offset creates an issue with small recordings lasting up to one block size ~ < 2 seconds
                        // (on a 500 or 250 sampling_rate).
                        // IF we skip catchup - then recording will stop for couple of seconds, when a device disconnect/connect without running SDK
                        // IF we switch catchup ON - then recording will stop for couple of seconds when 1 block+(some seconds)
                        // With catchup flow, if recording length is less than 2 seconds, SDK will never send stop event and
                        // switching data on SDK side from catchup to normal data mode could not be done.
                        // Solution - min 2 seconds recording.
                        if (cif.Missing_samples > 2 * cif.Sampling_rate)
                        {
                            _logger.Info($"Catchup initiated - seconds for catchup={cif.Sec_catchup:F2}.");
                            _isCatchup = true;
                            _catchupStartTime = DateTime.UtcNow;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("InitiateCatchup failed. Error: ", e);
            }
            return _isCatchup;

        }

        /// <summary>
        /// Calculate number of seconds to fill recording interrupt gaps associated with
        /// data missing from the unit during the session disconnected time.
        /// </summary>
        /// <returns></returns>
        public CatchupInfo CalculateSecondsForCatchup()
        {
            try
            {
                uint? cur_rec_len_in_blocks = GetRecordingLengthInBlocks();
                ushort sampling_rate = AmplifierSetup.header.sampling_rate;
                int samples_packet = DataPacketDescriptor.NumberOfSamplesPerDataPacket;

                if (HasAmplifierSetup && cur_rec_len_in_blocks != null)
                {
                    var catchupInfo = new CatchupInfo
                    {
                        Cur_rec_len_in_blocks = cur_rec_len_in_blocks.Value,
                        Start_blk_no = (uint)LastProcessedDataBlockNumber.Get,
                        Sampling_rate = sampling_rate,
                        SamplesPerPacket = (uint)samples_packet,
                        Missing_blocks = 0,
                        Missing_samples = 0
                    };

                    // During reconnect, last_processed_block_number remains the same during catchup.
                    // Add the amount of block we should have received since _catchupStartTime to the missing blocks
                    var catchUpTimeDiff = _catchupStartTime != DateTime.MinValue ? (DateTime.UtcNow - _catchupStartTime) : TimeSpan.Zero;
                    var fSamplesPerSecond = (double)sampling_rate / (double)samples_packet;
                    var catchupBlocks = fSamplesPerSecond * catchUpTimeDiff.TotalSeconds;
                    // The name says samples, but the value is packets per second, so catchupBlocks
                    // counts packets elapsed since catchup started. Only elapsed time longer than
                    // two seconds is added to the recording length. Example: 256 Hz over 16-sample
                    // packets is 16 packets per second, so the threshold is 32.
                    if (catchupBlocks > 2 * fSamplesPerSecond)
                    {
                        catchupInfo.Cur_rec_len_in_blocks += (uint)catchupBlocks;
                    }

                    if (catchupInfo.Cur_rec_len_in_blocks > catchupInfo.Start_blk_no)
                    {
                        // Block numbers advance by two per packet, so the block gap is halved to
                        // count missing packets. Example: length 1000 blocks, start 900 gives 50
                        // missing packets, and with 16 samples per packet that is 800 missing
                        // samples.
                        catchupInfo.Missing_blocks = (catchupInfo.Cur_rec_len_in_blocks - catchupInfo.Start_blk_no) / 2;
                        catchupInfo.Missing_samples = (ulong)catchupInfo.Missing_blocks * catchupInfo.SamplesPerPacket;
                    }

                    if (catchupInfo.Missing_samples > 0)
                    {
                        catchupInfo.Sec_catchup = (double)catchupInfo.Missing_samples / (double)catchupInfo.Sampling_rate;
                        catchupInfo.SecondsForCatchup = (uint)(catchupInfo.Sec_catchup + 0.5);
                    }

                    return catchupInfo;
                }
            }
            catch (Exception e)
            {
                _logger.Error("_CalculateSecondsForCatchup failed. Error: ", e);
            }
            return null;
        }

        // Normal shut down means that all amplifiers have stopped sampling, meaning that the amplifier
        // shorter record_state / packet count defines what the recording length of the session was.
        // This is irrespective of the sequence of events they will send - the amplifier reporting the 
        // last sample also generate a STRATUS_EVENT_RECORD_STOP event. The remaining amplifiers still
        // should be able to write 2 sample packets, sending a shorter recording length than the first
        // amplifier
        public uint? GetRecordingLengthInBlocks()
        {
            uint? cur_rec_len_in_blocks = null;
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
            {
                // Determine current recording length based on reported length
                if (_amp_state[amp_no].RecordState.IsValid)
                {
                    if (cur_rec_len_in_blocks != null)
                    {
                        // The shortest valid recording length among the amplifiers is used. The
                        // result is null when no amplifier has a valid record state.
                        if (_amp_state[amp_no].RecordState.len_in_blocks < cur_rec_len_in_blocks.Value)
                            cur_rec_len_in_blocks = _amp_state[amp_no].RecordState.len_in_blocks;
                    }
                    else
                    {
                        cur_rec_len_in_blocks = _amp_state[amp_no].RecordState.len_in_blocks;
                    }
                }
            }

            return cur_rec_len_in_blocks;
        }


        public bool IsPatientButtonPushed { get; set; }

        public bool UpdatePatientButton(bool isPatientButtonPushed)
        {
            if (IsPatientButtonPushed != isPatientButtonPushed)
            {
                IsPatientButtonPushed = isPatientButtonPushed;
                if (isPatientButtonPushed)
                    return true;
            }

            return false;
        }

        protected TELLERA_ConnectionState _connectionState;
        /// <summary>
        /// Set the connection state
        /// </summary>
        /// <param name="state"></param>
        public void SetConnectionState(TELLERA_ConnectionState state)
        {
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                _amp_state[amp_no].ConnectionState = state;
            _connectionState = state;
        }

        public TELLERA_RecordState AllAmplifiersRecordState
        {
            get
            {
                for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                {
                    TELLERA_RecordState state = _amp_state[amp_no].TELLERA_RecordState;
                    // Any amplifier in one of these error states decides the combined state, and
                    // the first such amplifier in index order wins. Otherwise the amplifiers must
                    // all agree, and any disagreement is reported as SS_STOPPED.
                    if (state == TELLERA_RecordState.SS_ERROR ||
                        state == TELLERA_RecordState.SS_BUFFER_OVERFLOW ||
                        state == TELLERA_RecordState.SS_MAX_STORETIME_REACHED ||
                        state == TELLERA_RecordState.SS_SD_READ_ERROR ||
                        state == TELLERA_RecordState.SS_SD_WRITE_ERROR ||
                        state == TELLERA_RecordState.SS_BATTERY_EMPTY ||
                        state == TELLERA_RecordState.SS_POWERSWITCH_OFF ||
                        state == TELLERA_RecordState.SS_AQUISITION_ERROR)
                    {
                        return state;
                    }
                }

                TELLERA_RecordState ret = _amp_state[0].TELLERA_SamplingState;
                for (int amp_no = 1; amp_no < _number_of_amplifiers; amp_no++)
                {
                    if (_amp_state[amp_no].TELLERA_SamplingState != ret)
                        return TELLERA_RecordState.SS_STOPPED;
                }

                return ret;
            }
        }

        public bool IsEMSsampling => AllAmplifiersRecordState == TELLERA_RecordState.SS_STARTED;

        // RoundTripTime workaround on TELLERA side - make sure we know the correct record state before sending
        // the event created by TELLERA_Startup. After VerifyReportedSamplingState() is called we know if the 
        // first amp is sampling. (All other amps are then checked prior to generating a restart sample event.
        // If not sampling, no restart event is generated in BinStatus_to_restartSampleEvents)
        public void VerifyReportedSamplingState()
        {
            try
            {
                for (int amp_no = 1; amp_no < _number_of_amplifiers; amp_no++)
                {
                    TELLERA_RecordState rsState = _amp_state[amp_no].RecordState.record_state;
                    TELLERA_RecordState statusExState = _amp_state[amp_no].StatusEx.sampling_status;
                    if ((rsState == TELLERA_RecordState.SS_STOPPED || rsState == TELLERA_RecordState.SS_STARTED))
                    {
                        if ((statusExState == TELLERA_RecordState.SS_STOPPED || statusExState == TELLERA_RecordState.SS_STARTED))
                        {
                            if (rsState != statusExState)
                            {
                                _logger.Warn($"VerifyReportedSamplingState - amp.{amp_no}" +
                                    $" RecordState {rsState} different from StatusEx {statusExState}.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("VerifyReportedSamplingState failed. Error: ", e);
            }
        }

        public void UpdateRecordState(uint amplifier_number, ref RecordState state)
        {
            if (amplifier_number >= 0 && amplifier_number < _number_of_amplifiers)
                _amp_state[amplifier_number].UpdateRecordState(ref state);
        }

        public void UpdateStatusEx(uint amplifier_number, ref TELLERA_StatusEx statusEx)
        {
            if (amplifier_number >= 0 && amplifier_number < _number_of_amplifiers)
                _amp_state[amplifier_number].UpdateStatusEx(ref statusEx);
        }

        public void UpdateStartupState(uint amplifier_number, ref TELLERA_Startup startup)
        {
            if (amplifier_number >= 0 && amplifier_number < _number_of_amplifiers)
                _amp_state[amplifier_number].UpdateStartupState(ref startup);
        }

        public void UpdateShutdownState(uint amplifier_number, ref TELLERA_ShutDown shutdown)
        {
            if (amplifier_number >= 0 && amplifier_number < _number_of_amplifiers)
                _amp_state[amplifier_number].UpdateShutdownState(ref shutdown);
        }

        public void ClearShutdownState()
        {
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                _amp_state[amp_no].ClearShutdownState();
        }

        public void ClearStartupState()
        {
            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                _amp_state[amp_no].ClearStartupState();
        }

        public bool IsNeedRestartSamplingOnTELLERAError()
        {
            TELLERA_RecordState state = AllAmplifiersRecordState;

            if (IsNeedRestart_RecordState(state))
            {
                if (_recordingCommand.IsAnyRecordMode || _recordingCommand.IsAnyPreviewMode)
                {
                    // Restart if RecordState need restarting

                    // However, it is possible that the amplifier firmware is buggy and will continue
                    // to report the error rather than progressing to SS_STOPPING.
                    // When this is the case, there is little the dsi wrapper can do about it.
                    _logger.Info($"Amplifier reports {state} " +
                        $"- this means we need to restart sampling.");
                    return true;
                }
            }

            // Give up, abort sampling.
            return false;
        }

        public bool IsNeedRestart_RecordState(TELLERA_RecordState state)
        {
            if (state == TELLERA_RecordState.SS_ERROR ||
                state == TELLERA_RecordState.SS_BUFFER_OVERFLOW ||
                state == TELLERA_RecordState.SS_SD_READ_ERROR ||
                state == TELLERA_RecordState.SS_SD_WRITE_ERROR ||
                state == TELLERA_RecordState.SS_BATTERY_EMPTY ||
                state == TELLERA_RecordState.SS_POWERSWITCH_OFF ||
                state == TELLERA_RecordState.SS_AQUISITION_ERROR)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the Current amplifier status.
        /// </summary>
        /// <returns></returns>
        public AmplifierStatus Get_SDK_AmplifierStatus(bool isAmplifiersConnected)
        {
            byte? batteryLevel = GetBatteryLevel();
            
            BatteryTrend trend = GetBatteryTrend();
            byte batteryStatus;
            switch (trend)
            {
                case BatteryTrend.Up:
                    // These numbers are the SDK battery_status codes: 3 for rising, 1 for steady,
                    // and 0 for falling or unknown.
                    batteryStatus = 3;
                    break;
                case BatteryTrend.Steady:
                    batteryStatus = 1;
                    break;
                case BatteryTrend.Down:
                default:
                    batteryStatus = 0;
                    break;
            }

            bool isEMSsampling = IsEMSsampling;
            RecordingMode mode = _recordingCommand.Mode;
            RecordingMode telleraMode = RecordingMode.STRATUS_RECORDING_MODE_NONE;

            // STRATUS_RECORDING_MODE_NONE is used in a few circumstances 
            // Disconnected
            // Connected, not started sampling, not recording, no preview mode
            if (isEMSsampling && mode != RecordingMode.STRATUS_RECORDING_MODE_NONE)
                telleraMode = mode;

            StatusError status = !IsSerialNumbersOk
                ? StatusError.STRATUS_ERROR_SERIAL_NUMBERS_MISMATCH
                : isAmplifiersConnected
                    ? Get_TELLERA_StatusError()         // Connected, returning the latest fatal / non fatal error
                    : StatusError.STRATUS_ERROR_NOT_CONNECTED;  // Disconnected (should perhaps return the latest state)

            AmplifierStatus ampStatus = new AmplifierStatus
            {
                recording_mode = (byte)telleraMode,
                operation_flags = _recordingCommand.operation_flags,

                battery_level = batteryLevel.HasValue ? (byte)batteryLevel.Value : (byte)0,
                battery_status = batteryStatus,

                internal_storage_mb = (ushort)(_amp_state[0].InternalStorage_KB / 1024),
                remaining_mb = (ushort)(_amp_state[0].InternalStorageRemaining_KB / 1024),

                sample_counter = SDKSampleCountOffset.Get + TELLERASampleCounter,  // Also available as an event
                daisy_chain_crc = 0,                            // ignore
                ethernet_ip = new byte[4],
                connected_modules = new byte[8],
                error = (byte)status,

                impedance_config = 0,
                alarm_status = 0,
                fenveza_modules_state = 0,
                // fenveza_cfg_error - could not be properly evaluated
                //  TELLERA does not know the original differentiator, but if the state is
                //  OK to transmit FENVEZA data, then the check side will not detect any
                //  error. To see this, set in AmplifierControllerService:
                //  UInt32 writer_header_current_type_id; to a different value and
                //  check what is reported.
                fenveza_cfg_error = _amp_state[0].ChannelInfoMatchesDataPacketType() ? (byte)STRATUS_FENVEZA_CFG_ERROR.STRATUS_FENVEZA_CFG_ERROR_NONE : (byte)STRATUS_FENVEZA_CFG_ERROR.STRATUS_FENVEZA_CFG_ERROR_CHANNEL,
                status2_flags = 0
            };

            if (_isCatchup)
            {
                CatchupInfo cif = CalculateSecondsForCatchup();
                if (cif != null)
                {
                    // Catchup is treated as finished once fewer than ten packets are still
                    // missing. A null result, meaning no valid record state or no setup, also ends
                    // catchup.
                    if (cif.Missing_blocks < 10)
                    {
                        _isCatchup = false; // We are there !
                    }
                    else
                    {
                        // catchup seconds are added to ethernet_ip as MSB is bit is used to indicate catchup seconds.
                        uint caup_sec = cif.SecondsForCatchup | 0x8000_0000;
                        ampStatus.ethernet_ip = BitConverter.GetBytes(caup_sec);
                    }
                }
                else
                {
                    _isCatchup = false; // Something went wrong!
                }
            }

            return ampStatus;
        }


        /// <summary>
        /// Calculates the current status values (max_priority 0 - 5) for all amplifiers and returns a STRATUS error code. 
        /// </summary>
        /// <returns></returns>
        public StatusError Get_TELLERA_StatusError()
        {
            TELLERA_StatusError? fatal_error = null;

            // Find the most severe error, if any exists.
            for (int amp_no = 0; amp_no < _number_of_amplifiers; ++amp_no)
            {
                // For each amplifier, the shutdown error takes priority over the startup error,
                // which takes priority over StatusEx. Across amplifiers, the last amplifier with
                // an error decides the result.
                if (_amp_state[amp_no].ShutdownState.IsValid && _amp_state[amp_no].ShutdownState.fatal_error != TELLERA_StatusError.FATAL_ERROR_NONE)
                {
                    fatal_error = _amp_state[amp_no].ShutdownState.fatal_error;
                    continue;
                }

                if (_amp_state[amp_no].StartupState.IsValid && _amp_state[amp_no].StartupState.fatal_error != TELLERA_StatusError.FATAL_ERROR_NONE)
                {
                    fatal_error = _amp_state[amp_no].StartupState.fatal_error;
                    continue;
                }

                if (_amp_state[amp_no].StatusEx.IsValid && _amp_state[amp_no].StatusEx.fatal_error != TELLERA_StatusError.FATAL_ERROR_NONE)
                {
                    fatal_error = _amp_state[amp_no].StatusEx.fatal_error;
                    continue;
                }
            }

            if (fatal_error == null)
            {
                // All is fine. No Errors.
                return StatusError.STRATUS_ERROR_NONE;
            }

            if (fatal_error != TELLERA_StatusError.FATAL_ERROR_NONE)
            {
                if (TELLERA_Helper.IsSDcardError(fatal_error.Value))
                {
                    return StatusError.STRATUS_ERROR_INTERNAL_STORAGE_FULL;
                }

                // A power-down fatal error is reported to the SDK as no error.
                if (fatal_error == TELLERA_StatusError.FATAL_ERROR_POWER_DOWN)
                {
                    return StatusError.STRATUS_ERROR_NONE;
                }

                return StatusError.STRATUS_ERROR_STATE_CHANGE;
            }

            return StatusError.STRATUS_ERROR_NONE;
        }



        public bool IsAnyAmplifierStatusExError()
        {
            for (int amp_no = 0; amp_no < _number_of_amplifiers; ++amp_no)
            {
                TELLERA_StatusEx statusEx = _amp_state[amp_no].StatusEx;

                if (statusEx.IsValid && TELLERA_Helper.IsRecordStateError(statusEx.sampling_status))
                    return true;

                if (statusEx.fatal_error != TELLERA_StatusError.FATAL_ERROR_NONE)
                    return true;
            }

            return false;
        }

        public bool IsAnyAmplifierNeedsRestart()
        {
            for (int amp_no = 0; amp_no < _number_of_amplifiers; ++amp_no)
            {
                TELLERA_StatusEx statusEx = _amp_state[amp_no].StatusEx;

                if (statusEx.IsValid && TELLERA_Helper.IsRestartRequiredError(statusEx.fatal_error))
                    return true;
            }

            return false;
        }


        public double BatteryEmptyVoltage = 3.5;
        public double BatteryFullVoltage = 4.15;

        /// <summary>
        /// Returns the battery level, in percent (0-100)
        /// </summary>
        /// <param name="batt_volt"></param>
        /// <returns></returns>
        public byte CalculateBatteryLevel(double batt_volt)
        {
            if (batt_volt < BatteryEmptyVoltage) return 0;
            if (batt_volt > BatteryFullVoltage) return 100;

            double voltsPerPercent = (BatteryFullVoltage - BatteryEmptyVoltage) / 100.0;
            // The level is linear between the empty and full voltages. Example: 3.825 V gives
            // (3.825 - 3.5) / 0.0065 = 50 percent.
            double level = (batt_volt - BatteryEmptyVoltage) / voltsPerPercent;
            if (level <= 0)
                return 0;

            // Adding 0.5 before the cast rounds the level to the nearest whole percent.
            byte rounded_level = (byte)(level + 0.5);

            return rounded_level;
        }

        public double CalculateBatteryVoltageFromLevel(byte level)
        {
            if (level > 100)
                return BatteryFullVoltage;
            double voltsPerPercent = (BatteryFullVoltage - BatteryEmptyVoltage) / 100.0;
            // This is the inverse of CalculateBatteryLevel. Example: 20 percent gives 3.5 + 20 *
            // 0.0065 = 3.63 V.
            return BatteryEmptyVoltage + level * voltsPerPercent;
        }

        public void SetBatteryLowLevelEventThreshold(byte battLowLevelThreshold)
        {
            double threshold = CalculateBatteryVoltageFromLevel(battLowLevelThreshold);
            _logger.Info($"Set battery low level threshold = {battLowLevelThreshold}" +
                $" == {threshold:F2} volts.");

            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                _amp_state[amp_no].BatteryLowLevelEventVoltage = threshold;
        }

        /// <summary>
        /// Returns the lowest battery level of the amplifiers, or null if unavailable.
        /// </summary>
        /// <returns></returns>
        public byte? GetBatteryLevel()
        {
            double? min_vbatt = null;

            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
            {
                double? vBatt = _amp_state[amp_no].BatteryVoltage;

                // Find the smallest one
                if (vBatt.HasValue)
                {
                    if (min_vbatt != null)
                    {
                        if (min_vbatt.Value > vBatt.Value)
                            min_vbatt = vBatt;
                    }
                    else
                        min_vbatt = vBatt;
                }
            }

            if (min_vbatt != null)
            {
                return CalculateBatteryLevel(min_vbatt.Value);
            }

            return null;
        }

        BatteryTrend GetBatteryTrend()
        {
            BatteryTrend ret = BatteryTrend.Down;

            for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
            {
                BatteryTrend trend = _amp_state[amp_no].BatteryVoltageTrend.GetTrend();
                if (trend == BatteryTrend.Down)
                    return BatteryTrend.Down;
                // Any amplifier reporting Down makes the overall trend Down. Otherwise the lowest
                // trend value among the amplifiers is kept, with Down as the start value.
                if (trend < ret)
                    ret = trend;
            }

            return ret;
        }


        /// <summary>
        /// Gets the serial numbers of all connected aplifiers.
        /// </summary>
        public TELLERA_SerialNumbers GetConnectedAmplifiersSerialNumbers()
        {
            TELLERA_SerialNumbers serialNumbers = TELLERA_SerialNumbers.MakeNew();

            try
            {
                for (uint amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                {
                    // The full StatusEx is used only while connected. Otherwise the preliminary
                    // status is used to supply the serial numbers.
                    TELLERA_StatusEx status_ex =
                        _connectionState == TELLERA_ConnectionState.Connected
                        ? _amp_state[amp_no].StatusEx
                        : _amp_state[amp_no].PreliminaryStatusEx;
                    serialNumbers.SetSerialNumber((byte)amp_no, ref status_ex);
                }

                serialNumbers.NumberOfAmplifiers = (byte)_number_of_amplifiers;
            }
            catch (Exception e)
            {
                _logger.Error("GetConnectedAmplifiersSerialNumbers failed. Error: ", e);
            }

            return serialNumbers;
        }


        /// <summary>
        /// Return the amplifier version info.
        /// </summary>
        /// <returns></returns>
        public AmplifierVersionInfo Get_SDK_AmplifierVersionInfo()
        {
            AmplifierVersionInfo amplifierVersionInfo = new AmplifierVersionInfo()
            {
                sdk_major_version = 1,
                sdk_minor_version = 26
            };

            try
            {
                amplifierVersionInfo.SetAmplifierName("TELLERA");
                string fw_version = "";
                string serial_number = "";
                for (int amp_no = 0; amp_no < _number_of_amplifiers; amp_no++)
                {
                    if (amp_no > 0)
                    {
                        fw_version += ", ";
                        serial_number += ", ";
                    }
                    // Internal fw version
                    string version = _amp_state[amp_no].StatusEx.GetFirwareVersion();
                    if (version != null)
                    {
                        // fw version can be max 12 chars, reduce the info.
                        if (_number_of_amplifiers > 1 && version.Length > 11)
                            version = version.Substring(0, 11);

                        fw_version += version;
                    }

                    // Serial number
                    serial_number += _amp_state[amp_no].StatusEx.GetSerialNumber();
                }

                amplifierVersionInfo.SetFirmwareVersion(fw_version);
                amplifierVersionInfo.SetSerialNumber(serial_number);
                amplifierVersionInfo.SetConnectionType(AmplifierConnectionType.STRATUS_CONNECTION_TYPE_ETHERNET);
            }
            catch (Exception e)
            {
                _logger.Error("Get_SDK_AmplifierVersionInfo failed. Error: ", e);
            }

            return amplifierVersionInfo;
        }


        public void SetExamInfo(ExamInfo exam_info)
        {
            _logger.Info($"SetExamInfo - {exam_info}");
            if (ExamInfo.GetExamID() != Guid.Empty)
            {
                _logger.Warn($"Previous exam id {ExamInfo} not cleared before starting new exam");
            }
            ExamInfo = exam_info;

            // Save the exam id in persistent storage
            ReadWriteToFile.WritePacket<ExamInfo>(ExamInfo, FN_examID);
        }


        public void ClearExamInfo()
        {
            _logger.Info($"ClearExamInfo");
            ExamInfo exam_info = ExamInfo;
            // The exam info is copied into a local, changed, and assigned back, so the new id is
            // stored whether ExamInfo is a value type or a reference type.
            exam_info.SetExamID(Guid.Empty);
            ExamInfo = exam_info;

            // Remove it from persistent storage
            ReadWriteToFile.Remove(FN_examID);
        }


        public void SetRecordingCommand(RecordingCommand recordingCommand)
        {
            _logger.Info($"SetLastRecordingCommand - {recordingCommand}");

            _recordingCommand = recordingCommand;

            ReadWriteToFile.WritePacket<RecordingCommand>(_recordingCommand, FN_recordingCommand);

            // If we have a recording command, in the beginning of the session, it must be a recording start up
            // where the whole recording command is set once. I.e the amplifier should be ready to start sampling at once,
            // Set the recording start time as it may take a few seconds, the user only will need to have this amount of time on the recording.
            if (recordingCommand.IsRecordFENVEZAMode)
                ScheduledRestartRecording.SetRecordStartTime();
            else
                // In the unlikely event the user cancelled the scheduled recording already, delete the pending time
                ScheduledRestartRecording.Delete();
        }

        public bool IsRecordingCommand_RecordFENVEZA => _recordingCommand.IsRecordFENVEZAMode;
        public bool IsRecordingCommand_AnyRecordingMode => _recordingCommand.IsAnyRecordMode;

        public bool SetAmplifierSetup(AmplifierSetup setup)
        {
            _logger.Info($"SetAmplifierSetup - number of channels={setup?.inputs.Count}");

            AmplifierSetup = setup;

            // Ch22Mode depends on the new setup, so it must be refreshed before the setup is saved
            // and validated.
            _SetCH22Mode(); // set it from amplifier setup

            ReadWriteToFile.WritePacket<AmplifierSetup>(AmplifierSetup, FN_amplifierSetup);

            return IsAmplifierSetupValid;
        }

        public AmplifierSetupResponse GetAmplifierSetupResponse()
        {
            AmplifierSetupResponse amplifierSetupResponse = new AmplifierSetupResponse();

            amplifierSetupResponse.header.input_count = AmplifierSetup.header.input_count;
            amplifierSetupResponse.header.sampling_rate = AmplifierSetup.header.sampling_rate;

            List<InputResponseDescription> irds = new List<InputResponseDescription>();

            foreach (InputDescription input in AmplifierSetup.inputs)
            {
                InputResponseDescription ird = new InputResponseDescription();

                ird.hardware_input_id = input.hardware_input_id;
                ird.label = input.label;
                ird.dc_filter_type_id = input.dc_filter_type_id;
                ird.channel_sampling_rate = input.channel_sampling_rate;
                ird.gain = input.gain;
                ird.gain_after_dc_filter = input.gain_after_dc_filter;
                ird.physical_min = DataPacketDescriptor.PhysicalMin;
                ird.physical_max = DataPacketDescriptor.PhysicalMax;
                ird.physical_units = _GetPhysicalUnitsEnumForInput(input);
                ird.digital_min = _IsSleepSpO2(input) ? DataPacketDescriptor.PhysicalMin : DataPacketDescriptor.DigitalMin;
                ird.digital_max = _IsSleepSpO2(input) ? DataPacketDescriptor.PhysicalMax : DataPacketDescriptor.DigitalMax;
                ird.bits_data = (byte)(DataPacketDescriptor.BytesData * 8);
                ird.data_interpretation = (byte)DataPacketDescriptor.DataInterpretation;
                ird.channel_options = input.channel_options;

                irds.Add(ird);
            }

            amplifierSetupResponse.inputs = irds;

            return amplifierSetupResponse;
        }

        private bool _IsSleepSpO2(InputDescription input)
        {
            if (_first_headbox_type == HeadBoxType.Sleep)
            {
                if (input.hardware_input_id == 8 || input.hardware_input_id == 9)
                    return true;
            }
            return false;
        }

        private byte _GetPhysicalUnitsEnumForInput(InputDescription input)
        {
            if (input.hardware_input_id == 22
                && Ch22Mode == 1) return 2; // EKG
            else
                return 3; // VOLT
        }

        private void _SetCH22Mode()
        {
            if (AmplifierSetup == null)
                return;
            // This finds the input on channel 22 that has channel_options set to 1. If there is no
            // such input, FirstOrDefault yields the default element, so Ch22Mode becomes the
            // default value of channel_options.
            InputDescription input = AmplifierSetup.inputs.FirstOrDefault(x => x.hardware_input_id == 22 && x.channel_options == 1);
            Ch22Mode = (byte)input.channel_options;
        }

        private bool _VerifyAmplifierSetup()
        {
            try
            {
                // TELLERA specific Input checks. These inputs are allowed.
                ushort maxHardwareId = (ushort)_max_number_of_channels;

                if (AmplifierSetup == null)
                {
                    return false;
                }

                // Every input must use the same DC filter as the first input. Every hardware id
                // must also lie between 1 and 32 times the number of headboxes.
                byte prevFilterId = (AmplifierSetup.inputs.Count > 0) ? AmplifierSetup.inputs[0].dc_filter_type_id : (byte)0;

                foreach (InputDescription input in AmplifierSetup.inputs)
                {
                    if (input.hardware_input_id < 1 || input.hardware_input_id > maxHardwareId)
                    {
                        return false;
                    }

                    if (prevFilterId != input.dc_filter_type_id)
                    {
                        _logger.Debug($"Currently it is not supported to have different channels with different filter.");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("_VerifyAmplifierSetup failed. Error: ", e);
            }
            return false;
        }
    }
}
