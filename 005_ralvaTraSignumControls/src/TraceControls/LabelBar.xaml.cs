/*
 * Draws one label per trace next to a trace display and lets the user select, inspect and reorder
 * traces through those labels. Packets and Montages are parallel arrays matched by index.
 * OnPropertyChanged compares incoming montages with the snapshot kept in _lastMontages and sets
 * _montageChanged; _DrawLabels rebuilds the labels only while that flag is set. Labels for packet
 * 0 go into PART_Labels and take clicks, right-click popups and drag-and-drop, which ends in
 * DisplayService.ReorderTraces. Labels for later packets go into PART_ConstantLabel, shifted right
 * by their timestamp, and ignore the mouse. Resizes are debounced by a timer that calls
 * ForceRedraw on the dispatcher once the size has held still.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Windows.Threading;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public partial class LabelBar : ISelectedTracesProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LabelBar));

        /// <summary>
        /// Size of the trace view the labels line up with; a change to it forces a full redraw in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TraceViewSizeProperty = DependencyProperty.Register("TraceViewSize", typeof(Size), typeof(LabelBar));
        public Size TraceViewSize
        {
            get { return (Size)GetValue(TraceViewSizeProperty); }
            set { SetValue(TraceViewSizeProperty, value); }
        }

        public static readonly DependencyProperty ShowExpandCollapseProperty = DependencyProperty.Register("ShowExpandCollapse", typeof(bool), typeof(LabelBar), new PropertyMetadata(true));
        public bool ShowExpandCollapse
        {
            get { return (bool)GetValue(ShowExpandCollapseProperty); }
            set { SetValue(ShowExpandCollapseProperty, value); }
        }

        public static readonly DependencyProperty ShowSelectAllProperty = DependencyProperty.Register("ShowSelectAll", typeof(bool), typeof(LabelBar), new PropertyMetadata(true));
        public bool ShowSelectAll
        {
            get { return (bool)GetValue(ShowSelectAllProperty); }
            set { SetValue(ShowSelectAllProperty, value); }
        }

        /// <summary>
        /// Brush for labels whose series is on; labels for series that are off are drawn red
        /// instead.
        /// </summary>
        public static readonly DependencyProperty LabelColorProperty =
            DependencyProperty.Register("LabelColor", typeof(SolidColorBrush), typeof(LabelBar), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(110, 111, 115))));
        public SolidColorBrush LabelColor
        {
            get { return (SolidColorBrush)GetValue(LabelColorProperty); }
            set { SetValue(LabelColorProperty, value); }
        }

        public static readonly DependencyProperty LabelFontWeightProperty =
            DependencyProperty.Register("LabelFontWeight", typeof(FontWeight), typeof(LabelBar), new PropertyMetadata(FontWeights.Normal));
        public FontWeight LabelFontWeight
        {
            get { return (FontWeight)GetValue(LabelFontWeightProperty); }
            set { SetValue(LabelFontWeightProperty, value); }
        }

        public static readonly DependencyProperty LabelBarBackgroundProperty =
            DependencyProperty.Register("LabelBarBackground", typeof(Brush), typeof(LabelBar));
        public Brush LabelBarBackground
        {
            get { return (Brush)GetValue(LabelBarBackgroundProperty); }
            set { SetValue(LabelBarBackgroundProperty, value); }
        }

        public static readonly DependencyProperty CollapseLabelBarButtonTemplateProperty =
            DependencyProperty.Register("CollapseLabelBarButtonTemplate", typeof(ControlTemplate), typeof(LabelBar));
        public ControlTemplate CollapseLabelBarButtonTemplate
        {
            get { return (ControlTemplate)GetValue(CollapseLabelBarButtonTemplateProperty); }
            set { SetValue(CollapseLabelBarButtonTemplateProperty, value); }
        }

        public static readonly DependencyProperty ExpandLabelBarButtonTemplateProperty =
            DependencyProperty.Register("ExpandLabelBarButtonTemplate", typeof(ControlTemplate), typeof(LabelBar));
        public ControlTemplate ExpandLabelBarButtonTemplate
        {
            get { return (ControlTemplate)GetValue(ExpandLabelBarButtonTemplateProperty); }
            set { SetValue(ExpandLabelBarButtonTemplateProperty, value); }
        }

        /// <summary>
        /// Index of the label under the mouse when a drag starts, or -1 when no drag is pending;
        /// _Drop reads it to compute the reorder delta and then resets it.
        /// </summary>
        private int _startDragIndex = -1;

        /// <summary>
        /// _lastMontages starts as an empty array rather than null, so the first Montages value of
        /// length 1 fails the length check in OnPropertyChanged and counts as changed.
        /// </summary>
        public LabelBar()
        {
            InitializeComponent();
            _isDragging = false;
            _startDragPoint = new Point(-1, -1);
            _keepSelection = false;
            _lastMontages = new Montage[0];
            _montageChanged = false;
        }

        /// <summary>
        /// One DisplayPacket per visible block of data; element i is labelled using Montages[i],
        /// and nothing is drawn unless both arrays have the same length.
        /// </summary>
        public static readonly DependencyProperty PacketsProperty =
            DependencyProperty.Register("Packets", typeof(DisplayPacket[]), typeof(LabelBar));

        public DisplayPacket[] Packets
        {
            get { return (DisplayPacket[])GetValue(PacketsProperty); }
            set { SetValue(PacketsProperty, value); }
        }

        /// <summary>
        /// Montages parallel to Packets; entry 0 supplies the traces for the interactive labels.
        /// </summary>
        public static readonly DependencyProperty MontagesProperty =
            DependencyProperty.Register("Montages", typeof(Montage[]), typeof(LabelBar));

        public Montage[] Montages
        {
            get { return (Montage[])GetValue(MontagesProperty); }
            set { SetValue(MontagesProperty, value); }
        }

        /// <summary>
        /// While true, the single-channel popup is closed again as soon as it opens.
        /// </summary>
        public static readonly DependencyProperty IsLockedScreenProperty =
            DependencyProperty.Register("IsLockedScreen", typeof(bool), typeof(LabelBar));

        public bool IsLockedScreen
        {
            get { return (bool)GetValue(IsLockedScreenProperty); }
            set { SetValue(IsLockedScreenProperty, value); }
        }

        /// <summary>
        /// Supplies y positions, time-to-pixel conversion, display height and trace reordering;
        /// _DrawLabels does nothing while it is null.
        /// </summary>
        public static readonly DependencyProperty DisplayServiceProperty =
            DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(LabelBar));

        public IDisplayBase DisplayService
        {
            get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
            set { SetValue(DisplayServiceProperty, value); }
        }

        /// <summary>
        /// Decides whether the montage really changed, redraws when data or size changes, and tears
        /// down on DataContext loss. Any exception is logged and swallowed, so a bad montage cannot
        /// break property propagation for callers.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Property == MontagesProperty)
                {
                    // When either the old or the new array has a length other than 1, it counts as
                    // changed without comparing contents. For example, going from the initial
                    // empty snapshot to one montage gives 0 != 1, so _montageChanged is set.
                    if (_lastMontages != null && Montages != null && (_lastMontages.Length != 1 || Montages.Length != 1))
                    {
                        _montageChanged = true;
                    }
                    else
                    {
                        // Returning here skips the redraw logic and base.OnPropertyChanged for a
                        // null Montages value.
                        if (Montages == null)
                            return;

                        // Only one-to-one montage pairs reach this loop; the first difference
                        // found sets the flag, and the check at the top of each pass ends the
                        // outer loop once an inner break has set it.
                        for (var montageCounter = 0; montageCounter < Montages.Length; montageCounter++)
                        {
                            if (_montageChanged)
                                break;

                            // A differing count of visible traces is a change; checking it first
                            // also keeps the ElementAt comparisons below within range of both
                            // sequences.
                            if (_lastMontages[montageCounter].VisibleTraces.Count() !=
                                Montages[montageCounter].VisibleTraces.Count())
                            {
                                _montageChanged = true;
                                break;
                            }

                            // A different ChangeTime marks the montage as edited even when names
                            // and counts match.
                            if (_lastMontages[montageCounter].ChangeTime != Montages[montageCounter].ChangeTime)
                            {
                                _montageChanged = true;
                                break;
                            }

                            // Traces are compared position by position, so reordering traces with
                            // equal names still counts as a change.
                            for (int i = 0; i < Montages[montageCounter].VisibleTraces.Count(); i++)
                            {
                                if (Montages[montageCounter].VisibleTraces.ElementAt(i).ActiveName !=
                                    _lastMontages[montageCounter].VisibleTraces.ElementAt(i).ActiveName ||
                                    Montages[montageCounter].VisibleTraces.ElementAt(i).ReferenceName !=
                                    _lastMontages[montageCounter].VisibleTraces.ElementAt(i).ReferenceName ||
                                    Montages[montageCounter].VisibleTraces.ElementAt(i).Special !=
                                    _lastMontages[montageCounter].VisibleTraces.ElementAt(i).Special)
                                {
                                    _montageChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // A redraw is attempted only when both arrays are set and matched one-to-one;
                // _DrawLabels itself still returns early unless _montageChanged is set.
                if ((e.Property == MontagesProperty || e.Property == PacketsProperty) && Montages != null && Packets != null && Montages.Length == Packets.Length)
                {
                    // Skipped while the control has no size, because label heights are derived
                    // from PART_Labels.ActualHeight.
                    if (ActualHeight > 0 && ActualWidth > 0)
                        _DrawLabels();
                }
                else if (e.Property == TraceViewSizeProperty)
                {
                    // ForceRedraw sets _montageChanged first, so a size change redraws even when
                    // the montage is identical.
                    ForceRedraw();
                }

                // Only records that a window exists; no handler is attached here.
                if (!_subscribedToWindowLocationChanged)
                {
                    var window = Window.GetWindow(this);
                    if (window != null)
                    {
                        _subscribedToWindowLocationChanged = true;
                    }
                }

                // The base call runs after the label logic, so the checks below see IsVisible and
                // DataContext with their new values.
                base.OnPropertyChanged(e);

                // Losing the DataContext removes all labels and drops the resize timer; the next
                // OnRenderSizeChanged creates a new one.
                if (e.Property == DataContextProperty && e.OldValue != null && e.NewValue == null)
                {
                    _ClearLabels();

                    if (_resizeTimer != null)
                    {
                        _resizeTimer.Stop();
                    }
                    _resizeTimer = null;
                }
                else if (e.Property == UIElement.IsVisibleProperty)
                {
                    // Hiding the control closes any open popup; showing it again rebuilds the
                    // labels, since sizes may have changed while hidden.
                    if (IsVisible == false)
                    {
                        if (_popuop != null)
                            _popuop.IsOpen = false;
                    }
                    else if (IsVisible)
                    {
                        ForceRedraw();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged so that the property change itself still completes.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Latest size reported by OnRenderSizeChanged.
        /// </summary>
        protected Size _newSize;
        /// <summary>
        /// Starts the debounce: each size change restarts _resizeElapsed, and the timer redraws
        /// once 100 ms pass without another change.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            _newSize = sizeInfo.NewSize;

            // Only one timer is created per burst of resizing; _ResizeTimerElapsed sets the field
            // back to null when it fires the redraw.
            if (_resizeTimer == null)
            {
                _resizeTimer = new System.Timers.Timer();
                // Integer division gives a 20 ms polling interval, that is 50 checks per second.
                _resizeTimer.Interval = 1000 / 50;
                _resizeTimer.Elapsed += _ResizeTimerElapsed;
                _resizeTimer.Start();
            }

            // Restarting the stopwatch on every size change pushes the redraw back. For example,
            // changes at 0, 40 and 90 ms delay the redraw until the first tick after 190 ms.
            _resizeElapsed = Stopwatch.StartNew();

            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Time since the last size change, read by the timer callback to decide whether resizing
        /// has settled.
        /// </summary>
        private Stopwatch _resizeElapsed;
        /// <summary>
        /// Set while a callback is queued on the dispatcher, so timer ticks that arrive meanwhile
        /// do not queue more callbacks.
        /// </summary>
        private bool _inResize;
        /// <summary>
        /// Runs on a timer thread; all work touching the control is marshalled to the UI
        /// dispatcher, and _inResize is cleared in that callback's finally block.
        /// </summary>
        private void _ResizeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // After the timer has been stopped and cleared, late ticks that were already scheduled
            // end here.
            if (_resizeTimer == null || _resizeElapsed == null)
                return;

            if (_inResize)
                return;

            _inResize = true;

            // The body runs on the UI thread at ApplicationIdle priority. While under 100 ms have
            // passed it only clears _inResize, so the timer keeps polling.
            Action a = () =>
            {
                try
                {
                    // Once settled, the timer is stopped and released before redrawing, so one
                    // burst of resizing yields a single redraw.
                    if (_resizeElapsed.Elapsed.TotalMilliseconds > 100)
                    {
                        if (_resizeTimer != null)
                        {
                            _resizeTimer.Stop();
                        }
                        _resizeTimer = null;
                        // Pauses the UI thread for 30 ms before the redraw.
                        Thread.Sleep(30);
                        ForceRedraw();
                    }
                }
                catch (Exception exception)
                {
                    // Errors during the redraw are shown to the user when an IMessageBoxService is
                    // registered, and otherwise dropped.
                    var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                    if (messageBoxService != null)
                    {
                        messageBoxService.ShowErrorMessage("Exception in LabelBar", exception.Message + "\n\nStackTrace: " + exception.StackTrace);
                    }
                }
                finally
                {
                    _inResize = false;
                }
            };
            try
            {
                // BeginInvoke returns at once; the queued action runs later and only then resets
                // _inResize.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(a, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Debounce timer for resizing, or null when no resize is pending.
        /// </summary>
        private System.Timers.Timer _resizeTimer;

        /// <summary>
        /// Marks the montage as changed and redraws, bypassing the comparison in OnPropertyChanged.
        /// </summary>
        public void ForceRedraw()
        {
            _montageChanged = true;
            _DrawLabels();
        }

        /// <summary>
        /// Width given to the interactive labels, and the x limit beyond which _DragOver leaves
        /// drags to other handlers.
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty =
            DependencyProperty.Register("BarWidth", typeof(double), typeof(LabelBar));
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }

        /// <summary>
        /// Top and bottom are subtracted from the panel height before it is split among the labels.
        /// </summary>
        public static readonly DependencyProperty TraceMarginProperty =
            DependencyProperty.Register("TraceMargin", typeof(Thickness), typeof(LabelBar));
        public Thickness TraceMargin
        {
            get { return (Thickness)GetValue(TraceMarginProperty); }
            set { SetValue(TraceMarginProperty, value); }
        }

        /// <summary>
        /// Rebuilds every label from Packets and Montages. Existing labels are cleared first;
        /// checked trace ids are carried over only while _keepSelection is set. The flag is cleared
        /// at the end unless packet 0 and montage 0 disagree, so a mismatch makes the next call
        /// redraw again.
        /// </summary>
        private void _DrawLabels()
        {
            // Set when packet 0 and its montage disagree on trace count or a trace is missing from
            // the montage.
            bool _packet_montage_change = false;

            if (DisplayService == null)
                return;

            // Without a detected change, the existing labels stay as they are.
            if (!_montageChanged)
                return;

            List<Guid> selectedTraces = new List<Guid>();

            // Checked ids are collected before _ClearLabels removes the labels that hold them;
            // only packet 0 labels are re-checked later.
            if (_keepSelection)
            {
                foreach (var kvp in _GetLabels(true))
                {
                    selectedTraces.Add(kvp.Item2.TraceId);
                }
            }

            // The labels are gone from here on even if a guard below returns; in that case
            // _montageChanged stays set and _lastMontages keeps its previous value.
            _ClearLabels();

            // Nothing is drawn when no trace in any montage is visible.
            if (Packets == null ||
                Montages == null ||
                Montages.Length == 0 ||
                Montages[0] == null ||
                Montages.SelectMany(m => m.Traces).Count(t => t.Visible) == 0)
                return;

            // A display of height zero has no trace positions to align to.
            if (DisplayService.DisplayInfo.DisplayHeightPixels == 0)
                return;

            // Users who are not logged in get labels whose selection cannot be toggled; any
            // DataContext other than SignumViewModelBase counts as not logged in.
            var logedIn = this.DataContext is SignumViewModelBase vm && vm.State?.IsLoggedIn == true;

            for (int packetCounter = 0; packetCounter < Packets.Length; packetCounter++)
            {
                // Packet 0 starts at the left edge; each later packet is offset by the pixel
                // position of its timestamp, so its labels sit at the start of that block.
                double mmLeftOffset = 0;
                if (packetCounter > 0)
                    mmLeftOffset = DisplayService.ToPixel(Packets[packetCounter].Timestamp);

                DisplayPacket packet = Packets[packetCounter];
                Montage montage = Montages[packetCounter];
                int labelAmountInTrace = packet.TraceCount;

                // A differing trace count in packet 0 keeps _montageChanged set after this pass.
                if (packetCounter == 0 && labelAmountInTrace != montage.Traces.Count())
                    _packet_montage_change = true;

                // One lookup per packet, keyed by trace index and read for each label below.
                Dictionary<int, int> yPositions = DisplayService.GetAllYPositions(packet.TraceIndices.ToArray());

                // Series are grouped by Index and only the first of each group is kept, so a trace
                // appearing several times in a packet gets a single label.
                foreach (var serie in packet.GroupBy(p => p.Index).Select(g => g.First()))
                {
                    string traceName = serie.Name;

                    // The trace is matched by both name and index in the montage belonging to this
                    // packet.
                    MontageTrace trace = montage.Find(traceName, serie.Index);

                    if (packetCounter == 0 && trace == null)
                        _packet_montage_change = true;

                    // A series missing from the montage still gets a label, backed by a new
                    // visible MontageTrace with the series name and index.
                    if (trace == null)
                    {
                        trace = new MontageTrace { Name = traceName, Visible = true, Index = serie.Index };
                    }

                    UILabel label = new UILabel(trace, DisplayService);

                    // A series that is off is flagged in red; the print branch below applies the
                    // same rule with black for series that are on.
                    if (!serie.On)
                    {
                        label.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        label.Foreground = this.LabelColor;
                    }

                    label.Special = trace.Special;

                    label.Visibility = trace.Visible ? Visibility.Visible : Visibility.Collapsed;

                    // Selection toggling is only switched off here, so it keeps whatever UILabel
                    // defaults to for logged-in users.
                    if (!logedIn)
                        label.IsSelectionToggleEnabled = false;

                    // Only packet 0 labels get a fixed width; labels for later packets keep their
                    // natural width.
                    if (packetCounter == 0)
                    {
                        label.Width = this.BarWidth;
                    }

                    // The usable height is split evenly among the packet's traces. For example,
                    // ActualHeight 420 with margins 10 and 10 and 8 traces gives (420 - 20) / 8 =
                    // 50 px; a negative result is clamped to 0.
                    label.Height = Math.Max(0, (PART_Labels.ActualHeight - TraceMargin.Top - TraceMargin.Bottom) / labelAmountInTrace);

                    // In print view, colour, weight, size and font are fixed so the output does
                    // not depend on LabelColor or LabelFontWeight.
                    if (this.DataContext is PrintMainViewModel)
                    {
                        if (serie.On)
                        {
                            label.Foreground = new SolidColorBrush(Colors.Black);
                        }
                        else
                        {
                            label.Foreground = new SolidColorBrush(Colors.Red);
                        }
                        label.FontWeight = FontWeights.Bold;
                        label.FontSize = 14;
                        label.FontFamily = new FontFamily("Arial");
                    }

                    // Throws when the display service returns no position for this index; callers
                    // inside try blocks log or show that error.
                    double temp = yPositions[serie.Index];

                    // Centres the label on its trace: with y = 100 and height 50 the top is 100 -
                    // 25 - 1 = 74.
                    Canvas.SetTop(label, temp - label.Height / 2 - 1);

                    Canvas.SetLeft(label, mmLeftOffset);

                    // Restores the selection gathered before clearing, matched by TraceId, on
                    // interactive labels only.
                    if (selectedTraces.Count(t => t == trace.TraceId) > 0 && packetCounter == 0)
                        label.IsChecked = true;

                    // Handlers are attached to every label, but labels for later packets are made
                    // hit-test invisible in _Add and do not receive mouse input.
                    label.MouseRightButtonDown += _LabelMouseRightButtonDown;
                    label.PreviewMouseLeftButtonDown += _LabelMouseLeftButtonDown;
                    label.PreviewMouseLeftButtonUp += _LabelMouseLeftButtonUp;

                    _Add(label, packetCounter);
                }
            }

            // After a mismatch the flag stays set, so the next property change or redraw rebuilds
            // the labels again.
            if (!_packet_montage_change)
            {
                _montageChanged = false;
            }

            // The Tools.Clone result becomes the baseline that OnPropertyChanged compares the next
            // Montages value against.
            _lastMontages = Tools.Clone(Montages);
        }

        /// <summary>
        /// Arms drag detection; _PreviewMouseMove ignores movement until a label has been pressed.
        /// </summary>
        private void _LabelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pressedLabel = true;
        }

        /// <summary>
        /// Ends a click on a label: optionally extends the selection with Shift, then sends the
        /// resulting trace ids to the single-channel control.
        /// </summary>
        private void _LabelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _pressedLabel = false;
            try
            {
                var label = e.Source as UILabel;

                if (label == null)
                    return;
                // Shift-click checks children from the highest checked Index below the clicked
                // label up to the one before it, with Index used as the child position. For
                // example, checked 1 and 2 and a click on 6 checks children 2 to 5. With nothing
                // checked below, LastOrDefault yields 0 and the range starts at the first child.
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    for (int i = PART_Labels.Children.Cast<UIElement>().Where(l => l is UILabel && ((UILabel)l).IsChecked).Select(l => ((UILabel)l).Index).LastOrDefault(x => x < label.Index); i < label.Index; i++)
                    {
                        ((UILabel) PART_Labels.Children[i]).IsChecked = true;
                    }
                }

                // The query is lazy and runs when the list is built below, so it sees the labels
                // checked by the Shift loop; focused labels count as selected as well.
                var labelIDs = PART_Labels.Children.Cast<UIElement>().Where(l => l is UILabel && (((UILabel)l).IsChecked || ((UILabel)l).IsFocused)).Select(l => ((UILabel)l).TraceId);

                if (labelIDs != null && this.SingleChannelControl != null)
                {
                    // The clicked label's id is flipped relative to this set: removed when already
                    // included, added otherwise.
                    List<Guid> temp = new List<Guid>(labelIDs);
                    if (temp.Contains(label.TraceId))
                        temp.Remove(label.TraceId);
                    else
                        temp.Add(label.TraceId);

                    // The single-channel control receives the full selection, not only the clicked
                    // trace.
                    SingleChannelControl.SelectedTraceIds = temp.ToArray();
                }
            }
            catch (Exception exception)
            {
                // Errors are shown through IMessageBoxService when one is registered, and
                // otherwise dropped.
                var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (messageBoxService != null)
                {
                    messageBoxService.ShowErrorMessage("Exception in LabelBar", exception.Message + "\n\nStackTrace: " + exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Detaches the label handlers and then empties both label panels; failures while detaching
        /// are ignored so the panels are still cleared.
        /// </summary>
        private void _ClearLabels()
        {
            try
            {
                foreach (var label in PART_Labels.Children.OfType<UILabel>())
                {
                    label.MouseRightButtonDown -= _LabelMouseRightButtonDown;
                    label.MouseLeftButtonDown -= this._LabelMouseLeftButtonDown;
                    label.PreviewMouseLeftButtonUp -= this._LabelMouseLeftButtonUp;
                }
            }
            catch
            {
            }

            PART_Labels.Children.Clear();
            PART_ConstantLabel.Children.Clear();
        }

        /// <summary>
        /// Right-click opens the single-channel popup for the current selection, or closes it when
        /// the only checked label is clicked again.
        /// </summary>
        private void _LabelMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var label = e.Source as UILabel;
                if (label == null)
                    return;

                // Only an explicit logged-out state blocks the popup; a missing view model or
                // state lets it through.
                var vm = this.DataContext as SignumViewModelBase;
                if (vm?.State?.IsLoggedIn == false)
                    return;

                // Lazily evaluated, so the Count below and the ToArray in the else branch see the
                // selection as it is at that moment.
                var labelIDs = PART_Labels.Children.Cast<UIElement>().Where(l => l is UILabel && ((UILabel)l).IsChecked).Select(l => ((UILabel)l).TraceId);

                // Clicking the one checked label while the popup is open acts as a toggle: the
                // popup closes, the label is unchecked and the selection is no longer kept across
                // redraws.
                if (label.IsChecked && labelIDs.Count() == 1 && SingleChannelControlPopup.IsOpen)
                {
                    SingleChannelControlPopup.IsOpen = false;
                    label.IsChecked = false;
                    _keepSelection = false;
                }
                else
                {
                    // The label is checked before the ids are read, so the clicked trace is always
                    // in the array handed to the popup.
                    label.IsChecked = true;
                    _keepSelection = true;
                    // _keepSelection, set just above, makes _DrawLabels preserve these checked
                    // labels when it rebuilds.
                    SingleChannelControl.SelectedTraceIds = labelIDs.ToArray();

                    // The popup opens at the mouse position with its offsets reset, since
                    // _SCC_Thumb_DragDelta may have moved it earlier.
                    SingleChannelControlPopup.IsOpen = true;
                    SingleChannelControlPopup.HorizontalOffset = SingleChannelControlPopup.VerticalOffset = 0;
                    SingleChannelControlPopup.PlacementTarget = label;
                    SingleChannelControlPopup.Placement = PlacementMode.MousePoint;
                }
            }
            catch(Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Packet 0 labels become the interactive column; labels of other packets are read-only
        /// overlays.
        /// </summary>
        private void _Add(UILabel label, int packetIndex)
        {
            if (packetIndex == 0)
            {
                PART_Labels.Children.Add(label);

                // With the border shown, longer names are left-aligned: more than 5 characters for
                // special traces and more than 7 for others. A 6-letter name is therefore
                // left-aligned when special and right-aligned otherwise.
                if (PART_LabelBorderControl.Visibility == Visibility.Visible)
                {
                    if (label.Special && label.TraceName.Length > 5)
                    {
                        label.TextAlignment = HorizontalAlignment.Left;
                    }
                    else if (!label.Special && label.TraceName.Length > 7)
                    {
                        label.TextAlignment = HorizontalAlignment.Left;
                    }
                    else
                    {
                        label.TextAlignment = HorizontalAlignment.Right;
                    }
                }
            }
            else
            {
                // Overlay labels ignore the mouse, so only packet 0 labels can be clicked or
                // dragged.
                label.IsHitTestVisible = false;
                PART_ConstantLabel.Children.Add(label);
            }
        }

        /// <summary>
        /// Returns only the interactive labels from packet 0, as a new list.
        /// </summary>
        public IList<UILabel> GetLabels()
        {
            return PART_Labels.Children.OfType<UILabel>().ToList();
        }

        /// <summary>
        /// Id of the trace whose label is under the mouse, or Guid.Empty when none is.
        /// </summary>
        public static readonly DependencyProperty HoveringTraceIdProperty =
            DependencyProperty.Register("HoveringTraceId", typeof(Guid), typeof(LabelBar));

        public Guid HoveringTraceId
        {
            get { return (Guid)GetValue(HoveringTraceIdProperty); }
            set { SetValue(HoveringTraceIdProperty, value); }
        }

        /// <summary>
        /// True while DoDragDrop is running, so mouse moves during the drag do not start another
        /// one.
        /// </summary>
        private bool _isDragging;
        private Point _startDragPoint;
        /// <summary>
        /// When set, _DrawLabels re-checks the previously checked traces after rebuilding.
        /// </summary>
        private bool _keepSelection;
        /// <summary>
        /// Snapshot of the montages from the last successful draw; OnPropertyChanged compares new
        /// values against it.
        /// </summary>
        private Montage[] _lastMontages;
        /// <summary>
        /// Gate for _DrawLabels; set by the comparison, ForceRedraw and _Drop, and cleared only by
        /// a draw without a packet and montage mismatch.
        /// </summary>
        private bool _montageChanged;
        private bool _subscribedToWindowLocationChanged;

        /// <summary>
        /// Tracks hover and starts a drag of the checked labels once a pressed label has moved far
        /// enough.
        /// </summary>
        private void _PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While the popup is open, hover and drag tracking are suspended.
            if (SingleChannelControlPopup.IsOpen)
                return;


            var hoveringLabel = _GetMouseHoverItem();
            // Hover
            if (hoveringLabel == null)
            {
                HoveringTraceId = Guid.Empty;
            }
            else
            {
                HoveringTraceId = hoveringLabel.TraceId;
            }


            // Drag detection only continues after a left-button press on a label.
            if (_pressedLabel == false)
                return;

            // A released button cancels any pending drag start.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _startDragPoint.X = _startDragPoint.Y = -1;
                _isDragging = false;
                return;
            }

            // DoDragDrop blocks this handler, and this check keeps moves during the drag from
            // starting another.
            if (_isDragging)
                return;

            // (-1, -1) marks no start point; the first move after a press only records where it
            // is.
            if (_startDragPoint.X == -1 && _startDragPoint.Y == -1)
            {
                _startDragPoint = e.GetPosition(this);
                return;
            }

            Point p = e.GetPosition(this);
            double dx = Math.Abs(p.X - _startDragPoint.X);
            double dy = Math.Abs(p.Y - _startDragPoint.Y);

            // The threshold is measured from the recorded point, which is reset when the move is
            // small. From (10, 10), a move to (11, 12) is within 2 px, so the point is cleared and
            // the next move records a new start.
            if (dx <= 2 && dy <= 2)
            {
                _startDragPoint.X = _startDragPoint.Y = -1;
                return;
            }

            // The label under the mouse joins the selection and its index is stored as the drag
            // origin for _Drop.
            if (hoveringLabel != null)
            {
                hoveringLabel.IsChecked = true;
                _startDragIndex = hoveringLabel.Index;
            }

            // Every checked label is dragged together, not only the one under the mouse.
            var selectedLabels = _GetLabels(true);

            if (selectedLabels.Count == 0)
                return;

            _isDragging = true;

            DragDropLabelItem dragDropItem = new DragDropLabelItem(selectedLabels);
            DataObject data = new DataObject("DragDropLabelItem", dragDropItem);
            // Blocks until the drop finishes or is cancelled; _isDragging is reset afterwards
            // either way.
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

            _isDragging = false;
        }

        /// <summary>
        /// Returns checked or unchecked labels, each paired with its position in PART_Labels.
        /// </summary>
        private List<Tuple<int, UILabel>> _GetLabels(bool selected)
        {
            List<Tuple<int, UILabel>> labels = new List<Tuple<int, UILabel>>();

            for (int i = 0; i < PART_Labels.Children.Count; i++)
            {
                UILabel tempItem = PART_Labels.Children[i] as UILabel;

                if (selected && tempItem.IsChecked)
                {
                    labels.Add(new Tuple<int, UILabel>(i, tempItem));
                }
                else if (!selected && !tempItem.IsChecked)
                {
                    labels.Add(new Tuple<int, UILabel>(i, tempItem));
                }
            }

            return labels;
        }

        /// <summary>
        /// Returns the first interactive label reporting IsMouseOver, or null.
        /// </summary>
        private UILabel _GetMouseHoverItem()
        {
            for (int i = 0; i < PART_Labels.Children.Count; i++)
            {
                UILabel tempItem = PART_Labels.Children[i] as UILabel;

                if (tempItem.IsMouseOver)
                {
                    return tempItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Handles a drop of dragged labels by asking the display service to move them by the index
        /// distance from the drag origin.
        /// </summary>
        private void _Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("DragDropLabelItem") == false)
            {
                return;
            }

            DragDropLabelItem dragDropItem = e.Data.GetData("DragDropLabelItem") as DragDropLabelItem;

            // Dropping onto one of the dragged labels does nothing.
            UILabel mouseHoverItem = _GetMouseHoverItem();
            if (dragDropItem.Contains(mouseHoverItem))
            {
                return;
            }

            // The drop target is found by walking up the visual tree from the element actually
            // hit.
            UILabel targetLabel = _GetItemFromSource(e.OriginalSource as DependencyObject);

            if (targetLabel == null)
                return;

            // Index -1 means the label has no trace, which is treated as an impossible state.
            int targetIndex = targetLabel.Index;
            if (targetIndex == -1)
                throw new InvalidOperationException("Item was dropped on label that is not associated with a trace! How is that possible!");


            // The shift is the distance between target and origin: dragging from index 2 onto
            // index 5 gives 3, and from 5 onto 2 gives -3.
            int delta = targetIndex - _startDragIndex;
            _startDragIndex = -1;

            // Multi-label moves keep their selection through the redraw that follows; a single
            // moved label loses it.
            _keepSelection = dragDropItem.Count > 1;
            _montageChanged = true;
            // _montageChanged is set above so the redraw after the reorder is not skipped when the
            // montage comparison finds nothing new.
            DisplayService.ReorderTraces(dragDropItem.Labels.Select(l => l.Item2.TraceId).ToList(), delta);
        }

        /// <summary>
        /// Walks up the visual tree until it reaches a UILabel, returning null when none is found.
        /// </summary>
        private UILabel _GetItemFromSource(DependencyObject source)
        {
            while ((source != null) && !(source is UILabel))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source as UILabel;
        }

        /// <summary>
        /// Drags beyond the label column are left unhandled so other handlers can see them.
        /// </summary>
        private void _DragOver(object sender, DragEventArgs e)
        {
            if (e.GetPosition(this).X > this.BarWidth)
            {
                e.Handled = false;
                return;
            }

            // Data of any other format shows the no-drop cursor.
            if (!e.Data.GetDataPresent("DragDropLabelItem"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            DragDropLabelItem dragDropItem = e.Data.GetData("DragDropLabelItem") as DragDropLabelItem;
        }

        /// <summary>
        /// Left Ctrl+A checks every interactive label and Left Ctrl+N unchecks them; the right Ctrl
        /// key is not checked.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (e.Key == Key.A)
                {
                    _SelectAll();
                    e.Handled = true;
                }
                else if (e.Key == Key.N)
                {
                    _ClearSelection();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Unchecks every interactive label without notifying the single-channel control.
        /// </summary>
        private void _ClearSelection()
        {
            foreach (UILabel label in PART_Labels.Children)
            {
                label.IsChecked = false;
            }
        }

        private void _SelectAll()
        {
            foreach (UILabel label in PART_Labels.Children)
            {
                label.IsChecked = true;
            }
        }

        /// <summary>
        /// Routed-event wrappers so the selection helpers can be attached as event handlers.
        /// </summary>
        private void _ClearSelection(object sender, RoutedEventArgs e)
        {
            _ClearSelection();
        }

        private void _SelectAll(object sender, RoutedEventArgs e)
        {
            _SelectAll();
        }

        /// <summary>
        /// Clears the hover id, since _PreviewMouseMove stops firing once the mouse leaves.
        /// </summary>
        private void This_MouseLeave(object sender, MouseEventArgs e)
        {
            HoveringTraceId = Guid.Empty;
        }

        /// <summary>
        /// Last popup that opened, kept so it can be closed on hide, by the close button and moved
        /// by the thumb.
        /// </summary>
        private Popup _popuop;

        /// <summary>
        /// Set on a left press on a label and cleared on release; gates drag detection.
        /// </summary>
        private bool _pressedLabel;

        /// <summary>
        /// Remembers and focuses the opened popup, then closes it at once while the screen is
        /// locked.
        /// </summary>
        void _popupOpened(object sender, EventArgs e)
        {
            _popuop = (Popup)sender;
            _popuop.Focus();

            if (IsLockedScreen)
            {
                try
                {
                    _popuop.IsOpen = false;
                }
                catch (Exception exc)
                {
                    _logger.Error(exc);
                }
            }
        }

        /// <summary>
        /// Closes the remembered popup; any exception is logged instead of propagating.
        /// </summary>
        private void _CloseButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _popuop.IsOpen = false;
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        #region ISelectedTracesProvider
        /// <summary>
        /// Returns the montage traces behind the checked labels, or null rather than an empty list
        /// when none are checked.
        /// </summary>
        public List<MontageTrace> GetSelectedTraces()
        {
            var traces = _GetLabels(true).Select(l => l.Item2.Trace);

            if (traces.Count() == 0)
                return null;

            return traces.ToList();
        }

        /// <summary>
        /// Returns copies of the checked traces, each with a new TraceId and Special cleared; an
        /// empty list, not null, when none are checked.
        /// </summary>
        public List<MontageTrace> GetSelectedTracesCloned()
        {
            var traces = _GetLabels(true).Select(l => l.Item2.Trace);
            var newTraces = new List<MontageTrace>();

            foreach (var item in traces)
            {
                var _temp = item.Clone();

                // A fresh id gives each copy an identity separate from the trace it came from.
                _temp.TraceId = Guid.NewGuid();
                _temp.Special = false;
                newTraces.Add(_temp);
            }

            return newTraces;
        }
        #endregion

        /// <summary>
        /// Moves the remembered popup by the thumb's drag distance; does nothing before any popup
        /// has opened.
        /// </summary>
        private void _SCC_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_popuop != null)
            {
                _popuop.HorizontalOffset += e.HorizontalChange;
                _popuop.VerticalOffset += e.VerticalChange;
            }
        }
    }
}
