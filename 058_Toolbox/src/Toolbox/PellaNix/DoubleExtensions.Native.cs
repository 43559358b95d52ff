// Statistics and element-wise members of DoubleExtensions. Element-wise operations work in place on
// the first buffer.
using System;

namespace Toolbox.PellaNix
{
    public static partial class DoubleExtensions
    {
        public static float[] ToFloat(this double[] buffer)
        {
            return Array.ConvertAll(buffer, v => (float)v);
        }

        /// <summary>
        /// Mean over the whole array; an empty buffer gives 0 / 0, which is NaN.
        /// </summary>
        public static double Mean(this double[] buffer)
        {
            return Sum(buffer, 0, buffer.Length) / buffer.Length;
        }

        public static double Sum(this double[] buffer, int start, int length)
        {
            double sum = 0;
            // The range must lie inside the array, otherwise indexing throws; a length of 0 gives
            // 0.
            for (int i = start; i < start + length; i++) sum += buffer[i];
            return sum;
        }

        public static double MeanAbs(this double[] buffer, int start, int length)
        {
            double sum = 0;
            for (int i = start; i < start + length; i++) sum += Math.Abs(buffer[i]);
            // The mean of absolute values over the range; a length of 0 gives NaN.
            return sum / length;
        }

        /// <summary>Sum of squares</summary>
        public static double Energy(this double[] buffer)
        {
            return DotProd(buffer, buffer);
        }

        public static double Power(this double[] buffer, int start, int length)
        {
            double sum = 0;
            for (int i = start; i < start + length; i++) sum += buffer[i] * buffer[i];
            // Mean square over the range, i.e. the sum of squares of that range divided by length.
            return sum / length;
        }

        public static double Variance(this double[] buffer, int start, int length)
        {
            // Population variance: CentralMoment divides by length, not length - 1.
            return CentralMoment(buffer, 2, start, length);
        }

        public static double StdDev(this double[] buffer)
        {
            return Math.Sqrt(Variance(buffer));
        }

        /// <summary>Quantile of the values (0.5 is the median); the buffer is left unchanged.</summary>
        public static double Median(this double[] buffer, double quantile)
        {
            // Sorting works on a clone, so the caller's order is kept.
            double[] sorted = (double[])buffer.Clone();
            Array.Sort(sorted);
            // Interpolates linearly between the two neighbouring sorted values. For example,
            // sorted {1, 3, 5, 7} with quantile 0.5 gives pos 1.5, lo 1 and hi 2, so the result is
            // 3 + 0.5 * (5 - 3) = 4. For quantile 1, hi is clamped to the last index. An empty
            // buffer gives a negative lo and throws.
            double pos = quantile * (sorted.Length - 1);
            int lo = (int)Math.Floor(pos);
            int hi = Math.Min(lo + 1, sorted.Length - 1);
            return sorted[lo] + (pos - lo) * (sorted[hi] - sorted[lo]);
        }

        public static double MedianAbs(this double[] buffer, int start, int length)
        {
            double[] local = new double[length];
            // BlockCopy counts bytes, hence the factor 8 (the size of a double). The copy keeps
            // the caller's buffer intact, because Abs overwrites its argument.
            Buffer.BlockCopy(buffer, start * 8, local, 0, length * 8);
            return Median(Abs(local), 0.5);
        }

        public static double VarianceAbs(this double[] buffer, int start, int length)
        {
            double[] local = new double[length];
            // Copied for the same reason as in MedianAbs: Abs works in place.
            Buffer.BlockCopy(buffer, start * 8, local, 0, length * 8);
            return Variance(Abs(local));
        }

        /// <summary>Mean of (x - mean)^moment over buffer[start .. start + length)</summary>
        public static double CentralMoment(this double[] buffer, int moment, int start, int length)
        {
            // Two passes: first the mean of the range, then the mean of the deviations raised to
            // moment.
            double mean = Sum(buffer, start, length) / length;
            double sum = 0;
            for (int i = start; i < start + length; i++) sum += Math.Pow(buffer[i] - mean, moment);
            return sum / length;
        }

        /// <summary>Shannon entropy (natural log) of the first len values taken as a distribution.</summary>
        public static double Entropy(this double[] buffer, int len)
        {
            // The values are normalized by their total to give p. Values of 0 or below are skipped
            // in the sum, since ln p is undefined there, but they still count in total. For
            // example, {1, 1} gives p = 0.5 twice, so the result is ln 2.
            double total = 0, sum = 0;
            for (int i = 0; i < len; i++) total += buffer[i];
            for (int i = 0; i < len; i++)
                if (buffer[i] > 0)
                {
                    double p = buffer[i] / total;
                    sum -= p * Math.Log(p);
                }
            return sum;
        }

        public static double NormL2(this double[] buffer)
        {
            return Math.Sqrt(Energy(buffer));
        }

        public static void NormalizeL2(this double[] buffer)
        {
            double norm = NormL2(buffer);
            // A zero norm leaves the buffer as it is instead of filling it with NaN.
            if (norm != 0) DivC(buffer, norm);
        }

        public static void NormalizeL1(this double[] buffer)
        {
            double norm = 0;
            // L1 norm; after the division the absolute values sum to 1. For example, {3, -1} has
            // norm 4 and becomes {0.75, -0.25}.
            foreach (double v in buffer) norm += Math.Abs(v);
            if (norm != 0) DivC(buffer, norm);
        }

        public static double DotProd(this double[] a, double[] b)
        {
            double sum = 0;
            // Loops over a.Length, so b must be at least as long.
            for (int i = 0; i < a.Length; i++) sum += a[i] * b[i];
            return sum;
        }

        public static double[] Abs(this double[] buffer)
        {
            // Works in place and returns the same array so that calls can be chained; the caller's
            // data is overwritten.
            for (int i = 0; i < buffer.Length; i++) buffer[i] = Math.Abs(buffer[i]);
            return buffer;
        }

        public static double[] Sqrt(this double[] buffer)
        {
            // Negative elements become NaN.
            for (int i = 0; i < buffer.Length; i++) buffer[i] = Math.Sqrt(buffer[i]);
            return buffer;
        }

        public static void AddC(this double[] buffer, double val)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] += val;
        }

        public static void SubC(this double[] buffer, double val)
        {
            AddC(buffer, -val);
        }

        public static void MulC(this double[] buffer, double val)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] *= val;
        }

        public static void DivC(this double[] buffer, double val)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] /= val;
        }

        public static void Sub(this double[] buffer, double[] other)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] -= other[i];
        }

        public static void Div(this double[] buffer, double[] other)
        {
            // A zero in other gives Infinity or NaN for that element.
            for (int i = 0; i < buffer.Length; i++) buffer[i] /= other[i];
        }

        /// <summary>buffer += src * val</summary>
        public static void AddProductC(this double[] buffer, double[] src, double val)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] += src[i] * val;
        }

        /// <summary>Limits the magnitude of buffer[start .. start + length) to level, keeping the sign.</summary>
        public static void ThresholdAbs(this double[] buffer, double level, int start, int length)
        {
            // For example, with level 2, -5 becomes -2, 3 becomes 2 and 1 stays as it is.
            for (int i = start; i < start + length; i++)
                if (Math.Abs(buffer[i]) > level) buffer[i] = Math.Sign(buffer[i]) * level;
        }

        public static void SortAscend(this double[] buffer)
        {
            Array.Sort(buffer);
        }

        /// <summary>buffer += src * weights, element by element</summary>
        public static void AddProduct(this double[] buffer, double[] src, double[] weights)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] += src[i] * weights[i];
        }

        /// <summary>r[n] = sum of x[i] * x[i + n] for the lags n = 0 .. count - 1 (not normalized)</summary>
        public static double[] AutoCorrelation(this double[] buffer, int count)
        {
            return CrossCorrelation(buffer, buffer, count);
        }

        /// <summary>r[n] = sum of a[i] * b[i + n] for the lags n = 0 .. count - 1 (not normalized)</summary>
        public static double[] CrossCorrelation(this double[] a, double[] b, int count)
        {
            double[] r = new double[count];
            // At lag n only the pairs with i + n inside b are summed, so higher lags have fewer
            // terms, and lags of b.Length or more stay 0. For example, a = b = {1, 2, 3} with
            // count 2 gives r[0] = 14 and r[1] = 1*2 + 2*3 = 8.
            for (int n = 0; n < count; n++)
                for (int i = 0; i < a.Length && i + n < b.Length; i++)
                    r[n] += a[i] * b[i + n];
            return r;
        }

        /// <summary>Excess kurtosis of |x| over buffer[start .. start + length); it does not depend on scaling.</summary>
        public static double KurtosisAbs(this double[] buffer, int start, int length)
        {
            return KurtosisAbs(buffer, start, length, false);
        }
    }
}
