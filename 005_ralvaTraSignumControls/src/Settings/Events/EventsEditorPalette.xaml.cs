/*
 * Shows a palette of event types, one control each inside PART_Events, ordered by the EventsOrder
 * entries when present and by abbreviation otherwise, and keeps SelectedEventType in step with the
 * highlighted control. A left press selects whatever lies under the mouse after a short delay. A
 * left double-click moves the event type out of Events and into DoubleClickItemReceiver. Drag and
 * drop either adds a new event type at the drop point or reorders an existing one. All changes go
 * to the Events and EventsOrder collections, and _DrawEvents redraws by rebuilding every child
 * control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Controls.CommonControls;
using ralvaTra.Signum.Controls.TraceControls;

namespace ralvaTra.Signum.Controls.Settings.Events
{
    /// <summary>
    /// Interaction logic for EventsEditorPalette.xaml
    /// </summary>
    public partial class EventsEditorPalette : EventPaletteBase
    {
        public EventsEditorPalette()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected item is matched to palette controls by EventTypeId, not by reference.
        /// </summary>
        public static DependencyProperty SelectedEventTypeProperty =
            DependencyProperty.Register("SelectedEventType", typeof(EventType), typeof(EventsEditorPalette));

        public EventType SelectedEventType
        {
            get { return GetValue(SelectedEventTypeProperty) as EventType; }
            set { SetValue(SelectedEventTypeProperty, value); }
        }

        /// <summary>
        /// Collection that a left double-click hands the hovered event type to; while it is null,
        /// left double-clicks do nothing.
        /// </summary>
        public static DependencyProperty DoubleClickItemReceiverProperty =
           DependencyProperty.Register("DoubleClickItemReceiver", typeof(ObservableCollection<EventType>), typeof(EventsEditorPalette));

        public ObservableCollection<EventType> DoubleClickItemReceiver
        {
            get { return GetValue(DoubleClickItemReceiverProperty) as ObservableCollection<EventType>; }
            set { SetValue(DoubleClickItemReceiverProperty, value); }
        }

        /// <summary>
        /// Optional order list kept next to DoubleClickItemReceiver; each event type handed over
        /// gets the next 1-based position in it.
        /// </summary>
        public static DependencyProperty DoubleClickItemOrderReceiverProperty =
           DependencyProperty.Register("DoubleClickItemOrderReceiver", typeof(ObservableCollection<EventTypeOrder>), typeof(EventsEditorPalette));

        public ObservableCollection<EventTypeOrder> DoubleClickItemOrderReceiver
        {
            get { return GetValue(DoubleClickItemOrderReceiverProperty) as ObservableCollection<EventTypeOrder>; }
            set { SetValue(DoubleClickItemOrderReceiverProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == SelectedEventTypeProperty)
            {
                // The handler is detached from the old value and attached to the new one. It is
                // removed first, so it is never attached twice. Any property change on the
                // selected event type then redraws the palette.
                if (e.OldValue != null)
                {
                    var selectEventOld = e.OldValue as EventType;
                    selectEventOld.PropertyChanged -= _SelectedEventPropertyChanged;
                }

                if (SelectedEventType != null)
                {
                    SelectedEventType.PropertyChanged -= _SelectedEventPropertyChanged;
                    SelectedEventType.PropertyChanged += _SelectedEventPropertyChanged;
                }

                // _DrawEvents also sets IsSelected from SelectedEventType, so this clear-then-set
                // pair only decides the highlight when no control matches and no redraw follows;
                // with a null selection everything is simply cleared.
                this._ClearSelection();
                this._SetSelection();
            }

            base.OnPropertyChanged(e);
        }

        private void _SetSelection()
        {
            if (SelectedEventType != null)
            {
                // The Cast assumes every child of PART_Events is an EventControlBase, which holds
                // for the children _DrawEvents adds.
                var foundEvent = PART_Events.Children.Cast<EventControlBase>().FirstOrDefault(e => e.EventType.EventTypeId == SelectedEventType.EventTypeId);
                if (foundEvent != null)
                {
                    foundEvent.IsSelected = true;
                    this._DrawEvents();
                }

            }
        }

        private void _SelectedEventPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this._DrawEvents();
        }

        protected override void _DrawEvents()
        {
            if (PART_Events != null)
            {
                // All children are discarded and recreated from the current collections on every
                // call, which is why IsSelected is worked out again here instead of being kept
                // from the old controls.
                PART_Events.Children.Clear();

                if (Events != null)
                {
                    var drawnEvents = this._GetSortedEvents();

                    foreach (var ct in drawnEvents)
                    {
                        var eventControl = EventControlBase.Create(ct);

                        if (SelectedEventType != null && SelectedEventType.EventTypeId == eventControl.EventType.EventTypeId)
                        {
                            eventControl.IsSelected = true;
                        }
                        else
                        {
                            eventControl.IsSelected = false;
                        }

                        this._BindToWidth(eventControl);
                        PART_Events.Children.Add(eventControl);
                    }
                }
            }
        }

        private IEnumerable<EventType> _GetSortedEvents()
        {
            if (EventsOrder == null)
            {
                return Events.OrderBy(e => e.Abbrevation);
            }
            else
            {
                // Example with Events A (id 1), B (id 2), C (id 3) and EventsOrder (3,1), (1,2),
                // (9,3): C and A come first by Order, the entry for id 9 is skipped because no
                // event matches it, and B, which has no entry, is appended after them in its
                // Events order.
                var listSortedEvents = new List<EventType>();

                foreach (var order in EventsOrder.OrderBy(e => e.Order).ToList())
                {
                    // SingleOrDefault throws if Events holds two entries with the same
                    // EventTypeId.
                    var foundEvent = Events.SingleOrDefault(et => et.EventTypeId == order.EventTypeId);
                    if (foundEvent != null)
                    {
                        listSortedEvents.Add(foundEvent);
                    }
                }

                // The append scan is skipped when the ordered list already holds as many items as
                // Events.
                if (listSortedEvents.Count != Events.Count)
                {
                    var missingEvents = Events.Where(e => !listSortedEvents.Any(e2 => e2.EventTypeId == e.EventTypeId)).ToList();
                    listSortedEvents.AddRange(missingEvents);
                }

                return listSortedEvents;
            }
        }

        private void _EventPaletteDrop(object sender, DragEventArgs e)
        {
            // This is the drop side of a drag; the payload is read under the NewEventData format.
            // An event type new to this palette is added at the drop point and reported as Move.
            // One already present is reordered and reported as Copy, or as None if it stays where
            // it is.
            var ptDrop = e.GetPosition(this);

            var draggedEvent = (EventControlBase)e.Data.GetData("NewEventData", true);

            if (draggedEvent != null)
            {
                if (Events.Count(ev => ev.EventTypeId == draggedEvent.EventType.EventTypeId) == 0)
                {
                    this._AddEvent(draggedEvent, ptDrop);
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                }
                else if (this._MoveEvent(draggedEvent, ptDrop))
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        protected override void _PerformDragDrop(DataObject data)
        {
            // This is the drag side; DoDragDrop returns once the drop completes. A Move result,
            // which the drop handler reports when it added the event type as new, removes the
            // event type from this palette. A Copy result, reported after a reorder, only redraws
            // to show the new order.
            var deShown = DragDrop.DoDragDrop(this, data, DragDropEffects.Move | DragDropEffects.Copy);

            if ((deShown & DragDropEffects.Move) != 0)
            {
                this._RemoveEvent(this._objectBeingDragged);
            }
            else if ((deShown & DragDropEffects.Copy) != 0)
            {
                this._DrawEvents();
            }
        }

        /// <summary>
        /// Non-left double-clicks are handled here; left double-clicks are left to
        /// OnPreviewMouseDoubleClick so _HandleDoubleClick runs once for that gesture.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && e.ChangedButton != MouseButton.Left)
            {
                this._HandleDoubleClick(e);
            }

            base.OnPreviewMouseDown(e);
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A background worker waits 250 ms and then queues _MouseSelectedEventType on the UI
            // thread. The selection therefore follows the control under the mouse at that later
            // moment, not at the press. Every press, including each half of a double-click, starts
            // its own worker.
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
                delegate (object s, DoWorkEventArgs r)
                {
                    System.Threading.Thread.Sleep(250);
                    // Use the Dispatcher to interact with UI elements.
                    this.Dispatcher.BeginInvoke(new Action(_MouseSelectedEventType));
                });

            bw.RunWorkerAsync();
            // The press is left unhandled, so routing continues to the base class and to the
            // controls underneath.
            e.Handled = false;

            base.OnPreviewMouseLeftButtonDown(e);
        }

        private void _MouseSelectedEventType()
        {
            // Pressing on empty space clears the selection.
            var hoveredItem = _GetMouseHoverItem();
            if (hoveredItem != null)
            {
                this.SelectedEventType = hoveredItem.EventType;
            }
            else
            {
                this.SelectedEventType = null;
            }
        }
        private void _ClearSelection()
        {
            // The as-cast assumes every child is an EventControlBase, and PART_Events must already
            // exist.
            foreach (var eventWrapperControl in PART_Events.Children)
            {
                var eventControl = eventWrapperControl as EventControlBase;
                eventControl.IsSelected = false;
            }
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            this._HandleDoubleClick(e);

            base.OnPreviewMouseDoubleClick(e);
        }


        private void _HandleDoubleClick(MouseButtonEventArgs e)
        {
            // Any double-click other than left is swallowed here and has no other effect.
            if (e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            var itemHoverred = this._GetMouseHoverItem();

            // When no control is under the mouse or no receiver is set, nothing happens and the
            // click stays unhandled.
            if (itemHoverred != null && DoubleClickItemReceiver != null)
            {
                // The event type leaves this palette even if the receiver already holds it; it is
                // added to the receiver only when no entry there has the same EventTypeId.
                // Example: an order list with 3 entries gives the new entry order 4, and that
                // entry is added before the event type itself.
                this._RemoveEvent(itemHoverred);
                var selEventType = itemHoverred.EventType;
                var eventExists = DoubleClickItemReceiver.FirstOrDefault(t => t.EventTypeId == selEventType.EventTypeId) != null;
                if (!eventExists)
                {
                    if (DoubleClickItemOrderReceiver != null)
                    {
                        DoubleClickItemOrderReceiver.Add(new EventTypeOrder(selEventType.EventTypeId, DoubleClickItemOrderReceiver.Count + 1));
                    }

                    DoubleClickItemReceiver.Add(itemHoverred.EventType);
                }
                e.Handled = true;
            }
        }

        private void _RemoveEvent(EventControlBase eventControl)
        {
            // Matches are copied into lists first, so the collections are not modified while Where
            // is still enumerating them.
            var eventsToRemove = new List<EventType>(Events.Where(e => e.EventTypeId == eventControl.EventType.EventTypeId));
            var eventOrderToRemove = EventsOrder != null ? new List<EventTypeOrder>(EventsOrder.Where(eo => eo.EventTypeId == eventControl.EventType.EventTypeId)) : new List<EventTypeOrder>();

            // Order entries are removed and resequenced before the event type itself, so anything
            // reacting to the Events change already sees an order list without it.
            foreach (var orderEvent in eventOrderToRemove)
            {
                EventsOrder.Remove(orderEvent);
            }
            this._EnsureEventsOrderSequence();

            foreach (var eventToRemove in eventsToRemove)
            {
                Events.Remove(eventToRemove);
            }
        }

        private void _AddEvent(EventControlBase eventControl, Point ptDrop)
        {
            // As in _RemoveEvent, the order entry is added before the event type, at the position
            // _DropHelperInsertOrder gives for the drop point; without EventsOrder the event is
            // only appended to Events.
            if (EventsOrder != null)
            {
                var insertOrder = this._DropHelperInsertOrder(ptDrop);
                var eventOrder = new EventTypeOrder(eventControl.EventType.EventTypeId, insertOrder);
                EventsOrder.Add(eventOrder);
            }

            Events.Add(eventControl.EventType);
        }

        private bool _MoveEvent(EventControlBase draggedEvent, Point ptDrop)
        {
            if (EventsOrder == null)
            {
                return false;
            }

            // SingleOrDefault throws if EventsOrder holds two entries for the dragged id; with no
            // entry at all, the drop cannot be a reorder.
            var draggedEventOrder = EventsOrder.SingleOrDefault(eo => eo.EventTypeId == draggedEvent.EventType.EventTypeId);
            if (draggedEventOrder == null)
            {
                return false;
            }

            
            this._EnsureEventsOrderSequence();

            EventControlBase targetEventControl;
            var targetOrder = this._DropHelperGetItemAtDropPoint(ptDrop, out targetEventControl);

            if (draggedEventOrder.Order == targetOrder)
            {
                return false;
            }

            // sortedEvents is a snapshot, so changing Order inside the loops does not change the
            // order in which entries are visited.
            var sortedEvents = EventsOrder.OrderBy(eo => eo.Order).ToList();

            if (targetEventControl != null)
            {
                // Moving down: entries strictly between the dragged one and the target drop by one
                // in Order, and the dragged entry lands just before the target. Example with
                // orders 1..5, dragging 2 onto 5: 3 and 4 become 2 and 3, the dragged entry
                // becomes 4, and 5 stays.
                if (draggedEventOrder.Order < targetOrder)
                {
                    foreach (var ev in sortedEvents)
                    {
                        if (ev.Order != draggedEventOrder.Order)
                        {
                            if (ev.Order >= targetOrder)
                            {
                                break;
                            }
                            else if (ev.Order > draggedEventOrder.Order)
                            {
                                ev.Order--;
                            }
                        }
                    }

                    draggedEventOrder.Order = targetOrder - 1;
                }
                else
                {
                    // Moving up: entries from the target up to just before the dragged one gain
                    // one in Order, and the dragged entry takes the target's place. Example,
                    // dragging 4 onto 2: 2 and 3 become 3 and 4, and the dragged entry becomes 2.
                    foreach (var ev in sortedEvents)
                    {
                        if (ev.Order != draggedEventOrder.Order)
                        {
                            if (ev.Order > draggedEventOrder.Order)
                            {
                                break;
                            }
                            else if (ev.Order >= targetOrder)
                            {
                                ev.Order++;
                            }
                        }
                    }

                    draggedEventOrder.Order = targetOrder;
                }
            }
            else// drop item to the end of list
            {
                // Dropped past the last item: every entry after the dragged one drops by one in
                // Order, and the dragged entry takes targetOrder - 1. Example with orders 1..5 and
                // targetOrder 6: dragging 2 turns 3..5 into 2..4 and puts the dragged entry at 5.
                foreach (var ev in sortedEvents)
                {
                    if (ev.Order != draggedEventOrder.Order)
                    {
                        if (ev.Order > draggedEventOrder.Order)
                        {
                            ev.Order--;
                        }
                    }
                }

                draggedEventOrder.Order = targetOrder - 1;
            }

            // A true result makes the drop report Copy, which tells the source palette to redraw.
            return true;
        }
    }
}
