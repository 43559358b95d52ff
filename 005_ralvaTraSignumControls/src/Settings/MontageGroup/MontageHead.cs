/*
 * Lets the user build a list of montage traces by clicking sensor buttons on a head drawing. Each
 * trace pairs an active sensor with a reference sensor, or has no reference when the active sensor
 * is bipolar. Clicks and press-drag-release gestures go to _SensorButtonClick, _OtherSensorClick
 * and _ReferenceSensorClicked, which fill in CurrentChannel one input at a time and call
 * _AutoAdvance to move it to its next input or to the next trace. Changes to the bound
 * MontageTraces collection drive the visuals: an added trace gets a MontageArrow on the canvas or
 * marks its sensor buttons as set, a removed trace takes its arrow away and releases its buttons,
 * and a reset rebuilds everything through _ResetMontage. OnPropertyChanged keeps the cached
 * _currentArrow, _activeButton and _referenceButton in step with CurrentChannel, SelectedTraces
 * and CommonReference. It also subscribes to each selected trace, so edits to its Active,
 * Reference or Color update the buttons and arrows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ralvaTra.Signum.Data;
using InputType = ralvaTra.Signum.Data.InputType;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    /// <summary>
    /// Contains sensor buttons for fast and easy montage creation.
    /// </summary>
    internal class MontageHead : ElectrodeHeadControl
    {
        #region DependencyProperties and private variables
        /// <summary>
        /// Receives the exceptions caught by the mouse and sensor handlers, so that a failed
        /// gesture is logged and does not propagate out of the WPF input event.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MontageHead));

        /// <summary>
        /// Used to toggle the IsReadOnly state of the control. This property applies when the control
        /// is to be viewed only, but not modified.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MontageHead),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Changing this value reaches _SetReadOnly through OnPropertyChanged, and OnApplyTemplate
        /// applies it again once the template parts exist.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        /// <summary>
        /// Array containing montage traces that are selected - like in a list box.
        /// </summary>
        public static readonly DependencyProperty SelectedTracesProperty =
            DependencyProperty.Register("SelectedTraces", typeof(MontageTrace[]), typeof(MontageHead));

        /// <summary>
        /// Assigning a new array re-checks the buttons of every trace in it and subscribes to each
        /// trace's PropertyChanged. Assigning null only drops those subscriptions.
        /// </summary>
        public MontageTrace[] SelectedTraces
        {
            get { return (MontageTrace[])GetValue(SelectedTracesProperty); }
            set { SetValue(SelectedTracesProperty, value); }
        }


        /// <summary>
        /// Currently selected montage. Set to null when no montage is being edited.
        /// </summary>
        public static readonly DependencyProperty CurrentChannelProperty =
            DependencyProperty.Register("CurrentChannel", typeof(MontageTrace), typeof(MontageHead));

        /// <summary>
        /// Holds the trace that sensor clicks currently fill in. Its SelectedInputType (None,
        /// Active or Reference) decides which of its sensors the next click sets.
        /// </summary>
        public MontageTrace CurrentChannel
        {
            get { return (MontageTrace)GetValue(CurrentChannelProperty); }
            set { SetValue(CurrentChannelProperty, value); }
        }

        /// <summary>
        /// Sets the current Montage to be displayed in the sensor menu. The montage should
        /// set the property for each montage created and should clear the property when
        /// a new montage is being formed.
        /// </summary>
        public static readonly DependencyProperty MontageTracesProperty =
            DependencyProperty.Register("MontageTraces", typeof(ObservableCollection<MontageTrace>),
                typeof(MontageHead));

        /// <summary>
        /// OnPropertyChanged moves the CollectionChanged subscription from the old collection to
        /// the new one, and many methods return early while this is null.
        /// </summary>
        public ObservableCollection<MontageTrace> MontageTraces
        {
            get { return (ObservableCollection<MontageTrace>)GetValue(MontageTracesProperty); }
            set { SetValue(MontageTracesProperty, value); }
        }

        /// <summary>
        /// Holds the reference label given to each new non-bipolar trace by _CreateNewTrace. Its
        /// button stays checked when other reference buttons are cleared, or when a removed trace
        /// used it.
        /// </summary>
        public static readonly DependencyProperty CommonReferenceProperty =
            DependencyProperty.Register("CommonReference", typeof(Label),
            typeof(MontageHead));

        /// <summary>
        /// Setting this unchecks the previous reference button and checks the new one. Setting it
        /// to null unchecks every reference button.
        /// </summary>
        public Label CommonReference
        {
            get { return (Label)GetValue(CommonReferenceProperty); }
            set { SetValue(CommonReferenceProperty, value); }
        }

        /// <summary>
        /// When false, _AutoAdvance does nothing and the current trace keeps its input state.
        /// _CreateNewTrace sets it back to true on every new trace.
        /// </summary>
        public static readonly DependencyProperty AutoAdvanceProperty =
            DependencyProperty.Register("AutoAdvance", typeof(bool), typeof(MontageHead));

        public bool AutoAdvance
        {
            get { return (bool)GetValue(AutoAdvanceProperty); }
            set { SetValue(AutoAdvanceProperty, value); }
        }

        /// <summary>
        /// Contains controls with arrows that are added to the montage
        /// </summary>
        protected List<MontageArrow> _uiMontageArrows;

        /// <summary>
        /// Keeps track of the button which has been set
        /// Will be updated when a montage trace is selected from the container menu
        /// </summary>
        protected SensorButton _activeButton;

        /// <summary>
        /// Keeps track of the reference button which has been set
        /// Will be updated when a montage trace is selected from the container menu
        /// </summary>
        protected SensorButton _referenceButton;

        /// <summary>
        /// Contains the arrow for the current trace channel being created
        /// </summary>
        protected MontageArrow _currentArrow;


        /// <summary>
        /// Used to store the point on the screen when the user presses the mouse button down on
        /// a sensor.
        /// </summary>
        private Point _mouseButtonDownPoint;

        /// <summary>
        /// This is the distance that the mouse will need to move before it is considered important.
        /// 
        /// </summary>
        private const double _dragMinDistance = 3;

        #endregion

        /// <summary>
        /// Overrides the default style key so WPF looks up this control's template under the
        /// MontageHead type, not under the base control's type.
        /// </summary>
        static MontageHead()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MontageHead),
                new FrameworkPropertyMetadata(typeof(MontageHead)));
        }

        /// <summary>
        /// The arrow list must exist before any property change can reach _ResetMontage.
        /// Registering "MontageTraces" with the property manager makes its AllPropertiesInitialized
        /// event, and so a first _ResetMontage, wait for that property to be set.
        /// </summary>
        public MontageHead()
        {
            _uiMontageArrows = new List<MontageArrow>();

            _propertyManager.RegisterProperty("MontageTraces");
            _propertyManager.AllPropertiesInitialized +=
                _PropertyManagerAllPropertiesInitialized;

            // The view model is only known once a DataContext arrives, so the subscription to its
            // "KickMeHard" notification is made here.
            DataContextChanged += _MontageHead_DataContextChanged;
        }

        private void _MontageHead_DataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // A data context that does not implement INotifyPropertyChanged is ignored, and the
            // control then never receives the "KickMeHard" signal.
            var dataContext = this.DataContext as INotifyPropertyChanged;
            if (dataContext != null)
                dataContext.PropertyChanged += _VM_PropertyChanged;
        }

        private void _VM_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // Only this property name is acted on; every other view model notification is ignored.
            if (e.PropertyName == "KickMeHard")
                _KickMeHard();
        }

        /// <summary>
        /// Every sensor button which have a traces spliced on to it shall be considered "set".
        /// </summary>
        private void _KickMeHard()
        {
            // Without a collection there is nothing to count, and every head button keeps its
            // current IsSet state.
            if (MontageTraces == null)
                return;

            try
            {
                // A head button counts as set when some trace uses its sensor as active and either
                // has a reference-type reference or has a bipolar active. This is the same rule
                // _SetFENVEZASensors applies, here limited to the head buttons.
                foreach (var button in _uiHeadSensorButtons)
                {
                    if (MontageTraces
                           .Count(t => t.Active == button.Sensor
                               && ((t.Reference != null && t.Reference.IsReference)
                                   || t.Active.Description.Bipolar)) > 0)
                        button.IsSet = true;
                    else
                        button.IsSet = false;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void OnApplyTemplate()
        {
            // The base call is made first so the template parts that _SetReadOnly checks for can
            // be located before read-only is applied.
            base.OnApplyTemplate();

            _SetReadOnly(IsReadOnly);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // A drop anywhere on the control discards the trace being built, and marking the event
            // handled stops it from routing further.
            _CancelTrace();
            e.Handled = true;
        }

        private void _PropertyManagerAllPropertiesInitialized(object sender, EventArgs e)
        {
            // This runs once every registered property has been reported through
            // _propertyManager.Activate, which is called in the finally block of
            // OnPropertyChanged.
            _ResetMontage();
        }

        /// <summary>
        /// This will respond when a montage has been selected from the montage container
        /// and be applied to the montage map. It will also respond when for example the user is
        /// finished with editing this montage, finishing with a null-montage. 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                
                // The base handler runs first, so inherited properties such as ItemsSource,
                // NonHeadLabels and ReferenceLabels are processed before this control reacts to
                // them.
                base.OnPropertyChanged(e);

                // update borders of head sensor buttons
                if (e.Property == MontageTracesProperty)
                {
                    // Unsubscribing from the old collection stops its later changes from drawing
                    // arrows on this control.
                    var oldTraces = e.OldValue as ObservableCollection<MontageTrace>;
                    if (oldTraces != null)
                        oldTraces.CollectionChanged -= _MontageTracesCollectionChanged;

                    // Rebuilding also sets CommonReference and CurrentChannel to null, and each of
                    // those assignments comes back through this method if its value changed.
                    _ResetMontage();

                    if (MontageTraces == null)
                    {
                        _currentArrow = null;
                        _activeButton = null;
                        _referenceButton = null;
                        return;
                    }

                    MontageTraces.CollectionChanged += _MontageTracesCollectionChanged;
                    return;
                }

                if (e.Property == CurrentChannelProperty)
                {
                    if (e.NewValue != null)
                    {
                        // When the user switches to a trace other than the last one, a half-built
                        // trace left at the end of the list is dropped first.
                        if (e.NewValue != e.OldValue && e.NewValue != MontageTraces?.LastOrDefault())
                            _RemoveLastIfEmpty();

                        // The cached arrow and buttons are looked up from the new trace so that
                        // later Active and Reference changes know which buttons to uncheck.
                        // _GetTraceArrow gives null for a trace drawn as marked buttons.
                        if (CurrentChannel != null)
                        {
                            _currentArrow = _GetTraceArrow(CurrentChannel.TraceId);
                            _activeButton = _FindSensorButton(CurrentChannel.ActiveName);
                            _referenceButton = _FindSensorButton(CurrentChannel.ReferenceName);                            
                        }
                    }
                    else
                    {
                        // Ending the edit clears the cached arrow and buttons, removes an
                        // incomplete last trace, and unchecks the reference buttons unless a
                        // common reference keeps one chosen.
                        _currentArrow = null;
                        _activeButton = null;
                        _referenceButton = null;
                        _RemoveLastIfEmpty();
                       
                        if (CommonReference == null)
                            _UncheckAllReferenceSensors();
                    }

                    // Both branches end by refreshing the IsSet state of the reference buttons,
                    // because the trace list may have changed.
                    _SetReferenceSensors();
                    return;
                }

                // when the user selects another display from the display
                // menu.
                if (e.Property == ItemsSourceProperty)
                {
                    // Only a different ItemsSource triggers a rebuild. This matters because
                    // _AddMontageArrow chooses between an arrow and marked buttons according to
                    // whether the sensors are in ItemsSource.
                    if (e.NewValue != e.OldValue)
                        _ResetMontage();

                    return;
                }

                if (e.Property == SelectedTracesProperty)
                {
                    // Handlers are removed from the previous selection so edits to traces that are
                    // no longer selected stop moving buttons and arrows.
                    var oldSelected = e.OldValue as MontageTrace[];
                    if (oldSelected != null)
                        foreach (var oldTrace in oldSelected)
                            if (oldTrace != null)
                                oldTrace.PropertyChanged -= _SelectedTracePropertyChanged;

                    if (e.NewValue != null)
                    {
                        // Every checked button is cleared except the common reference, and then
                        // only the sensors of the selected traces are checked again.
                        _UncheckAllFENVEZASensors();
                        _UncheckAllOtherSensors();
                        _UncheckAllReferenceSensorsExceptCommonReference();

                        foreach (var trace in SelectedTraces)
                        {
                            // Removing the handler before adding it keeps a trace that appears
                            // twice, or one that was already subscribed, from getting a second
                            // handler.
                            trace.PropertyChanged -= _SelectedTracePropertyChanged;

                            var tmp = _FindSensorButton(trace.ActiveName);
                            if (tmp != null)
                                tmp.IsChecked = true;

                            tmp = _FindSensorButton(trace.ReferenceName);
                            if (tmp != null)
                                tmp.IsChecked = true;

                            trace.PropertyChanged -= _SelectedTracePropertyChanged;
                            trace.PropertyChanged += _SelectedTracePropertyChanged;
                        }

                        if (SelectedTraces.Count() > 0)
                        {
                            // Only the first selected trace's arrow becomes current, so the
                            // mouse-move line follows that trace.
                            _currentArrow =
                                _GetTraceArrow(SelectedTraces.First().TraceId);
                        }
                    }

                    return;
                }

                if (e.Property == CommonReferenceProperty)
                {
                    // The buttons are found by label name. A label with no matching button leaves
                    // the checked states unchanged.
                    var oldRef = e.OldValue as Label;
                    if (oldRef != null)
                    {
                        var button = _FindSensorButton(oldRef.Name);
                        if (button != null)
                            button.IsChecked = false;
                    }

                    var newRef = e.NewValue as Label;
                    if (newRef != null)
                    {
                        var button = _FindSensorButton(newRef.Name);
                        if (button != null)
                            button.IsChecked = true;
                    }
                    else
                    {
                        _UncheckAllReferenceSensors();
                    }

                    return;
                }

                if (e.Property == NonHeadLabelsProperty)
                {
                    // The other-sensor and reference buttons are rebuilt from new label lists, so
                    // their IsSet marks are recomputed from the current traces.
                    _SetOtherSensors();
                    return;
                }

                if (e.Property == ReferenceLabelsProperty)
                {
                    _SetReferenceSensors();
                    return;
                }

                if (e.Property == IsReadOnlyProperty)
                {
                    _SetReadOnly(IsReadOnly);
                    return;
                }

            }
            catch (Exception error)
            {               
                // Failures while handling a property change are passed to the shared error handler
                // and do not reach the WPF property system.
                ServiceContainer.Current.GetService<IErrorHandler>().Error = error;
            }
            finally
            {
                // This runs after every property change, including the early returns and failures
                // above, so the property manager is always told which property arrived.
                _propertyManager.Activate(e.Property.Name);
            }
        }

        /// <summary>
        /// Disabling the canvas and the two panels blocks sensor clicks while leaving the traces
        /// visible.
        /// </summary>
        private void _SetReadOnly(bool isReadOnly)
        {
            // The template parts may not have been located yet.
            if (_headCanvas == null || _referencePanel == null || _headlessPanel == null)
                return;

            _headCanvas.IsEnabled = !isReadOnly;
            _referencePanel.IsEnabled = !isReadOnly;
            _headlessPanel.IsEnabled = !isReadOnly;
        }

        private void _UncheckAllReferenceSensorsExceptCommonReference()
        {
            // Reference buttons are compared by sensor label, so the common reference stays
            // checked while the other reference buttons are cleared.
            foreach (var button in _uiReferenceSensorButtons.Where(sb => sb.Sensor != CommonReference))
                button.IsChecked = false;
        }

        private MontageArrow _GetTraceArrow(Guid traceId)
        {
            // Arrows are matched by the TraceId of the trace they draw. A trace shown as marked
            // buttons has no arrow, and the result is then null.
            return _uiMontageArrows.FirstOrDefault(x => x.Sensors.TraceId == traceId);
        }

        /// <summary>
        /// A trace is treated as empty when it has no active sensor, or when it has a non-bipolar
        /// active sensor but no reference yet.
        /// </summary>
        private void _RemoveLastIfEmpty()
        {
            if (MontageTraces != null && MontageTraces.Count > 0)
            {
                var tracesCount = MontageTraces.Count();
                // The last trace is found by its Index property, not by its position in the list.
                // For example, with 3 traces it looks for the one whose Index is 2, and nothing is
                // removed if no trace has that index.
                var lastTrace = MontageTraces.FirstOrDefault(t => t.Index == tracesCount - 1);
                if (lastTrace != null && (lastTrace.Active == null ||
                    (!lastTrace.Active.Description.Bipolar && lastTrace.Reference == null)))
                   MontageTraces.Remove(lastTrace);
            }
        }

        /// <summary>
        /// Fires when a property of a trace in the dependency property
        /// "SelectedTraces" changes.
        /// </summary>
        private void _SelectedTracePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is the selected trace whose property changed. Senders of any other type
            // are ignored.
            MontageTrace trace = sender as MontageTrace;
            if (trace == null)
                return;

            if (e.PropertyName == "Active")
            {
                // A bipolar active sensor needs no reference, so any reference is cleared and the
                // rubber-band arrow goes away. A non-bipolar active sensor gets a new arrow if
                // none is in progress.
                _UpdateActive(trace.Active);
                if (trace.Active != null && trace.Active.Description.Bipolar)
                {
                    if (trace.Reference != null)
                        trace.ReferenceName = string.Empty;
                    _RemoveCurrentArrow();
                }
                else if (_currentArrow == null)
                    _AddMontageArrow(trace);

                _SetSensors();
                return;
            }

            if (e.PropertyName == "Reference")
            {
                // A reference-type reference completes the trace without an arrow. Any other
                // reference, or none, makes sure an arrow exists to show the pair.
                _UpdateReference(trace.Reference);
                if (trace.Reference != null && trace.Reference.IsReference)
                    _RemoveCurrentArrow();
                else if (_currentArrow == null)
                    _AddMontageArrow(trace);

                _SetSensors();
                return;
            }

            // A colour chosen on one selected trace is copied to every selected trace, and each
            // trace's arrow is repainted with the colour converted by UITools.LongToColor.
            if (e.PropertyName == "Color")
            {
                if (SelectedTraces == null)
                    return;

                foreach (var trace1 in SelectedTraces)
                {
                    trace1.Color = trace.Color;
                    var tmp = _uiMontageArrows.FirstOrDefault(a => a.Sensors.TraceId == trace1.TraceId);
                    if (tmp != null)
                        tmp.Stroke = new SolidColorBrush((UITools.LongToColor(trace1.Color)));
                }
            }
        }

        /// <summary>
        /// When a user has "engaged" a trace, then draw a line between the current cursor
        /// position and the source of the trace.
        /// </summary>
        /// <param name="e"></param>
        protected override void _CanvasMouseMove(object sender, MouseEventArgs e)
        {
            // While an arrow is in progress its end point follows the cursor in canvas
            // coordinates, drawing a line from the active sensor to the mouse.
            try
            {
                base._CanvasMouseMove(sender, e);
                if (_currentArrow != null)
                    _currentArrow.EndPoint = e.GetPosition(_headCanvas);
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Right clicking the mouse button on the canvas will cancel any trace being edited
        /// </summary>
        protected override void _CanvasMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base._CanvasMouseRightButtonDown(sender, e);
                _CancelTrace();
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        protected override void _CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base._CanvasMouseLeftButtonDown(sender, e);
                // A click on the canvas with no trace in progress does nothing beyond the base
                // handling.
                if (CurrentChannel == null)
                    return;                

                if (CurrentChannel.Active != null)
                {
                    // A click on the canvas finishes a complete trace (bipolar active, or a
                    // reference set) by clearing the current and selected traces. An incomplete
                    // trace is cancelled and removed from the list.
                    if (CurrentChannel.Active.Description.Bipolar || CurrentChannel.Reference != null)
                    {
                        CurrentChannel = null;
                        SelectedTraces = null;
                    }
                    else
                        _CancelTrace();
                }
                else
                    _CancelTrace();
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Positions are measured relative to the root element. For example, a move from (10,10) to
        /// (12,14) gives differences of 2 and 4, and 4 exceeds _dragMinDistance of 3, so it counts
        /// as a move.
        /// </summary>
        private bool _MouseMovedSinceButtonDown(MouseEventArgs e)
        {
            // Get the current mouse position
            var mousePos = e.GetPosition(null);

            var diffX = Math.Abs(mousePos.X - _mouseButtonDownPoint.X);
            var diffY = Math.Abs(mousePos.Y - _mouseButtonDownPoint.Y);

            // Either axis alone passing the threshold is enough. A move of 3 pixels in both axes
            // is still treated as no move.
            return diffX > _dragMinDistance || diffY > _dragMinDistance;
        }

        private void _SetMouseButtonDownPoint(MouseEventArgs e)
        {
            _mouseButtonDownPoint = e.GetPosition(null);
        }

        override protected void _WireSensorEvents(Label label, SensorButton sensorButton)
        {
            // Bipolar sensors complete a trace on their own and use a plain Click. Other sensors
            // take press and release separately, so that a press on the active sensor followed by
            // a release on another sensor sets the reference.
            if (label.Description.Bipolar)
                sensorButton.Click += _SensorButtonClick;
            else
            {
                sensorButton.PreviewMouseLeftButtonDown += _SensorButtonPress;
                sensorButton.PreviewMouseLeftButtonUp += _SensorButtonRelease;
            }
        }

        /// <summary>
        /// Only when in "waiting-for-reference-state" will the sensor button respond
        /// when mouse goes up. This means, that the sensor button needs the left mouse
        /// button up before letting go of the mouse.
        /// </summary>
        /// <param name="e"></param>
        protected override void _SensorButtonRelease(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A release only matters while a trace is waiting for its reference. Once the
                // reference is set, further releases are ignored.
                if (CurrentChannel == null || CurrentChannel.Reference != null)
                    return;

                // A release without movement is treated as the end of an ordinary click, which the
                // press already handled. Only a drag past the threshold turns the button under the
                // release into the reference.
                if (sender is SensorButton && _MouseMovedSinceButtonDown(e) && CurrentChannel != null &&
                    CurrentChannel.SelectedInputType == InputType.Reference)
                {
                    _SensorButtonClick(sender, e);
                    e.Handled = true;
                }
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        protected override void _SensorButtonPress(object sender, MouseButtonEventArgs e)
        {
            // The press point is stored before the click is handled, so the later release can tell
            // a click from a drag.
            _SetMouseButtonDownPoint(e);

            _SensorButtonClick(sender, e);
            // Marking the press handled stops the button from raising its own Click, so the press
            // is not counted twice.
            e.Handled = true;
        }

        /// <summary>
        /// The concept is as follows:
        /// 
        /// A montage trace is created when the user clicks a sensor button.
        /// 
        /// There are 3 states:
        ///     New Montage Creation            => SelectedInputType = None,
        ///     Waiting for Active              => SelectedInputType = Active,
        ///     Waiting for Reference           => SelectedInputType = Reference
        ///     
        /// </summary>
        protected override void _SensorButtonClick(object sender, RoutedEventArgs e)
        {
            // For a new trace, or one in the None state, the press starts a trace. Otherwise the
            // button fills the input the current trace is waiting for.
            SensorButton button = sender as SensorButton;
            var autoAdvance = false;
            if (CurrentChannel == null || CurrentChannel.SelectedInputType == InputType.None)
            {
                _CreateNewTrace(button);
                autoAdvance = true;
            }
            else if (CurrentChannel.SelectedInputType == InputType.Active)
            {
                CurrentChannel.Active = button.Sensor;
                autoAdvance = true;
            }
            else if (CurrentChannel.SelectedInputType == InputType.Reference &&
                (CurrentChannel.Active == null || !CurrentChannel.Active.Description.Bipolar))
            {
                CurrentChannel.Reference = button.Sensor;
                autoAdvance = true;
            }

            if (autoAdvance)
                _AutoAdvance();
        }

        private void _CreateNewTrace(SensorButton button)
        {
            // A bipolar sensor gets no reference. Any other sensor starts with the common
            // reference, which may itself be null.
            Label reference = CommonReference;
            if (button.Sensor.Description.Bipolar)
                reference = null;

            var montageTrace = new MontageTrace(button.Sensor.Name, reference?.Name, AllSensors);
            montageTrace.SetDefaultProperties();

            // Adding to the collection raises CollectionChanged, which draws the arrow or marks
            // buttons through _AddMontageArrow before the trace becomes current.
            MontageTraces.Add(montageTrace);
            CurrentChannel = montageTrace;
            AutoAdvance = true;
        }

        protected override void _ReferenceSensorClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as SensorButton;   

            // While a non-bipolar trace waits for its reference, clicking a reference button makes
            // that sensor the common reference and the trace's reference, then redraws the trace's
            // arrow and advances.
            if (CurrentChannel != null && CurrentChannel.SelectedInputType == InputType.Reference &&
                !CurrentChannel.Active.Description.Bipolar)
            {
                CommonReference = button.Sensor;
                CurrentChannel.Reference = CommonReference;
                _RedrawArrow();
                _AutoAdvance();

                return;
            }

            // Outside that state the reference button acts as a toggle: checked makes its sensor
            // the common reference, unchecked clears it. Any trace in progress takes the same
            // value.
            CommonReference = button.IsChecked != null && (bool) button.IsChecked
                ? button.Sensor
                : null;
            if (CurrentChannel != null)
                CurrentChannel.Reference = CommonReference;
        }

        private void _RedrawArrow()
        {
            // The arrow is replaced only for the last trace and only when the trace is about to
            // move on, so that _AddMontageArrow can redraw it for its new reference.
            var trace = MontageTraces.Last();
            if (CurrentChannel.NextInputType == InputType.Active &&
                CurrentChannel.Equals(trace))
            {
                _RemoveMontageArrow(trace);
                _AddMontageArrow(trace);
            }
        }

        /// <summary>
        /// Resets all sensors attached to the canvas object.
        /// </summary>        
        private void _SetSensors()
        {
            _SetFENVEZASensors();
            _SetReferenceSensors();
            // _SetFENVEZASensors has already handled the other buttons with the stricter rule. Running
            // this afterwards leaves the other buttons set whenever any trace uses them as active.
            _SetOtherSensors();
        }

        /// <summary>
        /// Marks the reference sensors that are in use
        /// </summary>
        private void _SetReferenceSensors()
        {
            // A reference button counts as set whenever any trace uses its sensor as reference,
            // whatever that trace's active sensor is.
            if (MontageTraces == null)
                return;

            foreach (var button in _uiReferenceSensorButtons)
                if (MontageTraces.Count(t => t.Reference == button.Sensor)
                                    > 0)
                    button.IsSet = true;
                else
                    button.IsSet = false;
        }

        private void _SetOtherSensors()
        {
            if (MontageTraces == null)
                return;

            // Under this looser rule, an other-sensor button counts as set whenever any trace uses
            // its sensor as active, with or without a reference.
            foreach (var button in _uiOtherSensorButtons)
                if (MontageTraces.Count(t => t.Active == button.Sensor) > 0)
                    button.IsSet = true;
                else
                    button.IsSet = false;
        }

        private void _SetFENVEZASensors()
        {
            if (MontageTraces == null)
                return;

            // Union combines the head and other buttons without duplicates, so each button is
            // evaluated once.
            foreach (var button in _uiHeadSensorButtons.Union(_uiOtherSensorButtons))
                if (MontageTraces.Count(t => t.Active == button.Sensor
                    && ((t.Reference != null && t.Reference.IsReference)
                        || t.Active.Description.Bipolar)) > 0)
                    button.IsSet = true;
                else
                    button.IsSet = false;
        }

        /// <summary>
        /// Only the in-progress arrow is removed; arrows of finished traces stay on the canvas.
        /// </summary>
        private void _RemoveCurrentArrow()
        {
            if (_currentArrow == null)
                return;

            _headCanvas.Children.Remove(_currentArrow);
            _uiMontageArrows.Remove(_currentArrow);
            _currentArrow = null;
        }

        /// <summary>
        /// During this event the montage is still in the editability state
        /// </summary>
        protected override void _OtherSensorClick(object sender, RoutedEventArgs e)
        {
            // Other-sensor buttons follow the same states as head buttons, with one extra rule: a
            // bipolar sensor can become the active sensor only while the trace has no reference.
            SensorButton button = sender as SensorButton;
            if (CurrentChannel == null)
            {
                _CreateNewTrace(button);
            }
            else if (CurrentChannel.SelectedInputType == InputType.Active
                     && (button.Sensor.Description.Bipolar && CurrentChannel.Reference == null
                         || !button.Sensor.Description.Bipolar))
            {
                CurrentChannel.Active = button.Sensor;
            }
            else if (CurrentChannel.SelectedInputType == InputType.Reference &&
                     !button.Sensor.Description.Bipolar)
                CurrentChannel.Reference = button.Sensor;
            else
                _UncheckAndUnsetButtonIfNotInUse(button);

            _AutoAdvance();
        }

        private void _AutoAdvance()
        {
            // With AutoAdvance off, the trace stays in the same input state after each click.
            if (!AutoAdvance)
                return;

            // When the trace's next input is Active, editing leaves the trace. The last trace ends
            // the edit by clearing CurrentChannel; an earlier trace hands over to the following
            // one in the list, which then waits for its active sensor.
            if (CurrentChannel.NextInputType == InputType.Active)
            {
                if (CurrentChannel == MontageTraces.Last())
                {
                    CurrentChannel = null;
                }
                else
                {
                    CurrentChannel = MontageTraces[MontageTraces.IndexOf(CurrentChannel) + 1];
                    CurrentChannel.SelectedInputType = InputType.Active;
                }
            }
            else
                CurrentChannel.SelectedInputType = CurrentChannel.NextInputType;
        }

        protected override void _HeadMainSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The base handler updates the head layout first, and the arrows then take its Radius
            // and DeltaX/DeltaY values so their ends stay on the resized sensors.
            base._HeadMainSizeChanged(sender, e);

            // update arrow sizes
            foreach (var item in _uiMontageArrows)
            {
                item.Radius = Radius;
                item.DeltaX = DeltaX;
                item.DeltaY = DeltaY;
            }
        }

        private void _RemoveMontageArrow(MontageTrace trace)
        {
            // The arrow is found by TraceId. A trace drawn as marked buttons has no arrow, and
            // nothing is removed.
            var arrow = _uiMontageArrows.Find(item => item.Sensors.TraceId == trace.TraceId);
            if (arrow == null)
                return;

            _uiMontageArrows.Remove(arrow);
            _headCanvas.Children.Remove(arrow);
            // The DeleteTrace handler is detached so a removed arrow can no longer delete traces.
            arrow.DeleteTrace -= arrow_DeleteTrace;
        }

        private void _CancelTrace()
        {
            if (CurrentChannel != null)
            {
                // Removing the trace raises CollectionChanged, whose Remove branch drops the
                // trace's arrow and releases its buttons.
                MontageTraces.Remove(CurrentChannel);
                CurrentChannel = null;

                _headCanvas.Children.Remove(_currentArrow);
                _currentArrow = null;

                if (_activeButton != null)
                    _activeButton.IsChecked = false;
            }
        }

        private void _ResetMontage()
        {
            // The rebuild needs the button lists, the arrow list, the collection and the canvas.
            // Until all of them exist it returns early, and the AllPropertiesInitialized or
            // template path calls it again later.
            if(_uiReferenceSensorButtons == null || _uiHeadSensorButtons == null || _uiMontageArrows == null || MontageTraces == null || _headCanvas == null)
                return;

            // The order matters: every mark is cleared and every arrow removed before each trace
            // is drawn again, so nothing from the previous montage remains.
            _UnsetAllSensors();
            _RemoveAllArrows();
            _AddAllTraces();

            // Clearing the common reference and the current trace ends any edit in progress. Both
            // assignments come back through OnPropertyChanged.
            CommonReference = null;
            CurrentChannel = null;
        }

        private void _AddAllTraces()
        {
            // Each trace goes through _AddMontageArrow, which either draws an arrow or marks the
            // trace's buttons.
            foreach (var item in MontageTraces)
                _AddMontageArrow(item);
        }

        private void _RemoveAllArrows()
        {
            foreach (var arrow in _uiMontageArrows)
                _headCanvas.Children.Remove(arrow);

            _uiMontageArrows.Clear();
        }

        private void _AddMontageArrow(MontageTrace item)
        {
            // Without ItemsSource, the contains checks below cannot be evaluated, so nothing is
            // drawn.
            if (ItemsSource == null)
                return;

            if (_uiMontageArrows == null || _headCanvas == null)
                return;

            // We only continue if an active sensor has been selected.
            // The first parameter is the "active param",
            // and the second is the reference.

            if (item.Active == null)
                return;

            // An arrow is drawn only for a non-bipolar active whose reference is not an FENVEZA
            // combination or FENVEZA reference series and whose sensors are all in ItemsSource. In
            // every other case the buttons are marked as set instead, and the active button
            // carries the trace and the delete handler.
            if (item.Active.Description.Bipolar || (item.Reference != null
                    && (item.Reference.SeriesDescriptionId == SeriesDescriptions.FENVEZACombination
                    || item.Reference.SeriesDescriptionId == SeriesDescriptions.FENVEZAReference)
                    || (!ItemsSource.Contains(item.Active) || (item.Reference != null && !ItemsSource.Contains(item.Reference)))))
            {
                // The active button takes the trace and the delete handler, so deleting from the
                // button removes the trace just as deleting an arrow does.
                var button = _FindSensorButton(item.ActiveName);
                if (button != null)
                {
                    button.IsSet = true;
                    button.MontageTrace = item;
                    button.DeleteTrace += arrow_DeleteTrace;
                }

                if (item.Reference != null)
                {
                    var button2 = _FindSensorButton(item.ReferenceName);
                    if (button2 != null)
                    {
                        button2.IsSet = true;
                        return;
                    }
                }
            }
            else
            {
                // Creation of an active montage
                var arrow = new MontageArrow(item.Color);
                arrow.DeleteTrace += arrow_DeleteTrace;

                arrow.Owner = _headCanvas;
                arrow.Style = MontageArrowStyle;
                arrow.Sensors = item;

                arrow.Radius = Radius;
                arrow.DeltaX = DeltaX;
                arrow.DeltaY = DeltaY;

                // An arrow for a trace without a reference becomes the in-progress arrow that
                // follows the mouse. An arrow for a trace that already has a reference is fixed.
                if (item.Reference == null)
                    _currentArrow = arrow;
                else
                    _currentArrow = null;

                _uiMontageArrows.Add(arrow);
                _headCanvas.Children.Add(arrow);
            }
        }

        // removes all traces matching the deleted trace
        private void arrow_DeleteTrace(object sender, EventArgs e)
        {
            // DeleteTrace is raised with the trace as the sender; any other sender is ignored.
            var item = sender as MontageTrace;
            if (item != null)
            {
                // Matches are gathered first and removed afterwards, because removing from an
                // ObservableCollection while enumerating it throws InvalidOperationException.
                var deleteCount = new List<MontageTrace>();
                // Every trace whose CompareSpecialSettings matches the deleted trace is removed,
                // not only the trace that was clicked.
                foreach (var trace in MontageTraces)
                    if (trace.CompareSpecialSettings(item))
                        deleteCount.Add(trace);

                foreach (var trace in deleteCount)
                    MontageTraces.Remove(trace);
            }
        }

        private void _UpdateActive(Label item)
        {
            // The previously active button is unchecked before the new one is checked, so at most
            // one active button checked here stays on at a time.
            if (_activeButton != null)
                _activeButton.IsChecked = false;

            if (item == null)
                return;

            // An active label with no matching button leaves _activeButton null, so a later change
            // has nothing to uncheck.
            _activeButton = _FindSensorButton(item.Name);
            if (_activeButton == null)
                return;

            _activeButton.IsChecked = true;
        }

        /// <summary>
        /// Checks the sensor button of the given reference and unchecks the previous one.
        /// </summary>
        private void _UpdateReference(Label item)
        {
            // The previous reference button is left checked when it is also the active button, so
            // a sensor used for both inputs keeps its mark.
            if (_referenceButton != null && _referenceButton != _activeButton)
                _referenceButton.IsChecked = false;

            if (item == null)
                return;

            _referenceButton = _FindSensorButton(item.Name);
            if (_referenceButton == null)
                return;

            _referenceButton.IsChecked = true;
        }

        private void _MontageTracesCollectionChanged(object sender,
                                             NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added trace is drawn immediately, whether it came from a click here or
                    // from outside code.
                    foreach (var item in e.NewItems)
                        _AddMontageArrow((MontageTrace)item);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        _RemoveMontageArrow((MontageTrace)item);

                        // The active button is unchecked and, unless a complete trace still uses
                        // it, its set mark is cleared.
                        var btn = _FindSensorButton(((MontageTrace) item).ActiveName);
                        if (btn != null)
                            _UncheckAndUnsetButtonIfNotInUse(btn);

                        btn = _FindSensorButton(((MontageTrace)item).ReferenceName);
                        // The reference button is released the same way, unless it belongs to the
                        // common reference, which must stay checked.
                        if (btn != null && btn.Sensor != CommonReference)
                            _UncheckAndUnsetButtonIfNotInUse(btn);
                    }
                    break;

                // A Reset, such as from Clear, rebuilds everything. Move and Replace are not
                // handled.
                case NotifyCollectionChangedAction.Reset:
                    _ResetMontage();
                    break;

                default:
                    break;
            }
        }

        private void _UncheckAndUnsetButtonIfNotInUse(SensorButton button)
        {
            if (button == null)
                return;

            // The common reference keeps its checked mark even when no trace uses it.
            if (button.Sensor != CommonReference)
                button.IsChecked = false;

            if (MontageTraces == null)
                return;

            // A button stays set while any trace uses its sensor as a bipolar active or as an
            // active with a reference-type reference; otherwise it is unset. A blank sensor name
            // also unsets it.
            if (button.Sensor.Name.Equals("") || button.Sensor.Name.Equals(" ") ||
                MontageTraces.Count(t => t.ActiveName == button.Sensor.Name
                    && t.Active.Description.Bipolar) == 0 &&
                MontageTraces.Count(t => t.ActiveName == button.Sensor.Name
                    && t.Reference != null && t.Reference.IsReference) == 0)
                button.IsSet = false;
        }
    }
}
