/*
 * Image helpers plus an instance that owns one unmanaged scratch buffer. The Remap overloads fill
 * in zero offsets and, for 8-bit data, interpolation value 4 before calling the
 * underscore-prefixed workers. Equalize2 turns a 0–100 grade into stretch bounds for Equalize, and
 * IntCont turns intensity and contrast into a linear factor and offset. ReleaseBuffers frees the
 * buffer when reached through Dispose or Cleanup.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.ImageProc
{
    public partial class Transforms : IDisposable
    {
        /// <summary>
        /// Unmanaged scratch buffer owned by this instance; null while nothing is allocated.
        /// </summary>
        private unsafe byte* m_pTmpDest;

        private int m_iWidth;

        private int m_iHeight;

        public unsafe Transforms()
        {
            // IPP static initialization runs before any buffer exists; the pointer and size fields
            // start empty.
            Native.ippStaticInit();
            m_pTmpDest = null;
            m_iWidth = 0;
            m_iHeight = 0;
        }

        private unsafe void ReleaseBuffers()
        {
            Native.Free(m_pTmpDest);
            // Resetting to null lets a later release pass over this field without freeing the same
            // block twice.
            m_pTmpDest = null;
        }

        private void Cleanup()
        {
            ReleaseBuffers();
        }

        /// <summary>
        /// Offset overload; interpolation is fixed at 4, the same value the overload without
        /// offsets passes.
        /// </summary>
        public static void Remap(byte[] src, byte[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight, int srcOffset, int destOffset)
        {
            _Remap(src, dest, xMap, yMap, srcWidth, srcHeigt, destWidth, destHeight, srcOffset, destOffset,
                4);
        }

        public static void Remap(byte[] src, byte[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight, int interpolation)
        {
            _Remap(src, dest, xMap, yMap, srcWidth, srcHeigt, destWidth, destHeight, 0, 0, interpolation);
        }

        public static void Remap(byte[] src, byte[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight)
        {
            _Remap(src, dest, xMap, yMap, srcWidth, srcHeigt, destWidth, destHeight, 0, 0,
                4);
        }

        public static void Remap16(ushort[] src, ushort[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight)
        {
            _Remap16(src, dest, xMap, yMap, srcWidth, srcHeigt, destWidth, destHeight, 0, 0);
        }

        public static void Remap32(float[] src, float[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight)
        {
            _Remap32(src, dest, xMap, yMap, srcWidth, srcHeigt, destWidth, destHeight, 0, 0);
        }

        public static void RemapColor(byte[] src, byte[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeight,
            int destWidth, int destHeight)
        {
            _RemapColor(src, dest, xMap, yMap, srcWidth, srcHeight, destWidth, destHeight, 0, 0);
        }

        public void MedianHorizImage(byte[] src, byte[] dest, int srcWidth, int srcHeigt)
        {
        }

        /// <summary>
        /// Results are written through both pointers, so each must point to a writable float. The
        /// slope is tan((contrast + 1)·π/4): a contrast of -1 gives 0, 0 gives 1, and values
        /// nearing 1 grow without bound. With contrast 0, intensity 0 yields factor 1 and offset 0,
        /// and intensity 0.5 yields factor 1.5 and offset 127.5.
        /// </summary>
        public static unsafe void IntCont(float intensity, float contrast, float* factor, float* offset)
        {
            float slope = (float)Math.Tan((contrast + 1.0) * Math.PI * 0.25);
            // Negative intensity scales the slope by (intensity + 1) and uses offset 127.5 -
            // 127.5·slope regardless of intensity; otherwise the offset also rises by
            // 255·slope·intensity.
            if (intensity < 0f)
            {
                *factor = (float)((intensity + 1.0) * slope);
                *offset = (float)(127.5 - slope * 127.5);
            }
            else
            {
                *factor = (float)((double)slope * intensity + slope);
                *offset = (float)((double)slope * 255.0 * intensity - slope * 127.5 + 127.5);
            }
        }

        public static void Equalize2(byte[] image, int width, int height, int grade)
        {
            // The grade is clamped to 0..100 before use.
            if (grade > 100)
            {
                grade = 100;
            }
            else
            {
                int clamped;
                if (grade >= 0)
                {
                    clamped = grade;
                }
                else
                {
                    clamped = 0;
                }

                grade = clamped;
            }

            byte pixel;
            int i;
            byte max = byte.MinValue;
            // min starts at 256, above any byte value, and pixels of 0–2 are ignored; if no pixel
            // exceeds 2, min stays 256.
            int min = 256;
            for (i = 0; i < image.Length; i++)
            {
                pixel = image[i];
                if (pixel > max)
                {
                    max = pixel;
                }

                if (pixel > 2 && pixel < min)
                {
                    min = pixel;
                }
            }

            // Integer math widens the measured range toward 0..256 in proportion to grade. For
            // example, grade 50 with min 40 and max 200 gives bounds 20 and 228. Grade 0 gives min
            // and max, and grade 100 gives 0 and 256.
            Equalize(image, width, height, min - min * grade / 100, (256 - max) * grade / 100 + max);
        }

        public static void Equalize(byte[] image, int width, int height)
        {
            // Bounds 0 and 256 are the same ones Equalize2 passes at grade 100.
            Equalize(image, width, height, 0, 256);
        }

        /// <summary>
        /// Any IPP status other than ippStsNoErr becomes an Exception carrying the numeric code.
        /// </summary>
        public static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                int code = (int)status;
                throw new Exception("Ipp error: " + code);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches call ReleaseBuffers, so the disposing flag changes nothing here.
            if (disposing)
            {
                ReleaseBuffers();
                return;
            }

            ReleaseBuffers();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // Keeps the instance reachable until Dispose(true) and SuppressFinalize have returned.
            GC.KeepAlive(this);
        }
    }
}
