using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.ImageProc
{
    public partial class Transforms : IDisposable
    {
        private unsafe byte* m_pTmpDest;

        private int m_iWidth;

        private int m_iHeight;

        public unsafe Transforms()
        {
            // Runs before any IPP call on this instance so IPP picks its CPU-specific code.
            Native.ippStaticInit();
            m_pTmpDest = null;
            m_iWidth = 0;
            m_iHeight = 0;
        }

        private unsafe void ReleaseBuffers()
        {
            Native.Free(m_pTmpDest);
            m_pTmpDest = null;
        }

        private void Cleanup()
        {
            ReleaseBuffers();
        }

        /// <summary>
        /// The overloads without an interpolation argument all pass mode 4. Offsets default to 0.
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
        /// The tangent maps contrast -1..1 to 0..infinity, with contrast 0 giving 1. With contrast
        /// 0: intensity 0 gives factor 1, offset 0; intensity 0.5 gives factor 1.5, offset 127.5;
        /// intensity -0.5 gives factor 0.5, offset 0.
        /// </summary>
        public static unsafe void IntCont(float intensity, float contrast, float* factor, float* offset)
        {
            float num = (float)Math.Tan(((double)contrast + 1.0) * 3.1415926535897931 * 0.25);
            if (intensity < 0f)
            {
                *factor = (float)(((double)intensity + 1.0) * (double)num);
                *offset = (float)((double)127.5f - (double)num * 127.5);
            }
            else
            {
                *factor = (float)((double)num * (double)intensity + (double)num);
                *offset = (float)((double)num * 255.0 * (double)intensity - (double)num * 127.5 + (double)127.5f);
            }
        }

        public static void Equalize2(byte[] image, int width, int height, int grade)
        {
            // Clamps grade to 0..100.
            if (grade > 100)
            {
                grade = 100;
            }
            else
            {
                int num;
                if (grade >= 0)
                {
                    num = grade;
                }
                else
                {
                    num = 0;
                }

                grade = num;
            }

            byte item;
            int i;
            // Finds the largest value and the smallest value above 2. Values 0..2 are ignored for
            // the minimum, which stays 256 if none exceed 2.
            byte b = byte.MinValue;
            int num2 = 256;
            for (i = 0; i < image.Length; i++)
            {
                item = image[i];
                if (item > b)
                {
                    b = item;
                }

                if (item > 2 && item < num2)
                {
                    num2 = item;
                }
            }

            // Widens the range by grade percent toward 0 and 256, with integer truncation. For
            // example, min 40, max 200 and grade 50 give bounds 20 and 228. Grade 0 keeps min and
            // max; grade 100 gives 0 and 256.
            Equalize(image, width, height, num2 - num2 * grade / 100, (256 - b) * grade / 100 + b);
        }

        /// <summary>
        /// The full range 0..256 applies no widening.
        /// </summary>
        public static void Equalize(byte[] image, int width, int height)
        {
            Equalize(image, width, height, 0, 256);
        }

        /// <summary>
        /// Any status other than ippStsNoErr throws with the numeric code.
        /// </summary>
        public static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                int num = (int)status;
                throw new Exception("Ipp error: " + num);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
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
            GC.KeepAlive(this);
        }
    }
}
