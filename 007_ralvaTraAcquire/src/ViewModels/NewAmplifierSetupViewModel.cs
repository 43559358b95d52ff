/*
 * Holds a list of amplifier descriptions, the selected one and a name, and each setter raises a
 * change notification for its property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    internal class NewAmplifierSetupViewModel : ViewModelBase
    {
        private ObservableCollection<AmplifierDescription> _amplifiers;
        private AmplifierDescription _selectedAmplifier;

        private String _name;

        public ObservableCollection<AmplifierDescription> Amplifiers
        {
            get { return _amplifiers; }
            set
            {
                _amplifiers = value;
                _SendPropertyChanged("Amplifiers");
            }
        }

        public AmplifierDescription SelectedAmplifier
        {
            get { return _selectedAmplifier; }
            set
            {
                _selectedAmplifier = value;
                _SendPropertyChanged("SelectedAmplifier");
            }
        }

        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                _SendPropertyChanged("Name");
            }
        }

        public NewAmplifierSetupViewModel(IEnumerable<AmplifierDescription> amplifiers)
        {
            // The descriptions are copied into a new collection, so later changes to the source
            // sequence are not reflected. A null sequence throws ArgumentNullException, and
            // SelectedAmplifier and Name start out null.
            Amplifiers = new ObservableCollection<AmplifierDescription>(amplifiers);
        }
    }
}
