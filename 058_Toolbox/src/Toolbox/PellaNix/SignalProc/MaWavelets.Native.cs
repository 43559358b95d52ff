// The forward transform of MaWavelets: periodic discrete wavelet
// transform with the Haar or the Daubechies 4-tap filters, stored in the band layout that GetCoeffLength
// reads.
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class MaWavelets
    {
        static readonly double[] _haar = { 1 / Math.Sqrt(2), 1 / Math.Sqrt(2) };
        static readonly double[] _daub4 =
        {
            (1 + Math.Sqrt(3)) / (4 * Math.Sqrt(2)), (3 + Math.Sqrt(3)) / (4 * Math.Sqrt(2)),
            (3 - Math.Sqrt(3)) / (4 * Math.Sqrt(2)), (1 - Math.Sqrt(3)) / (4 * Math.Sqrt(2))
        };

        /// <summary>
        /// Decomposes the first multiple of 2^levels samples. Full: bands are the final approximation
        /// followed by the details from the coarsest to the finest level (levels + 1 bands). WaveletPacket:
        /// every band is split again, giving 2^levels equal bands.
        /// </summary>
        public void Transform(double[] data, int levels, WaveletType type, WaveletStructure structure)
        {
            _type = type;
            _structure = structure;
            _levels = levels;
            int len = data.Length >> levels << levels;
            double[] h = type == WaveletType.Haar ? _haar : _daub4;
            _details = new double[len];
            Buffer.BlockCopy(data, 0, _details, 0, len * 8);
            if (structure == WaveletStructure.WaveletPacket)
            {
                _detailCount = 1 << levels;
                for (int level = 0; level < levels; level++)
                {
                    int bandLen = len >> level;
                    for (int start = 0; start < len; start += bandLen)
                        _Split(_details, start, bandLen, h);
                }
            }
            else
            {
                _detailCount = levels + 1;
                // splitting the leading approximation again puts the coarsest bands first
                for (int level = 0; level < levels; level++)
                    _Split(_details, 0, len >> level, h);
            }
        }

        /// <summary>
        /// The signal rebuilt from the (possibly changed) bands of the last Transform.
        /// </summary>
        public double[] Invert()
        {
            double[] h = _type == WaveletType.Haar ? _haar : _daub4;
            double[] x = (double[])_details.Clone();
            int len = x.Length;
            for (int level = _levels - 1; level >= 0; level--)
            {
                int bandLen = len >> level;
                if (_structure == WaveletStructure.WaveletPacket)
                {
                    for (int start = 0; start < len; start += bandLen)
                        _Merge(x, start, bandLen, h);
                }
                else
                {
                    _Merge(x, 0, bandLen, h);
                }
            }
            return x;
        }

        /// <summary>
        /// Inverse of _Split: rebuilds x[start .. start + n) from its approximation and detail halves.
        /// </summary>
        static void _Merge(double[] x, int start, int n, double[] h)
        {
            double[] tmp = new double[n];
            int half = n / 2;
            for (int i = 0; i < half; i++)
            {
                double a = x[start + i], d = x[start + half + i];
                for (int k = 0; k < h.Length; k++)
                    tmp[(2 * i + k) % n] += h[k] * a + ((k & 1) == 0 ? 1 : -1) * h[h.Length - 1 - k] * d;
            }
            Buffer.BlockCopy(tmp, 0, x, start * 8, n * 8);
        }

        /// <summary>
        /// One periodic analysis step on x[start .. start + n): approximation to the first half, detail
        /// to the second.
        /// </summary>
        static void _Split(double[] x, int start, int n, double[] h)
        {
            double[] tmp = new double[n];
            int half = n / 2;
            for (int i = 0; i < half; i++)
            {
                double a = 0, d = 0;
                for (int k = 0; k < h.Length; k++)
                {
                    double v = x[start + (2 * i + k) % n];
                    a += h[k] * v;
                    // quadrature mirror high pass g[k] = (-1)^k h[L-1-k]
                    d += ((k & 1) == 0 ? 1 : -1) * h[h.Length - 1 - k] * v;
                }
                tmp[i] = a;
                tmp[half + i] = d;
            }
            Buffer.BlockCopy(tmp, 0, x, start * 8, n * 8);
        }
    }
}
