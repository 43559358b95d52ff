using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using System.Linq;
using System.Windows;
using log4net;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
  /// <summary>
  /// Represents a HalfwaveTraceView.
  /// This TraceView is able to display the detected halfwaves (up, falling and
  /// stationary).
  /// </summary>
  /// <see cref="TraceView" />
  public class HalfwaveTraceView : TraceView
  {
    private static ILog _logger = LogManager.GetLogger(typeof(HalfwaveTraceView));

    /// <summary>
    /// Initializes the <see cref="HalfwaveTraceView" /> class.
    /// </summary>
    static HalfwaveTraceView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(HalfwaveTraceView),
                new FrameworkPropertyMetadata(typeof(HalfwaveTraceView)));
    }

    /// <summary>
    /// Called when the change of a property occurs.
    /// </summary>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      // A change of the view size redraws the packets; errors are logged instead of thrown.
      if (e.Property == TraceViewsizeProperty)
      {
        try
        {
          _DrawTraces(Packets);
        }
        catch (System.Exception ex)
        {
          _logger.Error(ex);
        }
      }

      base.OnPropertyChanged(e);
    }

    /// <summary>
    /// _writes to map.
    /// </summary>
    /// <param name="dataRectInt">The data rect int.</param>
    /// <param name="packets">The packets.</param>
    protected override void _WriteToMap(Int32Rect dataRectInt, IPacket[] packets)
    {
      // Only a single halfwave packet is drawn; anything else leaves the map unchanged.
      if (packets == null ||
          packets.Length != 1 ||
          !(packets[0] is HalfwavePacket))
      {
        return;
      }

      HalfwavePacket hwp = packets.First() as HalfwavePacket;
      HalfwaveSerie serie = hwp.First();

      double trace_max = serie.Samples.Max();
      double trace_min = serie.Samples.Min();
      // Maps the sample range onto the rect height, e.g. a range of 200 over 100 pixels gives 2
      // per pixel. A flat trace gives 0 here, so one value per pixel is used instead.
      double valuePerPixel = (trace_max - trace_min) / dataRectInt.Height;
      if (valuePerPixel == 0)
        valuePerPixel = 1;

      int[] XPoints = new int[serie.SampleCount];
      int[] YPoints = new int[serie.SampleCount];

      for (int i = 0; i < serie.SampleCount; ++i)
      {
        XPoints[i] = (int)((1.0 * i / serie.SampleCount) * dataRectInt.Width);
        // Screen Y grows downward, so the minimum sample sits at the bottom edge.
        YPoints[i] = dataRectInt.Height - (int)((serie.Samples[i] - trace_min) / valuePerPixel);
      }

      Bresenham.Polyline(_map, dataRectInt.Width, dataRectInt.Height, XPoints, YPoints, 0u);

      // With no halfwaves only the raw trace is drawn.
      if (serie.HalfwaveCount == 0)
        return;

      // The halfwave outline starts at the first sample's pixel height.
      int startY = YPoints[0];
      XPoints = new int[serie.HalfwaveCount];
      YPoints = new int[serie.HalfwaveCount];

      XPoints[0] = 0;
      YPoints[0] = startY;
      // The x scale uses seconds, so the summed halfwave durations must be in seconds for the
      // outline to line up with the samples.
      double totalSeconds = (double)serie.SampleCount / serie.SamplesSamplingRate;
      double totalDurations = 0;

      // Point i is the end of halfwave i - 1, so a series of n halfwaves draws only its first n -
      // 1.
      for (int i = 1; i < serie.HalfwaveCount; ++i)
      {
        var currentHalfwave = serie.Halfwaves.HalfwaveItems[i - 1];

        // X - position
        XPoints[i] = (int)((totalDurations + currentHalfwave.Duration) / totalSeconds * dataRectInt.Width);
        totalDurations += currentHalfwave.Duration;

        // Y - position
        YPoints[i] = (int)(YPoints[i - 1] + (currentHalfwave.Amplitude * (currentHalfwave.Falling ? +1 : -1) / valuePerPixel) + 0.5);
      }

      Bresenham.Polyline(_map, dataRectInt.Width, dataRectInt.Height, XPoints, YPoints, 0xDDFF0000u);

      // A second series, if present, is drawn in green over the same x scale and from the same
      // start height as the first.
      if (hwp.Count == 2 && hwp[1].HalfwaveCount > 0)
      {
        uint color = 0xDD00FF00u;
        HalfwaveSerie serie1 = hwp[1];
        XPoints = new int[serie1.HalfwaveCount];
        YPoints = new int[serie1.HalfwaveCount];

        XPoints[0] = 0;
        YPoints[0] = startY;
        totalDurations = 0;

        for (int i = 1; i < serie1.HalfwaveCount; ++i)
        {
          var currentHalfwave = serie1.Halfwaves.HalfwaveItems[i - 1];

          // X - position
          XPoints[i] = (int)((totalDurations + currentHalfwave.Duration) / totalSeconds * dataRectInt.Width);
          totalDurations += currentHalfwave.Duration;

          // Y - position
          YPoints[i] = (int)(YPoints[i - 1] + (currentHalfwave.Amplitude * (currentHalfwave.Falling ? +1 : -1) / valuePerPixel) + 0.5);
        }

        Bresenham.Polyline(_map, dataRectInt.Width, dataRectInt.Height, XPoints, YPoints, color);
      }
    }
  }
}
