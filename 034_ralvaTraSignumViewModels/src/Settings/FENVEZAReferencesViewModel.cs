/*
 * Manages the reference labels of a montage group: adding and duplicating open a sub-view for
 * creating a reference, and deleting removes the selected label from References along with montage
 * traces that name it. The constructor builds two child view models, one for creating references
 * and one for adding combination items. Each receives this instance, and IsAddingReference shows
 * one child's view while hiding the other's. SelectedReference is the shared state: assigning it
 * refreshes the Items, LabelFlag and SelectedCombinationItem bindings and clears the combination
 * view's NewLabel. A combination item that was selected here is removed from the selected
 * reference's combination once its Weight becomes zero.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows;

using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.LittleHelper;

using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.ViewModels.Settings
{
    // Brukergrensesnitt til funsjonene som trengs for å generere referanser
    public class FENVEZAReferencesViewModel : SensorsViewModelBase
    {
        #region Properties

        /// <summary>
        /// Write-only switch: true shows the add-reference view and hides the add-combination view,
        /// and false does the opposite.
        /// </summary>
        public bool IsAddingReference 
        {
            set
            {
                AddFENVEZAReferenceViewModel.IsAddReferenceViewVisible = value;
                AddCombinationItemViewModel.IsAddCombinationViewVisible = !value;
            }
        }

        public AddFENVEZAReferenceViewModel AddFENVEZAReferenceViewModel { get; private set; }
        public AddCombinationItemViewModel AddCombinationItemViewModel { get; private set; }

        #endregion



        /// <summary>
        /// Both child view models must exist before SelectedReference is assigned, because its
        /// setter writes AddCombinationItemViewModel.NewLabel.
        /// </summary>
        public FENVEZAReferencesViewModel(SignumStateManager state, MontageGroupViewModel groupVm) : 
            base(state, groupVm) 
        {
            // Lage et view model for å kunne legge til nye referanser
            AddFENVEZAReferenceViewModel = new AddFENVEZAReferenceViewModel(state, groupVm, this);

            // Lage et view model for å legge til en CombinationItem
            AddCombinationItemViewModel = new AddCombinationItemViewModel(state, groupVm, this);
        }

        /// <summary>
        /// Passes the closing notice to both child view models before the base class handles it.
        /// </summary>
        public override void OnSettingsEditorClosing()
        {
            AddFENVEZAReferenceViewModel.OnSettingsEditorClosing();
            AddCombinationItemViewModel.OnSettingsEditorClosing();

            base.OnSettingsEditorClosing();
        }

        protected override void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            base._ConfigCacheStatusChanged(sender, e);

            // After a config change is applied, the old selection is dropped, which also clears
            // the combination view's NewLabel through the SelectedReference setter.
            if (e.Applied)
            {
                SelectedReference = null;
            }
        }


        protected override bool CanAddItem()
        {
            return (References != null);
        }

        protected override void ExecuteAddItem()
        {
            // Clearing the selection first empties the Items and LabelFlag bindings, so the
            // add-reference view starts without a selected reference.
            SelectedReference = null;

            // Sett default values til man har satt opp noe
            AddFENVEZAReferenceViewModel.SelectedGenerateType = ReferenceGenerationType.New;

            IsAddingReference = true;
        }

        protected override bool CanDeleteItem()
        {
            // Labels named Ref or Gnd can never be deleted; names are compared ordinally and case
            // is ignored.
            return SelectedReference != null &&
                   !SelectedReference.Name.EqualsOrdinalIgnoreCase("Ref") &&
                   !SelectedReference.Name.EqualsOrdinalIgnoreCase("Gnd");
        }

        protected override string _GetDeleteItemConfirmationMessage()
        {
            // Flattens all combination items of all traces in all montages, so the test below
            // checks every montage's combinations by LabelName.
            var traces = Montages.SelectMany(m => m.Traces).SelectMany(t => t.Combinations);

            if (traces.Count(c => c.LabelName.EqualsOrdinalIgnoreCase(SelectedReference.Name)) > 0)
            {
                var labelNames = new StringBuilder();

                // Appends each montage that uses the label once, one name per line; for example,
                // two matching montages give two lines in the warning.
                foreach (var montage in Montages.Where(m => m.Traces.SelectMany(t => t.Combinations).Count(c => c.LabelName.EqualsOrdinalIgnoreCase(SelectedReference.Name)) > 0))
                {
                    labelNames.AppendLine(montage.Name);
                }

                // The resource text stores line breaks as a backslash followed by n, and these are
                // turned into real newlines before the montage list is passed as format argument
                // 0.
                string warning = string.Format(_LoadString("DeleteCombinationLabelInUseWarningString").Replace("\\n", System.Environment.NewLine),
                                               labelNames.ToString());
                
                return string.Format("{0} {1}", warning, base._GetDeleteItemConfirmationMessage());
            }

            return base._GetDeleteItemConfirmationMessage();
        }

        protected override void ExecuteDeleteItem()
        {
            // If the deleted label is also the common reference, it is cleared there first so
            // CommonReference does not point at a removed label.
            if (CommonReference == SelectedReference)
            {
                CommonReference = null;
            }

            var tracesToRemove = new List<MontageTrace>();

            // Montages are chosen by combination LabelName, but within each chosen montage the
            // traces removed are those whose ReferenceName or ActiveName matches the label.
            foreach (var montage in Montages.Where(m => m.Traces.SelectMany(t => t.Combinations).Count(c => c.LabelName.EqualsOrdinalIgnoreCase(SelectedReference.Name)) > 0))
            {
                // Traces are collected first and removed afterwards because a collection cannot be
                // modified while it is being enumerated; the list is reused for each montage.
                tracesToRemove.Clear();

                foreach (var trace in montage.Traces.Where(t => t.ReferenceName.EqualsOrdinalIgnoreCase(SelectedReference.Name) ||
                                                                t.ActiveName.EqualsOrdinalIgnoreCase(SelectedReference.Name)))
                {
                    tracesToRemove.Add(trace);
                }

                foreach (var trace in tracesToRemove)
                {
                    montage.Traces.Remove(trace);
                }
            }

            // The label is kept in a local because the next step reassigns SelectedReference.
            Label labelToRemove = SelectedReference;
            int index = References.IndexOf(SelectedReference);

            // The selection moves to the previous entry, or to the next one when the first entry
            // is deleted; for example, with three entries, deleting index 0 or index 2 selects
            // index 1. With a single entry, the selection stays on the removed label.
            if (index > 0)
                SelectedReference = References[index - 1];
            else if (index < References.Count - 1)
                SelectedReference = References[index + 1];

            References.Remove(labelToRemove);
        }


        protected override bool CanDuplicateItem()
        {
            // Unlike deletion, only Ref is excluded here, so Gnd can be duplicated.
            return References != null &&
                   SelectedReference != null &&
                   !SelectedReference.Name.EqualsOrdinalIgnoreCase("Ref");
        }

        protected override void ExecuteDuplicateItem()
        {
            // SelectedReference stays set, unlike in ExecuteAddItem, and the proposed name is the
            // localized copy prefix followed by the source name.
            IsAddingReference = true;
            AddFENVEZAReferenceViewModel.SelectedGenerateType = ReferenceGenerationType.Duplicate;
            AddFENVEZAReferenceViewModel.NewLabelName = _LoadString("CopyOfString") + SelectedReference.Name;
        }


        #region Reference Properties

        /// <summary> /// The value to set for the Flag property of the label Returns 0 if no Label is selected (SelectedReference == null) /// </summary>
        public int LabelFlag
        {
            get { return SelectedReference != null ? (int)SelectedReference.LabelFlag : 0; }
            set
            {
                if (SelectedReference != null)
                {
                    // Raises notifications for both LabelFlag and SelectedReference; with no
                    // selection, the value is ignored.
                    SelectedReference.LabelFlag = (LabelFlags)value;
                    _SendPropertyChanged("LabelFlag");
                    _SendPropertyChanged("SelectedReference");
                }
            }
        }


        public ObservableCollection<LabelCombinationItem> Items
        {
            get
            {
                // Returns null rather than an empty list when nothing is selected or the label has
                // no combination, which the weight handler checks before removing.
                if (SelectedReference == null || SelectedReference.LabelCombination == null)
                    return null;
                return SelectedReference.LabelCombination.Items;
            }
        }

        private Label _selectedReference = null;
        public Label SelectedReference
        {
            get { return _selectedReference; }
            set
            {
                // There is no equality check, so every assignment, even of the same label, raises
                // all four notifications and resets NewLabel.
                _selectedReference = value;
                _SendPropertyChanged("SelectedReference");
                _SendPropertyChanged("Items");
                _SendPropertyChanged("SelectedCombinationItem");
                _SendPropertyChanged("LabelFlag");

                AddCombinationItemViewModel.NewLabel = null;
            }
        }

        private LabelCombinationItem _selectedCombinationItem;
        public LabelCombinationItem SelectedCombinationItem 
        {
            get { return _selectedCombinationItem; }
            set
            {
                // Hvis denne settes til null når man skifter mellom references 
                // blir det blocking kall siden combinations er sortert. 
                // Derfor sjekkes det mot null
                if (_selectedCombinationItem != value)
                {
                    _selectedCombinationItem = value;
                    if (_selectedCombinationItem != null)
                    {
                        // Unsubscribing first keeps the handler from being attached twice when an
                        // item is selected again.
                        _selectedCombinationItem.PropertyChanged -= _selectedCombinationItem_PropertyChanged;
                        _selectedCombinationItem.PropertyChanged += _selectedCombinationItem_PropertyChanged;
                    }
                }

                // Raised even when the value did not change.
                _SendPropertyChanged("SelectedCombinationItem");
            }
        }

        /// <summary>
        /// A weight set to zero removes the item from the selected reference's combination. The
        /// handler stays attached to items that were selected earlier, so it checks the sender,
        /// not SelectedCombinationItem.
        /// </summary>
        private void _selectedCombinationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as LabelCombinationItem;
            // Other properties and nonzero weights are ignored; for example, changing an item's
            // Weight from 1 to 0 removes it from Items.
            if (e.PropertyName.Equals("Weight") && item != null && item.Weight == 0 && Items != null)
            {
                // Remove item if weight is zero        
                Items.Remove(item);
            }
        }

        #endregion
    }

}
