using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// Edits the FENVEZA labels of the label system selected in the shared label system view model; the
    /// add and delete commands come from the base class.
    /// </summary>
    public class FENVEZALabelViewModel : SensorsViewModelBase
    {
        private FENVEZALabelSystemViewModel _fenvezaLabelSystemViewModel;

        protected override SeriesDescription _NewLabelDescription
        {
            get { return _SeriesDescriptionHelper.FENVEZASeriesDescription; }
        }

        public FENVEZALabelViewModel(SignumStateManager state, MontageGroupViewModel groupVm, FENVEZALabelSystemViewModel fenvezaLabelSystemViewModel)
            : base(state, groupVm)
        {
            _fenvezaLabelSystemViewModel = fenvezaLabelSystemViewModel;
            // Available labels depend on the selected label system, so a change of selection has
            // to refresh them.
            _fenvezaLabelSystemViewModel.PropertyChanged += _FENVEZALabelSystemViewModelPropertyChanged;

            _unavailableMessage = _LoadString("LabelNameAlreadyInUseForOtherOrReferenceElectrodeMessage");
        }

        private void _FENVEZALabelSystemViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedLabelSystem")
            {
                _NotifyAvailableLabelsChanged();
            }
        }

        public override IEnumerable<Label> AvailableLabels
        {
            get
            {
                // Return labels in the label system minus the ones currently in use
                if (_fenvezaLabelSystemViewModel == null|| _fenvezaLabelSystemViewModel.AllLabels == null || _fenvezaLabelSystemViewModel.SelectedLabelSystem == null)
                    return new Label[0];
                // Offers the FENVEZA labels that the selected label system does not already hold,
                // compared by name.
                return _fenvezaLabelSystemViewModel.FENVEZALabels
                    .Where(l => !_fenvezaLabelSystemViewModel.SelectedLabelSystem.AllLabels
                        .Select(s => s.Name)
                        .Contains(l.Name)
                    
                    ).ToList();
            }
        }

        public override IEnumerable<Label> ExistingLabels
        {
            get
            {
                if (_fenvezaLabelSystemViewModel == null || _fenvezaLabelSystemViewModel.SelectedLabelSystem == null || _fenvezaLabelSystemViewModel.SelectedLabelSystem.FENVEZALabels == null)
                    return new Label[0];
                return _fenvezaLabelSystemViewModel.SelectedLabelSystem.FENVEZALabels.ToList();
            }
        }

        /// <summary>
        /// Names used by non-FENVEZA labels or by references are off limits for a new FENVEZA label.
        /// </summary>
        public override IEnumerable<Label> UnAvailableLabels
        {
            get { return NonFENVEZALabels.Union(AllReferences).ToList(); }
        }

        protected override bool CanAddItem()
        {
            // Duplicate check ignores case, so "Fp1" is refused when "FP1" already exists or is
            // taken by a reference.
            return !string.IsNullOrWhiteSpace(NewLabelName) && _fenvezaLabelSystemViewModel != null && _fenvezaLabelSystemViewModel.SelectedLabelSystem != null && _fenvezaLabelSystemViewModel.SelectedLabelSystem.FENVEZALabels != null &&  ExistingLabels.Union(UnAvailableLabels).Count(l => l.Name.EqualsOrdinalIgnoreCase(NewLabelName)) == 0;
        }

        protected override void ExecuteAddItem()
        {
            // The new label is selected first, and only then is a fresh blank label created for
            // the next add.
            _fenvezaLabelSystemViewModel.SelectedLabelSystem.FENVEZALabels.Add(_newLabel);
            _fenvezaLabelSystemViewModel.SelectedLabel = _newLabel;
            _CreateNewLabel();
            _NotifyAvailableLabelsChanged();
        }

        protected override bool CanDeleteItem()
        {
            return _fenvezaLabelSystemViewModel.SelectedLabel != null;
        }

        protected override void ExecuteDeleteItem()
        {
            // Config objects using the label are looked up before removal, while the label still
            // belongs to the system.
            var configObjectsUsingLabel = State.ConfigCache.GetConfigObjectsUsingLabel(_fenvezaLabelSystemViewModel.SelectedLabel);
            // Keeps the removed label, because SelectedLabel may change once it leaves the
            // collection.
            var tmpLabel = _fenvezaLabelSystemViewModel.SelectedLabel;
            _fenvezaLabelSystemViewModel.SelectedLabelSystem.FENVEZALabels.Remove(_fenvezaLabelSystemViewModel.SelectedLabel);
            // If the label to remove from a label system only exist in the list of AvailableLabels the label has no other use.
            // In that case also delete it from the AvailableLabels list. 
            if (configObjectsUsingLabel.Length == 1 && configObjectsUsingLabel[0] is LabelSystem  && ((LabelSystem)configObjectsUsingLabel[0]).Name == _fenvezaLabelSystemViewModel.SelectedLabelSystem.Name)
            {
                // Only when this label system was the sole user is the label also dropped from the
                // editable labels.
                State.ConfigCache.LabelsEditable.Remove(tmpLabel);
                _NotifyAvailableLabelsChanged();
            }
        }
    }
}
