/*
 * Converts len doubles to 16-bit integers in the same steps as the 32-bit version. It optionally
 * scales and shifts into a temporary native buffer when factor is not 1 or offset is not 0, rounds
 * with the chosen mode, and optionally clamps to min and max. The temporary buffer is then freed;
 * any non-success status throws.
 */
using System;

namespace Toolbox.PellaNix
{
    public partial class ShortExtensions
    {
        public static unsafe void _Convert(short* pDst, double* pSrc, int len, double factor, double offset,
                                          IppRoundMode ippRoundMode, bool threshold, short min, short max)
        {
            IppStatus status;
            double* buffer = pSrc;
            bool needsDestroy = false;

            if (factor != 1 || offset != 0)
            {
                ulong bufferSize;
                // The bound is the largest count whose byte size, count times 8, stays within a
                // ulong; a larger or negative len asks for ulong.MaxValue bytes.
                bool fits = (ulong)((long)len) <= 2305843009213693951;

                if (fits)
                {
                    bufferSize = (ulong)((long)len) * 8UL;
                }
                else
                {
                    bufferSize = ulong.MaxValue;
                }
                buffer = (double*)Module1.NewArray(bufferSize);
                needsDestroy = true;
                status = Module1.ippsMulC_64f(pSrc, factor, buffer, len);
                _ThrowError(status);
                status = Module1.ippsAddC_64f_I(offset, buffer, len);
                _ThrowError(status);
            }
            status = Module1.ippsConvert_64f16s_Sfs(buffer, pDst, len, ippRoundMode, 0);
            _ThrowError(status);
            if (threshold)
            {
                // Values below min become min and values above max become max, so with min -10 and
                // max 10 a value of 25 is stored as 10.
                status = Module1.ippsThreshold_LTValGTVal_16s_I(pDst, len, min, min, max, max);
                _ThrowError(status);
            }
            if (needsDestroy)
            {
                {
                    Module1.DeleteArray((void*)buffer);

                }
            }
        }
        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                throw new Exception("Ipp error: " + ((int)status).ToString());
            }
        }
    }
}
