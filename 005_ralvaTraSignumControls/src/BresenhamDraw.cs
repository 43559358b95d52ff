using System.Linq;

namespace ralvaTra.Signum.Controls
{
    /// <summary> 
    /// Class for making fast drawing of lines and rectangles. 
    /// Actually Bresenham's algorithm is used to draw polyline 
    /// </summary> 
    public class BresenhamDraw
    {
        /// <summary> 
        /// Draw polyline - sequyence of point - with simple Bresenham's 
        /// algorithm 
        /// </summary> 
        /// <param name="map"> 
        /// Canvas`s background ([index in pixels] = color) 
        /// </param> 
        /// <param name="width"> 
        /// Width of your canvas 
        /// </param> 
        /// <param name="height"> 
        /// Height of your canvas 
        /// </param> 
        /// <param name="xVector"> 
        /// Vector of x coordinates 
        /// </param> 
        /// <param name="yVector"> 
        /// Vector of y coordinates 
        /// </param> 
        /// <param name="color"> 
        /// Line`s color 
        /// </param> 
        /// <param name="xStart"> 
        /// Start drawing index. Index should be: x >= 0 
        /// </param> 
        /// <param name="xLength"> 
        /// Number of X`s vector elements. Index should be: x + length <= x.Length 
        /// </param> 
        public static void Polyline(uint[] map, int width, int height, int[] xVector,
        int[] yVector, uint color, int xStart, int xLength, double opacity)
        {
            // copy values 
            int length = xLength;

            // length == 0 => do nothing 
            if (length == 0)
                return;

            if (xStart < 0)
                throw new System.IndexOutOfRangeException("Index should be: xStart >= 0");

            if (xStart + length > xVector.Length)
                throw new System.IndexOutOfRangeException("Index should be: xStart + length <= xVector.Length");

            //Keeps track of set pixels to avoid duplicate overwrites
            bool[] hasBeenDrawn = new bool[map.Length];

            int x1, y1, x2, y2;
            int dX, dY, error, yStep;

            int previousX; int previousY;
            // The previous endpoint is carried over after clamping. Each segment then starts where
            // the last one ended.
            previousX = xVector[xStart]; previousY = yVector[xStart];

            // draw polyline 
            for (int i = xStart + 1; i < xStart + length; i++)
            {
                // current point`s coordinates 
                x1 = previousX; y1 = previousY;

                // second point`s coordinates 
                x2 = xVector[i]; y2 = yVector[i];
                // Clamping y to ±10 × height bounds the loop length of steep segments far off the
                // canvas. For example, height 100 limits y to [-1000, 1000].
                y1 = _YDeflection(y1, 10 * height);
                y2 = _YDeflection(y2, 10 * height);


                previousX = x2;
                previousY = y2;

                // which side is steeper? 
                bool steep = System.Math.Abs(y2 - y1) > System.Math.Abs(x2 - x1);
                // Steep lines are stepped along y, so every row gets exactly one pixel. Afterwards
                // x holds the row and currentY the column.
                if (steep)
                {
                    // YES - steep line 
                    // let line go with > 45 deg 
                    int t = x1;
                    x1 = y1; y1 = t;
                    int t1 = x2;
                    x2 = y2; y2 = t1;
                }
                if (x1 > x2)
                {
                    // make direction forward 
                    int t = x1;
                    x1 = x2; x2 = t;
                    int t1 = y1;
                    y1 = y2; y2 = t1;
                }

                // deltas 
                dX = x2 - x1;
                dY = System.Math.Abs(y2 - y1);

                // some stuff for Bresenham's algorithm 
                error = dX / 2;
                int currentY = y1;

                if (y1 < y2) yStep = 1; else yStep = -1;

                if (steep)
                {
                    for (int x = x1; x <= x2; x++)
                    {
                        // Off-canvas pixels are skipped, but the error term still advances, so the
                        // visible part stays on the true line.
                        if (currentY >= width || currentY < 0 || x >= height || x < 0)
                        {
                            error = error - dY;
                            if (error < 0)
                            {
                                currentY = currentY + yStep; error = error + dX;
                            }
                            continue;
                        }

                        if (x < height + 1)
                        {
                            // In a steep line, x is the row and currentY the column.
                            int n = x * width + currentY;

                            n = System.Math.Min(map.Length - 1, n);
                            n = System.Math.Max(0, n);

                            //Avoid overwriting previous changes
                            if (!hasBeenDrawn[n])
                            {
                                // New alpha = (1 − opacity) × old alpha + opacity × 255,
                                // truncated. For example, opacity 0.5 over alpha 0 gives 127. The
                                // RGB is replaced by color, whose top byte is ORed into the alpha.
                                var alpha = (map[n] >> 24);
                                var alphaGainedByThis = (1.0 - opacity) * alpha + opacity * 255;
                                map[n] = (uint)alphaGainedByThis << 24 | color;
                                hasBeenDrawn[n] = true;
                            }

                        }
                        error = error - dY;
                        if (error < 0)
                        {
                            currentY = currentY + yStep;
                            error = error + dX;
                        }
                    }
                }
                else
                {
                    for (int x = x1; x <= x2; x++)
                    {
                        if (x >= width || x < 0 || currentY >= height || currentY < 0)
                        {
                            error = error - dY;
                            if (error < 0)
                            {
                                currentY = currentY + yStep; error = error + dX;
                            }
                            continue;
                        }

                        if (currentY < height + 1)
                        {
                            int n = currentY * width + x;

                            //Max 
                            n = System.Math.Min(map.Length - 1, n);
                            n = System.Math.Max(0, n);

                            //Avoid overwriting previous changes
                            if (!hasBeenDrawn[n])
                            {
                                var alpha = (map[n] >> 24);
                                var alphaGainedByThis = (1.0 - opacity) * alpha + opacity * 255;
                                map[n] = (uint)alphaGainedByThis << 24 | color;
                                hasBeenDrawn[n] = true;
                            }
                        }
                        error = error - dY;
                        if (error < 0)
                        {
                            currentY = currentY + yStep;
                            error = error + dX;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Limits y to the range [-maxY, maxY].
        /// </summary>
        private static int _YDeflection(int y, int maxY)
        {
            if (y < 0)
                //Minimiser: clamp to -maxY
                y = System.Math.Max(y, -maxY);

            else
                //Maximiser
                y = System.Math.Min(y, maxY);

            return y;
        }

        /// <summary> 
        /// Draw polyline - sequyence of point - with simple Bresenham's 
        /// algorithm 
        /// </summary> 
        /// <param name="map"> 
        /// Canvas`s background ([index in pixels] = color) 
        /// </param> 
        /// <param name="width"> 
        /// Width of your canvas 
        /// </param> 
        /// <param name="height"> 
        /// Height of your canvas 
        /// </param> 
        /// <param name="xVector"> 
        /// Vector of x coordinates 
        /// </param> 
        /// <param name="yVector"> 
        /// Vector of y coordinates 
        /// </param> 
        /// <param name="color"> 
        /// Line`s color 
        /// </param> 
        public static void Polyline(uint[] map, int width, int height,
        int[] xVector, int[] yVector, uint color, double opacity = 1)
        {
            // Draws every point, fully opaque by default.
            Polyline(map, width, height, xVector, yVector, color, 0, xVector.Length, opacity);
        }

        /// <summary> 
        /// Draw rectangle 
        /// </summary> 
        /// <param name="map"> 
        /// Canvas`s background ([index in pixels] = color) 
        /// </param> 
        /// <param name="width"> 
        /// Width of your canvas 
        /// </param> 
        /// <param name="height"> 
        /// Height of your canvas 
        /// </param> 
        /// <param name="x1"> 
        /// Rectangle`s corner 
        /// </param> 
        /// <param name="y1"> 
        /// Rectangle`s corner 
        /// </param> 
        /// <param name="x2"> 
        /// Opposite rectangle`s corner 
        /// </param> 
        /// <param name="y2"> 
        /// Opposite rectangle`s corner 
        /// </param> 
        /// <param name="color"> 
        /// Rectangle`s color 
        /// </param> 
        public static void Rectangle(uint[] map, int width, int height,
        int x1, int y1, int x2, int y2, uint color)
        {
            // The alpha byte of color is the opacity. For example, 0x80 gives 128 / 255 ≈ 0.50.
            double opacity = (color >> 24) / 255.0;
            color &= 0x00FFFFFF;
            // just set pixels 
            for (int x = x1; x < x2; x++)
            {
                for (int y = y1; y < y2; y++)
                {
                    // set pixel 
                    uint old = map[y * width + x];
                    uint r = (uint)(((old >> 16) & 0xFF) * (1 - opacity) + ((color >> 16) & 0xFF) * opacity);
                    uint g = (uint)(((old >> 8) & 0xFF) * (1 - opacity) + ((color >> 8) & 0xFF) * opacity);
                    uint b = (uint)((old & 0xFF) * (1 - opacity) + (color & 0xFF) * opacity);
                    map[y * width + x] = 0xFF000000 | (r << 16) | (g << 8) | b;
                }
            }
        }
    }
}
