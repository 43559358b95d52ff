/*
 * Produces a simulated amplifier data stream. A timer calls _TimerTick every 50 ms for FENVEZA
 * data and every 1000 ms otherwise, and each tick wraps one Data payload in a StratusPacket and
 * raises DataReady. The samples per tick come from the nominal rate or from the measured time
 * since the last send. Each sample is a calibration wave evaluated at _sampleCounter, encoded per
 * channel as a double or as a scaled big-endian integer. When GenerateDrops is enabled, leading
 * samples are periodically withheld and may be announced through DataGap.
 */
namespace SelraLor
{
    using System;
    using log4net;
    using SelraLor;
    using SelraLor.Packets;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    public class Generator
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Generator));
        private int _timeBetweenData;
        private double _averageSamplesSentWithEvent_count;
        private double _samplesInPeriod;
        /// <summary>
        /// When set, generation stops this many samples past _startSample and the timer is
        /// disposed.
        /// </summary>
        private uint? _totalGenartionLength;
        private int _samplingRate;
        private int _channelCount;
       
        private double _frequency;        
        private double _amplitude;
        private double _offset;
        private Timer _timer;        
        private Stopwatch _watch;
        /// <summary>
        /// Stopwatch time in ms of the last normal send; _lastTimeInterval is the time between the
        /// last two such sends.
        /// </summary>
        private double _lastTimeStamp;        
        private double _lastTimeInterval;


        /// <summary>
        /// start-end time information
        /// </summary>
        private ulong _startSample;
        private ulong _sampleCounter;


        /// <summary>
        /// drop sample options
        /// </summary>
        private bool _dropSamplesOn;
        /// <summary>
        /// Ticks since the last completed drop. A drop starts once this reaches _toNextDrop and
        /// continues on later ticks until the whole gap length is consumed.
        /// </summary>
        private int _dropCount;
        private int _lengthIndex;
        /// <summary>
        /// Samples of the current gap already discarded as whole packets.
        /// </summary>
        private int _alreadyDropped;
        private Random _rnd = new Random();
        private int _toNextDrop = 100;
        private int _toNextDropMean = 100;
        /// <summary>
        /// Gap lengths in samples, used in order, each for _repeatEachLength drops.
        /// </summary>
        private int[] _gapLength = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024 };
        /// <summary>
        /// The wave frequency moves to the next entry here after each full cycle through
        /// _gapLength.
        /// </summary>
        private double[] _ferquencies = new double[] { 50, 2, 4, 10, 20 };
        private int _repeatEachLength = 1;

        private DataType _dataType;
        private Configuration _config;
        /// <summary>
        /// Alternates between the floor and the ceiling of a fractional samples-per-tick value at
        /// start-up.
        /// </summary>
        private bool _roundUp;
        private readonly object _tickLock = new object();

        public Generator(SDKAmplifiers amplifier_type, ulong sampleCounter, int samlpingRate, int channelCount, DataType dataType,  uint? totalGenerationLength = null, double sendSpeedMultiplier = 1.0)
        {
            // A missing or unparsable GenerateDrops setting disables drop simulation.
            if (!Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["GenerateDrops"], out _dropSamplesOn))
                _dropSamplesOn = false;


            _config = new Configuration(amplifier_type);
            _totalGenartionLength = totalGenerationLength;
            _sampleCounter = sampleCounter;
            _startSample = sampleCounter;

            _samplingRate = samlpingRate;
            _channelCount = channelCount;
            _dataType = dataType;

            if (dataType == DataType.FENVEZA)
            {
                // FENVEZA ticks every 50 ms. Samples per tick = multiplier × rate × 50 / 1000, for
                // example 500 Hz gives 25 and 250 Hz gives 12.5.
                _timeBetweenData = 50;

                _frequency = _config.Frequency;
                _amplitude = _config.Amplitude;
                _offset = _config.SignalOffset;
                _averageSamplesSentWithEvent_count = (sendSpeedMultiplier * _samplingRate * _timeBetweenData) / 1000.0;
            }
            else
            {
                _timeBetweenData = 1000;

                _frequency = 0.1;
                _amplitude = 25;
                _offset = 24;
                _averageSamplesSentWithEvent_count = 1;
            }

            // Wave period in samples, for example a 1000 Hz rate and a 10 Hz wave give 100. The
            // value may be fractional, because the wave functions take the counter modulo it as a
            // double.
            _samplesInPeriod = _samplingRate / _frequency;

            AutoResetEvent autoEvent = new AutoResetEvent(true);
            _timer = new Timer(_TimerTick, autoEvent, 0, _timeBetweenData);
            _watch = new Stopwatch();
            _watch.Start();
        }

        public event EventHandler<EventDataArgs> DataReady;
        
        private void _TimerTick(object state)
        {
            // A tick that arrives while the previous one is still running is skipped. The next
            // tick makes up the samples from the measured interval.
            if (!Monitor.TryEnter(_tickLock))
                return;
            try
            {
                _Timer_Elapsed(state);
            }
            finally
            {
                Monitor.Exit(_tickLock);
            }
        }

        private void _Timer_Elapsed(object sender)
        {
            int coutToSend;
            // _lastTimeStamp stays below half a tick only while the sends are still near start-up.
            // Until then the nominal count is alternately floored and ceiled, so 12.5 gives 12,
            // then 13.
            if (_lastTimeStamp < _timeBetweenData / 2.0)
            {
                coutToSend = _roundUp ? (int)Math.Ceiling(_averageSamplesSentWithEvent_count) : (int)Math.Floor(_averageSamplesSentWithEvent_count);
                _roundUp = !_roundUp;
            }
            else
            {
                // Scales the nominal count by the measured interval. For example, 25 samples per
                // 50 ms after 100 ms between sends gives 50, which makes up a skipped tick.
                coutToSend = (int)Math.Round(_averageSamplesSentWithEvent_count * _lastTimeInterval / _timeBetweenData);
            }

            var packet = new StratusPacket();

            var dataPayload = new Data();
            dataPayload.header.data_type = (byte)_dataType;
            dataPayload.header.sample_counter = _sampleCounter;

            List<byte> data_array = new List<byte>();

            for (int i = 0; i < coutToSend; i++)
            {
                // Reaching the total length disposes the timer and ends the loop, and the samples
                // produced so far are still sent.
                if (_totalGenartionLength != null && _sampleCounter >= _startSample + (ulong)_totalGenartionLength)
                {
                    _timer.Dispose();
                    break;
                }

                // One wave value per sample time is shared by all channels.
                double value = WaveValue_muV();

                if (_config.DataInterpretation == DataInterpretationEnum.FloatingPoint)
                {
                    for (int j = 0; j < _channelCount; j++)
                    {
                        if (_dataType == DataType.Impedance)
                            value = CalcImpedanceValue(j);

                        byte[] vallArr = BitConverter.GetBytes(value);
                        data_array.AddRange(vallArr);
                    }
                }
                else
                {
                    // Converts the physical value to digital counts as value ×
                    // ResolutionReciprocal − SDKOffset, rounded. Impedance values below bypass
                    // this scaling.
                    var val = (int)Math.Round(value * _config.ResolutionReciprocal - _config.SDKOffset);

                    for (int j = 0; j < _channelCount; j++)
                    {
                        int val_loc = val;
                        if (_dataType == DataType.Impedance)
                            val_loc = CalcImpedanceValue(j);

                        // Bytes go out most significant first: bits 16–23 only when BytesData
                        // exceeds 2, then bits 8–15 and bits 0–7.
                        if (_config.BytesData > 2)
                            data_array.Add((byte)(val_loc >> 16));
                        data_array.Add((byte)(val_loc >> 8));
                        data_array.Add((byte)(val_loc));
                    }
                }


                // Set on every iteration so the header matches the samples actually written, even
                // when the length limit ends the loop early.
                dataPayload.header.number_of_samples = (short)(i + 1);
                _sampleCounter++;
            }


            if (_dropSamplesOn)
            {
                if (++_dropCount >= _toNextDrop)
                {
                    int length = _gapLength[(_lengthIndex / _repeatEachLength) % _gapLength.Length];

                    // The gap is announced once, on its first packet, and only for catch-up
                    // amplifiers. Its start is the first sample counter of this packet.
                    if (_alreadyDropped == 0 && _config.IsCatchup())
                    {
                        SendGap(_sampleCounter - (ulong)dataPayload.header.number_of_samples, length);
                    }
                    int remainingDropLength = length - _alreadyDropped;
                    //drop whole packet
                    if (remainingDropLength >= dataPayload.header.number_of_samples)
                    {
                        // A gap at least as long as the rest of the packet discards the whole
                        // packet. _dropCount stays at or above _toNextDrop, so the next tick
                        // continues the gap. For example, a 64-sample gap at 25 samples per tick
                        // drops 25 and 25, then trims 14 from the third packet.
                        _alreadyDropped += dataPayload.header.number_of_samples;
                        return;
                    }

                    // Trims the rest of the gap from the front and moves the start counter past
                    // it. It removes remainingDropLength × BytesData × channels bytes, for example
                    // 14 × 2 × 8 = 224.
                    dataPayload.header.number_of_samples -= (short)remainingDropLength;
                    dataPayload.header.sample_counter += (ulong)remainingDropLength;
                    data_array.RemoveRange(0, remainingDropLength * _config.BytesData * _channelCount);
                    dataPayload.data_array = data_array.ToArray();
                    packet.SetPayload(dataPayload);
                    SendData(packet);

                    // Random.Next excludes its upper bound, so the next drop comes after 90 to 109
                    // ticks.
                    _toNextDrop = _toNextDropMean + _rnd.Next(-10, 10);
                    _dropCount = 0;
                    _lengthIndex++;
                    _alreadyDropped = 0;

                    // With _repeatEachLength 1 and 11 gap lengths, the frequency switches to 50 Hz
                    // after the first gap, then to 2 Hz after the 11th, and so on. The period in
                    // samples is recomputed for each new frequency.
                    _frequency = _ferquencies[(_lengthIndex / (_repeatEachLength * _gapLength.Length)) % _ferquencies.Length];
                    _samplesInPeriod = _samplingRate / _frequency;

                    return;
                }
            }

            dataPayload.data_array = data_array.ToArray();

            packet.SetPayload(dataPayload);

            // Timing is recorded only on this normal path, so the next measured interval also
            // spans any ticks that returned in the drop branch.
            _lastTimeInterval = _watch.ElapsedMilliseconds - _lastTimeStamp;
            _lastTimeStamp = _watch.ElapsedMilliseconds;

            SendData(packet);
        }

        /// <summary>
        /// Integer impedance per channel, toggling between a base value and double that value. The
        /// toggle comes every 3 s of samples for StatX24 and every 10 s for other types. Channel 12
        /// gives 2, then 4, on StatX24, and 122, then 244, otherwise.
        /// </summary>
        private int CalcImpedanceValue(int j)
        {
            int val;

            if (_config.MockAmp == SDKAmplifiers.StatX24)
            {
                if ((_sampleCounter / (ulong)(_samplingRate * 3L)) % 2 == 0)
                {
                    val = j % 10;
                }
                else
                {
                    val = 2 * (j % 10);
                }
            }
            else
            {
                if ((_sampleCounter / (ulong)(_samplingRate * 10L)) % 2 == 0)
                {
                    val = j * 10 + (j % 10);
                }
                else
                {
                    val = 2 * (j * 10 + (j % 10));
                }
            }

            return val;
        }

        /// <summary>
        /// Wave value at _sampleCounter, with the phase taken modulo _samplesInPeriod. Sine peaks
        /// at ±_amplitude/2, so an amplitude of 100 gives 50 a quarter period in. Saw is a triangle
        /// from +A/2 at phase 0 down to −A/2 at half period, plus _offset. Square is −A/2 up to the
        /// midpoint and +A/2 after it.
        /// </summary>
        private double WaveValue_muV()
        {
            switch (_config.WaveType)
            {
                case CalibrationWaveFormTypes.Saw:
                    double a = _amplitude / _samplesInPeriod;
                    return 2.0 * a * Math.Abs(_sampleCounter % _samplesInPeriod - _samplesInPeriod / 2.0) - _amplitude / 2.0 + _offset;
                case CalibrationWaveFormTypes.Sine:
                    return _amplitude / 2.0 * Math.Sin(2.0 * Math.PI * (_sampleCounter % _samplesInPeriod) / _samplesInPeriod);
                case CalibrationWaveFormTypes.Square:
                    return ((_sampleCounter % _samplesInPeriod > _samplesInPeriod / 2.0) ? _amplitude / 2.0 : -_amplitude / 2.0);
                default:
                    throw new Exception("Unknown wave type");
            }
        }

        public event EventHandler<EventGapArgs> DataGap;

        public void SendData(StratusPacket packet)
        {
            if (packet != null)
            {
                EventDataArgs args = new EventDataArgs();
                args.Data = packet;

                Data dataPacket = (Data)packet.GetPayload();
                // LastSampleCounter is the header's sample_counter, the counter of the packet's
                // first sample after any trim.
                args.LastSampleCounter = dataPacket.header.sample_counter;

                // Both events are raised with a null sender.
                DataReady?.Invoke(null, args);
            }
        }

        public void SendGap(ulong start, int length)
        {
            EventGapArgs args = new EventGapArgs();
            args.SampleCounter = start;
            args.Length = length;

            DataGap?.Invoke(null, args);
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            // Cleared after the timer is disposed, so later raises find no handlers.
            DataReady = null;
            DataGap = null;
        }


        public class EventDataArgs : EventArgs
        {
            public StratusPacket Data { get; set; }
            public ulong LastSampleCounter { get; set; }
        }

        public class EventGapArgs : EventArgs
        {
            public ulong SampleCounter { get; set; }
            public int Length { get; set; }
        }
    }
}
