// Public Convert members of IntExtensions and ShortExtensions; they hand on to the _Convert helpers.
using System;

namespace Toolbox.PellaNix
{
    public partial class IntExtensions
    {
        /// <summary>
        /// dst = round(src * factor + offset), saturated to the int range.
        /// </summary>
        public static unsafe void Convert(int[] dst, double[] src, double factor, double offset, RoundMode mode)
        {
            fixed (int* pDst = dst)
            fixed (double* pSrc = src)
                _Convert(pDst, pSrc, src.Length, factor, offset,
                    mode == RoundMode.Zero ? IppRoundMode.ippRndZero : IppRoundMode.ippRndNear, false, 0, 0);
        }
    }

    public partial class ShortExtensions
    {
        /// <summary>
        /// dst = round(src * factor + offset), saturated to the short range.
        /// </summary>
        public static unsafe void Convert(short[] dst, double[] src, double factor, double offset, RoundMode mode)
        {
            fixed (short* pDst = dst)
            fixed (double* pSrc = src)
                _Convert(pDst, pSrc, src.Length, factor, offset,
                    mode == RoundMode.Zero ? IppRoundMode.ippRndZero : IppRoundMode.ippRndNear, false, 0, 0);
        }

        /// <summary>
        /// Narrows int samples to short, saturating at the short range.
        /// </summary>
        public static void Convert(short[] dst, int[] src)
        {
            for (int i = 0; i < src.Length; i++)
                dst[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, src[i]));
        }
    }
}
