/*
 * Computes the amplitude of one channel. Each input sample goes through the 2 Hz high-pass and
 * then the 15 Hz low-pass, is rectified, and every _factor rectified values are averaged into one
 * output. The running sum and count live in fields, so a block can straddle Calculate calls.
 * GetSamplesOut, called with the same input length before Calculate, gives the output size.
 */
using System;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// Amplitude-integrated EEG of one channel: 2-15 Hz band-pass, rectification, and the mean of
    /// the rectified signal over each output sample period. State carries over between calls.
    /// </summary>
    public class aFENVEZACalculator : IDisposable
    {
        private readonly int _inSamplingRate;
        private readonly int _outSamplingRate;
        private readonly int _factor;
        private readonly Biquad _highPass;
        private readonly Biquad _lowPass;
        private double _sum;
        private int _count;

        public aFENVEZACalculator(int inSamplingRate, int outSamplingRate)
        {
            _inSamplingRate = inSamplingRate;
            _outSamplingRate = outSamplingRate;
            // Integer ratio, at least 1. For example, 256 Hz in and 1 Hz out gives 256, and an
            // output rate at or above the input rate gives 1.
            _factor = Math.Max(1, inSamplingRate / Math.Max(1, outSamplingRate));
            _highPass = Biquad.HighPass(inSamplingRate, 2.0);
            _lowPass = Biquad.LowPass(inSamplingRate, 15.0);
        }

        public int GetSamplingRate() => _outSamplingRate;

        public int GetInputSamplingRate() => _inSamplingRate;

        /// <summary>
        /// Adds the samples carried over from the last call. With _factor 256 and _count 100, 200
        /// new samples give (200 + 100) / 256 = 1 output.
        /// </summary>
        public int GetSamplesOut(int samplesIn) => (samplesIn + _count) / _factor;

        public void Calculate(double[] samplesIn, double[] samplesOut)
        {
            int o = 0;
            foreach (var x in samplesIn)
            {
                _sum += Math.Abs(_lowPass.Filter(_highPass.Filter(x)));
                if (++_count == _factor)
                {
                    if (o < samplesOut.Length)
                        samplesOut[o++] = _sum / _factor;
                    _sum = 0;
                    _count = 0;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
