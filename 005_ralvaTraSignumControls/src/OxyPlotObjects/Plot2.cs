/*
 * Extends the OxyPlot WPF plot with two modes that exclude each other, zooming and measuring.
 * While zooming is on, the next mouse press is passed to the base as a middle-button press with
 * control held, and the mode is turned off after that press. While measuring is on, mouse-down
 * events are marked handled before the base handler still runs.
 */
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.OxyPlotObjects
{
  public class Plot2 : OxyPlot.Wpf.Plot
  {
    public bool IsZooming
    {
      get { return (bool)GetValue( IsZoomingProperty ); }
      set { SetValue( IsZoomingProperty, value ); }
    }

    public bool IsMeasuring
    {
      get { return (bool)GetValue( IsMeasuringProperty ); }
      set { SetValue( IsMeasuringProperty, value ); }
    }

    public static readonly DependencyProperty IsZoomingProperty =
      DependencyProperty.Register( "IsZooming", typeof( bool ), typeof( Plot2 ) );

    public static readonly DependencyProperty IsMeasuringProperty =
      DependencyProperty.Register( "IsMeasuring", typeof( bool ), typeof( Plot2 ) );

    protected override void _PreMouseDownAction( ref bool control, ref OxyMouseButton button )
    {
      if (IsZooming)
      {
        // Both ref arguments are rewritten before the base call, so the base sees the changed
        // button and modifier.
        control = true;
        button = OxyMouseButton.Middle;
      }
      base._PreMouseDownAction( ref control, ref button );
    }

    protected override void OnMouseDown( MouseButtonEventArgs e )
    {
      if (IsMeasuring)
      {
        // Handled is set first, so anything that checks it afterwards sees the event as already
        // taken.
        e.Handled = true;
      }
      base.OnMouseDown( e );
    }

    protected override void _PostMouseDownAction()
    {
      // Zooming lasts for one press. Clearing it leaves measuring as it is.
      IsZooming = false;
      base._PostMouseDownAction();
    }

    /// <summary>
    /// Turning either mode on clears the other. Clearing a mode clears nothing, so this stops
    /// after one step.
    /// </summary>
    protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      if ( e.Property == IsZoomingProperty && (bool)e.NewValue )
      {
        IsMeasuring = false;
      }
      else if ( e.Property == IsMeasuringProperty && (bool)e.NewValue )
      {
        IsZooming = false;
      }
      base.OnPropertyChanged( e );
    }
  }
}
