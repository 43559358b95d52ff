/*
 * Hosts a WPFVideoPlayer inside PART_Container and lets the user zoom into a region by dragging a
 * rectangle with the left mouse button. When the player loads, its IVideoPlayer is copied into
 * Player and handed to the VideoPlayViewModel DataContext. The mouse handlers share three fields:
 * left-down starts a drag, move resizes PART_SelectionBox at the container's aspect ratio, and
 * left-up scales and offsets the player so the selected area fills the container. A right-click
 * cancels the drag and resets the zoom. ZoomFactor accumulates across zooms, and AbsoluteZoom and
 * ZoomTooltip are recomputed at dispatcher idle, after layout has updated ActualWidth.
 */
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Video;
using System;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Video
{
    public partial class WPFVideoContainer : UserControl
    {
        public static readonly DependencyProperty PlayerProperty =
            DependencyProperty.Register("Player", typeof(IVideoPlayer), typeof(WPFVideoContainer));

        public IVideoPlayer Player
        {
            get { return (IVideoPlayer)GetValue(PlayerProperty); }
            set { SetValue(PlayerProperty, value); }
        }

        public static readonly DependencyProperty VideoPlayDataContextProperty =
            DependencyProperty.Register("VideoPlayDataContext", typeof(VideoPlayViewModel), typeof(WPFVideoContainer));

        public VideoPlayViewModel VideoPlayDataContext
        {
            get { return (VideoPlayViewModel)GetValue(VideoPlayDataContextProperty); }
            set { SetValue(VideoPlayDataContextProperty, value); }
        }

        /// <summary>
        /// True only between a left press and its release or cancel; the move handler ignores the
        /// mouse at all other times.
        /// </summary>
        private bool _definingZoomRectangle;
        /// <summary>
        /// The drag anchor, in PART_SelectionBoxContainer coordinates, which are also the
        /// coordinates of the box's Canvas position.
        /// </summary>
        private Point _mouseDownPosition;
        /// <summary>
        /// The container's width divided by its height, captured at the press. The box is held to
        /// this ratio so that one scale factor fits it to the container in both dimensions.
        /// </summary>
        private double _aspectRatio;
        
        public WPFVideoContainer()
        {
            InitializeComponent();
            // This handler is added after InitializeComponent, so it runs after the player's own
            // Loaded handler, which creates the player's IVideoPlayer when none was bound.
            PART_WpfVideoPlayer.Loaded += PART_WpfVideoPlayer_Loaded;
            System.IO.Stream cursorStream = Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Patient.CommonUI;component/CustomImages/ZoomCursor.cur")).Stream;
            PART_Container.Cursor = new Cursor(cursorStream);
            // Resizing changes the player's rendered width, so AbsoluteZoom has to be recomputed.
            SizeChanged += new SizeChangedEventHandler(_SizeChanged);
        }

        private void _SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _CalculateAbsoluteZoomFactor();
        }

        private void PART_WpfVideoPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must be a VideoPlayViewModel; otherwise the as-cast yields null and
            // the assignment throws.
            Player = PART_WpfVideoPlayer.Player;
            (this.DataContext as VideoPlayViewModel).VideoPlayer = Player;
        }

        /// <summary>
        /// Forwards the position to the player, which applies it in its Loaded handler.
        /// </summary>
        public void DoVideoPositionHack(TimeSpan position)
        {
            if (PART_WpfVideoPlayer != null)
            {
                PART_WpfVideoPlayer.DoVideoPositionHack(position);
            }
        }

        /// <summary>
        /// The cumulative zoom relative to the container size; 1.0 means no zoom, and each
        /// completed drag multiplies it.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(WPFVideoContainer), new UIPropertyMetadata(1.0));
        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }
        /// <summary>
        /// The rendered video width divided by the video's natural width. For example, 1280
        /// rendered pixels for a 640-pixel-wide video gives 2.
        /// </summary>
        public static readonly DependencyProperty AbsoluteZoomProperty = DependencyProperty.Register("AbsoluteZoom", typeof(double), typeof(WPFVideoContainer), new UIPropertyMetadata(1.0));
        public double AbsoluteZoom
        {
            get { return (double)GetValue(AbsoluteZoomProperty); }
            set { SetValue(AbsoluteZoomProperty, value); }
        }
        public static readonly DependencyProperty ZoomTooltipProperty = DependencyProperty.Register("ZoomTooltip", typeof(string), typeof(WPFVideoContainer), new UIPropertyMetadata(string.Empty));
        public string ZoomTooltip
        {
            get { return (string)GetValue(ZoomTooltipProperty); }
            set { SetValue(ZoomTooltipProperty, value); }
        }

        private void _ZoomLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a drag with a zero-size box at the press point.
            _definingZoomRectangle = true;
            _mouseDownPosition = e.GetPosition(PART_SelectionBoxContainer);
            // Capturing the mouse keeps move and up events coming to the container even when the
            // pointer leaves it.
            PART_Container.CaptureMouse();
            Canvas.SetLeft(PART_SelectionBox, _mouseDownPosition.X);
            Canvas.SetTop(PART_SelectionBox, _mouseDownPosition.Y);
            PART_SelectionBox.Width = 0;
            PART_SelectionBox.Height = 0;
            PART_SelectionBox.Visibility = Visibility.Visible;
            // For example, an 800×450 container gives about 1.778.
            _aspectRatio = PART_Container.ActualWidth / PART_Container.ActualHeight;
        }

        private void _ZoomMouseMove(object sender, MouseEventArgs e)
        {
            if (!_definingZoomRectangle)
                return;

            // The end point is read in the same coordinates as the anchor, so the differences
            // below are the box size.
            Point endPoint = e.GetPosition(PART_SelectionBoxContainer);

            //If the mouse is moved outside of the canvas, move the end point to the canvas edge
            if (endPoint.X < 0)
                endPoint.X = 0;
            else if (endPoint.X > PART_SelectionBoxContainer.ActualWidth)
                endPoint.X = PART_SelectionBoxContainer.ActualWidth;
            if (endPoint.Y < 0)
                endPoint.Y = 0;
            else if (endPoint.Y > PART_SelectionBoxContainer.ActualHeight)
                endPoint.Y = PART_SelectionBoxContainer.ActualHeight;

            //Calculate selection box size without regarding canvas bounds
            double newWidth = Math.Abs(_mouseDownPosition.X - endPoint.X);
            // If the height is 0, then newWidth/newHeight is infinity, which makes the first
            // branch derive the height. At 0/0 the result is NaN, both tests fail, and the box
            // stays 0×0.
            double newHeight = Math.Abs(_mouseDownPosition.Y - endPoint.Y);

            //Adjust selection box size to forced aspect ratio
            if (newWidth / newHeight - _aspectRatio > 0.001)
            {
                // The box is wider than the ratio, so its height follows from its width; for
                // example, with ratio 2, a 200×50 drag becomes 200×100.
                newHeight = newWidth / _aspectRatio;
            }
            else if (newWidth / newHeight - _aspectRatio < 0.001)
            {
                // Otherwise the width follows from the height, including when the ratio is already
                // nearly equal; for example, with ratio 2, a 100×100 drag becomes 200×100.
                newWidth = newHeight * _aspectRatio;
            }

            //To determine selection box position we compare the mouse down point and 
            //the current mouse position. If we have moved the mouse left of the mouse down
            //point, we position the box from left to so that the right side is on the mouse down position.
            //Same goes for the vertical positioning.
            double newLeft;
            if (_mouseDownPosition.X < endPoint.X)
            {
                newLeft = _mouseDownPosition.X;
            }
            else
            {
                // A box that extends left of the anchor is clamped so its left edge stays at or
                // right of 0.
                newLeft = Math.Max(_mouseDownPosition.X - newWidth, 0);
            }

            double newTop;
            if (_mouseDownPosition.Y < endPoint.Y)
            {
                newTop = _mouseDownPosition.Y;
            }
            else
            {
                // A box that extends above the anchor is clamped so its top edge stays at or below
                // 0.
                newTop = Math.Max(_mouseDownPosition.Y - newHeight, 0);
            }

            //Check that we have not moved selection box outside of the canvas bounds
            double newCheckWidth = Math.Min(newWidth, PART_SelectionBoxContainer.ActualWidth - newLeft);
            double newCheckHeight = Math.Min(newHeight, PART_SelectionBoxContainer.ActualHeight - newTop);

            //If the selection box is too big, maintain the aspect ratio while decreasing the size
            if (newCheckWidth < newWidth || newCheckHeight < newHeight)
            {
                // For example, a canvas 400 wide and 300 high, ratio 2, with newLeft 300 and a
                // 200×100 box gives check width 100, an overflow of 100 against 0, so the box
                // shrinks to 100×50.
                if (Math.Abs(newCheckWidth - newWidth) > Math.Abs(newCheckHeight - newHeight) * _aspectRatio)
                {
                    //Width is the bigger dimension
                    newWidth = newCheckWidth;
                    newHeight = newWidth / _aspectRatio;
                }
                else
                {
                    //Height is the bigger dimension
                    newHeight = newCheckHeight;
                    newWidth = newHeight * _aspectRatio;
                }
            }
            // Positions and sizes are written together so the box never shows unclamped values.
            Canvas.SetLeft(PART_SelectionBox, newLeft);
            Canvas.SetTop(PART_SelectionBox, newTop);
            PART_SelectionBox.Width = newWidth;
            PART_SelectionBox.Height = newHeight;
        }

        private void _ZoomLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A box narrower than 10 pixels is treated as a plain click: the drag is cancelled and
            // nothing is zoomed.
            if (PART_SelectionBox.ActualWidth < 10)
            {
                _CancelZoom();
                return;
            }

            _definingZoomRectangle = false;
            PART_Container.ReleaseMouseCapture();
            // The scale maps the box width onto the container width; for example, a container 800
            // wide with a box 200 wide gives 4. The margin below shifts the player so that the
            // box's top-left corner lands at the container's origin: a box left of 100 with margin
            // 0 gives a left margin of -400. Math.Min caps the margin at 0 so the video is never
            // pushed right or down.
            double scaleFactor = PART_Container.ActualWidth / PART_SelectionBox.ActualWidth;
            PART_Container.Height = PART_Container.ActualHeight; //Fix the height of the canvas to current height while scaling happens

            //Setting margin before zoom fixes a bug that happens when zooming a zoomed image.
            //The video sticks to the left edge horizontally.
            PART_WpfVideoPlayer.Margin = new Thickness(
                Math.Min(0, (PART_WpfVideoPlayer.Margin.Left - Canvas.GetLeft(PART_SelectionBox)) * scaleFactor),
                Math.Min(0, (PART_WpfVideoPlayer.Margin.Top - Canvas.GetTop(PART_SelectionBox)) * scaleFactor),
                0, 0);
            //Catch the selection box manipulation buried in WPF binding chains on the next GUI update cycle
            //otherwise the manipulations get overwritten before we have a chance to see them.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Runs after layout. If the selection container is smaller than both the container
                // and the player in either dimension, it is grown to the smaller of the two, so
                // later drags can cover the visible video.
                if (PART_SelectionBoxContainer.ActualWidth < Math.Min(PART_Container.ActualWidth, PART_WpfVideoPlayer.ActualWidth) ||
                    PART_SelectionBoxContainer.ActualHeight < Math.Min(PART_Container.ActualHeight, PART_WpfVideoPlayer.ActualHeight))
                {
                    SetSelectionContainerSize(PART_Container.ActualWidth, PART_Container.ActualHeight);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            // Zooms compound; for example, zooming by 4 and then by 2 gives a ZoomFactor of 8.
            ZoomFactor *= scaleFactor;
            _CalculateAbsoluteZoomFactor();

            // The player is sized from the container size times the cumulative factor, so with an
            // 800×450 container and a factor of 4 it becomes 3200×1800.
            PART_WpfVideoPlayer.Width = PART_Container.ActualWidth * ZoomFactor;
            PART_WpfVideoPlayer.Height = PART_Container.ActualHeight * ZoomFactor;

            // The drag state was already cleared above, so hiding the box ends the zoom operation.
            PART_SelectionBox.Visibility = Visibility.Collapsed;
        }

        private void _ZoomRightMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any drag in progress is always dropped first.
            _CancelZoom();
            // The zoom is reset only when the left button is not also held. The selection
            // container is then matched to the player at idle, once the reset layout has produced
            // new actual sizes.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _ResetZoom();
                Dispatcher.BeginInvoke((Action)(MatchSelectionContainerWithVideoSize), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Width and Height set to NaN return the player to automatic sizing with uniform stretch.
        /// The container height, which was fixed while zooming, is released, and ZoomFactor goes
        /// back to 1.
        /// </summary>
        private void _ResetZoom()
        {
            PART_WpfVideoPlayer.Margin = new Thickness(0);
            PART_WpfVideoPlayer.Width = Double.NaN;
            PART_WpfVideoPlayer.Height = Double.NaN;
            PART_WpfVideoPlayer.Stretch = Stretch.Uniform;
            PART_Container.Height = Double.NaN;
            ZoomFactor = 1.0;
            _CalculateAbsoluteZoomFactor();
        }

        /// <summary>
        /// The work is deferred to ApplicationIdle so that ActualWidth reflects the latest layout.
        /// Before the media has opened, NaturalVideoWidth can be 0, and the double division then
        /// gives infinity or NaN rather than throwing.
        /// </summary>
        private void _CalculateAbsoluteZoomFactor()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                AbsoluteZoom = PART_WpfVideoPlayer.ActualWidth / PART_WpfVideoPlayer.NaturalVideoWidth;
                ZoomTooltip = string.Format("Absolute zoom: x{0:N2}\nVideo dimensions: {1} x {2}", AbsoluteZoom, PART_WpfVideoPlayer.NaturalVideoWidth, PART_WpfVideoPlayer.NaturalVideoHeight);
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Puts the drag state and the box back to their idle values without touching the zoom.
        /// </summary>
        private void _CancelZoom()
        {
            _definingZoomRectangle = false;
            PART_Container.ReleaseMouseCapture();
            PART_SelectionBox.Visibility = Visibility.Collapsed;
            PART_SelectionBox.Height = 0;
            PART_SelectionBox.Width = 0;
        }

        /// <summary>
        /// Used from other code in the assembly. It resets like a right-click but does not re-sync
        /// the selection container size.
        /// </summary>
        internal void ResetZoom()
        {
            _CancelZoom();
            _ResetZoom();
        }

        /// <summary>
        /// The selection container never exceeds the player's rendered size or the given size.
        /// </summary>
        internal void SetSelectionContainerSize(double containerWidth, double containerHeight)
        {
            PART_SelectionBoxContainer.Width = Math.Min(PART_WpfVideoPlayer.ActualWidth, containerWidth);
            PART_SelectionBoxContainer.Height = Math.Min(PART_WpfVideoPlayer.ActualHeight, containerHeight);
        }

        internal void MatchSelectionContainerWithVideoSize()
        {
            PART_SelectionBoxContainer.Width = PART_WpfVideoPlayer.ActualWidth;
            PART_SelectionBoxContainer.Height = PART_WpfVideoPlayer.ActualHeight;
        }
    }
}
