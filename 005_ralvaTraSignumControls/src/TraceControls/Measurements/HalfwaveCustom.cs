/*
 * Plots the ratios of consecutive halfwave amplitudes instead of the amplitudes themselves. It
 * reuses the guards, canvas and redraw triggers of HalfwaveAmplitudes and reports the model's
 * ratio medians.
 */
using System.Collections.Generic;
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
  public class HalfwaveCustom : HalfwaveAmplitudes
  {

    protected override void _DrawData(HalfwaveSerie serie)
    {
      List<double> customs = new List<double>();

      // n halfwaves give n - 1 ratios, each amplitude divided by the next one, e.g. amplitudes 2,
      // 4, 2 give 0.5 and 2.
      for (int i = 0; i < serie.Halfwaves.Count - 1; i++)
      {
        customs.Add(serie.Halfwaves.HalfwaveItems[i].Amplitude / serie.Halfwaves.HalfwaveItems[i + 1].Amplitude);
      }
      // Sorting ascending makes the last entry the largest ratio, which then serves as max.
      customs.Sort();
      if (customs.Count == 0)
        return;

      // Fewer than two halfwaves leave nothing to draw. Bars are scaled
      // to the largest ratio, e.g. ratios 0.5, 1, 2 give heights of a quarter, half and full.
      double max = customs.Last();
      for (int i = 0; i < customs.Count; ++i)
      {
        Line l = new Line();
        l.Stroke = Brushes.Turquoise;
        l.StrokeThickness = 1;
        l.X1 = 0;
        l.X2 = l.X1;
        l.Y1 = 0;
        l.Y2 = -1 * customs[i] / max * ActualHeight;

        PART_Amplitudes.Children.Add(l);
        // Positions are divided by the ratio count, so the bars spread across the width.
        Canvas.SetLeft(l, 1.0 * i / customs.Count * ActualWidth);
        Canvas.SetTop(l, ActualHeight);
      }
    }

    protected override void _UpdateMedians()
    {
      Median25 = _Model.MedianRatio25;
      Median50 = _Model.MedianRatio50;
      Median75 = _Model.MedianRatio75;
      Median100 = _Model.MedianRatio100;
    }
  }
}
