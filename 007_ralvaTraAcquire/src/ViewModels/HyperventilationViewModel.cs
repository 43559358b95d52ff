/*
 * Tracks one hyperventilation session as a small state machine and reports each finished phase to
 * the recorder as an event marker. Start stores the phase start. Each stop sends an event from
 * that start to the current time, then makes that end the next phase's start, so the
 * Hyperventilation and PostHyperventilation events are back to back. Times come from the live
 * display's marker cursor when it has data, otherwise from the wall clock, so the events fit the
 * recording's own time axis.
 */
using System;
using System.Windows;
using log4net;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Hyperventilation session: NotRunning -> Running (hyperventilation) -> PostHyperventilation -> Stopped.
	/// Each finished phase goes to the recorder as an event (Hyperventilation, PostHyperventilation)
	/// spanning the phase, placed at the live display's marker time.
	/// </summary>
	public class HyperventilationViewModel : RecorderViewModelBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(HyperventilationViewModel));

		private readonly ILiveDisplay _liveDisplay;
		private HyperventilationState _state = HyperventilationState.NotRunning;
		private DateTime _phaseStart;
		private Window _popOut;

		public HyperventilationViewModel(MainViewModel main, RecorderProxy recorder, ILiveDisplay liveDisplay) : base(main, recorder)
		{
			_liveDisplay = liveDisplay;
		}

		public HyperventilationState HyperventilationState
		{
			get => _state;
			private set
			{
				_state = value;
				_SendPropertyChanged(nameof(HyperventilationState));
			}
		}

		public Window PopOut
		{
			get => _popOut;
			set
			{
				if (_popOut != value)
				{
					_popOut = value;
					_SendPropertyChanged(nameof(PopOut));
				}
			}
		}

		public void ExecuteStartHyperventilation()
		{
			// A start is ignored unless the session is idle and the recorder is properly
			// recording. After Stopped, ExecuteReset must run before a new session can start.
			if (HyperventilationState != HyperventilationState.NotRunning || !RecorderProxy.IsProperlyRecording)
				return;
			_phaseStart = _Now;
			HyperventilationState = HyperventilationState.Running;
		}

		public bool CanStopHyperventilation()
		{
			return HyperventilationState == HyperventilationState.Running || HyperventilationState == HyperventilationState.PostHyperventilation;
		}

		/// <summary>
		/// Ends the current phase: hyperventilation goes on to the post-hyperventilation phase, which ends the session.
		/// </summary>
		public void ExecuteStopHyperventilation()
		{
			if (!CanStopHyperventilation())
				return;
			var end = _Now;
			// Example: start at 10:00:00 and stop at 10:03:00 sends a 3-minute Hyperventilation
			// event and moves to PostHyperventilation from 10:03:00. The next stop sends
			// PostHyperventilation from 10:03:00 and ends in Stopped.
			bool running = HyperventilationState == HyperventilationState.Running;
			_SendEvent(running ? EventTypes.Hyperventilation : EventTypes.PostHyperventilation, _phaseStart, end);
			_phaseStart = end;
			// The state advances even when _SendEvent failed, because it only logs the error.
			HyperventilationState = running ? HyperventilationState.PostHyperventilation : HyperventilationState.Stopped;
		}

		public void ExecuteReset()
		{
			HyperventilationState = HyperventilationState.NotRunning;
		}

		private DateTime _Now
		{
			get
			{
				// A missing display, or a cursor still at its default value (before any data or
				// after Reset), falls back to TimeTools.Now.
				var markerTime = _liveDisplay?.CursorTimeForMarkers ?? DateTime.MinValue;
				return markerTime > DateTime.MinValue ? markerTime : TimeTools.Now;
			}
		}

		private void _SendEvent(Guid eventTypeId, DateTime start, DateTime end)
		{
			try
			{
				// The duration is end minus start. The creation time is always the wall clock,
				// even when start and end come from the display cursor.
				RecorderProxy.SetInfo(new EventMarker(Guid.NewGuid(), eventTypeId, string.Empty, start, end - start,
					RecorderProxy.CurrentUser?.Login, TimeTools.Now, Guid.Empty, 0, null, null, null, 0, false));
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}
	}
}
