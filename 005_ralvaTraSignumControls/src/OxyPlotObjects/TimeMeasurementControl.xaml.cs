/*
 * Plots the samples of a TimeMeasurementInfo as a polyline with one clickable dot per sample on
 * the PART_Serie canvas. Plotting keeps a physical aspect ratio derived from sensitivity, timebase
 * and pixel sizes in millimetres. Setting TimeMeasurementInfo or resizing the control redraws it.
 * A redraw first fits the scale and publishes SecondsPerPixel, UVPerPixel and DisplayInfo, then
 * adds the dots, baseline and line, and fills Dpi if it is still empty. A left click on a dot
 * starts a measure line. Mouse movement updates its amplitude, duration and frequency labels from
 * the published scales. A second dot click fixes the line, and a right click removes an unfinished
 * one.
 */
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.OxyPlotObjects
{
    using Brushes = System.Windows.Media.Brushes;
  /// <summary>
  /// Interaction logic for TimeMeasurementControl.xaml
  /// </summary>
  public partial class TimeMeasurementControl : UserControl
  {
    public static readonly DependencyProperty TimeMeasurmentInfoProperty =
      DependencyProperty.Register( "TimeMeasurementInfo", typeof( TimeMeasurementInfo ),
      typeof( TimeMeasurementControl ) );

    public TimeMeasurementInfo TimeMeasurementInfo
    {
      get
      {
        return (TimeMeasurementInfo)GetValue( TimeMeasurmentInfoProperty );
      }
      set { SetValue( TimeMeasurmentInfoProperty, value ); }
    }

    /// <summary>
    /// Dpi is filled once by _SetDPI, and only while it is still null.
    /// </summary>
    public static readonly DependencyProperty DpiProperty =
      DependencyProperty.Register( "Dpi",
      typeof( Tuple<double, double> ), typeof( TimeMeasurementControl ) );

    public DisplayInfo DisplayInfo
    {
      get { return (DisplayInfo)GetValue( DisplayInfoProperty ); }
      set { SetValue( DisplayInfoProperty, value ); }
    }

    public static readonly DependencyProperty DisplayInfoProperty =
      DependencyProperty.Register( "DisplayInfo",
      typeof( DisplayInfo ), typeof( TimeMeasurementControl ) );

    public Tuple<double, double> Dpi
    {
      get { return (Tuple<double, double>)GetValue( DpiProperty ); }
      set { SetValue( DpiProperty, value ); }
    }
    #region construction


    public TimeMeasurementControl()
    {
      this.InitializeComponent();
    }

    #endregion construction

    #region event handler

    protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      // Only a non-null value triggers a redraw. Setting null leaves the last drawing on the
      // canvas.
      if ( e.Property == TimeMeasurmentInfoProperty && TimeMeasurementInfo != null )
      {
        _DrawSerie();
      }
      base.OnPropertyChanged( e );
    }

    protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
    {
      base.OnRenderSizeChanged( sizeInfo );
      if ( TimeMeasurementInfo == null )
        return;

      // A redraw is needed because the scale and vertical centring depend on the canvas's actual
      // size.
      if ( _TMI.DataSerie != null && _TMI.DataSerie.Count > 0 )
      {
        _DrawSerie();
      }
    }

    #endregion event handler

    #region properties

    public double SecondsPerPixel
    {
      get { return (double)GetValue( SecondsPerPixelProperty ); }
      set { SetValue( SecondsPerPixelProperty, value ); }
    }

    public double UVPerPixel
    {
      get { return (double)GetValue( UVPerPixelProperty ); }
      set { SetValue( UVPerPixelProperty, value ); }
    }

    #endregion properties

    #region privates


    public static readonly DependencyProperty SecondsPerPixelProperty =
      DependencyProperty.Register( "SecondsPerPixel",
      typeof( double ), typeof( TimeMeasurementControl ) );

    public static readonly DependencyProperty UVPerPixelProperty =
      DependencyProperty.Register( "UVPerPixel",
      typeof( double ), typeof( TimeMeasurementControl ) );

    private double _resolutionY;
    private double _resolutionX;
    private double _timeResolution;
    private TimeMeasurementInfo _TMI
    {
      get { return TimeMeasurementInfo; }
    }

    private void _DrawSerie()
    {
      double height = 0;
      double width = 0;

      double[] serie = _TMI.DataSerie.Samples;
      if ( serie.Count() == 0 )
        return; // nothing to plot!

      // Multiplying by the polarity can flip the signal. Samples from -5 to 20 with polarity -1
      // give maxY -20 and minY 5, so the three lines below swap them into 5 and -20, a range of
      // 25.
      double maxY = serie.Max() * (int)_TMI.Polarity;
      double minY = serie.Min() * (int)_TMI.Polarity;

      double max = maxY;
      maxY = Math.Max( maxY, minY );
      minY = Math.Min( max, minY );

      double rangeY = maxY - minY;
      // A flat signal has no range and would make _resolutionY infinite, so the canvas is simply
      // cleared.
      if ( rangeY == 0 )
      {
        PART_Serie.Children.Clear();
        return; // no amplitude range to scale
      }
      DisplayInfo gridInfo = new DisplayInfo();
      // Sets the plot area's height and width and publishes the scale properties used by the
      // measurement code below.
      _UpdateAspectRatio( ref height, ref width, rangeY, gridInfo );

      PART_Serie.Children.Clear();

      _resolutionY = height / rangeY;
      // Spacing is width divided by the sample count, so the last sample lands one step short of
      // the full width.
      _resolutionX = width / serie.Length;
      double Y;
      // Screen Y grows downward, so maxY maps to the top of the plot area and the plot is centred
      // vertically. With a plot 200 high in a canvas 300 high and a range of 25, maxY lands at 50
      // and minY at 250.
      Y = ( maxY - serie[0] * (int)_TMI.Polarity )
        * _resolutionY + ( PART_Serie.ActualHeight / 2 - height / 2 );
      double X = 0;


      PathFigure myPathFigure = new PathFigure();
      myPathFigure.StartPoint = new Point( X, Y );
      _timeResolution = _TMI.Duration.TotalSeconds / width;

      PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
      // Dots are added before the path, so the path draws over them. The path is not hit-testable,
      // so clicks still reach the dots.
      _AddEllipse( serie[0], X, Y, 0 );

      for ( int i = 1; i < serie.Length; i++ )
      {
        Y = ( maxY - serie[i] * (int)_TMI.Polarity )
          * _resolutionY + ( PART_Serie.ActualHeight / 2 - height / 2 );

        X = i * _resolutionX;
        _AddEllipse( serie[i], X, Y, i );

        LineSegment myLineSegment = new LineSegment();
        myLineSegment.Point = new Point( X, Y );
        pathSegmentCollection.Add( myLineSegment );
      }
      _AddBaseline( height, maxY, rangeY );

      myPathFigure.Segments = pathSegmentCollection;

      PathGeometry myPathGeometry = new PathGeometry();
      myPathGeometry.Figures = new PathFigureCollection(
          new PathFigure[] { myPathFigure } );
      Path myPath = new Path();
      myPath.StrokeThickness = 1.0;
      myPath.Stroke = Brushes.Black;
      myPath.Data = myPathGeometry;
      myPathGeometry.Freeze();
      myPath.IsHitTestVisible = false;

      PART_Serie.Children.Add( myPath );

      _SetDPI();
    }

    /// <summary>
    /// Draws a grey line across the full canvas width at amplitude zero. With maxY 5, a range of
    /// 25, a height of 200 and a canvas of 300, it sits at 40 + 50 = 90.
    /// </summary>
    private void _AddBaseline( double height, double maxY, double rangeY )
    {
      Line baseLine = new Line()
      {
        X1 = 0,
        Y1 = ( maxY / rangeY ) * height + PART_Serie.ActualHeight / 2 - height / 2,
        X2 = PART_Serie.ActualWidth,
        Stroke = Brushes.LightGray
      };
      baseLine.Y2 = baseLine.Y1;
      PART_Serie.Children.Add( baseLine );
    }

    /// <summary>
    /// Derives DPI from the device transform times 96, so a scale of 1.5 gives 144. It does nothing
    /// if Dpi is already set or the control is not hosted in an HwndSource.
    /// </summary>
    private void _SetDPI()
    {
      if ( Dpi == null )
      {
        var source = PresentationSource.FromVisual( this ) as System.Windows.Interop.HwndSource;
        if ( source == null )
          return;

        Matrix m = source.CompositionTarget.TransformToDevice;

        double dpiX = m.M11 * 96;
        double dpiY = m.M22 * 96;

        Dpi = new Tuple<double, double>( dpiX, dpiY );

      }
    }

    /// <summary>
    /// Adds an 8×8 dot centred on the point by offsetting it 4 pixels. Its tooltip shows the time
    /// and amplitude of the sample, with polarity applied.
    /// </summary>
    private void _AddEllipse( double sample, double x, double y
      , int sampleNo )
    {
      Ellipse ell = new Ellipse();
      var datapointStyle = Resources["DataPointStyle"] as Style;
      ell.Style = datapointStyle;
      ell.Width = 8;
      ell.Height = 8;
      PART_Serie.Children.Add( ell );
      Canvas.SetLeft( ell, x - 4 );
      Canvas.SetTop( ell, y - 4 );

      // The sample time is Start plus sampleNo divided by the sampling rate, so sample 50 at 250
      // Hz falls 0.2 s after Start.
      DateTime sampleTime = _TMI.Start.Add( ( sampleNo / (double)_TMI.DataSerie.SamplingRate ).FromSeconds() );

      ell.ToolTip = string.Format( "{3}: {0} {1}\n{4}: {2:F2} µV", sampleTime.ToShortDateString(),
        sampleTime.TimeOfDay.ToString( @"h\:mm\:ss\.ff" ), sample * (int)_TMI.Polarity, Strings.TimeString, Strings.AmplitudeString );
      ell.MouseLeftButtonDown += _DataPointMouseLeftButtonDown;
    }

    /// <summary>
    /// Works out the wanted height-to-width ratio from the display scales, then fits the largest
    /// area with that ratio inside the canvas. With a ratio of 0.5 in a 300 by 400 canvas, full
    /// height would need a width of 600, so the width is 400 and the height 200.
    /// </summary>
    private void _UpdateAspectRatio( ref double height, ref double width,
      double rangeY, DisplayInfo gridInfo )
    {
      double ampmmPerMM = _TMI.Sensitivity / 10 * _TMI.PixelHeightMM;
      double timemmPerMM = _TMI.PixelWidthMM / _TMI.Timebase.Value;
      double NormFakt = ampmmPerMM / timemmPerMM;
      double aspectRatio = rangeY / ( _TMI.Duration.TotalSeconds * NormFakt );

      if ( ( PART_Serie.ActualHeight / aspectRatio ) < PART_Serie.ActualWidth )
      {
        height = PART_Serie.ActualHeight;
        width = height / aspectRatio;
      }
      else
      {
        width = PART_Serie.ActualWidth;
        height = width * aspectRatio;
      }

      // These scales turn pixel distances back into seconds and microvolts for the measure labels
      // and the tooltip.
      SecondsPerPixel = _TMI.Duration.TotalSeconds / width;
      UVPerPixel = rangeY / height;

      gridInfo.DisplayWidthPixels = (int)width;
      gridInfo.DisplayHeightPixels = (int)height;
      gridInfo.Timebase = _TMI.Timebase;
      gridInfo.SetDuration( _TMI.Duration );
      gridInfo.PixelWidthMM = _TMI.PixelWidthMM;
      gridInfo.PixelHeightMM = _TMI.PixelHeightMM;
      // A new DisplayInfo with pixel sizes cut to whole numbers replaces the bound one on every
      // draw.
      DisplayInfo = gridInfo;
    }

    #endregion privates

    #region measurement

    protected override void OnMouseRightButtonDown( MouseButtonEventArgs e )
    {
      // Only an unfinished measurement is removed. Finished lines have already released
      // _currentLine and stay on the canvas.
      if ( _currentLine != null )
      {
        _selectedEllipse = null;
        PART_Serie.Children.Remove( _currentLine );
        PART_Serie.Children.Remove( _currentMeasureLine );
        _currentLine = null;
        _currentMeasureLine = null;
      }
      base.OnMouseRightButtonDown( e );
    }

    private MeasureLine _currentMeasureLine;
    private Line _currentLine;
    private Ellipse _selectedEllipse;


    /// <summary>
    /// The first click creates a labelled red MeasureLine and a styled Line, both starting and
    /// ending at the dot's centre, and stores that centre in the dot's Tag. The second click ends
    /// both lines at the clicked dot's centre.
    /// </summary>
    private void _DataPointMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      Ellipse ell = sender as Ellipse;
      double x = Canvas.GetLeft( ell ) + ell.Width / 2;
      double y = Canvas.GetTop( ell ) + ell.Height / 2;

      if ( _currentMeasureLine == null )
      {
        _currentMeasureLine = new MeasureLine();
        _currentMeasureLine.HeightString = "";
        _currentMeasureLine.DurationString = "";


        _currentLine = new Line();
        _currentLine.Style = Resources["DrawingLineStyle"] as Style;

        // The moving line must not catch clicks, or the click meant for the end dot would land on
        // the line.
        _currentMeasureLine.IsHitTestVisible = false;
        _currentMeasureLine.Stroke = Brushes.OrangeRed;
        _currentMeasureLine.X1 = x;
        _currentMeasureLine.Y1 = y;
        _currentMeasureLine.X2 = x;
        _currentMeasureLine.Y2 = y;

        _currentLine.X1 = _currentMeasureLine.X1;
        _currentLine.Y1 = _currentMeasureLine.Y1;
        _currentLine.X2 = _currentMeasureLine.X2;
        _currentLine.Y2 = _currentMeasureLine.Y2;

        _selectedEllipse = ell;
        _selectedEllipse.Tag = new Point( x, y );

        PART_Serie.Children.Add( _currentMeasureLine );
        PART_Serie.Children.Add( _currentLine );
      }
      else
      {
        _selectedEllipse = null;

        _currentMeasureLine.X2 = x;
        _currentMeasureLine.Y2 = y;

        _currentLine.X2 = x;
        _currentLine.Y2 = y;
        _currentMeasureLine = null;

        // The finished line turns grey and becomes hit-testable. Only the plain Line stays
        // referenced by the canvas.
        _currentLine.Stroke = Brushes.Gray;
        _currentLine.IsHitTestVisible = true;

        _currentLine = null;
      }

    }

    /// <summary>
    /// While a measurement is open, both lines follow the mouse. The amplitude is the vertical
    /// distance times UVPerPixel and the duration is the horizontal distance times SecondsPerPixel.
    /// For example, 50 px at 0.004 s per pixel is 0.2 s, shown as 200 ms with 5.00 Hz.
    /// </summary>
    private void PART_Serie_PreviewMouseMove( object sender, MouseEventArgs e )
    {
      if ( _currentMeasureLine != null )
      {
        Point pos = e.GetPosition( PART_Serie );
        _currentMeasureLine.X2 = pos.X;
        _currentMeasureLine.Y2 = pos.Y;

        _currentLine.X2 = pos.X;
        _currentLine.Y2 = pos.Y;


        _currentMeasureLine.HeightString = string.Format( "{1}: {0:F2} µV",
          Math.Abs( _currentMeasureLine.Y1 - pos.Y ) * UVPerPixel, Strings.AmplitudeString );


        TimeSpan duration = TimeSpan.FromSeconds(
          Math.Abs( _currentMeasureLine.X1 - pos.X ) * SecondsPerPixel );
        string drstr;
        // Durations under one second show only their milliseconds field. Longer ones use hours,
        // minutes, seconds and hundredths.
        if ( duration.TotalSeconds < 1 )
        {
            _currentMeasureLine.DurationString = drstr = string.Format( "{1}: {0} ms", 
            duration.ToString( @"fff" ), Strings.DurationString );
        }
        else
        {
            _currentMeasureLine.DurationString = drstr = string.Format( "{1}: {0} s", 
            duration.ToString( @"h\:mm\:ss\.ff" ), Strings.DurationString );
        }
        // The frequency is the inverse of the duration, shown as 0 when the duration is zero.
        drstr += string.Format( " ({0:f2} {1})", duration.TotalSeconds == 0 ? 0 : 1 / duration.TotalSeconds  , Strings.HzString );
        _currentMeasureLine.DurationString = drstr;
        e.Handled = false;
      }
      base.OnMouseMove( e );
    }
    /// <summary>
    /// Shows the duration and amplitude from the stored start point to the mouse in one tooltip.
    /// The tooltip is created once with the longest possible show time and placed 30 pixels up and
    /// to the left of the mouse in screen coordinates.
    /// </summary>
    private void _ShowToolTip( Point mousePoint )
    {
      if ( _selectedEllipse == null )
        return;

      var tooltip = this.ToolTip as ToolTip;
      if ( tooltip == null )
      {
        tooltip = new ToolTip();
        this.ToolTip = tooltip;
        ToolTipService.SetShowDuration( this, Int32.MaxValue );
        ToolTipService.SetPlacementTarget( this, this );
        ToolTipService.SetPlacement( this, PlacementMode.AbsolutePoint );
      }

      var pos = (Point)_selectedEllipse.Tag;

      tooltip.Content = string.Format( "{2}: {0} s\n{3}: {1:F2} µV",
        TimeSpan.FromSeconds( Math.Abs( pos.X - mousePoint.X ) *
        SecondsPerPixel ).ToString( @"h\:mm\:ss\.ff" )
        , Math.Abs( pos.Y - mousePoint.Y ) * UVPerPixel, Strings.DurationString, Strings.AmplitudeString );

      tooltip.PlacementTarget = this;
      tooltip.Placement = PlacementMode.AbsolutePoint;
      tooltip.IsOpen = true;

      mousePoint = this.PointToScreen( mousePoint );

      tooltip.HorizontalOffset = mousePoint.X - 30;
      tooltip.VerticalOffset = mousePoint.Y - 30;
    }

    #endregion measurement

  }
}
