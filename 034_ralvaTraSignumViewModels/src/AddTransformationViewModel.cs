/*
 * Builds a temporary montage from the traces the user selected, lets the user choose a
 * transformation type for it, and on confirmation hands a copy of that montage to the state's
 * transformations view model. The constructor replaces the shared MontageViewModel's selected
 * montage with a new overview montage, then selects PSD through the property setter. Choosing a
 * BSN-type transformation overwrites the montage's traces with a fixed set and disables montage
 * editing. The OK command is enabled only when the montage has traces, and an even number of them
 * for BAI or RASSYM. Failures go to the state's Error and leave the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.ContextTypes;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// <see cref="AddTransformationViewModel"/> performs the tasks associated with adding a transformation
    /// of selected traces.
    /// </summary>
    public class AddTransformationViewModel : ViewModelBase
    {   
        #region Fields

        SignumStateManager _state;
        private Transformation _selectedTransformation;
        private string _displayName;
        private Command _bfOKAddTransformationCommand;
        #endregion

        #region Constructors
        public AddTransformationViewModel(IEnumerable<MontageTrace> selectedTraces, SignumStateManager state, MontageViewModel montageViewModel)
        {
            _state = state;
            MontageViewModel = montageViewModel;

            var allChannelControl = state.Perspective.AllChannelControl;
            DisplayName = "PSD";
            // The montage takes its name from DisplayName, so DisplayName must be set first.
            var aMontage = new Montage(DisplayName, Guid.NewGuid(), MontageTypeId.OverviewMontage, selectedTraces.ToArray(), StageTypeId.None, null) ;
            aMontage.AllChannelControl = allChannelControl.Clone();

            aMontage.LabelSystemId = MontageViewModel.SelectedMontage.LabelSystemId;

            MontageViewModel.SelectedMontage = aMontage;
            // Assigning through the property applies the BSN check and the display name, just as a
            // later user choice would.
            SelectedTransformation = TransformationTypes.SingleOrDefault(t => t.TransformationId == TransformationGUIDs.PSD);
        }
        #endregion

        #region Properties
        public MontageViewModel MontageViewModel { get; set; }

        /// <summary>
        /// Each read asks the state again, so the list reflects the state at the time of binding.
        /// </summary>
        public Transformation[] TransformationTypes { get { return _state.GetTransformations(); } }
        public Transformation SelectedTransformation
        {
            get { return _selectedTransformation; }
            set
            {
                _selectedTransformation = value;

                // A BSN transformation discards the user's trace selection and uses the fixed
                // pairs instead.
                if (_selectedTransformation.IsBSNTransformation())
                    this._ApplyBSNMontage();
                    
                
                // Overwrites any name the user typed with the transformation's short name.
                DisplayName = value.TransformationShortName;
                // CanEditTransFormationMontage depends on the selected transformation, so its
                // binding must be told to re-read.
                _SendPropertyChanged(nameof(CanEditTransFormationMontage));
            }
        }

        public bool CanEditTransFormationMontage
        {
            get { return SelectedTransformation != null && !SelectedTransformation.IsBSNTransformation(); }
        }

        /// <summary>
        /// Replaces the traces in place with seven fixed active/reference pairs and lets
        /// MontageViewModel finish applying the montage.
        /// </summary>
        private void _ApplyBSNMontage()
        {
            MontageViewModel.SelectedMontage.Traces.Clear();

            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("P3", "F3"));
            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("P3", "C3"));
            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("P4", "F4"));
            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("P3", "P4"));
            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("F3", "F4"));
            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("P4", "C4"));
            MontageViewModel.SelectedMontage.Traces.Add(new MontageTrace("C3", "C4"));
            MontageViewModel.FinishSettingSelectedMontage();
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                _SendPropertyChanged(nameof(DisplayName));

            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Starts the process of adding a transformation screen
        /// </summary>
        public Command OKAddTransformationCommand
        {
            get
            {
                // Created on first access, and the same instance is returned afterwards.
                if (_bfOKAddTransformationCommand == null)
                    _bfOKAddTransformationCommand = new Command(_CanOKAddTransformation, _ExecuteOKAddTransformation);

                return _bfOKAddTransformationCommand;
            }
        }
        /// <summary>
        /// A callback for the view to handle
        /// </summary>
        public Action RequestClose { get; set; }

        #endregion

        #region Logic

        /// <summary>
        /// Example: 6 traces under BAI gives true, 5 under BAI gives false, and 5 under PSD gives
        /// true.
        /// </summary>
        bool _CanOKAddTransformation()
        {
            if (MontageViewModel.SelectedMontage == null)
                return false;

            // If it is BAI or RASSYM then the traces must be defined by pairs
            if (SelectedTransformation.TransformationId == TransformationGUIDs.BAI ||
                SelectedTransformation.TransformationId == TransformationGUIDs.RASSYM)

                return MontageViewModel.SelectedMontage.Traces.Count > 0 && MontageViewModel.SelectedMontage.Traces.Count % 2 == 0;
            else
                return MontageViewModel.SelectedMontage.Traces.Count > 0;
        }

        void _ExecuteOKAddTransformation()
        {
            try
            {
                _AddTracesToOverview();
                // The dialog closes only after the add succeeds. If the add throws, it stays open.
                RequestClose?.Invoke();
            }
            catch (Exception ex)
            {
                _state.Error = ex;
            }
        }

        void _AddTracesToOverview()
        {
            // The name is set on the clone, not on the montage the dialog is still showing.
            var montage = MontageViewModel.SelectedMontage.Clone();
            montage.Name = DisplayName;
            // The out result of the add is discarded.
            _state.ViewModels.TransformationsViewModel.AddTransformation(SelectedTransformation.TransformationId, montage, out _);
        }

        #endregion
    }
}
