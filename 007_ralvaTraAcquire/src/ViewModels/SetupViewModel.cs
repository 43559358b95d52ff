/*
 * Backs the acquisition setup screen. It keeps a filtered, name-sorted view of acquire
 * perspectives, tracks which one the user has picked, and pushes that choice to the recorder
 * through PerspectiveSelector.ApplyPerspective. Load picks a starting perspective from the exam
 * type, a last-used id kept in a local file, or fallbacks, and sends the display, label, event
 * type and notch data the recorder lacks. When a recording or power-loss recovery is in progress,
 * Load instead rebuilds the perspective from the server's amplifier setup and montage. Apply, Save
 * and Discard share one interlocked flag, so only one of them runs at a time. Recorder property
 * changes, config cache status changes, patient data refreshes and exam selections each re-filter
 * the list or reselect a perspective.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper.Wcf;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Settings;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Exam = ralvaTra.Patient.Data.Exam;
using Tools = Toolbox.Utils.Tools;


namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Relies on the inherited RecorderProxy, State, MainViewModel and PerspectiveSelector
    /// throughout, and hears about recorder state through the _OnRecorderProxyPropertyChanged
    /// override below.
    /// </summary>
    public class SetupViewModel : RecorderViewModelBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(SetupViewModel));

        /// <summary>
        /// Per-user local file holding the id of the last chosen perspective in hyphenated "d"
        /// format. The SelectedPerspective setter and PatientState_StaticDataRefreshed write it,
        /// and _GetLastUsedPerspective reads it.
        /// </summary>
        private static readonly string LastUsedPath =
            Path.Combine(CommonPaths.LocalAppData, "lastusedperspectivesetup");

        /// <summary>
        /// Name of the cross-process lock taken around each write of LastUsedPath, so two processes
        /// do not write the file at once.
        /// </summary>
        private static readonly string _lockKey = "LastUsedPerspective";

        // The below interlocked integer variable is used as a boolean variable - zero : false , nonzero : true.
        // This is required for lock which gets activated when connected amplifier is changed from list of amplifier in 
        // the dropdown list 
        int _isApplyingOrSavingConfig;
        /// <summary>
        /// Set once display info has gone to the recorder, either from SetInitialDisplaySize or
        /// from Load, so Load does not send it a second time.
        /// </summary>
        private bool _hasSetInitialDisplaySize = false;
        /// <summary>
        /// Backing field for SelectedPerspective; written only through the property setter or
        /// _SetSelectedPerspective.
        /// </summary>
        private Perspective _selectedPerspective = null;
        /// <summary>
        /// Exam id last handled by _SelectPatientViewModelPropertyChangedAsync. Load seeds it with
        /// the running exam's id, so selecting that exam again does not switch perspective.
        /// </summary>
        private Guid _lastexamId = Guid.Empty;

        /// <summary>
        /// Built on the dispatcher in the constructor, sorted by Name, with
        /// _PerspectivesViewSource_Filter deciding which items show and
        /// _PerspectivesViewSource_CurrentChanged reacting to the current item.
        /// </summary>
        public ConfigCollectionViewSource PerspectivesViewSource { get; private set; }

        public ObservableCollection<LabelSystem> LabelSystems
        {
            // Passes straight through to the main config. _GetLastUsedPerspective uses it to
            // attach a label system to the perspective it picks.
            get { return MainViewModel.Config.LabelSystems; }
        }


        /// <summary>
        /// Maps the view's current ConfigItem back to the Perspective with the same id in the
        /// config cache. It assigns that perspective through the SelectedPerspective setter, which
        /// runs the recording checks, applies it and stores it as last used. An id missing from the
        /// cache sets the selection to null, which applies nothing and writes no file.
        /// </summary>
        private void _PerspectivesViewSource_CurrentChanged(object sender, EventArgs e)
        {
            var item = PerspectivesViewSource.GetCurrentItem();
            if (item != null)
            {
                var perspective = State.ConfigCache.Perspectives.FirstOrDefault(p => p.PerspectiveId == item.Id);
                SelectedPerspective = perspective;
            }
        }

        /// <summary>
        /// An item shows only if it is an Acquire-type ConfigItem and the logged-in user, if any,
        /// is allowed to use it. Once recording has started with a known amplifier setup, it must
        /// also fit that setup. Any exception hides the item instead of breaking the view refresh.
        /// </summary>
        private void _PerspectivesViewSource_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                var item = e.Item as ConfigItem;
                if (item == null)
                {
                    // A non-ConfigItem is only logged here; the next line still rejects it.
                    _logger.Debug("e.Item is null - this should not happen");
                }

                e.Accepted = item != null && item.TypeId == PerspectiveTypes.Acquire;
                if (e.Accepted)
                {
                    var perspective = State.ConfigCache.Perspectives.FirstOrDefault(p => p.PerspectiveId == item.Id);

                    // With nobody logged in, the user check is skipped and the item stays
                    // accepted.
                    if (MainViewModel?.LoginViewModel?.LoggedInUser != null)
                    {
                        e.Accepted = perspective.IsUserAllowed(MainViewModel.LoginViewModel.LoggedInUser);
                    }

                    // The checks below only ever clear Accepted, so an item the user check
                    // rejected stays hidden. Before recording starts, every acquire perspective
                    // the user may use is listed.
                    if (RecorderProxy.HasStartedRecording && RecorderProxy.AmplifierSetup != null)
                    {
                        Guid selectedAmpId = RecorderProxy.AmplifierSetup.AmplifierId;
                        Guid selectedSetupId = RecorderProxy.AmplifierSetup.AmplifierSetupId;

                        // An ExternalScale recording needs the very same amplifier setup id.
                        // Example: the recorder runs setup A in ExternalScale mode, so a
                        // perspective using setup B on the same amplifier is hidden.
                        if (RecorderProxy.AmplifierSetup.RecordingMode.HasFlag(RecordingModes.ExternalScale))
                        {
                            if (perspective?.AmplifierSetupId != selectedSetupId)
                            {
                                e.Accepted = false;
                            }
                        }
                        else
                        {
                            // Otherwise the perspective must use the running amplifier and must
                            // not be an ExternalScale setup itself. A perspective with no
                            // amplifier setup compares null with the running id and is hidden.
                            if (perspective?.AmplifierSetup?.AmplifierId != selectedAmpId)
                            {
                                e.Accepted = false;
                            }

                            // Comparing with true treats a perspective with no setup as not
                            // ExternalScale, so that null case does not hide it here.
                            if (perspective?.AmplifierSetup?.RecordingMode.HasFlag(RecordingModes.ExternalScale) == true)
                            {
                                e.Accepted = false;
                            }
                        }

                        _logger.Debug($@"_PerspectivesViewSource_Filter - Perspective: {perspective?.Name} - Filter Accepted: {e.Accepted}");
                    }
                }
            }
            catch (Exception exception)
            {
                e.Accepted = false;
                _logger.Error("Exception occurred while filtering items for PerspectiveViewSource", exception);
            }
        }


        /// <summary>
        /// Sends the geometry from _GetDisplayInfo to the recorder inside a NotifyServer scope
        /// whose argument is true only for a local proxy, then marks it as sent. On failure the
        /// error is only logged and the flag stays false, so Load sends the info again.
        /// </summary>
        public void SetInitialDisplaySize()
        {
            try
            {
                using (RecorderProxy.NotifyServer(!RecorderProxy.IsRemoteProxy))
                {
                    RecorderProxy.SetInfo(_GetDisplayInfo());
                }
                _hasSetInitialDisplaySize = true;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Dispatches on the changed property name. A recording start or stop re-filters the list,
        /// because the filter depends on HasStartedRecording, and refreshes the configure button.
        /// Amplifier connection changes requery commands and the head box warning. Stratus network,
        /// connection and version updates go to StratusAmplifierConfigHelper. A user change
        /// re-filters for the new user's permissions.
        /// </summary>
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base._OnRecorderProxyPropertyChanged(sender, e);

            if (e.PropertyName == nameof(RecorderProxy.HasStartedRecording))
            {
                // View work goes through _DispatcherInvoke. The null guards cover shutdown, when
                // State or its cache may already be gone.
                _DispatcherInvoke(() =>
                {
                    try
                    {
                        if (State == null || State.ConfigCache == null ||
                            State.ConfigCache.Perspectives == null)
                        {
                            _logger.Debug(
                                "State or ConfigCache or Perspectives is null - this should not happen (except when exiting)");
                            return;
                        }

                        _logger.Debug("PerspectivesViewSource update triggered on IsProperlyRecording status changed");
                        // callRefresh re-runs _PerspectivesViewSource_Filter on each item, so the
                        // list matches the new recording state.
                        PerspectivesViewSource.UpdateFrom(State.ConfigCache.Perspectives, callRefresh: true);

                        this._SendPropertyChanged(nameof(IsConfigureButtonVisible));
                    }
                    catch (Exception exception)
                    {
                        _Logger.Error(exception);
                    }
                });
            }
            else if (e.PropertyName == nameof(RecorderProxy.AmplifierConnected))
            {
                // Asks commands to re-evaluate, since _CanShowAmplifierInfoCommand reads
                // AmplifierConnected.
                Application.Current.InvalidateRequerySuggested();
                _SendPropertyChanged(nameof(DisplayHeadBoxWarning));
            }
            else if (e.PropertyName == nameof(RecorderProxy.StratusAmpNetworkStatusInfoForReconnect))
            {
                _ProcessStratusAmpNetworkStatusInfoForReconnect();
            }
            else if (e.PropertyName == nameof(RecorderProxy.AmplifierConnectionUpdate))
            {
                _ProcessAmplifierConnectionUpdate();
            }
            else if (e.PropertyName == nameof(RecorderProxy.AmplifierVersionUpdate))
            {
                _ProcessAmplifierVersionUpdate();
            }
            else if (e.PropertyName == nameof(RecorderProxy.CurrentUser))
            {
                _DispatcherInvoke(() =>
                {
                    try
                    {
                        if (State == null || State.ConfigCache == null ||
                            State.ConfigCache.Perspectives == null)
                        {
                            _logger.Debug(
                                "State or ConfigCache or Perspectives is null - this should not happen (except when exiting)");
                            return;
                        }

                        PerspectivesViewSource.UpdateFrom(State.ConfigCache.Perspectives, callRefresh: true);
                    }
                    catch (Exception exception)
                    {
                        _Logger.Error(exception);
                    }
                });
            }
        }

        /// <summary>
        /// Each of the three Stratus handlers returns early when State or its cache is null.
        /// Otherwise it passes the matching recorder property plus the current AmplifierConnection
        /// to a new StratusAmplifierConfigHelper, which is disposed right after the call.
        /// </summary>
        private void _ProcessStratusAmpNetworkStatusInfoForReconnect()
        {
            if (State == null || State.ConfigCache == null)
            {
                _logger.Debug("State or ConfigCache null - this should not happen (except when exiting)");
                return;
            }

            using (var helper = new StratusAmplifierConfigHelper(MainViewModel.PatientState, State))
            {
                helper.ProcessStratusAmpNetworkStatusInfoForReconnect(
                    RecorderProxy.StratusAmpNetworkStatusInfoForReconnect, RecorderProxy.StratusAmpVersionInfoForReconnect, RecorderProxy.AmplifierConnection);
            }
        }

        private void _ProcessAmplifierConnectionUpdate()
        {
            if (State == null || State.ConfigCache == null)
            {
                _logger.Debug("State or ConfigCache null - this should not happen (except when exiting)");
                return;
            }

            // Same guard and helper pattern as the reconnect handler, fed with the connection
            // update.
            using (var helper = new StratusAmplifierConfigHelper(MainViewModel.PatientState, State))
            {
                helper.ProcessAmplifierConnectionUpdate(RecorderProxy.AmplifierConnectionUpdate, RecorderProxy.AmplifierConnection);
            }
        }

        private void _ProcessAmplifierVersionUpdate()
        {
            if (State == null || State.ConfigCache == null)
            {
                _logger.Debug("State or ConfigCache null - this should not happen (except when exiting)");
                return;
            }

            // Same guard and helper pattern, fed with the version update.
            using (var helper = new StratusAmplifierConfigHelper(MainViewModel.PatientState, State))
            {
                helper.ProcessAmplifierVersionUpdate(RecorderProxy.AmplifierVersionUpdate, RecorderProxy.AmplifierConnection);
            }
        }


        #region bindable properties

        /// <summary>
        /// The setter first guards against incompatible switches during a recording. It then stores
        /// the value, applies it to the recorder if its id differs from the active one, and writes
        /// its id to LastUsedPath under the cross-process lock. A null value is stored and raised
        /// but neither applied nor written.
        /// </summary>
        public Perspective SelectedPerspective
        {
            get { return this._selectedPerspective; }
            set
            {
                // The checks run only mid-recording and only when both the old and the new
                // perspective exist. Before recording, or when clearing the selection, any
                // perspective may be set.
                if (RecorderProxy.HasStartedRecording && this._selectedPerspective != null && value != null)
                {
                    // Always prevent user from changing perspective from one implying a different AmplifierSampleSize.
                    if (_selectedPerspective.AmplifierSetup.DataSampleSize !=
                             value.AmplifierSetup.DataSampleSize)
                    {
                        // A different data sample size is refused. The user is told, the field
                        // keeps the old perspective, and the posted callback raises null and then
                        // the old value, so a bound selector that already moved snaps back. The
                        // return skips applying and the file write.
                        _GetService<IMessageBoxService>().ShowInfoMessage("Info",
                            _LoadString("DifferentAmpSampleSize"));
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                var tempperspective = _selectedPerspective;
                                _selectedPerspective = null;
                                _SendPropertyChanged(nameof(SelectedPerspective));
                                _selectedPerspective = tempperspective;
                                _SendPropertyChanged(nameof(SelectedPerspective));
                            }));
                        return;
                    }

                    // A different amplifier only warns; the switch still goes ahead below.
                    if (_selectedPerspective.AmplifierSetup.AmplifierId !=
                        value.AmplifierSetup.AmplifierId)
                    {
                        _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("WarningString"),
                            _LoadString("DifferentAmp"));
                    }
                }

                // The value is stored first because _ApplySelectedPerspectiveIfDifferent reads it
                // back through the getter.
                _SetSelectedPerspective(value);
                _ApplySelectedPerspectiveIfDifferent();
                if (value != null)
                {
                    using (new CrossProcessLock(_lockKey))
                    {
                        File.WriteAllText(LastUsedPath, value.PerspectiveId.ToString("d"));
                    }
                }
            }
        }

        /// <summary>
        /// Stores and raises the selection with no recording checks, no apply and no file write.
        /// Discard uses it to step back to the active perspective.
        /// </summary>
        private void _SetSelectedPerspective(Perspective value)
        {
            _selectedPerspective = value;
            _SendPropertyChanged(nameof(SelectedPerspective));
        }


        public AmplifierSelectViewModel AmplifierSelectViewModel { get; private set; }
        public CommonAmplifierSettingsViewModel CommonAmplifierSettingsViewModel { get; private set; }
        public ConnectedAmplifierInfoViewModel ConnectedAmplifierInfoViewModel { get; private set; }

        /// <summary>
        /// True only for a Stratus amplifier setup while recording. It is raised again whenever
        /// HasStartedRecording changes.
        /// </summary>
        public bool IsConfigureButtonVisible
        {
            get
            {
                return RecorderProxy.AmplifierSetup != null &&
                       AmplifierConstants.IsStratusAmplifier(RecorderProxy.AmplifierSetup?.AmplifierId) &&
                       RecorderProxy.HasStartedRecording;
            }
        }
        /// <summary>
        /// True when the recorder's amplifier setup is a TELLERA amplifier. It is raised again
        /// whenever AmplifierConnected changes.
        /// </summary>
        public bool DisplayHeadBoxWarning
        {
            get { return RecorderProxy.AmplifierSetup != null && AmplifierConstants.IsTELLERAAmplifier(RecorderProxy.AmplifierSetup?.AmplifierId); }
        }
        #endregion

        #region bindable commands

        public Command ApplyCommand { get; set; }

        public Command SaveCommand { get; set; }

        public Command DiscardCommand { get; set; }

        public Command ShowPerspectiveSyncDialogCommand { get; private set; }

        public Command ShowAmplifierInfoCommand { get; private set; }

        public Command ConfigureAmplifierCommand
        {
            get
            {
                // A new Command is built on every read, and its can-execute always returns true.
                return new Command(_CanConfigureAmplifier, _ExecuteConfigureAmplifier);
            }
        }

        private bool _CanConfigureAmplifier() { return true;}

        /// <summary>
        /// Shows the Stratus configuration dialog with a fresh view model. The finally disposes
        /// that view model whether building or showing the dialog succeeded or threw. Errors are
        /// only logged.
        /// </summary>
        private void _ExecuteConfigureAmplifier()
        {
            StratusAmplifierConfigViewModel viewmodel = null;

            try
            {
                viewmodel = new StratusAmplifierConfigViewModel(MainViewModel.PatientState, MainViewModel.State);

                _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.StratusAmplifierConfigView", "ralvaTra.Acquire.Controls", viewmodel);
            }
            catch (Exception exception)
            {
                _logger.Error("_ExecuteConfigureAmplifier failed. Error: ", exception);
            }
            finally 
            {
                viewmodel?.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Wires the five stored commands, subscribes to patient data refreshes and config cache
        /// status changes, and builds the perspectives view on the dispatcher. The exam-selection
        /// subscription is made in Load, not here.
        /// </summary>
        public SetupViewModel(MainViewModel main, ralvaTra.Acquire.ViewModels.Logics.RecorderProxy recorder)
            : base(main, recorder)
        {
            ApplyCommand = new Command(_CanApply, _ExecuteApply);
            SaveCommand = new Command(_CanSave, _ExecuteSave);
            DiscardCommand = new Command(_CanDiscard, _ExecuteDiscard);
            ShowPerspectiveSyncDialogCommand = new Command(_CanShowPerspectiveSyncDialog, _ExecuteShowPerspectiveSyncDialog);
            ShowAmplifierInfoCommand = new Command(_CanShowAmplifierInfoCommand, _ExecuteShowAmplifierInfoCommand);

            main.PatientState.StaticDataRefreshed += PatientState_StaticDataRefreshed;

            this._DispatcherInvoke(() =>
            {
                this.PerspectivesViewSource = new ConfigCollectionViewSource("Name", _PerspectivesViewSource_Filter,
                    _PerspectivesViewSource_CurrentChanged, typeof(Perspective), State.ConfigCache);
            });

            AmplifierSelectViewModel = new AmplifierSelectViewModel(main, recorder);
            CommonAmplifierSettingsViewModel = new CommonAmplifierSettingsViewModel(main, recorder);
            ConnectedAmplifierInfoViewModel = new ConnectedAmplifierInfoViewModel(true);

            // This subscription drives _OnConfigCacheStatusChanged, and Dispose removes it.
            main.Config.ConfigCacheStatusChanged += _OnConfigCacheStatusChanged;
        }

        /// <summary>
        /// Removes the config cache and exam-selection handlers and disposes the two amplifier
        /// child view models. Removing the exam-selection handler when Load never added it does
        /// nothing, as removing an unregistered delegate is a no-op.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            MainViewModel.Config.ConfigCacheStatusChanged -= _OnConfigCacheStatusChanged;
            MainViewModel.OperatorViewModel.SelectPatientViewModel.PropertyChanged -=
                _SelectPatientViewModelPropertyChangedAsync;

            AmplifierSelectViewModel.Dispose();
            CommonAmplifierSettingsViewModel.Dispose();
        }

        /// <summary>
        /// Runs only for refreshes flagged for the login view model, and is skipped only for a
        /// remote proxy in power-loss recovery. It looks up the preferred perspective again. If
        /// that differs from a non-null current selection and the logged-in user may use it, it
        /// moves the view to it and stores its id.
        /// </summary>
        private void PatientState_StaticDataRefreshed(object sender,
            PatientStateManager.StateManagerRefreshEventArgs e)
        {
            if (e.RefreshHint.HasFlag(RefreshHint.LoginViewModel))
            {
                if (!RecorderProxy.IsRemoteProxy || !RecorderProxy.ShouldBePowerLossRecovery)
                {
                    var perspective = _GetLastUsedPerspective();

                    if (perspective != null && SelectedPerspective != null &&
                        perspective.PerspectiveId != SelectedPerspective.PerspectiveId)
                    {
                        if (MainViewModel?.LoginViewModel?.LoggedInUser != null &&
                            perspective.IsUserAllowed(MainViewModel.LoginViewModel.LoggedInUser))
                        {
                            _DispatcherInvoke(() =>
                            {
                                PerspectivesViewSource.MoveCurrentTo(perspective.PerspectiveId);
                            });

                            using (new CrossProcessLock(_lockKey))
                            {
                                File.WriteAllText(LastUsedPath, perspective.PerspectiveId.ToString("d"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when the recorder reports connected-amplifier info and the amplifier is
        /// connected.
        /// </summary>
        private bool _CanShowAmplifierInfoCommand()
        {
            if (RecorderProxy?.SoftwareVersionInfo?.ConnectedAmplifierInfo == null)
            {
                return false;
            }

            if (!RecorderProxy.AmplifierConnected)
            {
                return false;
            }

            return true;
        }

        private void _ExecuteShowAmplifierInfoCommand()
        {
            // Reuses the one ConnectedAmplifierInfoViewModel built in the constructor, refreshing
            // its data before each show.
            ConnectedAmplifierInfoViewModel.ConnectedAmpInfo = RecorderProxy?.SoftwareVersionInfo?.ConnectedAmplifierInfo;

            _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.ConnectedAmplifierInfoView", "ralvaTra.Acquire.Controls",
                ConnectedAmplifierInfoViewModel);
        }

        #region actions for binding Perspective service
        private bool _CanShowPerspectiveSyncDialog()
        {
            // The sync dialog needs a connection to a main server as well as the local one.
            return MainViewModel.PatientState.IsDualConnection;
        }

        /// <summary>
        /// Refused under remote control or without a dual connection. Unsaved config is offered for
        /// saving first, and No aborts. It then fetches the full remote config behind a wait cursor
        /// and shows the sync dialog. Any exception lands in MainViewModel.Error. The remote cache
        /// and the reader returned by GetRemoteConfigAll are closed in finally, whether or not the
        /// dialog opened.
        /// </summary>
        private void _ExecuteShowPerspectiveSyncDialog()
        {
            IConfigCacheProxy remoteCache = null;
            IReader reader = null;
            try
            {
                if (MainViewModel.IsRemoteControl)
                {
                    throw new NotSupportedException("Syncing perspectives is currently not supported for remote control");
                }

                if (!MainViewModel.PatientState.IsDualConnection)
                {
                    throw new InvalidOperationException("Syncing perspectives is only possible when connected to a main server");
                }

                if (MainViewModel.Config.IsChanged)
                {
                    var result = _GetService<IMessageBoxService>().ShowYesNoQuestion("Save config?",
                        "Would you like to save your settings before continuing on to synchronize your perspectives? Click YES to SAVE or no to abort.");
                    if (result == Toolbox.Utils.Interfaces.MessageBoxResult.No)
                        return;

                    MainViewModel.Config.Save(false);
                }

                using (new WaitCursor("Get Remote config"))
                {
                    remoteCache = RemoteConfigHelper.GetRemoteConfigAll(MainViewModel.PatientState, MainViewModel.State, out reader);
                }

                // The recording state is read once, here, and passed to the dialog as a fixed
                // value.
                var isProperlyRecording = RecorderProxy.IsProperlyRecording;

                var viewModel = new SyncPerspectivesViewModel(MainViewModel.Config, remoteCache, MainViewModel.PatientState.ServerVersion,
                    isProperlyRecording, MainViewModel.LoginViewModel?.LoggedInUser);

                _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.SyncPerspectivesView", "ralvaTra.Acquire.Controls", viewModel);
            }
            catch (Exception e)
            {
                MainViewModel.Error = e;
            }
            finally
            {
                remoteCache?.Dispose();
                WcfHelper.CloseCommunicationObject(reader as ICommunicationObject);
            }
        }

        #endregion

        #region actions for binding Config

        /// <summary>
        /// Enabled when a perspective is selected, no apply, save or discard is running, and the
        /// amplifier view model has a setup. While recording, that setup must keep the active
        /// amplifier. Past those checks, the selection must differ from the active perspective or
        /// the config must hold unsaved changes. Example: same perspective with no edits gives
        /// false. Exceptions also give false.
        /// </summary>
        bool _CanApply()
        {
            try
            {
                if (SelectedPerspective == null || _isApplyingOrSavingConfig == 1)
                {
                    return false;
                }

                AmplifierSetup localSetup = AmplifierSelectViewModel.SelectedSetup;
                if (localSetup == null)
                {
                    return false;
                }

                if (RecorderProxy.HasStartedRecording && localSetup.AmplifierId != PerspectiveSelector.Perspective.AmplifierSetup.AmplifierId)
                {
                    return false;
                }

                return SelectedPerspective.PerspectiveId != PerspectiveSelector.Perspective.PerspectiveId || MainViewModel.Config.IsChanged;
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                return false;
            }
        }

        void _ExecuteApply()
        {
            // State must allow apply and save. CompareExchange then claims the flag by moving it
            // from 0 to 1, and returns if another operation already holds it. The finally resets
            // it to 0 even after an error, which goes to MainViewModel.Error.
            if (!this.State.CanApplySaveConfig())
                return;

            if (1 == Interlocked.CompareExchange(ref this._isApplyingOrSavingConfig, 1, 0))
                return;

            try
            {
                using (new WaitCursor("Apply config", true))
                {
                    // Unchanged config skips the apply, but the selected perspective is still
                    // pushed if it differs from the active one.
                    if (MainViewModel.Config.IsChanged)
                        MainViewModel.Config.Apply(MainViewModel?.PatientState?.LoginViewModel?.LoggedInUser?.UserId);
                }

                _ApplySelectedPerspectiveIfDifferent();
            }
            catch (Exception e)
            {
                MainViewModel.Error = e;
            }
            finally
            {
                Interlocked.Exchange(ref this._isApplyingOrSavingConfig, 0);
            }
        }

        bool _CanSave()
        {
            try
            {
                // The role is matched by the user's RoleId in PatientState.Roles, and any
                // exception blocks saving.
                var user = MainViewModel?.PatientState?.LoginViewModel?.LoggedInUser;
                var role = MainViewModel?.PatientState?.Roles?.FirstOrDefault(x => x.RoleId == user?.RoleId);
                // A logged-in user with no matching role may save; with no one logged in, or a role
                // found without the SaveConfig flag, saving is blocked.
                if (role == null)
                    return user != null;

                return role.AccessToConfigDB.HasFlag(Role.EditConfigDBPermission.SaveConfig);
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.ToString());
                return false;
            }
        }
        /// <summary>
        /// Uses the same flag protocol as apply. It is gated by _CanSave, always saves the config
        /// whether or not it changed, and also saves the recorder's global parameters.
        /// </summary>
        void _ExecuteSave()
        {
            if (!this.State.CanApplySaveConfig())
                return;

            if (1 == Interlocked.CompareExchange(ref this._isApplyingOrSavingConfig, 1, 0))
                return;

            try
            {
                using (new WaitCursor("Save config", true))
                {
                    MainViewModel.Config.Save(MainViewModel?.PatientState?.LoginViewModel?.LoggedInUser?.UserId);
                    RecorderProxy.SaveGlobalParameters();
                }

                _ApplySelectedPerspectiveIfDifferent();
            }
            catch (Exception e)
            {
                MainViewModel.Error = e;
            }
            finally
            {
                Interlocked.Exchange(ref this._isApplyingOrSavingConfig, 0);
            }
        }

        /// <summary>
        /// Discard is enabled under exactly the same conditions as Apply.
        /// </summary>
        bool _CanDiscard()
        {
            return this._CanApply();
        }
        /// <summary>
        /// Checks only the shared flag, not CanApplySaveConfig. It steps the selection back to the
        /// active perspective through _SetSelectedPerspective, so nothing is applied and no file is
        /// written, then reverts unsaved config. Single throws if the active id is missing from
        /// Config.Perspectives, and that error goes to MainViewModel.Error.
        /// </summary>
        void _ExecuteDiscard()
        {
            if (1 == Interlocked.CompareExchange(ref _isApplyingOrSavingConfig, 1, 0))
                return;

            try
            {
                using (new WaitCursor("Discard config", true))
                {
                    var mostRecentlySelectedPerspective = this.SelectedPerspective;
                    if (mostRecentlySelectedPerspective != null &&
                        mostRecentlySelectedPerspective.PerspectiveId != PerspectiveSelector.Perspective.PerspectiveId)
                    {
                        _SetSelectedPerspective(
                            MainViewModel.Config.Perspectives.Single(
                                p => p.PerspectiveId == PerspectiveSelector.Perspective.PerspectiveId));
                    }

                    if (MainViewModel.Config.IsChanged)
                    {
                        MainViewModel.Config.Revert();
                    }
                }
            }
            catch (Exception e)
            {
                MainViewModel.Error = e;
            }
            finally
            {
                Interlocked.Exchange(ref this._isApplyingOrSavingConfig, 0);
            }
        }

        /// <summary>
        /// Pushes the selection only when one exists and either no perspective is active or their
        /// ids differ, so re-selecting the active perspective does no work.
        /// </summary>
        private void _ApplySelectedPerspectiveIfDifferent()
        {
            //apply the currently selected Perspective
            var selectedPerspective = this.SelectedPerspective;
            if (selectedPerspective != null)
            {
                if (PerspectiveSelector.Perspective == null || selectedPerspective.PerspectiveId != PerspectiveSelector.Perspective.PerspectiveId)
                {
                    using (new WaitCursor("_ApplySelectedPerspectiveIfDifferent"))
                    {
                        PerspectiveSelector.ApplyPerspective(selectedPerspective);
                    }
                }
            }
        }

        /// <summary>
        ///     Event Handler when config cache status changed (Applied or Saved)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="configCacheEventArgs"></param>
        private void _OnConfigCacheStatusChanged(object sender, ConfigCacheEventArgs configCacheEventArgs)
        {
            // Every status change requeries commands, since _CanApply reads Config.IsChanged.
            try
            {
                Application.Current.InvalidateRequerySuggested();

                if (!configCacheEventArgs.Applied) //No need to ApplyLocalizedCache if only saved to ConfigCache
                    return;

                // For an apply, the view is refreshed from the cache before the selection is
                // checked against deletions.
                _DispatcherInvoke(() =>
                {
                    PerspectivesViewSource.UpdateFrom(State.ConfigCache.Perspectives, callRefresh: true);
                });

                // notify the UI because Perspectives does not have a setter
                Guid selectedId = SelectedPerspective == null ? Guid.Empty : SelectedPerspective.PerspectiveId;
                _SendPropertyChanged("Perspectives");

                if (selectedId != Guid.Empty)
                {
                    // Only the perspective entries among the deleted items are checked against the
                    // selected id.
                    var deleted = configCacheEventArgs.Deleted.Where(d => d.InfoType == InfoTypes.PerspectiveInfo);
                    bool selectedIdWasDeleted = false;
                    foreach (var del in deleted)
                    {
                        var perspective = (Perspective)del;
                        if (perspective.PerspectiveId == selectedId)
                        {
                            selectedIdWasDeleted = true;
                        }
                    }

                    if (selectedIdWasDeleted)
                    {
                        // A deleted selection makes the view jump to its first item.
                        _DispatcherInvoke(() =>
                        {
                            PerspectivesViewSource.View.MoveCurrentToFirst();
                        });
                    }
                    else
                    // if FirstSeen=true the Slow Drawing Callback was not applied because Recorder was not fully initialized but ClientConfig was applied and "first seen" notification appeared only now
                    // So we need to manually trigger an update here by applying it locally
                    if (MainViewModel.Config.Perspectives.Count(p => p.PerspectiveId == selectedId) == 1)
                    {
                        // When exactly one config perspective has the selected id, it is
                        // reassigned through the setter. The setter re-applies it only if its id
                        // differs from the active one, and rewrites the last-used file.
                        SelectedPerspective = MainViewModel.Config.Perspectives.Single(p => p.PerspectiveId == selectedId);
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error("_OnConfigCacheStatusChanged event handler error.", e);
            }
        }

        /// <summary>
        ///     Gets the perspective to use for the current exam
        /// </summary>
        private Perspective _GetLastUsedPerspective()
        {
            // Choice order: first the exam type's default acquisition perspective, then its
            // AcquisitionPerspectiveId. That path needs a known exam type and is skipped for a
            // local proxy in power-loss recovery. After that come the id in LastUsedPath, the
            // first Acquire perspective, the first with an amplifier setup, and finally the first
            // perspective at all. The result is null only when the config has no perspectives.
            var perspectives = MainViewModel.Config.Perspectives;

            Guid? examtypeid = MainViewModel.PatientState.GetCurrentComputerBed()?.DefaultExamTypeId;

            // A remote proxy takes the recorder exam's type instead of the bed default, and this
            // can be null.
            if (RecorderProxy.IsRemoteProxy)
            {
                examtypeid = RecorderProxy?.Exam?.ExamTypeId;
            }

            if (examtypeid != null)
            {
                if (RecorderProxy.IsRemoteProxy ||
                    !RecorderProxy.ShouldBePowerLossRecovery /*When recover from power loss, we need to delete the lastusedperspectivefile if it exists. This method will return null if not powerloss otherwise it will return the lastused perspective.*/)
                {
                    // An exam type missing from the cached list is fetched from the data source.
                    var examtype = MainViewModel.PatientState.ExamTypes.SingleOrDefault(x => x.ExamTypeId == examtypeid);
                    if (examtype == null)
                    {
                        examtype = MainViewModel.DataSource.GetExamTypes()
                        .SingleOrDefault(x => x.ExamTypeId == examtypeid);
                    }

                    // A missing exam type, or one with no default perspective, matches nothing, so
                    // the next lookup is tried.
                    Perspective tmpPerspective =
                    perspectives.SingleOrDefault(
                        x => x.PerspectiveId == examtype?.DefaultAquisitionPerspective?.PerspectiveId);
                    if (tmpPerspective == null)
                    {
                        tmpPerspective = perspectives.SingleOrDefault(x => x.PerspectiveId == examtype?.AcquisitionPerspectiveId);
                    }

                    if (tmpPerspective != null)
                    {
                        // Only the exam-type path attaches a LabelSystem, matched by UniqueId
                        // against the id's string form. It sets this on the shared config object.
                        tmpPerspective.LabelSystem =
                            LabelSystems.FirstOrDefault(l => l.UniqueId == tmpPerspective.LabelSystemId.ToString());

                        return tmpPerspective;
                    }
                }
            }

            var lastUsedPerspectiveId = Guid.Empty;
            if (File.Exists(LastUsedPath))
            {
                // A missing file, or text that does not parse, leaves the id at Guid.Empty.
                Guid.TryParse(File.ReadAllText(LastUsedPath), out lastUsedPerspectiveId);
            }

            var perspective = perspectives.SingleOrDefault(p => p.PerspectiveId == lastUsedPerspectiveId)
                              ?? perspectives
                                  .FirstOrDefault(p => p.PerspectiveTypeId == PerspectiveTypes.Acquire) ??
                              perspectives.FirstOrDefault(x => x.AmplifierSetupId != null) ??
                              perspectives.FirstOrDefault();
            return perspective;
        }

        #endregion config bindings

        /// <summary>
        /// Picks the starting perspective and throws a localized error when there is none. It sends
        /// the recorder whatever display, label, event type and notch info it lacks. It then either
        /// restores a running or recovering exam from server state or applies the chosen
        /// perspective normally. Finally it syncs SelectedPerspective with what PerspectiveSelector
        /// actually holds.
        /// </summary>
        public void Load()
        {
            _logger.Debug("SetupViewModel Load Started");

            var perspective = _GetLastUsedPerspective();
            if (perspective == null)
            {
                throw new Exception(_LoadString("UserNoPerspective"));
            }

            _logger.Debug("NotifyServer1");
            using (RecorderProxy.NotifyServer(!RecorderProxy.IsRemoteProxy))
            {
                // Skipped when SetInitialDisplaySize already succeeded.
                if (!this._hasSetInitialDisplaySize)
                {
                    RecorderProxy.SetInfo(_GetDisplayInfo());
                    this._hasSetInitialDisplaySize = true;
                }

                // Labels, event types and notch frequency each come from config only when the
                // recorder has none.
                if (RecorderProxy.Labels == null)
                    RecorderProxy.SetInfo(new LabelCollection(MainViewModel.Config.Labels));

                if (RecorderProxy.EventTypes == null)
                    RecorderProxy.SetInfo(new EventTypes(MainViewModel.Config.EventTypes));

                if (RecorderProxy.NotchFrequency == null)
                    RecorderProxy.SetInfo(new NotchFrequencyInfo(MainViewModel.Config.GlobalParametersEditable.NotchFrequency));
            }

            _logger.Debug("NotifyServer2");
            // The recording and recovery branch takes the amplifier setup and montage from the
            // server instead of the stored perspective.
            if (RecorderProxy.ShouldBeRecording || RecorderProxy.ShouldBePowerLossRecovery)
            {
                //load MontageViewModel with montage from server
                _lastexamId = RecorderProxy.Exam.ExamId;

                // Unlike the other scopes in this class, this one passes false to NotifyServer
                // whether the proxy is local or remote.
                using (RecorderProxy.NotifyServer(false))
                {
                    // Subscribes for later exam selections. _lastexamId was just set, so the
                    // running exam is ignored.
                    MainViewModel.OperatorViewModel.SelectPatientViewModel.PropertyChanged +=
                        _SelectPatientViewModelPropertyChangedAsync;

                    AmplifierSetup setupFromServer = RecorderProxy.AmplifierSetup;
                    MainViewModel.Config.Update(setupFromServer, false);

                    // The recorder's own labels and event types are sent back to it.
                    RecorderProxy.SetInfo(RecorderProxy.Labels);
                    RecorderProxy.SetInfo(RecorderProxy.EventTypes);

                    //the Amplifier is not necessarily still connected, only set if not null from server
                    if (State.ConfigCache.AmplifierSetupsEditable.FirstOrDefault(
                            s => s.AmplifierSetupId == setupFromServer.AmplifierSetupId) != null)
                    {
                        // The cached editable setup is attached only if the cache still has the
                        // server's setup id; otherwise the perspective keeps its own setup.
                        perspective.AmplifierSetup = State.ConfigCache.AmplifierSetupsEditable.Single(
                            s => s.AmplifierSetupId == setupFromServer.AmplifierSetupId);
                    }

                    //setup the montage from the current state on the server
                    perspective.AcquireMontage = RecorderProxy.Montage;
                    // The montage object is assigned as is, while its AllChannelControl goes
                    // through Tools.Clone.
                    perspective.AcquireAllChannelControl = Tools.Clone(RecorderProxy.Montage.AllChannelControl);

                    if (MainViewModel.RecorderProxy.IsRemoteProxy)
                    {
                        // For a remote proxy, a clone keeping the same id, name and user groups is
                        // populated against config and replaces the config entry.
                        var clone = Tools.Clone(perspective);
                        clone.PerspectiveId = perspective.PerspectiveId;
                        clone.Name = perspective.Name;
                        clone.Populate(MainViewModel.Config);
                        clone.UserGroups = perspective.UserGroups;
                        MainViewModel.Config.Update(clone, false);
                    }

                    PerspectivesViewSource.MoveCurrentTo(perspective.PerspectiveId);

                    PerspectiveSelector.ApplyPerspective(perspective);
                }

                _logger.Debug("MainViewModel.OpenState");
                // With no exam open, one is built from the recorder's exam. If its type cannot be
                // resolved, a new ExamType carrying only the chosen perspective as its default is
                // attached.
                if (State.CurrentExam == null)
                {
                    var exam = new Exam(RecorderProxy.Exam);
                    MainViewModel.PatientState.PopulateExamTypeToExam(exam);

                    if (exam.ExamType == null)
                    {
                        exam.ExamType = new ExamType()
                        {
                            DefaultPerspectiveId = perspective.PerspectiveId
                        };
                    }

                    MainViewModel.OpenState(exam);
                }
            }
            else
            {
                _logger.Debug("PerspectiveSelector.ApplyPerspective");
                // The normal branch subscribes to exam selections too, with _lastexamId still
                // unset.
                MainViewModel.OperatorViewModel.SelectPatientViewModel.PropertyChanged +=
                    _SelectPatientViewModelPropertyChangedAsync;

                //if server is local, we need to select pattern even the ReImpedanceState is already configured. This is quite tricky as well, since the slow callback is already fired but the select pattern has already being configured. 
                if (!RecorderProxy.IsRemoteProxy)
                {
                    // SingleOrDefault leaves the setup null if the cache lacks that id. The global
                    // notch frequency then overrides the perspective's own.
                    perspective.AmplifierSetup = State.ConfigCache.AmplifierSetupsEditable.SingleOrDefault(
                        s => s.AmplifierSetupId == perspective.AmplifierSetupId);

                    perspective.AllChannelControl.NotchFrequencyEnum = MainViewModel.Config.GlobalParametersEditable.NotchFrequency;

                    // Sync in depository of Perspectives: First update serverside, and for usage clientside to make sure it holds the latest values
                    // it needs to be updated clientside, else the "usedperspective" (which is locally cloned version) will break when recording gets started and
                    // written back to RecorderProxy.Montage
                    var depositoryPerspective = MainViewModel.Config.PerspectivesEditable.SingleOrDefault(x => x.PerspectiveId == perspective.PerspectiveId);
                    if (depositoryPerspective != null)
                    {
                        depositoryPerspective.AllChannelControl.NotchFrequencyEnum = MainViewModel.Config.GlobalParametersEditable.NotchFrequency;
                    }
                }

                // The view moves first, then the perspective is applied inside a NotifyServer
                // scope.
                PerspectivesViewSource.MoveCurrentTo(perspective.PerspectiveId);

                using (RecorderProxy.NotifyServer(!RecorderProxy.IsRemoteProxy))
                {
                    PerspectiveSelector.ApplyPerspective(perspective);
                }
            }

            _logger.Debug("_SendPropertyChanged(nameof(SelectedPerspective))");
            // Reads back the perspective PerspectiveSelector ended up with. Going through the
            // setter rewrites the last-used file, but its apply step does nothing because the id
            // already matches the active one.
            this.SelectedPerspective = State.ConfigCache?.Perspectives?.FirstOrDefault(p =>
                p.PerspectiveId == PerspectiveSelector?.Perspective?.PerspectiveId);
            _SendPropertyChanged(nameof(SelectedPerspective));

            _logger.Debug("SetupViewModel Load Finished");
        }

        /// <summary>
        ///     Event handler used for applying perspective when a patient is selected, 
        /// </summary>
        /// <param name="sender">SelectPatientViewModel</param>
        /// <param name="e">Define which SelectPatientViewModel property changed</param>
        private async void _SelectPatientViewModelPropertyChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            // Handles a new exam chosen for recording. Null and already-handled exams are ignored.
            // Otherwise it waits for patient state, and switches only when the exam type's default
            // acquisition perspective differs from the selection and exists in config.
            if (e.PropertyName == nameof(SelectPatientViewModel.SelectedExamToRecord))
            {
                if (MainViewModel.OperatorViewModel.SelectPatientViewModel.SelectedExamToRecord == null)
                    return;

                if (_lastexamId ==
                    MainViewModel.OperatorViewModel.SelectPatientViewModel.SelectedExamToRecord.ExamId)
                    return;

                // Updated before the await, so a repeat event for the same exam during the wait
                // returns early.
                _lastexamId = MainViewModel.OperatorViewModel.SelectPatientViewModel.SelectedExamToRecord.ExamId;
                var examTypeId = MainViewModel.OperatorViewModel.SelectPatientViewModel.SelectedExamToRecord
                    ?.ExamTypeId;

                // ConfigureAwait(false) may resume off the UI thread, which is why the view work
                // below goes through _DispatcherInvokeAsync.
                await this.MainViewModel.PatientState.GettingReadyTask.ConfigureAwait(false);

                var examtype = MainViewModel.PatientState.ExamTypes.SingleOrDefault(x => x.ExamTypeId == examTypeId);

                // Also returns when both sides are null. Example: no selection and an exam type
                // with no default perspective.
                if ((SelectedPerspective?.PerspectiveId == examtype?.DefaultAquisitionPerspective?.PerspectiveId))
                {
                    return;
                }

                var perspective = MainViewModel.Config.Perspectives.SingleOrDefault(x => x.PerspectiveId == examtype?.DefaultAquisitionPerspective?.PerspectiveId);

                if (perspective != null)
                {
                    // Moves the view, applies the perspective in a NotifyServer scope that
                    // notifies only for a local proxy, then raises SelectedPerspective.
                    await _DispatcherInvokeAsync(() =>
                    {
                        PerspectivesViewSource.MoveCurrentTo(perspective.PerspectiveId);

                        using (RecorderProxy.NotifyServer(!RecorderProxy.IsRemoteProxy))
                        {
                            PerspectiveSelector.ApplyPerspective(perspective);
                        }

                        _SendPropertyChanged(nameof(SelectedPerspective));
                    });
                }
            }
        }

        /// <summary>
        /// Builds the display info for the recorder: a fixed height, a width taken from the main
        /// window, the review montage id, online mode, and a millimetre timebase of 30. The default
        /// pixel size is replaced by the main window's calibration when that window is calibrated.
        /// </summary>
        private DisplayInfo _GetDisplayInfo()
        {
            DisplayInfo displayinfo = new DisplayInfo();
            displayinfo.DisplayHeightPixels = 739;
            displayinfo.DisplayId = ContextTypes.MontageTypeId.ReviewMontage;
            displayinfo.DisplayWidthPixels = (int)MainViewModel.MainWindowWidth;
            displayinfo.OnLine = true;
            displayinfo.PixelHeightMM = 0.28;
            displayinfo.PixelWidthMM = 0.28;
            LocalConfiguration.CalibrationParameter calibrationparameter =
                LocalConfiguration.CurrentConfiguration.GetCalibrationParameter(Application.Current.MainWindow);
            if (calibrationparameter.Calibrated)
            {
                displayinfo.PixelHeightMM = calibrationparameter.PixelSize.Height;
                displayinfo.PixelWidthMM = calibrationparameter.PixelSize.Width;
            }
            displayinfo.Timebase = new Timebase(TimeBaseUnitType.Millimeter, 30);
            return displayinfo;
        }
    }
}
