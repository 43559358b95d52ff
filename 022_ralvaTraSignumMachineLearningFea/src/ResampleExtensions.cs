using System;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    /// <summary>
    /// Sampling-rate change used by NormalizedWavelet (its PellaNix version lacks one).
    /// </summary>
    internal static class ResampleExtensions
    {
        /// <summary>
        /// Linear interpolation from fromRate to toRate Hz; the result covers the same duration.
        /// </summary>
        public static double[] Resample(this double[] data, int fromRate, int toRate)
        {
            var result = new double[(int)((long)data.Length * toRate / fromRate)];
            for (var i = 0; i < result.Length; i++)
            {
                var x = (double)i * fromRate / toRate;
                var k = (int)x;
                var next = Math.Min(k + 1, data.Length - 1);
                result[i] = data[k] + (x - k) * (data[next] - data[k]);
            }
            return result;
        }
    }
}
