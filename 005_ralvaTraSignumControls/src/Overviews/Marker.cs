/*
 * Shows the pager's current page as a rectangle inside the zoomed overview, and turns pointer
 * positions on the overview back into recording time. The rectangle is redrawn on the base class's
 * zoom, size and visibility triggers, and on every PageRendered from the pager, which the control
 * subscribes to when State is set. Its width is the page length as a share of the zoom length, and
 * its left edge is the page start placed by the base pixel helper. PreviewMarker moves it during a
 * drag, and GetPosition converts the same center coordinate into a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;

namespace ralvaTra.Signum.Controls.Overviews
{
	[TemplatePart(Name = "PART_Marker", Type = typeof(Rectangle))]
	public class Marker : OverviewItem
	{
		#region Fields
		private static readonly ILog _logger = LogManager.GetLogger(typeof (Marker));
        private const string ElementMarker = "PART_Marker";
        #endregion //Fields

        private Rectangle _marker;

		#region Methods

        public static readonly DependencyProperty MarkerColorProperty = 
                DependencyProperty.Register("MarkerColor", 
                                            typeof(Color), 
                                            typeof(Marker));
        public Color MarkerColor
        {
            get { return (Color)GetValue(MarkerColorProperty); }
            set { SetValue(MarkerColorProperty,value); }
        }

        static Marker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Marker),
                                                     new FrameworkPropertyMetadata(typeof(Marker)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no PART_Marker, _DrawMarker returns early. PreviewMarker and
            // GetPosition also need this part to be set.
            _marker = GetTemplateChild(ElementMarker) as Rectangle;
        }

        protected override void _Draw()
        {
            if (_Segments == null || _Segments.Count == 0)
                return;
            try
            {
                _DrawMarker();

                if (_Segments != null && _currentZoom != null)
                {
                    ToolTip = $"{State.PagerManager.PageStart}";
                }
			}
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == StateProperty && State != null)
            {
                State.PagerManager.PageRendered += _PageRendered;
            }
        }

        void _PageRendered(object sender, PagerEventArgs e)
        {
            _Draw();
        }

		/// <summary>
		/// 	displays a marker at the given position. 
		/// </summary>
		/// <param name="centerPosition">in pixels</param>
		public void PreviewMarker( double centerPosition )
		{
            _logger.Debug("PreviewMarker: "+centerPosition.ToString());
			// A negative position puts the marker back on the current page. Any other value moves
			// the marker without changing its width.
			if (centerPosition < 0)
			{
				try
				{
					_DrawMarker();
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
			}
			else
			{
                Canvas.SetLeft(_marker, _GetLeftPosition(centerPosition));
			}
		}

        private double _GetLeftPosition(double centerPosition)
        {
            // Centers the marker on the pixel but never goes left of 0. A 20 px marker centered at
            // 110 starts at 100, and one centered at 5 starts at 0.
            return Math.Max(0, centerPosition - (_marker.ActualWidth / 2));
        }

		/// <summary>
		/// 	given the center position of the marker, 
		/// 	find the time span position
		/// </summary>
		/// <param name="centerPosition"></param>
		/// <returns></returns>
		public TimeSpan GetPosition( double centerPosition )
		{
			var position = _GetLeftPosition(centerPosition);
			if (_currentZoom.ZoomDuration.TotalSeconds == 0)
				return TimeSpan.Zero;
			// Example: with 400 px showing 200 s from 100 s and a 20 px marker, a center of 110
			// gives left 100, which is 50 s, so the result is 150 s.
			var seconds = position/ActualWidth*_currentZoom.ZoomDuration.TotalSeconds;
			return _currentZoom.ZoomStartTime + TimeSpan.FromSeconds(seconds);
		}

        void _DrawMarker()
        {
            if (_currentZoom == null)
                return;
            var zoomLength = _currentZoom.ZoomDuration;

            if (_marker == null)
                return;

            if (_currentZoom.ZoomDuration.TotalSeconds == 0)
            {
                // An empty zoom window hides the marker by giving it no width, before the division
                // below can run.
                _marker.Width = 0;
                Canvas.SetLeft(_marker, 0);
                return;
            }
            const double MINWIDTH = 1;
			// Page length over zoom length, times the width, with a minimum of 1 px. A 10 s page
			// in a 200 s window across 400 px is 20 px wide.
			var width = Math.Max(MINWIDTH, State.PagerManager.PageDuration.TotalSeconds / _currentZoom.ZoomDuration.TotalSeconds * ActualWidth);
            var time = State.Segments.DateTime2RecordedSeconds(State.PagerManager.PageStart);
            var left = _GetDataStartPixel(time);

            _marker.Width = width;
            _marker.Height = ActualHeight;
            Canvas.SetLeft(_marker, left);
            Canvas.SetTop(_marker,0);
        }

		#endregion //Methods
	}
}
