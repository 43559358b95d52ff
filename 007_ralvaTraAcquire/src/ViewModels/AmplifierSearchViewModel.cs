/*
 * Drives the search for a physical amplifier connection and the choice of one found device. The
 * owning view model feeds in the last known connection through SetConnection and the active setup
 * view model through SetAmplifierSetupViewModel. Each change calls _Refresh, which works out the
 * connection type and the status text shown on the search button. The search command runs the
 * setup view model's SearchForAmplifier on a background task, stamps each result with the setup's
 * ids and hands the list to the UI thread. The dialog command shows the result list and raises
 * FoundAmplifierSelected for a real choice, or cancels the search. IsSearching controls whether
 * the commands can run and holds a wait cursor for as long as a search is in progress.
 */
using Task = System.Threading.Tasks.Task;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

using VSHelper = ralvaTra.Signum.Data.VitalSignsHelpers.VShelper;

using ralvaTra.Localization;
using ralvaTra.Branding;
using System.Dynamic;

namespace ralvaTra.Acquire.ViewModels
{
    public class AmplifierSearchViewModel : AcquireViewModelBase
    {
        private string _searchForAmplifierStatusName;
        private AmplifierConnection[] _availableAmplifiers;
        private AmplifierConnectionType _selectedConnectionType;
        private AmplifierConnection _selectedAmplifier;
        private IAmplifierSetupViewModel _setupViewModel;
        private AmplifierConnection _lastKnownConnection;
        /// <summary>
        /// Volatile because the background search task writes this flag while the UI thread reads
        /// it through the commands.
        /// </summary>
        private volatile bool _isSearching = false;
        /// <summary>
        /// Created when IsSearching becomes true and disposed when it becomes false, so the cursor
        /// lasts exactly as long as the flag is set.
        /// </summary>
        private WaitCursor _waitCursor;

        private Task _searchTask;
        /// <summary>
        /// Token of the most recent search. Each task compares its captured token with this field
        /// to tell whether it is still the latest search.
        /// </summary>
        private CancellationToken _cancelSearchTask;
        private CancellationTokenSource _tokenSource;        

        private static ILog _logger = LogManager.GetLogger(typeof(AmplifierSearchViewModel));
        #region Commands
        public Command SearchForAmplifierCommand { get; private set; }
        public Command SearchForAmplifierDialogCommand { get; private set; }
        public Command StopSearchForAmplifierCommand { get; private set; }
        #endregion


        public String SearchForAmplifierStatusName
        {
            get
            {
                return _searchForAmplifierStatusName;
            }

            set
            {
                _searchForAmplifierStatusName = value;
                _SendPropertyChanged(nameof(SearchForAmplifierStatusName));
            }
        }

        public AmplifierConnection[] AvailableAmplifiers
        {
            get
            {
                return _availableAmplifiers;
            }
            set
            {
                _availableAmplifiers = value;
                _SendPropertyChanged(nameof(AvailableAmplifiers));
            }
        }

        public AmplifierConnectionType SelectedConnectionType
        {
            get
            {
                return _selectedConnectionType;
            }
            set
            {
                _selectedConnectionType = value;
                _SendPropertyChanged(nameof(SelectedConnectionType));
            }
        }

        public AmplifierConnection SelectedAmplifier
        {
            get
            {
                return _selectedAmplifier;
            }
            set
            {
                _selectedAmplifier = value;
                _SendPropertyChanged(nameof(SelectedAmplifier));
            }
        }

        /// <summary>
        /// A connection with an empty AmplifierId counts as "not connected". It clears the
        /// remembered connection and resets the status text, but skips _Refresh, so the selected
        /// connection type is left as it was. A null connection goes on to be stored, and _Refresh
        /// then falls back to the setup's default type.
        /// </summary>
        public void SetConnection(AmplifierConnection connection)
        {
            // if amplifier is not connected! do not update IsConnected or connection type!
            if (connection != null && connection.AmplifierId == Guid.Empty)
            {
                this._lastKnownConnection = null;
                SearchForAmplifierStatusName = Strings.SearchForDeviceString;
                return;
            }
            
            // An equal connection changes nothing shown, so the refresh and its property
            // notifications are skipped.
            if (this._lastKnownConnection != null && this._lastKnownConnection.Equals(connection))
            {
                return;
            }            

            this._lastKnownConnection = connection;

            _Refresh();

        }

        public void SetAmplifierSetupViewModel(IAmplifierSetupViewModel model)
        {
            // Reference check: passing the same setup view model again does not trigger a refresh.
            if(this._setupViewModel == model)
            {
                return;
            }

            this._setupViewModel = model;

            _Refresh();
        }

        public event EventHandler<SelectedAmplifierEventArgs> FoundAmplifierSelected;

        public bool IsSearching
        {
            get
            {
                return this._isSearching;
            }

            // Also called from the background search task, not only from the UI thread.
            set
            {
                if (this._waitCursor != null && value == false)
                {
                    this._waitCursor.Dispose();
                    this._waitCursor = null;
                }

                if (value == true)
                {
                    this._waitCursor = new WaitCursor(true);
                }

                this._isSearching = value;
                this._SendPropertyChanged(nameof(IsSearching));
            }
        }

        public AmplifierSearchViewModel(MainViewModel model) : base(model)
        {
            // Runs before any dependency is set, so the connection type starts as Invalid and the
            // status shows the default search text.
            _Refresh();
            SearchForAmplifierCommand = new Command(_CanSearchForAmplifier, _ExecuteSearchForAmplifier);
            SearchForAmplifierDialogCommand = new Command(_CanOpenSearchDialog, _ExecuteOpenSearchDialog);
            StopSearchForAmplifierCommand = new Command(_CanStopSearchForAmplifier, _ExecuteStopSearchForAmplifier);

            SearchForAmplifierStatusName = Strings.SearchForDeviceString;
        }

        /// <summary>
        /// Priority order: a remembered connection wins and shows its amplifier name. Without one,
        /// the setup's default connection type is used, or Invalid when there is no setup. In both
        /// of those cases the status returns to the search text.
        /// </summary>
        private void _Refresh()
        {
            // this function seems to be called while the amplifier is connecting, so need to check against Amplifier Search
            if (this._lastKnownConnection != null)
            {
                this.SelectedConnectionType = this._lastKnownConnection.ConnectionType;
                this.SearchForAmplifierStatusName = this._lastKnownConnection.AmplifierName;
                return;
            }
            else if (this._setupViewModel != null)
            {
                SelectedConnectionType = this._setupViewModel.DefaultConnectionType;
            }
            else
            {
                this.SelectedConnectionType = AmplifierConnectionType.Invalid;
            }

            this.SearchForAmplifierStatusName = Strings.SearchForDeviceString;


        }

        private bool _CanOpenSearchDialog()
        {
            return true;
        }

        private void _ExecuteOpenSearchDialog()
        {
            try
            {
                // Stratus amplifiers open their configuration dialog instead of the search dialog.
                // The null-conditional chain passes null to the check when no setup is selected.
                if (AmplifierConstants.IsStratusAmplifier(this._setupViewModel?.SelectedSetup?.AmplifierId))
                {
                    this._ExecuteConfigureStratusAmplifier();
                    return;
                }

                object result = ServiceContainer.Current.GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.AmplifierSearch", "ralvaTra.Acquire.Controls", this, 0.9);
                if ((bool)result)
                {
                    if (AvailableAmplifiers == null || AvailableAmplifiers.Length == 0)
                    {
                        return;
                    }

                    // The first entry is always the placeholder added by _ConstructAmplifierList.
                    // Confirming the dialog while it is still selected raises no event.
                    if (SelectedAmplifier != AvailableAmplifiers.First())
                    {
                        FoundAmplifierSelected?.Invoke(this, new SelectedAmplifierEventArgs()
                        {
                            SelectedAmplifierConnection = new AmplifierConnectionPacket(SelectedAmplifier)
                        });
                    }
                }
                else
                {
                    // always cancel task if cancel, even if its not running, simple protection
                    IsSearching = false;
                    // Cancelling the token makes a running task drop its results at its next
                    // check, including the check inside the dispatcher callback.
                    if(_tokenSource != null)
                        _tokenSource.Cancel();
                    
                }
            }
            catch (Exception e)
            {
                this.MainViewModel.Error = e;
            }
        }

        private bool _CanSearchForAmplifier()
        {
            if (this._setupViewModel == null)
            {
                return false;
            }            

            if (IsSearching)
            {
                return false;
            }

            // SupportedConnectionTypes is a flags value, so the search is only offered when the
            // chosen type is one of the bits the setup supports.
            return this._setupViewModel.SupportedConnectionTypes.HasFlag(SelectedConnectionType);            

        }

        private void _ExecuteSearchForAmplifier()
        {            
            // Set first so that _CanSearchForAmplifier returns false while this search is being
            // started.
            IsSearching = true;

            // A search that is still running is cancelled. It keeps running until
            // SearchForAmplifier returns, but its results are then thrown away by the token
            // checks.
            if (this._searchTask != null && !this._searchTask.IsCompleted)
            {                
                this._tokenSource.Cancel();
            }
            
            using (WaitCursor waitCursor = new WaitCursor(false))
            {   
                this._tokenSource = new CancellationTokenSource();
                this._cancelSearchTask = this._tokenSource.Token;


                // On task, when amplifier isn't plugged in or something other then connected, the task dies out (throw exceptions ending the task or the task just stops at exceptions)
                // Sometimes it crashes when no cancelationTokens are defined...
                this._searchTask = Task.Factory.StartNew(() =>
                {
                    _logger.Debug("Starting Search for Amplifier background task");
                    // The token is captured in a local, so a later search that replaces
                    // _cancelSearchTask does not change what this task checks.
                    CancellationToken token = this._cancelSearchTask;
                    try
                    {
                        _logger.Debug("SelectedConnectionType: " + SelectedConnectionType.ToString());
                        AmplifierConnection[] foundDevices = this._setupViewModel.SearchForAmplifier(SelectedConnectionType);


                        // Cancellation is tested after the blocking search, after stamping the
                        // results and again on the UI thread. A stopped or superseded search
                        // therefore never replaces AvailableAmplifiers.
                        if(token.IsCancellationRequested)
                        {
                            return;
                        }

                        foreach (AmplifierConnection ac in foundDevices)
                        {
                            _logger.Debug("AmplifierConnection found: " + ac.AmplifierName);
                            ac.ConnectionType = SelectedConnectionType;
                            // Found devices only carry their names. The amplifier and setup ids
                            // come from the setup that ran the search.
                            ac.AmplifierId = _setupViewModel.Setup.AmplifierId;
                            ac.AmplifierSetupId = _setupViewModel.Setup.AmplifierSetupId;
                        }

                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // The list is built on the UI thread because it raises property changes
                        // that the dialog is bound to.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (token.IsCancellationRequested)
                            {
                                return;
                            }
                            this._ConstructAmplifierList(foundDevices);
                        }));

                        // set searching to false if not updated to something new
                        if(this._cancelSearchTask == token)
                        {
                            IsSearching = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and swallowed. The finally block still clears the flag
                        // if this task is the latest one.
                        _logger.Error(ex);
                    }
                    finally
                    {
                        // set searching to false if not updated to something new
                        if (this._cancelSearchTask == token)
                        {
                            IsSearching = false;
                        }
                    }
                }, _cancelSearchTask);

            }
        }

        /// <summary>
        /// Puts a "Select Device" entry at index 0, ahead of the found devices, and selects it. For
        /// example, two found devices give three entries with the placeholder selected, so no
        /// choice has been made yet.
        /// </summary>
        private void _ConstructAmplifierList(AmplifierConnection[] infos)
        {
            List<AmplifierConnection> list = new List<AmplifierConnection>();
            list.Add(new AmplifierConnection() { AmplifierName = "Select Device" });
            foreach (AmplifierConnection info in infos)
            {
                list.Add(info);
            }
            this.AvailableAmplifiers = list.ToArray();
            this.SelectedAmplifier = this.AvailableAmplifiers.First();
        }

        /// <summary>
        /// Write-only. Only true together with a remembered connection changes anything, replacing
        /// the status with the amplifier name. False is ignored.
        /// </summary>
        public bool IsConnected
        {
            set
            {
                // when connecting to wifi/bluetooth, status is connected (this value) 
                // but the amplifier type is not known until the search command is executed
                // so, if the amplifierConnection is not null then update the search status button content
                if (value && this._lastKnownConnection != null)
                {
                    this.SearchForAmplifierStatusName = this._lastKnownConnection.AmplifierName;
                }
            }
        }

        #region Commands
        private bool _CanStopSearchForAmplifier()
        {
            return IsSearching;
        }

        /// <summary>
        /// Cancelling only marks the running task. SearchForAmplifier is not interrupted, but its
        /// results are discarded afterwards.
        /// </summary>
        private void _ExecuteStopSearchForAmplifier()
        {
            if(this._tokenSource != null)
                this._tokenSource.Cancel();

            IsSearching = false;
        }
        #endregion
        /// <summary>
        /// Builds a Stratus configuration view model from the main view model's patient state and
        /// state, then shows it in a dialog. The view model is disposed whether the dialog returns
        /// or fails, and failures are only logged.
        /// </summary>
        private void _ExecuteConfigureStratusAmplifier()
        {
            StratusAmplifierConfigViewModel config = null;
            try
            {
                config = new StratusAmplifierConfigViewModel(
                    (PatientStateManager)MainViewModel.PatientState,
                    MainViewModel.State);

                this._GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.StratusAmplifierConfigView", "ralvaTra.Acquire.Controls", config, 1);                
            }
            catch (Exception e)
            {
                _logger.Error("_ExecuteConfigureAmplifier failed. Error: ", e);                
            }
            finally
            {
                config?.Dispose();
            }
        }

        /// <summary>
        /// Carries the chosen connection, wrapped as a packet, to the handler that forwards it to
        /// the recorder.
        /// </summary>
        public class SelectedAmplifierEventArgs : EventArgs
        {
            public AmplifierConnectionPacket SelectedAmplifierConnection { get; set; }
        }
    }
}
