/*
 * Draws live trace data from a queue of display-packet batches that a 50 ms dispatcher timer
 * drains on the UI thread. Wave data goes through the inherited bitmap pipeline, and the
 * overridden hooks limit erasing and copying to full-height column rectangles between each batch's
 * first and last points. Numeric series appear as text labels on a template canvas, and
 * _labelBounds mirrors those labels for overlap checks and per-trace count limits. Montage changes
 * and resizes discard queued packets and all labels. Once that happens, a pending _flush makes the
 * next tick drop whatever it dequeued.
 */
using log4net;
using Toolbox.PellaNix.ImageProc;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;
using Toolbox.VideoControl;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using DisplayTypes = ralvaTra.Signum.Data.Packets.DisplaySerie.DisplayTypeFlag;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class OnlineTraceView2 : TraceView
    {
        /// <summary>
        /// Stays null until OnApplyTemplate finds the template part; numeric drawing returns early
        /// and clearing does nothing while it is null.
        /// </summary>
        private Canvas _canvas = null;
        private static ILog _logger = LogManager.GetLogger(typeof(OnlineTraceView2));
        /// <summary>
        /// Each queue item is one batch of packets. A batch holding only a DisplayPacketNotify ends
        /// one drain of the queue without being drawn.
        /// </summary>
        public static readonly DependencyProperty OnlinePacketsProperty = DependencyProperty.Register("OnlinePackets", typeof(ConcurrentQueue<DisplayPacket[]>), typeof(OnlineTraceView2));
        public ConcurrentQueue<DisplayPacket[]> OnlinePackets
        {
            get => (ConcurrentQueue<DisplayPacket[]>)GetValue(OnlinePacketsProperty);
            set => SetValue(OnlinePacketsProperty, value);
        }

        /// <summary>
        /// Read as Units[0][series Index] to append a unit to numeric labels.
        /// </summary>
        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register("Units", typeof(string[][]), typeof(OnlineTraceView2));
        public string[][] Units
        {
            get => (string[][])GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _canvas = GetTemplateChild("PART_NumericalCanvas") as Canvas;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The view is resized before the base class handles the property change.
                if (e.Property == TraceViewsizeProperty)
                {
                    _ResizeDisplay();
                }
                base.OnPropertyChanged(e);

                // Hiding the view resets TraceViewSize to an empty Size, and a view without
                // display info is treated the same way. Showing it resizes only when display info
                // exists.
                if (e.Property == IsVisibleProperty)
                {
                    if (IsVisible && DisplayService != null && DisplayService.DisplayInfo != null)
                    {
                        _ResizeDisplay();
                    }
                    else
                    {
                        TraceViewSize = new Size();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed to the error handler service instead of escaping the
                // property-change callback.
                ServiceContainer.Current.GetService<IErrorHandler>().Error = ex;
            }
        }

        protected override void _StartResizeTimer()
        {
            // No resize is scheduled while hidden; _OnResize also zeroes the size in that state.
            if (!IsVisible)
            {
                return;
            }
            base._StartResizeTimer();
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            // Labels and queued packets from the old montage are dropped before the base class
            // reacts to the new one.
            if (e.InfoType == InfoTypes.MontageInfo)
            {
                _ClearNumericalData();

                _EmptyOnlinePackets();
            }
            base._InfoChanged(sender, e);
        }

        private void _ClearNumericalData()
        {
            // Remove all numerical traces
            if (_canvas != null && _canvas.Children != null)
            {
                // The canvas and _labelBounds are cleared together so the bookkeeping never refers
                // to labels no longer shown.
                _canvas.Children.Clear();
            }
            if (_labelBounds != null)
            {
                _labelBounds.Clear();
            }
        }

        private void _EmptyOnlinePackets()
        {
            // The flag is set at once, but the queue is emptied later on the dispatcher. Any
            // batches the next tick has already dequeued are thrown away because of the flag.
            _flush = true;
            //clear packets
            Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        while (OnlinePackets != null &&
                               OnlinePackets.TryDequeue(out _)) ;
                    }));
        }

        /// <summary>
        /// Volatile so that a write made outside the UI thread is seen by the timer tick.
        /// </summary>
        private volatile bool _flush;

        //Override wich part should be optimized by deleting
        protected Int32Rect[] _GetEraseRect(IPacket[] packets)
        {
            //Can't erase the data we don't know
            if (packets == null || packets.Length == 0)
            {
                return base._GetUpdateDataRect(packets);
            }

            var firstPacket = packets.OfType<DisplayPacket>().First();
            var lastPacket = packets.OfType<DisplayPacket>().Last();

            //only deleted if slow display is not used
            if (!firstPacket.Any(x => x.On && x.DisplayType == DisplayTypes.WAVE))
            {
                return base._GetUpdateDataRect(packets);
            }

            // Among the active WAVE series of the first packet, the one with the highest sampling
            // rate supplies startX.
            var maxSamplingRate = firstPacket.Where(x => x.On && x.DisplayType == DisplayTypes.WAVE).Max(x => x.SamplingRate);
            var largestWave = firstPacket.FirstOrDefault(x => x.On && x.DisplayType == DisplayTypes.WAVE && x.SamplingRate == maxSamplingRate);

            maxSamplingRate = lastPacket.Max(x => x.SamplingRate);
            var lastWave = lastPacket.FirstOrDefault(x => x.On && x.DisplayType == DisplayTypes.WAVE && x.SamplingRate == maxSamplingRate);
            //also refresh full if no wave to erase
            if (largestWave == null || lastWave == null)
            {
                return base._GetUpdateDataRect(packets);
            }

            var rects = new List<Int32Rect>();

            // Casting to int truncates the pixel positions.
            int startX = (int)largestWave.FirstPoint.X;
            int stopX = (int)lastWave.GetLastPoint(true).X;

            //nothing to erase => give up!
            if (stopX != startX)
            {
                stopX = _AddRectToList(rects, startX, stopX);
            }

            return rects.ToArray();
        }

        /// <summary>
        /// Adds full-height rects covering startX to stopX, padded 5 px on the right, skipping any
        /// rect already in the list. When stopX &lt; startX, the span runs past the right edge and
        /// two rects are added. With a width of 800, start 780 and stop 20, they are (780,0,20,h)
        /// and (0,0,25,h). Otherwise, start 100 and stop 798 gives 803, clamped to 800, which makes
        /// (100,0,700,h). Returns the padded stopX.
        /// </summary>
        private int _AddRectToList(List<Int32Rect> list, int startX, int stopX)
        {
            if (stopX < startX)
            {
                //small part needs updates
                stopX += 5;
                var tmp = new Int32Rect(startX, 0, (int)(_scaledSize.Width - startX), (int)_scaledSize.Height);
                if (!list.Contains(tmp))
                {
                    list.Add(tmp);
                }
                tmp = new Int32Rect(0, 0, stopX, (int)_scaledSize.Height);
                if (!list.Contains(tmp))
                {
                    list.Add(tmp);
                }
            }
            else
            {
                stopX += 5;
                if (stopX > _scaledSize.Width)
                {
                    stopX = (int)_scaledSize.Width;
                }

                var tmp = new Int32Rect(startX, 0, stopX - startX, (int)_scaledSize.Height);
                if (!list.Contains(tmp))
                {
                    list.Add(tmp);
                }
            }
            return stopX;
        }

        /// <summary>
        /// Makes one rect per series index, from that series' first point in the first packet to
        /// its last point in the last packet. The count comes from the first packet, so the last
        /// packet needs at least as many series. Identical spans collapse into one rect.
        /// </summary>
        protected override Int32Rect[] _GetUpdateDataRect(IPacket[] packets)
        {
            if (packets == null || packets.Length == 0)
            {
                return base._GetUpdateDataRect(packets);
            }
            //Can't erase the data we don't know

            var firstPacket = packets.First() as DisplayPacket;
            var lastPacket = packets.Last() as DisplayPacket;

            int min = firstPacket.Count;
            var rects = new List<Int32Rect>();
            for (int i = 0; i < min; i++)
            {
                int startX = (int)firstPacket[i].FirstPoint.X;
                int stopX = (int)lastPacket[i].GetLastPoint(true).X;

                _AddRectToList(rects, startX, stopX);
            }
            return rects.ToArray();
        }

        protected override void _PrepareMapForDrawing()
        {

        }

        /// <summary>
        /// Scratch buffer for bitmap writes; it grows to the largest rect area seen and is never
        /// shrunk.
        /// </summary>
        uint[] _updateMap = new uint[0];
        /// <summary>
        /// Kept in insertion order, so the first entry for a trace is its oldest label;
        /// _ReduceNumberOfLabelsDownTo relies on that.
        /// </summary>
        private readonly LinkedList<LabelBoundsEntry> _labelBounds = new LinkedList<LabelBoundsEntry>();

        public OnlineTraceView2()
        {
            // Ticks every 50 ms on the dispatcher. The timer starts in the constructor and again
            // on Loaded, and stops on Unloaded.
            _drawingTimer = new DispatcherTimer();
            _drawingTimer.Tick += _drawingTimer_Tick;
            _drawingTimer.Interval = TimeSpan.FromMilliseconds(50);
            _drawingTimer.IsEnabled = true;
            _drawingTimer.Start();
            Loaded += (s, e) => _drawingTimer.Start();
            Unloaded += (s, e) => _drawingTimer.Stop();
        }

        /// <summary>
        /// Set to 1 while a tick is drawing and 0 otherwise, and switched with Interlocked.
        /// </summary>
        private int _isDrawing = 0;
        private DispatcherTimer _drawingTimer;
        /// <summary>
        /// The label limit from the last computation; any change clears every numeric label.
        /// </summary>
        private int _oldMaxNumberOfLabels;

        private void _drawingTimer_Tick(object sender, EventArgs e)
        {
            // CompareExchange returns the previous value, so 1 means another tick is still drawing
            // and this one is skipped.
            if (Interlocked.CompareExchange(ref _isDrawing, 1, 0) == 1)
            {
                return;
            }

            try
            {
                var packetsToDraw = new List<DisplayPacket>();
                // Dequeues batches until the queue is empty or a notify batch arrives. That notify
                // batch is consumed and not drawn, and later batches wait for the next tick.
                while (OnlinePackets != null && OnlinePackets.TryDequeue(out var packets))
                {
                    if (packets.Length == 1 && packets[0] is DisplayPacketNotify)
                    {
                        break;
                    }

                    packetsToDraw.AddRange(packets);
                }

                // A pending flush discards everything dequeued in this tick and resets the flag.
                if (_flush)
                {
                    _flush = false;
                    //don't draw anything
                    return;
                }

                if (packetsToDraw.Count > 0)
                {
                    // All batches are drawn as one array, so update rects run from the first to
                    // the last packet of the tick.
                    _DrawTraces(packetsToDraw.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Errors are logged; the finally block releases the guard so later ticks still
                // run.
                _logger.Error(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _isDrawing, 0);
            }
        }

        protected override void _DrawTraces(IPacket[] packets)
        {
            // The base class draws the wave bitmap first; the labels go on the canvas after it.
            base._DrawTraces(packets);
            _DrawNumericalSeries(packets);
        }

        /// <summary>
        /// For each DisplayPacket, places one label per sample of each active numeric series,
        /// centred on the sample X and the trace's Y. A new label is skipped if it overlaps the
        /// latest label of its trace, and other labels it overlaps are removed. Each trace's label
        /// count is capped. Labels of traces missing from the packet are removed afterwards. A
        /// packet without numeric series clears every label and ends the whole call.
        /// </summary>
        private void _DrawNumericalSeries(IPacket[] packets)
        {
            if (_canvas == null || packets == null)
            {
                return;
            }

            #region Draw positions

            for (int i = 0; i < packets.Length; i++)
            {
                var packet = packets[i] as DisplayPacket;
                if (packet != null)
                {
                    //only numerics handled here
                    var lst = packet.Where(x => (x.DisplayType & DisplayTypes.NumericSerie) == DisplayTypes.NumericSerie).ToList();
                    if (lst.Count == 0)
                    {
                        // there are no numerical traces, so remove all displayed numerical traces from the canvas
                        _ClearNumericalData();
                        //nothing to do
                        return;
                    }

                    // The returned positions are indexed by the series Index.
                    var allYPositions = DisplayService.GetAllYPositions(packet.TraceIndices.ToArray());

                    foreach (var displaySerie in packet)
                    {
                        if (displaySerie.DisplayType == DisplayTypes.NumericSerie && displaySerie.On)
                        {
                            int maxNumberOfLabels;
                            var numericSeries = (NumericalDisplaySerie)displaySerie;
                            var duration = DisplayService.DisplayInfo.Duration;
                            // For example, a 10 s display with an update period of 0.5 gives 20
                            // labels per trace.
                            maxNumberOfLabels = (int)(duration.TotalSeconds / numericSeries.UpdatePeriod);
                            if (maxNumberOfLabels != _oldMaxNumberOfLabels)
                            {
                                _oldMaxNumberOfLabels = maxNumberOfLabels;
                                _ClearNumericalData();
                            }

                            // draw data
                            for (int j = 0; j < numericSeries.Count; j++)
                            {
                                #region Draw value

                                var l = new NumericalTraceLabel();

                                var numDecPlaces = numericSeries.NumDecPlaces;

                                // Builds a custom format: 0 places gives "0", and 2 places gives
                                // "0.00", so 12.345 shows as "12.35".
                                string decimalPlaces = "0";
                                if (numDecPlaces > 0)
                                {
                                    decimalPlaces += ".";
                                }
                                while (numDecPlaces > 0)
                                {
                                    decimalPlaces += "0";
                                    numDecPlaces--;
                                }
                                var content = numericSeries.Samples[j].ToString(decimalPlaces);

                                if (displaySerie.ShowUnits)
                                {
                                    try
                                    {
                                        // A missing unit entry throws here; the exception is
                                        // logged and the label is shown without a unit.
                                        content += Units[0][numericSeries.Index];
                                    }
                                    catch (Exception ex)
                                    {
                                        // if there aren't enough units defined, ignore any additionals units in the serie
                                        _logger.Warn(ex);
                                    }
                                }

                                l.Content = content;
                                l.Height = 30;
                                l.FontFamily = (FontFamily)FindResource("DefaultFontFamily2");
                                l.FontSize = (double)FindResource("NormalFontSize");
                                l.FontWeight = FontWeights.Bold;
                                l.Foreground = _GetBrush(displaySerie.Color);
                                l.HorizontalContentAlignment = HorizontalAlignment.Center;
                                l.IsHitTestVisible = false;
                                l.TraceName = numericSeries.NameAndIndex;
                                // Measuring with unlimited width yields the text's natural width;
                                // 4 px is then added as margin.
                                l.Measure(new Size(Double.PositiveInfinity, l.Height));
                                l.Width = l.DesiredSize.Width + 4;

                                var traceYPos = allYPositions[numericSeries.Index];
                                // Centres the label vertically on the trace line.
                                var yPos = traceYPos - (l.Height / 2.0);

                                var xPos = (double)numericSeries.SamplesX[j] - (l.Width / 2.0);

                                var currentBounds = new Rect(xPos, yPos, l.Width, l.Height);
                                // Only the most recent label of the same trace is checked. Samples
                                // closer together than a label's width are therefore skipped.
                                var lastLabel = _labelBounds.LastOrDefault(entry => entry.TraceName == l.TraceName);
                                if (lastLabel != null)
                                {
                                    var lastBounds = lastLabel.Bounds;
                                    if (lastBounds.IntersectsWith(currentBounds))
                                    {
                                        continue;
                                    }
                                }
                                // remove all overlapping labels
                                foreach (var label in _labelBounds.Where(entry => entry != lastLabel && entry.Bounds.IntersectsWith(currentBounds)).ToList())
                                {
                                    _canvas.Children.Remove(label.Label);
                                    _labelBounds.Remove(label);
                                }

                                // Trimming to one below the limit leaves room for this label. If
                                // the limit is 0, the -1 passed in turns the cap off.
                                _ReduceNumberOfLabelsDownTo(maxNumberOfLabels - 1, l.TraceName);
                                _canvas.Children.Add(l);
                                Canvas.SetTop(l, yPos);
                                Canvas.SetLeft(l, xPos);
                                // Appending keeps entries ordered oldest to newest.
                                _labelBounds.AddLast(new LabelBoundsEntry { Bounds = currentBounds, Label = l, TraceName = numericSeries.NameAndIndex });

                                #endregion
                            }
                        }
                    }


                    #region Cleanup

                    // get all the numeric traces currently in the canvas (there may be more than the ones drawn above)
                    var numericTraces = _canvas.Children.OfType<NumericalTraceLabel>().Select(l => l.TraceName).Distinct().ToList();
                    var traceNamesToKeep = lst.Select(tDP => tDP.NameAndIndex).ToList();
                    var traceNamesToRemove = numericTraces.Where(tnCn => !traceNamesToKeep.Any(tnTK => tnTK == tnCn)).ToList();
                    var unused = _canvas.Children.OfType<NumericalTraceLabel>().Where(label => traceNamesToRemove.Any(ttR => ttR == label.TraceName)).ToList();
                    foreach (NumericalTraceLabel label in unused)
                    {
                        _canvas.Children.Remove(label);
                        foreach (var entry in _labelBounds.Where(entry => entry.Label == label).ToList())
                        {
                            _labelBounds.Remove(entry);
                        }
                    }

                    #endregion
                }
            }

            #endregion
        }

        /// <summary>
        /// Removes a trace's oldest labels until only numberOfLabelsToKeep remain; a negative value
        /// means no limit. With 5 labels and a keep of 3, the two oldest go.
        /// </summary>
        private void _ReduceNumberOfLabelsDownTo(int numberOfLabelsToKeep, string traceName)
        {
            if (numberOfLabelsToKeep <0)
            {
                return;
            }
            var numberOfLabels = _labelBounds.Where(entry => entry.TraceName == traceName).ToList().Count;
            if (numberOfLabels > numberOfLabelsToKeep)
            {
                var labelsToBeRemoved = numberOfLabels - numberOfLabelsToKeep;
                for (int j = 0; j < labelsToBeRemoved; j++)
                {
                    var entry = _labelBounds.First(e => e.TraceName == traceName);
                    _canvas.Children.Remove(entry.Label);
                    _labelBounds.Remove(entry);
                }
            }
        }

        /// <summary>
        /// Zeroes the erase columns in _map before the base class writes the new data. Rects that
        /// do not start at x=0 begin one column further right, so column rect.X is kept.
        /// </summary>
        protected override void _WriteToMap(Int32Rect dataRectInt, IPacket[] packets)
        {
            foreach (var rect in _GetEraseRect(packets))
            {
                if (rect.X > 0)
                {
                    Erase(_map, dataRectInt.Width, dataRectInt.Height, rect.X + 1, 0, rect.X + rect.Width, rect.Height);
                }
                else
                {
                    Erase(_map, dataRectInt.Width, dataRectInt.Height, rect.X, 0, rect.X + rect.Width, rect.Height);
                }
            }

            base._WriteToMap(dataRectInt, packets);
        }

        /// <summary>
        /// For each rect, copies that region of the map into the compact buffer and writes it to
        /// the bitmap. For 32 bpp, a width of 45 gives a stride of 180 bytes. An empty rect ends
        /// the loop, so rects after it are not written.
        /// </summary>
        protected override void _WriteBitmap(Int32Rect dataRectInt, Int32Rect[] rectUpdates, uint[] _map)
        {
            foreach (var rect in rectUpdates)
            {
                var stride = (rect.Width * _bitmap.Format.BitsPerPixel + 7) / 8;
                var length = rect.Width * rect.Height;
                if (length <= 0)
                {
                    return;
                }

                if (length > _updateMap.Length)
                {
                    // The buffer only grows, so later smaller rects reuse it without allocating.
                    _updateMap = new uint[length];
                }

                Transforms.CopyTo(_map, dataRectInt.Width, dataRectInt.Height,
                                  _updateMap, rect.Width, rect.Height, rect.Width, rect.Height, rect.X, rect.Y, 0, 0);

                _bitmap.WritePixels(rect, _updateMap, stride, 0);
            }
        }

        /// <summary>
        /// Holds a label together with its canvas rectangle and trace name, so overlap and count
        /// checks need no walk over the canvas.
        /// </summary>
        private class LabelBoundsEntry
        {
            public Rect Bounds { get; set; }
            public NumericalTraceLabel Label { get; set; }

            public string TraceName { get; set; }
        }

        /// <summary>
        /// Sets pixels in map to 0, starting at x1,y1. The width is x2-x1, limited to what remains
        /// right of x1. The call does nothing if map holds fewer than width*height entries.
        /// </summary>
        public static void Erase(uint[] map, int width, int height,
                                 int x1, int y1, int x2, int y2)
        {
            if (map.Length < width * height)
            {
                return;
            }

            Transforms.Set(0, map,
                           width, height,
                           x1, y1,
                           Math.Min(x2 - x1, width - x1),
                           Math.Max(y2 - y1, height - y1));
        }

        /// <summary>
        /// Ignores sizes where both dimensions are at most 0. A hidden view is zeroed instead.
        /// Otherwise it drops _map and discards queued packets, then sizes the image to the new
        /// pixel size. Finally it clears the labels and stores the new size.
        /// </summary>
        protected override void _OnResize(Size newSize)
        {
            if (newSize.Width <= 0 && newSize.Height <= 0)
            {
                return;
            }

            if (!IsVisible)
            {
                TraceViewSize = new Size(0, 0);
                return;
            }

            _map = null;


            // Queued packets belong to the old size and are dropped here without being drawn.
            if (OnlinePackets != null)
            {
                while (OnlinePackets.TryDequeue(out _)) ;
            }

            if (DisplayService != null && DisplayService.DisplayInfo != null)
            {
                var scale = DisplayService.DisplayInfo;
                var scaledSize = scale.ConvertToPixels(newSize);
                _image.Width = scaledSize.Width;
                _image.Height = scaledSize.Height;
            }

            _ClearNumericalData();

            TraceViewSize = newSize;
        }

        /// <summary>
        /// A new brush is made for every label from the packed colour value.
        /// </summary>
        private SolidColorBrush _GetBrush(uint i)
        {
            var col = UITools.LongToColor(i);
            return new SolidColorBrush(col);
        }
    }
}
