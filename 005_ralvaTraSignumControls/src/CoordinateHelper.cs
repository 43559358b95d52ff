using Toolbox.Utils;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// Position of a sensor on the flat head drawing, centred on the vertex, y upwards: Azimuth is
    /// the angle from the vertex in degrees (90 on the rim of a head of the given radius),
    /// Longitude the direction in degrees, counter-clockwise from the right.
    /// </summary>
    public static class CoordinateHelper
    {
        public static void GetCoordinates(Label label, double radius, out double x, out double y)
        {
            Misc.PolarToChart(radius * label.Azimuth / 90.0, label.Longitude * Misc.DegToRad, out x, out y);
        }
    }
}
