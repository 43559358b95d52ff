using System.Drawing;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// Drawing of a display serie: its samples are pixel offsets from the trace's line, placed
    /// along x as DisplaySerie.InitializeX lays them out (a live sweep wraps at the display width).
    /// </summary>
    public static class DisplaySerieDrawing
    {
        public static PointF GetLastPoint(this DisplaySerie serie, bool wrap)
        {
            if (serie.Count == 0)
                return serie.FirstPoint;
            serie.InitializeX(wrap);
            return new PointF(serie.SamplesX[serie.Count - 1], serie.Samples[serie.Count - 1]);
        }

        /// <summary>
        /// Draws the serie into a pixel map of the given width, its line at yPos and xOffset, with
        /// y clamped to yMin..yMax. Where a wrapped sweep jumps back to the left, no line joins
        /// the two ends.
        /// </summary>
        public static void WriteToMap(this DisplaySerie serie, uint[] map, int width, int xOffset, int yPos, int yMin, int yMax, bool wrap)
        {
            if (serie.Count == 0 || width <= 0)
                return;
            serie.InitializeX(wrap);
            int height = map.Length / width;
            int[] x = new int[serie.Count];
            int[] y = new int[serie.Count];
            for (int i = 0; i < serie.Count; i++)
            {
                x[i] = xOffset + (int)serie.SamplesX[i];
                y[i] = System.Math.Min(yMax, System.Math.Max(yMin, yPos + serie.Samples[i]));
            }
            int start = 0;
            for (int i = 1; i <= serie.Count; i++)
            {
                if (i == serie.Count || x[i] < x[i - 1])
                {
                    BresenhamDraw.Polyline(map, width, height, x, y, serie.Color & 0x00FFFFFF, start, i - start, 1.0);
                    start = i;
                }
            }
        }

        /// <summary>
        /// The serie as a line shape of the given thickness, its line at yPos; points past the width
        /// are left out.
        /// </summary>
        public static Polyline PlotSamples(this DisplaySerie serie, int width, int yPos, int thickness)
        {
            var poly = new Polyline
            {
                Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(serie.Color >> 16), (byte)(serie.Color >> 8), (byte)serie.Color)),
                StrokeThickness = thickness
            };
            serie.InitializeX(false);
            for (int i = 0; i < serie.Count && serie.SamplesX[i] <= width; i++)
                poly.Points.Add(new System.Windows.Point(serie.SamplesX[i], yPos + serie.Samples[i]));
            return poly;
        }
    }
}
