using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The configuration's amplifier setups with one selected, and the setup view model whose
    /// control shows the selected setup.
    /// </summary>
    public class AmplifierSetupEditViewModel : NotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AmplifierSetupEditViewModel));
        private readonly SignumStateManager _state;
        private AmplifierSetup _selectedAmplifierSetup;
        private IAmplifierSetupViewModel _selectedAmplifierSetupViewModel;

        public AmplifierSetupEditViewModel(SignumStateManager state)
        {
            _state = state;
            // The reader gets its configuration (a new cache) when an exam opens.
            state.ConfigLoaded += () => _SendPropertyChanged("AmplifierSetups");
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
                _selectedAmplifierSetupViewModel?.Dispose();
                // No recorder here (settings, exam info): the setup view model gets none.
                var setupViewModel = value == null ? null : CreateAmplifierSetupViewModel(value.AmplifierId, _state.ConfigCache, _state.PerspectiveSelector, null);
                if (setupViewModel != null)
                    setupViewModel.SelectedSetup = value;
                SelectedAmplifierSetupViewModel = setupViewModel;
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

        /// <summary>
        /// The amplifier's setup view model, made by type name from the amplifiers assembly with
        /// the config cache, perspective selector and recorder proxy (Acquire's RecorderProxy, or
        /// null without a recorder).
        /// </summary>
        public static IAmplifierSetupViewModel CreateAmplifierSetupViewModel(Guid amplifierId, ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, object recorderProxy)
        {
            Assembly asm = AssemblyLoader.GetAssemblyByName(AmplifierConstants.AmplifiersAssemblyName);
            string viewModelName = AmplifierConstants.GetAmplifierViewModelTypeFromAmplifierId(amplifierId);
            IAmplifierSetupViewModel newAmp = null;
            if (asm != null)
            {
                Type t = asm.GetType(viewModelName);
                if (t == null)
                {
                    _logger.Error("Amplifier view model (" + viewModelName + ") not found in assembly (" + asm.FullName +")");
                }
                // When the type is not found, the error is logged but CreateInstance is still
                // called with a null type.
                newAmp = Activator.CreateInstance(t, configCache, perspectiveSelector, recorderProxy) as IAmplifierSetupViewModel;
            }

            return newAmp;
        }
    }
}
