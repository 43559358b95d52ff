/*
 * Shows a vertical palette of event types, one EventControlBase per entry of Events sorted by
 * Abbrevation, each item's maximum width bound to the palette's actual width. The list is rebuilt
 * whenever Events is replaced or its collection changes. A drag starts from PreviewMouseMove when
 * the pointer moves past a small threshold over an item, and carries that item as a copy under the
 * format "NewEventData". Drop helpers at the end turn a drop point into a 1-based insert position
 * in EventsOrder, after renumbering it into an unbroken sequence.
 */
using ralvaTra.Signum.Controls.TraceControls;
using ralvaTra.Signum.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.CommonControls
{
	public class EventPaletteBase : UserControl
	{
		// make the drag distance much smaller     default is 4
		protected const double _dragMinDistance = 1;

		protected StackPanel PART_Events;
		/// <summary>
		/// Set while DoDragDrop runs, so mouse moves during the drag cannot start another one.
		/// </summary>
		protected bool _isDragging;
		/// <summary>
		/// (-1, -1) marks that no start point has been recorded yet.
		/// </summary>
		protected Point _startDragPoint;
		protected EventControlBase _objectBeingDragged;

		public static readonly DependencyProperty EventsProperty =
			DependencyProperty.Register("Events", typeof(ObservableCollection<EventType>), typeof(EventPaletteBase));
		public ObservableCollection<EventType> Events
		{
			get { return (ObservableCollection<EventType>)GetValue(EventsProperty); }
			set { SetValue(EventsProperty, value); }
		}

		public static readonly DependencyProperty EventsOrderProperty =
	DependencyProperty.Register("EventsOrder", typeof(ObservableCollection<EventTypeOrder>), typeof(EventPaletteBase));
		public ObservableCollection<EventTypeOrder> EventsOrder
		{
			get { return (ObservableCollection<EventTypeOrder>)GetValue(EventsOrderProperty); }
			set { SetValue(EventsOrderProperty, value); }
		}

		public static readonly DependencyProperty DisplayServiceProperty =
			DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(EventPaletteBase));
		public IDisplayBase DisplayService
		{
			get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
			set { SetValue(DisplayServiceProperty, value); }
		}

		public EventPaletteBase()
		{
			PART_Events = new StackPanel
			{
				Orientation = Orientation.Vertical,
				Name = "PART_Events",
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Center,
			};
			_BindToWidth(PART_Events);
			Content = PART_Events;
			PreviewMouseMove += _PreviewMouseMove;
		}

		private void _EventsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			_DrawEvents();
		}

		/// <summary>
		/// Moving the handler from the old collection to the new one stops a replaced collection
		/// from still triggering redraws.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == EventsProperty)
			{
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
			base.OnPropertyChanged(e);
		}

		protected virtual void _DrawEvents()
		{
			if (PART_Events != null)
			{
				PART_Events.Children.Clear();
				if (Events != null)
				{
					// Items are ordered by Abbrevation only; EventsOrder plays no part in this
					// drawing.
					foreach (EventType t in Events.OrderBy(e => e.Abbrevation))
					{
						EventControlBase b = EventControlBase.Create(t);
						_BindToWidth(b);
						PART_Events.Children.Add(b);
					}
				}
			}
		}

		protected virtual void _BindToWidth(FrameworkElement element)
		{
			System.Windows.Data.Binding widthBind = new System.Windows.Data.Binding("ActualWidth");
			widthBind.Source = this;
			element.SetBinding(EventControlBase.EventMaxWidthProperty, widthBind);
		}

		protected void _PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				// Mouse not pressed, we reset drag
				_startDragPoint.X = -1;
				_startDragPoint.Y = -1;
				_isDragging = false;
				return;
			}
			if (_isDragging)
			{
				return;
			}
			if ((_startDragPoint.X == -1) && (_startDragPoint.Y == -1))
			{
				// We init the drag from here
				_startDragPoint = e.GetPosition(this);
				return;
			}
			Point currentPoint = e.GetPosition(this);

			double absX = Math.Abs(currentPoint.X - _startDragPoint.X);
			double absY = Math.Abs(currentPoint.Y - _startDragPoint.Y);
			// Distance is measured between two successive move events, not from where the button
			// went down. A move of at most 1 unit on both axes, such as (10,10) to (10.5,10.8),
			// clears the start point, and the next move records a new one. A move such as (10,10)
			// to (12,10) passes and starts a drag if the pointer is over an item.
			if (!(absX > _dragMinDistance) && !(absY > _dragMinDistance))
			{
				_startDragPoint.X = -1;
				_startDragPoint.Y = -1;
				return;
			}
			EventControlBase o = _GetMouseHoverItem();
			if (o != null)
			{
				_isDragging = true;
				DataObject data = new DataObject("NewEventData", o);
				_objectBeingDragged = o;
				// DoDragDrop does not return until the drop ends, so _isDragging is cleared only
				// after the whole drag.
				_PerformDragDrop(data);
				_isDragging = false;
			}
		}
		protected virtual void _PerformDragDrop(DataObject data)
		{
			DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
		}

		/// <summary>
		/// Every double-click is marked handled here, whatever the button and whether or not it
		/// lands on an item.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
			{
				e.Handled = true;
				return;
			}
			EventControlBase o = _GetMouseHoverItem();
			if (o == null)
			{
				_DeSelectEvent();
				e.Handled = true;
				return;
			}

			e.Handled = true;
		}

		private void _DeSelectEvent()
		{
		}

		/// <summary>
		/// The single-click hook runs before the base handling and does not mark the event handled,
		/// so the press keeps routing.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			_MouseSingleClick();
			base.OnPreviewMouseLeftButtonDown(e);
		}

		protected virtual void _MouseSingleClick()
		{
			EventControlBase toggle = _GetMouseHoverItem();
			if (toggle == null)
			{
				_DeSelectEvent();
				return;
			}
		}

		private void _DeselectAll()
		{
			for (int i = 0; i < PART_Events.Children.Count; ++i)
			{
				(PART_Events.Children[i] as EventControlBase).IsSelected = false;
			}
		}

		/// <summary>
		/// Linear search returning the first item whose event type has the given id, or null when
		/// none does; items without an event type are skipped.
		/// </summary>
		protected EventControlBase _GetEvent(Guid EventTypeId)
		{
			for (int i = 0; i < PART_Events.Children.Count; ++i)
			{
				EventControlBase el = PART_Events.Children[i] as EventControlBase;
				if (el.EventType != null)
				{
					if (el.EventType.EventTypeId == EventTypeId)
					{
						return el;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first item reporting IsMouseOver, or null when the pointer is outside every
		/// item.
		/// </summary>
		protected EventControlBase _GetMouseHoverItem()
		{
			for (int i = 0; i < PART_Events.Children.Count; ++i)
			{
				EventControlBase ec = PART_Events.Children[i] as EventControlBase;
				if (ec.IsMouseOver)
				{
					return ec;
				}
			}
			return null;
		}

		/// <summary>
		/// Renumbers EventsOrder to 1..n. Entries with no order go to the front in collection
		/// order, and every other entry is shifted up by their count; then all entries are walked
		/// in ascending order and numbered consecutively. For example, orders 3, null, 5, null
		/// become 5, 1, 7, 2 and then 3, 1, 4, 2; duplicates 1, 1, 2 become 1, 2, 3, with ties kept
		/// in collection order.
		/// </summary>
		protected void _EnsureEventsOrderSequence()
		{
			if (EventsOrder == null)
			{
				return;
			}

			List<EventTypeOrder> nullOrders = EventsOrder.Where(eo => eo.Order == null).ToList();
			if (nullOrders.Count != 0)
			{
				// Move all the non-null ordered up by nullOrders.Count
				// and then put the nullOrders in front
				foreach (EventTypeOrder eo in EventsOrder)
				{
					if (eo.Order != null)
					{
						eo.Order += nullOrders.Count;
					}
				}
				// They are already ordered, I assume.
				int nextOrder = 1;
				foreach (EventTypeOrder eo in nullOrders)
				{
					if (eo.Order == null)
					{
						eo.Order = nextOrder++;
					}
				}
			}

			// Now to assure the order is in sequence starting from 1
			int nextInSequence = 1;
			foreach (EventTypeOrder eo in EventsOrder.OrderBy(eo => eo.Order).ToList())
			{
				if (eo.Order != nextInSequence)
				{
					eo.Order = nextInSequence;
				}
				nextInSequence = (int)eo.Order + 1;
			}
		}

		/// <summary>
		/// Normalizes the order, finds the slot under the drop point and shifts every entry at or
		/// above it up by one, leaving that slot free for the caller's new event. With orders 1 to
		/// 4 and a drop on the second item, the result is 2 and the orders become 1, 3, 4, 5.
		/// EventsOrder must be non-null here.
		/// </summary>
		protected int? _DropHelperInsertOrder(Point ptDrop)
		{
			_EnsureEventsOrderSequence();
			EventControlBase itemAtDropPoint;
			int? insertOrder = _DropHelperGetItemAtDropPoint(ptDrop, out itemAtDropPoint);
			// Move all orders to one higher so insertOrder becomes the inserted event place
			foreach (EventTypeOrder eo in EventsOrder)
			{
				if (eo.Order >= insertOrder)
				{
					eo.Order = eo.Order + 1;
				}
			}
			return insertOrder;
		}

		/// <summary>
		/// ptDrop must be in PART_Events coordinates, since each item's top is measured relative to
		/// that panel. Returns the 1-based index of the first item whose band from top to top plus
		/// height contains ptDrop.Y, and reports that item. With three 20-unit items, y = 25 gives
		/// 2, while a point outside every band gives 4 and a null item.
		/// </summary>
		protected int? _DropHelperGetItemAtDropPoint(Point ptDrop, out EventControlBase itemAtDropPoint)
		{
			itemAtDropPoint = null;
			// Figure out where we are in the event list.
			int? InsertOrder = 1;
			int index = 0;
			while (index < PART_Events.Children.Count)
			{
				EventControlBase i = PART_Events.Children[index] as EventControlBase;
				Point childAbsPosition = i.TranslatePoint(new Point(0, 0), PART_Events);
				if ((ptDrop.Y >= childAbsPosition.Y) && (ptDrop.Y < childAbsPosition.Y + i.ActualHeight))
				{
					itemAtDropPoint = i;
					break;
				}
				index++;
				InsertOrder++;
			}
			return InsertOrder;
		}
	}
}
