/*
 * Exposes a shared MontageGroupViewModel's label data to settings views. Most properties read or
 * write straight through to the group, so view models built on the same group see the same label
 * systems, references, montages and common reference. Every property change the group raises is
 * raised again here under the same name. Reading any of these properties requires a non-null
 * group.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;

using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public abstract class LabelViewModelBase : ItemActionsViewModelBase
    {
        protected MontageGroupViewModel _groupVm;
        /// <summary>
        /// Without a patient state manager, the base class receives null.
        /// </summary>
        public LabelViewModelBase(SignumStateManager state, MontageGroupViewModel groupVm) :
            this(state, null, groupVm) { }
        public LabelViewModelBase(SignumStateManager state, PatientStateManager patientState, MontageGroupViewModel groupVm) :
            base(state, patientState)
        {
            if (groupVm != null)
            {
                _groupVm = groupVm;
                // With a null group, nothing is subscribed and _groupVm stays null.
                _groupVm.PropertyChanged += _GroupVmPropertyChanged;
            }
        }
        private void _GroupVmPropertyChanged(object sender,
                                             System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The name is passed on unchanged, so bindings to same-named properties here refresh
            // when the group changes them.
            _SendPropertyChanged(e.PropertyName);
        }
        public ObservableCollection<LabelSystem> LabelSystems { get { return _groupVm.LabelSystems; } }
        public LabelSystem SelectedLabelSystem
        {
            get { return _groupVm.SelectedLabelSystem; }
            set { _groupVm.SelectedLabelSystem = value; }
        }

        public ObservableCollection<Label> HeadLabels { get { return _groupVm.HeadLabels; } }

        /// <summary>
        /// Stores the labels on the group and then raises a notification for MontageLabels.
        /// </summary>
        protected void _SetMontageLabels(IEnumerable<Label> labels)
        {
            _groupVm.MontageLabels = labels;
            _SendPropertyChanged("MontageLabels");
        }

        /// <summary>
        /// Each read copies the group's labels into a new collection, so changes made to the result
        /// do not reach the group.
        /// </summary>
        public ObservableCollection<Label> MontageLabels { get { return new ObservableCollection<Label>(_groupVm.MontageLabels); } }


        // Brukes til dropDown listene for montage (Ref og Ference)
        public ObservableCollection<Label> References { get { return _groupVm.References; } }

        public IEnumerable<Label> AllReferences => _groupVm.AllReferences;

        public CacheItemsCollection<Label> AllLabels
        {
            get { return _groupVm.AllLabels; }
        }

        public IEnumerable<Label> FENVEZALabels { get { return _groupVm.FENVEZALabels; } }

        /// <summary>
        /// Returns null, not an empty list, when no label system is selected; non-FENVEZA labels are
        /// appended with duplicates removed by Union.
        /// </summary>
        public IEnumerable<string> AllLabelNamesForSelectedSystem
        {
            get
            {
                if (SelectedLabelSystem == null)
                    return null;
                // The non-FENVEZA labels are merged into the selected system's labels before names
                // are taken, so a label in both lists gives one name.
                if (NonFENVEZALabels != null)
                    return SelectedLabelSystem.AllLabels.Union(NonFENVEZALabels).Select(l => l.Name);
                return SelectedLabelSystem.AllLabels.Select(l => l.Name);
            }
        }

        public ObservableCollection<Label> NonFENVEZALabels { get { return _groupVm.NonFENVEZALabels; } }

        public SolidColorBrush[] TraceColors { get { return SignumColors.TraceBrushes; } }

        public ObservableCollection<Montage> Montages { get { return _groupVm.Montages; } }

        public Label CommonReference
        {
            get { return _groupVm.CommonReference; }
            // Writes go to the group, so every view model sharing the group sees the new common
            // reference.
            set { _groupVm.CommonReference = value; }
        }
    }
}
