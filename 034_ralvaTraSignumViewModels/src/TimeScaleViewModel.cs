/*
 * Keeps a zoom window, a start and a duration, over the open exam's timeline and the pager's
 * current page inside each other. State events reset the window or widen it to the full exam. Each
 * rendered page is stored and moves the window so it contains the page. Changing the window seeks
 * the review display so the page fits it. Errors raised in the window setters go to the state's
 * Error.
 */
using System;
using ralvaTra.Signum.Data;
using Toolbox.Utils;


namespace ralvaTra.Signum.ViewModels
{
	public class TimeScaleViewModel
		: NotifyPropertyChanged
	{
		private TimeSpan _currentExamDuration;
      
		private SignumStateManager _State { get; set; }
		protected PagerEventArgs _CurrentPagerArgs { get; set; }

		public TimeScaleViewModel(SignumStateManager state)
		{
			_State = state;
			_State.ExamOpened += _StateExamOpened;
			_State.ExamClosed += _StateExamClosed;
			_State.Refresh += _OnStateRefresh;
			_State.PagerManager.PageRendered += _OnSeekToPosition;
			// The zoom fields start at zero, so the setters return early here and only the pager
			// args change.
			_Reset();
		}

		void _OnStateRefresh()
		{
			_RefreshSegments();
		}

		private void _RefreshSegments()
		{
			// The ratio uses the duration stored at the last _Refresh. A view at 59.5 of 60
			// minutes gives about 0.992 and counts as fully zoomed out, so it is widened again
			// after the refresh. A view at 30 minutes gives 0.5 and is kept. With a stored
			// duration of zero, the division is in double and yields NaN or infinity rather than
			// throwing.
			var currentScale = (double)ZoomDuration.Ticks / (double)_currentExamDuration.Ticks;
			var wasZoom = currentScale >= 0.99 || currentScale == 0;
			_Refresh();

			//Reset zoom to full scale when refreshing montage / examination
			if (wasZoom)
			{
				ZoomStartTime = TimeSpan.Zero;
				ZoomDuration = ExamDuration;
			}
		}

		void _StateExamClosed()
		{
			// _State is kept, so an exam opened later through the same state is shown again; while
			// none is open, the exam duration and selected start read zero.
			if (_State == null) return;
			_Reset();
			_CurrentPagerArgs = null;
		}

		private void _Reset()
		{
			ZoomStartTime = TimeSpan.Zero;
			ZoomDuration = TimeSpan.Zero;
			_CurrentPagerArgs = new PagerEventArgs(DateTime.MinValue, TimeSpan.Zero);
		}

		void _OnSeekToPosition(object sender, PagerEventArgs e)
		{
			_CurrentPagerArgs = e;
			_UpdateZoomTime();
          
			_SendPropertyChanged("SelectedStartTime");
			_SendPropertyChanged("SelectedDuration");
		}

		private void _UpdateZoomTime()
		{
			// A zero window means no exam is shown, so nothing is moved.
			if (ZoomDuration == TimeSpan.Zero) return;

			if (SelectedStartTime < ZoomStartTime || SelectedStartTime > ZoomStartTime + ZoomDuration)
			{
				var newZoomStartTime = SelectedStartTime - Tools.Mult(ZoomDuration, .5);
				newZoomStartTime = newZoomStartTime > TimeSpan.Zero ? newZoomStartTime : TimeSpan.Zero;
				// The candidate start is clamped to zero and then pulled back so the window ends
				// within the exam; for a 10-minute window in a 60-minute exam, a candidate of 53
				// becomes 50.
				ZoomStartTime = newZoomStartTime + ZoomDuration < ExamDuration ? newZoomStartTime : ExamDuration - ZoomDuration;
			}

			//Prevent zoom duration higher than exam duration
			if (ExamDuration < ZoomDuration)
			{
				ZoomStartTime = TimeSpan.Zero;
				ZoomDuration = ExamDuration;
			}
		}

		void _StateExamOpened()
		{
			ZoomStartTime = TimeSpan.Zero;
			ZoomDuration = ExamDuration;
			_Refresh();
		}

		private void _Refresh()
		{
			_SendPropertyChanged("Segments");
			_SendPropertyChanged("ExamDuration");
			_SendPropertyChanged("ZoomDuration");
			_SendPropertyChanged("ZoomStartTime");
			_SendPropertyChanged("SelectedStartTime");
			_SendPropertyChanged("SelectedDuration");

			// This is stored after the notifications, to be compared on the next refresh.
			_currentExamDuration = ExamDuration;
		}

		#region Properties for internal use only.

		public Segments Segments
		{
			get { return _State == null ? null : _State.Segments; }
		}

		public TimeSpan ExamDuration
		{
			get
			{
				if (_State == null || Segments == null || _State.IsOpen == false)
				{
					return TimeSpan.Zero;
				}
				else
				{
					return Segments.ExamDuration;
				}
			}
		}

		private TimeSpan _zoomStartTime;
		public TimeSpan ZoomStartTime
		{
			get { return _zoomStartTime; }
			set
			{
				try
				{
					// The equality check stops repeated notifications and repeated seeks of the
					// display.
					if (value == _zoomStartTime) return;
					_zoomStartTime = value;
					_SendPropertyChanged("ZoomStartTime");
					_UpdateSelectedStartTime();
				}
				catch (Exception err)
				{
					_State.Error = err;
				}
			}
		}

		private TimeSpan _zoomDuration;
		public TimeSpan ZoomDuration
		{
			get { return _zoomDuration; }
			set
			{
				try
				{
					if (value == ZoomDuration) return;

					_zoomDuration = value;
					_SendPropertyChanged("ZoomDuration");
					_UpdateSelectedStartTime();
				}
				catch (Exception err)
				{
					_State.Error = err;
				}
			}
		}

		void _UpdateSelectedStartTime()
		{
			if (ZoomDuration == TimeSpan.Zero) return;
			// A page that lies inside the window and is shorter than it is left alone. Otherwise
			// the display seeks to the window start when the page begins earlier or is at least as
			// long. Else it seeks so the page ends at the window end: a 2-minute page at 29 in a
			// 20–30 window seeks to 28.
			if (SelectedStartTime >= ZoomStartTime && SelectedDuration < ZoomDuration
				 && SelectedStartTime + SelectedDuration <= ZoomStartTime + ZoomDuration) return;
			var display = _State.ReviewDisplay;
			if (display != null)
			{
				if (SelectedStartTime < ZoomStartTime || SelectedDuration >= ZoomDuration)
				{
					display.SeekToPosition(ZoomStartTime);
				}
				else
				{
					display.SeekToPosition(ZoomStartTime + ZoomDuration - SelectedDuration);
				}
			}
		}

		public TimeSpan SelectedStartTime
		{
			get
			{
				return (_State == null || !_State.IsOpen || Segments == null || _CurrentPagerArgs == null)
					? TimeSpan.Zero
					: Segments.DateTime2RecordedSeconds(_CurrentPagerArgs.PageStart);
			}
		}

		public TimeSpan SelectedDuration
		{
			get
			{
				return (_CurrentPagerArgs == null) ? TimeSpan.MinValue : _CurrentPagerArgs.PageDuration;
			}
		}

		#endregion


		public TimeScaleType TimeScaleType
		{
			get { return TimeScaleType.TimeLine; }
		}
	}
}
