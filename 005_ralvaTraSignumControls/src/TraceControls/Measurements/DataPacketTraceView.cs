using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using System.Windows;
using log4net;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
  /// <summary>
  /// Represents an absolute TraceView which is draws 
  /// the absolute sample values with respect to
  /// a given trace calibration.
  /// </summary>
  /// <see cref="TraceView" />
  public class DataPacketTraceView : TraceView
  {
  /// <summary>
  /// Gets or sets the montage trace.
  /// </summary>
  /// <value>
  /// The montage trace.
  /// </value>
    public MontageTrace MontageTrace
    {
      get { return (MontageTrace)GetValue(MontageTraceProperty); }
      set { SetValue(MontageTraceProperty, value); }
    }

    /// <summary>
    /// Identifies the MontageTrace dependency property
    /// </summary>
    public static readonly DependencyProperty MontageTraceProperty =
      DependencyProperty.Register("MontageTrace", typeof(MontageTrace), typeof(DataPacketTraceView));

    private static ILog _logger = LogManager.GetLogger(typeof(DataPacketTraceView));

    /// <summary>
    /// Initializes the <see cref="DataPacketTraceView" /> class.
    /// </summary>
    static DataPacketTraceView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(DataPacketTraceView),
                new FrameworkPropertyMetadata(typeof(DataPacketTraceView)));
    }

    /// <summary>
    /// Called when the change of a property occurs.
    /// </summary>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      // A change of the view size redraws the packets at the new size. Drawing errors are logged
      // and swallowed so a failed redraw cannot break the property change.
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

      // The base handler runs after the redraw for every property, including the size property.
      base.OnPropertyChanged(e);
    }
  }
}
