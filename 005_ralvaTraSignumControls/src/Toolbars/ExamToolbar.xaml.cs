/*
 * Code-behind for a WPF toolbar whose frequency and time-domain toggle buttons act as two mutually
 * exclusive measurement tools. Checking one looks up its event type in the config cache of the
 * ReaderStateManager reached through the ExamToolbarViewModel in DataContext, then assigns it to
 * TraceInteraction.SelectedEventType; unchecking clears it. Tools picked through the measurement
 * tools view model are mirrored by checking the matching button and running the same path. When
 * TraceInteraction loses hit-test visibility, both buttons are unchecked. Size changes show or
 * hide the template's overflow grid, and combo box use returns focus to the main window.
 */
using ralvaTra.Localization;
using ralvaTra.Signum.Controls.TraceControls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.Toolbars
{
	public partial class ExamToolbar : UserControl
	{
		/// <summary>
		/// Backing store for TraceInteraction; OnPropertyChanged hooks its hit-test visibility
		/// event whenever a non-null value is set.
		/// </summary>
		public static readonly DependencyProperty TraceInteractionProperty = DependencyProperty.Register("TraceInteraction", typeof(TraceInteraction), typeof(ExamToolbar));

		public ExamToolbar()
		{
			InitializeComponent();
			// The state is only reachable through DataContext, so the tool-selection subscription
			// waits until a view model is set.
			DataContextChanged += _DataContextChanged;
		}

		private void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_State == null) return;
			_State.ViewModels.MeasurementToolsViewModel.MeasurementToolSelected += _MeasurementToolSelected;
		}

		private void _MeasurementToolSelected(object sender, MeasurementToolEventArgs e)
		{
			// The button is checked before _SelectMeasurementTool runs because that method reads
			// IsChecked to choose between setting and clearing the event type; other tool ids are
			// ignored.
			if (e.MeasurementTool.MeasurementToolId == MeasurementTools.FrequencyMeasurement)
			{
				PART_FrequencyMeasurement.IsChecked = true;
				_SelectMeasurementTool(PART_FrequencyMeasurement);
			}
			else if (e.MeasurementTool.MeasurementToolId == MeasurementTools.TimeMeasurement)
			{
				PART_TimeDomainMeasurement.IsChecked = true;
				_SelectMeasurementTool(PART_TimeDomainMeasurement);
			}
		}

		public TraceInteraction TraceInteraction
		{
			get { return (TraceInteraction)GetValue(TraceInteractionProperty); }
			set { SetValue(TraceInteractionProperty, value); }
		}

		private void _ToolBarSizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				// Exceptions here are shown in an error message box instead of leaving the size
				// handler.
				if ((sender as ToolBar).HasOverflowItems)
				{
					_ShowToolbarOverflowGrid(true);
				}
				else
				{
					_ShowToolbarOverflowGrid(false);
				}
			}
			catch (Exception ex)
			{
				ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.MessageBoxErrorCaptionString, ex.ToString());
			}
		}

		private void _ShowToolbarOverflowGrid(bool show)
		{
			// The grid is a named part of the ToolBar's control template; when the template has no
			// such part, nothing changes.
			var overflowGrid = PART_Toolbar.Template.FindName("OverflowGrid", PART_Toolbar);

			if (overflowGrid != null)
			{
				(overflowGrid as FrameworkElement).Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == TraceInteractionProperty && TraceInteraction != null)
			{
				TraceInteraction.IsHitTestVisibleChanged += _TraceInteractionIsHitTestVisibleChanged;
			}
		}

		private void _TraceInteractionIsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!TraceInteraction.IsHitTestVisible)
			{
				_ClearSelection();
			}
		}

		private void _ClearSelection()
		{
			PART_FrequencyMeasurement.IsChecked = false;
			PART_TimeDomainMeasurement.IsChecked = false;
		}

		private void _MeasurementClick(object sender, RoutedEventArgs e)
		{
			try
			{
				_SelectMeasurementTool(sender);
			} catch (Exception ex)
			{
				_State.Error = ex;
			}
		}

		private void _SelectMeasurementTool(object sender)
		{
			ReaderStateManager State = _State;

			if (State == null)
				return;

			// Set or reset EventType for the new event
			if (sender == PART_TimeDomainMeasurement)
			{
				// Unchecking the other button keeps the two tools exclusive; the clicked button's
				// own state then decides the event type.
				if (PART_FrequencyMeasurement.IsChecked.GetValueOrDefault(false))
				{
					PART_FrequencyMeasurement.IsChecked = false;
				}

				if (PART_TimeDomainMeasurement.IsChecked.GetValueOrDefault(false))
				{
					// Single throws unless exactly one tool with this id and exactly one event
					// type with its EventTypeId exist; _MeasurementClick turns that into
					// State.Error.
					var timeDomain = State.ConfigCache.MeasurementTools.Single(s => s.MeasurementToolId == MeasurementTools.TimeMeasurement);
					TraceInteraction.SelectedEventType = State.ConfigCache.EventTypes.Single(ev => ev.EventTypeId == timeDomain.EventTypeId);
				}
				else
				{
					TraceInteraction.SelectedEventType = null;
				}
			}
			else if (sender == PART_FrequencyMeasurement)
			{
				if (PART_TimeDomainMeasurement.IsChecked.GetValueOrDefault(false))
				{
					PART_TimeDomainMeasurement.IsChecked = false;
				}

				if (PART_FrequencyMeasurement.IsChecked.GetValueOrDefault(false))
				{
					var freqDomain = State.ConfigCache.MeasurementTools.Single(s => s.MeasurementToolId == MeasurementTools.FrequencyMeasurement);
					TraceInteraction.SelectedEventType = State.ConfigCache.EventTypes.Single(ev => ev.EventTypeId == freqDomain.EventTypeId);
				}
				else
				{
					TraceInteraction.SelectedEventType = null;
				}
			}
		}

		public ReaderStateManager _State
		{
			get
			{
				// Null unless DataContext is an ExamToolbarViewModel whose State is a
				// ReaderStateManager.
				return (DataContext as ExamToolbarViewModel)?.State as ReaderStateManager;
			}
		}

		private void _ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Application.Current.MainWindow.Focus();
		}

		private void _ComboBoxDropDownClosed(object sender, EventArgs e)
		{
			Application.Current.MainWindow.Focus();
		}
	}
}
