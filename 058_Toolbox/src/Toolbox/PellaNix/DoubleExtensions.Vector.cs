// double[] operations that ralvaTra.Signum.Server calls as extensions: add, zero, down-sampling and
// the roots of a polynomial.
using System;
using System.Numerics;

namespace Toolbox.PellaNix
{
    public static partial class DoubleExtensions
    {
        /// <summary>buffer[i] += src[i]</summary>
        public static void Add(this double[] buffer, double[] src)
        {
            // Only the overlap of the two arrays is added; the extra elements of the longer one
            // are left alone or ignored.
            int len = Math.Min(buffer.Length, src.Length);
            for (int i = 0; i < len; i++)
                buffer[i] += src[i];
        }

        public static void Zero(this double[] buffer)
        {
            Array.Clear(buffer, 0, buffer.Length);
        }

        public static void Zero(this byte[] buffer)
        {
            Array.Clear(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Standard deviation (as StdDev of one array) of each sample index across the arrays.
        /// </summary>
        public static double[] StdDev(this double[][] arrays)
        {
            // Without this check an empty input would leave len at int.MaxValue and allocate a
            // huge result.
            if (arrays.Length == 0)
                return new double[0];
            // The result is as long as the shortest array, so every column index exists in all
            // arrays.
            int len = int.MaxValue;
            foreach (double[] a in arrays)
                len = Math.Min(len, a.Length);
            double[] result = new double[len];
            // A single buffer is reused for each sample index, and column.StdDev() is the
            // one-array overload.
            double[] column = new double[arrays.Length];
            for (int i = 0; i < len; i++)
            {
                for (int k = 0; k < arrays.Length; k++)
                    column[k] = arrays[k][i];
                result[i] = column.StdDev();
            }
            return result;
        }

        /// <summary>
        /// Takes every factor-th sample from index phase on; phase is updated so that the next
        /// buffer continues the same decimation.
        /// </summary>
        public static void SampleDown(this double[] src, double[] dst, int factor, ref int phase)
        {
            // count is ceil((src.Length - phase) / factor), never negative and capped at
            // dst.Length. For example, with length 10, factor 3 and phase 1, count is 3 and the
            // taken indices are 1, 4 and 7.
            int count = Math.Min(dst.Length, Math.Max(0, (src.Length - phase + factor - 1) / factor));
            for (int n = 0; n < count; n++)
                dst[n] = src[phase + n * factor];
            // Continuing the example, 1 + 9 - 10 gives 0, so the next buffer starts at its index
            // 0, which is three samples after index 7.
            phase = phase + count * factor - src.Length;
            // This folds a negative phase, left when count was capped by dst, back into [0,
            // factor).
            phase = ((phase % factor) + factor) % factor;
        }

        public static double[] SampleDown(this double[] src, int factor, ref int phase)
        {
            // The array is sized with the same formula, so the cap in the other overload never
            // cuts the output.
            double[] dst = new double[Math.Max(0, (src.Length - phase + factor - 1) / factor)];
            SampleDown(src, dst, factor, ref phase);
            return dst;
        }

        /// <summary>
        /// The roots of the polynomial coeffs[0] x^n + coeffs[1] x^(n-1) + ... + coeffs[n]
        /// (Durand-Kerner iteration).
        /// </summary>
        public static Complex[] FindRoots(this double[] coeffs)
        {
            int first = 0;
            // Leading zero coefficients are skipped, so the degree comes from the first nonzero
            // one.
            while (first < coeffs.Length && coeffs[first] == 0)
                first++;
            int n = coeffs.Length - first - 1;
            // A constant or all-zero polynomial has no roots to return.
            if (n < 1)
                return new Complex[0];
            Complex[] roots = new Complex[n];
            Complex seed = new Complex(0.4, 0.9);
            // Powers of a non-real seed give distinct starting points.
            for (int i = 0; i < n; i++)
                roots[i] = Complex.Pow(seed, i);
            for (int iter = 0; iter < 1000; iter++)
            {
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    Complex num = 1;
                    // Horner evaluation of the polynomial made monic by dividing by the leading
                    // coefficient.
                    for (int k = first + 1; k < coeffs.Length; k++)
                        num = num * roots[i] + coeffs[k] / coeffs[first];
                    Complex den = 1;
                    for (int j = 0; j < n; j++)
                        if (j != i)
                            den *= roots[i] - roots[j];
                    // Coinciding estimates would divide by zero, so a tiny step pulls them apart.
                    Complex delta = den == Complex.Zero ? new Complex(1e-10, 1e-10) : num / den;
                    // The update is in place, so later roots in the same sweep already use this
                    // value.
                    roots[i] -= delta;
                    change = Math.Max(change, delta.Magnitude);
                }
                if (change < 1e-14)
                    break;
            }
            return roots;
        }
    }
}
