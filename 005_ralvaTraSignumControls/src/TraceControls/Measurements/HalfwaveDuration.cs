/*
 * Replaces the amplitude bars of HalfwaveAmplitudes with halfwave durations drawn in hot pink, and
 * takes its four medians from the model's duration medians.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
    using Brushes = System.Windows.Media.Brushes;
  public class HalfwaveDuration : HalfwaveAmplitudes
  {
    protected override void _DrawData(HalfwaveSerie serie)
    {
      // Durations are sorted ascending, so the bars grow from left to right.
      var orderedArray = serie.Halfwaves.HalfwaveItems.OrderBy(o => o.Duration).ToArray();
      // The maximum is the last element of the sorted array.
      var max = orderedArray.Max(h => h.Duration);
      for (int i = 0; i < orderedArray.Length; ++i)
      {

        Line l = new Line();
        l.Stroke = Brushes.HotPink;
        l.StrokeThickness = 1;
        l.X1 = 0;
        l.X2 = l.X1;
        l.Y1 = 0;
        // Each bar shows its duration relative to the longest one, e.g. 0.02 s against 0.08 s on a
        // 120-pixel canvas gives a bar 30 pixels high.
        l.Y2= -1*orderedArray[i].Duration/max * ActualHeight;

        PART_Amplitudes.Children.Add(l);
        Canvas.SetLeft(l, 1.0* i / orderedArray.Length * ActualWidth);
        Canvas.SetTop(l, ActualHeight);
      }
    }

    /// <summary>
    /// Called after drawing whenever Packets changes, so it needs the
    /// HalfwaveDecompositionViewModel DataContext.
    /// </summary>
    protected override void _UpdateMedians()
    {
      Median25 = _Model.MedianDuration25;
      Median50 = _Model.MedianDuration50;
      Median75 = _Model.MedianDuration75;
      Median100 = _Model.MedianDuration100;
    }
  }
}
