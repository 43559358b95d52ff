using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using System;
namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// This class can decompose a data serie in half waves. A half wave is defined as a rising or falling segment that lies in between two extremes (hi or low). The duration is equal to the number of samples and the amplitude the difference between the values of the bounds.
    /// </summary>
    public class HwDecompose
    {
        /// <summary>
        /// Finished half waves waiting for GetNextHalfWave, in order of detection.
        /// </summary>
        private Queue<HWSegment> _halfWaveQueue;
        /// <summary>
        /// A sliding window of four extremes. A half wave is emitted from the first two only after
        /// the next two confirm it.
        /// </summary>
        private HWExtreme _exOne;
        private HWExtreme _exTwo;
        private HWExtreme _exThree;
        private HWExtreme _exFour;
        private MovingAverage _avgAmplitude;

        /// <summary>
        /// Last sample of the previous block.
        /// </summary>
        private double _finalSample;
        /// <summary>
        /// Number of samples in the previous block.
        /// </summary>
        private int _previousSamples;
        /// <summary>
        /// The decomposer starts initially in rising mode 
        /// </summary>
        private bool _rising;
        private double _samplingRate;
        private double _lowerHz;
        private double _upperHz;
        private double _ratio;

        /// <summary>
        /// Adds a block of samples to the decomposition. Blocks must be passed in sequence without any gaps.
        /// </summary>
        /// <param name="data">A double[] array.</param>
        /// <param name="samples">The number of samples in the data array that must be examined for half waves.</param>
        public void Add(double[] data, int samples)
        {
            // Indices are relative to the current block; earlier extremes are shifted below so
            // their positions stay comparable.
            var ix = 0;
            // Moves stored sample positions back by the previous block's length, so older extremes get
            // negative indices.
            _UpdateExtremes(_previousSamples);
            _previousSamples = samples;
            // On the first block, sample 0 seeds the first extreme. This needs at least two
            // samples because data[1] is read.
            if (!_exOne.Valid)
            {
                _exOne.Set(data[0], ix);
                _rising = data[0] < data[1];
                _finalSample = data[0];
                ix++;
            }

            // A low at the block border makes the previous block's last sample an extreme, at
            // index -1, and the walk goes on upwards below.
            if (!_rising && _finalSample < data[ix])
            {
                _Extreme(_finalSample, ix - 1);
                _rising = true;
            }

            if (_rising)
            {
                // A direction change at the block border makes the previous block's last sample an
                // extreme, at index -1.
                if (_finalSample > data[ix])
                {
                    _Extreme(_finalSample, ix - 1);
                }
                else
                {
                    while (ix < samples - 1 && data[ix] <= data[ix + 1]) ix++;
                    if (ix < samples - 1)
                        _Extreme(data[ix], ix);
                    else
                    {
                        _rising = true;
                        _finalSample = data[ix];
                    }
                }
            }

            // Alternates between walking down to a minimum and up to a maximum. At the end of the
            // block the direction and last value are saved for the next call.
            while (ix < samples - 1)
            {
                while (ix < samples - 1 && data[ix] >= data[ix + 1]) ix++;
                if (ix < samples - 1)
                    _Extreme(data[ix], ix);
                else
                {
                    _rising = false;
                    _finalSample = data[ix];
                    return;
                }

                while (ix < samples - 1 && data[ix] <= data[ix + 1]) ix++;
                if (ix < samples - 1)
                    _Extreme(data[ix], ix);
                else
                {
                    _rising = true;
                    _finalSample = data[ix];
                    return;
                }
            }
        }

        /// <summary>
        /// Public, but it must run exactly once per block before indices are used, or durations
        /// drift.
        /// </summary>
        public void _UpdateExtremes(int samples)
        {
            _exOne.UpdateSample(samples);
            _exTwo.UpdateSample(samples);
            _exThree.UpdateSample(samples);
            _exFour.UpdateSample(samples);
        }
        /// <summary>
        /// Registers a local extreme and emits a half wave once enough extremes are known.
        /// </summary>
        private void _Extreme(double dValue, long liSample)
        {
            if (!_exOne.Valid)
            {
                _exOne.Set(dValue, liSample);
            }
            else if (!_exTwo.Valid)
            {
                _exTwo.Set(dValue, liSample);
            }
            else if (!_exThree.Valid)
            {
                _exThree.Set(dValue, liSample);
            }
            else
            {
                _exFour.Set(dValue, liSample);
                var halfWaveThreshold = _exFour - _exThree;
                var segmentOne = _exThree - _exTwo;
                // If the next swing is larger than the middle segment, or that segment is too
                // short or too small, the middle extreme is dropped as noise.
                if (halfWaveThreshold.Amplitude > segmentOne.Amplitude ||
                    segmentOne.Duration < _MinDur || segmentOne.Amplitude < _MinAmpl
                    )
                {
                    // If the fourth extreme goes further in the direction of the second, it
                    // replaces the second, extending the half wave.
                    if (((double)_exTwo > (double)_exOne && (double)_exFour > (double)_exTwo) ||
                        ((double)_exTwo < (double)_exOne && (double)_exFour < (double)_exTwo))
                    {
                        _exTwo = _exFour;
                    }

                    // Invalidating the third lets the next extreme refill that slot.
                    _exThree.InValidate();
                    return;
                }

                // The emitted segment runs from the first to the second extreme; its duration is
                // the sample difference divided by the sampling rate.
                var segment = _exTwo - _exOne;

                _halfWaveQueue.Enqueue(segment);
                _avgAmplitude.Add(segment.Amplitude);

                // Slides the window by one, so the fourth slot is overwritten next time.
                _exOne = _exTwo;
                _exTwo = _exThree;
                _exThree = _exFour;
            }
        }

        public HwDecompose()
        {
            _halfWaveQueue = new Queue<HWSegment>();

            // The amplitude threshold follows the mean of the last four emitted half waves.
            _avgAmplitude = new MovingAverage(4);

            _exOne = new HWExtreme();
            _exTwo = new HWExtreme();
            _exThree = new HWExtreme();
            _exFour = new HWExtreme();
            _rising = true;
            _finalSample = 0.0;

            _upperHz = 0;
            _lowerHz = 0;

            // Defaults to 256 Hz and a ratio of 0.4, both replaceable by the setters.
            SamplingRate = 256;
            _ratio = 0.4;

        }

        /// <summary>
        /// Resets the half wave decomposer to a known initial state.
        /// </summary>
        public void Reset()
        {
            _rising = true;
            _finalSample = 0.0;

            _exOne.InValidate();
            _exTwo.InValidate();
            _exThree.InValidate();
            _exFour.InValidate();

            _avgAmplitude.Reset();
            _halfWaveQueue.Clear();
        }

        /// <summary>
        /// Returns a half wave for each call. the properties Amplitude and duration, the return value explain wheteher a half wave is present or not.
        /// </summary>
        public bool GetNextHalfWave(out double ampl, out double duration)
        {
            if (_halfWaveQueue.Count > 0)
            {
                HWSegment halfWave = _halfWaveQueue.Dequeue();
                ampl = halfWave.Amplitude;
                duration = halfWave.Duration;
                return true; //to indicate that a half wave were returned
            }
            else
            {
                ampl = 0;
                duration = 0;
                return false; //to indicate that no more half waves are available
            }
        }

        /// <summary>
        /// Returns the amplitudes of all the half waves in the decomposition as double[] array
        /// </summary>
        public double[] Amplitudes
        {
            get
            {
                var amplitudes = new double[_halfWaveQueue.Count];
                // ElementAt walks the queue on every access, so building this array costs time
                // quadratic in the queue length.
                for (var i = 0; i < _halfWaveQueue.Count; i++)
                    amplitudes[i] = _halfWaveQueue.ElementAt(i).Amplitude;
                return amplitudes;
            }
        }

        /// <summary>
        /// Sampling rate in samples per second; setting it resets the decomposer.
        /// </summary>
        public double SamplingRate
        {
            set
            {
                // Each extreme invalidates itself only if the rate actually changes; Reset then
                // invalidates all of them regardless.
                _exOne.SamplingRate = value;
                _exTwo.SamplingRate = value;
                _exThree.SamplingRate = value;
                _exFour.SamplingRate = value;
                _samplingRate = value;
                Reset();
            }
        }

        public double AmplitudeThresholdRatio
        {
            set
            {
                _ratio = value;
            }
        }

        public double LowerHz
        {
            get
            {
                return _lowerHz;
            }
            set
            {
                _lowerHz = value;
            }
        }

        public double UpperHz
        {
            get
            {
                return _upperHz;
            }
            set
            {
                _upperHz = value;
            }
        }

        private double _MinDur
        {
            get
            {
                //minimum half wave length (upper hz)
                if (_upperHz == 0) return 0;

                // A half wave is half a period: UpperHz 25 gives a minimum of 0.02 s. Zero
                // disables the limit.
                return 1 / (_upperHz * 2);
            }
        }

        /// <summary>
        /// Maximum half wave duration in seconds.
        /// </summary>
        private double _MaxDur
        {
            get
            {
                //maximum half wave length (lower hz)
                if (_lowerHz == 0) return double.MaxValue;

                // LowerHz 0.5 gives 1 s. Zero means there is no upper bound.
                return 1 / (_lowerHz * 2);
            }
        }


        private double _MinAmpl
        {
            get
            {
                //minimum half wave amplitude
                return _ratio * _avgAmplitude;
            }
        }
    }

    /// <summary>
    ///  Declare a struct to store rising or falling sample segments
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct HWSegment
    {
        private double _duration;
        private double _start;
        private double _end;
        private bool _rising;

        internal HWSegment(double duration, double start, double end)
        {
            _duration = duration;
            _start = start;
            _end = end;
            // Equal start and end counts as not rising, yet Falling reports true for it.
            _rising = (_end > _start);
        }

        internal double Duration
        {
            get
            {
                return _duration;
            }
        }

        internal double Amplitude
        {
            get
            {
                // Amplitude is unsigned; use Offset for direction.
                return Math.Abs(_start - _end);
            }
        }

        /// <summary>
        /// Value at the start of the segment.
        /// </summary>
        internal double StartValue
        {
            get
            {
                return _start;
            }
        }

        /// <summary>
        /// Value at the end of the segment.
        /// </summary>
        internal double EndValue
        {
            get
            {
                return _end;
            }
        }

        internal double Offset
        {
            get
            {
                return _end - _start;
            }
        }

        /// <summary>
        /// Flag indicating whether segment is rising or falling.
        /// </summary>
        internal bool Falling
        {
            get
            {
                return _start >= _end;
            }
        }
    }

    /// <summary>
    /// Declare a structure to store signal extremes (peaks) in time
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct HWExtreme
    {
        private bool _valid;
        private long _sample;
        private double _value;

        private double _samplingRate;

        internal double SamplingRate
        {
            set
            {
                if (_samplingRate != value)
                {
                    _samplingRate = value;
                    _valid = false;
                }
            }
        }

        internal void Set(double dValue, long liSample)
        {
            _value = dValue;
            _sample = liSample;
            _valid = true;
        }

        /// <summary>
        /// Local extreme in time.
        /// </summary>
        internal double Value
        {
            get
            { return _value; }
        }

        public static HWSegment operator -(HWExtreme extreme1, HWExtreme extreme2)
        {
            // Duration is in seconds, and the segment runs from the right-hand operand to the left
            // one.
            return new HWSegment((extreme1._sample - extreme2._sample) / extreme1._samplingRate, extreme2._value, extreme1._value);
        }

        internal void UpdateSample(int samples)
        {
            // Rebases the index to the next block; past extremes become negative.
            _sample -= samples;
        }
        internal bool Valid
        {
            get
            {
                return _valid;
            }
        }

        internal void InValidate()
        {
            _valid = false;
        }


        public static implicit operator double(HWExtreme extreme)
        {
            return extreme._value;
        }
    }

}
