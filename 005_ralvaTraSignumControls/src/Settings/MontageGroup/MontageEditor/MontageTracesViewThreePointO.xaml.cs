/*
 * Code-behind for an editable DataGrid of MontageTrace rows. It tracks which label column is being
 * edited and checks typed labels against the view model's label list. A selection change publishes
 * the selected traces and moves a PropertyChanged subscription to the newly selected trace,
 * setting that trace's SelectedInputType from the current column. The trace's property changes
 * then drive the grid: a new input type puts the matching label cell into edit mode, and an
 * unknown active or reference label is reverted to _previousLabelName. The selection and
 * current-cell handlers record that previous label. Escape switches the trace back to DisplayType.
 */
using ralvaTra.Patient.CommonUI;
using ralvaTra.Signum.Data;
using InputType = ralvaTra.Signum.Data.InputType;
using ralvaTra.Signum.ViewModels.Settings;
using log4net;
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Localization;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    /// <summary>
    /// Interaction logic for MontageTracesViewThreePointO.xaml
    /// </summary>
    public partial class MontageTracesViewThreePointO : UserControl
    {
        #region Private Fields

        private static ILog _logger = LogManager.GetLogger(typeof(MontageTracesViewThreePointO));
        /// <summary>
        /// Label text of the current label cell, captured when the cell or selection changes, and
        /// restored when an entered label does not exist.
        /// </summary>
        private string _previousLabelName;
        /// <summary>
        /// The selected trace whose PropertyChanged this view listens to. It is replaced on each
        /// selection change.
        /// </summary>
        private MontageTrace _currentChannel;
        #endregion

        #region Public Fields

        public static readonly DependencyProperty IsReadOnlyProperty
            = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool),
                typeof(MontageTracesViewThreePointO), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SelectedMontageTracesProperty =
            DependencyProperty.Register(nameof(SelectedMontageTraces), typeof(MontageTrace[]),
                typeof(MontageTracesViewThreePointO));

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }
        public MontageTrace[] SelectedMontageTraces
        {
            get => (MontageTrace[])GetValue(SelectedMontageTracesProperty);
            set => SetValue(SelectedMontageTracesProperty, value);
        }

        #endregion
        #region Constructor

        public MontageTracesViewThreePointO()
        {
            InitializeComponent();
            // Current-cell changes must be tracked so that _previousLabelName matches the label
            // column the user moved into.
            PART_DataGrid.CurrentCellChanged += _PARTDataGridCurrentCellChanged;
        }	
        #endregion

        #region Overrides

        /// <summary>
        /// A left press that reaches the control cancels any pending edit, clears the selection and
        /// takes every cell out of edit mode before base handling.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            PART_DataGrid.CancelEdit();
            PART_DataGrid.UnselectAll();
            DataGridHelper.UneditAllCells(PART_DataGrid);
            base.OnMouseLeftButtonDown(e);
        }
		#endregion

		#region EventHandlers
        
        private void _PARTDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exposes the selection as a typed array through the SelectedMontageTraces dependency
            // property.
            SelectedMontageTraces = DataGridHelper.GetTypedSelectedItemsAsArray<MontageTrace>(PART_DataGrid);
            if (_currentChannel != null)
            {
                _currentChannel.PropertyChanged -= CurrentChannelPropertyChanged;
            }
            _currentChannel = PART_DataGrid.SelectedItem as MontageTrace;
            if (_currentChannel != null)
            {
                // The handler is detached before SelectedInputType is set, so the assignment below
                // does not trigger edit-mode switching. It is reattached once at the end, which
                // keeps the handler from being attached twice.
                _currentChannel.PropertyChanged -= CurrentChannelPropertyChanged;
                if (PART_DataGrid.CurrentCell.IsValid)
                {
                    // Column position 0 is assumed to be the active label and 1 the reference
                    // label; GetSelectedCell and the current-cell handler rely on the same
                    // positions.
                    if (PART_DataGrid.CurrentCell.Column.DisplayIndex == 0)
                    {
                        _currentChannel.SelectedInputType = InputType.ActiveLabelName;
                        _previousLabelName = _currentChannel.ActiveName;

                    }
                    else if (PART_DataGrid.CurrentCell.Column.DisplayIndex == 1)
                    {
                        _currentChannel.SelectedInputType = InputType.ReferenceLabelName;
                        _previousLabelName = _currentChannel.ReferenceName;
                    }
                    else
                    {
                        // Any other column means the display type is being chosen, and
                        // _previousLabelName keeps its last label.
                        _currentChannel.SelectedInputType = InputType.DisplayType;
                    }
                }
                _currentChannel.PropertyChanged += CurrentChannelPropertyChanged;
            }
            else
            {
                // With no trace selected, any cell still in edit mode is closed.
                DataGridHelper.UneditAllCells(PART_DataGrid);
            }
        }

        /// <summary>
        /// Saves the label of the new current cell when it is one of the two label columns.
        /// </summary>
        private void _PARTDataGridCurrentCellChanged(object sender, EventArgs e)
        {
            var trace = PART_DataGrid.CurrentItem as MontageTrace;
            if (trace != null && PART_DataGrid.CurrentCell.IsValid)
            {
                if (PART_DataGrid.CurrentCell.Column.DisplayIndex == 0)
                {
                    _previousLabelName = trace.ActiveName;
                }
                else if (PART_DataGrid.CurrentCell.Column.DisplayIndex == 1)
                {
                    _previousLabelName = trace.ReferenceName;
                }
            }
        }

        /// <summary>
        /// Reacts to changes on the selected trace. SelectedInputType moves the edit cell, and
        /// ActiveName and ReferenceName are checked against the known labels.
        /// </summary>
        private void CurrentChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_currentChannel.SelectedInputType))
            {
                // SelectionChanged is detached while the layout is refreshed and cells leave edit
                // mode, so these steps do not re-run the selection handler. It is reattached
                // before a new cell is chosen.
                PART_DataGrid.SelectionChanged -= _PARTDataGridSelectionChanged;
                PART_DataGrid.UpdateLayout();
                DataGridHelper.UneditAllCells(PART_DataGrid);
                PART_DataGrid.SelectionChanged += _PARTDataGridSelectionChanged;
                // For DisplayType, GetSelectedCell returns null, so no cell is put into edit mode.
                DataGridCell cell = GetSelectedCell(_currentChannel.SelectedInputType);
                if (cell != null)
                {
                    DataGridHelper.SetEditMode(cell);
                    cell.IsEditing = true;
                }
            }
            else if (e.PropertyName == nameof(_currentChannel.ActiveName))
            {
                // An unknown label is replaced with the label captured before editing.
                // DoesLabelExist has already shown the warning.
                if (!DoesLabelExist(_currentChannel.ActiveName))
                {
                    _currentChannel.ActiveName = _previousLabelName;
                }

                // A blank active label, meaning empty or one space, also clears the reference,
                // because a reference needs an active label.
                if (_currentChannel.ActiveName.Equals(" ") || _currentChannel.ActiveName.Equals(""))
                {
                    _currentChannel.ReferenceName = "";
                }
            }
            else if (e.PropertyName == nameof(_currentChannel.ReferenceName))
            {
                if (!DoesLabelExist(_currentChannel.ReferenceName))
                {
                    _currentChannel.ReferenceName = _previousLabelName;
                }

                // This flag is true when ActiveName is blank, that is, empty or one space.
                var isActiveSensorSet = _currentChannel.ActiveName.Equals(" ") || _currentChannel.ActiveName.Equals("");
                var isReferenceSetButActiveDoesnt = !_currentChannel.ReferenceName.Equals(" ") && !_currentChannel.ReferenceName.Equals("");

                // Example: ActiveName "" and ReferenceName "C3" shows a warning and resets
                // ReferenceName to "".
                if (isActiveSensorSet && isReferenceSetButActiveDoesnt)
                {
                    var MessageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                    string caption = Strings.ActiveLabelBlankString;
                    string message = Strings.PleaseSelectActiveLabelBeforeReferenceString;
                    MessageBoxService.ShowWarningMessage(caption, message);
                    _currentChannel.ReferenceName = "";
                }
            }
        }

        /// <summary>
        /// Returns false only when a view model is present, the name is not empty or a single
        /// space, and no label in AllLabels matches it by a case-insensitive ordinal comparison. In
        /// that case a warning is shown first. For example, "c3" matches a label named "C3".
        /// </summary>
        private bool DoesLabelExist(string labelName)
        {
            try
            {
                var viewModel = DataContext as MontageTracesViewModel;
                bool isLabelNameNotValid = viewModel?.AllLabels.FirstOrDefault(l => String.Compare(l.Name, labelName, System.StringComparison.OrdinalIgnoreCase) == 0) == null;
                if (viewModel != null && isLabelNameNotValid && !string.IsNullOrEmpty(labelName) && !(labelName.Equals(" ")))
                {
                    var MessageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                    string caption = Strings.InvalidLabelNameHeaderString;
                    string message = String.Format(Strings.TheSelectedLabelNameIsNotValidString, labelName);
                    MessageBoxService.ShowWarningMessage(caption, message);
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            // Every other case returns true, including a DataContext that is not a
            // MontageTracesViewModel and an exception, which is only logged.
            return true;
        }

        /// <summary>
        /// Maps the label input types to the cell in the selected row, using column 0 for active
        /// and 1 for reference. Any other input type gives null.
        /// </summary>
        private DataGridCell GetSelectedCell(InputType inputType)
        {
            DataGridCell cell = null;
            switch (inputType)
            {
                case InputType.ActiveLabelName:
                    cell = DataGridHelper.GetCell(PART_DataGrid, DataGridHelper.GetSelectedRow(PART_DataGrid), 0);
                    break;
                case InputType.ReferenceLabelName:
                    var row = DataGridHelper.GetSelectedRow(PART_DataGrid);
                    cell = DataGridHelper.GetCell(PART_DataGrid, row, 1);
                    break;
            }

            return cell;
        }

        /// <summary>
        /// Escape sets the selected trace to DisplayType. Through CurrentChannelPropertyChanged,
        /// this takes the label cells out of edit mode without opening another cell.
        /// </summary>
        private void _PARTDataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _currentChannel = PART_DataGrid.SelectedItem as MontageTrace;
                if (_currentChannel != null)
                {
                    _currentChannel.SelectedInputType = InputType.DisplayType;
                }
            }
        }
        #endregion
    }
}
