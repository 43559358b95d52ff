/*
 * Draws a thin bar on the overview canvas for each patient-video-coverage range in the exam,
 * clipped to the current zoom window. Once State is set, the control listens to State.Events. A
 * collection change redraws at once. A property change on a coverage-type marker queues a redraw
 * on the application dispatcher. Each redraw clears the template canvas and gets fresh ranges from
 * a PatientVideoCoverageCalculator. It then turns each range start into recorded seconds and
 * places a 4-pixel-high rectangle at that time's pixel, as wide as the clipped duration. Errors
 * while drawing are logged and not rethrown.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ralvaTra.Signum.Controls.Overviews
{
  public class PVCEvents : OverviewItem
  {
    static PVCEvents()
    {
      // Points the control at its theme style, whose template must supply the PART_PVCEvents
      // canvas.
      DefaultStyleKeyProperty.OverrideMetadata( typeof( PVCEvents ),
          new FrameworkPropertyMetadata( typeof( PVCEvents ) ) );

    }


    private Canvas _canvas;

    private List<DateTimeRange> _PVCRanges = new List<DateTimeRange>();
    private SolidColorBrush _PVCOverViewColor = new SolidColorBrush( Color.FromRgb( 22, 189, 1 ));

    #region Methods

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // If the template has no such canvas, this stays null and every draw returns at once.
      _canvas = GetTemplateChild( "PART_PVCEvents" ) as Canvas;
    }

    #endregion Methods

    protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      base.OnPropertyChanged( e );
      if ( e.Property == StateProperty && State != null )
      {
        // Removing before adding keeps the handlers from being attached twice to the same Events
        // object.
        State.Events.CollectionChanged -= _EventMarkersCollectionChanged;
        State.Events.CollectionChanged += _EventMarkersCollectionChanged;
        State.Events.PropertyChanged -= _EventMarkersPropertyChanged;
        State.Events.PropertyChanged += _EventMarkersPropertyChanged;
      }
    }

    #region Private Methods

    private void _EventMarkersCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      _DrawPVCEvents();
    }

    private void _EventMarkersPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      var marker = sender as EventMarker;
      if ( marker == null )
        return;

      if ( !EventTypes.IsPatientVideoCoverageEvent( marker.EventTypeId ) )
        return;
      
      // Queues the redraw on the application dispatcher, so it runs after this handler returns and
      // not on the thread that raised the change.
      Application.Current.Dispatcher.BeginInvoke( (System.Action)( () =>
      {
        _DrawPVCEvents();
      } ) );
    }
    #endregion Private Methods

    #region OverviewItem Members

    protected override void _Draw()
    {
      _DrawPVCEvents();
    }

    protected virtual void _DrawPVCEvents()
    {
      try
      {
        if ( _canvas == null )
        {
          return;
        }
        // The canvas is cleared before the checks below, so missing segments or zoom leave it
        // empty rather than showing old bars.
        _canvas.Children.Clear();

        if ( _Segments == null || _currentZoom == null )
        {
          return;
        }

        Segments segments = _Segments;
        var examDuration = segments.ExamDuration;
        if ( _currentZoom.ZoomDuration <= System.TimeSpan.Zero )
          return;

        _canvas.Height = 8;

        var pvcCalculator = new PatientVideoCoverageCalculator();
        // Ranges are recomputed from the current events and segments on every draw.
        _PVCRanges = pvcCalculator.GetPVCRangesInExam( State.Events, State.Segments );

        foreach ( var range in _PVCRanges )
        {
          var segmentTime = segments.DateTime2RecordedSeconds( range.Start );
          // Skips a range that ends before the zoom window starts or starts after it ends. With a
          // zoom of 100–160 s, a range of 30–90 s is dropped.
          if ( segmentTime + range.Duration < _currentZoom.ZoomStartTime )
            continue;

          if ( segmentTime > _currentZoom.ZoomStartTime + _currentZoom.ZoomDuration )
            continue;

          var displayDuration = range.Duration;

          #region // determine display range



          // Clips the left edge. With a zoom of 100–160 s, a 40 s range starting at 90 s loses 10
          // s and keeps 30 s.
          if ( segmentTime < _currentZoom.ZoomStartTime )
          {
            var diff = _currentZoom.ZoomStartTime - segmentTime;
            displayDuration = displayDuration.Subtract( diff );
          }

          // Clips the right edge. A range from 150 to 170 s loses 10 s beyond 160, leaving 10 s.
          var segmentEnd = segments.DateTime2RecordedSeconds( range.End );
          if ( segmentEnd > _currentZoom.ZoomStartTime + _currentZoom.ZoomDuration )
          {
            var diff = segmentEnd - ( _currentZoom.ZoomStartTime + _currentZoom.ZoomDuration );
            displayDuration = displayDuration.Subtract( diff );
          }
          #endregion // determine display range

          var displaywidth = _GetPixelLength( displayDuration, 2 );

          int pixelX = (int)_GetDataStartPixel( segmentTime );

          // Ranges of zero or negative length get no rectangle, even though their width and
          // position were already computed.
          if ( range.Duration <= System.TimeSpan.Zero )
            continue;

          Rectangle rect = new Rectangle();
          rect.Height = 4;
          rect.Width = displaywidth;
          rect.Stroke = _PVCOverViewColor;
          rect.Fill = _PVCOverViewColor;

          var description = "Patient on Camera";

          rect.ToolTip = $"{description} Duration: {range.Duration}";
          _canvas.Children.Add( rect );
          Canvas.SetTop( rect, 0 );
          Canvas.SetLeft( rect, pixelX );
        }
      }
      catch ( System.Exception e )
      {
        // Any failure is logged. Rectangles added before it stay on the canvas.
        _slogger.Error( e );
      }
    }
    #endregion // OverviewItem Members
  }
}
