/*
 * A WPF templated control that floats over one event marker on a canvas and offers that event's
 * actions: delete, integer, enumeration or decimal value editing, annotation or
 * monitoring-inspection dialogs, context switching, an impedance dialog, width-resize handles and
 * keep-video toggles. The constructor binds it to an EventControlBase that must carry a marker and
 * subscribes to that control's size, mouse, selection and hit-test changes. OnApplyTemplate then
 * looks up the named template parts and shows and wires only those the event type asks for. Value
 * edits are written straight to the base event's marker, while delete and context switch are
 * raised as events for the owner. Mouse handlers on both controls toggle visibility and the event
 * layer's z-index, and size changes keep this control aligned to the event plus ActionMargin.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;

using Toolbox.Utils;
using ralvaTra.Patient.CommonUI.CustomControls;

using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Controls.CommonControls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class EventActionControls : System.Windows.Controls.Control
    {
        #region Private variables

        /// <summary>
        /// Template parts are looked up by name in OnApplyTemplate and stay null until the template
        /// has been applied.
        /// </summary>
        private System.Windows.Controls.Grid _border;
        private System.Windows.Controls.Button _deleteButton;
        /// <summary>
        /// One combobox serves two kinds of value: integers for NumericalType 1 and enumeration
        /// items for NumericalType 3, each with its own items and selection handler.
        /// </summary>
        private System.Windows.Controls.ComboBox _numericalEventValues;
        private System.Windows.Controls.TextBox _decimalNumericalEventValues;
        private System.Windows.Controls.Button _annotationButton;
        /// <summary>
        /// Looked up only for monitoring-inspection events; for every other type this field stays
        /// null.
        /// </summary>
        private System.Windows.Controls.Button _micButton;
        private System.Windows.Controls.Primitives.ToggleButton _switchContextButton;
        private System.Windows.Controls.Button _impedanceButton;
        private System.Windows.Controls.Button _resizeLeft;
        private System.Windows.Controls.Button _resizeRight;

        /// <summary>
        /// Used only for prune event types. Their checked state is derived from the marker's
        /// PruneVideo in _SetKeepVideoButtonsIsChecked.
        /// </summary>
        private System.Windows.Controls.Primitives.ToggleButton _keepVideo1;
        private System.Windows.Controls.Primitives.ToggleButton _keepVideo2;

        #endregion

        #region Public properties

        /// <summary>
        /// The extra space the mouse-events depend on around the width and height of this control.
        /// </summary>
        public static readonly DependencyProperty ActionMarginProperty =
            DependencyProperty.Register(
                "ActionMargin",
                typeof(System.Windows.Thickness),
                typeof(EventActionControls));

        /// <summary>
        /// The extra space the mouse-events depend on around the width and height of this control.
        /// </summary>
        public System.Windows.Thickness ActionMargin
        {
            // ActionMargin is subtracted from the event's canvas position and added to its size in
            // _BaseEventSizeChanged, so the control reaches past the event on every side.
            get { return (System.Windows.Thickness)GetValue(ActionMarginProperty); }
            set { SetValue(ActionMarginProperty, value); }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Occurs when Delete button is clicked and Type.IsEventMarkerDeletable is set to true
        /// </summary>
        public event EventHandler<EventControlBaseEventArgs> DeleteEvent;

        /// <summary>
        /// Occurs when switch context is clicked or switched by key
        /// </summary>
        public event EventHandler<EventControlBaseEventArgs> SwitchContext;

        #endregion

        #region Constructor and initializing

        /// <summary>
        /// Points the default style key at this type so WPF takes the template from the style keyed
        /// by EventActionControls; the inherited Control style supplies none of the PART_ elements
        /// that OnApplyTemplate looks up.
        /// </summary>
        static EventActionControls()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EventActionControls),
                new FrameworkPropertyMetadata(typeof(EventActionControls)));
        }

        #endregion

        /// <summary>
        /// The labels of the parent ReviewTraceControl. Used by e.g. the impedance dialog
        /// </summary>
        public IEnumerable<ralvaTra.Signum.Data.Label> Labels { get; set; }

        /// <summary>
        /// Whenever the template of the action control is applied this event is called
        /// </summary>
        public event EventHandler TemplateApplied;

        /// <summary>
        /// The template is applied whenever WPF wants to show the control. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Enumeration editing is offered only when the DataContext is a ReviewDisplayViewModel
            // whose state is a ReaderStateManager reporting a server version of 2.3 or higher; any
            // exception while checking leaves this flag false.
            bool isVersionHigherThan22 = false;
            try
            {
                if (DataContext is ReviewDisplayViewModel &&
                    (DataContext as ReviewDisplayViewModel).State is ReaderStateManager &&
                    ((DataContext as ReviewDisplayViewModel).State as ReaderStateManager).ServerVersion >= new Version(2, 3))
                {
                    isVersionHigherThan22 = true;
                }
            }
            catch
            {
            }
            base.OnApplyTemplate();

            // Main border
            _border = GetTemplateChild("PART_BorderGrid") as System.Windows.Controls.Grid;

            // Delete button
            _deleteButton = GetTemplateChild("PART_DeleteButton") as System.Windows.Controls.Button;
            // _Type comes from the base event. Each part below is made visible and given a handler
            // only when the event type asks for it, so the other parts keep whatever visibility
            // the template gives them.
            if (_Type.IsEventMarkerDeletable)
            {
                _deleteButton.Visibility = System.Windows.Visibility.Visible;
                _deleteButton.Click += _DeleteButtonClick;
            }

            // NumericalValue combobox
            _numericalEventValues = GetTemplateChild("PART_NumericalValues") as System.Windows.Controls.ComboBox;
            // NumericalType 1 fills the combobox with a range of integers; selecting one writes it
            // to the marker's NumericalValue.
            if (_Type.NumericalType == 1)
            {
                _numericalEventValues.Visibility = System.Windows.Visibility.Visible;
                _PopulateNumericalCombobox();
                _numericalEventValues.SelectionChanged += _NumericalEventValuesSelectionChanged;
            }

            // NumericalType 3 reuses the same combobox for enumeration names, but only when the
            // version check above succeeded.
            if (_Type.NumericalType == 3 && isVersionHigherThan22)
            {
                _numericalEventValues.Visibility = System.Windows.Visibility.Visible;
                _PopulateEnumerationCombobox();
                _numericalEventValues.SelectionChanged += _EnumerationEventValuesSelectionChanged;
            }

            _decimalNumericalEventValues = GetTemplateChild("PART_DecimalNumericalValues") as System.Windows.Controls.TextBox;
            // NumericalType 2 edits a free decimal value in a text box, committed when focus
            // leaves it.
            if (_Type.NumericalType == 2)
            {
                _decimalNumericalEventValues.Visibility = System.Windows.Visibility.Visible;
                _decimalNumericalEventValues.Text = _BaseEvent.EventMarker.NumericalValue.ToString();
                _decimalNumericalEventValues.LostFocus += _decimalNumericalEventValues_LostFocus;
            }

            // Annotation button
            _annotationButton = GetTemplateChild("PART_AnnotationButton") as System.Windows.Controls.Button;
            if (_Type.IsEventMarkerEditAble)
            {
                _annotationButton.Visibility = System.Windows.Visibility.Visible;
                _annotationButton.Click += _AnnotationButtonClick;
            }

            // The MIC button shares the annotation click handler, which chooses the dialog by the
            // marker's event type.
            if (_Type.EventTypeId == EventTypes.MonitoringInspectionEvent)
            {
                _micButton = GetTemplateChild("PART_MICButton") as System.Windows.Controls.Button;
                _micButton.Visibility = System.Windows.Visibility.Visible;
                _micButton.Click += _AnnotationButtonClick;
            }

            // Context
            _switchContextButton = GetTemplateChild("PART_SwitchContextButton") as System.Windows.Controls.Primitives.ToggleButton;
            if (_Type.IsContext)
            {
                _switchContextButton.Visibility = System.Windows.Visibility.Visible;
                _switchContextButton.Click += _SwitchContextButtonClick;
            }

            // Impedance button
            _impedanceButton = GetTemplateChild("PART_ImpedanceButton") as System.Windows.Controls.Button;
            if (_Type.EventTypeId == EventTypes.Impedance)
            {
                _impedanceButton.Visibility = System.Windows.Visibility.Visible;
                _impedanceButton.Click += _ImpedanceButtonClick;
            }

            // Resizing width
            _resizeLeft = GetTemplateChild("PART_ResizeLeft") as System.Windows.Controls.Button;
            _resizeRight = GetTemplateChild("PART_ResizeRight") as System.Windows.Controls.Button;
            // Width handles appear only for durations whose marker may be changed and which are
            // not measurement-tool events.
            if (_Type.IsDuration && _Type.IsEventMarkerChangeable && !EventTypes.IsMeasurementToolEvent(_BaseEvent.EventType.EventTypeId))
            {
                _resizeLeft.Visibility = System.Windows.Visibility.Visible;
                _resizeRight.Visibility = System.Windows.Visibility.Visible;
                _resizeRight.Click += _ResizeRightClick;
                _resizeLeft.Click += _ResizeLeftClick;
            }

            // Keep video
            _keepVideo1 = GetTemplateChild("PART_KeepVideo1") as ToggleButton;
            _keepVideo2 = GetTemplateChild("PART_KeepVideo2") as ToggleButton;
            
            // Unlike the other parts, the keep-video toggles are null-checked, so a template
            // without them skips this whole block.
            if (_Type.IsPrune && _keepVideo1 != null && _keepVideo2 != null)
            {
                var videoIndexes = _BaseEvent.VideoStreams;

                // Each toggle is shown only if its stream index occurs in VideoStreams: index 0
                // for Video 1 and index 1 for Video 2. For example, streams {0} show only the
                // first toggle. Tooltips and click handlers are set on both toggles regardless.
                if (videoIndexes.Count(i => i == 0) > 0)
                {
                    _keepVideo1.Visibility = System.Windows.Visibility.Visible;
                }

                if (videoIndexes.Count(i => i == 1) > 0)
                {
                    _keepVideo2.Visibility = System.Windows.Visibility.Visible;
                }

                _keepVideo1.ToolTip = "Video 1";
                _keepVideo2.ToolTip = "Video 2";

                _keepVideo1.Click += _KeepVideo1ButtonClick;
                _keepVideo2.Click += _KeepVideo2ButtonClick;
                // Syncs both toggles to the value already stored on the marker before any click.
                _SetKeepVideoButtonsIsChecked(_BaseEvent.EventMarker.PruneVideo);
            }

            // Raised last, so subscribers see every part already found and wired.
            if (TemplateApplied != null)
            {
                TemplateApplied(this, EventArgs.Empty);
            }
        }

        private void _KeepVideo2ButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _SetKeepVideo(PruneVideoTypes.Video2);
        }

        private void _KeepVideo1ButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _SetKeepVideo(PruneVideoTypes.Video1);
        }

        /// <summary>
        /// Stores the new PruneVideo on the marker so that each click flips only the clicked
        /// toggle. A request of Both or None, or a current value of Both, is stored as is. From
        /// None, a click on Video1 gives Video2 and the reverse. From Video1, Video1 gives Both and
        /// Video2 gives None. From Video2, Video1 gives None and Video2 gives Both. The toggles are
        /// then re-synced from the local copy, and any exception goes to the shared error handler.
        /// </summary>
        private void _SetKeepVideo(PruneVideoTypes pruneVideoType)
        {
            try
            {
                var currentPruneVideoType = _BaseEvent.EventMarker.PruneVideo;
                if (pruneVideoType == PruneVideoTypes.Both || pruneVideoType == PruneVideoTypes.None ||
                    currentPruneVideoType == PruneVideoTypes.Both)
                {
                    currentPruneVideoType = pruneVideoType;
                    _BaseEvent.EventMarker.PruneVideo = pruneVideoType;
                }
                else
                {
                    switch (currentPruneVideoType)
                    {
                        case PruneVideoTypes.None:
                            switch (pruneVideoType)
                            {
                                case PruneVideoTypes.Video1:
                                    currentPruneVideoType = PruneVideoTypes.Video2;
                                    _BaseEvent.EventMarker.PruneVideo = PruneVideoTypes.Video2;
                                    break;
                                case PruneVideoTypes.Video2:
                                    currentPruneVideoType = PruneVideoTypes.Video1;
                                    _BaseEvent.EventMarker.PruneVideo = PruneVideoTypes.Video1;
                                    break;
                            }
                            break;
                        case PruneVideoTypes.Video1:
                            switch (pruneVideoType)
                            {
                                case PruneVideoTypes.Video1:
                                    currentPruneVideoType = PruneVideoTypes.Both;
                                    _BaseEvent.EventMarker.PruneVideo = PruneVideoTypes.Both;
                                    break;
                                case PruneVideoTypes.Video2:
                                    currentPruneVideoType = PruneVideoTypes.None;
                                    _BaseEvent.EventMarker.PruneVideo = PruneVideoTypes.None;
                                    break;
                            }
                            break;
                        case PruneVideoTypes.Video2:
                            switch (pruneVideoType)
                            {
                                case PruneVideoTypes.Video1:
                                    currentPruneVideoType = PruneVideoTypes.None;
                                    _BaseEvent.EventMarker.PruneVideo = PruneVideoTypes.None;
                                    break;
                                case PruneVideoTypes.Video2:
                                    currentPruneVideoType = PruneVideoTypes.Both;
                                    _BaseEvent.EventMarker.PruneVideo = PruneVideoTypes.Both;
                                    break;
                            }
                            break;
                    }
                }
                // Re-syncing overrides the toggle's own IsChecked flip from the click, so the
                // buttons always mirror the marker value.
                _SetKeepVideoButtonsIsChecked(currentPruneVideoType);
            }
            catch (Exception ex)
            {
                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// Maps the marker value onto the toggles. None checks both, Both clears both, and Video1
        /// or Video2 checks only the toggle of that name. Any other value leaves both toggles
        /// untouched.
        /// </summary>
        private void _SetKeepVideoButtonsIsChecked(PruneVideoTypes pruneVideoType)
        {
            switch (pruneVideoType)
            {
                case PruneVideoTypes.None:
                    _keepVideo1.IsChecked = true;
                    _keepVideo2.IsChecked = true;
                    break;
                case PruneVideoTypes.Video1:
                    _keepVideo1.IsChecked = true;
                    _keepVideo2.IsChecked = false;
                    break;
                case PruneVideoTypes.Video2:
                    _keepVideo1.IsChecked = false;
                    _keepVideo2.IsChecked = true;
                    break;
                case PruneVideoTypes.Both:
                    _keepVideo1.IsChecked = false;
                    _keepVideo2.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Resizing itself is done by the base event; this only names the edge whose handle was
        /// pressed.
        /// </summary>
        private void _ResizeLeftClick(object sender, RoutedEventArgs e)
        {
            _BaseEvent.StartResizingWidthHandle(ResizeHandles.Left);
        }

        private void _ResizeRightClick(object sender, RoutedEventArgs e)
        {
            _BaseEvent.StartResizingWidthHandle(ResizeHandles.Right);
        }

        /// <summary>
        /// This control does not store context state; the owner receives the base event. The
        /// tooltip changes only through SetSwitchContextToggleButtonChecked.
        /// </summary>
        private void _SwitchContextButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SwitchContext != null)
            {
                SwitchContext(this, new EventControlBaseEventArgs(_BaseEvent));
            }
        }

        /// <summary>
        /// Sets the checked state and tooltip of the context button
        /// </summary>
        public void SetSwitchContextToggleButtonChecked(bool isChecked)
        {
            // Does nothing until OnApplyTemplate has found the toggle, so a call made before the
            // template is applied is lost.
            if (_switchContextButton != null)
            {
                _switchContextButton.IsChecked = isChecked;
                if (isChecked)
                {
                    _switchContextButton.ToolTip = Localization.Strings.SwitchOffEventContextString;
                }
                else
                {
                    _switchContextButton.ToolTip = Localization.Strings.SwitchOnEventContextString;
                }
            }
        }

        /// <summary>
        /// Monitoring-inspection markers get a MonitoringInspectionBox with a comment view model as
        /// the dialog's DataContext. All other markers get an AnnotationBox, whose permission to
        /// edit comes from EventLayer.GetCanModify on this control.
        /// </summary>
        private void _AnnotationButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var tempWindow = new TransparentDialog();
            System.Windows.Controls.UserControl control;

            if (_BaseEvent.EventMarker.EventTypeId == EventTypes.MonitoringInspectionEvent)  // MIC pressed
            {
                control = new MonitoringInspectionBox(false);

                tempWindow.Owner = Application.Current.MainWindow;
                tempWindow.Content = control;
                tempWindow.DataContext = new MonitoringInspectionCommentViewModel(_BaseEvent.EventMarker, false);
            }
            else  // Annotation pressed
            {
                control = new AnnotationBox(_BaseEvent.EventMarker, EventLayer.GetCanModify(this));

                tempWindow.Owner = Application.Current.MainWindow;
                tempWindow.Content = control;
            }

            Window videoPanel = null;

            // Every window whose Uid equals the VideoPanel type name is hidden so it cannot cover
            // the modal dialog.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Uid == typeof(Panels.VideoPanel).ToString())
                {
                    videoPanel = window;
                    videoPanel.Visibility = Visibility.Hidden;
                }
            }

            // ShowDialog blocks until the dialog closes; only then is the video panel made visible
            // again.
            tempWindow.ShowDialog();

            if (videoPanel != null)
            {
                videoPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A code-behind way of triggering the annotation button click event
        /// </summary>
        public void ShowAnnotationDialog()
        {
            // Passes null event args, which the handler never reads.
            _AnnotationButtonClick(this, null);
        }

        private void _ImpedanceButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing opens when the marker has no impedance data. The labels set on this control
            // are handed to the view model, and focus returns to the main window once the modal
            // window closes.
            if (_BaseEvent.EventMarker.Impedance != null)
            {
                var vm = new ImpedanceViewModel(_BaseEvent.EventMarker.Impedance, Labels, 38);

                var window = new ImpedanceWindow();
                window.DataContext = vm;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
                Application.Current.MainWindow.Focus();
            }
        }

        /// <summary>
        /// Returns the EventMarker of the base EventControlBase
        /// </summary>
        public EventMarker EventMarker
        {
            get { return _BaseEvent.EventMarker; }
        }


        /// <summary>
        /// The selected value is an int from the range built in _PopulateNumericalCombobox. It is
        /// turned into a string and parsed back as a double before being stored.
        /// </summary>
        private void _NumericalEventValuesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            double doubleValue;
            if (double.TryParse(_numericalEventValues.SelectedValue.ToString(), out doubleValue))
            {
                _BaseEvent.EventMarker.NumericalValue = doubleValue;
            }
        }

        private void _EnumerationEventValuesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Stores the selected item's string form. When the combobox is populated again, the
            // stored value is matched against the items' Name.
            _BaseEvent.EventMarker.EnumerationValue = _numericalEventValues.SelectedValue.ToString();
        }

        /// <summary>
        /// Convenience-property to get the EventType of the event
        /// </summary>
        private EventType _Type
        {
            get { return _BaseEvent.EventType; }
        }

        private void _DeleteButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Deletability is checked again here, and the owner subscribed to DeleteEvent performs
            // the actual removal.
            if (_BaseEvent.EventType != null &&
                _BaseEvent.EventType.IsEventMarkerDeletable &&
                DeleteEvent != null)
            {
                DeleteEvent(this, new EventControlBaseEventArgs(_BaseEvent));
            }
        }

        /// <summary>
        /// Set once by the constructor; every member that reads the marker or the event type goes
        /// through it.
        /// </summary>
        private EventControlBase _BaseEvent { get; set; }

        public Guid EventId
        {
            get { return _BaseEvent.EventMarker.EventId; }
        }

        public EventActionControls(EventControlBase baseEvent)
        {
            // Every handler dereferences EventMarker, so a base event without a marker is refused
            // up front.
            if (!baseEvent.HasMarker)
            {
                throw new NotSupportedException("EventControlBase must have an EventMarker!");
            }

            _BaseEvent = baseEvent;
            // These subscriptions let the action controls follow the event's size, hover,
            // selection and hit-testing, as the handlers below do.
            _BaseEvent.SizeChanged += _BaseEventSizeChanged;
            _BaseEvent.PreviewMouseMove += _BaseEventPreviewMouseMove;
            _BaseEvent.MouseLeave += _BaseEventMouseLeave;
            _BaseEvent.IsSelectedChanged += _BaseEventIsSelectedChanged;
            _BaseEvent.IsHitTestVisibleChanged += _BaseEventIsHitTestVisibleChanged;
        }

        private void _BaseEventIsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors the event so these controls stop taking input whenever the event does.
            IsHitTestVisible = _BaseEvent.IsHitTestVisible;
        }

        private void _BaseEventIsSelectedChanged()
        {
            // The base event's ActionControlsVisitility flag is kept in step with this control's
            // own Visibility here and in every mouse handler.
            Visibility = Visibility.Visible;
            _BaseEvent.ActionControlsVisitility = Visibility.Visible;
        }

        #region Methods related to NumericalValue combobox

        /// <summary>
        /// Sets the combobox values and selects the current value of the event.
        /// </summary>
        private void _PopulateNumericalCombobox()
        {
            try
            {
                // Items are every integer from NumericalMin to NumericalMax inclusive. For
                // example, min 1 and max 5 give Range(1, 5), which is 1 to 5. The marker's value
                // is truncated to int to select an item, and any exception leaves the combobox as
                // it was.
                _numericalEventValues.ItemsSource = Enumerable.Range((int)_Type.NumericalMin, (int)(_Type.NumericalMax - _Type.NumericalMin + 1));
                _numericalEventValues.SelectedItem = (int)_BaseEvent.EventMarker.NumericalValue;
            }
            catch
            {
                // eating exception to make it work with new DB which doesn't have this column in EventType
            }
        }

        /// <summary>
        /// Sets the combobox values, sizes the combobox to the longest value and selects the current value of the event.
        /// </summary>
        private void _PopulateEnumerationCombobox()
        {
            // Items are the event type's enumeration objects, so the displayed text is each item's
            // ToString().
            _numericalEventValues.ItemsSource = _Type.Enumerations.ToArray();

            try
            {
                double size;
                double maxSize = 0;

                // Find the longest string
                System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock() 
                { Text = "", TextWrapping = System.Windows.TextWrapping.Wrap };

                // Each item is measured with unlimited space and then arranged, so ActualWidth
                // holds its one-line width. The widest wins, and any failure leaves the combobox
                // at its template width.
                foreach (object item in _numericalEventValues.ItemsSource)
                {
                    textBlock.Text = item.ToString();

                    textBlock.Measure
                                (new System.Windows.Size(
                                        double.PositiveInfinity,
                                        double.PositiveInfinity));

                    textBlock.Arrange(new System.Windows.Rect(textBlock.DesiredSize));

                    size = textBlock.ActualWidth;

                    if (size > maxSize)
                        maxSize = size;
                }

                // Set combobox width
                _numericalEventValues.Width = maxSize + 22; //adding padding
            }
            catch (Exception)
            {
            }


            // An existing value is matched case-insensitively on Name, and no match leaves nothing
            // selected. Without a value, the first enumeration is chosen, and an empty list
            // selects nothing.
            if (!String.IsNullOrEmpty(_BaseEvent.EventMarker.EnumerationValue)) // Select value for event 
                _numericalEventValues.SelectedItem = _Type.Enumerations.FirstOrDefault(s => s.Name.Equals(_BaseEvent.EventMarker.EnumerationValue, StringComparison.InvariantCultureIgnoreCase));
            else // Event wasn't created in this session and therefor has no enumeration value - Select default value
                if(_Type.Enumerations.Count > 0)
                    _numericalEventValues.SelectedItem = _Type.Enumerations.First();
        }
        #endregion
        


        #region Mouse-interactions
        
        private void _BaseEventMouseLeave(object sender, MouseEventArgs e)
        {
            // If the pointer moved from the event onto these controls, they stay shown; otherwise
            // they are hidden and the layer drops back to z-index 0.
            if (IsMouseOver)
                return;

            Visibility = Visibility.Hidden;
            _BaseEvent.ActionControlsVisitility = Visibility.Collapsed;

            // Event should not believe it's hovered anymore
            _BaseEvent.SetEventLayerZIndex(0);
        }

        private void _BaseEventPreviewMouseMove(
            object sender,
            MouseEventArgs e)
        {
            // Hovering lifts the event layer to z-index 10, and moving the pointer with the left
            // button up shows these controls again.
            _BaseEvent.SetEventLayerZIndex(10);

            // If the mouse is pressed, hide annotation button
            // to prevent the annotation button from obstructing event.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Visibility = Visibility.Hidden;
                _BaseEvent.ActionControlsVisitility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
                _BaseEvent.ActionControlsVisitility = Visibility.Visible;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving these controls always hides them, even when the pointer goes back onto the
            // event; the event's next PreviewMouseMove shows them again.
            base.OnMouseLeave(e);

            Visibility = Visibility.Hidden;
            _BaseEvent.ActionControlsVisitility = Visibility.Collapsed;

            // Event should not believe it's hovered anymore
            _BaseEvent.SetEventLayerZIndex(0);
        }

        #endregion

        /// <summary>
        /// Assures that this control always is the same width and height as the event tha it belongs to.
        /// </summary>
        private void _BaseEventSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, an event at left 100 and top 50, sized 200 by 30 with an ActionMargin
            // of 10 on each side, puts this control at 90, 40 with a border of 220 by 50. An unset
            // position hides the controls, but the positioning below still runs.
            double left = Canvas.GetLeft(_BaseEvent);
            double top = Canvas.GetTop(_BaseEvent);

            if (double.IsNaN(left) || double.IsNaN(top))
            {
                Visibility = Visibility.Hidden;
                _BaseEvent.ActionControlsVisitility =  Visibility.Collapsed;
            }

            Canvas.SetLeft(this, left - ActionMargin.Left);
            Canvas.SetTop(this, top - ActionMargin.Top);
            _border.Height = _BaseEvent.ActualHeight + ActionMargin.Top + ActionMargin.Bottom;
            _border.Width = _BaseEvent.ActualWidth + ActionMargin.Left + ActionMargin.Right;
        }

        private void _decimalNumericalEventValues_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank text is ignored: the marker keeps its value and the box stays blank.
            if (string.IsNullOrWhiteSpace(_decimalNumericalEventValues.Text))
            { return; }

            double d;
            // Parsing uses the current culture with float styles, so the decimal separator follows
            // the user's locale.
            if (!double.TryParse(_decimalNumericalEventValues.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
            {
                // Invalid format, just restore to previous value:
                _decimalNumericalEventValues.Text = _BaseEvent.EventMarker.NumericalValue.ToString();
                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().Error = new Exception("Invalid number format.");

                return;
            }

            // The range check is inclusive. For example, with a range of 0 to 10, the value 10 is
            // stored while 12 restores the old text and reports the allowed range.
            if (d < _Type.NumericalMin || d > _Type.NumericalMax)
            {
                // outside allowable range, just restore to previous value:
                _decimalNumericalEventValues.Text = _BaseEvent.EventMarker.NumericalValue.ToString();
                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().Error =
                    new Exception(String.Format("Value must be between {0} and {1}.", _Type.NumericalMin, _Type.NumericalMax));

                return;
            }

            _BaseEvent.EventMarker.NumericalValue = d;
        }
    }
}
