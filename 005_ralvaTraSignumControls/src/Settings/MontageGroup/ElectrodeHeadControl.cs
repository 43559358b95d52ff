/*
 * Shows sensor labels as buttons in a templated control: labels with head coordinates go on a
 * canvas over a head ellipse, and the others go in side panels. ItemsSource feeds the head canvas,
 * NonHeadLabels feeds the headless or sources panel, and ReferenceLabels feeds the reference
 * panel. Each collection's CollectionChanged handler adds or removes single buttons, and a Reset
 * rebuilds that area. Nothing is drawn until the property manager raises AllPropertiesInitialized,
 * which needs the template applied, the size known and the key properties set. The click, mouse
 * and overlap hooks are empty virtual methods for subclasses to fill in.
 */
#region using ...

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Controls;
using Toolbox.Utils;
using Label = ralvaTra.Signum.Data.Label;

#endregion

namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    /// <summary>
    /// The panels and canvas are looked up by these part names in OnApplyTemplate, so a custom
    /// template must use the same names for the buttons to appear.
    /// </summary>
    [TemplatePart(Name = ElementHeadMain, Type = typeof(Ellipse))]
    [TemplatePart(Name = ElementHeadCanvas, Type = typeof(Canvas))]
    [TemplatePart(Name = ElementReferencePanel, Type = typeof(WrapPanel))]
    [TemplatePart(Name = ElementHeadlessPanel, Type = typeof(WrapPanel))]
    [TemplatePart(Name = ElementSourcesPanel, Type = typeof(WrapPanel))]
    public class ElectrodeHeadControl : Control
    {
        #region template nosense
        private const String ElementHeadCanvas = "PART_Canvas";
        private const String ElementReferencePanel = "PART_ReferencePanel";
        private const String ElementHeadMain = "PART_HeadMain";
        private const String ElementHeadlessPanel = "PART_HeadlessPanel";
        private const String ElementSourcesPanel = "PART_SourcesPanel";
        private const String ElementSourcesExpander = "PART_SourcesExpander";
        #endregion
        #region Fields
        /// <summary>
        /// The head ellipse whose actual size gives Radius, DeltaX and DeltaY, which set where head
        /// buttons sit on the canvas.
        /// </summary>
        protected Ellipse _headMain;
        protected Canvas _headCanvas;
        protected WrapPanel _referencePanel;
        protected WrapPanel _headlessPanel;
        protected WrapPanel _sourcesPanel;
        protected Expander _sourcesExpander;

        /// <summary>
        /// Head buttons live on _headCanvas, and most code that touches this list locks it. The
        /// same list object also serves as the lock for the other two button lists in
        /// _AllSensorButtons, the style change and _FindSensorButton.
        /// </summary>
        protected List<SensorButton> _uiHeadSensorButtons = new List<SensorButton>();
        /// <summary>
        /// Buttons for NonHeadLabels. Each one sits in either _sourcesPanel or _headlessPanel, so
        /// removal code takes it out of both.
        /// </summary>
        protected List<SensorButton> _uiOtherSensorButtons = new List<SensorButton>();
        protected List<SensorButton> _uiReferenceSensorButtons = new List<SensorButton>();
        /// <summary>
        /// ReferenceButtons made for combination labels in _AddLabelToHead. They are kept apart
        /// from _uiReferenceSensorButtons so that _DrawHeadSensors can clear them with the head
        /// buttons.
        /// </summary>
        private List<ReferenceButton> _combinationReferenceButtons = new List<ReferenceButton>();
        #endregion
        /// <summary>
        /// Gates the first full draw: the constructor registers names, OnApplyTemplate and
        /// OnPropertyChanged call Activate, and AllPropertiesInitialized starts the draw.
        /// </summary>
        protected PropertyInitializationManager _propertyManager = new PropertyInitializationManager();

        /// <summary>
        /// ShowSources defaults to true. SensorButtonSize has no metadata default, so it starts at
        /// 0.0, which OnApplyTemplate replaces with 50.
        /// </summary>
        public static readonly DependencyProperty ShowSourcesProperty = DependencyProperty.Register("ShowSources", typeof(bool), typeof(ElectrodeHeadControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<Label>), typeof(ElectrodeHeadControl));
        public static readonly DependencyProperty NonHeadLabelsProperty = DependencyProperty.Register("NonHeadLabels", typeof(ObservableCollection<Label>), typeof(ElectrodeHeadControl));
        public static readonly DependencyProperty ReferenceLabelsProperty = DependencyProperty.Register("ReferenceLabels", typeof(ObservableCollection<Label>), typeof(ElectrodeHeadControl));
        public static readonly DependencyProperty AllSensorsProperty = DependencyProperty.Register("AllSensors", typeof(IEnumerable<Label>), typeof(ElectrodeHeadControl));
        public static readonly DependencyProperty SensorButtonStyleProperty = DependencyProperty.Register("SensorButtonStyle", typeof(Style), typeof(ElectrodeHeadControl));
        public static readonly DependencyProperty MontageArrowStyleProperty = DependencyProperty.Register("MontageArrowStyle", typeof(Style), typeof(ElectrodeHeadControl));
        public static readonly DependencyProperty SensorButtonSizeProperty = DependencyProperty.Register("SensorButtonSize", typeof(Double), typeof(ElectrodeHeadControl));

        /// <summary>
        /// Joins the head, reference and other lists in that order with Union, so duplicates are
        /// dropped by the default equality of SensorButton.
        /// </summary>
        protected IEnumerable<SensorButton> _AllSensorButtons
        {
            get
            {
                lock (_uiHeadSensorButtons)
                {
                    var h = _uiHeadSensorButtons.Union(_uiReferenceSensorButtons);
                    return h.Union(_uiOtherSensorButtons);
                }
            }
        }

        /// <summary>
        /// ActualWidth and ActualHeight are framework dependency properties, so OnPropertyChanged
        /// sees their changes and activates them by name once layout has given the control a size.
        /// Drawing therefore waits for template, layout, ItemsSource, SensorButtonStyle and
        /// SensorButtonSize.
        /// </summary>
        public ElectrodeHeadControl()
        {
            _propertyManager.RegisterProperty("ItemsSource");
            _propertyManager.RegisterProperty("SensorButtonStyle");
            _propertyManager.RegisterProperty("ApplyTemplate");
            _propertyManager.RegisterProperty("ActualWidth");
            _propertyManager.RegisterProperty("ActualHeight");
            _propertyManager.RegisterProperty("SensorButtonSize");
            _propertyManager.AllPropertiesInitialized += _PropertyManagerAllPropertiesInitialized;
        }
        /// <summary>
        /// Points the default style key at this type, so the theme style for ElectrodeHeadControl
        /// supplies the template holding the PART_ elements.
        /// </summary>
        static ElectrodeHeadControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ElectrodeHeadControl), new FrameworkPropertyMetadata(typeof(ElectrodeHeadControl)));
        }

        /// <summary>
        /// Looks up template parts and hooks the canvas mouse and size events. It then activates
        /// "ApplyTemplate" last, so the part fields are set before any draw the manager may start.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _headCanvas = GetTemplateChild(ElementHeadCanvas) as Canvas;
            if (_headCanvas != null)
            {
                _headCanvas.MouseMove += _CanvasMouseMove;
                _headCanvas.MouseRightButtonDown += _CanvasMouseRightButtonDown;
                _headCanvas.MouseLeftButtonDown += _CanvasMouseLeftButtonDown;
                _headCanvas.SizeChanged += _HeadCanvasSizeChanged;
            }
            _headlessPanel = GetTemplateChild(ElementHeadlessPanel) as WrapPanel;
            _referencePanel = GetTemplateChild(ElementReferencePanel) as WrapPanel;
            _sourcesPanel = GetTemplateChild(ElementSourcesPanel) as WrapPanel;
            _sourcesExpander = GetTemplateChild(ElementSourcesExpander) as Expander;


            // 0 is the unset default of the double property, so 50.0 is used when nothing supplied
            // a size.
            if (SensorButtonSize == 0)
            {
                SensorButtonSize = 50.0;
            }
            // Applies the starting ShowSources value here. The ShowSources branch of
            // OnPropertyChanged only acts once _sourcesExpander exists.
            if (!ShowSources)
            {
                _sourcesExpander.Visibility = Visibility.Collapsed;
            }
            // The head ellipse's SizeChanged keeps each head button's Radius and offsets current
            // as the ellipse resizes.
            _headMain = GetTemplateChild(ElementHeadMain) as Ellipse;
            _headMain.SizeChanged += _HeadMainSizeChanged;
            _propertyManager.Activate("ApplyTemplate");
        }

        protected virtual void _CanvasMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        protected virtual void _CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Clears IsChecked on head, other and reference buttons in turn. Only the head list is
        /// locked.
        /// </summary>
        protected void _UncheckAllSensors()
        {
            _UncheckAllFENVEZASensors();
            _UncheckAllOtherSensors();
            _UncheckAllReferenceSensors();
        }
        protected void _UncheckAllFENVEZASensors()
        {
            lock (_uiHeadSensorButtons)
            {
                _uiHeadSensorButtons.ForEach(x => x.IsChecked = false);
            }
        }
        protected void _UncheckAllOtherSensors()
        {
            _uiOtherSensorButtons.ForEach(x => x.IsChecked = false);
        }
        protected void _UncheckAllReferenceSensors()
        {
            _uiReferenceSensorButtons.ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Same three-list pass as _UncheckAllSensors, but it clears IsSet instead of IsChecked.
        /// </summary>
        protected void _UnsetAllSensors()
        {
            _UnsetAllFENVEZASensors();
            _UnsetAllOtherSensors();
            _UnsetAllReferenceSensors();
        }
        protected void _UnsetAllFENVEZASensors()
        {
            lock (_uiHeadSensorButtons)
            {
                _uiHeadSensorButtons.ForEach(x => x.IsSet = false);
            }
        }
        protected void _UnsetAllOtherSensors()
        {
            _uiOtherSensorButtons.ForEach(x => x.IsSet = false);
        }
        protected void _UnsetAllReferenceSensors()
        {
            _uiReferenceSensorButtons.ForEach(x => x.IsSet = false);
        }

        protected virtual void _CanvasMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// When the canvas resizes, each head button recomputes its own place through RePosition.
        /// This runs alongside _HeadMainSizeChanged, which refreshes the geometry values the
        /// buttons use.
        /// </summary>
        private void _HeadCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_uiHeadSensorButtons != null)
            {
                lock (_uiHeadSensorButtons)
                {
                    foreach (SensorButton s in _uiHeadSensorButtons)
                    {
                        s.RePosition();
                    }
                }
            }
        }

        /// <summary>
        /// Shows or collapses the sources expander, both at template time and on later changes.
        /// </summary>
        public bool ShowSources
        {
            get { return (bool)GetValue(ShowSourcesProperty); }
            set { SetValue(ShowSourcesProperty, value); }
        }

        public ObservableCollection<Label> ItemsSource
        {
            get { return (ObservableCollection<Label>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public ObservableCollection<Label> NonHeadLabels
        {
            get { return (ObservableCollection<Label>)GetValue(NonHeadLabelsProperty); }
            set { SetValue(NonHeadLabelsProperty, value); }
        }
        public ObservableCollection<Label> ReferenceLabels
        {
            get { return (ObservableCollection<Label>)GetValue(ReferenceLabelsProperty); }
            set { SetValue(ReferenceLabelsProperty, value); }
        }
        public IEnumerable<Label> AllSensors
        {
            get { return (IEnumerable<Label>)GetValue(AllSensorsProperty); }
            set { SetValue(AllSensorsProperty, value); }
        }
        public Style SensorButtonStyle
        {
            get { return (Style)GetValue(SensorButtonStyleProperty); }
            set { SetValue(SensorButtonStyleProperty, value); }
        }
        public Style MontageArrowStyle
        {
            get { return (Style)GetValue(MontageArrowStyleProperty); }
            set { SetValue(MontageArrowStyleProperty, value); }
        }
        /// <summary>
        /// Stored here. The shown code only uses it to default the value to 50 and as an activation
        /// name for the property manager.
        /// </summary>
        public double SensorButtonSize
        {
            get { return (Double)GetValue(SensorButtonSizeProperty); }
            set { SetValue(SensorButtonSizeProperty, value); }
        }
        #region DependencyProperty Callbacks
        /// <summary>
        /// Routes each property change to its handler, then activates the property's name in the
        /// manager. Any exception is handed to the IErrorHandler service instead of being thrown.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnPropertyChanged(e);
                // The CollectionChanged handler moves from the old collection to the new one, so
                // edits to an old collection no longer reach the canvas.
                if (e.Property == ItemsSourceProperty)
                {
                    if (e.OldValue != null)
                    {
                        (e.OldValue as ObservableCollection<Label>).CollectionChanged -= _ItemsSourceCollectionChanged;
                    }
                    if (e.NewValue != null)
                    {
                        (ItemsSource).CollectionChanged += _ItemsSourceCollectionChanged;
                    }
                    // Before initialization the first draw happens in
                    // _PropertyManagerAllPropertiesInitialized. After it, a new collection redraws
                    // the head through the dispatcher, with errors sent to the error handler.
                    if (_propertyManager.PropertiesInitialized)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                _DrawHeadSensors();
                            }
                            catch (Exception ex)
                            {
                                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().Error = ex;
                            }
                        }));
                    }
                }
                else if (e.Property == NonHeadLabelsProperty)
                {
                    // The handler is moved from the old collection to the new one.
                    if (e.OldValue != null)
                    {
                        (e.OldValue as ObservableCollection<Label>).CollectionChanged -= _NonHeadLabelsCollectionChanged;
                    }
                    // A null collection returns here, so the Activate call at the end of the
                    // method is skipped for this change.
                    if (NonHeadLabels == null)
                    {
                        return;
                    }
                    NonHeadLabels.CollectionChanged += _NonHeadLabelsCollectionChanged;
                    if (_propertyManager.PropertiesInitialized)
                    {
                        _DrawNonHead();
                    }
                }
                else if (e.Property == ReferenceLabelsProperty)
                {
                    if (e.OldValue != null)
                    {
                        (e.OldValue as ObservableCollection<Label>).CollectionChanged -= _ReferenceLabelsCollectionChanged;
                    }
                    // Same pattern as NonHeadLabels: a null value returns before the new handler
                    // is attached and before Activate.
                    if (ReferenceLabels == null)
                    {
                        return;
                    }
                    ReferenceLabels.CollectionChanged += _ReferenceLabelsCollectionChanged;
                    if (_propertyManager.PropertiesInitialized)
                    {
                        _DrawReferences();
                    }
                }
                else if (e.Property == SensorButtonStyleProperty)
                {
                    // Restyles every existing button in all three lists. New buttons take
                    // SensorButtonStyle when they are created.
                    lock (_uiHeadSensorButtons)
                    {
                        foreach (var sensorButton in _uiHeadSensorButtons)
                        {
                            sensorButton.Style = SensorButtonStyle;
                        }
                        foreach (var sensorButton in _uiOtherSensorButtons)
                        {
                            sensorButton.Style = SensorButtonStyle;
                        }
                        foreach (var sensorButton in _uiReferenceSensorButtons)
                        {
                            sensorButton.Style = SensorButtonStyle;
                        }
                    }
                }
                else if (e.Property == ShowSourcesProperty)
                {
                    if (_sourcesExpander != null)
                    {
                        if (!ShowSources)
                        {
                            _sourcesExpander.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            _sourcesExpander.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Runs for every property that reaches this point, registered or not. For example,
                // an "ActualWidth" change counts toward the first draw.
                _propertyManager.Activate(e.Property.Name);
            }
            catch (Exception ex)
            {
                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().Error = ex;
            }
        }
        /// <summary>
        /// The first full draw, once every registered name has been activated: head canvas, then
        /// non-head panels, then references.
        /// </summary>
        private void _PropertyManagerAllPropertiesInitialized(object sender, EventArgs e)
        {
            _DrawHeadSensors();
            _DrawNonHead();
            _DrawReferences();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }
        #endregion
        #region Event Callbacks
        /// <summary>
        /// The work runs through the application dispatcher with BeginInvoke, so head buttons are
        /// changed later on the UI thread and not inside the collection's own change call.
        /// </summary>
        private void _ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Only Add, Remove, Replace and Reset are handled, and a Move leaves the
                    // canvas as it is. Added items are copied into a List so that
                    // _FindOverlappingItems and _AddNewLabels work on the same set.
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            List<Label> operate = new List<Label>();
                            operate.AddRange(e.NewItems.Cast<Label>());
                            _FindOverlappingItems(operate);
                            _AddNewLabels(operate);
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            _RemoveOldLabels(e.OldItems);
                            break;
                        // Old buttons are removed before new ones are added. A new label with the
                        // same name then leaves only one head button for that name, which matters
                        // because _RemoveLabelFromHead finds buttons with SingleOrDefault.
                        case NotifyCollectionChangedAction.Replace:
                            _RemoveOldLabels(e.OldItems);
                            List<Label> operate1 = new List<Label>();
                            operate1.AddRange(e.NewItems.Cast<Label>());
                            _FindOverlappingItems(operate1);
                            _AddNewLabels(operate1);
                            break;
                        // A Reset has no item lists, so the whole head is rebuilt from the current
                        // ItemsSource.
                        case NotifyCollectionChangedAction.Reset:
                            _DrawHeadSensors();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().Error = ex;
                }
            }));
        }
        private void _AddNewLabels(System.Collections.IList list)
        {
            foreach (Label label in list)
            {
                _AddLabelToHead(label);
            }
        }
        private void _RemoveOldLabels(System.Collections.IList list)
        {
            foreach (Label label in list)
            {
                _RemoveLabelFromHead(label);
            }
        }
        /// <summary>
        /// Runs in the caller's context, with no dispatcher. Only Add, Remove and Reset change the
        /// panels.
        /// </summary>
        private void _NonHeadLabelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Label label in e.NewItems)
                    {
                        _AddLabelToNonHead(label);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Label label in e.OldItems)
                    {
                        _RemoveLabelFromNonHead(label);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _DrawNonHead();
                    break;
            }
        }
        /// <summary>
        /// Same action handling as the non-head handler, applied to the reference panel.
        /// </summary>
        private void _ReferenceLabelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Label label in e.NewItems)
                    {
                        _AddReferenceLabel(label);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Label label in e.OldItems)
                    {
                        _RemoveReferenceLabel(label);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _DrawReferences();
                    break;
            }
        }
        #endregion
        /// <summary>
        /// A null label is ignored. Otherwise the name lookup finds the button in the head, other
        /// or reference lists.
        /// </summary>
        protected void _SetChecked(Label item, bool isChecked)
        {
            if (item == null)
            {
                return;
            }
            _SetChecked(item.Name, isChecked);
        }
        protected void _SetChecked(String name, bool isChecked)
        {
            if (name == null)
            {
                return;
            }
            SensorButton sensorButton = _FindSensorButton(name);
            if (sensorButton != null)
            {
                // The assignment is skipped when the button already has the requested state.
                if (!(sensorButton.IsChecked == isChecked))
                {
                    sensorButton.IsChecked = isChecked;
                }
            }
        }
        /// <summary>
        /// Full rebuild: every head button is passed to _OnRemoveSensorButton and taken off the
        /// canvas. The combination ReferenceButtons are also removed, because _AddLabelToHead adds
        /// them again for each combination label.
        /// </summary>
        protected virtual void _DrawHeadSensors()
        {
            if (ItemsSource == null || _headCanvas == null)
            {
                return;
            }
            lock (_uiHeadSensorButtons)
            {
                foreach (SensorButton button in _uiHeadSensorButtons)
                {
                    _OnRemoveSensorButton(button);
                    _headCanvas.Children.Remove(button);
                }
                _uiHeadSensorButtons.Clear();
                foreach (ReferenceButton referenceButton in _combinationReferenceButtons)
                {
                    _referencePanel.Children.Remove(referenceButton);
                }
                _combinationReferenceButtons.Clear();
                var items = ItemsSource;
                // The overlap hook sees the whole collection before any button is created, as on
                // the Add path of the change handler.
                _FindOverlappingItems(items);
                foreach (Label label in items)
                {
                    _AddLabelToHead(label);
                }
            }
        }

        /// <summary>
        /// Empty here. It is called with each batch of labels just before their head buttons are
        /// added.
        /// </summary>
        protected virtual void _FindOverlappingItems(IEnumerable<Label> itemsCopy)
        {
        }

        /// <summary>
        /// Empty here. It is called for each button just before that button leaves its panel or
        /// canvas.
        /// </summary>
        protected virtual void _OnRemoveSensorButton(SensorButton item)
        {
        }

        /// <summary>
        /// Rebuilds non-head buttons. A label with SeriesDescriptions.FENVEZASource goes to the
        /// sources panel when that panel exists, and any other label goes to the headless panel.
        /// </summary>
        private void _DrawNonHead()
        {
            if (_headlessPanel == null)
            {
                return;
            }
            if (_uiOtherSensorButtons != null)
            {
                foreach (SensorButton button in _uiOtherSensorButtons)
                {
                    _OnRemoveSensorButton(button);
                    _headlessPanel.Children.Remove(button);
                    if (_sourcesPanel != null)
                    {
                        _sourcesPanel.Children.Remove(button);
                    }
                }
                _uiOtherSensorButtons.Clear();
            }
            // With no labels the headless panel is collapsed, so an empty area takes no space.
            if (_uiOtherSensorButtons == null || NonHeadLabels == null || NonHeadLabels.Count == 0)
            {
                _headlessPanel.Visibility = Visibility.Collapsed;
                return;
            }
            _headlessPanel.Visibility = Visibility.Visible;
            foreach (Label label in NonHeadLabels)
            {
                _AddLabelToNonHead(label);
            }
        }
        /// <summary>
        /// If ReferenceLabels is null, this returns before clearing, so existing reference buttons
        /// stay.
        /// </summary>
        private void _DrawReferences()
        {
            if (_referencePanel == null || _uiReferenceSensorButtons == null || ReferenceLabels == null)
            {
                return;
            }
            foreach (SensorButton button in _uiReferenceSensorButtons)
            {
                _OnRemoveSensorButton(button);
                _referencePanel.Children.Remove(button);
            }
            _uiReferenceSensorButtons.Clear();
            foreach (Label label in ReferenceLabels)
            {
                _AddReferenceLabel(label);
            }
        }
        /// <summary>
        /// The combination check runs before the coordinate check. A combination label therefore
        /// gets its ReferenceButton even when it is not placed on the canvas.
        /// </summary>
        protected void _AddLabelToHead(Label item)
        {
            if (_headCanvas == null)
            {
                return;
            }
            // A combination label also gets a ReferenceButton in the reference panel. That button
            // is tracked in its own list, so a head redraw removes it.
            if (item.SeriesDescriptionId == SeriesDescriptions.FENVEZACombination)
            {
                ReferenceButton referenceButton = new ReferenceButton();
                referenceButton.Sensor = item;
                _referencePanel.Children.Add(referenceButton);
                _combinationReferenceButtons.Add(referenceButton);
            }
            // A value of -1 for Azimuth or Longitude marks a label with no head position, so it
            // gets no canvas button.
            if (item == null || item.Azimuth == -1 || item.Longitude == -1)
            {
                return;
            }
            // Position data is copied from the current head geometry. For example, a 400 wide
            // canvas and a 300 wide ellipse give Radius 150 and DeltaX 50.
            SensorButton button = _NewSensorButton(item);
            button.Style = SensorButtonStyle;
            button.Radius = Radius;
            button.DeltaX = DeltaX;
            button.DeltaY = DeltaY;
            _WireSensorEvents(item, button);

            // ZIndex 1 puts the button above canvas children left at the default ZIndex of 0.
            button.SetValue(Panel.ZIndexProperty, 1);
            lock (_uiHeadSensorButtons)
            {
                _uiHeadSensorButtons.Add(button);
                _headCanvas.Children.Add(button);
            }
        }

        /// <summary>
        /// Factory hook so subclasses can supply their own SensorButton type. Head, non-head and
        /// reference buttons are all made here.
        /// </summary>
        protected virtual SensorButton _NewSensorButton(Label label)
        {
            return new SensorButton()
            {
                Sensor = label
            };
        }

        /// <summary>
        /// Only head buttons go through this hook. Non-head and reference buttons wire their Click
        /// handlers directly.
        /// </summary>
        protected virtual void _WireSensorEvents(Label label, SensorButton sensorButton)
        {
            sensorButton.Click += _SensorButtonClick;
        }

        /// <summary>
        /// These handlers are empty here. Subclasses override the one that matches the button group
        /// they care about.
        /// </summary>
        protected virtual void _SensorButtonPress(object sender, MouseButtonEventArgs e)
        {
        }

        protected virtual void _SensorButtonRelease(object sender, MouseButtonEventArgs e)
        {
        }

        protected virtual void _SensorButtonClick(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void _ReferenceSensorClicked(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void _OtherSensorClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The name check skips a label whose name already has a button, so a repeated Add or a
        /// redraw does not create a second button for the same name.
        /// </summary>
        private void _AddLabelToNonHead(Label item)
        {
            if (_headlessPanel == null)
            {
                return;
            }
            if (item == null)
            {
                return;
            }
            if (_uiOtherSensorButtons.Select(b => b.Sensor.Name).Contains(item.Name))
            {
                return;
            }
            SensorButton button = _NewSensorButton(item);
            button.Style = SensorButtonStyle;
            button.Margin = new Thickness(2);
            button.Click += new RoutedEventHandler(_OtherSensorClick);
            button.SetValue(Panel.ZIndexProperty, 1);

            _uiOtherSensorButtons.Add(button);
            // The button is kept in _uiOtherSensorButtons whichever panel it lands in, so lookups
            // and unchecking still find it.
            if (item.SeriesDescriptionId == SeriesDescriptions.FENVEZASource && _sourcesPanel != null)
            {
                _sourcesPanel.Children.Add(button);
                return;
            }
            if (_headlessPanel != null)
            {
                _headlessPanel.Visibility = Visibility.Visible;
                _headlessPanel.Children.Add(button);
            }
        }
        /// <summary>
        /// Same duplicate-name rule as the non-head panel. The larger left margin of 10 spaces the
        /// reference buttons out within their WrapPanel.
        /// </summary>
        private void _AddReferenceLabel(Label item)
        {
            if (_referencePanel == null)
            {
                return;
            }
            if (item == null)
            {
                return;
            }
            if (_uiReferenceSensorButtons.Select(b => b.Sensor.Name).Contains(item.Name))
            {
                return;
            }
            SensorButton button = _NewSensorButton(item);
            button.Style = SensorButtonStyle;
            button.Margin = new Thickness(10, 2, 2, 2);
            button.Click += new RoutedEventHandler(_ReferenceSensorClicked);
            button.SetValue(Panel.ZIndexProperty, 1);

            _uiReferenceSensorButtons.Add(button);
            _referencePanel.Children.Add(button);
        }
        /// <summary>
        /// Finds the button by exact name match. SingleOrDefault throws if two head buttons share
        /// the name, and gives null if none matches.
        /// </summary>
        private void _RemoveLabelFromHead(Label item)
        {
            lock (_uiHeadSensorButtons)
            {
                var button = _uiHeadSensorButtons.SingleOrDefault(u => u.Sensor.Name == item.Name);
                if (_headCanvas != null)
                {
                    _OnRemoveSensorButton(button);
                    _headCanvas.Children.Remove(button);
                    _uiHeadSensorButtons.Remove(button);
                }
            }
        }
        /// <summary>
        /// The matches are copied to an array first, because removing items from a List while
        /// enumerating it raises InvalidOperationException.
        /// </summary>
        private void _RemoveLabelFromNonHead(Label item)
        {
            foreach (var button in (_uiOtherSensorButtons.Where(u => u.Sensor.Name == item.Name)).ToArray())
            {
                _OnRemoveSensorButton(button);
                _headlessPanel.Children.Remove(button);
                if (_sourcesPanel != null)
                {
                    _sourcesPanel.Children.Remove(button);
                }
                _uiOtherSensorButtons.Remove(button);
            }
        }
        /// <summary>
        /// Same snapshot-then-remove pattern as the non-head removal, done on the reference panel
        /// and its list.
        /// </summary>
        private void _RemoveReferenceLabel(Label item)
        {
            foreach (var button in (_uiReferenceSensorButtons.Where(u => u.Sensor.Name == item.Name)).ToArray())
            {
                _OnRemoveSensorButton(button);
                _referencePanel.Children.Remove(button);
                _uiReferenceSensorButtons.Remove(button);
            }
        }
        /// <summary>
        /// Copies new Radius and offsets to every head button when the head ellipse resizes.
        /// Subclasses may override to add more layout work.
        /// </summary>
        protected virtual void _HeadMainSizeChanged(object sender, SizeChangedEventArgs e)
        {
            lock (_uiHeadSensorButtons)
            {
                foreach (SensorButton s in _uiHeadSensorButtons)
                {
                    s.Radius = Radius;
                    s.DeltaX = DeltaX;
                    s.DeltaY = DeltaY;
                }
            }
        }

        /// <summary>
        /// Matches names with OrdinalIgnoreCase, so "cz" finds "Cz". The lists are searched in
        /// order head, other, reference, and the first list with a match wins.
        /// </summary>
        protected SensorButton _FindSensorButton(String labelName)
        {
            lock (_uiHeadSensorButtons)
            {
                var result = _uiHeadSensorButtons.SingleOrDefault(u => String.Compare(u.Sensor.Name, labelName, StringComparison.OrdinalIgnoreCase) == 0);
                if (result == null)
                {
                    result = _uiOtherSensorButtons.SingleOrDefault(u => String.Compare(u.Sensor.Name, labelName, StringComparison.OrdinalIgnoreCase) == 0);
                }
                if (result == null)
                {
                    result = _uiReferenceSensorButtons.SingleOrDefault(u => String.Compare(u.Sensor.Name, labelName, StringComparison.OrdinalIgnoreCase) == 0);
                }
                return result;
            }
        }
        #region Moucse Events
        /// <summary>
        /// Turns on MouseOverHead for every head button. _GridMouseLeave turns it off again.
        /// </summary>
        private void _GridMouseEnter(object sender, MouseEventArgs e)
        {
            lock (_uiHeadSensorButtons)
            {
                foreach (SensorButton button in _uiHeadSensorButtons)
                {
                    button.MouseOverHead = true;
                }
            }
        }
        private void _GridMouseLeave(object sender, MouseEventArgs e)
        {
            lock (_uiHeadSensorButtons)
            {
                foreach (SensorButton button in _uiHeadSensorButtons)
                {
                    button.MouseOverHead = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Horizontal offset of the head ellipse inside the canvas, which is half the spare width.
        /// It is 0 until both template parts exist.
        /// </summary>
        public double DeltaX
        {
            get
            {
                if (_headCanvas == null || _headMain == null)
                {
                    return 0;
                }
                return (_headCanvas.ActualWidth - _headMain.ActualWidth) / 2;
            }
        }
        public double DeltaY
        {
            get
            {
                if (_headCanvas == null || _headMain == null)
                {
                    return 0;
                }
                return (_headCanvas.ActualHeight - _headMain.ActualHeight) / 2;
            }
        }

        /// <summary>
        /// Half the ellipse's actual width. The ellipse height does not enter into it.
        /// </summary>
        public double Radius
        {
            get
            {
                if (_headMain == null)
                {
                    return 0;
                }
                return _headMain.ActualWidth / 2;
            }
        }
    }
}
