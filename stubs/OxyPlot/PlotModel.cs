// Stand-in for the OxyPlot core library (the early OxyPlot API the review code was written
// against; the served OxyPlot.Core 2.x changed these types). Plain plot model data only, no
// rendering; only the members that ralvaTra.Signum.ViewModels calls.
using System.Collections.Generic;

namespace OxyPlot
{
    public enum PlotType { XY, Cartesian, Polar }
    /// <summary>
    /// OxyPlot's LegendPosition also has side placements, LeftTop through RightBottom; only the top
    /// and bottom ones exist here.
    /// </summary>
    public enum LegendPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }
    public enum LegendLayout { Horizontal, Vertical }
    public enum AxisPosition { None, Left, Right, Top, Bottom }
    public enum TickStyle { Crossing, Inside, Outside, None }
    /// <summary>
    /// OxyPlot's LineStyle also has further dash patterns plus Hidden and Automatic; this stub
    /// keeps five.
    /// </summary>
    public enum LineStyle { Solid, Dash, Dot, DashDot, None }

    public struct OxyColor
    {
        public OxyColor(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }

    /// <summary>
    /// Only Red is defined here, with the same ARGB value as OxyPlot's; its other named colours are
    /// absent.
    /// </summary>
    public static class OxyColors
    {
        public static readonly OxyColor Red = new OxyColor(255, 255, 0, 0);
    }

    public struct DataPoint
    {
        public DataPoint(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public abstract class Series
    {
        public string Title { get; set; }
    }

    public class LineSeries : Series
    {
        public double StrokeThickness { get; set; } = 2;
        public OxyColor Color { get; set; }
        public double MarkerSize { get; set; } = 3;
        public OxyColor MarkerStroke { get; set; }
        public List<DataPoint> Points { get; } = new List<DataPoint>();
    }

    public abstract class Axis
    {
        public AxisPosition Position { get; set; }
        public string Title { get; set; }
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double FontWeight { get; set; }
        public TickStyle TickStyle { get; set; }
        public double MajorGridlineThickness { get; set; }
        public double MinorGridlineThickness { get; set; }
        public LineStyle MajorGridlineStyle { get; set; } = LineStyle.None;
        public LineStyle MinorGridlineStyle { get; set; } = LineStyle.None;
    }

    public class LinearAxis : Axis
    {
        public LinearAxis() { }

        public LinearAxis(AxisPosition position, string title)
        {
            Position = position;
            Title = title;
        }
    }

    public class PlotModel
    {
        public PlotModel() { }

        public PlotModel(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public PlotType PlotType { get; set; }
        public bool IsLegendOutsidePlotArea { get; set; }
        public LegendPosition LegendPosition { get; set; }
        public LegendLayout LegendLayout { get; set; }
        public double LegendFontSize { get; set; }
        public double LegendSymbolLength { get; set; }
        public List<Series> Series { get; } = new List<Series>();
        public List<Axis> Axes { get; } = new List<Axis>();
    }
}
