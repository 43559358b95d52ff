/*
 * Code-behind for a scalable WPF exam toolbar with three mutually exclusive tool toggles
 * (time-domain, frequency and classification export) and a scale indicator toggle. Clicking a tool
 * unchecks the other two. _SelectToolEventType then sets TraceInteraction.SelectedEventType from
 * the config cache of the ReaderStateManager found through the ExamToolbarScalableViewModel in
 * DataContext, or clears it when the clicked button ended up unchecked. The scale indicator toggle
 * only writes IsScaleIndicatorVisible on the state's view models. Frequency and time-domain
 * selections made through the measurement tools view model are mirrored on the buttons. Losing
 * TraceInteraction hit-test visibility unchecks the three tools, and hiding the control closes the
 * add-traces popup.
 */
using ralvaTra.Localization;
using ralvaTra.Signum.Controls.CommonControls;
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
	public partial class ExamToolbarScalable : UserControl
	{
		/// <summary>
		/// Setting a non-null value makes OnPropertyChanged subscribe to its hit-test visibility
		/// changes.
		/// </summary>
		public static readonly DependencyProperty TraceInteractionProperty = DependencyProperty.Register("TraceInteraction", typeof(TraceInteraction), typeof(ExamToolbarScalable));

		public ExamToolbarScalable()
		{
			InitializeComponent();
			DataContextChanged += _DataContextChanged;
		}

		private void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Without a ReaderStateManager behind the view model there is nothing to subscribe to;
			// the handler is attached on each DataContext change that yields a state.
			if (_State == null)
				return;

			_State.ViewModels.MeasurementToolsViewModel.MeasurementToolSelected += _MeasurementToolSelected;
		}

		private void _MeasurementToolSelected(object sender, MeasurementToolEventArgs e)
		{
			// Only frequency and time-domain selections are mirrored. The button is checked first
			// because _SelectToolEventType reads IsChecked to decide between setting and clearing
			// the event type.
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
				// The overflow grid is visible only while items spill over; any exception goes to
				// an error message box.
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
			// Looked up by name in the ToolBar's control template; a template without that part
			// leaves things unchanged.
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
			else if (e.Property == IsVisibleProperty && !IsVisible)
			{
				var etVm = DataContext as ExamToolbarScalableViewModel;
				if (etVm != null) etVm.IsAddTracesPopupOpen = false;
			}
		}

		private void _TraceInteractionIsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Unchecks the three tool buttons; the scale indicator keeps its state.
			if (!TraceInteraction.IsHitTestVisible)
			{
				_ClearSelection();
			}
		}

		private void _ClearSelection()
		{
			PART_FrequencyMeasurement.IsChecked = false;
			PART_TimeDomainMeasurement.IsChecked = false;
			PART_ClassificationExport.IsChecked = false;
		}

		private void _MeasurementClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Failures, such as a Single lookup finding no match or several, become the
				// state's Error instead of escaping the click handler.
				_SelectMeasurementTool(sender);
			} catch (Exception ex)
			{
				_State.Error = ex;
			}
		}

		/// <summary>
		/// The checked tool's event type becomes the one new marks get; an unchecked tool clears it.
		/// Single throws unless exactly one such tool and exactly one matching event type exist in
		/// the config cache; _MeasurementClick turns that into _State.Error.
		/// </summary>
		private void _SelectToolEventType(ReaderStateManager State, ToggleButton tool, Guid measurementToolId)
		{
			if (tool.IsChecked.GetValueOrDefault(false))
			{
				var measurementTool = State.ConfigCache.MeasurementTools.Single(s => s.MeasurementToolId == measurementToolId);
				TraceInteraction.SelectedEventType = State.ConfigCache.EventTypes.Single(ev => ev.EventTypeId == measurementTool.EventTypeId);
			}
			else
			{
				TraceInteraction.SelectedEventType = null;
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
				// Clicking one tool unchecks the other two before the clicked button's own
				// IsChecked picks or clears the event type.
				if (PART_FrequencyMeasurement.IsChecked.GetValueOrDefault(false))
				{
					PART_FrequencyMeasurement.IsChecked = false;
				}
				PART_ClassificationExport.IsChecked = false;

				_SelectToolEventType(State, PART_TimeDomainMeasurement, MeasurementTools.TimeMeasurement);
			}
			else if (sender == PART_FrequencyMeasurement)
			{
				if (PART_TimeDomainMeasurement.IsChecked.GetValueOrDefault(false))
				{
					PART_TimeDomainMeasurement.IsChecked = false;
				}
				PART_ClassificationExport.IsChecked = false;

				_SelectToolEventType(State, PART_FrequencyMeasurement, MeasurementTools.FrequencyMeasurement);
			}
			else if (sender == PART_ClassificationExport)
			{
				// The marked range opens ClassifactionExportWindow (TraceInteraction).
				PART_TimeDomainMeasurement.IsChecked = false;
				PART_FrequencyMeasurement.IsChecked = false;

				_SelectToolEventType(State, PART_ClassificationExport, MeasurementTools.ClassifactionExport);
			}
			else if (sender == PART_ScaleIndicator)
			{
				// The scale indicator is independent of the three tools and only mirrors its check
				// state into the view models.
				if (PART_ScaleIndicator.IsChecked.GetValueOrDefault(false))
				{
					_State.ViewModels.IsScaleIndicatorVisible = true;
				}
				else
				{
					_State.ViewModels.IsScaleIndicatorVisible = false;
				}
			}
		}

		public ReaderStateManager _State
		{
			get
			{
				// Null unless DataContext is an ExamToolbarScalableViewModel whose State is a
				// ReaderStateManager; _SelectMeasurementTool returns early on null.
				return (DataContext as ExamToolbarScalableViewModel)?.State as ReaderStateManager;
			}
		}

		/// <summary>
		/// Returns focus to the main window after a combo box choice; the null checks skip this
		/// when there is no application or main window.
		/// </summary>
		private void _ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			(Application.Current?.MainWindow)?.Focus();
		}

		private void _ComboBoxDropDownClosed(object sender, EventArgs e)
		{
			(Application.Current?.MainWindow)?.Focus();
		}
	}
}
