/*
 * Extension methods that compute summary statistics over a double array: mean absolute value,
 * power, variance, median, central moments, skewness, kurtosis and entropy. Most whole-array
 * overloads pass the full range, the fraction 0.5 or the array length to another overload. The
 * windowed kurtosis overloads copy the requested range first and work only on that copy.
 * _ThrowError converts a failed IPP status into an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix
{
    public static partial class DoubleExtensions
    {
        public static double MeanAbs(this double[] buffer)
        {
            return MeanAbs(buffer, 0, buffer.Length);
        }

        public static double Power(this double[] buffer)
        {
            double energy = Energy(buffer);
            return energy / buffer.Length;
        }

        public static double Variance(this double[] buffer)
        {
            double mean = Mean(buffer);
            double energy = Energy(buffer);
            return (energy / buffer.Length - mean * mean);
        }

        public static double Median(this double[] buffer)
        {
            // Uses 0.5 as the fraction, the halfway point, for the median.
            return Median(buffer, 0.5);
        }

        public static double CentralMoment(this double[] buffer, int moment)
        {
            return CentralMoment(buffer, moment, 0, buffer.Length);
        }

        public static double Skewness(this double[] buffer)
        {
            double moment3rd = CentralMoment(buffer, 3, 0, buffer.Length);
            // Computes the third and second central moments over the whole array, then divides the
            // third by the second raised to the power 1.5.
            return moment3rd / Math.Pow(CentralMoment(buffer, 2, 0, buffer.Length), 1.5);
        }

        public static double Kurtosis(this double[] buffer, int start, int length, [MarshalAs(UnmanagedType.U1)] bool normalize)
        {
            double[] local = new double[length];
            // BlockCopy counts in bytes, so start and length are multiplied by 8, the size of a
            // double. The statistic then works on this copy, so the scaling below never changes
            // the caller's buffer.
            Buffer.BlockCopy(buffer, start * 8, local, 0, length * 8);

            if (normalize)
            {
                // Divides each copied element by the standard deviation of the window, which is
                // the square root of its Variance.
                double stddev = Math.Sqrt(Variance(local));
                DivC(local, stddev);
            }

            double moment4th = CentralMoment(local, 4, 0, local.Length);
            // Subtracting 3 gives excess kurtosis, because 3 is the kurtosis of a normal
            // distribution.
            return moment4th / Math.Pow(CentralMoment(local, 2, 0, local.Length), 2) - 3.0;
        }

        public static double Kurtosis(this double[] buffer)
        {
            double moment4th = CentralMoment(buffer, 4, 0, buffer.Length);
            return moment4th / Math.Pow(CentralMoment(buffer, 2, 0, buffer.Length), 2) - 3.0;
        }

        public static double KurtosisAbs(this double[] buffer, int start, int length, [MarshalAs(UnmanagedType.U1)] bool normalize)
        {
            double[] local = new double[length];
            Buffer.BlockCopy(buffer, start * 8, local, 0, length * 8);
            // Takes absolute values on the copy before any scaling, so the statistic describes
            // magnitudes only.
            Abs(local);

            if (normalize)
            {
                double stddev = Math.Sqrt(Variance(local));
                DivC(local, stddev);
            }

            double moment4th = CentralMoment(local, 4, 0, local.Length);
            return moment4th / Math.Pow(CentralMoment(local, 2, 0, local.Length), 2) - 3.0;
        }

        public static double Entropy(this double[] buffer)
        {
            return Entropy(buffer, buffer.Length);
        }

        static void _ThrowError(IppStatus status)
        {
            // Any status other than ippStsNoErr becomes a plain Exception whose message holds only
            // the numeric status code.
            if (status != IppStatus.ippStsNoErr)
            {
                throw new Exception(
                    String.Format("Ipp error: {0}",
                        (int)status)
                    );
            }
        }
    }
}
