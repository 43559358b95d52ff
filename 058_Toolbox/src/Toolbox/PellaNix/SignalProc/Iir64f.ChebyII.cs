using System;
using System.Numerics;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class Iir64f
    {
        /// <summary>
        /// Chebyshev type II band pass of 2 * order poles: stop band edges at centerFreq / bandRatio
        /// and centerFreq * bandRatio (Hz, the upper one kept below Nyquist), attenuation dB down
        /// outside them, unity gain at the centre (bilinear transform of the analog prototype).
        /// Taps are laid out b0..bN, a0..aN as GenLowPass leaves them.
        /// </summary>
        public unsafe void GenChebyIIBandPass(int order, double samplingRate, double bandRatio, double centerFreq, double attenuation)
        {
            double fs2 = 2 * samplingRate;
            double f1 = centerFreq / bandRatio, f2 = Math.Min(centerFreq * bandRatio, 0.49 * samplingRate);
            double w1 = fs2 * Math.Tan(Math.PI * f1 / samplingRate), w2 = fs2 * Math.Tan(Math.PI * f2 / samplingRate);
            double w0 = Math.Sqrt(w1 * w2), bw = w2 - w1;
            double eps = 1 / Math.Sqrt(Math.Pow(10, attenuation / 10) - 1);
            double mu = Math.Log(1 / eps + Math.Sqrt(1 / (eps * eps) + 1)) / order;
            Complex[] b = { 1 }, a = { 1 };
            int zeros = 0;
            for (int k = 1; k <= order; k++)
            {
                double theta = Math.PI * (2 * k - 1) / (2 * order);
                // prototype pole (type I pole inverted) and zero on the imaginary axis
                Complex pole = 1 / new Complex(-Math.Sinh(mu) * Math.Sin(theta), Math.Cosh(mu) * Math.Cos(theta));
                foreach (Complex s in _LowToBand(pole, w0, bw))
                    a = _Multiply(a, new[] { Complex.One, -(fs2 + s) / (fs2 - s) });
                if (Math.Abs(Math.Cos(theta)) > 1e-12)
                {
                    zeros++;
                    foreach (Complex s in _LowToBand(new Complex(0, 1 / Math.Cos(theta)), w0, bw))
                        b = _Multiply(b, new[] { Complex.One, -(fs2 + s) / (fs2 - s) });
                }
            }
            // the prototype's zeros at infinity become zeros at s = 0 (z = 1) and at z = -1
            for (int i = 0; i < order - zeros; i++)
            {
                b = _Multiply(b, new[] { Complex.One, -Complex.One });
                b = _Multiply(b, new[] { Complex.One, Complex.One });
            }
            Complex z0 = Complex.Exp(new Complex(0, 2 * Math.Atan(w0 / fs2)));
            double gain = (_Eval(a, z0) / _Eval(b, z0)).Magnitude;
            _order = a.Length - 1;
            _noTaps = 2 * (_order + 1);
            Native.Free(_taps);
            _taps = (double*)Native.Alloc((ulong)_noTaps * 8uL);
            for (int i = 0; i <= _order; i++)
            {
                _taps[i] = b[i].Real * gain;
                _taps[_order + 1 + i] = a[i].Real;
            }
            this.InitAlloc();
        }

        private static Complex[] _LowToBand(Complex p, double w0, double bw)
        {
            Complex root = Complex.Sqrt(p * p * bw * bw - 4 * w0 * w0);
            return new[] { (p * bw + root) / 2, (p * bw - root) / 2 };
        }

        /// <summary>
        /// The polynomial b0 + b1 z^-1 + ... at z.
        /// </summary>
        private static Complex _Eval(Complex[] p, Complex z)
        {
            Complex sum = 0;
            for (int i = p.Length - 1; i >= 0; i--)
                sum = sum / z + p[i];
            return sum;
        }

        private static Complex[] _Multiply(Complex[] p, Complex[] q)
        {
            var result = new Complex[p.Length + q.Length - 1];
            for (int i = 0; i < p.Length; i++)
                for (int j = 0; j < q.Length; j++)
                    result[i + j] += p[i] * q[j];
            return result;
        }
    }
}
