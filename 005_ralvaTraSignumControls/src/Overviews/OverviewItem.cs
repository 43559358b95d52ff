/*
 * Base for overview controls that draw against the current zoom window of a shared state object.
 * Setting State moves the zoom-change handler to the new state's zoom scale. After that, each new
 * zoom, becoming visible or a size change calls the subclass's _Draw. The stored zoom feeds the
 * helpers that map recording times and durations to pixels.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using static ralvaTra.Signum.ViewModels.ZoomProperties;
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Overviews
{
	public abstract class OverviewItem : Control
	{
        protected static ILog _slogger = LogManager.GetLogger(typeof (OverviewItem));
		protected ZoomPropertiesChangedEventArgs _currentZoom;

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State",
                                                                                              typeof(SignumStateManager),
                                                                                              typeof(OverviewItem));

        public SignumStateManager State
        {
            get { return (SignumStateManager)GetValue(StateProperty); }
            set { SetValue(StateProperty,value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
		    try
		    {
		        if (e.Property == StateProperty)
		        {
		            // Detaches from the previous state's zoom scale so that the replaced state no
		            // longer triggers redraws here.
		            if (e.OldValue is SignumStateManager && ((SignumStateManager) e.OldValue).ZoomScale != null)
		                ((SignumStateManager)e.OldValue).ZoomScale.ZoomPropertiesChanged -= _ZoomPropertiesChanged;
		            if (State != null)
		            {
		                // Removing before adding leaves exactly one subscription. SendUpdate is
		                // called after subscribing, so anything it raises reaches this control.
		                State.ZoomScale.ZoomPropertiesChanged -= _ZoomPropertiesChanged; // remove to be safe
		                State.ZoomScale.ZoomPropertiesChanged += _ZoomPropertiesChanged;
		                State.ZoomScale.SendUpdate();
		            }
		        }
	            if (e.Property == VisibilityProperty && (Visibility)e.NewValue == Visibility.Visible)
	            {
	                _Draw();
	            }
	            base.OnPropertyChanged(e);
	        }
	        catch (Exception ex)
	        {
	            State.Error = ex;
	        }

	        // Dropping the stored zoom when the DataContext is cleared means the next zoom event
	        // cannot match it and always redraws.
	        if (e.Property == DataContextProperty && (e.NewValue == null) && (e.OldValue) != null)
                _currentZoom = null;
		}


        protected Segments _Segments
        {
            get
            {
                if (State == null)
                    return null;
                return State.Segments;
            }
        }

		protected abstract void _Draw();

		protected virtual void _ZoomPropertiesChanged( object sender,
													   ZoomPropertiesChangedEventArgs e )
		{
		    try
		    {
		        // A zoom equal to the stored one is ignored, so repeated notifications do not
		        // rebuild the drawing.
		        if (_currentZoom != null && _currentZoom.ZoomEquals(e))
		            return;
		        _currentZoom = e;
		        _Draw();
		    }
		    catch (Exception ex)
		    {
		        _slogger.Error(ex);
		    }
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
		    try
		    {
		        if (sizeInfo != null && sizeInfo.NewSize != null)
		        {
		            var foo = sizeInfo.NewSize.Height;
		            base.OnRenderSizeChanged(sizeInfo);
		            // System is telling us that the Overview is visible
		            if (sizeInfo.NewSize.Height >= 1 && sizeInfo.NewSize.Height<=2)
		                return;
		            // DataOverview is visible
		            _Draw();
		        }
		    }
		    catch (Exception ex)
		    {
		        State.Error = ex;
		    }
		}

		#region Helpers

		protected virtual double _GetDataStartPixel( TimeSpan time )
		{
		    double left = 0;
			// Times at or before the window start map to pixel 0. Otherwise, with 200 s from 100 s
			// over 400 px, 150 s maps to 100 px. A zero zoom length would divide by zero here, so
			// the drawing code checks it first.
			if (time > _currentZoom.ZoomStartTime)
			{
                left = ((time - _currentZoom.ZoomStartTime).TotalSeconds / _currentZoom.ZoomDuration.TotalSeconds) *
                       PanelWidth;
			}

		    return left;
		}

        protected virtual double PanelWidth
        {
            get { return ActualWidth; }
        }
		/// <summary>
		/// Calculates the pixel length of the given duration
		/// </summary>
		/// <param name="visibleDuration"></param>
		/// <param name="minWidth"></param>
		/// <returns></returns>
		protected int _GetPixelLength( TimeSpan visibleDuration, int minWidth=2 )
		{
            // Uses ActualWidth, not PanelWidth. The result is rounded up and raised to the
            // minimum: 30 s of a 200 s window across 400 px is 60 px, while 0.5 s gives 1 px and
            // is raised to the default of 2.
            return (int)Math.Ceiling(Math.Max(minWidth,(visibleDuration.TotalSeconds / _currentZoom.ZoomDuration.TotalSeconds) * ActualWidth));
		}
		#endregion //Helpers
	}
}
