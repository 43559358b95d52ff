/*
 * Code-behind for the overview strip: dependency properties switch its display flags and carry the
 * SignumStateManager, mouse handlers turn clicks and drags into seeks on the review display, and
 * dropped label items open a window for adding trend traces. A left press sets
 * _leftMouseButtonPressedInside and captures the event marker under the pointer. Moves preview the
 * marker only while that flag is set. Release stops a running player and seeks either to the
 * clicked x or centered on the captured event. The window lives in _trendsPopout and is closed
 * when the DataContext is cleared, when the control hides outside recorder mode, or when the state
 * reports a logout; its Closing callback clears the reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Controls.TraceControls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Transformations;
using log4net;
using Toolbox.PellaNix;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace ralvaTra.Signum.Controls.Overviews
{
    /// <summary>
    /// Interaction logic for Overviews.xaml
    /// </summary>
    public partial class Overviews : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Overviews));
        #region fields

        /// <summary>
        /// Event marker under the pointer at left-button press; when set, the next release centers
        /// on its start time instead of seeking to the clicked x, and dragging with the button held
        /// clears it.
        /// </summary>
        private EventMarker _hoveringEvent;

        /// <summary>
        /// True between a left press and release seen by this control's preview handlers;
        /// _PreviewMouseMove ignores moves unless it is set, so a press begun outside the control
        /// does not drag the marker.
        /// </summary>
        private bool _leftMouseButtonPressedInside;
        /// <summary>
        /// Popup/Window that contains the "Save Montage" control to add/remove trends 
        /// </summary>
        private Window _trendsPopout;
        #endregion fields

        #region properties
        /// <summary>
        /// Config flags to display certain rows in overviews
        /// </summary>
        public bool DisplayZoom
        {
            get { return (bool)GetValue(DisplayZoomProperty); }
            set { SetValue(DisplayZoomProperty, value); }
        }
        /// <summary>
        /// Every Display* flag defaults to true through its metadata, so each reads true until a
        /// binding or setter changes it.
        /// </summary>
        public static readonly DependencyProperty DisplayZoomProperty =
            DependencyProperty.Register("DisplayZoom", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayTrends
        {
            get { return (bool)GetValue(DisplayTrendsProperty); }
            set { SetValue(DisplayTrendsProperty, value); }
        }
        public static readonly DependencyProperty DisplayTrendsProperty =
            DependencyProperty.Register("DisplayTrends", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayTimescale
        {
            get { return (bool)GetValue(DisplayTimescaleProperty); }
            set { SetValue(DisplayTimescaleProperty, value); }
        }
        public static readonly DependencyProperty DisplayTimescaleProperty =
            DependencyProperty.Register("DisplayTimescale", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayEvents
        {
            get { return (bool)GetValue(DisplayEventsProperty); }
            set { SetValue(DisplayEventsProperty, value); }
        }
        public static readonly DependencyProperty DisplayEventsProperty =
            DependencyProperty.Register("DisplayEvents", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayPVCSegments
        {
            get { return (bool)GetValue(DisplayPVCSegmentsProperty); }
            set { SetValue(DisplayPVCSegmentsProperty, value); }
        }
        public static readonly DependencyProperty DisplayPVCSegmentsProperty =
            DependencyProperty.Register("DisplayPVCSegments", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayVideoSegments
        {
            get { return (bool)GetValue(DisplayVideoSegmentsProperty); }
            set { SetValue(DisplayVideoSegmentsProperty, value); }
        }
        public static readonly DependencyProperty DisplayVideoSegmentsProperty =
            DependencyProperty.Register("DisplayVideoSegments", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayHypnograms
        {
            get { return (bool)GetValue(DisplayHypnogramsProperty); }
            set { SetValue(DisplayHypnogramsProperty, value); }
        }
        public static readonly DependencyProperty DisplayHypnogramsProperty =
            DependencyProperty.Register("DisplayHypnograms", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public bool DisplayMarker
        {
            get { return (bool)GetValue(DisplayMarkerProperty); }
            set { SetValue(DisplayMarkerProperty, value); }
        }
        public static readonly DependencyProperty DisplayMarkerProperty =
            DependencyProperty.Register("DisplayMarker", typeof(bool), typeof(Overviews), new PropertyMetadata(true));

        public SignumStateManager State
        {
            get { return (SignumStateManager)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so State is null until set or bound; OnPropertyChanged and
        /// the state listener code test it for null before use.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(SignumStateManager), typeof(Overviews));

        public bool IsZoomScaleSelectionVisible
        {
            get { return (bool)GetValue(IsZoomScaleSelectionVisibleProperty); }
            set { SetValue(IsZoomScaleSelectionVisibleProperty, value); }
        }
        /// <summary>
        /// No metadata here either, so the flag takes the bool default, false, until set.
        /// </summary>
        public static readonly DependencyProperty IsZoomScaleSelectionVisibleProperty =
            DependencyProperty.Register("IsZoomScaleSelectionVisible", typeof(bool), typeof(Overviews));
        #endregion properties
        
        public Overviews()
        {
            InitializeComponent();

            // Prevent marker movement via left pressed mouse move
            // Channel ravel movement and reloading of data should only happen after the left mouse button has been released
            MouseLeave += _MouseLeave;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Going from a non-null DataContext to null closes an open trends window and detaches
            // the listener, so the old state manager no longer calls into this control.
            if (e.Property == DataContextProperty && e.NewValue == null && e.OldValue != null)
            {
                if (_trendsPopout != null)
                {
                    _trendsPopout.Close();
                }
                if (State != null)
                {
                    State.PropertyChanged -= _State_PropertyChanged;
                }
            }
            else if (e.Property == IsVisibleProperty && !IsVisible && _trendsPopout != null &&
                     State != null && !State.IsRecorder)
            {
                // Runs when the control becomes hidden, a window is open and the state is not in
                // recorder mode; Close goes through the application dispatcher and any exception
                // is logged rather than thrown.
                try
                {
                    Application.Current.Dispatcher.Invoke(_trendsPopout.Close);
                }
                catch (Exception exception)
                {
                    _logger.Error(exception);
                }
            }
            // Called for every property, handled or not, so WPF's own change processing still
            // runs.
            base.OnPropertyChanged(e);
        }

        #region -------------  EVENTS --------------------

        /// <summary>
        /// Needed in the Overviews Control to detect clicked events while playing.
        /// The issue was that other than with the mainbox itself (signum.cs) there was no event sent to this object.
        /// Intercepting this PreviewMouseEvent does the job.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before the try block so move tracking starts even if the calls below throw.
            _leftMouseButtonPressedInside = true;
            try
            {
                // Explicitly raises the control's own preview-down handling from this handler,
                // which the summary says is needed to see clicks during playback.
                OnPreviewMouseLeftButtonDown(e);
                // The event under the pointer at press time decides how OnMouseLeftButtonUp seeks;
                // null means seek to the clicked position.
                _hoveringEvent = PART_Events.GetHoverOverEvent();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        public void ShowTransformations(bool show)
        {
            // Collapsed rather than Hidden, so the transformations panel gives up its layout
            // space.
            if (!show)
            {
                PART_Transformations.Visibility = Visibility.Collapsed;
            }
            else
            {
                PART_Transformations.Visibility = Visibility.Visible;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonUp(e);

                var rd = State.ReviewDisplay;
                // A running player is stopped before the review display is repositioned below.
                if (State.PlayerManager != null && State.PlayerManager.IsPlaying)
                {
                    State.PlayerManager.CurrentPlayer.StopPlay();
                }

                // Without a captured event, x is the pointer's offset inside PART_Marker;
                // PreviewMarker draws there and GetPosition converts it to the value passed to
                // SeekToPosition.
                if (_hoveringEvent == null)
                {
                    var position = e.GetPosition(PART_Marker).X;
                    PART_Marker.PreviewMarker(position);
                    var newPosition = PART_Marker.GetPosition(position);
                    rd.SeekToPosition(newPosition);
                }
                else
                {
                    // Centers the view on the event's start time, then clears the capture so a
                    // later plain click seeks to its own position.
                    rd.SeekToCenterPosition(_hoveringEvent.StartTime);
                    _hoveringEvent = null;
                }
            }
            catch (Exception exception)
            {
                // Failures here are reported through State.Error instead of the logger.
                State.Error = exception;
            }
        }

        private void _PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag stops _PreviewMouseMove from moving the marker until the next
            // press inside.
            _leftMouseButtonPressedInside = false;
            // has to be called before _MouseLeave is called. Otherwise _MouseLeave:: if (e.LeftButton == MouseButtonState.Pressed) throws
            OnPreviewMouseLeftButtonUp(e);
        }


        /// <summary>
        /// Currently there is a bug in which a mouseup outside of the control (when entering back in the control) will not suppress the mouse triangle display
        /// What we do now is preventing the mouse marker to move when its state = pressed.
        /// How should work)
        /// In case user presses left mouse button mouse marker move has to be stop and only until mouse button is released mouse marker continues
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Only when the pointer leaves with the left button held and is not over the
                // marker row: a negative x is passed to PreviewMarker and the event is marked
                // handled.
                if (e.LeftButton == MouseButtonState.Pressed && !PART_Marker.IsMouseOver)
                {
                    PART_Marker.PreviewMarker(-1);
                    e.Handled = true;
                }

                // The base leave handling runs whether or not the branch above fired.
                base.OnMouseLeave(e);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            
            try
            {
                base.OnRenderSizeChanged(sizeInfo);
                // Row 1 of the overview grid gives the transformations panel its height; the copy
                // happens only for a positive height, so an unmeasured or collapsed row leaves the
                // panel unchanged, and a grid with fewer than two rows throws into the logger.
                if (PART_OverViewGrid.RowDefinitions[1].ActualHeight > 0)
                {
                    PART_Transformations.Height = PART_OverViewGrid.RowDefinitions[1].ActualHeight;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private void _PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless the press began inside this control.
            if (!_leftMouseButtonPressedInside) return;

            try
            {
                // While dragging, the marker preview follows x and the captured event is dropped,
                // so release seeks to the dragged position rather than centering on the event.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    PART_Marker.PreviewMarker(e.GetPosition(PART_Marker).X);
                    _hoveringEvent = null;
                }
                base.OnPreviewMouseMove(e);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Read-only pass-through of the transformations panel's splitter state.
        /// </summary>
        public bool EnableSplitter { get { return PART_Transformations.EnableSplitter; } }
        
        private void _DragOver(object sender, DragEventArgs e)
        {
            // Data lacking the "DragDropLabelItem" format is refused with effect None; Handled
            // stays false so it keeps routing. Matching data keeps its effects unchanged.
            if (!e.Data.GetDataPresent("DragDropLabelItem"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = false;
            }
        }

        private void _DragEnter(object sender, DragEventArgs e)
        {
            // Same refusal rule as _DragOver, applied when the drag first enters.
            if (!e.Data.GetDataPresent("DragDropLabelItem"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = false;
            }
        }

        private void _Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Foreign formats are ignored, and an empty label list returns before the license
                // check.
                if (!e.Data.GetDataPresent("DragDropLabelItem")) return;

                var dragDropLabelItem = e.Data.GetData("DragDropLabelItem") as DragDropLabelItem;
                if (dragDropLabelItem.Labels.Count < 1) return;

                // The thrown exception lands in the catch below and is shown through State.Error.
                if (!State.LicenseClient.IsAllowed(Features.Trend))
                    throw new Exception(Strings.TrendFeatureNotLicensedString);

                var rd = DataContext as SignumStateManager;

                rd.ReviewDisplay.GetAllChannelControl();
                var transformations = new List<MontageTrace>();
                foreach (var label in dragDropLabelItem.Labels)
                {
                    // Each dropped trace is cloned as a MontageTrace and given a new Guid and
                    // Special = false, so the window works on copies with fresh ids rather than
                    // the originals.
                    var trace = ((SignumDataBase)label.Item2.Trace).Clone() as MontageTrace;
                    trace.TraceId = Guid.NewGuid();
                    trace.Special = false;
                    transformations.Add(trace);
                }

                using (new WaitCursor(false))
                {
                    // The helper returns the new window through the out parameter into
                    // _trendsPopout and wires the close-request and Closing callbacks.
                    AddTransformationPopupHelper.PrepareAndShowAddTransformationPopup(out _trendsPopout, transformations, State, _onRequestCloseAddTracesPopup, _trendsPopoutClosing);

                    if (State != null)
                    {
                        // Removing before adding keeps a single subscription across repeated
                        // drops.
                        State.PropertyChanged -= _State_PropertyChanged;
                        State.PropertyChanged += _State_PropertyChanged;
                    }
                }
                
            }
            catch(Exception ex)
            {
                State.Error = ex;
            }
        }

        void _State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "IsLoggedIn" changes matter: on logout with a window open, it is closed through
            // the dispatcher and this listener detaches; errors are logged.
            if (e.PropertyName.Equals("IsLoggedIn"))
            {
                var state = sender as SignumStateManager;
                if (state != null && !state.IsLoggedIn && _trendsPopout != null)
                {
                    try
                    {                        
                        Application.Current.Dispatcher.Invoke(_trendsPopout.Close);
                        state.PropertyChanged -= _State_PropertyChanged;
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception);
                    }
                }
            }
        }

        private void _trendsPopoutClosing(object sender, CancelEventArgs e)
        {
            // Clearing the reference on Closing is what lets the null checks elsewhere tell
            // whether a window is still open.
            _trendsPopout = null;
        }

        private void _onRequestCloseAddTracesPopup()
        {
            if (_trendsPopout != null)
            {
                _trendsPopout.Close();
            }

            // Detaches the listener even when no window was open.
            State.PropertyChanged -= _State_PropertyChanged;
        }

        #endregion

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Drops keyboard focus after any combo box selection change; an exception is
                // logged.
                Keyboard.ClearFocus();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }
    }
}
