/*
 * Draws live signal traces: a DispatcherTimer ticking every 5 ms drains arrays of DisplayPacket
 * from the OnlinePackets queue and passes them to _DrawTraces. _DrawTraces appends one frozen
 * Polyline per visible line series to a child canvas for that trace index, inside the template
 * canvas PART_Traces. Continuity between packets comes from _lastPoints, which each packet
 * refreshes, so the next segment starts where the previous one ended. A starting-page notify
 * packet, a resize, _RestoreArea or a segment starting left of the stored last point wipe what is
 * drawn. The timer runs while the control is loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using TimeSeriesDisplayType = ralvaTra.Signum.Data.Packets.DisplaySerie.DisplayTypeFlag;
using PointF = System.Drawing.PointF;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// The control template must supply a Canvas named PART_Traces; OnApplyTemplate reads it and
    /// sets properties on it straight away.
    /// </summary>
    [TemplatePartAttribute(Name = ElementCanvas, Type = typeof(Canvas))]
    public class OnlineTraceView : ATraceView
    {
        #region Dependency Properties

        /// <summary>
        /// Producers enqueue whole packet arrays here; the drawing timer is the only consumer shown
        /// and empties it on the UI thread.
        /// </summary>
        public static readonly DependencyProperty OnlinePacketsProperty =
            DependencyProperty.Register("OnlinePackets", typeof(ConcurrentQueue<DisplayPacket[]>), typeof(OnlineTraceView));

        #endregion

        public ConcurrentQueue<DisplayPacket[]> OnlinePackets
        {
            get
            {
                return (ConcurrentQueue<DisplayPacket[]>)(GetValue(OnlinePacketsProperty));
            }
            set
            {
                SetValue(OnlinePacketsProperty, value);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        #region Members

        private const string ElementCanvas = "PART_Traces";

        private Canvas _canvas;

        private readonly List<int> _added = new List<int>();
        /// <summary>
        /// Frozen brushes cached by RGB; a brush is added only when no cached one matches, so each
        /// colour appears once.
        /// </summary>
        private readonly List<SolidColorBrush> _brushes = new List<SolidColorBrush>();

        /// <summary>
        /// Child canvases indexed by trace position within a packet, so trace 0 always draws into
        /// entry 0.
        /// </summary>
        private List<Canvas> _currentCanvases;

        /// <summary>
        /// Last drawn point per trace index from the previous packet; null means the next segments
        /// start with no joining line.
        /// </summary>
        private Dictionary<int, PointF> _lastPoints;

        /// <summary>
        /// Set around the drawing call so that a tick arriving while a draw is still running
        /// returns at once.
        /// </summary>
        private volatile bool _isDrawing;

        private DispatcherTimer _drawingTimer;
        #endregion

        #region Constructors

        public OnlineTraceView()
            : base()
        {
            this._currentCanvases = new List<Canvas>();

            // The timer is started here and started again on Loaded, so ticks begin even before
            // the control is loaded; Unloaded stops it.
            _drawingTimer = new DispatcherTimer();
            _drawingTimer.Tick += _drawingTimer_Tick;
            _drawingTimer.Interval = TimeSpan.FromMilliseconds(5);
            _drawingTimer.IsEnabled = true;
            _drawingTimer.Start();
            Loaded += (s, e) => _drawingTimer.Start();
            Unloaded += (s, e) => _drawingTimer.Stop();
        }

        #endregion

        private void _drawingTimer_Tick(object sender, EventArgs e)
        {
            if (_isDrawing) return;
            try
            {
                var res = new List<DisplayPacket>();
                DisplayPacket[] tmp;
                // Until OnlinePackets is set, nothing is dequeued on a tick.
                while (OnlinePackets != null && OnlinePackets.TryDequeue(out tmp))
                {
                    res.AddRange(tmp);

                    // An array holding only a notify packet ends the batch, so packets queued
                    // after a page start wait for the next tick.
                    if (tmp.Length == 1 && tmp[0] is DisplayPacketNotify) break;
                }
                _isDrawing = true;
                try
                {
                    // Any exception from drawing is caught and dropped, and the finally block
                    // still clears _isDrawing.
                    if (res.Count > 0)
                    {
                        _DrawTraces(res.ToArray());
                    }
                }
                catch
                {
                }
            }
            finally
            {
                _isDrawing = false;
            }
        }

        /// <summary>
        /// Clearing the child canvas list and the last points makes the next packet create fresh
        /// trace canvases without joining to old lines.
        /// </summary>
        protected override void _RestoreArea()
        {
            if (_canvas == null) return;
            _canvas.Children.Clear();
            _currentCanvases.Clear();
            _lastPoints = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _canvas = GetTemplateChild(ElementCanvas) as Canvas;
            _canvas.IsHitTestVisible = false;
            _canvas.IsEnabled = false;
        }

        /// <summary>
        /// Does nothing; in this view drawing is driven only by the timer.
        /// </summary>
        protected override void _PacketsChanged()
        {
        }

        /// <summary>
        /// Removes all drawn content and the joining points. The new size is applied only when at
        /// least one dimension is positive.
        /// </summary>
        protected override void _OnResize(Size newSize)
        {
            if (_canvas == null) return;
            _canvas.Children.Clear();
            _lastPoints = null;
            if ((newSize.Width <= 0 && newSize.Height <= 0) || _canvas == null) return;

            _canvas.Height = newSize.Height;
            _canvas.Width = newSize.Width;
            TraceViewSize = newSize;
        }

        #region Packet Drawing

        protected override void _DrawTraces(IPacket[] packets)
        {
            // Nothing is drawn until the canvas has a real laid-out size; such packets are
            // dropped, not queued.
            if (_canvas == null || double.IsNaN(_canvas.ActualHeight) || double.IsNaN(_canvas.ActualWidth) ||
                _canvas.ActualHeight == 0 || _canvas.ActualWidth == 0) return;

            // Becomes true when any trace canvas already holds more than 500 polylines and stays
            // true for the rest of this call. After each packet it empties the child canvas list,
            // so the next packet starts new child canvases.
            var hasTooMuchPoints = false;

            double[] ranges;
            for (var j = 0; j < packets.Length; j++)
            {
                var disppacket = packets[j] as DisplayPacket;
                if (disppacket != null)
                {
                    // A starting-page notify wipes the whole drawing before any later packet in
                    // the batch is drawn.
                    if (disppacket is DisplayPacketNotify && (disppacket as DisplayPacketNotify).IsStartingPage)
                    {
                        _canvas.Children.Clear();
                        _currentCanvases.Clear();
                        _lastPoints = null;
                    }
                    else
                    {
                        var timeStamp = disppacket.Timestamp;
                        var traceIndexes = disppacket.GetIndexes();
                        // Returns one Y baseline per trace, indexed like the packet's series; the
                        // ranges output is not read here.
                        var positionsY = DisplayService.GetAllYPositions(timeStamp, traceIndexes, out ranges);

                        for (var trace = 0; trace < disppacket.Count; trace++)
                        {
                            // Grows the child canvas list until this trace index exists. For
                            // example, if trace 2 arrives first, canvases 0, 1 and 2 are created.
                            while (_currentCanvases.Count <= trace)
                            {
                                var canv = new Canvas();
                                _currentCanvases.Add(canv);
                                _canvas.Children.Add(canv);
                                canv.IsHitTestVisible = false;
                                canv.IsEnabled = false;
                                canv.IsManipulationEnabled = false;
                            }
                            if (_currentCanvases[trace].Children.Count > 500)
                                hasTooMuchPoints = true;

                            // (-1, -1) marks "no previous point", and then no joining segment is
                            // prepended.
                            var lastPoint = new PointF(-1, -1);
                            if (_lastPoints != null && _lastPoints.ContainsKey(trace))
                            {
                                lastPoint = _lastPoints[trace];
                            }

                            var serie = disppacket[trace];

                            var traceY = positionsY[trace];

                            // Only series that are switched on and of Line type are drawn; other
                            // display types fall through the switch.
                            if (serie.On)
                            {
                                switch (serie.DisplayType)
                                {
                                    case TimeSeriesDisplayType.Line:
                                        var poly = new Polyline();

                                        // OR-ing in 0xff000000 forces full opacity. On a
                                        // little-endian machine the bytes come out as B, G, R, A;
                                        // for example 0x00FF8000 gives R=255, G=128, B=0, A=255.
                                        byte[] colors = BitConverter.GetBytes(0xff000000 | serie.Color);
                                        var brush =
                                            _brushes.SingleOrDefault(b => b.Color.R == colors[2] && b.Color.G == colors[1] && b.Color.B == colors[0]);
                                        if (brush == null)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(colors[3], colors[2], colors[1], colors[0]));
                                            brush.Freeze();
                                            _brushes.Add(brush);
                                        }
                                        poly.Stroke = brush;
                                        poly.StrokeThickness = 1;
                                        poly.IsHitTestVisible = false;

                                        var points = serie.GetPointsF().ToList();

                                        if (points.Count != 0)
                                        {
                                            if (lastPoint.X != -1 && lastPoint.Y != -1)
                                            {
                                                // A first X left of the stored last X means the
                                                // sweep restarted (for example last X 790, new first
                                                // X 2). All trace canvases are emptied and
                                                // re-attached, and no joining point is added.
                                                if (lastPoint.X > points.First().X)
                                                {
                                                    _lastPoints = null;
                                                    _canvas.Children.Clear();
                                                    _currentCanvases.ForEach(c => { c.Children.Clear(); _canvas.Children.Add(c); });
                                                }
                                                else if (!(points.First().X > points.Last().X))
                                                {
                                                    points.Insert(0, lastPoint);
                                                }
                                            }
                                            // Y is measured down from the trace baseline because
                                            // canvas Y grows downward; a baseline of 200 and a
                                            // value of 30 give 170.
                                            points.ForEach(p => poly.Points.Add(new Point { X = p.X, Y = positionsY[trace] - p.Y }));

                                            poly.Points.Freeze();

                                            _currentCanvases[trace].Children.Add(poly);
                                        }
                                        break;
                                }

                            }
                        }
                        // Replaces the whole map with this packet's last points, including traces
                        // that were not drawn.
                        _lastPoints = disppacket.GetLastPoints();

                        if (hasTooMuchPoints)
                        {
                            _currentCanvases.Clear();
                        }
                    }
                }
            }

        }

        #endregion
    }
}
