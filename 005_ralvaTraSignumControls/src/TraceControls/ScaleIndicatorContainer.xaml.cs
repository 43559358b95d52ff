/*
 * Lets the user move and resize a scale indicator inside this container with the left mouse
 * button. A press picks the action from what is under the pointer: a timeline or voltage handle
 * starts a resize whose side depends on the indicator's Mode, and the body starts a move.
 * IsModifying stays true until the button comes up. Mouse moves then change the indicator's Width,
 * Height and Margin, with a 10 px minimum size. Hovering raises the opacity and shows the menu
 * button, and leaving fades it to 0.3 unless a drag is running. When the container shrinks, the
 * indicator is shrunk and shifted back inside.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ralvaTra.Signum.Controls.TraceControls
{
	using Brushes = System.Windows.Media.Brushes;
	/// <summary>
	/// Interaction logic for ScaleIndicatorContainer.xaml
	/// </summary>
	public partial class ScaleIndicatorContainer
	{
		#region Fields
		bool _isModifying;
		/// <summary>
		/// The pointer position inside the indicator at the time of the press. _Move keeps this
		/// grab offset fixed, and it is reset to (-1,-1) when a drag ends.
		/// </summary>
		Point _scaleStartingPointInside;
		bool _isResizingTimeLineFromRight = false;
		bool _isResizingTimeLineFromLeft = false;
		bool _isResizingTimeLineFromTop = false;
		bool _isResizingTimeLineFromBottom = false;
		/// <summary>
		/// The anchored edges: _startX is the right edge kept fixed during a left resize, and
		/// _startY is the bottom edge kept fixed during a top resize.
		/// </summary>
		double _startX = 0;
		double _startY = 0;
		#endregion Fields

		#region Properties  DependencyProperties
		public bool IsModifying
		{
			get
			{
				return _isModifying;
			}
			private set
			{
				_isModifying = value;
			}
		}
		#endregion Properties  DependencyProperties

		#region Construction
		public ScaleIndicatorContainer()
	  {
		  InitializeComponent();

		  Loaded += _Loaded;
	  }

		void _Loaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion Construction

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// The flags are cleared on every press so only the handle hit now picks the action.
			// _startY is left as it is because it is only read when the top flag is set.
			_startX = 0;
			_isResizingTimeLineFromRight = false;
			_isResizingTimeLineFromLeft = false;
			_isResizingTimeLineFromTop = false;
			_isResizingTimeLineFromBottom = false;

			base.OnMouseLeftButtonDown(e);

			if (PART_ScaleIndicator.TimelineHandle.IsMouseOver) {
				// Modes 0 and 1 resize the width from the right edge. Modes 2 and 3 resize from
				// the left, with the right edge anchored at Margin.Left plus ActualWidth.
				switch (PART_ScaleIndicator.ScaleIndicatorProperties.Mode) {
					case 0:
					case 1:
						_isResizingTimeLineFromRight = true;
						break;

					case 3:
					case 2:
						_isResizingTimeLineFromLeft = true;
						_startX = PART_ScaleIndicator.Margin.Left + PART_ScaleIndicator.ActualWidth;
						break;
				}

				IsModifying = true;
			}
			else if (PART_ScaleIndicator.VoltageHandle.IsMouseOver) {
				// Modes 0 and 3 resize the height from the top, with the bottom edge anchored.
				// Modes 1 and 2 resize from the bottom.
				switch (PART_ScaleIndicator.ScaleIndicatorProperties.Mode) {
					case 0:
					case 3:
						_isResizingTimeLineFromTop = true;
						_startY = PART_ScaleIndicator.Margin.Top + PART_ScaleIndicator.ActualHeight;
						break;

					case 1:
					case 2:
						_isResizingTimeLineFromBottom = true;
						break;
				}

				IsModifying = true;
			}
			else if (PART_ScaleIndicator.IsMouseOver) {
				_Hovering();
				IsModifying = true;
				_scaleStartingPointInside = e.GetPosition(PART_ScaleIndicator);
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			_ModifyEnded();
		}

		private void _ModifyEnded()
		{
			IsModifying = false;
			_isResizingTimeLineFromRight = false;
			_isResizingTimeLineFromLeft = false;
			_isResizingTimeLineFromTop = false;
			_isResizingTimeLineFromBottom = false;

			_scaleStartingPointInside = new Point(-1, -1);
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			if (IsModifying) {
				return;
			}

			// Entering with the button held, or during a drag, does not change the hover state.
			if (e.LeftButton == MouseButtonState.Pressed) {
				return;
			}

			_Hovering();

			base.OnMouseEnter(e);
		}

		private void _Hovering()
		{
			PART_ScaleIndicator.Opacity = 1.0;
			Cursor = Cursors.Hand;
			Background = Brushes.Transparent;
			PART_ScaleIndicator.ScaleIndicatorMenuButton.Visibility = Visibility.Visible;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// Leaving while the button is held keeps the drag visuals, so dragging past the
			// container's edge does not fade the indicator.
			if (e.LeftButton == MouseButtonState.Pressed) {
				return;
			}

			_MouseLeave();

			base.OnMouseLeave(e);
		}

		private void _MouseLeave()
		{
			if (IsModifying) {
				return;
			}

			PART_ScaleIndicator.Opacity = 0.3;
			Background = null;
			Cursor = null;
			PART_ScaleIndicator.ScaleIndicatorMenuButton.Visibility = Visibility.Collapsed;
			IsModifying = false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// When no drag is running and the pointer is off the indicator, the indicator fades.
			if (!IsModifying && !PART_ScaleIndicator.IsMouseOver) {
				_MouseLeave();
				base.OnMouseMove(e);
				return;
			}

			// A move with the button up ends any drag the button-up handler did not end.
			if (e.LeftButton != MouseButtonState.Pressed) {
				_ModifyEnded();
				return;
			}

			_Hovering();

			// The pointer is over the indicator with the button held, but the press did not start
			// a drag, so the indicator is only redrawn.
			if (!IsModifying) {
				PART_ScaleIndicator.InvalidateVisual();
				return;
			}

			Point pointAbsolute = e.GetPosition(this);

			// Only one resize flag can be set per press. With none set, a drag on the body falls
			// through to _Move.
			if (_isResizingTimeLineFromRight) {
				_ResizeFromRight(pointAbsolute);
				return;
			}

			if (_isResizingTimeLineFromLeft) {
				_ResizeFromLeft(pointAbsolute);
				return;
			}

			if (_isResizingTimeLineFromTop) {
				_ResizeFromTop(pointAbsolute);
				return;
			}

			if (_isResizingTimeLineFromBottom) {
				_ResizeFromBottom(pointAbsolute);
				return;
			}

			_Move(pointAbsolute);
		}

		private void _ResizeFromBottom(Point pointAbsolute)
		{
			double margintop = PART_ScaleIndicator.Margin.Top;

			// The height is the pointer's y minus the top margin, with a minimum of 10. Example:
			// top 50 and pointer 120 give height 70, while a pointer at 55 gives height 10.
			if (pointAbsolute.Y < PART_ScaleIndicator.Margin.Top + 10) {
				PART_ScaleIndicator.Height = 10;
				return;
			}

			PART_ScaleIndicator.Height = pointAbsolute.Y - PART_ScaleIndicator.Margin.Top;
		}

		private void _ResizeFromTop(Point pointAbsolute)
		{
			Thickness margin = PART_ScaleIndicator.Margin;

			double y = pointAbsolute.Y;
			// The pointer is clamped to the container top, and the top margin moves so the bottom
			// stays at _startY. Example: _startY 200 and pointer 150 give height 50 and top 150;
			// pointer 195 gives height 10 and top 190.
			if (y < 0) {
				y = 0;
			}

			double height = _startY - y;

			if (height < 10) {
				PART_ScaleIndicator.Height = 10;
				margin.Top = _startY - 10;
				PART_ScaleIndicator.Margin = margin;
				return;
			}

			margin.Top = _startY - height;
			PART_ScaleIndicator.Height = height;
			PART_ScaleIndicator.Margin = margin;
		}

		private void _ResizeFromLeft(Point pointAbsolute)
		{
			Thickness margin = PART_ScaleIndicator.Margin;

			// This mirrors _ResizeFromTop horizontally, keeping the right edge at _startX and the
			// width at least 10.
			double x = pointAbsolute.X;
			if (x < 0) {
				x = 0;
			}

			double width = _startX - x;

			if (width < 10) {
				PART_ScaleIndicator.Width = 10;
				margin.Left = _startX - 10;
				PART_ScaleIndicator.Margin = margin;
				return;
			}

			margin.Left = _startX - width;
			PART_ScaleIndicator.Width = width;
			PART_ScaleIndicator.Margin = margin;
		}

		private void _ResizeFromRight(Point pointAbsolute)
		{
			Thickness margin = PART_ScaleIndicator.Margin;

			// The left margin stays put, and the width is the pointer's x minus it, with a minimum
			// of 10.
			if (pointAbsolute.X < PART_ScaleIndicator.Margin.Left + 10) {
				PART_ScaleIndicator.Width = 10;
				return;
			}

			PART_ScaleIndicator.Width = pointAbsolute.X - PART_ScaleIndicator.Margin.Left;
		}

		private void _Move(Point pointAbsolute)
		{
			// The new margin is the pointer minus the grab offset, clamped so the indicator stays
			// inside the container. Example: grab x 20, indicator 100 wide, container 500, pointer
			// 450 gives a right edge at 530, so x becomes 420 and the left margin 400.
			bool isLeft = pointAbsolute.X - _scaleStartingPointInside.X < 0;
			bool isTop = pointAbsolute.Y - _scaleStartingPointInside.Y < 0;
			bool isBottom = pointAbsolute.Y + (PART_ScaleIndicator.ActualHeight - _scaleStartingPointInside.Y) > ActualHeight;
			bool isRight = pointAbsolute.X + (PART_ScaleIndicator.ActualWidth - _scaleStartingPointInside.X) > ActualWidth;

			if (isLeft) {
				pointAbsolute.X = _scaleStartingPointInside.X;
			}
			else if (isRight) {
				pointAbsolute.X = ActualWidth - (PART_ScaleIndicator.ActualWidth - _scaleStartingPointInside.X);
			}

			if (isTop) {
				pointAbsolute.Y = _scaleStartingPointInside.Y;
			}
			else if (isBottom) {
				pointAbsolute.Y = ActualHeight - (PART_ScaleIndicator.ActualHeight - _scaleStartingPointInside.Y);
			}

			PART_ScaleIndicator.Margin = new Thickness(pointAbsolute.X - _scaleStartingPointInside.X, pointAbsolute.Y - _scaleStartingPointInside.Y, 0, 0);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			double newWidth = sizeInfo.NewSize.Width;
			double newHeight = sizeInfo.NewSize.Height;
			// An indicator larger than the new size shrinks to one pixel less than that size, or
			// to 0.
			if (newWidth < PART_ScaleIndicator.ActualWidth) {
				PART_ScaleIndicator.Width = newWidth > 1 ? (newWidth - 1) : 0;
			}

			if (newHeight < PART_ScaleIndicator.ActualHeight) {
				PART_ScaleIndicator.Height = newHeight > 1 ? (newHeight - 1) : 0;
			}

			Thickness margin = PART_ScaleIndicator.Margin;
			// The indicator is shifted back so its right and bottom edges end one pixel inside the
			// new size, and the margin never goes below 0.
			if (margin.Left + PART_ScaleIndicator.Width > sizeInfo.NewSize.Width) {
				double left = sizeInfo.NewSize.Width - PART_ScaleIndicator.Width - 1;
				margin.Left = left > 0 ? left : 0;
			}

			if (margin.Top + PART_ScaleIndicator.Height > sizeInfo.NewSize.Height) {
				double top = sizeInfo.NewSize.Height - PART_ScaleIndicator.Height - 1;

				margin.Top = top > 0 ? top : 0;
			}

			PART_ScaleIndicator.Margin = margin;
		}
	}
}
