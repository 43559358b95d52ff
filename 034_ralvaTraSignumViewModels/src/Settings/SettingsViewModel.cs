/*
 * Drives the settings editor: it builds the montage, event, acquisition, perspective and
 * configuration sub-view-models and exposes save, apply, revert and close commands. The
 * can-execute checks require an initialized config cache, no event editor error and a pending
 * change in the cache, the user or local configuration, or ConfigurationViewModel. Each command
 * first pushes or reverts ConfigurationViewModel and then handles each store that has changes;
 * exceptions go to State.Error. Whether the open exam is local is looked up once per exam, and the
 * cached value is cleared when ExamOpened fires.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.UITools;
using ralvaTra.Signum.ViewModels.Settings.Montages;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class SettingsViewModel : SettingsViewModelBase, ISaveApplyDiscardViewModel
    {
        private bool _showSaveChangesDialog;
        private bool _isLoaded;

        /// <summary>
        /// A null value means the locality of the current exam has not been looked up yet, or the
        /// lookup failed.
        /// </summary>
        private bool? _isLocal;

        private bool _isMySettingsTabSelected;

        public Command SaveToCacheCommand { get; private set; }

        public Command ApplyToCacheCommand { get; private set; }

        public Command RevertFromCacheCommand { get; private set; }

        public Command CloseEditorCommand { get; private set; }

        /// <summary>
        /// Works as a one-way trigger: reading always gives false, setting true switches to NoView,
        /// and setting false does nothing.
        /// </summary>
        public bool CloseSettingsView
        {
            get { return false; }
            set
            {
                if (value)
                {
                    State.CurrentView = SignumView.NoView;
                }
            }
        }

        public bool ShowSaveChangesDialog
        {
            get { return _showSaveChangesDialog; }
            set
            {
                _showSaveChangesDialog = value;
                _SendPropertyChanged("ShowSaveChangesDialog");
            }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                // The notification is skipped when the value is unchanged.
                if (value == _isLoaded)
                    return;

                _isLoaded = value;
                _SendPropertyChanged("IsLoaded");
            }
        }

        /// <summary>
        /// Describes the Event Editor
        /// </summary>
        public EventEditorViewModel EventEditorViewModel { get; protected set; }

        public PerspectivesEditorViewModel PerspectivesEditorViewModel { get; protected set; }

        /// <summary>
        /// Describes the configuration
        /// </summary>
        public ConfigurationViewModel ConfigurationViewModel { get; private set; }

        /// <summary>
        /// Describes the montage editor
        /// </summary>
        public MontageGroupViewModel MontageGroupViewModel { get; private set; }

        /// <summary>
        /// Describes the acquisition group parameter editor
        /// </summary>
        public AcquisitionGroupViewModel AcquisitionGroupViewModel { get; private set; }

        public SettingsViewModel(
            SignumStateManager state,
            IPatientData patientData,
            PatientStateManager patientStateProxy) : base(state, patientData, patientStateProxy)
        {
            // Each command pairs a can-execute test with an action; closing is always allowed.
            SaveToCacheCommand = new Command(_CanSave, _ExecuteSaveToCache);
            ApplyToCacheCommand = new Command(CanApply, _ExecuteApplyToCache);
            RevertFromCacheCommand = new Command(_CanRevert, _ExecuteRevertToCache);
            CloseEditorCommand = new Command(() => { return true; }, _ExecuteCloseEditor);

            State.ExamOpened += _ExamOpened;
            State.ConfigLoaded += _ConfigLoaded;

            MontageGroupViewModel = new MontageGroupViewModel(state, patientStateProxy);
            EventEditorViewModel = new EventEditorViewModel(state);
            AcquisitionGroupViewModel = new AcquisitionGroupViewModel(state);
            PerspectivesEditorViewModel = new PerspectivesEditorViewModel(state, patientStateProxy);
            // IsLoaded stays false until ConfigLoaded fires.
            IsLoaded = false;
            // This is a virtual call from the constructor, so an override runs before any derived
            // constructor body.
            _CreateConfigurationViewModel(state, patientData, patientStateProxy);

        }
        
        private void _ConfigLoaded()
        {
            IsLoaded = true;
        }

        public override void Dispose()
        {
            // Events are unhooked before the children are disposed, so no handler reaches a
            // disposed child.
            State.ConfigLoaded -= _ConfigLoaded;
            State.ExamOpened -= _ExamOpened;
            ConfigurationViewModel?.Dispose();
            MontageGroupViewModel.Dispose();
            EventEditorViewModel.Dispose();
            AcquisitionGroupViewModel.Dispose();
            PerspectivesEditorViewModel.Dispose();
            IsLoaded = false;
            EventEditorViewModel = null;
            PerspectivesEditorViewModel = null;
            ConfigurationViewModel = null;
            MontageGroupViewModel = null;
            ConfigurationViewModel = null;
            base.Dispose();
        }

        public void RefreshUI()
        {
            EventEditorViewModel.RefreshUI();
        }

        public bool IsAcquirePro { get; set; }
        /// <summary>
        /// Traced cases: with IsAcquirePro the result is true, and with no open exam it is also
        /// true. With an exam open it is true only if the lookup said local. If the lookup threw,
        /// _isLocal stays null, the result is false, and the lookup is tried again on the next
        /// read.
        /// </summary>
        public bool IsEditingLocalSettings
        {
            get
            {
                if (IsAcquirePro)
                {
                    return true;
                }

                if (!IsAcquirePro && State.CurrentExam != null && !_isLocal.HasValue)
                {
                    try
                    {
                        _isLocal = _PatientData.IsLocal(State.CurrentExam.ExamId);
                    }
                    catch (Exception e)
                    {
                        _Logger.Error(e);
                    }
                }
                var isLocal = _isLocal.HasValue && _isLocal.Value;
                return State.CurrentExam == null || isLocal;
            }
        }

        public bool IsEditingLocalSettingsOverlay
        {
            get { return IsEditingLocalSettings; }
        }

        public bool IsEditingRemoteSettingsOverlay
        {
            get { return !IsEditingLocalSettings; }
        }

        /// <summary>
        /// instantiate ConfigurationViewModel. Override to create your own ConfigurationViewModel 
        /// </summary>
        protected virtual void _CreateConfigurationViewModel(
            SignumStateManager state,
            IPatientData patientData,
            PatientStateManager patientStateProxy)
        {
            ConfigurationViewModel = new ConfigurationViewModel(state, patientData, patientStateProxy);
        }

        private bool _CanSave()
        {
            try
            {
                // Any event editor error blocks saving before the permission test.
                if (!string.IsNullOrEmpty(EventEditorViewModel?.Error))
                {
                    return false;
                }

                // On the My Settings tab the config database permission is not needed.
                if (IsMySettingsTabSelected)
                {
                    return true;
                }

                return _CanSaveConfig();
            }
            catch (Exception e)
            {
                // Any failure while evaluating disables saving instead of propagating.
                _Logger.Error(e.ToString());
                return false;
            }
        }

        private bool _CanSaveConfig()
        {
            // With no one logged in, saving is refused. A logged-in user with no matching role
            // (Acquire's patient data serves no role list) is allowed to save; otherwise the store
            // must allow it and the role needs the All flag.
            var user = _PatientState?.LoginViewModel?.LoggedInUser;
            var role = _PatientState?.Roles?.FirstOrDefault(x => x.RoleId == user?.RoleId);
            if (role == null)
            {
                return user != null;
            }

            // A null State counts as not allowed; HasFlag requires every bit of All to be set in
            // AccessToConfigDB.
            return (State?.CanSaveConfigDB ?? false) &&
                   role.AccessToConfigDB.HasFlag(Role.EditConfigDBPermission.All);
        }

        public bool CanApply()
        {
            // The cache must exist and be initialized before _HasPendingChanges reads IsChanged.
            if (State?.ConfigCache == null)
            {
                return false;
            }

            if (!State.ConfigCache.IsInitialized)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(EventEditorViewModel?.Error))
            {
                return false;
            }

            return _HasPendingChanges();
        }

        /// <summary>
        /// Same gate as CanApply but without the event editor check, so revert stays available
        /// while the event editor shows an error.
        /// </summary>
        private bool _CanRevert()
        {
            if (State?.ConfigCache == null)
            {
                return false;
            }

            if (!State.ConfigCache.IsInitialized)
            {
                return false;
            }

            return _HasPendingChanges();
        }

        private bool _HasPendingChanges()
        {
            // True when any of the four sources holds unsaved edits.
            return State.ConfigCache.IsChanged ||
                   UserConfiguration.CurrentConfiguration.PendingChanges ||
                   LocalConfiguration.CurrentConfiguration.PendingChanges ||
                   ConfigurationViewModel.IsChanged;
        }

        private void _ExamOpened()
        {
            // Clears the cached locality so IsEditingLocalSettings looks it up again for the new
            // exam.
            _isLocal = null;
        }

        private void _ExecuteSaveToCache()
        {
            // Nothing is saved when the state refuses apply or save; the method returns silently.
            if (!State.CanApplySaveConfig())
            {
                return;
            }

            try
            {
                using (new WaitCursor(false))
                {
                    // Applying the editor first carries its pending edits into the stores before
                    // they are written.
                    ConfigurationViewModel.ApplySettings();

                    // The shared config cache is written only with permission, while local and
                    // user settings are always saved.
                    if (_CanSaveConfig())
                    {
                        State.ConfigCache.Save(_PatientState?.LoginViewModel?.LoggedInUser?.UserId);
                    }

                    LocalConfiguration.CurrentConfiguration.Save();
                    ConfigurationViewModel.UserConfigurationViewModel.Save();
                    
                }
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        private void _ExecuteApplyToCache()
        {
            if (!State.CanApplySaveConfig())
            {
                return;
            }

            try
            {
                using (new WaitCursor(false))
                {
                    ConfigurationViewModel.ApplySettings();

                    // Each store is applied only if it has changes, in this order: cache, local,
                    // user.
                    if (State.ConfigCache.IsChanged)
                    {
                        State.ConfigCache.Apply(_PatientState?.LoginViewModel?.LoggedInUser?.UserId);
                    }

                    if (LocalConfiguration.CurrentConfiguration.PendingChanges)
                    {
                        LocalConfiguration.CurrentConfiguration.Apply();
                    }

                    if (UserConfiguration.CurrentConfiguration.PendingChanges)
                    {
                        UserConfiguration.CurrentConfiguration.Apply();
                    }
                }
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        /// <summary>
        /// Unlike save and apply, revert has no CanApplySaveConfig gate; the editor is reverted
        /// first, then the cache, user and local stores.
        /// </summary>
        private void _ExecuteRevertToCache()
        {
            try
            {
                using (new WaitCursor(false))
                {
                    ConfigurationViewModel.Revert();

                    if (State.ConfigCache.IsChanged)
                    {
                        State.ConfigCache.Revert();
                    }

                    if (UserConfiguration.CurrentConfiguration.PendingChanges)
                    {
                        UserConfiguration.CurrentConfiguration.Revert();
                    }

                    if (LocalConfiguration.CurrentConfiguration.PendingChanges)
                    {
                        LocalConfiguration.CurrentConfiguration.Revert();
                    }
                }
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        protected virtual void _ExecuteCloseEditor()
        {
            try
            {
                // Children are told about the closing before the pending-change test.
                OnSettingsEditorClosing();

                // The same test as CanApply, so a change held only in ConfigurationViewModel
                // also prompts before closing.
                if (_HasPendingChanges())
                {
                    // With unsaved edits, the dialog is shown instead of closing.
                    ShowSaveChangesDialog = true;
                }
                else
                {
                    CloseSettingsView = true;
                }
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }


        public override void OnSettingsEditorClosing()
        {
            try
            {
                // Each child is notified before the base, and one failure stops the rest, with the
                // error reported through State.Error.
                MontageGroupViewModel.OnSettingsEditorClosing();
                EventEditorViewModel.OnSettingsEditorClosing();
                PerspectivesEditorViewModel.OnSettingsEditorClosing();
                ConfigurationViewModel.OnSettingsEditorClosing();

                base.OnSettingsEditorClosing();
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        public bool IsMySettingsTabSelected
        {
            get { return _isMySettingsTabSelected; }
            // Every set recomputes CanEditLockScreen from the config permission and raises
            // "UserConfigurationEdited" rather than this property's name.
            set
            {
                _isMySettingsTabSelected = value;
                ConfigurationViewModel.CanEditLockScreen = _CanSaveConfig();
                _SendPropertyChanged("UserConfigurationEdited");
            }
        }

        /// <summary>
        /// Follows CanApply, so it is also false when the cache is uninitialized or the event
        /// editor has an error.
        /// </summary>
        bool ISaveApplyDiscardViewModel.IsChanged => CanApply();

        bool ISaveApplyDiscardViewModel.IsCatchupInProgress => State.CatchupInProgress;
        bool ISaveApplyDiscardViewModel.IsAcquireSystem => State.IsRecorder;
        bool ISaveApplyDiscardViewModel.ShouldBeRecordingToAmp => State.ShouldBeRecordingToAmp;
        bool ISaveApplyDiscardViewModel.IsAmplifierConnected => State.IsAmplifierConnected;
        ICommand ISaveApplyDiscardViewModel.SaveCommand => SaveToCacheCommand;
        ICommand ISaveApplyDiscardViewModel.ApplyCommand => ApplyToCacheCommand;
        ICommand ISaveApplyDiscardViewModel.DiscardCommand => RevertFromCacheCommand;
    }
}
