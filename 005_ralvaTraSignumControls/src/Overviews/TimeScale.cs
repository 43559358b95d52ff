/*
 * Draws a clock-time axis for an overview strip: a base line, small triangle markers where
 * recording segments begin, and ticks with time-of-day labels spaced so that the labels do not
 * overlap. A zoom change from the base class triggers _Draw, which clears the template canvas and
 * rebuilds every child from _Segments and _currentZoom. Positions come from recording offsets
 * measured against the zoom start, converted through _Segments. Label text is shown in PC time,
 * using the converter taken from the DataContext, or unchanged when there is none. OnApplyTemplate
 * must have supplied the canvas before anything is drawn.
 */
using System;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.Overviews
{
    using Brushes = System.Windows.Media.Brushes;
    [TemplatePart(Name = ElementTimeScale, Type = typeof (Canvas))]
    public class TimeScale : OverviewItem
    {
        private static readonly ILog _logger;

        private enum TickType
        {
            Seconds,
            Minutes,
            Hours,
            Days
        }

        static TimeScale()
        {
            _logger = LogManager.GetLogger(typeof (TimeScale));

            DefaultStyleKeyProperty.OverrideMetadata(typeof (TimeScale), new FrameworkPropertyMetadata(typeof (TimeScale)));
        }

        private const string ElementTimeScale = "PART_TimeScale";
        private Canvas _timeScale;
        /// <summary>
        /// Vertical offset of the base line; tick and label positions are measured from it.
        /// </summary>
        private int _lineYPosition;
        /// <summary>
        /// Set only from DataContext; while null, _FENVEZAToPCTime and _PCToFENVEZATime return
        /// their input unchanged.
        /// </summary>
        private IEEGToPCTimeConverter _fenvezaToPcTimeConverter;

        /// <summary>
        /// Lets _ZoomPropertiesChanged skip redraws for an unchanged zoom once a first scale has
        /// been drawn.
        /// </summary>
        private bool _hasDrawnInitialTimeScale;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _timeScale = GetTemplateChild(ElementTimeScale) as Canvas;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any DataContext that does not implement the converter interface clears the
            // converter, so a stale converter is never kept.
            if (e.Property == FrameworkElement.DataContextProperty)
                if (e.NewValue is IEEGToPCTimeConverter)
                    _fenvezaToPcTimeConverter = DataContext as IEEGToPCTimeConverter;
                else
                    _fenvezaToPcTimeConverter = null;

            base.OnPropertyChanged(e);
        }

        protected override void _ZoomPropertiesChanged(object sender, ZoomProperties.ZoomPropertiesChangedEventArgs e)
        {
            try
            {
                // A redraw is skipped only when the zoom matches the current one, a scale has
                // already been drawn, and CustomScaleDurationZero is false.
                if (_currentZoom != null && _currentZoom.ZoomEquals(e))
                    if (_hasDrawnInitialTimeScale && !_currentZoom.CustomScaleDurationZero(e))
                        return;

                _currentZoom = e;
                _Draw();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed redraw leaves the previous canvas
                // content in place.
                _logger.Error(ex);
            }
        }

        public TimeScale()
        {
        }

        protected override void _Draw()
        {
            try
            {
                _DrawTimeScale();
            }
            catch (Exception ex)
            {
                // A failure while showing the message box is ignored so that the logging below
                // still runs.
                try
                {
                    ServiceContainer.Current.GetService<IMessageBoxService>().
                        ShowErrorMessage("Error", ex.Message, null);
                }
                catch
                {
                }

                _logger.Error(ex);
            }
        }

        private void _DrawTimeScale()
        {
            // Returns before clearing, so without a canvas or data the previous children remain.
            if (_timeScale == null || _Segments == null || State.ViewModels == null)
                return;

            _timeScale.Children.Clear();
            if (_Segments == null || _currentZoom == null) return;
            // A zero-length zoom or an unset start leaves the canvas empty, which also avoids
            // division by zero when computing pixels per second.
            if (_currentZoom.ZoomDuration.TotalSeconds <= 0 || _currentZoom.ZoomStartTime == TimeSpan.MinValue) return;

            _DrawSegments();

            if (TimeScaleType == TimeScaleType.Seconds)
            {
            }
            else if (TimeScaleType == TimeScaleType.Time)
            {
                _DrawTimeOfDayLabelsAndTicks();
            }

            _hasDrawnInitialTimeScale = true;
        }

        private void _DrawTimeOfDayLabelsAndTicks()
        {
            if (_Segments == null || _Segments.Count == 0) return;
            DateTime examEnd = _Segments.ExamEndTime;
            TimeSpan examDuration = _Segments.ExamDuration;

            double canvasWidth = ActualWidth;

            // Draw the main line that serves as the top of the timescale.
            Line line = new Line();
            line.X1 = 0;
            line.X2 = canvasWidth;
            line.Y1 = _lineYPosition;
            line.Y2 = _lineYPosition;
            line.UseLayoutRounding = true;
            line.Stroke = Foreground;
            line.StrokeThickness = 1;

            _timeScale.Children.Add(line);

            // One label slot every 75 px, e.g. 750 px wide with a 3600 s zoom gives 10 slots, so
            // at least 360 s between ticks, which rounds up to 10-minute ticks.
            int numLabels = (int)(ActualWidth / _GetLabelWidth());
            double minSecondsBetweenTicks = _currentZoom.ZoomDuration.TotalSeconds / numLabels;

            // A canvas narrower than one label gives zero slots and an infinite spacing, so only
            // the base line is drawn.
            if (Double.IsInfinity(minSecondsBetweenTicks))
                return;

            TickType type;

            TimeSpan timeBetweenLabels = _GetTimeOfDayTickMarks(TimeSpan.FromSeconds(minSecondsBetweenTicks), out type);
            // A zoom starting past the end of the exam shows only the base line and any segment
            // markers.
            if (_currentZoom.ZoomStartTime > examDuration) return;

            DateTime zoomStartTime = _Segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime);
            zoomStartTime = _FENVEZAToPCTime(zoomStartTime);

            DateTime zoomEndTime;
            // When the zoom runs past the exam end, the end time is extrapolated: with a 60 min
            // exam, zoom start 50 min and duration 20 min, diff is 10 min and the end is examEnd
            // plus 10 min.
            if (_currentZoom.ZoomStartTime + _currentZoom.ZoomDuration > examDuration)
            {
                TimeSpan diff = _currentZoom.ZoomDuration - (examDuration - _currentZoom.ZoomStartTime);
                zoomEndTime = examEnd + diff;
            }
            else
            {
                zoomEndTime = _Segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime +
                                                                 _currentZoom.ZoomDuration);
            }
            DateTime currentTickFENVEZATime = _Segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime);
            DateTime currentTickPCTime = _FENVEZAToPCTime(currentTickFENVEZATime);

            // The first tick should be rounded to the next value
            currentTickPCTime = _GetNextTick(currentTickPCTime, zoomStartTime, timeBetweenLabels, type);
            currentTickFENVEZATime = _PCToFENVEZATime(currentTickPCTime);

            double pixelsPerSecond = ActualWidth/_currentZoom.ZoomDuration.TotalSeconds;
            DateTime lastTickTime = DateTime.MinValue;
            var createDate = true;
            int lastIndex = -1;

            // Each pass either skips the tick or draws it; every path advances currentTickPCTime,
            // and the device time is recomputed from it, so the loop moves forward.
            while (currentTickFENVEZATime < zoomEndTime)
            {
                bool isOutsideActualExamTime = false;
                TimeSpan currentTimeFromStart;
                // Ticks after the exam end are positioned linearly past the exam duration and
                // drawn in light gray.
                if (currentTickFENVEZATime > examEnd)
                {
                    isOutsideActualExamTime = true;
                    TimeSpan extra = currentTickFENVEZATime - examEnd;
                    currentTimeFromStart = examDuration + extra - _currentZoom.ZoomStartTime;
                }
                else
                {
                    currentTimeFromStart = _Segments.DateTime2RecordedSeconds(currentTickFENVEZATime) - _currentZoom.ZoomStartTime;
                }

                double canvasLeft = pixelsPerSecond*currentTimeFromStart.TotalSeconds;

                int currentIndex;
                bool insideAnySegment;
                _Segments.GetLastSegment(
                    currentTickFENVEZATime,
                    out currentIndex,
                    out insideAnySegment);

                // Also true on the first pass, so the first drawn tick and every tick at midnight
                // get a date label.
                if (currentTickPCTime.Hour == 0 && currentTickPCTime.Minute == 0)
                    createDate = true;

                // A tick in a gap between segments is not drawn; the next segment is taken as
                // currentIndex + 1.
                if (!insideAnySegment && currentTickFENVEZATime < examEnd)
                {
                    var timeToSegment = _Segments[currentIndex + 1].StartTime - currentTickFENVEZATime;
                    // Whole intervals that fit before the next segment, e.g. 35 min to the segment
                    // with 10-minute ticks gives 3, a jump of 30 min.
                    var numTicksInbetween = (int)Math.Floor(timeToSegment.TotalSeconds / timeBetweenLabels.TotalSeconds);
                    // numTickInbetween > 1 causes ticks inside the FENVEZA record to move vertically, so the first tick crossing is not on the same Y position as previously
                    if (numTicksInbetween > 1)
                    {
                        var newTimeSpan = TimeSpan.FromSeconds(numTicksInbetween*
                                                               timeBetweenLabels.TotalSeconds);
                        var nextTick = _GetNextTick(currentTickPCTime, zoomStartTime, newTimeSpan, type);
                        // A multi-interval jump can cross midnight without landing on it, so a
                        // date change forces a date label.
                        if (nextTick.Day != currentTickPCTime.Day || nextTick.Month != currentTickPCTime.Month ||
                            nextTick.Year != currentTickPCTime.Year)
                            createDate = true;
                        currentTickPCTime = nextTick;
                    }
                    else
                        currentTickPCTime = _GetNextTick(currentTickPCTime, zoomStartTime,
                            timeBetweenLabels, type);
                    currentTickFENVEZATime = _PCToFENVEZATime(currentTickPCTime);
                }
                else
                {
                    // On entering a different segment than the last drawn tick, the recorded time
                    // between them is summed: the rest of the last segment, whole segments in
                    // between, and the time into the current one.
                    if (lastIndex != -1 && lastIndex != currentIndex)
                    {
                        TimeSpan durationSinceLastTick = new TimeSpan(0);
                        durationSinceLastTick += _Segments[lastIndex].EndTime - lastTickTime;
                        for (int i = 1; i < currentIndex - lastIndex; i++)
                            durationSinceLastTick += _Segments[lastIndex + i].Duration;
                        durationSinceLastTick += currentTickFENVEZATime - _Segments[currentIndex].StartTime;
                        // Ticks closer than half an interval across a segment boundary are
                        // skipped, e.g. with 10-minute ticks, 2 min left in the old segment plus 1
                        // min into the new one is 3 min, under 5, so this tick is dropped.
                        if (durationSinceLastTick.TotalSeconds < (timeBetweenLabels.TotalSeconds / 2))
                        {
                            currentTickPCTime = _GetNextTick(currentTickPCTime, zoomStartTime,
                                                             timeBetweenLabels, type);
                            currentTickFENVEZATime = _PCToFENVEZATime(currentTickPCTime);
                            continue;
                        }
                    }

                    if (createDate)
                    {
                        _CreateMidnightDate(isOutsideActualExamTime, currentTickPCTime, canvasLeft);
                        createDate = false;
                    }
                    
                    TextBlock label = _GetDefaultLabel(isOutsideActualExamTime);

                    label.Text = _GetFormattedTime(currentTickPCTime);

                    Line tick = _GetDefaultTick();
                    tick.X1 = canvasLeft;
                    tick.X2 = tick.X1;
                    tick.Y1 = _lineYPosition;
                    // Labelled ticks are 4 px tall, replacing the 2 px default from
                    // _GetDefaultTick.
                    tick.Y2 = _lineYPosition + 4;

                    _timeScale.Children.Add(tick);

                    // The 75 px label is centred on its tick.
                    Canvas.SetLeft(label, canvasLeft - (_GetLabelWidth() / 2));
                    label.Width = _GetLabelWidth();
                    label.TextAlignment = TextAlignment.Center;

                    var clipGeometry = new RectangleGeometry();
                    var rect = new Rect();
                    rect.Location = new Point(0, 0);
                    // Clips a label near the right edge to the space left on the canvas, e.g.
                    // width 750 and tick at 740 gives a left edge of 702.5 and 47.5 px visible,
                    // never below 0.
                    rect.Size =
                        new Size(Math.Max(0,
                                          Math.Min(_GetLabelWidth(), 
                                                   ActualWidth - (canvasLeft - (_GetLabelWidth() / 2)))),
                                 _timeScale.ActualHeight);
                    clipGeometry.Rect = rect;
                    label.Clip = clipGeometry;
                    // The tooltip keeps the full time readable when the label is clipped.
                    label.ToolTip = label.Text;
                    _timeScale.Children.Add(label);

                    // Remembered so the next pass can measure the distance across a segment
                    // boundary.
                    lastIndex = currentIndex;
                    lastTickTime = currentTickFENVEZATime;
                    currentTickPCTime = _GetNextTick(currentTickPCTime, zoomStartTime, timeBetweenLabels, type);
                    currentTickFENVEZATime = _PCToFENVEZATime(currentTickPCTime);
                }
            }
        }

        private void _CreateMidnightDate(bool outsideExamtime, DateTime currentTickPCTime, double leftPixel)
        {
            TextBlock middleNightLabel = _GetDefaultLabel(outsideExamtime);
            middleNightLabel.Background =
                (FindResource("OverviewBackgroundBrush") as SolidColorBrush);
            // Replaces the default label margin, placing the date below the time labels.
            middleNightLabel.Margin = new Thickness(0, 12, 0, 0);
            middleNightLabel.Text = currentTickPCTime.ToShortDateString();
            _timeScale.Children.Add(middleNightLabel);
            middleNightLabel.Width = _GetLabelWidth();
            middleNightLabel.TextAlignment = TextAlignment.Center;
            middleNightLabel.Background = new SolidColorBrush(Colors.Transparent);

            // Centred on the same tick as the time label.
            Canvas.SetLeft(middleNightLabel, leftPixel - (middleNightLabel.Width/2));
        }

        private DateTime _GetNextTick(DateTime lastTick, DateTime zoomStartTime, TimeSpan timeBetweenLabels,
                                              TickType type)
        {
            DateTime examStartTimeTime = _FENVEZAToPCTime(_Segments.ExamStartTime);
            // Only the first tick, at the exam start or zoom start, is aligned; all later ticks
            // just add the interval.
            if (lastTick != examStartTimeTime && lastTick != zoomStartTime)
                return lastTick.Add(timeBetweenLabels);

            // _GetTimeOfDayTickMarks only returns Minutes, Hours or Days, so this branch is
            // reached only through other callers.
            if (type == TickType.Seconds)
                return lastTick.Add(timeBetweenLabels);
            if (type == TickType.Minutes)
            {
                lastTick = lastTick.AddSeconds(-1*lastTick.Second);
                // Rounds up to the next multiple of the minute step, e.g. 10:37:25 with 10 min
                // gives 10:37, then 3 more minutes to 10:40; an already aligned 10:40 moves on to
                // 10:50.
                int minutes = timeBetweenLabels.Minutes - (lastTick.Minute%timeBetweenLabels.Minutes);
                return lastTick.AddMinutes(minutes);
            }
            if (type == TickType.Hours)
            {
                DateTime roundingTime = lastTick.AddSeconds(-1*lastTick.Second);
                lastTick = roundingTime.AddMinutes(-1*lastTick.Minute);
                // Same rounding on hours after dropping minutes and seconds, e.g. 13:20 with a 2 h
                // step becomes 13:00 plus 1 h, giving 14:00.
                int hours = timeBetweenLabels.Hours - (lastTick.Hour%timeBetweenLabels.Hours);
                return lastTick.AddHours(hours);
            }
            if (type == TickType.Days)
            {
                DateTime roundingTime = lastTick.AddSeconds(-1*lastTick.Second);
                roundingTime = roundingTime.AddMinutes(-1*lastTick.Minute);
                lastTick = roundingTime.AddHours(-1*lastTick.Hour);
                // Days are aligned on the day of the month, not on a count from a fixed date.
                int days = timeBetweenLabels.Days - (lastTick.Day%timeBetweenLabels.Days);
                return lastTick.AddDays(days);
            }
            throw new ArgumentOutOfRangeException("type");
        }

        private TimeSpan _GetTimeOfDayTickMarks(TimeSpan minSecondsBetweenTicks, out TickType tickType)
        {
            // Picks the first step from 1, 2, 5, 10, 20 and 30 min, 1, 2, 4, 6 and 12 h, and 1 day
            // that is strictly larger than the minimum, e.g. exactly 60 s gives 2 min; anything of
            // a day or more gives 2 days.
            if (minSecondsBetweenTicks < TimeSpan.FromMinutes(1))
            {
                tickType = TickType.Minutes;
                return TimeSpan.FromMinutes(1);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromMinutes(2))
            {
                tickType = TickType.Minutes;
                return TimeSpan.FromMinutes(2);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromMinutes(5))
            {
                tickType = TickType.Minutes;
                return TimeSpan.FromMinutes(5);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromMinutes(10))
            {
                tickType = TickType.Minutes;
                return TimeSpan.FromMinutes(10);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromMinutes(20))
            {
                tickType = TickType.Minutes;
                return TimeSpan.FromMinutes(20);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromMinutes(30))
            {
                tickType = TickType.Minutes;
                return TimeSpan.FromMinutes(30);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromHours(1))
            {
                tickType = TickType.Hours;
                return TimeSpan.FromHours(1);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromHours(2))
            {
                tickType = TickType.Hours;
                return TimeSpan.FromHours(2);
            }
            
            else if (minSecondsBetweenTicks < TimeSpan.FromHours(4))
            {
                tickType = TickType.Hours;
                return TimeSpan.FromHours(4);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromHours(6))
            {
                tickType = TickType.Hours;
                return TimeSpan.FromHours(6);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromHours(12))
            {
                tickType = TickType.Hours;
                return TimeSpan.FromHours(12);
            }
            else if (minSecondsBetweenTicks < TimeSpan.FromDays(1))
            {
                tickType = TickType.Days;
                return TimeSpan.FromDays(1);
            }
            tickType = TickType.Days;
            return TimeSpan.FromDays(2);
        }

        private void _DrawSegments()
        {
            if (_Segments == null || _Segments.Count == 0) return;

            DateTime zoomStartTime = _Segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime);
            // Starts at index 1, so no marker is drawn for the first segment; segments are
            // expected in start order, since the loop stops at the first one past the zoom end.
            for (int i = 1; i < _Segments.Count; i++)
            {
                Segment current = _Segments[i];
                if (current.StartTime < zoomStartTime)
                    continue;

                if (_Segments.DateTime2RecordedSeconds(current.StartTime) >
                    _currentZoom.ZoomStartTime + _currentZoom.ZoomDuration)
                    break;

                Path endSegmentPath = new Path();
                endSegmentPath.Margin = new Thickness(0, _lineYPosition, 0, 0);
                // A 6 px wide triangle; the -3 offset below centres it on the segment start.
                endSegmentPath.Data = Geometry.Parse("M 0,3 L 3,0 6,3 Z");
                endSegmentPath.Stroke = Brushes.White;

                double pixelPerSecond = ActualWidth / _currentZoom.ZoomDuration.TotalSeconds;
                double difSeconds = _Segments.DateTime2RecordedSeconds(current.StartTime).TotalSeconds -
                                    _currentZoom.ZoomStartTime.TotalSeconds;
                // The tooltip shows the segment start as an offset from the zoom start.
                endSegmentPath.ToolTip = TimeSpan.FromSeconds(difSeconds);

                _timeScale.Children.Add(endSegmentPath);
                Canvas.SetLeft(endSegmentPath, difSeconds*pixelPerSecond - 3);
            }
        }

        private Line _GetDefaultTick()
        {
            Line tick = new Line();
            tick.Stroke = Foreground;
            tick.StrokeThickness = 1;
            tick.SnapsToDevicePixels = true;
            tick.Y1 = _lineYPosition;
            tick.Y2 = _lineYPosition + 2;

            return tick;
        }

        private TextBlock _GetDefaultLabel(bool outsideExamTime)
        {
            TextBlock label = new TextBlock();
            label.Margin = new Thickness(0, 3 + _lineYPosition, 0, 0);
            label.FontSize = 10;
            if (!outsideExamTime)
                label.Foreground = Foreground;
            else
                label.Foreground = Brushes.LightGray;

            return label;
        }

        /// <summary>
        /// Always Time, so _DrawTimeScale always takes the time-of-day branch.
        /// </summary>
        public TimeScaleType TimeScaleType
        {
            get { return TimeScaleType.Time; }
        }

        private double _GetLabelWidth()
        {
            return 75;
        }

        private string _GetFormattedTime(DateTime date)
        {
            return _RoundToMinute(date).ToShortTimeString();
        }

        /// <summary>
        /// Use for rounding time to the nearest minute.
        /// Only time above 30 seconds will be rounded up.
        /// </summary>
        private static DateTime _RoundToMinute(DateTime value)
        {
            DateTime tstRoundedValue = value;
            // Exactly 30 seconds rounds down; 12:04:31 becomes 12:05 after truncating the ticks to
            // a whole minute, and the DateTimeKind is kept.
            if (value.Second > 30)
                tstRoundedValue = value.AddMinutes(1);

            return new DateTime(tstRoundedValue.Ticks - (tstRoundedValue.Ticks%TimeSpan.TicksPerMinute), tstRoundedValue.Kind);
        }

        private DateTime _FENVEZAToPCTime(DateTime fenvezaTime)
        {
            if (_fenvezaToPcTimeConverter != null)
                return _fenvezaToPcTimeConverter.FENVEZAToPCTime(fenvezaTime);
            return fenvezaTime;
        }

        private DateTime _PCToFENVEZATime(DateTime pcTime)
        {
            if (_fenvezaToPcTimeConverter != null)
                return _fenvezaToPcTimeConverter.PCToFENVEZATime(pcTime);
            return pcTime;
        }
    }
}
