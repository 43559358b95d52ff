// Members of Transforms: remapping of 8-bit, 16-bit, float and 4-channel 8-bit images and the linear
// grey value stretch.
using System;

namespace Toolbox.PellaNix.ImageProc
{
    public partial class Transforms
    {
        /// <summary>
        /// dest(x, y) = src(xMap(x, y), yMap(x, y)); mode 1 takes the nearest pixel, any other mode
        /// interpolates linearly. Map points outside the source leave the destination pixel unchanged.
        /// </summary>
        static void _RemapAny(Func<int, double> src, Action<int, double> dest, float[] xMap, float[] yMap, int srcWidth,
            int srcHeight, int destWidth, int destHeight, int srcOffset, int destOffset, int interpolation, int channels)
        {
            for (int y = 0; y < destHeight; y++)
                for (int x = 0; x < destWidth; x++)
                {
                    int i = y * destWidth + x;
                    double sx = xMap[i], sy = yMap[i];
                    if (sx < 0 || sy < 0 || sx > srcWidth - 1 || sy > srcHeight - 1)
                        continue;
                    for (int c = 0; c < channels; c++)
                    {
                        Func<int, int, double> at = (px, py) => src(srcOffset + (py * srcWidth + px) * channels + c);
                        double v;
                        if (interpolation == 1)
                            v = at((int)Math.Round(sx), (int)Math.Round(sy));
                        else
                        {
                            int x0 = (int)sx, y0 = (int)sy;
                            int x1 = Math.Min(x0 + 1, srcWidth - 1), y1 = Math.Min(y0 + 1, srcHeight - 1);
                            double fx = sx - x0, fy = sy - y0;
                            v = (at(x0, y0) * (1 - fx) + at(x1, y0) * fx) * (1 - fy) + (at(x0, y1) * (1 - fx) + at(x1, y1) * fx) * fy;
                        }
                        dest(destOffset + i * channels + c, v);
                    }
                }
        }

        static void _Remap(byte[] src, byte[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight, int srcOffset, int destOffset, int interpolation)
        {
            _RemapAny(i => src[i], (i, v) => dest[i] = (byte)Math.Round(v), xMap, yMap, srcWidth, srcHeigt,
                destWidth, destHeight, srcOffset, destOffset, interpolation, 1);
        }

        static void _Remap16(ushort[] src, ushort[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight, int srcOffset, int destOffset)
        {
            _RemapAny(i => src[i], (i, v) => dest[i] = (ushort)Math.Round(v), xMap, yMap, srcWidth, srcHeigt,
                destWidth, destHeight, srcOffset, destOffset, 4, 1);
        }

        static void _Remap32(float[] src, float[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeigt,
            int destWidth, int destHeight, int srcOffset, int destOffset)
        {
            _RemapAny(i => src[i], (i, v) => dest[i] = (float)v, xMap, yMap, srcWidth, srcHeigt,
                destWidth, destHeight, srcOffset, destOffset, 4, 1);
        }

        static void _RemapColor(byte[] src, byte[] dest, float[] xMap, float[] yMap, int srcWidth, int srcHeight,
            int destWidth, int destHeight, int srcOffset, int destOffset)
        {
            _RemapAny(i => src[i], (i, v) => dest[i] = (byte)Math.Round(v), xMap, yMap, srcWidth, srcHeight,
                destWidth, destHeight, srcOffset, destOffset, 4, 4);
        }

        /// <summary>
        /// Stretches grey values linearly so that min maps to 0 and max to 255, clamping the rest.
        /// </summary>
        public static void Equalize(byte[] image, int width, int height, int min, int max)
        {
            if (max <= min)
                return;
            for (int i = 0; i < width * height && i < image.Length; i++)
                image[i] = (byte)Math.Max(0, Math.Min(255, (image[i] - min) * 255 / (max - min)));
        }

        /// <summary>
        /// Copies the roiWidth x roiHeight block at (srcX, srcY) of src into dest at (destX, destY);
        /// images are row-major, 32 bits per pixel.
        /// </summary>
        public static void CopyTo(uint[] src, int srcWidth, int srcHeight, uint[] dest, int destWidth, int destHeight,
            int roiWidth, int roiHeight, int srcX, int srcY, int destX, int destY)
        {
            for (int y = 0; y < roiHeight && srcY + y < srcHeight && destY + y < destHeight; y++)
                Array.Copy(src, (srcY + y) * srcWidth + srcX, dest, (destY + y) * destWidth + destX,
                    Math.Min(roiWidth, Math.Min(srcWidth - srcX, destWidth - destX)));
        }

        /// <summary>
        /// Sets the roiWidth x roiHeight block at (x, y) of the row-major image to value; rows below the
        /// image are ignored.
        /// </summary>
        public static void Set(uint value, uint[] image, int width, int height, int x, int y, int roiWidth, int roiHeight)
        {
            for (int row = y; row < y + roiHeight && row < height; row++)
                for (int col = x; col < x + roiWidth && col < width; col++)
                    image[row * width + col] = value;
        }
    }
}
