/*
 * Draws each trace of a transformation as a blue amplitude line across the current zoom window,
 * and adds wheel zoom, hover values, dragging and a window for editing trends. Data arrives in
 * item_dataChanged as a dictionary of segment index to one series per trace, either from the bound
 * TransformationItem's dataChanged event or when the DataContext is set. Each data arrival, wheel
 * zoom or change of the Overview's MaxValue or MinValue calls _Draw. _Draw walks the segments the
 * zoom window touches, gets each segment's slice and pixel spacing from _GetSamplesToDraw, scales
 * values into the canvas height and thins them to a few points per pixel column. OnApplyTemplate
 * must run first so the template parts exist; the trend window in _trendsPopout closes on logout,
 * on hiding outside recorder mode, or when the DataContext is cleared.
 */
#region

using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Localization;
using ralvaTra.Signum.Controls.Overviews;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using log4net;
using Toolbox.Utils;
using Path = System.Windows.Shapes.Path;

#endregion

namespace ralvaTra.Signum.Controls.Transformations
{
    public class TransformationDisplay : OverviewItem
    {
        #region Creators

        /// <summary>
        /// Dependency property so the template or a parent can bind the label column width; the
        /// drawing code here does not read it.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(TransformationDisplay));

        /// <summary>
        /// Overview whose MaxValue and MinValue set the vertical scale and whose Montage supplies
        /// the header; OnPropertyChanged redraws and rewires handlers whenever it is replaced.
        /// </summary>
        public static readonly DependencyProperty OverviewProperty =
            DependencyProperty.Register("Overview", typeof(Overview), typeof(TransformationDisplay));

        /// <summary>
        /// Selectable maximum amplitudes; _SetAmplitudes takes its selected value as the default or
        /// selects the overview's current maximum in it, then hands it to the item.
        /// </summary>
        public ValuesWithUnit MaxAmplitudes { get; set; }

        /// <summary>
        /// Minimum counterpart; _SetAmplitudes skips all minimum handling when this is null.
        /// </summary>
        public ValuesWithUnit MinAmplitudes { get; set; }

        static TransformationDisplay()
        {
            // Points the default style key at this type so the control takes its own theme style
            // and template, which supply the PART_ elements looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransformationDisplay),
                new FrameworkPropertyMetadata(typeof(TransformationDisplay)));
        }

        #endregion

        #region Members

        protected static readonly ILog _logger = LogManager.GetLogger(typeof(TransformationDisplay));
        /// <summary>
        /// OnApplyTemplate looks up the canvas and label grid in this control's template, while the
        /// text block, channel label and signal-unit label are looked up inside the template of
        /// PART_ContentControl.
        /// </summary>
        protected const string ElementCanvas = "PART_TraceCanvas";
        protected const string ElementTextBlock = "PART_TextBlock";
        protected const string ElementLabel = "PART_LabelGrid";
        protected const string ChannelsLabel = "PART_Channels";
        protected const string GridContentLabel = "PART_GridContent";
        protected const string SignalUnitLabel = "PART_SignalUnit";

        /// <summary>
        /// Outer drawing surface; each _Draw clears it and fills it with one or more inner canvases
        /// that hold the polylines.
        /// </summary>
        protected Canvas _canvas;
        protected TextBlock _textBlock;
        /// <summary>
        /// One text block shared as the tooltip of every polyline from the latest draw;
        /// text_ToolTipOpening rewrites its text for the hovered point.
        /// </summary>
        protected TextBlock _toolTipText;
        private Popup _singlechannelcontrol;
        protected Grid _labelGrid;
        protected Grid _contentGrid;
        protected ToggleButton _showTrend;
        protected TextBlock _signalUnitTextBlock;
        protected string _signalUnitText;
        /// <summary>
        /// The open trend window, or null; while it is non-null, _ShowTrendsPopout opens no second
        /// window.
        /// </summary>
        private Window _trendsPopout;
        /// <summary>
        /// Montage last written to the header, so _DrawLabelHeader can skip rewriting the labels on
        /// every redraw.
        /// </summary>
        protected Montage _lastOverviewMontage;
        protected TextBlock _channelsLabel;
        /// <summary>
        /// Segment index to one series per trace; the dictionary object is locked while it is read
        /// or replaced.
        /// </summary>
        protected Dictionary<int, List<FloatSerie>> TransformationData;
        #endregion

        #region Override

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _canvas = GetTemplateChild(ElementCanvas) as Canvas;
            // The text labels sit inside this content control's own template, so that template is
            // applied now to let FindName see them.
            var v = GetTemplateChild("PART_ContentControl") as ContentControl;
            v.ApplyTemplate();
            _textBlock = v.Template.FindName(ElementTextBlock, v) as TextBlock;
            _channelsLabel = v.Template.FindName(ChannelsLabel, v) as TextBlock;


            _singlechannelcontrol = GetTemplateChild("SingleChannelControlPopup") as Popup;
            _labelGrid = GetTemplateChild(ElementLabel) as Grid;
            _showTrend = GetTemplateChild("PART_TrendSettingsButton") as ToggleButton;

            // This handler and the SizeChanged one below are detached again in
            // _CleanupTransformationDisplay.
            _showTrend.PreviewMouseLeftButtonDown += _showTrend_PreviewMouseLeftButtonDown;

            _contentGrid = GetTemplateChild(GridContentLabel) as Grid;

            _labelGrid.SizeChanged += _labelGrid_SizeChanged;

            _signalUnitTextBlock = v.Template.FindName(SignalUnitLabel, v) as TextBlock;
        }
        

        private void _labelGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fits the trend button to the label grid's height: below 83 it is hidden, below 152
            // it is 26 high, otherwise 96 high; a 100-high grid gets the 26-high button.
            if (e.NewSize.Height < 83)
            {
                _showTrend.Visibility = Visibility.Collapsed;
            }
            else if (e.NewSize.Height < 152)
            {
                _showTrend.Visibility = Visibility.Visible;
                _showTrend.Height = 26;
            }
            else
            {
                _showTrend.Visibility = Visibility.Visible;
                _showTrend.Height = 96;
            }
        }

        #endregion

        #region Events

        private void _showTrend_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Logged-out users get nothing, and the press is marked handled so it goes no further.
            if (!State.IsLoggedIn)
            {
                e.Handled = true;
                return;
            }

            _ShowTrendsPopout();
            
            // Marked handled here as well, so the press does not go on to the button after the
            // window opens.
            e.Handled = true;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // A right-click anywhere on the display opens the same trend window, again only when
            // logged in.
            if (!State.IsLoggedIn)
            {
                e.Handled = true;
                return;
            }

            _ShowTrendsPopout();
            
            base.OnMouseRightButtonDown(e);
        }

        private void _ShowTrendsPopout()
        {
            // Only one trend window at a time: any existing reference stops here until
            // _trendsPopoutClosing clears it.
            if (_trendsPopout != null || _trendsPopout?.IsVisible == true)
                return;
            var item = DataContext as TransformationItem;
            if (item == null) 
                return;
            // The montage view model receives the result of Clone on the overview's montage rather
            // than the montage object the display draws from.
            item.MontageViewModel.SelectedMontage = item.Overview.Montage.Clone();
            _trendsPopout = new Window();
            _trendsPopout.Height = 700;
            _trendsPopout.Width = 900;
            _trendsPopout.WindowStyle = WindowStyle.ToolWindow;
            _trendsPopout.Title = Strings.EditTrendString + " - " + item.SelectedTransformation.Name;
            _trendsPopout.Closing += _trendsPopoutClosing;
            // The window shows the TransformationItem itself; the resource selector named
            // TrendsPopupSelector picks the template that renders it.
            _trendsPopout.Content = item;
            _trendsPopout.ContentTemplateSelector =
                (DataTemplateSelector) TryFindResource("TrendsPopupSelector");
            // Owned by the window hosting this control, so it stays above that window; Show opens
            // it without blocking.
            _trendsPopout.Owner = Window.GetWindow(this);
            _trendsPopout.Show();

            if (State != null)
            {
                // Removed before adding so repeated opening never subscribes the handler twice.
                State.PropertyChanged -= _State_PropertyChanged;
                State.PropertyChanged += _State_PropertyChanged;
            }
        }

        private void _State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Closes the trend window once the state reports a logout; Dispatcher.Invoke runs
            // Close on the application dispatcher's thread, whichever thread raised the
            // notification.
            if (e.PropertyName.Equals("IsLoggedIn"))
            {
                var state = sender as SignumStateManager;
                if (state != null && !state.IsLoggedIn)
                {
                    if (_trendsPopout != null)
                    {
                        Application.Current.Dispatcher.Invoke(_trendsPopout.Close);
                        state.PropertyChanged -= _State_PropertyChanged;
                    }
                }
            }
        }

        private void _trendsPopoutClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the field lets _ShowTrendsPopout open a new window; both handlers are
            // detached so neither fires again for this window.
            if (_trendsPopout != null)
                _trendsPopout.Closing -= _trendsPopoutClosing;
            _trendsPopout = null;

            if (State != null)
                State.PropertyChanged -= _State_PropertyChanged;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Marked handled so the wheel zooms this trace instead of bubbling on to parent
            // controls.
            e.Handled = true;
            var item = DataContext as TransformationItem;

            if (item == null)
                return;

            // Wheel down doubles the displayed maximum and wheel up halves it, so 100 becomes 200
            // or 50; the value is read from Overview but set through the item.
            if (e.Delta < 0)
            {
                //Zoom Out
                var maxValue = Overview.MaxValue*2;
                item.SetMaxValue(maxValue);
            }
            else
            {
                //Zoom In
                var maxValue = Overview.MaxValue*0.5;
                item.SetMaxValue(maxValue);
            }

            // The hook runs before the redraw so a derived display can adjust the new maximum
            // first.
            _CheckMaxValues();
            _Draw();
        }

        /// <summary>
        /// Empty here; derived displays override it to check the maximum after a wheel zoom.
        /// </summary>
        protected virtual void _CheckMaxValues()
        {
        }

        protected override void _Draw()
        {
            var stopWatch = Stopwatch.StartNew();

            // A control that has not been laid out has no height to scale into, so nothing is
            // drawn.
            if (double.IsNaN(ActualHeight) || ActualHeight < 1)
                return;

            #region Set Labels

            // Header labels are refreshed even when there is no trace data yet.
            _DrawLabelHeader();

            #endregion

            if (_canvas == null || TransformationData == null)
                return;

            var samples = 0;
            lock (TransformationData)
            {
                if (TransformationData.Count == 0)
                    return;

                // The number of series stored for segment 0 is taken as the number of traces, and
                // every segment is then indexed with the same trace numbers.
                samples = TransformationData[0].Count;
            }

            // Segment layout and zoom window come from the base class; without either, times
            // cannot be mapped to pixels.
            var serieSegments = _Segments;
            if (serieSegments == null || _currentZoom == null)
                return;
            // The old drawing is removed before the empty-segment check, so a redraw with no
            // segments leaves a blank canvas; a fresh tooltip text block is made for this draw.
            _canvas.Children.Clear();
            _toolTipText = new TextBlock();
            if (serieSegments.Count == 0)
                return;

            // Polylines go into an inner canvas of the same size, which is added to _canvas after
            // the loop; _StartNewPolyLine adds and replaces it when a line grows long.
            var canvas = new Canvas();
            canvas.Height = _canvas.ActualHeight;
            canvas.Width = _canvas.ActualWidth;

            // The zoom window is stored in recorded seconds and turned into DateTime values;
            // GetLastSegment maps each end to the index of the segment holding it, and every
            // segment from first to last inclusive is drawn.
            var startTime = serieSegments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime);
            var endTime =
                serieSegments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime + _currentZoom.ZoomDuration);
            int firstSegment;
            bool endSegment2;
            serieSegments.GetLastSegment(startTime, out firstSegment, out endSegment2);
            int lastSegment;
            serieSegments.GetLastSegment(endTime, out lastSegment, out endSegment2);
            for (var i = 0; i < samples; i++)
            {
                // Holds the last y value drawn. Each new segment's polyline starts there, which
                // joins segments; the first one of each trace starts at 0.
                var preMa = 0.0;
                for (var segmentIndex = firstSegment; segmentIndex <= lastSegment; segmentIndex++)
                {
                    double startPixel, pixelsPrSample, sampleRate;
                    var list = _GetSamplesToDraw(serieSegments, i, startTime, endTime, segmentIndex,
                        out startPixel, out pixelsPrSample, out sampleRate);

                    #region drawing

                    // A new polyline for each trace in each segment; _StartNewPolyLine may split
                    // it further.
                    var text = new Polyline();
                    text.ToolTip = _toolTipText;
                    text.ToolTipOpening += text_ToolTipOpening;
                    var c = Colors.DodgerBlue;

                    text.Stroke = new SolidColorBrush(c);
                    text.StrokeThickness =1;

                    // Pixels per value unit, negative because canvas y grows downward: a 200-high
                    // canvas with range 0 to 100 gives -2, so a value of 50 lands at y = -100,
                    // above the zero line.
                    var shiftY = -1*_canvas.ActualHeight/(Overview.MaxValue - Overview.MinValue);
                    var previousX = int.MinValue;
                    var pointList = new List<Point>();
                    // The line starts at startPixel with the last y of the previous segment, and
                    // each sample then moves right by pixelsPrSample.
                    pointList.Add(new Point(startPixel, preMa));
                    startPixel += pixelsPrSample;
                    foreach (var f in list)
                    {
                        preMa = f*shiftY;

                        pointList.Add(new Point(startPixel, preMa));
                        startPixel += pixelsPrSample;
                    }
                    var maxMinPointList = new List<Point>();
                    // Thins the points per pixel column, found by rounding X: a column with
                    // several points keeps only its first, lowest y, highest y and last, each
                    // once, so spikes survive at about four points per pixel. For y values -5,
                    // -20, -2, -8 in one column the output is -5, -20, -2, -8; the lowest y is the
                    // largest value on screen.
                    for (var index = 0; index < pointList.Count; index++)
                    {
                        var point = pointList[index];
                        var currentX = (int) (point.X + 0.5);
                        // A column is flushed only when a point from a new column arrives; that
                        // point then opens the next group.
                        if (currentX != previousX)
                        {
                            if (maxMinPointList.Count == 0)
                            {
                                //last group only contains one point,
                                //avoid getting first/Maxy/minY/lastY
                                text.Points.Add(point);
                            }
                            else
                            {
                                var chosenPoints = new List<Point>();

                                //add first point
                                chosenPoints.Add(maxMinPointList.First());
                                //add minY
                                var minY = maxMinPointList.Min(element => element.Y);
                                var minYPoint = maxMinPointList.First(x => x.Y <= minY);
                                // IndexOf compares Point values, so a point equal to one already
                                // chosen, such as a first point that is also the minimum, is not
                                // added twice.
                                if (chosenPoints.IndexOf(minYPoint) < 0)
                                    chosenPoints.Add(minYPoint);
                                //add maxY
                                var maxY = maxMinPointList.Max(element => element.Y);
                                var maxYPoint = maxMinPointList.First(x => x.Y >= maxY);
                                if (chosenPoints.IndexOf(maxYPoint) < 0)
                                    chosenPoints.Add(maxYPoint);
                                //add last point
                                if (chosenPoints.IndexOf(maxMinPointList.Last()) < 0)
                                    chosenPoints.Add(maxMinPointList.Last());

                                foreach (var chosenPoint in chosenPoints)
                                {
                                    text.Points.Add(chosenPoint);
                                }
                                maxMinPointList.Clear();
                                maxMinPointList.Add(point);
                                // Past 1000 points the line is closed off and a new one begun,
                                // keeping each polyline's size bounded.
                                if (text.Points.Count > 1000)
                                {
                                    _StartNewPolyLine(ref canvas, ref text);
                                }
                            }
                            previousX = currentX;
                        }
                        else
                        {
                            maxMinPointList.Add(point);
                        }
                    }

                    // Frozen once complete; a frozen point collection can no longer be changed.
                    text.Points.Freeze();
                    // Places the polyline so its y = 0 sits at the value zero: the fraction is
                    // max/(max - min), giving 1 for 0..100 (zero at the bottom) and 0.5 for
                    // -100..100 (zero halfway down).
                    var fenvezaYPercent = 1 - (0 - Overview.MinValue)/(Overview.MaxValue - Overview.MinValue);
                    Canvas.SetTop(text, fenvezaYPercent*_canvas.ActualHeight);

                    canvas.Children.Add(text);

                    #endregion
                }
            }
            _canvas.Children.Add(canvas);

            stopWatch.Stop();

            _logger.Debug(string.Format("Drawing Median Amplitude took: {0} milliseconds",
                stopWatch.ElapsedMilliseconds));
        }

        /// <summary>
        /// Returns one trace's samples from one segment that fall inside the zoom window, plus
        /// their start pixel and pixel step; an empty list with startPixel 0 and step 1 means
        /// nothing to draw, also when the series reports a sampling rate of 0.
        /// </summary>
        protected List<float> _GetSamplesToDraw(Segments segments, int trace, DateTime startTime,
            DateTime endTime, int segmentIndex, out double startPixel, out double pixelsPrSample,
            out double serieSamplingRate)

        {
            var res = new List<float>();
            startPixel = 0;
            pixelsPrSample = 1;
            serieSamplingRate = 0;
            // Locks the same dictionary object as _Draw and item_dataChanged.
            lock (TransformationData)
            {
                if (!TransformationData.ContainsKey(segmentIndex))
                    return res;

                var serie = TransformationData[segmentIndex][trace];
                if (serie.SamplingRate == 0)
                    return res;

                serieSamplingRate = serie.SamplingRate;
                var deltaT = 1.0 / serieSamplingRate;
                var expectedStartSample = 0U;

                var segmentStartTime = segments.GetStartTime(segmentIndex);

                var segmentEndTime = segments.GetEndTime(segmentIndex);

                // Clips the window to the segment: the later of the two starts and the earlier of
                // the two ends.
                var overallEndTime = endTime.Min(segmentEndTime);
                var overallRecordedEndTime = segments.DateTime2RecordedSeconds(overallEndTime);

                var overallStartTime = startTime.Max(segmentStartTime);
                var overallRecordedStartTime = segments.DateTime2RecordedSeconds(overallStartTime);

                // Pixels per second times seconds per sample: a 1000-pixel grid showing 100 s
                // gives 10 px/s, and at 2 samples/s each sample is 5 px apart.
                var fenvezaPanelWidth = _contentGrid.ActualWidth;
                var fenvezaInterval = fenvezaPanelWidth / _currentZoom.ZoomDuration.TotalSeconds;
                pixelsPrSample = fenvezaInterval /serie.SamplingRate;
                startPixel = _GetDataStartPixel(overallRecordedStartTime);
                // Index of the first sample inside the window, counted from the segment start: 30
                // s in at 2 samples/s gives sample 60, and the cast drops any fraction.
                var getStart = (uint)(expectedStartSample +
                                      ((overallStartTime - segmentStartTime).TotalSeconds / deltaT));
                //last time in current window is outside current segment
                if (getStart >= serie.Count)
                    return res;

                // The window length in samples, capped by what the series holds after getStart and
                // truncated to a whole count.
                var numSamples = (uint) Math.Min(serie.Count - getStart,
                    (overallEndTime - overallStartTime).TotalSeconds/deltaT);

                res = serie.GetRange((int)getStart, (int)numSamples);
                return res;
            }
        }

        /// <summary>
        /// Rewrites the montage name, one channel name per line, and the signal unit, but only when
        /// forced or when the montage no longer equals the one last drawn; the unit text therefore
        /// changes only then.
        /// </summary>
        protected virtual void _DrawLabelHeader(bool force = false)
        {
            if (_textBlock == null || Overview == null || Overview.Montage == null)
                return;
            if (!force && Overview.Montage.Equals(_lastOverviewMontage))
                return;
            _lastOverviewMontage = Overview.Montage;
            _textBlock.Text = Overview.Montage.Name;
            if (_channelsLabel == null)
                return;
            // Every channel name is followed by a newline, the last one included.
            _channelsLabel.Text = "";
            foreach (var channel in Overview.Montage.Traces)
            {
                _channelsLabel.Text += channel.Name + "\n";
            }

            if (_signalUnitTextBlock != null)
            {
                _signalUnitTextBlock.Text = _signalUnitText;
            }
        }

        /// <summary>
        /// Finishes the current polyline as _Draw does, adds it and its canvas to _canvas, then
        /// hands back through the refs a new empty canvas and a line with the same tooltip and
        /// stroke, which the caller keeps filling.
        /// </summary>
        private void _StartNewPolyLine(ref Canvas canvas, ref Polyline polyLine)
        {
            var fenvezaYPercent = 1 - (0 - Overview.MinValue) / (Overview.MaxValue - Overview.MinValue);
            Canvas.SetTop(polyLine, fenvezaYPercent * _canvas.ActualHeight);
            polyLine.Points.Freeze();
            canvas.Children.Add(polyLine);
            _canvas.Children.Add(canvas);
            canvas = new Canvas();
            canvas.Height = _canvas.ActualHeight;
            canvas.Width = _canvas.ActualWidth;

            polyLine = new Polyline();
            polyLine.ToolTip = _toolTipText;
            polyLine.ToolTipOpening += text_ToolTipOpening;
            polyLine.Stroke = new SolidColorBrush(Colors.DodgerBlue);
            polyLine.StrokeThickness = 1;
        }

        /// <summary>
        /// Turns the mouse's y within the hovered polyline, whose origin sits on the zero line,
        /// back into a value by dividing by the draw scale: with a scale of -2, y = -100 reads as
        /// 50.0 µV.
        /// </summary>
        protected virtual void text_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var pos = Mouse.GetPosition(sender as Polyline);
            var shiftY = -1 * _canvas.ActualHeight / (Overview.MaxValue - Overview.MinValue);
            _toolTipText.Text = "Median Amplitude = " + string.Format("{0:f1} µV", pos.Y / shiftY);
        }

        #endregion

        #region Collections

        #endregion

        #region Properties

        public double LabelWidth
        {
            get { return (double) GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }

        public Overview Overview
        {
            get { return (Overview) GetValue(OverviewProperty); }
            set { SetValue(OverviewProperty, value); }
        }

        /// <summary>
        /// Reacts to three properties; any exception here is stored in State.Error instead of
        /// escaping.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            try
            {
                if (e.Property == OverviewProperty)
                {
                    // A new Overview is drawn at once, and the handlers on it and its montage are
                    // removed before being added so none runs twice.
                    _Draw();

                    if (Overview != null && Overview.Montage != null)
                    {
                        Overview.PropertyChanged -= Overview_PropertyChanged;
                        Overview.PropertyChanged += Overview_PropertyChanged;

                        Overview.Montage.PropertyChanged -= Montage_PropertyChanged;
                        Overview.Montage.PropertyChanged += Montage_PropertyChanged;
                    }
                }
                else if (e.Property == DataContextProperty)
                {
                    // A cleared DataContext detaches the old item's data handler and cleans up the
                    // display, which includes closing any trend window.
                    if (e.OldValue != null && e.NewValue == null)
                    {
                        //Deleted
                        var item = e.OldValue as TransformationItem;
                        if (item != null)
                            item.dataChanged -= item_dataChanged;
                        _CleanupTransformationDisplay();
                    }

                    // A new item is wired up, its amplitude lists prepared, and its current data
                    // passed straight to item_dataChanged, which stores it and draws.
                    var transformItem = DataContext as TransformationItem;
                    if (transformItem != null)
                    {
                        transformItem.dataChanged -= item_dataChanged;
                        transformItem.dataChanged += item_dataChanged;
                        _SetAmplitudes(transformItem);
                        item_dataChanged(transformItem.TransformationData);
                    }

                    _SetSignalUnit(transformItem);
                }
                else if (e.Property == IsVisibleProperty && !IsVisible && _trendsPopout != null && State != null && !State.IsRecorder)
                {
                    // Hiding the display closes the trend window unless the state is a recorder.
                    Application.Current.Dispatcher.Invoke(_trendsPopout.Close);
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// A maximum of zero (within Single.Epsilon) is replaced by the list's selected default,
        /// and any other maximum is selected in the list; the minimum follows the same pattern when
        /// a minimum list exists, using the rule in _ShouldSetOverviewMinValue. Errors are logged,
        /// and what was already set stays.
        /// </summary>
        protected virtual void _SetAmplitudes(TransformationItem item)
        {
            try
            {
                if (Math.Abs(item.Overview.MaxValue - 0.0) < Single.Epsilon)
                {
                    item.Overview.SetMaxValue(GetDefaultOverviewMaxValue());
                }
                else
                {
                    MaxAmplitudes.Select(item.Overview.MaxValue);
                }
                
                if (MinAmplitudes != null)
                {
                    if (_ShouldSetOverviewMinValue(item))
                    {
                        item.Overview.SetMinValue(GetDefaultOverviewMinValue());
                    }
                    MinAmplitudes.Select(item.Overview.MinValue);

                }
                // The item receives both lists, a null minimum list included.
                item.SetAmplitudes(MaxAmplitudes, MinAmplitudes);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// True when the minimum is zero, or when it is negative for a non-AC transformation and
        /// RemoveNegativeValues on the minimum list returns true; that call runs only when the
        /// first two conditions hold. A DC minimum of -50 is reset only if RemoveNegativeValues
        /// returns true.
        /// </summary>
        protected bool _ShouldSetOverviewMinValue(TransformationItem item)
        {
            return (
                       item.Overview.MinValue < 0 && 
                       !item.ACTransformation && 
                       MinAmplitudes.RemoveNegativeValues()
                   ) || 
                   Math.Abs(item.Overview.MinValue - 0.0) < Single.Epsilon;
        }

        /// <summary>
        /// Only MaxValue and MinValue trigger a redraw, since they set the vertical scale.
        /// </summary>
        protected virtual void Overview_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaxValue")
            {
                _Draw();
            }
            else if (e.PropertyName == "MinValue")
            {
                _Draw();
            }
        }

        /// <summary>
        /// A null item leaves the previous unit text in place, and the text reaches the screen only
        /// when _DrawLabelHeader next rewrites the header.
        /// </summary>
        protected virtual void _SetSignalUnit(TransformationItem item)
        {
            if (item != null)
            {
                _signalUnitText = item.SignalUnit;
            }
        }

        /// <summary>
        /// Detaches the handlers this control added to the overview, montage, template parts and
        /// state, and closes the trend window; closing raises Closing, which clears _trendsPopout.
        /// Errors are only logged.
        /// </summary>
        protected virtual void _CleanupTransformationDisplay()
        {
            try
            {
                _ClearToolTip();
                if (Overview != null)
                {
                    Overview.PropertyChanged -= Overview_PropertyChanged;
                }
                if (Overview != null && Overview.Montage != null)
                {
                    Overview.Montage.PropertyChanged -= Montage_PropertyChanged;
                }
                if (_showTrend != null)
                {
                    _showTrend.PreviewMouseLeftButtonDown -= _showTrend_PreviewMouseLeftButtonDown;
                }

                if (_labelGrid != null)
                {
                    _labelGrid.SizeChanged -= _labelGrid_SizeChanged;
                }
                if (_trendsPopout != null)
                {
                    _trendsPopout.Close();
                    State.PropertyChanged -= _State_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// Stores the new dictionary while holding its lock and then redraws; errors are only
        /// logged.
        /// </summary>
        protected virtual void item_dataChanged(Dictionary<int, List<FloatSerie>> data)
        {
            try
            {
                lock (data)
                {
                    TransformationData = data;
                }
                _Draw();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void Montage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A rename forces the header to be rewritten, since _DrawLabelHeader otherwise skips a
            // montage equal to the last one drawn.
            if (e.PropertyName == "Name")
            {
                _DrawLabelHeader(true);
            }
        }

        /// <summary>
        /// Offset of a recorded time from the zoom start, scaled by grid width over zoom length; a
        /// time at or before the start maps to 0. With start 100 s, length 50 s and width 500, 110
        /// s gives 100 px.
        /// </summary>
        protected override double _GetDataStartPixel(TimeSpan time)
        {
            double ret = 0;

            if (time > _currentZoom.ZoomStartTime)
            {
                ret = (time - _currentZoom.ZoomStartTime).TotalSeconds*_contentGrid.ActualWidth/
                      _currentZoom.ZoomDuration.TotalSeconds;
            }

            return ret;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A click hides the value tooltip before the base handling runs.
            _ClearToolTip();
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _ClearToolTip();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Left-dragging while the pointer's x relative to the content grid is under the label
        /// grid's width starts a drag carrying this control under the format DragDropTrend;
        /// DoDragDrop returns only when the drag ends. Otherwise, inside the content grid, the
        /// item's value at the hovered time is shown as a tooltip.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            Point clickPoint = e.GetPosition(_contentGrid);

            if (e.LeftButton == MouseButtonState.Pressed && clickPoint.X < _labelGrid.ActualWidth)
            {
                var data = new DataObject("DragDropTrend", this);
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            }
            else if (clickPoint.X >= 0 && clickPoint.X < _contentGrid.ActualWidth)
            {
                try
                {
                    var fenvezaTime = PositionToExamTime(clickPoint.X);
                    if (fenvezaTime != DateTime.MinValue)
                    {
                        string currentValue =
                            (DataContext as TransformationItem).GetCurrentNumericalValue(fenvezaTime);
                        // An empty value leaves any open tooltip as it is.
                        if (!string.IsNullOrEmpty(currentValue))
                            _ShowToolTip(currentValue, clickPoint);
                    }
                }
                catch (Exception ex)
                {
                    _ClearToolTip();
                    _logger.Error("Error displaying ToolTip", ex);
                }
            }
        }

        /// <summary>
        /// Fraction of grid width times zoom length gives seconds, which Segments.Step advances
        /// from the exam start, or from the zoom start when that is not zero; x 250 on a 500-wide
        /// grid with a 60 s zoom steps 30 s. DateTime.MinValue means no zoom, no segments or an
        /// error, and results before the exam start are raised to it.
        /// </summary>
        public DateTime PositionToExamTime(double xPixel)
        {
            try
            {
                DateTime fenvezaTime = DateTime.MinValue;
                double graphDuration;
                if (_currentZoom != null)
                {
                    graphDuration = _currentZoom.ZoomDuration.TotalSeconds;
                }
                else
                    return fenvezaTime;

                if (State.Segments == null || State.Segments.Count == 0)
                    return fenvezaTime;

                double seconds = xPixel/_contentGrid.ActualWidth*_currentZoom.ZoomDuration.TotalSeconds;
                if (_currentZoom.ZoomStartTime == TimeSpan.Zero)
                {
                    fenvezaTime = State.Segments.Step(State.Segments.ExamStartTime, seconds.FromSeconds());
                }
                else
                {
                    var startTime = State.Segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime);
                    fenvezaTime = State.Segments.Step(startTime, seconds.FromSeconds());
                }

                if (fenvezaTime < State.Segments.ExamStartTime)
                {
                    return State.Segments.ExamStartTime;
                }

                return fenvezaTime;
            }
            catch (Exception e)
            {
                _logger.Error("Converting pixel position to FENVEZA time failed", e);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Virtual so derived displays can supply another default; here it is the selected entry of
        /// MaxAmplitudes.
        /// </summary>
        public virtual double GetDefaultOverviewMaxValue()
        {
            return MaxAmplitudes.SelectedValue.Value;
        }

        /// <summary>
        /// Same for the minimum, from the selected entry of MinAmplitudes.
        /// </summary>
        public virtual double GetDefaultOverviewMinValue()
        {
            return MinAmplitudes.SelectedValue.Value;
        }

        /// <summary>
        /// Creates the tooltip once and keeps it in ToolTip; each call sets its text and moves it
        /// 10 px right of and below the pointer, relative to the content grid.
        /// </summary>
        private void _ShowToolTip(string currentValue, Point position)
        {
            var tip = ToolTip as ToolTip;
            if (tip == null)
            {
                tip = new ToolTip();
                ToolTip = tip;
                ToolTipService.SetShowDuration(this, int.MaxValue);
                ToolTipService.SetPlacementTarget(_contentGrid, _contentGrid);
                ToolTipService.SetPlacement(this, PlacementMode.RelativePoint);
            }
            tip.Content = currentValue;
            tip.PlacementTarget = _contentGrid;
            tip.Placement = PlacementMode.RelativePoint;
            tip.IsOpen = true;
            tip.HorizontalOffset = position.X + 10;
            tip.VerticalOffset = position.Y + 10;
        }

        /// <summary>
        /// Closing and removing the tooltip makes the next _ShowToolTip build a new one.
        /// </summary>
        private void _ClearToolTip()
        {
            var tip = ToolTip as ToolTip;
            if (tip != null)
            {
                tip.IsOpen = false;
                ToolTip = null;
            }
        }

        #endregion
    }
}
