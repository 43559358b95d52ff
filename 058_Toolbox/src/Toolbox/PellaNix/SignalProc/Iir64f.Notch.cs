using System;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class Iir64f
    {
        /// <summary>
        /// Two-pole notch at freq (Hz) for the sampling rate (Hz), 2 Hz wide.
        /// </summary>
        public void GenNotch(double freq, double samplingRate)
        {
            GenNotch(freq, samplingRate, 1, 1, 2.0);
        }

        /// <summary>
        /// Notch at freq and its harmonics up to maxHarmonic (those below Nyquist), each a
        /// second-order notch width Hz wide applied order times; unity gain at DC. Taps are laid
        /// out b0..bN, a0..aN as GenLowPass leaves them.
        /// </summary>
        public unsafe void GenNotch(double freq, double samplingRate, int order, int maxHarmonic, double width)
        {
            double[] b = { 1 }, a = { 1 };
            double r = 1 - Math.PI * width / samplingRate;
            for (int h = 1; h <= Math.Max(1, maxHarmonic) && h * freq < samplingRate / 2; h++)
            {
                double c = Math.Cos(2 * Math.PI * h * freq / samplingRate);
                double g = (1 - 2 * r * c + r * r) / (2 - 2 * c);
                for (int k = 0; k < Math.Max(1, order); k++)
                {
                    b = _Multiply(b, new[] { g, -2 * c * g, g });
                    a = _Multiply(a, new[] { 1, -2 * r * c, r * r });
                }
            }
            _order = b.Length - 1;
            _noTaps = 2 * (_order + 1);
            Native.Free(_taps);
            _taps = (double*)Native.Alloc((ulong)_noTaps * 8uL);
            for (int i = 0; i <= _order; i++)
            {
                _taps[i] = b[i];
                _taps[_order + 1 + i] = a[i];
            }
            this.InitAlloc();
        }

        private static double[] _Multiply(double[] p, double[] q)
        {
            var result = new double[p.Length + q.Length - 1];
            for (int i = 0; i < p.Length; i++)
                for (int j = 0; j < q.Length; j++)
                    result[i + j] += p[i] * q[j];
            return result;
        }
    }
}
