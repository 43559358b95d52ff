/*
 * Shows one control per entry in `Events`, sorted by `Abbrevation`, and lets the user pick which
 * event type the `EventLayer` will insert. The selection state lives in the layer:
 * `SelectedEventType` holds the type being inserted, and `MultipleInsertEventType` marks repeated
 * insertion. Both are set by single click, double click, or the F1–F10 shortcuts combined with
 * Ctrl and Alt. Picking a type turns off `TraceInteraction` hit testing, and when hit testing
 * comes back on the palette clears the selection. `SetEventLayer` must be called before any mouse
 * or key input, because those handlers use `_layer` directly.
 */
using ralvaTra.Signum.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for EventPalette.xaml
    /// </summary>
    public partial class EventPalette
    {
        #region Dependency property TraceInteraction

        public TraceInteraction TraceInteraction
        {
            get { return (TraceInteraction)GetValue(TraceInteractionProperty); }
            set { SetValue(TraceInteractionProperty, value); }
        }

        public static readonly DependencyProperty TraceInteractionProperty =
            DependencyProperty.Register("TraceInteraction", typeof(TraceInteraction), typeof(EventPalette));

        #endregion

        public EventPalette()
        {
            InitializeComponent();
        }

        #region Dependency property Events

        /// <summary>
        /// `OnPropertyChanged` moves the `CollectionChanged` subscription to each new collection
        /// and redraws.
        /// </summary>
        public static readonly DependencyProperty EventsProperty =
            DependencyProperty.Register("Events", typeof(ObservableCollection<EventType>), typeof(EventPalette));

        public ObservableCollection<EventType> Events
        {
            get => (ObservableCollection<EventType>)GetValue(EventsProperty);
            set => SetValue(EventsProperty, value);
        }

        #endregion

        private EventLayer _layer;

        public void SetEventLayer(EventLayer layer)
        {
            _layer = layer;

            // Lets the palette's highlighting follow selection changes made on the layer from
            // elsewhere.
            _layer.PropertyChanged += _EventLayerPropertyChanged;
        }

        private void _EventLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every layer property change. The highlight is cleared whenever the layer has
            // no selected type.
            if (_layer.SelectedEventType == null)
            {
                _DeselectAll();
            }

            // Highlights the control whose id matches the multi-insert type. The cast assumes
            // every child is an `EventControlBase`.
            if (_layer.MultipleInsertEventType != null)
            {
                for (int i = 0; i < PART_Events.Children.Count; i++)
                {
                    EventControlBase eventControlBase = PART_Events.Children[i] as EventControlBase;
                    if (eventControlBase.EventType.EventTypeId == _layer.MultipleInsertEventType.EventTypeId)
                    {
                        eventControlBase.IsSelected = true;
                    }
                }
            }
        }

        private void _DeselectAll()
        {
            for (int i = 0; i < PART_Events.Children.Count; i++)
            {
                (PART_Events.Children[i] as EventControlBase).IsSelected = false;
            }
        }

        private void _DrawEvents()
        {
            if (PART_Events != null)
            {
                // Rebuilds every control from scratch; no existing control is reused.
                PART_Events.Children.Clear();

                if (Events != null)
                {
                    // This sorted order is the same one `InsertEvent` uses to map shortcut keys to
                    // event types.
                    foreach (EventType eventtype in _Events)
                    {
                        EventControlBase eventcontrol = EventControlBase.Create(eventtype);

                        _BindToWidth(eventcontrol);

                        PART_Events.Children.Add(eventcontrol);
                    }
                }
            }
        }

        /// <summary>
        /// The list is re-sorted on each access; nothing is cached.
        /// </summary>
        private System.Linq.IOrderedEnumerable<EventType> _Events
            => Events.OrderBy(e => e.Abbrevation);

        private void _BindToWidth(FrameworkElement element)
        {
            // Leaves 20 units of margin. The result is clamped at 0 so a very narrow palette never
            // yields a negative width.
            if (element is EventControlBase)
            {
                (element as EventControlBase).EventMaxWidth = Math.Max(0, ActualWidth - 20);
            }
        }

        public void EscapePressed()
        {
            if (IsLayerInserting)
            {
                _CancelOngoingInsert();
            }
        }

        public bool IsLayerInserting
        {
            get { return _layer.SelectedEventType != null; }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Double clicks are left to `OnPreviewMouseDoubleClick`.
            if (e.ClickCount == 2)
            {
                return; // ignore double clicks - our own handler will catch this
            }

            _layer.MultipleInsertEventType = null;

            // Captured before `_CancelOngoingInsert` clears the selection. It is Guid.Empty when
            // no type is selected.
            Guid oldEventTypeId = _layer.SelectedEventType != null ? _layer.SelectedEventType.EventTypeId : Guid.Empty;

            _CancelOngoingInsert();

            EventControlBase eventControl = _GetMouseHoverItem();

            // Clicking the type that is already selected toggles it off: the cancel above cleared
            // it and it is not selected again.
            if (eventControl != null && eventControl.EventType.EventTypeId != oldEventTypeId)
            {
                eventControl.IsSelected = true;

                _layer.SelectedEventType = eventControl.EventType;
            }
            // Hit testing is turned off after every single click, including one that only
            // deselected.
            TraceInteraction.IsHitTestVisible = false;

            // Marking the event handled keeps the child controls from processing the click
            // themselves.
            e.Handled = true;

            base.OnMouseLeftButtonDown(e);
        }

        private void _CancelOngoingInsert()
        {
            _layer.CancelOngoingInsert();
            _DeselectAll();
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Double clicks with any other button are swallowed without changing the selection.
            if (e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            _DeselectAll();

            EventControlBase item = _GetMouseHoverItem();

            if (item != null)
            {
                item.IsSelected = true;

                _layer.SelectedEventType = item.EventType;
                // Setting both properties puts the layer into multiple-insert mode for this type.
                _layer.MultipleInsertEventType = item.EventType;
            }

            TraceInteraction.IsHitTestVisible = false;

            base.OnPreviewMouseDoubleClick(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Control widths come from `ActualWidth`, so the controls are rebuilt on every resize.
            _DrawEvents();
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // A right click clears both the single and the multiple selection.
            _DeselectAll();
            _layer.SelectedEventType = null;
            _layer.MultipleInsertEventType = null;

            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == EventsProperty)
            {
                // Detaching from the replaced collection stops its later changes from redrawing
                // this palette.
                if (e.OldValue != null)
                {
                    (e.OldValue as ObservableCollection<EventType>).CollectionChanged -= _EventsCollectionChanged;
                }

                if (e.NewValue != null)
                {
                    (e.NewValue as ObservableCollection<EventType>).CollectionChanged += _EventsCollectionChanged;
                }

                _DrawEvents();
            }
            else if (e.Property == TraceInteractionProperty && TraceInteraction != null)
            {
                // Lets the palette clear its selection whenever hit testing is switched back on.
                TraceInteraction.IsHitTestVisibleChanged += _TraceInteractionIsHitTestVisibleChanged;
            }

            base.OnPropertyChanged(e);
        }

        private void _TraceInteractionIsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to true matters; turning hit testing off is this palette's own
            // doing.
            if (TraceInteraction.IsHitTestVisible)
            {
                _DeselectAll();
                _layer.SelectedEventType = null;
                _layer.MultipleInsertEventType = null;
            }
        }

        protected EventControlBase _GetMouseHoverItem()
        {
            // Returns the first child under the mouse, or null if there is none.
            for (int i = 0; i < PART_Events.Children.Count; i++)
            {
                EventControlBase cont = PART_Events.Children[i] as EventControlBase;
                if (cont.IsMouseOver)
                {
                    return cont;
                }
            }

            return null;
        }

        private void _EventsCollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The selection is cleared because the controls are rebuilt and shortcut indexes can
            // shift.
            _layer.SelectedEventType = null;
            _layer.MultipleInsertEventType = null;
            _DrawEvents();
        }

        internal bool InsertEvent(Key key)
        {
            // Returns false for keys that are not shortcuts, so the caller can handle them.
            if (!FENVEZAKeys.IsEventShortcutKey(key))
                return false;

            int index = _GetIndexFromShortcutKey(key);
            // For example, Ctrl+F3 gives index 12. With only 5 event types that index is out of
            // range and the key is ignored.
            if (!(0 <= index && index < Events.Count))
                return false;

            // Uses the same sorted order as the displayed controls.
            EventType eventTypeToBeInserted = _Events.ToArray()[index];

            if (_layer.SelectedEventType != null && _layer.SelectedEventType.EventTypeId == eventTypeToBeInserted.EventTypeId)
            {
                // Case 1: Deselect the event type because user pressed the same shortcut key again.
                _DeselectAll();
                _layer.SelectedEventType = null;
                TraceInteraction.IsHitTestVisible = true;
                return true;
            }

            // Looks up the displayed control by id. It may be absent if the controls have not been
            // built yet.
            EventControlBase eventControlBase = null;
            for (int i = 0; i < PART_Events.Children.Count; i++)
            {
                EventControlBase cont = PART_Events.Children[i] as EventControlBase;
                if (cont != null && cont.EventType != null && cont.EventType.EventTypeId == eventTypeToBeInserted.EventTypeId)
                {
                    eventControlBase = cont;
                    break;
                }
            }

            if (eventControlBase != null)
            {
                // Case 2: deselect old event type and select new. User wants to mark this new event type.
                _DeselectAll();
                eventControlBase.IsSelected = true;

                _layer.SelectedEventType = eventControlBase.EventType;
            }

            // In both remaining cases the layer gets the type for a single insert, and any
            // multiple-insert mode ends.
            TraceInteraction.IsHitTestVisible = false;
            _layer.MultipleInsertEventType = null;
            _layer.SelectedEventType = eventTypeToBeInserted;
            return true;
        }

        private int _GetIndexFromShortcutKey(Key key)
        {
            int index;

            // F1–F10 map to 0–9.
            switch (key)
            {
                case Key.F1:
                    index = 0;
                    break;
                case Key.F2:
                    index = 1;
                    break;
                case Key.F3:
                    index = 2;
                    break;
                case Key.F4:
                    index = 3;
                    break;
                case Key.F5:
                    index = 4;
                    break;
                case Key.F6:
                    index = 5;
                    break;
                case Key.F7:
                    index = 6;
                    break;
                case Key.F8:
                    index = 7;
                    break;
                case Key.F9:
                    index = 8;
                    break;
                case Key.F10:
                    index = 9;
                    break;
                default:
                    // -1 fails the range check in `InsertEvent`.
                    return -1;
            }

            // F1...F10
            // ctrl + F1...F10
            // alt + F1...F10
            // ctrl + alt + F1...F10
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt))
                    index += 30;
                else
                    index += 10;
            }
            else if (Keyboard.IsKeyDown(Key.LeftAlt))
                index += 20;

            return index;
        }
    }
}
