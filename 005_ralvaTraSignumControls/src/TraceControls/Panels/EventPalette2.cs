/*
 * A list box of event types whose clicks drive event insertion on an EventLayer, setting the
 * layer's SelectedEventType and MultipleInsertEventType and mirroring the choice in SelectedItem.
 * SetEventLayer must be called before any click, right click or SetSelectedEvent call, because
 * those paths dereference _layer. A single left click selects a type, a second click on the same
 * item clears it, a double click arms that type for repeated insertion, and a right click clears
 * everything. Layer property changes flow back into SelectedItem through
 * _EventLayerPropertyChanged. Errors in mouse handlers are shown in a message box, and errors in
 * SetSelectedEvent are only logged.
 */
using ralvaTra.Localization;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Signum.Data;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using log4net;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
	/// <summary>
	/// Satisfies a need to refrain from having popups when showing the event palette.
	/// </summary>
	public class EventPalette2 : ListBox
	{
		public static readonly DependencyProperty TraceInteractionProperty = DependencyProperty.Register("TraceInteraction",
			typeof(TraceInteraction),
			typeof(EventPalette2)
			);

		public TraceInteraction TraceInteraction
		{
			get { return (TraceInteraction)GetValue(TraceInteractionProperty); }
			set { SetValue(TraceInteractionProperty, value); }
		}

		public static readonly DependencyProperty DisplayServiceProperty = DependencyProperty.Register("DisplayService",
			typeof(IDisplayBase),
			typeof(EventPalette2)
			);

		public IDisplayBase DisplayService
		{
			get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
			set { SetValue(DisplayServiceProperty, value); }
		}


		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == ItemsSourceProperty)
			{
				//nulling the selected value (em) when the item source is changed
				SelectedItem = null;
			}
		}

		private static ILog _logger = LogManager.GetLogger(typeof(EventPalette2));
		private EventLayer _layer;
		/// <summary>
		/// Each non-null call adds a subscription to that layer. Only a null call removes a
		/// subscription, and only from the layer currently held.
		/// </summary>
		public void SetEventLayer(EventLayer eventLayer)
		{
			if (eventLayer == null)
			{
				_layer.PropertyChanged -= _EventLayerPropertyChanged;
				_layer = null;
			}
			else
			{
				_layer = eventLayer;
				_layer.PropertyChanged += _EventLayerPropertyChanged;
			}
		}
		/// <summary>
		/// Runs on any layer property change. A cleared SelectedEventType clears the list
		/// selection, and a set MultipleInsertEventType then overrides it, so the multi-insert type
		/// wins when both checks apply.
		/// </summary>
		private void _EventLayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (_layer.SelectedEventType == null)
				SelectedItem = null;
			if (_layer.MultipleInsertEventType != null)
			{
				SelectedItem = _layer.MultipleInsertEventType;
			}
		}

		/// <summary>
		/// A right click clears the list selection and both layer types, and is marked handled so
		/// the ListBox does not process it further.
		/// </summary>
		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			try
			{
				SelectedItem = null;
				_layer.SelectedEventType = null;
				_layer.MultipleInsertEventType = null;
				e.Handled = true;
			}
			catch (Exception er)
			{
				_ShowErrorMessage(er.Message);
			}
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			try
			{
				// Hit-tests the click to find the event type item under the pointer; clicks on
				// empty space or on non-EventType items give null and change nothing.
				var item = GetObjectFromPoint(e.GetPosition(this)) as EventType;
				// Clicking the item that is already selected toggles it off and clears both layer
				// types.
				if (item != null && item == SelectedItem)
				{
					SelectedItem = null;
					_layer.SelectedEventType = null;
					_layer.MultipleInsertEventType = null;
					e.Handled = true;
				}
				else if (item != null)
				{
					// Guid.Empty stands for no current type, so the layer's SelectedEventType is
					// reassigned only when the clicked type's id differs from it.
					var currentEventTypeId = (_layer.SelectedEventType != null) ? _layer.SelectedEventType.EventTypeId : Guid.Empty;
					if (item.EventTypeId != currentEventTypeId)
					{
						_layer.SelectedEventType = item;
					}
					// Hit testing on the trace interaction surface is turned off while a type is
					// chosen; if TraceInteraction is unset this throws and the error is shown.
					TraceInteraction.IsHitTestVisible = false;
					// A single click ends any multiple insertion. The event is marked handled so
					// the ListBox's own selection logic does not run, and SelectedItem is set by
					// hand instead.
					_layer.MultipleInsertEventType = null;
					e.Handled = true;
					SelectedItem = item;
				}
			}
			catch (Exception er)
			{
				_ShowErrorMessage(er.Message);
			}
		}
		protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
		{
			try
			{
				// Double clicks with any button other than left are swallowed with no further
				// effect.
				if (e.ChangedButton != MouseButton.Left)
				{
					e.Handled = true;
					return;
				}

				var item = GetObjectFromPoint(e.GetPosition(this)) as EventType;
				SelectedItem = item;
				if (item != null)
				{
					// Setting the same type as both the selected and the multi-insert type arms
					// repeated insertion. A double click on empty space clears SelectedItem but
					// leaves the layer untouched.
					_layer.SelectedEventType = item;
					_layer.MultipleInsertEventType = item;
				}
				TraceInteraction.IsHitTestVisible = false;
				e.Handled = true;
				base.OnPreviewMouseDoubleClick(e);
			}
			catch (Exception er)
			{
				_ShowErrorMessage(er.Message);
			}
		}


		/// <summary>
		/// Maps a point to its data item by hit-testing, then walking up the visual tree until an
		/// element is recognised as an item container. It returns null if the walk runs out of
		/// parents or reaches this list box first. For example, a click on a TextBlock inside an
		/// item template climbs to the ListBoxItem, whose item is returned.
		/// </summary>
		private object GetObjectFromPoint(Point point)
		{
			if (InputHitTest(point) is UIElement element)
			{
				object o = DependencyProperty.UnsetValue;
				while (o == DependencyProperty.UnsetValue)
				{
					o = ItemContainerGenerator.ItemFromContainer(element);
					if (o == DependencyProperty.UnsetValue)
					{
						element = System.Windows.Media.VisualTreeHelper.GetParent(element) as UIElement;
					}
					if (element == null)
					{
						return null;
					}
					if (element == this)
					{
						return null;
					}
				}
				if (o != DependencyProperty.UnsetValue)
				{
					return o;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the item only when the index lies in 0..Count-1 and the item is an EventType;
		/// otherwise, or after a logged exception, it returns null.
		/// </summary>
		internal EventType GetEventAtIndex(int index)
		{
			try
			{
				if (Items != null && index >= 0 && index < Items.Count)
				{
					return Items[index] as EventType;
				}
			}
			catch (Exception er)
			{
				_logger.Error($"GetEventAtIndex ({index}) failed.", er);
			}
			return null;
		}

		/// <summary>
		/// Applies the same selection logic as a single left click for callers outside mouse input;
		/// failures are logged with the item's text rather than shown to the user.
		/// </summary>
		internal void SetSelectedEvent(EventType selected)
		{
			try
			{
				if (selected != null && selected == SelectedItem)
				{
					SelectedItem = null;
					_layer.SelectedEventType = null;
					_layer.MultipleInsertEventType = null;
				}
				else if (selected != null)
				{
					var currentEventTypeId = (_layer.SelectedEventType != null) ? _layer.SelectedEventType.EventTypeId : Guid.Empty;
					if (selected.EventTypeId != currentEventTypeId)
					{
						_layer.SelectedEventType = selected;
					}
					TraceInteraction.IsHitTestVisible = false;
					_layer.MultipleInsertEventType = null;
					SelectedItem = selected;
				}
			}
			catch (Exception er)
			{
				var item = (selected != null) ? selected.ToString() : "null";
				_logger.Error($"SetSelectedEvent ({item}) failed.", er);
			}
		}

		/// <summary>
		/// Looks up the message box service from the shared service container on every call and
		/// shows the message under the localized error caption.
		/// </summary>
		private void _ShowErrorMessage(string message)
		{
			var box = Toolbox.Utils.ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>();
			box.ShowErrorMessage(
				Strings.MessageBoxErrorCaptionString,
				message,
				null);
		}
	}


	/// <summary>
	/// Interaction logic for EventListSettings.xaml
	/// </summary>
	public partial class EventListSettings : UserControl
	{
		public EventListSettings()
		{
			InitializeComponent();
		}
	}
}
