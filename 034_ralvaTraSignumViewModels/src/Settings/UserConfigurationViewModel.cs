/*
 * Backs the user settings screen. Most properties pass through to
 * UserConfiguration.CurrentConfiguration, the notch filter values go through the
 * SignumStateManager and its config cache, and a list of PerspectiveForExamTypeViewModel entries
 * pairs each exam type with a default perspective. Change events from the configuration, the state
 * manager, the config cache and the patient state are re-raised as this view model's property
 * changes. The exam type list is rebuilt when a config loads and when exam types are refreshed.
 * Save writes the associations and the current configuration into the logged-in user's settings
 * and persists them, and Dispose detaches every subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// The class which holds the actual user settings and handles
    /// read and write to the settings persistent storage (database)
    /// </summary>
    public class UserConfigurationViewModel : SignumViewModelBase
    {
        #region private members

        /// <summary>
        /// Backing field; it holds !IsPreview as of the last rebuild of the exam type list.
        /// </summary>
        private bool _isDefaultPerspectiveSelectionVisible;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor for the user configuration view model
        /// </summary>
        public UserConfigurationViewModel(SignumStateManager state, IPatientData patdata, PatientStateManager patientState)
            : base(state, patdata, patientState)
        {
            // The config cache status handler is attached later, in _ConfigLoaded, each time a
            // config is loaded.
            State.ConfigLoaded += _ConfigLoaded;
            State.PropertyChanged += CurrentNotchFrequency_PropertyChanged;
            // Every property change of the configuration object is re-raised under the same name,
            // and the pass-through setters below rely on this for their notifications.
            UserConfiguration.CurrentConfiguration.PropertyChanged += _CurrentConfigurationPropertyChanged;

            MyPatientSettingsViewModel = new MySettingsViewModel(patdata, patientState);
            DisplayConfiguration = new DisplayConfigurationViewModel();
            PerspectiveExamTypeAssociations = new ObservableCollection<PerspectiveForExamTypeViewModel>();
            UserConfiguration.UserSettingsLoaded += _UserConfigurationUserSettingsLoaded;
            _PatientState.StaticDataRefreshed += _PatientStateOnStaticDataRefreshed;
        }


        #endregion

        #region Event Handler

        private void _PatientStateOnStaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
        {
            // RefreshHint is a set of flags; only refreshes that include ExamTypes rebuild the
            // list, and the rebuild runs through _DispatcherInvoke.
            if ((e.RefreshHint & RefreshHint.ExamTypes) == RefreshHint.ExamTypes)
            {
                _DispatcherInvoke(() => { _UpdatePerspectiveForExamTypes(); });
            }
        }

        /// <summary>
        /// Maps the state manager's SelectedNotchFilterFrequency to this view model's
        /// CurrentNotchFilterFrequency; other state properties are ignored.
        /// </summary>
        private void CurrentNotchFrequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedNotchFilterFrequency")
                _SendPropertyChanged("CurrentNotchFilterFrequency");
        }

        private void _UserConfigurationUserSettingsLoaded()
        {
            // These values are read from the user settings that were just loaded, so their
            // bindings must re-read them.
            _SendPropertyChanged("SelectedPaperspeedUnit");
            _SendPropertyChanged("SelectedSensitivityUnit");
            _SendPropertyChanged("SelectedDefaultPagingSpeed");
            _SendPropertyChanged("SelectedTimelinePosition");
        }

        private void _ConfigLoaded()
        {
            // Detaching before attaching means repeated config loads leave one subscription, not
            // one per load.
            State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
            _UpdatePerspectiveForExamTypes();
        }

        private void _UpdatePerspectiveForExamTypes()
        {
            try
            {
                // In preview mode the list is neither cleared nor rebuilt, so it keeps its earlier
                // entries while it is hidden.
                IsDefaultPerspectiveSelectionVisible = !IsPreview;

                if (IsDefaultPerspectiveSelectionVisible)
                {
                    // Rebuilt from scratch, with one association per exam type, so choices not yet
                    // saved are dropped.
                    PerspectiveExamTypeAssociations.Clear();
                    foreach (var examType in _PatientState.ExamTypes)
                    {
                        PerspectiveExamTypeAssociations.Add(new PerspectiveForExamTypeViewModel(_PatientState, State,
                            examType));
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only applied cache changes refresh the associations and the two cache-backed
                // properties.
                if (e.Applied)
                {
                    foreach (var p in PerspectiveExamTypeAssociations)
                    {
                        p.Update();
                    }
                    _SendPropertyChanged("SelectedDefaultPerspectiveId");
                    _SendPropertyChanged("DefaultNotchFilterFrequency");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
            }
        }

        /// <summary>
        /// Propagates all changes of the configuration data container to our viewmodel.
        /// </summary>
        private void _CurrentConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _SendPropertyChanged(e.PropertyName);
        }

        #endregion

        #region proeprties

        public bool IsDefaultPerspectiveSelectionVisible
        {
            get
            {
                return _isDefaultPerspectiveSelectionVisible;
            }
            set
            {
                _isDefaultPerspectiveSelectionVisible = value;
                _SendPropertyChanged("IsDefaultPerspectiveSelectionVisible");
            }
        }

        private ObservableCollection<PerspectiveForExamTypeViewModel> _perspectiveExamTypeAssociations;
        public ObservableCollection<PerspectiveForExamTypeViewModel> PerspectiveExamTypeAssociations
        {
            get
            {
                return _perspectiveExamTypeAssociations;
            }
            set
            {
                _perspectiveExamTypeAssociations = value;
                _SendPropertyChanged("PerspectiveExamTypeAssociations");
            }
        }

        public SensitivityUnit SelectedSensitivityUnit
        {
            get
            {
                return UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
            }
        }

        public PaperspeedUnit SelectedPaperspeedUnit
        {
            get
            {
                return UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;
            }
        }

        public double DefaultNotchFilterFrequency
        {
            get
            {
                // Returns the numeric value of the editable global parameters' notch enum, or 60
                // when there are no editable global parameters.
                if (State.ConfigCache.GlobalParametersEditable != null)
                    return (uint)State.ConfigCache.GlobalParametersEditable.NotchFrequency;
                else
                    return 60;
            }
            set
            {
                // The double is cast to ushort before the enum, which truncates: 50.0 gives 50 and
                // 59.9 gives 59.
                State.ConfigCache.GlobalParametersEditable.NotchFrequency = (ralvaTra.Patient.Extensions.NotchFrequency)(ushort)value;
                _SendPropertyChanged("DefaultNotchFilterFrequency");
            }
        }

        public double CurrentNotchFilterFrequency
        {
            get
            {
                // Numeric value of the state manager's notch enum; the setter truncates through
                // ushort the same way as DefaultNotchFilterFrequency.
                return (uint)State.SelectedNotchFilterFrequency;
            }
            set
            {
                State.SelectedNotchFilterFrequency = (ralvaTra.Patient.Extensions.NotchFrequency)(ushort)value;
                _SendPropertyChanged("CurrentNotchFilterFrequency");
            }
        }

        public bool IsAcquire
        {
            get { return _PatientState.IsAcquire; }
        }

        public MySettingsViewModel MyPatientSettingsViewModel { get; set; }

        public DisplayConfigurationViewModel DisplayConfiguration { get; private set; }

        public double SelectedDefaultPagingSpeed
        {
            get
            {
                return UserConfiguration.CurrentConfiguration.SelectedDefaultPagingSpeed;
            }
            set
            {
                // No PropertyChanged is raised here; the notification arrives through
                // _CurrentConfigurationPropertyChanged if the configuration raises it.
                UserConfiguration.CurrentConfiguration.SelectedDefaultPagingSpeed = value;
            }
        }

        public TimelinePositions SelectedTimelinePosition
        {
            get
            {
                return UserConfiguration.CurrentConfiguration.SelectedTimelinePosition;
            }
            set
            {
                UserConfiguration.CurrentConfiguration.SelectedTimelinePosition = value;
            }
        }

        public void Save()
        {
            // Needs a logged-in user. Association rows are edited first, then the configuration is
            // copied into the same UserSetting, static data is refreshed with the UserLogin hint,
            // and the configuration is saved. Only the patient settings save at the end has its
            // exceptions logged and swallowed.
            var userSettings = _PatientState.LoginViewModel.LoggedInUser.UserSetting;

            foreach (var perspectiveForExamTypeViewModel in PerspectiveExamTypeAssociations)
            {
                // SingleOrDefault throws if the user setting holds more than one row for an exam
                // type.
                var userSettingExamType = userSettings.UserSetting2ExamType.SingleOrDefault(x => x.ExamTypeId == perspectiveForExamTypeViewModel.ExamType.ExamTypeId);
                // There are three cases: with no perspective, an existing row is removed; with a
                // perspective, the row is updated or created; with no perspective and no row,
                // nothing changes.
                if (perspectiveForExamTypeViewModel.Perspective == null && userSettingExamType != null)
                {
                    //remove from table
                    userSettings.UserSetting2ExamType.Remove(userSettingExamType);
                    continue;
                }

                if (perspectiveForExamTypeViewModel.Perspective != null)
                {
                    if (userSettingExamType == null)
                    {
                        userSettingExamType = new UserSetting2ExamType
                        {
                            UserSettingId = userSettings.UserSettingId,
                            ExamTypeId = perspectiveForExamTypeViewModel.ExamType.ExamTypeId
                        };
                        userSettings.UserSetting2ExamType.Add(userSettingExamType);
                    }
                    userSettingExamType.PerspectiveId = perspectiveForExamTypeViewModel.Perspective.PerspectiveId;
                }

            }

            UserConfiguration.CurrentConfiguration.CopyTo(_PatientState.LoginViewModel.LoggedInUser.UserSetting);
            _PatientState.RefreshStaticData(RefreshHint.UserLogin);
            UserConfiguration.CurrentConfiguration.Save();
            try
            {
                MyPatientSettingsViewModel.ExecuteSave();
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }


        public bool ShowTimelineAtBottomOption
        {
            get
            {
                // Constant, so the bottom timeline option is offered in every state.
                return true;
            }
        }

        #endregion

        public override void Dispose()
        {
            // The null checks let Dispose run on a partly initialised instance. Detaching the
            // config cache handler when _ConfigLoaded never ran has no effect, by C# event
            // semantics.
            if (_PatientState != null)
                _PatientState.StaticDataRefreshed -= _PatientStateOnStaticDataRefreshed;
            if (State?.ConfigCache != null)
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            if (State != null)
            {
                State.ConfigLoaded -= _ConfigLoaded;
                State.PropertyChanged -= CurrentNotchFrequency_PropertyChanged;
            }
            if (UserConfiguration.CurrentConfiguration != null)
                UserConfiguration.CurrentConfiguration.PropertyChanged -= _CurrentConfigurationPropertyChanged;
            UserConfiguration.UserSettingsLoaded -= _UserConfigurationUserSettingsLoaded;
            base.Dispose();
        }
    }
}
