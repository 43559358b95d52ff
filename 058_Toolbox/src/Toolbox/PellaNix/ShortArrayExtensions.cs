using System;

namespace Toolbox.PellaNix
{
    /// <summary>
    /// short[] vector operations called as extensions (IPP ippsConvert_64f16s_Sfs / ippsSub_16s_I).
    /// </summary>
    public static class ShortArrayExtensions
    {
        /// <summary>
        /// dst[dstStart + i] = round(src[srcStart + i] * factor + offset), clamped to [min, max].
        /// </summary>
        public static unsafe void Convert(this short[] dst, int dstStart, double[] src, int srcStart, int length, double factor, double offset, RoundMode mode, short min, short max)
        {
            IppRoundMode rnd = mode == RoundMode.Zero ? IppRoundMode.ippRndZero
                : mode == RoundMode.AwayFromZero ? IppRoundMode.ippRndFinancial : IppRoundMode.ippRndNear;
            fixed (short* pDst = dst)
            fixed (double* pSrc = src)
                ShortExtensions._Convert(pDst + dstStart, pSrc + srcStart, length, factor, offset, rnd, true, min, max);
        }

        /// <summary>
        /// buffer[i] -= other[i] (saturated).
        /// </summary>
        public static void Sub(this short[] buffer, short[] other)
        {
            int len = Math.Min(buffer.Length, other.Length);
            for (int i = 0; i < len; i++)
                buffer[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, buffer[i] - other[i]));
        }
    }
}
