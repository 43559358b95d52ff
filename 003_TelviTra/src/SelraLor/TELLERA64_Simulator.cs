/*
 * Simulates an amplifier on two TCP ports bound to the loopback address. A telegram thread accepts
 * one client, parses start, stop, record-state and status commands, and sends its replies through
 * a queue. A data thread accepts one client and, while sampling is on, turns Stopwatch time into
 * sample counts and sends 3-sample blocks filled by TELLERA_Generator. Each start or stop of
 * sampling saves a packed struct to a file. StartSimulator restores that struct and recomputes the
 * sample counter and block number from the time elapsed since the stored start, so a restarted
 * simulator carries on counting. _samplingLock guards the timing fields that both threads use, and
 * StopSimulator clears _shouldRun to end both loops.
 */
using log4net;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using System.Diagnostics;
using System.Net;
using SelraLor.Packets;

namespace SelraLor
{
    public partial class TELLERA64_Simulator
    {
        private static ILog _logger = LogManager.GetLogger(typeof(TELLERA64_Simulator));
        protected SimulatorState _simulatorState;

        /// <summary>
        /// Sequential layout with Pack = 1 lets WriteStructToFile and ReadStructFromFile treat the
        /// struct as raw bytes. The 480-byte reserved array is part of that size. Times are stored
        /// as DateTime.ToBinary values and read back with FromBinary.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected struct SimulatorState
        {
            public override string ToString()
            {
                DateTime startTime = DateTime.FromBinary(this.startTime);
                DateTime stopTime = DateTime.FromBinary(this.stopTime);

                return $"{nameof(isSampling)}={isSampling}, {nameof(patientId)}=0x{patientId:X8}, {nameof(channel_count)}={channel_count}, {nameof(sampling_rate)}={sampling_rate}, {nameof(startTime)}={startTime.ToString("yyyy-MM-dd HH:mm:ss")}, {nameof(stopTime)}={stopTime.ToString("yyyy-MM-dd HH:mm:ss")}";
            }

            public bool isSampling;
            public long startTime;
            public UInt32 sampling_rate;
            public UInt32 channel_count;
            public UInt32 patientId;
            public long stopTime;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 480)] public byte[] reserved;
        }

        protected string FN_simulatorState = "TELLERA_Simulator_State.bin";

        protected int tcp_data_port = 4000;
        protected int tcp_telegram_port = 4001;

        /// <summary>
        /// The field is volatile so both worker loops see the false written by StopSimulator.
        /// </summary>
        protected volatile bool _shouldRun = true;

        protected TcpListener tcp_listener_telegram;
        protected TcpListener tcp_listener_data;

        protected Thread _telegramThreadHandle;
        protected Thread _dataThreadHandle;

        /// <summary>
        /// Each queue is drained by the thread that owns its socket, one packet per loop pass.
        /// Telegram replies are queued while commands are parsed, and data packets are queued by
        /// the generation step.
        /// </summary>
        protected ConcurrentQueue<byte[]> _telegram_packets_queue = new();
        protected ConcurrentQueue<byte[]> _data_packets_queue = new();


        protected UInt32 _sampling_rate = 1000;
        protected UInt32 _channel_count = 64;

        /// <summary>
        /// This holds Stopwatch ticks per sample. At 1000 Hz with a 10 MHz Stopwatch it is 10,000,
        /// and it is recomputed whenever the sampling rate changes.
        /// </summary>
        protected long _conv_factor = Stopwatch.Frequency / 1000;

        /// <summary>
        /// Restarted at each start of sampling. The current sample count is (_PLR_ticks + elapsed
        /// ticks) / _conv_factor.
        /// </summary>
        protected Stopwatch _dataTimer = Stopwatch.StartNew(); // stopwatch starting at simulator start

        protected DateTime _startTime = DateTime.MinValue;
        protected DateTime _stopTime = DateTime.MinValue;

        protected bool _isSampling;
        protected uint _lastDataSampleCounter;

        /// <summary>
        /// Each data packet carries this many samples, and block numbers advance by 2 per packet.
        /// </summary>
        protected int _data_points_per_block = 3;
        protected uint _last_block_number;

        protected uint _patientId;

        protected TELLERA_Generator _generator = new TELLERA_Generator();

        /// <summary>
        /// Stopwatch ticks already elapsed before the timer's current run. After a restart it holds
        /// the time since the stored start, and a new start resets it to 0.
        /// </summary>
        protected long _PLR_ticks;

        /// <summary>
        /// Sample-number window in which the patient-button bit is set; _IsPatientButtonPushed
        /// moves it forward.
        /// </summary>
        protected uint _patientButtonEventBegin;
        protected uint _patientButtonEventEnd;

        private readonly object _samplingLock = new object();

        public TELLERA64_Simulator(int telegram_port, int data_port)
        {
            _logger.Debug("ctor called");
            tcp_telegram_port = telegram_port;
            tcp_data_port = data_port;

            // Both listeners accept connections only from the same machine.
            IPAddress local_ip = IPAddress.Parse("127.0.0.1");

            tcp_listener_telegram = new TcpListener(local_ip, telegram_port);
            tcp_listener_data = new TcpListener(local_ip, data_port);
        }

        public void StartSimulator()
        {
            // When sampling, this fallback struct supplies not-sampling at 1000 Hz with 64
            // channels, a zero patient id and a zero stop time.
            _simulatorState = ReadWriteToFile.ReadStructFromFile(FN_simulatorState,
                new SimulatorState()
                {
                    isSampling = false,
                    startTime = DateTime.MinValue.ToBinary(),
                    sampling_rate = 1000,
                    channel_count = 64
                });

            _isSampling = _simulatorState.isSampling;
            _logger.Info($"Start simulator - {_simulatorState.ToString()}");

            _patientId = _simulatorState.patientId;
            _startTime = DateTime.FromBinary(_simulatorState.startTime);
            _stopTime = DateTime.FromBinary(_simulatorState.stopTime);
           
            _sampling_rate = _simulatorState.sampling_rate;
            _channel_count = _simulatorState.channel_count;

            // Only a state restored as sampling rebuilds the counters and the generator. Otherwise
            // they stay at their defaults until a start telegram arrives.
            if (_isSampling)
            {
                _conv_factor = Stopwatch.Frequency / _sampling_rate;

                var localDateTime = DateTime.UtcNow;
                var elapsedTime = (localDateTime - _startTime);

                // Elapsed time is converted to Stopwatch ticks and divided by the same factor. For
                // example, 5 s is 50,000,000 ticks at 10 MHz, and 50,000,000 / 10,000 gives 5000 samples.
                long elapsedStopwatchTicks = (long)(elapsedTime.TotalSeconds * Stopwatch.Frequency);
                _lastDataSampleCounter = (uint)(elapsedStopwatchTicks / _conv_factor);

                // Integer division by the block size, and block numbers step by 2, so 5000 samples
                // / 3 gives 1666 blocks and block number 3332.
                _last_block_number = (uint)(_lastDataSampleCounter / _data_points_per_block * 2);

                // Seeding _PLR_ticks with the elapsed ticks lets the data thread's count continue
                // from the restored value instead of from zero.
                _PLR_ticks = elapsedStopwatchTicks;

                _generator.Initialize(_sampling_rate, _channel_count);
            }

            _telegramThreadHandle = new Thread(new ParameterizedThreadStart(_TelegramThreadN));
            _telegramThreadHandle.Name = "telegram";
            // The instance is passed as the thread argument, but both thread methods use the
            // instance fields directly.
            _telegramThreadHandle.Start(this);

            _dataThreadHandle = new Thread(new ParameterizedThreadStart(_DataThreadN));
            _dataThreadHandle.Name = "data";
            _dataThreadHandle.Start(this);
        }

        public void StopSimulator()
        {
            _logger.Info("Stop simulator");
            // The loops check this flag on each pass. A thread still blocked waiting for a client
            // in AcceptTcpClient does not see it until a client connects.
            _shouldRun = false;

            Helpers.WaitForThreadExitOrAbort(ref _telegramThreadHandle, 50, 300);
            Helpers.WaitForThreadExitOrAbort(ref _dataThreadHandle, 50, 300);
        }

        protected enum SimulatorStateChange
        {
            StartSampling,
            StopSampling
        }

        protected void _UpdateAndSaveSimulatorState(SimulatorStateChange change)
        {
            // The snapshot is built from the current fields. Both change kinds store it the same
            // way, and the file is rewritten in every case.
            var newState = new SimulatorState()
            {
                isSampling = _isSampling,
                startTime = _startTime.ToBinary(),
                sampling_rate = _sampling_rate,
                channel_count = _channel_count,
                patientId = _patientId,
                stopTime = _stopTime.ToBinary()
            };

            _logger.Info($"_UpdateAndSaveSimulatorState - change={change.ToString()} - newState: {newState.ToString()}");

            switch (change)
            {
                case SimulatorStateChange.StartSampling:
                    {
                        _simulatorState = newState;
                        break;
                    }
                case SimulatorStateChange.StopSampling:
                    {
                        _simulatorState = newState;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            ReadWriteToFile.WriteStructToFile(_simulatorState, FN_simulatorState);
        }

        private void _TelegramThreadN(object thisInstance)
        {
            _logger.Info("Telegram thread starting.");
            try
            {
                tcp_listener_telegram.Start();

                // Only one client is served per thread run. When it disconnects or an exception
                // occurs, the listener is stopped and the thread ends.
                using (TcpClient client = tcp_listener_telegram.AcceptTcpClient())
                {
                    _logger.Info($"Telegram client connected");

                    NetworkStream ns = client.GetStream();

                    Byte[] recvBytes = new Byte[2048];

                    // The loop polls for input and for queued replies without sleeping. Each Read
                    // of up to 2048 bytes is handled as one packet.
                    while (_shouldRun)
                    {
                        if (ns.DataAvailable)
                        {
                            int recvBytesCnt = ns.Read(recvBytes, 0, recvBytes.Length);

                            _ParsePacket(recvBytes, recvBytesCnt);
                        }

                        byte[] tel_data;

                        if (!_telegram_packets_queue.IsEmpty && _telegram_packets_queue.TryDequeue(out tel_data))
                        {
                            ns.Write(tel_data, 0, tel_data.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Unhandled exception in _TelegramThreadN", ex);

            }
            finally
            {
                tcp_listener_telegram.Stop();
            }

            _logger.Info("Telegram thread ends.");
        }

        private void _ParsePacket(byte[] packet, int pkt_len)
        {
            // The telegram type is taken from the first byte of the buffer. Types not listed in
            // the switch are ignored.
            TelviTra.Telegram type = TelviTra.Telegram.Unknown;

            if (packet.Length >= 1)
            {
                type = (TelviTra.Telegram)packet[0];
            }

            switch (type)
            {
                case TelviTra.Telegram.TEL_P_STOP_SAMPLING:
                    {
                        _StopSampling();
                        break;
                    }
                case TelviTra.Telegram.TEL_P_START_SAMPLING:
                    {
                        _StartSampling(packet, pkt_len);
                        break;
                    }
                case TelviTra.Telegram.TEL_P_GET_RECORD_STATE:
                    {
                        _EnqueRecordStatePacket();
                        break;
                    }
                case TelviTra.Telegram.TEL_P_GET_STATUS_EX:
                    {
                        _EnqueueStatusExPacket();
                        break;
                    }
            
            }
        }

        private void _StopSampling()
        {
            _logger.Debug("_StopSampling");

            // A stop while not sampling changes nothing and writes no state. Only a real
            // transition stamps the stop time and saves.
            if (_isSampling)
            {
                _isSampling = false;
                _stopTime = DateTime.UtcNow;
                _UpdateAndSaveSimulatorState(SimulatorStateChange.StopSampling);
            }
        }

        private void _StartSampling(byte[] packet, int pkt_len)
        {
            _logger.Debug("_StartSampling");

            // Packets shorter than the StartSampling struct are ignored.
            if (pkt_len >= Marshal.SizeOf(typeof(TelviTra.StartSampling)))
            {
                TelviTra.StartSampling msg = Serialization.Deserialize<TelviTra.StartSampling>(packet);

                int sampling_rate = (int)msg.sampling_rate;

                // A repeated start with the same rate and patient leaves a running recording
                // untouched. A different rate or patient restarts counting from zero.
                if (_isSampling && _sampling_rate == sampling_rate && _patientId == msg.patient_id)
                {
                    _logger.Debug("Simulator is already sampling - ignoring command");
                    return;
                }

                // All timing fields change under the lock, so the data thread never computes a
                // count from half-updated values. The state file is written after the lock is
                // released.
                lock (_samplingLock)
                {
                _sampling_rate = (uint)sampling_rate;
                _patientId = msg.patient_id;
                _conv_factor = Stopwatch.Frequency / _sampling_rate;

                _startTime = DateTime.UtcNow;
                _stopTime = DateTime.MinValue;
                _PLR_ticks = 0;
                _dataTimer.Restart();

                _lastDataSampleCounter = 0;
                _last_block_number = 0;

                _generator.Initialize(_sampling_rate, _channel_count);

                _isSampling = true;
                }
                _UpdateAndSaveSimulatorState(SimulatorStateChange.StartSampling);
            }
        }

        private void _EnqueRecordStatePacket()
        {
            TelviTra.RecordState rs = TelviTra.RecordState.MakeNew();

            rs.patient_id = _patientId;

            rs.sampling_rate = _sampling_rate;
            rs.len_in_blocks = 00;

            // The format has no separator between date and time, which gives 10 date characters
            // plus 8 time characters: exactly the 18 bytes allocated. When not sampling, the end
            // time uses the stored stop time, which is DateTime.MinValue until a stop has
            // occurred.
            rs.start_time = new byte[18];  /* start_time in ascii: YYYY-MM-DD HH24:MM:SS || 18 characters */
            String start_time = _startTime.ToString("yyyy-MM-ddHH:mm:ss");
            byte[] start_time_ascii = Encoding.ASCII.GetBytes(start_time);
            Buffer.BlockCopy(start_time_ascii, 0, (Array)rs.start_time, 0, start_time_ascii.Length);

            rs.end_time = new byte[18];  /* end_time in ascii: YYYY-MM-DD HH24:MM:SS || 18 characters */
            String end_time = _stopTime.ToString("yyyy-MM-ddHH:mm:ss");
            byte[] end_time_ascii = Encoding.ASCII.GetBytes(end_time);
            Buffer.BlockCopy(end_time_ascii, 0, (Array)rs.end_time, 0, end_time_ascii.Length);

            rs.record_state = _isSampling ? TelviTra.TELLERA_RecordState.SS_STARTED : TelviTra.TELLERA_RecordState.SS_STOPPED;
            rs.sub_record_state = rs.record_state;

            // These are fixed serial-number bytes, the same values sent in the status reply.
            rs.SN_01 = 0x39;
            rs.SN_02 = 0x38;
            rs.SN_03 = 0x37;
            rs.SN_04 = 0x36;

            rs.SD_Transfer_retry_Error_count = 0;
            rs.SD_Write_Error_count = 0;
            rs.SD_READ_Error_count = 0;
            rs.BUFFER_Overflow_Error_count = 0;

            byte[] record_state_packet = Serialization.Serialize(rs);
            _telegram_packets_queue.Enqueue(record_state_packet);
        }

        private void _EnqueueStatusExPacket()
        {
            TelviTra.TELLERA_StatusEx stt = TelviTra.TELLERA_StatusEx.MakeNew();

            // Version strings are copied into 22-byte zero-filled arrays, so a replacement string
            // must stay within 22 ASCII bytes.
            stt.firmware_version = new byte[22];
            var fw_ver_bytes = Encoding.ASCII.GetBytes("FW123.456.ble");
            Buffer.BlockCopy(fw_ver_bytes, 0, stt.firmware_version, 0, fw_ver_bytes.Length);

            stt.wlan_version = new byte[22];
            var wlan_ver_bytes = Encoding.ASCII.GetBytes("ESP32something.ble");
            Buffer.BlockCopy(wlan_ver_bytes, 0, stt.wlan_version, 0, wlan_ver_bytes.Length);
            stt.SN_01 = 57;
            stt.SN_02 = 56;
            stt.SN_03 = 55;
            stt.SN_04 = 54;

            stt.channel_info = 1;
            stt.fatal_error = TelviTra.TELLERA_StatusError.FATAL_ERROR_NONE;
            stt.sampling_status = _isSampling ? TelviTra.TELLERA_RecordState.SS_STARTED : TelviTra.TELLERA_RecordState.SS_STOPPED;

            stt.cnt_of_records = 0;

            byte[] stt_packet = Serialization.Serialize(stt);
            _telegram_packets_queue.Enqueue(stt_packet);
        }

        private void _DataThreadN(object thisInstance)
        {
            _logger.Info($"Data thread starting.");
            try
            {
                tcp_listener_data.Start();

                using (TcpClient client = tcp_listener_data.AcceptTcpClient())
                {
                    _logger.Info($"Data client connected");

                    NetworkStream ns = client.GetStream();

                    Byte[] recvBytes = new Byte[2048];

                    while (_shouldRun)
                    {
                        if (ns.DataAvailable)
                        {
                            int recvBytesCnt = ns.Read(recvBytes, 0, recvBytes.Length);
                            _ParsePacketFromDataClient(recvBytes, recvBytesCnt);
                        }

                        byte[] tel_data;
                        if (!_data_packets_queue.IsEmpty && _data_packets_queue.TryDequeue(out tel_data))
                        {                              
                            ns.Write(tel_data, 0, tel_data.Length);
                        }

                        // Each pass recomputes the expected count under the lock. Packets are
                        // generated only while sampling and only when the count has moved past the
                        // last generated sample.
                        lock (_samplingLock)
                        {
                        var currentSampleCounter = (UInt32)((_PLR_ticks + _dataTimer.ElapsedTicks) / _conv_factor);
                        if (_isSampling && currentSampleCounter > _lastDataSampleCounter)
                        {
                            _GenerateDataPackets(currentSampleCounter);
                        }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Unhandled exception in _DataThreadN", ex);
            }
            finally
            {
                tcp_listener_data.Stop();
            }

            _logger.Info("Data thread ends.");
        }

        private void _GenerateDataPackets(ulong currentSampleCounter)
        {
            _Generate_64ch_32bit_DataPackets(currentSampleCounter);


        }

        private void _Generate_64ch_32bit_DataPackets(ulong currentSampleCounter)
        {
            // Blocks are emitted while more than one block's worth of samples is pending. With a
            // last value of 0 and a current value of 7, blocks cover samples 0–2 and 3–5 with
            // block numbers 0 and 2. Sample 6 waits for a later pass because 6 + 3 < 7 is false.
            while (_lastDataSampleCounter + (uint)_data_points_per_block < currentSampleCounter)
            {
                TelviTra.TELLERA_Data_64ch_32bit data_packet = new();

                data_packet.header = new();
                data_packet.header.block_number_array = new byte[4] { 0, 0, 0, 0 };
                data_packet.header.SetBlockNumber(_last_block_number);

                data_packet.data_point = new TelviTra.DataPoint_64ch_32bit[_data_points_per_block];

                for (int i = 0; i < _data_points_per_block; ++i)
                {
                    // The header uses the counter value before the post-increment, so the header
                    // number and the generated samples refer to the same sample.
                    data_packet.data_point[i].dp_header = _Make_DataPoint_Header(_lastDataSampleCounter);
                    data_packet.data_point[i].data = _generator.GetSamples(_lastDataSampleCounter++);
                }

                _last_block_number += 2;

                byte[] data_packet_serialized = Serialization.Serialize(data_packet);
                _data_packets_queue.Enqueue(data_packet_serialized);
            }
        }

        private TelviTra.DataPoint_Header _Make_DataPoint_Header(UInt64 sample_counter)
        {
            // The sample counter is truncated to 32 bits for the data-point number.
            UInt32 dp_number = (uint)sample_counter;
           
            var dp_header = new TelviTra.DataPoint_Header()
            {
                position_sensor = _GetPositionSensor(dp_number),
                bit_array = _GetBitArray(dp_number),
                batt_pleth = _GetBattPleth(dp_number),
                header_buffer = _GetHdrBuffer(dp_number),
            };

            dp_header.SetDataPointNumber(dp_number);

            return dp_header;
        }

        private SByte _GetPositionSensor(uint dp_number)
        {
            return 0;
        }

        private byte _GetBitArray(uint dp_number)
        {
           // Bit 0 is set inside the patient-button window, and bit 3 is set for odd data-point
           // numbers.
           return (byte)((_IsPatientButtonPushed(dp_number) ? 0b00000001 : 0b0000_0000) |
                                              0b00000000 |
                                              0b00000000 |
                                              (dp_number % 2 == 1 ? 0b00001000 : 0b0000_0000));
        }

        private bool _IsPatientButtonPushed(uint dp_number)
        {
            // Once a number passes the window end, the next window starts 10 seconds' worth of
            // samples after _lastDataSampleCounter and lasts 0.3 seconds. At 1000 Hz with a
            // counter of 5000, that gives 15000 to 15300. Both bounds start at 0, so sample 0 is
            // not inside a window and sample 1 schedules the first one.
            if (dp_number > _patientButtonEventEnd)
            {
                _patientButtonEventBegin = (uint)_lastDataSampleCounter + 10 * _sampling_rate;
                _patientButtonEventEnd = _patientButtonEventBegin + (uint)(_sampling_rate * 0.300);
            }
            return dp_number >= _patientButtonEventBegin && 
                   dp_number < _patientButtonEventEnd;
        }

        private Byte _GetBattPleth(UInt32 dp_number)
        {
             bool isEvenNumber = (dp_number % 2 == 0);
             byte batt_pleth = 0; // 0-127 -> actual percentage of pleth value
             double voltage = 4.06;

             if (isEvenNumber)
             {
                // For even numbers, 2 + 4.06 / 100 = 2.0406, which the byte cast truncates to 2.
                // Odd numbers give 0.
                batt_pleth = (byte)(2 + voltage / 100);
             }

            return batt_pleth;
        }

        private byte _GetHdrBuffer(UInt32 dp_number)
        {
            return 0;
        }
    }

}
