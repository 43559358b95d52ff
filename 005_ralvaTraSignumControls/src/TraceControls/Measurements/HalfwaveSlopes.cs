/*
 * Plots halfwave slopes as green bars, sorted ascending and scaled to the largest slope, and shows
 * the model's slope medians. The guards and redraw triggers come from HalfwaveAmplitudes.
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
  public class HalfwaveSlopes : HalfwaveAmplitudes
  {
    protected override void _DrawData(HalfwaveSerie serie)
    {
      var orderedArray = serie.Halfwaves.HalfwaveItems.OrderBy(o => o.Slope).ToArray();
      // With ascending order the maximum equals the last slope. Each bar height is slope / max *
      // ActualHeight, e.g. a slope of 3 against a max of 6 gives half height.
      var max = orderedArray.Max(h => h.Slope);
      for (int i = 0; i < orderedArray.Length; ++i)
      {

        Line l = new Line();
        l.Stroke = Brushes.Green;
        l.StrokeThickness = 1;
        l.X1 = 0;
        l.X2 = l.X1;
        l.Y1 = 0;
        l.Y2 = -1 * orderedArray[i].Slope / max * ActualHeight;

        PART_Amplitudes.Children.Add(l);
        Canvas.SetLeft(l, 1.0*i / orderedArray.Length * ActualWidth);
        // Bar i sits at i/n of the width, so the last bar stays one step short of the right edge.
        Canvas.SetTop(l, ActualHeight);
      }
    }

    protected override void _UpdateMedians()
    {
      Median25 = _Model.MedianSlope25;
      Median50 = _Model.MedianSlope50;
      Median75 = _Model.MedianSlope75;
      Median100 = _Model.MedianSlope100;
    }
  }
}
