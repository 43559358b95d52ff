/*
 * Manages unmanaged native buffers: four integer scratch buffers released with _aligned_free, and
 * two float arrays plus a byte mask released through the IPP allocator. Each pointer is paired
 * with a length field, and the two are set and cleared together. _GetTheta and _GetR allocate on
 * demand and reuse the cached buffer while the requested length stays the same. Dispose hands
 * cleanup to FreeBuffers, which leaves every pointer null.
 */
using System;

namespace SolveRia
{
    public class RalbenexMaths : IDisposable
    {
        /// <summary>
        /// Every pointer starts null and every length zero, which is the state FreeBuffers and the
        /// _Get helpers test to decide whether memory is held.
        /// </summary>
        public unsafe RalbenexMaths()
        {
            this._buffA = null;
            this._buffB = null;
            this._buff16A = null;
            this._buff16B = null;
            this._lenA = 0;
            this._lenB = 0;
            this._len16A = 0;
            this._len16B = 0;
            this._theta = null;
            this._r = null;
            this._lenTheta = 0;
            this._lenR = 0;
            this._imageMaskTmp = null;
            this._imageMaskTmpLen = 0;
        }

        /// <summary>
        /// Each buffer goes back to the allocator family that matches it: _aligned_free for the
        /// integer buffers and ippsFree for the float and mask buffers. Nulling each pointer
        /// afterwards makes a repeated call do nothing.
        /// </summary>
        private unsafe void FreeBuffers()
        {
            uint* buffA = this._buffA;
            if (buffA != null)
            {
                Module1._aligned_free((void*)buffA);
                this._buffA = null;
                this._lenA = 0;
            }
            uint* buffB = this._buffB;
            if (buffB != null)
            {
                Module1._aligned_free((void*)buffB);
                this._buffB = null;
                this._lenB = 0;
            }
            ushort* buff16A = this._buff16A;
            if (buff16A != null)
            {
                Module1._aligned_free((void*)buff16A);
                this._buff16A = null;
                this._len16A = 0;
            }
            ushort* buff16B = this._buff16B;
            if (buff16B != null)
            {
                Module1._aligned_free((void*)buff16B);
                this._buff16B = null;
                this._len16B = 0;
            }
            float* theta = this._theta;
            if (theta != null)
            {
                Module1.ippsFree((void*)theta);
                this._theta = null;
                this._lenTheta = 0;
            }
            float* r = this._r;
            if (r != null)
            {
                Module1.ippsFree((void*)r);
                this._r = null;
                this._lenR = 0;
            }
            byte* imageMaskTmp = this._imageMaskTmp;
            if (imageMaskTmp != null)
            {
                Module1.ippsFree((void*)imageMaskTmp);
                this._imageMaskTmp = null;
                this._imageMaskTmpLen = 0;
            }
        }

        private unsafe float* _GetTheta(int len)
        {
            int lenTheta = this._lenTheta;
            // A buffer is freed only when a nonzero length is cached and differs from the request.
            // For example, with 256 cached, a request for 512 frees and then allocates 512, while
            // a request for 256 reuses the buffer. The old contents are not carried over.
            if (lenTheta > 0 && lenTheta != len)
            {
                Module1.ippsFree((void*)this._theta);
                this._theta = null;
                this._lenTheta = 0;
            }
            if (this._theta == null)
            {
                this._theta = Module1.ippsMalloc_32f(len);
                this._lenTheta = len;
            }
            return this._theta;
        }

        /// <summary>
        /// Uses the same caching rule as _GetTheta, applied to _r and _lenR.
        /// </summary>
        private unsafe float* _GetR(int len)
        {
            int lenR = this._lenR;
            if (lenR > 0 && lenR != len)
            {
                Module1.ippsFree((void*)this._r);
                this._r = null;
                this._lenR = 0;
            }
            if (this._r == null)
            {
                this._r = Module1.ippsMalloc_32f(len);
                this._lenR = len;
            }
            return this._r;
        }

        /// <summary>
        /// Only ippStsNoErr passes. Every other status, including positive ones, becomes a plain
        /// exception carrying the numeric code.
        /// </summary>
        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                int code = (int)status;
                throw new Exception("Ipp error: " + code.ToString());
            }
        }

        /// <summary>
        /// Native memory is released only on the disposing path, so a call with false frees
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FreeBuffers();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because the buffers were just released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// These are scratch buffers, a 32-bit pair and a 16-bit pair. Each has its length in the
        /// matching _len field, which FreeBuffers resets to zero.
        /// </summary>
        private unsafe uint* _buffA;

        private unsafe uint* _buffB;

        private unsafe ushort* _buff16A;

        private unsafe ushort* _buff16B;

        private int _lenA;

        private int _lenB;

        private int _len16A;

        private int _len16B;

        /// <summary>
        /// These float buffers come from ippsMalloc_32f and are handed out by _GetTheta and _GetR.
        /// </summary>
        private unsafe float* _theta;

        private unsafe float* _r;

        private int _lenTheta;

        private int _lenR;

        /// <summary>
        /// This temporary mask buffer is released with ippsFree, and _imageMaskTmpLen holds its
        /// length.
        /// </summary>
        private unsafe byte* _imageMaskTmp;

        private int _imageMaskTmpLen;
    }
}
