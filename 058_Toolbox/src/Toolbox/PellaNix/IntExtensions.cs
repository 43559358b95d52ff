/*
 * Converts len doubles to 32-bit integers. If factor is not 1 or offset is not 0, the values are
 * first scaled and shifted into a temporary native buffer. They are then rounded with the given
 * mode, optionally clamped to min and max, and the temporary buffer is freed; each non-success
 * status throws. For example, 1.2 with factor 2 and offset 0.5 becomes 2.9, which rounds to 3.
 */
using System;

namespace Toolbox.PellaNix
{
    public partial class IntExtensions
    {
        public static unsafe void _Convert(int* pDst, double* pSrc, int len, double factor, double offset,
                                           IppRoundMode ippRoundMode, bool threshold, int min, int max)
        {
            IppStatus status;
            double* buffer = pSrc;
            bool needsDestroy = false;

            if (factor != 1 || offset != 0)
            {
                ulong bufferSize;
                // The limit is the largest count whose byte size, count times 8, fits in a ulong;
                // a negative len casts to a huge value and also takes the ulong.MaxValue branch.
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
            status = Module1.ippsConvert_64f32s_Sfs(buffer, pDst, len, ippRoundMode, 0);
            _ThrowError(status);
            if (threshold)
            {
                status = Module1.ippsThreshold_LTValGTVal_32s_I(pDst, len, min, min, max, max);
                _ThrowError(status);
            }
            if (needsDestroy)
            {
                Module1.DeleteArray((void*)buffer);

            }
        }

        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                throw new Exception("Ipp error: " + ((int)status));
            }
        }
    }
}
