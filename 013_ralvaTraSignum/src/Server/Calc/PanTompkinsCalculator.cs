/*
 * Detects heartbeats in a stream of ECG samples and reduces them to a held value that is emitted
 * at the lower output rate. Each input sample passes through both filters, a squared first
 * difference and a moving average. An armed flag, with upper and lower fractions of a decaying
 * peak, marks one beat per crossing. Accepted intervals are checked against the recent median
 * before the held value changes. All state carries across Calculate calls, so one instance serves
 * one continuous channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Server.Processors;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// Pan-Tompkins R-peak detection on one ECG channel (5-15 Hz band-pass, derivative, squaring,
    /// 150 ms moving-window integration, adaptive threshold with BinLength ms refractory time).
    /// Outputs, oversampling times a second, the heart rate (bpm) or the RR interval (ms) as the
    /// median of the last RRCount accepted intervals.
    /// </summary>
    public class PanTompkinsCalculator : IDisposable
    {
        private readonly int _samplingRate;
        private readonly int _oversampling;
        private readonly PanTompkinsParam _param;
        private readonly Biquad _highPass;
        private readonly Biquad _lowPass;
        private readonly double[] _window;
        private readonly List<double> _rr = new List<double>();
        private double _last, _windowSum, _peak, _value;
        private int _windowIndex, _count;
        private long _n, _lastBeat = -1;
        private bool _armed = true;

        public PanTompkinsCalculator(int samplingRate, int oversampling, PanTompkinsParam param)
        {
            _samplingRate = samplingRate;
            _oversampling = oversampling;
            _param = param;
            _highPass = Biquad.HighPass(samplingRate, 5.0);
            _lowPass = Biquad.LowPass(samplingRate, 15.0);
            // The window is 0.15 s of samples and holds at least one; at 250 Hz it has 37 slots.
            _window = new double[Math.Max(1, (int)(0.15 * samplingRate))];
        }

        public int GetInputSamplingRate() => _samplingRate;

        public int GetOutputSamplingRate() => _oversampling;

        /// <summary>
        /// This is the number of input samples per output sample, using integer division: 250 Hz in
        /// and 4 out gives 62.
        /// </summary>
        private int _Factor => Math.Max(1, _samplingRate / Math.Max(1, _oversampling));

        /// <summary>
        /// _count holds the leftover from the previous call, so with a factor of 62, 10 left over
        /// and 100 new samples give 110 / 62 = 1 output.
        /// </summary>
        public int GetSamplesOut(int samplesIn) => (samplesIn + _count) / _Factor;

        public void Calculate(double[] samplesIn, double[] samplesOut)
        {
            int o = 0;
            foreach (var x in samplesIn)
            {
                double y = _lowPass.Filter(_highPass.Filter(x));
                double d = y - _last;
                _last = y;
                // The running sum adds the new square and subtracts the one about to be
                // overwritten, so it is never summed again.
                _windowSum += d * d - _window[_windowIndex];
                _window[_windowIndex] = d * d;
                _windowIndex = (_windowIndex + 1) % _window.Length;
                double integrated = _windowSum / _window.Length;

                // The peak level decays over about two seconds so the threshold follows the signal.
                _peak = Math.Max(integrated, _peak * (1.0 - 1.0 / (2.0 * _samplingRate)));
                // The first beat only sets _lastBeat, because an interval needs two beats.
                if (_armed && integrated > _param.UpperThreshold * _peak
                    && (_lastBeat < 0 || (_n - _lastBeat) * 1000.0 / _samplingRate > _param.BinLength))
                {
                    if (_lastBeat >= 0)
                        _AddInterval((_n - _lastBeat) * 1000.0 / _samplingRate);
                    _lastBeat = _n;
                    // Staying disarmed until the signal falls below the lower threshold makes one
                    // wide peak count once.
                    _armed = false;
                }
                else if (!_armed && integrated < _param.LowerThreshold * _peak)
                {
                    _armed = true;
                }
                _n++;

                if (++_count == _Factor)
                {
                    // _value is held between beats and stays 0 until the first interval is
                    // accepted.
                    if (o < samplesOut.Length)
                        samplesOut[o++] = _value;
                    _count = 0;
                }
            }
        }

        /// <summary>
        /// An interval more than ArtifactFactor times off the median of the last MedianCount is
        /// taken as an artifact and dropped.
        /// </summary>
        private void _AddInterval(double rr)
        {
            var recent = _rr.Skip(Math.Max(0, _rr.Count - _param.MedianCount)).ToArray();
            if (recent.Length > 0 && _param.ArtifactFactor > 0)
            {
                double median = _Median(recent);
                if (rr > median * _param.ArtifactFactor || rr * _param.ArtifactFactor < median)
                    return;
            }
            _rr.Add(rr);
            // The list keeps the larger of MedianCount and RRCount intervals.
            if (_rr.Count > Math.Max(_param.MedianCount, _param.RRCount))
                _rr.RemoveAt(0);
            double value = _Median(_rr.Skip(Math.Max(0, _rr.Count - _param.RRCount)).ToArray());
            // An 800 ms median gives 60000 / 800 = 75 bpm.
            _value = _param.Visualization == HRVisualization.HR ? 60000.0 / value : value;
        }

        private static double _Median(double[] values)
        {
            var sorted = values.OrderBy(v => v).ToArray();
            int m = sorted.Length / 2;
            // An even count averages the middle two, so {600, 800, 900, 1000} gives 850.
            return sorted.Length % 2 == 1 ? sorted[m] : (sorted[m - 1] + sorted[m]) / 2;
        }

        public void Dispose()
        {
        }
    }
}
