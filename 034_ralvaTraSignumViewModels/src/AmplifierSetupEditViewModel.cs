using System.Collections.Generic;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The configuration's amplifier setups with one selected, and the setup view model whose
    /// control shows the selected setup.
    /// </summary>
    public class AmplifierSetupEditViewModel : NotifyPropertyChanged
    {
        private readonly SignumStateManager _state;
        private AmplifierSetup _selectedAmplifierSetup;
        private IAmplifierSetupViewModel _selectedAmplifierSetupViewModel;

        public AmplifierSetupEditViewModel(SignumStateManager state)
        {
            _state = state;
        }

        public IEnumerable<AmplifierSetup> AmplifierSetups
        {
            get { return _state.ConfigCache.AmplifierSetups; }
        }

        public AmplifierSetup SelectedAmplifierSetup
        {
            get { return _selectedAmplifierSetup; }
            set
            {
                _selectedAmplifierSetup = value;
                if (_selectedAmplifierSetupViewModel != null)
                    _selectedAmplifierSetupViewModel.SelectedSetup = value;
                _SendPropertyChanged("SelectedAmplifierSetup");
            }
        }

        public IAmplifierSetupViewModel SelectedAmplifierSetupViewModel
        {
            get { return _selectedAmplifierSetupViewModel; }
            set
            {
                _selectedAmplifierSetupViewModel = value;
                _SendPropertyChanged("SelectedAmplifierSetupViewModel");
            }
        }
    }
}
