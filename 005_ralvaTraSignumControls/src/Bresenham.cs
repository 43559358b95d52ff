namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// Opaque polylines and polylines with a confidence band, drawn into a pixel map with
    /// BresenhamDraw.
    /// </summary>
    public static class Bresenham
    {
        public static void Polyline(uint[] map, int width, int height, int[] xVector, int[] yVector, uint color)
        {
            BresenhamDraw.Polyline(map, width, height, xVector, yVector, color, 1.0);
        }

        /// <summary>
        /// Each segment i-1..i first fills the band between yLower and yUpper with colors[i] at the
        /// given opacity, then draws the line itself opaque in colors[i].
        /// </summary>
        public static void PolylineWithConfidence(uint[] map, int width, int height, int[] xVector, int[] yVector,
            int[] yUpper, int[] yLower, uint[] colors, double opacity)
        {
            uint alpha = (uint)(opacity * 255) << 24;
            for (int i = 1; i < xVector.Length; i++)
            {
                int x0 = xVector[i - 1], x1 = xVector[i];
                for (int x = System.Math.Max(0, x0); x <= System.Math.Min(width - 1, x1); x++)
                {
                    double f = x1 == x0 ? 1.0 : (double)(x - x0) / (x1 - x0);
                    int lower = (int)(yLower[i - 1] + f * (yLower[i] - yLower[i - 1]));
                    int upper = (int)(yUpper[i - 1] + f * (yUpper[i] - yUpper[i - 1]));
                    int top = System.Math.Max(0, System.Math.Min(lower, upper));
                    int bottom = System.Math.Min(height, System.Math.Max(lower, upper) + 1);
                    BresenhamDraw.Rectangle(map, width, height, x, top, x + 1, bottom, alpha | (colors[i] & 0x00FFFFFF));
                }
                BresenhamDraw.Polyline(map, width, height, new[] { x0, x1 }, new[] { yVector[i - 1], yVector[i] }, colors[i] & 0x00FFFFFF, 1.0);
            }
        }
    }
}
