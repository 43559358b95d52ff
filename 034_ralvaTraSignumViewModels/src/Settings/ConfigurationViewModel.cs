/*
 * Edits two flags in the config cache's editable global parameters: whether the patient Id and the
 * FENVEZA data stay visible on the locked screen. It also owns the calibration and user
 * configuration view models. The flags are copied into ShowFENVEZALocked and ShowPatientInfoLocked
 * when the configuration loads or the cache reports changes as applied. Edits mark IsChanged,
 * ApplySettings writes them back, and Revert reloads them.
 */
using System;

namespace ralvaTra.Signum.ViewModels.Settings {
    public class ConfigurationViewModel : SettingsViewModelBase {

        private bool _canEditLockScreen;
        private bool _showFENVEZALocked;
        private bool _showPatientInfoLocked;

        #region Public Interface
        public CalibrationViewModel CalibrationViewModel { get; private set; }
        public UserConfigurationViewModel UserConfigurationViewModel { get; private set; }
        #endregion Public Interface

        #region Constructor
        /// <summary>
        /// The child view models are created here and disposed in Dispose.
        /// </summary>
        public ConfigurationViewModel( SignumStateManager state, 
                                        Patient.Data.IPatientData patientData,
                                        Patient.ViewModels.PatientStateManager patientStateProxy ) : base(state)
        {
            State.ConfigLoaded += _ConfigLoaded;

            CalibrationViewModel = new CalibrationViewModel( state );
            UserConfigurationViewModel = new UserConfigurationViewModel( state, patientData, patientStateProxy );
        }
        #endregion Constructor

        #region event handler
        /// <summary>
        /// Removing before adding keeps a single subscription to the cache even when the
        /// configuration loads more than once.
        /// </summary>
        private void _ConfigLoaded()
        {
            State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;

            _Populate();
        }

        /// <summary>
        /// Errors during repopulation are logged rather than passed back to the cache event.
        /// </summary>
        private void _ConfigCacheStatusChanged( object sender, Data.ConfigCacheEventArgs e )
        {
            try
            {
                if (e.Applied)
                {
                    _Populate();
                }
            }
            catch (Exception exception)
            {
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", exception);
            }
        }
        #endregion event handler

        public bool IsChanged { get; private set; }

        public bool CanEditLockScreen
        {
            get { return _canEditLockScreen; }
            set { _canEditLockScreen = value; _SendPropertyChanged("CanEditLockScreen"); }
        }

        #region Commands

        /// <summary>
        /// Sets or clears the Id and FENVEZA bits of the locked-mode visibility; other bits are left as
        /// they are.
        /// </summary>
        public void ApplySettings()
        {
            // Without changes nothing is written, and IsChanged is cleared either way.
            if (IsChanged)
            {
                if(ShowPatientInfoLocked)
                {
                    State.ConfigCache.GlobalParametersEditable.LockedModeVisibility |=
                        Data.Parameters.LockedModeVisibilityEnum.Id;
                }
                else if (State.ConfigCache.GlobalParametersEditable.LockedModeVisibility
                                                .HasFlag(Data.Parameters.LockedModeVisibilityEnum.Id))
                {
                    // The flag is subtracted only after HasFlag confirms its bits are set, so the
                    // subtraction clears just those bits. For example, Id together with FENVEZA
                    // minus Id leaves FENVEZA.
                    State.ConfigCache.GlobalParametersEditable.LockedModeVisibility -=
                        Data.Parameters.LockedModeVisibilityEnum.Id;
                }

                if (ShowFENVEZALocked)
                {
                    State.ConfigCache.GlobalParametersEditable.LockedModeVisibility |=
                        Data.Parameters.LockedModeVisibilityEnum.FENVEZA;
                }
                else if (State.ConfigCache.GlobalParametersEditable.LockedModeVisibility
                                                .HasFlag(Data.Parameters.LockedModeVisibilityEnum.FENVEZA))
                {
                    State.ConfigCache.GlobalParametersEditable.LockedModeVisibility -=
                        Data.Parameters.LockedModeVisibilityEnum.FENVEZA;
                }
            }

            IsChanged = false;
        }

        public void Revert()
        {
            IsChanged = false;
            _Populate();
        }
        #endregion Commands

        #region bindings

        public bool ShowFENVEZALocked
        {
            get { return _showFENVEZALocked; }
            set
            {
                // Setting the current value again does nothing, so repopulating with unchanged
                // values raises no notification and does not set IsChanged.
                if (_showFENVEZALocked != value)
                {
                    _showFENVEZALocked = value;
                    IsChanged = true;
                    _SendPropertyChanged("ShowFENVEZALocked");
                }
            }
        }

        public bool ShowPatientInfoLocked
        {
            get { return _showPatientInfoLocked; }
            set
            {
                if (_showPatientInfoLocked != value)
                {
                    _showPatientInfoLocked = value;
                    IsChanged = true;
                    _SendPropertyChanged("ShowPatientInfoLocked");
                }
            }
        }

        /// <summary>
        /// A missing state, cache or parameter set reads as false. The setters set IsChanged, so it
        /// is cleared last, which leaves freshly loaded values unmarked.
        /// </summary>
        private void _Populate()
        {
            ShowFENVEZALocked = State?.ConfigCache?.GlobalParametersEditable?.LockedModeVisibility
                                .HasFlag(Data.Parameters.LockedModeVisibilityEnum.FENVEZA) ?? false;

            ShowPatientInfoLocked = State?.ConfigCache?.GlobalParametersEditable?.LockedModeVisibility
                                .HasFlag(Data.Parameters.LockedModeVisibilityEnum.Id) ?? false;

            IsChanged = false;
        }

        #endregion bindings

        #region IDisposable Support
        /// <summary>
        /// The children are disposed before the state events are unhooked, and both properties are
        /// null afterwards.
        /// </summary>
        public override void Dispose()
        {
            CalibrationViewModel.Dispose();
            UserConfigurationViewModel.Dispose();
            
            CalibrationViewModel = null;
            UserConfigurationViewModel = null;

            if (State != null)
            {
                State.ConfigLoaded -= _ConfigLoaded;
            }

            if (State?.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            }

            base.Dispose(); 
        }
        #endregion IDisposable Support
    } //ConfigurationViewModel
}
