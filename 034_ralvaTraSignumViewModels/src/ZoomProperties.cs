/*
 * Keeps the zoom start, duration and custom scale duration, and raises ZoomPropertiesChanged with
 * a snapshot of all three when one of them changes. It follows the state manager: opening an exam
 * resets the window to the whole exam, and closing it resets the window to zero. The exam handlers
 * write the fields directly, so each raises exactly one event. Dispose unhooks from the state and
 * drops all subscribers.
 */
using System;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The zoomed window of the open exam (offsets from the exam start) that overviews, trends
    /// and the spectrum tool work on. It covers the whole exam when an exam opens.
    /// </summary>
    public class ZoomProperties : IDisposable
    {
        public class ZoomPropertiesChangedEventArgs : EventArgs
        {
            public ZoomPropertiesChangedEventArgs(TimeSpan zoomStartTime, TimeSpan zoomDuration, TimeSpan customScaleDuration)
            {
                ZoomStartTime = zoomStartTime;
                ZoomDuration = zoomDuration;
                CustomScaleDuration = customScaleDuration;
            }

            public TimeSpan ZoomStartTime { get; private set; }
            public TimeSpan ZoomDuration { get; private set; }
            public TimeSpan CustomScaleDuration { get; private set; }

            /// <summary>
            /// Only start and duration are compared; for example, start 10 s and duration 30 s with
            /// custom scale 5 s equals the same window with custom scale 0.
            /// </summary>
            public bool ZoomEquals(ZoomPropertiesChangedEventArgs other)
            {
                return other != null && ZoomStartTime == other.ZoomStartTime && ZoomDuration == other.ZoomDuration;
            }

            /// <summary>
            /// Tests the argument, not this instance; a null argument gives false.
            /// </summary>
            public bool CustomScaleDurationZero(ZoomPropertiesChangedEventArgs other)
            {
                return other != null && other.CustomScaleDuration == TimeSpan.Zero;
            }
        }

        private SignumStateManager _state;
        private TimeSpan _zoomStartTime;
        private TimeSpan _zoomDuration;
        private TimeSpan _customScaleDuration;

        public ZoomProperties(SignumStateManager state)
        {
            _state = state;
            _state.ExamOpened += _StateExamOpened;
            _state.ExamClosed += _StateExamClosed;
        }

        public event EventHandler<ZoomPropertiesChangedEventArgs> ZoomPropertiesChanged;

        public TimeSpan ZoomStartTime
        {
            get { return _zoomStartTime; }
            // Assigning the current value raises nothing; a new value raises exactly one event.
            set { if (value == _zoomStartTime) return; _zoomStartTime = value; SendUpdate(); }
        }

        public TimeSpan ZoomDuration
        {
            get { return _zoomDuration; }
            set { if (value == _zoomDuration) return; _zoomDuration = value; SendUpdate(); }
        }

        public TimeSpan CustomScaleDuration
        {
            get { return _customScaleDuration; }
            set { if (value == _customScaleDuration) return; _customScaleDuration = value; SendUpdate(); }
        }

        /// <summary>
        /// Public, so a caller can resend the current values without changing them.
        /// </summary>
        public void SendUpdate()
        {
            ZoomPropertiesChanged?.Invoke(this, new ZoomPropertiesChangedEventArgs(_zoomStartTime, _zoomDuration, _customScaleDuration));
        }

        /// <summary>
        /// The custom scale duration is left as it is when an exam opens.
        /// </summary>
        private void _StateExamOpened()
        {
            _zoomStartTime = TimeSpan.Zero;
            // Without segments the window gets zero duration.
            _zoomDuration = _state.Segments != null ? _state.Segments.ExamDuration : TimeSpan.Zero;
            SendUpdate();
        }

        private void _StateExamClosed()
        {
            _zoomStartTime = TimeSpan.Zero;
            _zoomDuration = TimeSpan.Zero;
            SendUpdate();
        }

        public void Dispose()
        {
            // A second Dispose returns here, since the first one cleared the state.
            if (_state == null) return;
            _state.ExamOpened -= _StateExamOpened;
            _state.ExamClosed -= _StateExamClosed;
            ZoomPropertiesChanged = null;
            _state = null;
        }
    }
}
