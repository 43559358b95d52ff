/*
 * Drives the amplifier configuration dialog: it keeps bound properties in step with an amplifier
 * reached over USB Ethernet, and it runs the user's Wi-Fi, recording, logging, log-download and
 * firmware actions through StratusAmplifierConfigHelper. A System.Timers timer polls the helper.
 * It first connects to the services, then reads the USB NIC, network, version, host and recording
 * status. Every user action first calls _WaitUntilStopTimer, so helper calls never overlap a poll,
 * and restarts the timer when done. Transfers run inside the helper, and while IsTransfering is
 * set each poll reads their progress. _transferType and _total_filesize choose which progress bar
 * and message that progress updates. Database and AmpToUse writes, as well as UI clearing, are
 * posted to the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Data;
using log4net;
using SybeTix;
using SelraLor;
using SelraLor.Packets;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.SelraLor;
using Toolbox.Utils.UITools;
using ralvaTra.Signum.Data;
using ralvaTra.Localization;
using Misc = Toolbox.Utils.Misc;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// Leans on ViewModelBase for _SendPropertyChanged, _GetService, _Logger and Dispose, none of
    /// which are declared in this class.
    /// </summary>
    public class StratusAmplifierConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Picks which half of the UI _UpdateFileTransferProgressUI writes to. LogFiles feeds
        /// DownloadProgress and DownloadFilesResultMessage. Firmware, the default branch of each
        /// switch, feeds UploadProgress and UploadFirmwareResultMessage.
        /// </summary>
        private enum TransferType : byte
        {
            LogFiles = 0,
            Firmware = 1
        }

        /// <summary>
        /// Written just before a transfer starts, by _DownloadFiles or _UploadFirmware. It is read
        /// on every later progress poll, so it must hold the type of the transfer actually running.
        /// </summary>
        private TransferType _transferType = TransferType.LogFiles;
        private static ILog _logger = LogManager.GetLogger(typeof(StratusAmplifierConfigViewModel));

        // for debugging, references signum_backend.Connection.TransmitterUnitCommunication.FirmwareType
        private static int LOG_SDK_PKT_PARSING     = (1 <<  0); // Logs messages related to SDK packet parsing and storing
        /// <summary>
        /// Each constant is a single bit (1 &lt;&lt; n), so several can be ORed into one mask; for
        /// example, LOG_SDK_PKT_PARSING | LOG_CATCHUP gives 1 | 2 = 3.
        /// </summary>
        private static int LOG_CATCHUP             = (1 <<  1); // Catchup logging messages
        private static int LOG_ADC_REG_FENVEZA_MODL    = (1 <<  2); // ADC Register and FENVEZA related logging
        private static int LOG_BATTERY_DETAIL      = (1 <<  3); // Logs battery details
        private static int LOG_CM_LEDS_DETAIL      = (1 <<  4); // Logs CM LEDS detail
        private static int LOG_XPOD_PACKETS        = (1 <<  5); // Logs XPod packet logging
        private static int LOG_XPOD_PARSE_DETAIL   = (1 <<  6); // Logs XPod parsing detail
        private static int LOG_GPIO_DETAIL         = (1 <<  7); // Logs GPIO pin detail
        private static int LOG_M48_LEDS_DETAIL     = (1 <<  8); // Logs M48 LEDs MX51 to M48 detail
        private static int LOG_SERIAL_COMMS        = (1 <<  9); // Logs serial communication info
        private static int LOG_PWM_DETAILS		   = (1 << 10); // Logs PWM detail when set or get pwm
        private static int LOG_IMPEDANCE_DETAILS    = (1 << 11); // Logs impedance

        /// <summary>
        /// Set after ChangeFirmware succeeds. On the next status pass it makes the version fields
        /// refresh even when the reported serial number is empty, and that pass then clears it.
        /// </summary>
        private bool _isChangeFirmwareInitiated;
        /// <summary>
        /// Denominator for the progress percentage. For a download it is the sum of the selected
        /// files' sizes; for an upload it is the chosen file's length on disk. When it is zero the
        /// progress shows 0.
        /// </summary>
        private long _total_filesize;
        private System.Timers.Timer _statusTimer;
        /// <summary>
        /// True while _statusTimer_Elapsed is running. _WaitUntilStopTimer spins on it so that a
        /// command does not call the helper in the middle of a poll.
        /// </summary>
        private bool _isInTimer;
        private StratusAmplifierConfigHelper _stratusAmpConfigHelper;
        private ralvaTra.Patient.ViewModels.PatientStateManager _patientState;
        private SignumStateManager _signumState;
        protected IConfigCacheProxy _localConfig;
        /// <summary>
        /// Limits the automatic USB NIC configuration to one attempt for the life of this view
        /// model, even if the attempt fails.
        /// </summary>
        protected bool _HasTriedConfigureUSBEthernet;
        /// <summary>
        /// Holds the network status passed to the previous _UpdateAmpNetworkUIproperties call, so
        /// the next call can report whether anything changed.
        /// </summary>
        protected AmpNetworkStatusInfo _last_nwSts;
        private int _selectedTabIndex;
        private string _notifyMessage;
        private bool _amplifierUsbEthernetDetected;
        private bool _amplifierUsbConfigured;
        private bool _amplifierReachable;
        private bool _amplifierConnectedToWifi;
        private string _serialNumber;
        private string _typeName;
        private string _wifiSSID;
        private string _wifiIP;
        private string _uSB_IP;
        private string _ethernet1IP;
        private string _ethernet2IP;
        private string _wifiSignal;
        private string _firmware;
        private string _modulesSerialNumbers;
        private string _FPGAversionNumbers;
        private string _selectedWifi;
        private bool _isWifiSelected;
        private string _password;
        protected bool _amplifierIsInUse;
        protected string _amplifierInUseBy;
        protected string _amplifierRecordingMode;
        private string _downloadedFilesFolder;
        private string _downloadFilesResultMessage;
        private string _uploadFirmwareResultMessage;
        private string _currentLoggingLevel;
        private string _stopOrTakeOverString;
        protected bool _isTransferInProgress;
        protected int _uploadProgress;
        protected int _downloadProgress;
        protected bool _isAnyFirmwareSelected;
        /// <summary>
        /// Name of the file being uploaded, without its folder. It is shown as "Uploading
        /// &lt;name&gt;" while progress arrives.
        /// </summary>
        private string _upload_filename = "";

        public Command ScanCommand { get; set; }
        public Command ConnectCommand { get; set; }
        public Command ForgetCommand { get; set; }
        public Command StopRecordingCommand { get; set; }
        public Command SetInfoLevelCommand { get; set; }
        public Command SetDebugLevelCommand { get; set; }
        public Command SelectTargetFolderCommand { get; set; }
        public Command DownloadFilesCommand { get; set; }
        public Command CancelDownloadCommand { get; set; }
        public Command ChangeFirmwareVersionCommand { get; set; }
        public Command DeleteFirmwareVersionCommand { get; set; }
        public Command UploadFirmwareCommand { get; set; }
        public Command CancelUploadCommand { get; set; }
        public CollectionViewSource LogFlagsItemsViewSource { get; set; }
        /// <summary>
        /// Copied once from the login view model in the constructor, so it does not follow later
        /// changes to the login.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// All Available Wi-Fi networks
        /// </summary>
        public ObservableCollection<string> AvailableWifiNetworks { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// Wraps AvailableWifiNetworks; the constructor sets it as the source so the view can bind
        /// through a collection view.
        /// </summary>
        public CollectionViewSource AvailableWifiNetworksSource { get; set; } = new CollectionViewSource();
        public CheckboxSettingItems LogFlagsItems { get; set; } = new CheckboxSettingItems();
        /// <summary>
        /// Filled only when the log-download tab is selected or a download finishes. These items
        /// have no PropertyChanged handler attached.
        /// </summary>
        public ObservableCollection<AmpUI_FileInfo> LogFilesList { get; set; } = new ObservableCollection<AmpUI_FileInfo>();
        /// <summary>
        /// Every item added here gets _FirmwareFile_OnPropertyChanged attached, and
        /// _Clear_FirmwareFileList detaches it, so items must be removed only through that method.
        /// </summary>
        public ObservableCollection<AmpUI_FileInfo> FirmwareFilesList { get; set; } = new ObservableCollection<AmpUI_FileInfo>();

        /// <summary>
        /// While true, ticking a logging checkbox sends no packet. It is true through construction
        /// and during _RefreshCurrentLoggingSettings, so setting IsChecked from code does not echo
        /// back to the amplifier.
        /// </summary>
        protected bool _IsInitializingUI = true;

        /// <summary>
        /// Creates the helper and the commands, builds the logging checkboxes and starts polling.
        /// The state manager must carry a non-null ConfigCache, or an ArgumentNullException is
        /// thrown.
        /// </summary>
        public StratusAmplifierConfigViewModel(ralvaTra.Patient.ViewModels.PatientStateManager patientState, SignumStateManager state)
        {
            _stratusAmpConfigHelper = new StratusAmplifierConfigHelper(patientState, state);

            // Null arguments are rejected here, before any command or timer exists.
            _patientState = patientState ?? throw new ArgumentNullException("patientState");
            _signumState = state ?? throw new ArgumentNullException("state");
			_localConfig = state.ConfigCache ?? throw new ArgumentNullException("ConfigCache");


			IsAdmin = _patientState.LoginViewModel.IsAdmin;

            // Each command pairs a can-execute predicate with its action. Most are disabled while
            // IsTransfering is true, and the cancel commands are enabled only then.
            ScanCommand = new Command(_CanScan, _ExecuteScanWiFi);
            ConnectCommand = new Command(_CanConnectWifi, _ExecuteConnectWifi);
            // Forget is enabled only when the amplifier reports an SSID, so it stays disabled
            // while WifiSSID is null or empty.
            ForgetCommand = new Command(() => { return WifiSSID?.Length > 0 && !IsTransfering; }, _ExecuteForgetWifi);
            StopRecordingCommand = new Command(() => { return !IsTransfering; }, _StopRecording);
            // The two level commands act as a toggle: only the switch away from the current level
            // is enabled. When CurrentLoggingLevel is "" after _ClearUI, both are disabled.
            SetInfoLevelCommand = new Command(() => { return CurrentLoggingLevel == "DEBUG"; }, _SetInfoLevel);
            SetDebugLevelCommand = new Command(() => { return CurrentLoggingLevel == "INFO"; }, _SetDebugLevel);
            SelectTargetFolderCommand = new Command(() => { return !IsTransfering; }, _SelectTargetFolder);
            DownloadFilesCommand = new Command(() => { return !IsTransfering; }, _DownloadFiles);
            CancelDownloadCommand = new Command(() => { return IsTransfering; }, _CancelDownload);
            // Downloads go by default to the user's Personal (Documents) folder until
            // _SelectTargetFolder changes it.
            _downloadedFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ChangeFirmwareVersionCommand = new Command(() => { return !IsTransfering; }, _ChangeFirmwareVersion);
            DeleteFirmwareVersionCommand = new Command(() => { return !IsTransfering; }, _DeleteFirmwareVersion);
            UploadFirmwareCommand = new Command(() => { return !IsTransfering; }, _UploadFirmware);
            CancelUploadCommand = new Command(() => { return IsTransfering; }, _CancelUpload);

            AvailableWifiNetworksSource.Source = AvailableWifiNetworks;
            LogFlagsItemsViewSource = new CollectionViewSource() { Source = LogFlagsItems };
            // The checkboxes are added while _IsInitializingUI is still true, so adding them and
            // hooking their handlers sends nothing to the amplifier.
            _AddLoggingFlagsCheckBoxes();
            // The first tick fires after 500 ms. Each tick stops the timer and, in its finally
            // block, restarts it with 2000 ms, so later polls come 2 s after the previous one
            // ends.
            _statusTimer = new System.Timers.Timer();
            _statusTimer.Interval = 500; // 500 ms;
            _statusTimer.Elapsed += _statusTimer_Elapsed;
            _statusTimer.Start();

            // From here on, checkbox changes made by the user send a logging-settings packet.
            _IsInitializingUI = false;

        }

        /// <summary>
        /// The timer is torn down first so that no poll can reach the helper while it is being
        /// disposed. Handlers on the checkboxes and the firmware items are removed, and then the
        /// helper is disposed and set to null.
        /// </summary>
        public override void Dispose()
        {
            if (_statusTimer != null)
            {
                // The handler is removed before Stop, so an Elapsed already queued finds no
                // subscriber once Dispose continues.
                _statusTimer.Elapsed -= _statusTimer_Elapsed;
                _statusTimer.Stop();
                _statusTimer.Dispose();
                _statusTimer = null;
            }
            // remove the property changed event handler
            if (LogFlagsItems != null)
            {
                // Removes the handler added by _AddLoggingFlagCheckBox from each checkbox.
                foreach (CheckboxSetting i in LogFlagsItems)
                    i.PropertyChanged -= _LoggingFlags_OnPropertyChanged;
            }
            // Detaches _FirmwareFile_OnPropertyChanged from every firmware item before the list is
            // emptied.
            _Clear_FirmwareFileList();
            if (_stratusAmpConfigHelper != null)
            {
                // After this, a tick that is still running sees _stratusAmpConfigHelper == null
                // and returns at once.
                _stratusAmpConfigHelper.Dispose();
                _stratusAmpConfigHelper = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Runs on a thread-pool thread, because no SynchronizingObject is set. The timer is
        /// stopped on entry so that ticks never overlap, and the finally block restarts it unless
        /// Dispose has set it to null.
        /// </summary>
        private void _statusTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            /*--------------------------------------------------------------------------------------------
             *  _statusTimer_Elapsed
             *  - when the amplifier is online, gets the status of the device and updates the UI
             *  - try to configure the USB ethernet is not configured and device is online
             *  - try to connect to the services when host info or recorder service settings are not available
             * ------------------------------------------------------------------------------------------*/
            try
            {
                _logger.Debug("_statusTimer_Elapsed");
                _statusTimer.Stop();
                _isInTimer = true;
                // The helper is null after Dispose. The early return still passes through finally,
                // which clears _isInTimer.
                if (_stratusAmpConfigHelper == null)
                {
                    return;
                }
                // Until host info is valid and the recorder service settings are connected, a tick
                // only tries to connect and skips the status read. The next tick, 2 s later,
                // checks again.
                if (!_stratusAmpConfigHelper.IsHostInfoForStratusAmpValid || !_stratusAmpConfigHelper.IsRecorderServiceSettingsConnected)
                {
                    NotifyMessage = Strings.AmplifierConfigConnectingToServicesString;
                    _stratusAmpConfigHelper.TryGetHostInfo();
                    if (!_stratusAmpConfigHelper.IsDesktop)
                    {
                        NotifyMessage = Strings.AmplifierCantSaveNotAcquireString; // back button must be clicked do not attempt to save amp info to database - will get errors!
                    }
                    // Host info is requested before the recorder service connection is opened.
                    _stratusAmpConfigHelper.TryOpenRecorderServiceSettingsConnection();
                    NotifyMessage = null;         // clear the message after attempting to connect to services
                    return;
                }

                // Reached only when both service checks pass.
                _UpdateAmplifierStatus();
            }
            catch (Exception ex)
            {
                _logger.Error("_statusTimer_Elapsed failed. Error: ", ex);
                // Any error in a poll closes the helper. Polling continues because the finally
                // block restarts the timer.
                if (_stratusAmpConfigHelper != null)
                {
                    _stratusAmpConfigHelper.Close();
                }
            }
            finally
            {
                if (_statusTimer != null)
                {
                    // Every poll after the first one waits 2000 ms.
                    _statusTimer.Interval = 2000;
                    _statusTimer.Start();
                }

                _isInTimer = false;
            }

        }

        /// <summary>
        /// Called by every command before it uses the helper. It sleeps in 300 ms steps until the
        /// current poll finishes, then stops the timer, and the caller must restart the timer
        /// itself.
        /// </summary>
        private void _WaitUntilStopTimer()
        {
            while (_isInTimer)
            {
                System.Threading.Thread.Sleep(300);
            }
            _statusTimer.Stop();
        }

        /// <summary>
        /// Polls the amplifier once and pushes the results into the bound properties. The order is:
        /// USB NIC, network reachability, then (only when reachable) version, host, recording mode
        /// and database upkeep, and last, transfer progress. Commands also call it directly after
        /// stopping the timer.
        /// </summary>
        private void _UpdateAmplifierStatus()
        {
            //--- Update USB Nic
            AmpUsbNicInfo[] nics = _stratusAmpConfigHelper.GetAmplifierUsbNICsInfo();

            // Any detected USB NIC clears the previous notify message before the cases below may
            // set a new one.
            if (nics.Length != 0)
            {
                NotifyMessage = null;
            }
            // Status and auto-configuration are handled only when exactly one amplifier USB NIC is
            // found.
            if (nics.Length == 1)
            {
                // Counts as detected when the NIC's op status is SUCCESS, and as configured only
                // when it reports DYNAMIC_IP_RENEWED. A false value in either setter sets the
                // properties that follow it to false.
                AmplifierUsbDetected = (nics[0].GetOpStatus() == OpStatus.SUCCESS);
                NicStatus nic_sts = nics[0].GetNicStatus();
                AmplifierUsbConfigured = (nic_sts == NicStatus.DYNAMIC_IP_RENEWED);

                // Auto-configuration runs once, and only when the NIC status is UNKNOWN or
                // STATIC_IP_SET. The NIC is given the helper's default host IPv4 address and
                // subnet mask.
                if (!_HasTriedConfigureUSBEthernet && 
                    (nic_sts == NicStatus.UNKNOWN || nic_sts == NicStatus.STATIC_IP_SET))
                {
                    _HasTriedConfigureUSBEthernet = true;
                    NotifyMessage = Strings.AmplifierConfigUSBconfigString;
                    nics[0].IPV4address = StratusAmplifierConfigHelper.DefaultHost_USB_NIC_IPV4_address;
                    nics[0].SubnetMask = StratusAmplifierConfigHelper.DefaultHost_USB_NIC_IPV4_subnet_mask;
                    string msg;
                    if (!_stratusAmpConfigHelper.ConfigureUsbNic(nics[0], out msg))
                    {
                        NotifyMessage = Strings.AmplifierConfigUSBconfigFailedString + msg;
                        // After a failure, the polling thread blocks for one second before going
                        // on with the network status.
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                        NotifyMessage = Strings.AmplifierConfigUSBconfigOkString;
                }
            }
            else if (nics.Length > 1)
            {
                // With two or more NICs, none is chosen. Setting detected to false cascades to
                // configured and reachable, both false.
                NotifyMessage = Strings.AmplifierConfigUSBMoreThanOneString;
                AmplifierUsbDetected = false;
            }
            else
            {
                // With no NIC, the dialog falls back to tab 0. Setting SelectedTabIndex runs that
                // tab's loading code, and only when the index changes.
                NotifyMessage = Strings.AmplifierConfigUSBnotFoundString;
                AmplifierUsbDetected = false;
                _logger.Debug("Connection lost");
                SelectedTabIndex = 0;
            }
                
            //--- Update amplifier network status
            AmpNetworkStatusInfo nwSts = _stratusAmpConfigHelper.GetAmplifierNetworkStatus();
            // The network status is read whether or not a USB NIC was found.
            ConnectionStatus nw_status = nwSts.GetConnectionStatus();
            bool prevReachable = AmplifierReachable;
            AmplifierReachable = nw_status >= ConnectionStatus.FAILED_WIRELESS;  // this setter will clear ui if not reachable
            AmplifierConnectedToWifi = nwSts.IsWifiConnected();   // hmmm, when connected to USB, shouldn't we be connected to wifi too ???? - setting this variable invokes code that clears ui....

            if (AmplifierReachable)
            {
                // Also records the status in _last_nwSts.
                _UpdateAmpNetworkUIproperties(nwSts);  // UI property names are independent

                //--- Update amplifier version
                AmpVersionInfo ver = _stratusAmpConfigHelper.GetAmplifierVersion();
                // An empty serial number keeps the version fields as they are, except in the one
                // pass after a firmware change is initiated.
                if (ver.serial_number.Length > 0 || _isChangeFirmwareInitiated)
                {
                    _UpdateAmpVerUIproperties(ver);   // UI property names are independent
                }
                //--- Update amplifier status
                AmpStatusInfo ampStatus = _stratusAmpConfigHelper.GetAmplifierStatus();
                //--- Update amplifier connected host status
                AmpHostInfo ampHost = _stratusAmpConfigHelper.GetAmplifierHostInfo();
                // The amplifier counts as used by another host only when it reports a non-empty
                // host name and a non-empty Guid, and either of them differs from this host's
                // HostInfoForStratusAmp. For example, if the name matches and the id differs, it
                // is in use; if both match, it is not.
                AmplifierInUseBy = ampHost.authenticated_host_name;
                AmplifierIsInUse = ((ampHost.authenticated_host_name != null) && 
                                    ampHost.authenticated_host_id.HasValue &&
                                    (ampHost.authenticated_host_name.Length > 0) &&
                                    (ampHost.authenticated_host_id != Guid.Empty) &&
                                    (_stratusAmpConfigHelper.HostInfoForStratusAmp.HostName != ampHost.authenticated_host_name ||
                                     _stratusAmpConfigHelper.HostInfoForStratusAmp.HostId != ampHost.authenticated_host_id));

                var recordingMode = ampStatus.GetRecMode();
                var ampOpflags = ampStatus.GetOpflags();
                // A NORM mode without the POST_OPR op flag is shown as "NORM (prvw)". Any other
                // mode is shown as its enum name, for example "STBY".
                string ampMode = recordingMode == RecMode.NORM && !ampOpflags.HasFlag(OpFlags.POST_OPR) ? recordingMode + " (prvw)" : recordingMode.ToString();
                AmplifierRecordingMode = Strings.AmplifierRecordingModeLabelString + " " + ampMode;  // NORM or STBY - NORM means recording - STBY means ready to record on new file name - eg. File_xxxxxx.hdf

                // In STBY the stop button offers Take Over, and _StopRecording branches on this
                // exact string.
                StopOrTakeOverString = (recordingMode == RecMode.STBY) ? Strings.TakeOverString : Strings.AmplifierStopRecordingString;
                bool bHasWifiNetworkChanged = false;
                // When the helper says the database entry and AmpToUse need updating, a bad serial
                // number only produces a message. Otherwise the update is posted, and the flag
                // stops a second AmpToUse save on this pass.
                if (_stratusAmpConfigHelper.IsUpdateOrAddAmpInDbAndAmpToUseNeeded(nwSts, ver))
                {
                    // "missing_ser_no" is treated the same as an empty serial number.
                    if (ver.serial_number.Length == 0 || ver.serial_number == "missing_ser_no")
                    {
                        NotifyMessage = "Serial number invalid or missing";
                    }
                    else
                    {
                        _UpdateOrAddAmpInDbAndAmpToUse(nwSts, ver);
                        bHasWifiNetworkChanged = true;
                    }
                }

                if (!prevReachable && !bHasWifiNetworkChanged)
                {
                    _SetAmplifierToUse(nwSts, ver);
                }
            }
            else
            {
                // With the amplifier unreachable, the dialog falls back to tab 0, as it does when
                // no USB NIC is found.
                AmplifierIsInUse = false;
                _logger.Debug("Connection lost");
                SelectedTabIndex = 0;
            }
            //--- Update transfer progress
            if (IsTransfering)
            {
                // Progress is polled only while a transfer is marked active.
                // _UpdateFileTransferProgressUI clears IsTransfering once the helper stops
                // reporting a transfer in progress.
                AmpFileTransferProgressInfo progressInfo = _stratusAmpConfigHelper.GetFileTransferProgress();
                _UpdateFileTransferProgressUI(progressInfo);
            }
            if (_isChangeFirmwareInitiated)
            {
                // The flag lasts for exactly one status pass after ChangeFirmware.
                _isChangeFirmwareInitiated = false; // after a few seconds it is assumed that packat was processed
            }
        }

        /// <summary>
        /// Queues the save on the UI dispatcher and returns at once, so the polling thread does not
        /// wait. The network infos are saved first, then AmpToUse, and each failure is reported in
        /// its own message box. NotifyMessage is cleared whether or not the save succeeds.
        /// </summary>
        protected void _UpdateOrAddAmpInDbAndAmpToUse(AmpNetworkStatusInfo nwSts, AmpVersionInfo ver)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
                        NotifyMessage = Strings.AmplifierUpdatingConfigDBinfoString;
                        //---Save amplifier network info in db
                        bool isCreateItem;
                        string errmsg;
                        // isCreateItem is not used here. Only a failure, together with its errmsg,
                        // is shown to the user.
                        if (!_stratusAmpConfigHelper.AddOrUpdateAmplifierNetworkInfosInDb(nwSts, ver, out isCreateItem, out errmsg))
                            msgBoxSvc.ShowErrorMessage(Strings.AmplifierSaveToDBfailedString, errmsg);
                        //---Save AmpToUse in config db
                        string msg = _stratusAmpConfigHelper.SaveAmpToUseSettings(ver.amplifier_name, ver.serial_number, nwSts.GetWifiIPaddr(), nwSts.GetEthernet1IPaddr(), nwSts.GetEthernet2IPaddr(), nwSts.GetUSBEthernetIPaddr());
                        // An empty or whitespace message from SaveAmpToUseSettings means success.
                        if (!String.IsNullOrWhiteSpace(msg))
                            msgBoxSvc.ShowErrorMessage(Strings.AmplifierSaveAmpToUseCaption, msg);     // only show error 
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("_UpdateWifiIPaddrInDbAndAmpToUse failed. Error: ", ex);
                    }
                    finally
                    {
                        NotifyMessage = null;
                    }
                }), null);
        }

        /// <summary>
        /// Saves only the AmpToUse settings, queued on the dispatcher like
        /// _UpdateOrAddAmpInDbAndAmpToUse. Exceptions are logged and not shown.
        /// </summary>
        protected void _SetAmplifierToUse(AmpNetworkStatusInfo nwSts, AmpVersionInfo ver)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
                        //---Save AmpToUse it differs from amp at startup or set it for first time
                        string msg = _stratusAmpConfigHelper.SaveAmpToUseSettings(ver.amplifier_name, ver.serial_number, nwSts.GetWifiIPaddr(), nwSts.GetEthernet1IPaddr(), nwSts.GetEthernet2IPaddr(), nwSts.GetUSBEthernetIPaddr());
                        // A message equal to AmplifierSetToUseError3String is not shown here. Any
                        // other non-blank message is.
                        if (!String.IsNullOrWhiteSpace(msg) && msg != Strings.AmplifierSetToUseError3String)
                            msgBoxSvc.ShowErrorMessage(Strings.AmplifierSaveAmpToUseCaption, msg);     // only show error
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("_SetAmplifierToUse failed. Error: ", ex);
                    }
                    finally
                    {
                        NotifyMessage = null;
                    }
                }), null);
        }

        /// <summary>
        /// Returns true when the serial number differs from the one shown before. TypeName is the
        /// amplifier name alone when module_info is blank; otherwise it reads, for example, "name +
        /// modules".
        /// </summary>
        protected bool _UpdateAmpVerUIproperties(AmpVersionInfo ver)
        {
            bool hasChanged = SerialNumber != ver.serial_number;
            SerialNumber = ver.serial_number;
            TypeName = (String.IsNullOrWhiteSpace(ver.module_info)) ? ver.amplifier_name : ver.amplifier_name + " + " + ver.module_info;
            Firmware = ver.firmware_version + "...),  (MonFW: " + ver.monfw_version + ")";
            ModulesSerialNumbers = ver.module_serial;
            FPGAversionNumbers = ver.versions_fpgas;

            return hasChanged;
        }

        protected bool _UpdateAmpNetworkUIproperties(AmpNetworkStatusInfo nwSts)
        {
            // Compares against the status kept from the previous call, then replaces that copy
            // with the new one.
            bool hasChanged = _last_nwSts.IsChanged(nwSts);
            _last_nwSts = nwSts;
            bool isConnected = nwSts.IsWifiConnected();
            // SSID and signal are shown only while Wi-Fi is connected; otherwise they are set to
            // "".
            WifiSSID = isConnected ? nwSts.wifi_ssid : "";
            // Each reported interface updates one IP field, and an address of 0 shows as "". An
            // interface type that is missing from network_infos leaves its field with the value
            // from an earlier call.
            foreach(var netInfo in nwSts.network_infos)
            {
                switch(netInfo.GetNetworkType())
                {
                case AmpNetworkType.WIRELESS :
                    WifiIP = (netInfo.ip == 0) ? "" : Misc.GetIPaddress(netInfo.ip);
                    break;
                case AmpNetworkType.USB_ETHERNET :
                    USB_IP = (netInfo.ip == 0) ? "" : Misc.GetIPaddress(netInfo.ip);
                    break;
                case AmpNetworkType.ETHERNET :
                    // Ethernet interfaces are split by name: a name containing "0", such as
                    // "eth0", fills Ethernet1IP, and any other name, such as "eth1", fills
                    // Ethernet2IP.
                    if (netInfo.name.Contains("0"))
                        Ethernet1IP = (netInfo.ip == 0) ? "" : Misc.GetIPaddress(netInfo.ip);
                    else
                        Ethernet2IP = (netInfo.ip == 0) ? "" : Misc.GetIPaddress(netInfo.ip);
                    break;
                default :
                    break;
                }
            }

            // A signal of 0 dBm is treated as no reading and shows as "".
            WifiSignal = (isConnected && nwSts.wifi_signal_dbm != 0) ? Misc.GetWifiSignalStrengthMeaning(nwSts.wifi_signal_dbm) : "";

            return hasChanged;
        }


        /// <summary>
        /// Property refers to the selected tab in amplifier usb config dialog - some actions depend on which tab is selected!
        /// </summary>
        public int SelectedTabIndex
        {
            // Setting a new index runs the loading code for the tab being entered. Setting the
            // same index again does nothing.
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    _SendPropertyChanged(nameof(SelectedTabIndex));
                    // Tabs 2, 3 and 4 load data from the amplifier when entered. The timer can set
                    // index 0, which has no action.
                    switch (_selectedTabIndex)  // on selecting tabs - we do certain actions needed for that tab (like getting a list of files)
                    {
                        case 2:     // download files tab - download log files
                            // true selects the log-file list (ZIP logs). The result message is
                            // cleared after the list is fetched.
                            _GetFileListFromAmplifierForUI(true, LogFilesList);      //  get list of log files 
                            DownloadFilesResultMessage = "";
                            break;
                        case 3:     // log level tab - refresh log level
                            _RefreshLogLevelUI();
                            break;
                        case 4:     // firmware tab - get list of firmware files
                            _RefreshFirmwareUI();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This message is a message that appears at the bottom of USB config dialog
        /// </summary>
        public string NotifyMessage
        {
            get { return _notifyMessage; }
            set
            {
                // The message is raised only when it changes, so setting the same text twice does
                // not notify.
                if (_notifyMessage != value)
                {
                    _notifyMessage = value;
                    _SendPropertyChanged("NotifyMessage");
                }
            }
        }

        /// <summary>
        /// Head of a chain of cascades: detected false sets configured false, which sets reachable
        /// false, which clears Wi-Fi status and the UI.
        /// </summary>
        public bool AmplifierUsbDetected
        {
            get { return _amplifierUsbEthernetDetected; }
            set
            {
                if (_amplifierUsbEthernetDetected != value)
                {
                    _amplifierUsbEthernetDetected = value;
                    _SendPropertyChanged("AmplifierUsbDetected");
                    if (!value)     //  if no usb - then we are not configured
                        AmplifierUsbConfigured = false;
                }
            }
        }

        public bool AmplifierUsbConfigured
        {
            get { return _amplifierUsbConfigured; }
            set
            {
                if (_amplifierUsbConfigured != value)
                {
                    _amplifierUsbConfigured = value;
                    _SendPropertyChanged("AmplifierUsbConfigured");
                    // A true value does not cascade; reachability is set again from the network
                    // status on each poll.
                    if (!value)     //  if usb not configured - there is no connection to amplifier approved by us!
                        AmplifierReachable = false;
                }
            }
        }

        public bool AmplifierReachable
        {
            get { return _amplifierReachable; }
            set
            {
                if (_amplifierReachable != value)
                {
                    _amplifierReachable = value;
                    _SendPropertyChanged("AmplifierReachable");
                    // Only the change to false acts. The clear is posted to the dispatcher, so the
                    // fields empty a little after this setter returns.
                    if (!_amplifierReachable)  // clears ui items
                    {
                        AmplifierConnectedToWifi = false; // this also clears ui items where needed
                        _ClearUI();
                    }
                }
            }
        }

        /// <summary>
        /// This is set to true if wifi is connected - generally you only want to be able to use information about connections when this is true
        /// </summary>
        public bool AmplifierConnectedToWifi
        {
            get { return _amplifierConnectedToWifi; }
            set
            {
                if (_amplifierConnectedToWifi != value)
                {
                    _amplifierConnectedToWifi = value;
                    _SendPropertyChanged("AmplifierConnectedToWifi");
                }
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    _SendPropertyChanged("SerialNumber");
                }
            }
        }

        public string TypeName
        {
            get { return _typeName; }
            set
            {
                if (_typeName != value)
                {
                    _typeName = value;
                    _SendPropertyChanged("TypeName");
                }
            }
        }

        /// <summary>
        /// Amplifier gets this SSID name from its current working configuration file. Could be "" if not yet configured for wifi.
        /// </summary>
        public string WifiSSID
        {
            get { return _wifiSSID; }
            set
            {
                if (_wifiSSID != value)
                {
                    _wifiSSID = value;
                    _SendPropertyChanged("WifiSSID");
                }
            }
        }

        public string WifiIP
        {
            get { return _wifiIP; }
            set
            {
                if (_wifiIP != value)
                {
                    _wifiIP = value;
                    _SendPropertyChanged("WifiIP");
                }
            }
        }

        public string USB_IP
        {
            get { return _uSB_IP; }
            set
            {
                if (_uSB_IP != value)
                {
                    _uSB_IP = value;
                    _SendPropertyChanged("USB_IP");
                }
            }
        }

        public string Ethernet1IP
        {
            get { return _ethernet1IP; }
            set
            {
                if (_ethernet1IP != value)
                {
                    _ethernet1IP = value;
                    _SendPropertyChanged("Ethernet1IP");
                }
            }
        }

        public string Ethernet2IP
        {
            get { return _ethernet2IP; }
            set
            {
                if (_ethernet2IP != value)
                {
                    _ethernet2IP = value;
                    _SendPropertyChanged("Ethernet2IP");
                }
            }
        }

        public string WifiSignal
        {
            get { return _wifiSignal; }
            set
            {
                if (_wifiSignal != value)
                {
                    _wifiSignal = value;
                    _SendPropertyChanged("WifiSignal");
                }
            }
        }

        public string Firmware
        {
            get { return _firmware; }
            set
            {
                if (_firmware != value)
                {
                    _firmware = value;
                    _SendPropertyChanged("Firmware");
                }
            }
        }

        public string ModulesSerialNumbers
        {
            get { return _modulesSerialNumbers; }
            set
            {
                if (_modulesSerialNumbers != value)
                {
                    _modulesSerialNumbers = value;
                    _SendPropertyChanged("ModulesSerialNumbers");
                }
            }
        }

        public string FPGAversionNumbers
        {
            get { return _FPGAversionNumbers; }
            set
            {
                if (_FPGAversionNumbers != value)
                {
                    _FPGAversionNumbers = value;
                    _SendPropertyChanged("FPGAversionNumbers");
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even with an equal value. It also keeps
        /// IsWifiSelected equal to "not null", and that flag is what enables ConnectCommand.
        /// </summary>
        public string SelectedWifi
        {
            get
            {
                return _selectedWifi;
            }
            set
            {
                _selectedWifi = value;
                _SendPropertyChanged("SelectedWifi");
                IsWifiSelected = (_selectedWifi != null);
            }
        }

        public bool IsWifiSelected
        {
            get
            {
                return _isWifiSelected;
            }
            set
            {
                _isWifiSelected = value;
                _SendPropertyChanged("IsWifiSelected");
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, like SelectedWifi.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                _SendPropertyChanged("Password");
            }
        }

        public bool AmplifierIsInUse
        {
            get { return _amplifierIsInUse; }
            set
            {
                if (_amplifierIsInUse != value)
                {
                    _amplifierIsInUse = value;
                    _SendPropertyChanged("AmplifierIsInUse");
                }
            }
        }

        public string AmplifierInUseBy
        {
            get { return _amplifierInUseBy; }
            set
            {
                if (_amplifierInUseBy != value)
                {
                    _amplifierInUseBy = value;
                    _SendPropertyChanged("AmplifierInUseBy");
                }
            }
        }

        public string AmplifierRecordingMode
        {
            get { return _amplifierRecordingMode; }
            set
            {
                if (_amplifierRecordingMode != value)
                {
                    _amplifierRecordingMode = value;
                    _SendPropertyChanged("AmplifierRecordingMode");
                }
            }
        }

        public string DownloadedFilesFolder
        {
            get { return _downloadedFilesFolder; }
            set
            {
                if (_downloadedFilesFolder != value)
                {
                    _downloadedFilesFolder = value;
                    _SendPropertyChanged("DownloadedFilesFolder");
                }
            }
        }

        public string DownloadFilesResultMessage
        {
            get { return _downloadFilesResultMessage; }
            set
            {
                if (_downloadFilesResultMessage != value)
                {
                    _downloadFilesResultMessage = value;
                    _SendPropertyChanged("DownloadFilesResultMessage");
                }
            }
        }

        public string UploadFirmwareResultMessage
        {
            get { return _uploadFirmwareResultMessage; }
            set
            {
                if (_uploadFirmwareResultMessage != value)
                {
                    _uploadFirmwareResultMessage = value;
                    _SendPropertyChanged("UploadFirmwareResultMessage");
                }
            }
        }

        public string CurrentLoggingLevel
        {
            get { return _currentLoggingLevel; }
            set
            {
                if (_currentLoggingLevel != value)
                {
                    _currentLoggingLevel = value;
                    _SendPropertyChanged("CurrentLoggingLevel");
                }
            }
        }

        /// <summary>
        /// This string changes as needed in the UI to Stop Recording or Take Over!
        /// </summary>
        public string StopOrTakeOverString
        {
            get { return _stopOrTakeOverString; }
            set
            {
                if (_stopOrTakeOverString != value)
                {
                    _stopOrTakeOverString = value;
                    _SendPropertyChanged("StopOrTakeOverString");
                }
            }
        }
        
        /// <summary>
        /// Most command predicates read this flag. It is set true when a transfer starts and false
        /// by the progress handler or _ClearUI.
        /// </summary>
        public bool IsTransfering
        {
            get { return _isTransferInProgress; }
            set
            {
                if (value != _isTransferInProgress)
                {
                    _isTransferInProgress = value;
                    _SendPropertyChanged("IsTransfering");
                }
            }
        }

        public int UploadProgress
        {
            get { return _uploadProgress; }
            set
            {
                if (value != _uploadProgress)
                {
                    _uploadProgress = value;
                    _SendPropertyChanged("UploadProgress");
                }
            }
        }

        public int DownloadProgress
        {
            get { return _downloadProgress; }
            set
            {
                if (value != _downloadProgress)
                {
                    _downloadProgress = value;
                    _SendPropertyChanged("DownloadProgress");
                }
            }
        }

        public bool IsAnyFirmwareSelected
        {
            get { return _isAnyFirmwareSelected; }
            set
            {
                if (value != _isAnyFirmwareSelected)
                {
                    _isAnyFirmwareSelected = value;
                    _SendPropertyChanged("IsAnyFirmwareSelected");
                }
            }
        }

        /// <summary>
        /// Resets every field that comes from the amplifier, including the bound collections, so it
        /// is posted to the dispatcher. It also forces IsTransfering to false and both progress
        /// values to 0.
        /// </summary>
        protected void _ClearUI()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            SerialNumber = "";
                            TypeName = "";
                            Firmware = "";
                            FPGAversionNumbers = "";
                            ModulesSerialNumbers = "";
                            WifiSSID = "";
                            WifiIP = "";
                            USB_IP = "";
                            Ethernet1IP = "";
                            Ethernet2IP = "";
                            WifiSignal = "";
                            AvailableWifiNetworks.Clear();
                            SelectedWifi = null;
                            IsWifiSelected = false;
                            Password = null;
                            AmplifierIsInUse = false;
                            AmplifierInUseBy = "";
                            AmplifierRecordingMode = "";
                            StopOrTakeOverString = "";
                            CurrentLoggingLevel = "";
                            UploadFirmwareResultMessage = "";
                            _Clear_FirmwareFileList();
                            LogFilesList.Clear();
                            DownloadFilesResultMessage = "";
                            IsTransfering = false;
                            UploadProgress = DownloadProgress = 0;
                        }), null);
        }

        /// <summary>
        /// The scan runs with the timer stopped and a wait cursor. The timer restarts in finally
        /// even when the scan throws.
        /// </summary>
        private void _ExecuteScanWiFi()
        {
            _logger.Info("Scan WiFi button clicked");

            try
            {
                using (WaitCursor wc = new WaitCursor("scanning amplifier wifi"))
                {
                    _WaitUntilStopTimer();
                    _ScanWiFi();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Scanning for wifi on amplifier failed.", ex);
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        private bool _CanScan()
        {
            return !IsTransfering;
        }

        /// <summary>
        /// Replaces the whole network list. A null result from the helper leaves the list empty.
        /// SelectedWifi is not changed here.
        /// </summary>
        private void _ScanWiFi()
        {
            string[] arr = _stratusAmpConfigHelper.ScanAvailableWifi();
            AvailableWifiNetworks.Clear();

            if (arr != null)
            {
                foreach (string ie in arr)
                    AvailableWifiNetworks.Add(ie);
            }
            _SendPropertyChanged("AvailableWifiNetworks");
        }

        /// <summary>
        /// Connects the amplifier to the selected network. It requires a valid serial number. An
        /// existing Wi-Fi connection is forgotten first, after the user agrees, and the scan is
        /// repeated. After the connect request it waits up to 30 s for a poll to report Wi-Fi
        /// connected. On success it saves the new network infos and AmpToUse and clears the
        /// selection.
        /// </summary>
        private void _ExecuteConnectWifi()
        {
            _logger.Info("Connect WiFi button clicked");
            using (WaitCursor wc = new WaitCursor("connecting to wifi"))
            {
                IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
                try
                {
                    _WaitUntilStopTimer();
                    AmpVersionInfo version = _stratusAmpConfigHelper.GetAmplifierVersion();
                    // An empty serial or "missing_ser_no" stops the action before anything is
                    // changed on the amplifier.
                    if (version.serial_number.Length == 0 || version.serial_number == "missing_ser_no")
                    {
                        msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, "Serial number invalid or missing");
                        return;
                    }
                    AmpNetworkStatusInfo ampnwSts = _stratusAmpConfigHelper.GetAmplifierNetworkStatus();
                    // does the amplifier currently have a valid wifi connection - if so forget it!
                    if (ampnwSts.IsWifiConnected())
                    {
                        // Only one Wi-Fi network is kept. Answering No leaves the current
                        // connection untouched.
                        if (msgBoxSvc.ShowYesNoQuestion(Strings.AmpConnectionFailedString, Strings.AmplifierOnlyOneWifiString) == MessageBoxResult.No)
                        {
                            return; // they don't want to connection
                        }
                        string currWifiSSID = ampnwSts.wifi_ssid;
                        if (!_ForgetWiFiNetwork(version.amplifier_name, _serialNumber, currWifiSSID))
                            return; // unable to forget currently connected wifi network
                        // The selection is kept before the rescan so it can be restored. If the
                        // network no longer appears in the new scan, the connect is abandoned
                        // after the old network has already been forgotten.
                        string currSelectedWifi = SelectedWifi;
                        _ScanWiFi();    // ui wifi list is cleared
                        // in _ScanWiFi - SelectedWifi can get cleared if necessary - set it back
                        if (AvailableWifiNetworks.Contains(currSelectedWifi))
                            SelectedWifi = currSelectedWifi;
                        else
                        {
                            msgBoxSvc.ShowErrorMessage(Strings.AmplifierWiFiScan, Strings.AmplifierRescanFailed);
                            return; // unable to forget currently connected wifi network
                        }
                    }
                    // must set config DB for all to forgotten so when next amplifier network path is fetched - wifi config items in db will be updated appropriately
                    _stratusAmpConfigHelper.SetAllWiFiConfigDBitemsAsForgotten(version.serial_number);
                    // All Wi-Fi items for this serial in the config database were marked forgotten
                    // just before, so a failed connect here leaves them marked.
                    if (!_stratusAmpConfigHelper.ConnectWifi(SelectedWifi, Password))
                    {
                        _logger.Error(Strings.AmplifierDidNotRespondToConnectString);
                        msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, Strings.AmplifierDidNotRespondToConnectString);
                    }
                    else
                    {
                        // Polling is restarted while this thread sleeps, so that the timer can set
                        // AmplifierConnectedToWifi. The loop checks once per second, for at most
                        // 30 tries (about 30 s).
                        _statusTimer.Start();
                        int count = 0, maxCount = 30;
                        while (AmplifierConnectedToWifi == false && count < maxCount)
                        {
                            System.Threading.Thread.Sleep(1000);
                            count++;
                        }
                        // Polling is stopped again before the helper is read directly below.
                        _WaitUntilStopTimer();
                        // count == maxCount means 30 s passed without a poll reporting Wi-Fi
                        // connected.
                        if (count == maxCount)
                        {
                            string msgstr = string.Format(Strings.AmplifierUnableToConnectToWifiString, SelectedWifi);
                            _logger.Error(msgstr);
                            msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, msgstr);
                        }
                        else
                        {
                            AmpNetworkStatusInfo ampnwSts2 = _stratusAmpConfigHelper.GetAmplifierNetworkStatus();
                            // Only FAILED is rejected here; any other status is treated as usable
                            // network information.
                            if (ampnwSts2.GetConnectionStatus() == ConnectionStatus.FAILED)
                            {
                                string msgstr = Strings.AmplifierUnableToGetNetwInfoString;
                                _logger.Error(msgstr);
                                msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, msgstr);
                            }
                            else
                            {
                                // update  ui amplifier prperties
                                _UpdateAmpNetworkUIproperties(ampnwSts2);
                                // save amplifier network info in config db for this amp
                                bool isCreateItem;
                                string errmsg;
                                // A failed database save is reported, but the AmpToUse save below
                                // still runs.
                                if (!_stratusAmpConfigHelper.AddOrUpdateAmplifierNetworkInfosInDb(ampnwSts2, version, out isCreateItem, out errmsg))
                                {
                                    string msgstr = Strings.AmplifierSaveToDBfailedString + errmsg;
                                    _logger.Error(msgstr);
                                    msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, msgstr);
                                }
                                // update amptouse so any cloud process will use this amp for this SessionID - this will override cloud - there may not be a remote connection at the time!
                                string msg = _stratusAmpConfigHelper.SaveAmpToUseSettings(version.amplifier_name, version.serial_number, ampnwSts2.GetWifiIPaddr(), ampnwSts2.GetEthernet1IPaddr(), ampnwSts2.GetEthernet2IPaddr(), ampnwSts2.GetUSBEthernetIPaddr());
                                if (!String.IsNullOrWhiteSpace(msg))
                                    msgBoxSvc.ShowErrorMessage(Strings.AmplifierSaveAmpToUseCaption, msg);     // only show error 
                                // final - clear the ui state - test page will stay active until user changes to next item
                                SelectedWifi = null;
                                // These three resets clear the connect form once the connection
                                // has been saved.
                                AvailableWifiNetworks.Clear();
                                Password = "";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msgstr = Strings.AmplifierUnableToConnectToSpecifiedWiFiString + SelectedWifi;
                    _Logger.Error(msgstr, ex);
                    msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, msgstr);
                }
                finally
                {
                    // Runs also after the early returns above, so the timer is never left stopped
                    // by this command.
                    _statusTimer.Start();
                }
            }
        }

        private bool _CanConnectWifi()
        {
            return IsWifiSelected;
        }

        private void _ExecuteForgetWifi()
        {
            _logger.Info("Forget WiFi button clicked (" + WifiSSID + ")");
            // Matches the command's can-execute test, which enables Forget only when WifiSSID is
            // non-empty.
            if (WifiSSID == null || WifiSSID.Length == 0)
                return;
            using (WaitCursor wc = new WaitCursor("Forget wifi"))
            {
                IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
                try
                {
                    _WaitUntilStopTimer();
                    AmpVersionInfo version = _stratusAmpConfigHelper.GetAmplifierVersion();
                    if (version.serial_number.Length == 0 || version.serial_number == "missing_ser_no")
                    {
                        msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, "Serial number invalid or missing");
                        return;
                    }

                    // Polling stays stopped while the question is open, and the finally block
                    // restarts it even when the user answers No.
                    if (msgBoxSvc.ShowYesNoQuestion(Strings.ForgetString, Strings.AreYouSureForgetWiFiStrings) == MessageBoxResult.No)
                        return;
                    // The result is not used; _ForgetWiFiNetwork shows its own errors.
                    _ForgetWiFiNetwork(version.amplifier_name, _serialNumber, WifiSSID);
                }
                catch (Exception ex)
                {
                    string msgstr = Strings.AmplifierUnableToForgetSpecifiedWiFiString + WifiSSID;
                    _Logger.Error(msgstr, ex);
                    msgBoxSvc.ShowErrorMessage(Strings.ForgetFailedString, msgstr);
                }
                finally
                {
                    _statusTimer.Start();
                }
            }
        }

        /// <summary>
        /// Returns false when the amplifier refuses to forget the network, when the network status
        /// then reads FAILED, when the AmpToUse save returns a message, or when an exception is
        /// thrown. Each failure shows a message box before returning.
        /// </summary>
        protected bool _ForgetWiFiNetwork(string amp_name, string serial_number, string ssid)
        {
            /*
             * This method is called when it is desired to disconnect the current wifi network, and therefore must connect 
             *  to another wifi network with a different WifiSSID.
             *  The matching wifi config item of the amplifier is marked as forgotten in the config database.
             */
            bool ret = true;
            IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
            try
            {
                String errmsg;
                if (_stratusAmpConfigHelper.ForgetWiFiNetwork(serial_number, ssid, out errmsg))
                {
                    // updated amplifier network info  - we must update amp cache on signum
                    AmpNetworkStatusInfo ampnwSts3 = _stratusAmpConfigHelper.GetAmplifierNetworkStatus();
                    // A failed status read stops the method before the config database or AmpToUse
                    // are touched.
                    if (ampnwSts3.GetConnectionStatus() == ConnectionStatus.FAILED)
                    {
                        string msgstr = Strings.AmplifierUnableToGetNetwInfoString;
                        _logger.Error(msgstr);
                        msgBoxSvc.ShowErrorMessage(Strings.AmpConnectionFailedString, msgstr);
                        return false;
                    }
                    _UpdateAmpNetworkUIproperties(ampnwSts3);
                    // save amplifier network info in config db for this amp
                    var item = _localConfig.AmplifierUnitsEditable.FirstOrDefault(u => u.SerialNumber == serial_number);
                    // The unit is looked up by serial number. In its info items, the first one
                    // that is not deleted and whose SSID matches is marked forgotten and stamped
                    // with the UTC time. If there is no unit or no such item, nothing is saved.
                    if (item != null)
                    {
                        var newitem = global::Toolbox.Utils.Tools.Clone(item);
                        var uitem = newitem.UnitInfoItems.FirstOrDefault(i => !i.IsDeleted && i.WifiSSID == ssid);
                        if (uitem != null)
                        {
                            uitem.WifiForgotten = true;
                            newitem.LastUpdated = DateTime.UtcNow;
                            _localConfig.PreserveState_AddOrUpdateThenSave(newitem, false); // DO NOT update amp version
                            // With a dual connection, the unit infos are also sent to the remote
                            // side.
                            if (_patientState.IsDualConnection)
                                RemoteConfigHelper.UpdateAmpUnitInfos(_patientState, _signumState);
                        }
                    }
                    // update amptouse so any cloud process will use this amp for this SessionID - this will override cloud - there may not be a remote connection at the time!
                    string msg = _stratusAmpConfigHelper.SaveAmpToUseSettings(amp_name, serial_number, ampnwSts3.GetWifiIPaddr(), ampnwSts3.GetEthernet1IPaddr(), ampnwSts3.GetEthernet2IPaddr(), ampnwSts3.GetUSBEthernetIPaddr());
                    if (!String.IsNullOrWhiteSpace(msg))
                    {
                        msgBoxSvc.ShowErrorMessage(Strings.AmplifierSaveAmpToUseCaption, msg);     // only show error 
                        ret = false;
                    }
                }
                else
                {
                    msgBoxSvc.ShowErrorMessage(Strings.ForgetFailedString, errmsg);
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                string msgstr = Strings.AmplifierUnableToForgetSpecifiedWiFiString + ssid;
                _Logger.Error(msgstr, ex);
                msgBoxSvc.ShowErrorMessage(Strings.ForgetFailedString, msgstr);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The branch depends on StopOrTakeOverString. The STBY (Take Over) case and the recording
        /// case only show different questions. On Yes, both ask the helper to stop the current
        /// recording for this serial and the current computer's bed, and both refresh the status at
        /// once on success.
        /// </summary>
        private void _StopRecording()
        {
            _logger.Info("Stop Recording button clicked");
            try
            {
                _WaitUntilStopTimer();
                IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
                // Compared with the localized string set in _UpdateAmplifierStatus, so the two
                // must come from the same resource.
                if (StopOrTakeOverString == Strings.TakeOverString)
                {
                    String msgstr = Strings.AmplifierInUseByString + " " + AmplifierInUseBy;
                    if (msgBoxSvc.ShowYesNoQuestion(Strings.TakeOverString, msgstr) == MessageBoxResult.Yes)
                    {
                        using(WaitCursor waitCursor = new WaitCursor("_StopRecording"))
                        {
                            // The bed id and bed name are sent with the stop request.
                            var bed = _patientState.GetCurrentComputerBed2();
                            if (_stratusAmpConfigHelper.StopCurrentRecording(SerialNumber, bed.BedId, bed.BedName))
                                _UpdateAmplifierStatus();
                        }
                    }
                }
                else
                {
                    string msgstr = string.Format(Strings.AmplifierStopRecordingMsgBodyString, AmplifierInUseBy);
                    if (msgBoxSvc.ShowYesNoQuestion(Strings.AmplifierStopRecordingMsgTitleString, msgstr) == MessageBoxResult.Yes)
                    {
                        using(WaitCursor waitCursor = new WaitCursor("_StopRecording"))
                        {
                            var bed = _patientState.GetCurrentComputerBed2();
                            if (_stratusAmpConfigHelper.StopCurrentRecording(SerialNumber, bed.BedId, bed.BedName))
                                _UpdateAmplifierStatus();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_StopRecording failed. Error: ", ex);
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Opens the folder browser at the current download folder. Any result other than OK leaves
        /// the folder as it was.
        /// </summary>
        private void _SelectTargetFolder()
        {
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.Description = Strings.AmplifierSelectedDownloadFolderString;
                fbd.SelectedPath = DownloadedFilesFolder;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DownloadedFilesFolder = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Downloads every log file ticked in LogFilesList. The helper runs the download, and
        /// polling reports its progress after this method restarts the timer.
        /// </summary>
        private void _DownloadFiles()
        {
            _logger.Debug("_DownloadFiles");
            try
            {
                _WaitUntilStopTimer();
                //--- Collect all files to download
                List<AmpFileTransferInfo> fileList = new List<AmpFileTransferInfo>();
                _total_filesize = 0;
                // Sizes are added up so the percentage can be worked out against the total bytes
                // across all selected files.
                foreach (AmpUI_FileInfo f in LogFilesList.Where(l => l.IsSelected))
                {
                    AmpFileTransferInfo file = AmpFileTransferInfo.MakeDownloadInfo(f.FileType, f.Filename, f.Serial);
                    fileList.Add(file);
                    _total_filesize += f.FileSize;
                }
                // With nothing ticked, the method returns without starting anything, and finally
                // still restarts the timer.
                if (fileList.Count == 0)
                {
                    //--- No file to download
                    return;
                }
                _transferType = TransferType.LogFiles;
                //--- Download files
                _stratusAmpConfigHelper.DownloadFilesAsync(fileList, DownloadedFilesFolder);
                IsTransfering = true;
                //--- Update UI immediately with 0
                AmpFileTransferProgressInfo progressInfo = _stratusAmpConfigHelper.GetFileTransferProgress();
                // Reads progress once straight away so the bar and message reflect the new
                // transfer right away.
                _UpdateFileTransferProgressUI(progressInfo);
                System.Windows.Application.Current.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                _logger.Error("_DownloadFiles failed. Error: ", ex);
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Handles three states. While a transfer is in progress it updates the bar and message and
        /// keeps IsTransfering. When it has finished it shows "finished". In any other state the
        /// error message is shown. In the last two states the transfer is marked over, and after a
        /// firmware transfer the firmware list is reloaded.
        /// </summary>
        private void _UpdateFileTransferProgressUI(AmpFileTransferProgressInfo progressInfo)
        {
            if (progressInfo.is_try_transfer)
            {
                string errmsg = progressInfo.transfer_error_message;
                switch(_transferType)
                {
                case TransferType.LogFiles :
                    if (errmsg.Length > 0)
                        DownloadFilesResultMessage = errmsg;
                    else
                        DownloadFilesResultMessage = progressInfo.transfer_progress_message;
                    // The percentage is truncated toward zero. For example, 1,500,000 of 6,000,000
                    // bytes gives 25, and 999 of 1,000 gives 99.
                    DownloadProgress = (_total_filesize > 0) ? (int)((double)progressInfo.bytes_transferred / (double)_total_filesize * 100.0) : 0;
                    break;
                default:      // case Firmware(Upload)
                    UploadProgress = (_total_filesize > 0) ? (int)((double)progressInfo.bytes_transferred / (double)_total_filesize * 100.0) : 0;
                    // An error message takes priority; otherwise "Uploading" and the file name are
                    // shown.
                    UploadFirmwareResultMessage = (errmsg.Length > 0) ? errmsg : "Uploading " + _upload_filename;
                    break;
                }
                // Returning here keeps IsTransfering true, so polling goes on reading progress.
                return;
            }
            else if (progressInfo.is_transfer_finished)
            {
                switch(_transferType)
                {
                case TransferType.LogFiles :
                    // The log list is reloaded on the dispatcher, because this method can run on
                    // the polling thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            _GetFileListFromAmplifierForUI(true, LogFilesList);
                        }), null);
                    DownloadFilesResultMessage = "Download finished.";
                    break;
                default:      // case Firmware(Upload)
                    UploadFirmwareResultMessage = "Upload finished";
                    break;
                }
            }
            else
            {
                switch(_transferType)
                {
                case TransferType.LogFiles :
                    DownloadFilesResultMessage = progressInfo.transfer_error_message;
                    break;
                default:      // case Firmware(Upload)
                    UploadFirmwareResultMessage = progressInfo.transfer_error_message;
                    break;
                }
            }
            // Reached both when the transfer has finished and when the helper reports no transfer
            // running.
            IsTransfering = false;
            if (_transferType == TransferType.Firmware)  // upload firmware finished, update ui
            {                        
                // Reloaded on the dispatcher with a wait cursor, because the list is bound and
                // this can run on the polling thread.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        using (WaitCursor waitcur = new WaitCursor("_ManageFirmware"))
                            _GetFileListFromAmplifierForUI(false, FirmwareFilesList);
                    }), null);
            }
            System.Windows.Application.Current.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Stops polling, asks the helper to cancel, waits 100 ms, then runs one status pass. If
        /// the helper no longer reports a transfer running, that pass clears IsTransfering through
        /// the progress handler.
        /// </summary>
        private void _CancelDownload()
        {
            _WaitUntilStopTimer();
            try
            {
                _stratusAmpConfigHelper.CancelFileTransfer();
                System.Threading.Thread.Sleep(100);
                _UpdateAmplifierStatus();
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Runs when tab 4 is entered. The firmware list is fetched with polling stopped, and the
        /// upload message is cleared afterwards.
        /// </summary>
        private void _RefreshFirmwareUI()
        {
            _logger.Debug("_RefreshFirmwareUI");
            using (WaitCursor waitCursor = new WaitCursor("_RefreshFirmwareUI"))
            {
                try
                {
                    _WaitUntilStopTimer();
                    _GetFileListFromAmplifierForUI(false, FirmwareFilesList);
                    UploadFirmwareResultMessage = "";
                }
                catch (Exception ex)
                {
                    _logger.Error("_RefreshFirmwareUI failed. Error: ", ex);
                }
                finally
                {
                    _statusTimer.Start();
                }
            }
        }

        /// <summary>
        /// Fills the given list sorted by file name. true fetches ZIP log files. false fetches
        /// update files and secure update files and merges them into one sorted list. Firmware
        /// items get the radio-button handler. If the helper throws, the error is logged and the
        /// list stays as filled so far.
        /// </summary>
        private void _GetFileListFromAmplifierForUI(bool isLogFilesWanted, ObservableCollection<AmpUI_FileInfo> filesList)
        {
            _logger.Debug("_GetFileListFromAmplifierForUI");
            using (WaitCursor waitCursor = new WaitCursor("_GetFileListFromAmplifierForUI"))
            {
                try
                {
                    List<AmpFileListInfo> fileList = null;
                    //--- Get file list
                    if (isLogFilesWanted)
                    {
                        filesList.Clear();
                        fileList = _stratusAmpConfigHelper.GetFileListInfo(FileType.FILE_TYPE_ZIP_LOG);
                    }
                    else
                    {
                        _Clear_FirmwareFileList();
                        fileList = _stratusAmpConfigHelper.GetFileListInfo(FileType.FILE_TYPE_UPDATE);
                        // The secure updates are appended before sorting, so both kinds appear
                        // together in name order.
                        List<AmpFileListInfo> secList = _stratusAmpConfigHelper.GetFileListInfo(FileType.FILE_TYPE_SECURE_UPDATE);
                        fileList.AddRange(secList);
                    }
                    //--- Sort file list by filename
                    foreach (AmpFileListInfo f in fileList.OrderBy(f => f.file_name).ToList())
                    {
                        // Every item starts unticked, so a reload loses any earlier selection.
                        AmpUI_FileInfo fileInfo = new AmpUI_FileInfo()
                        {
                            Filename = f.file_name,
                            FileType = (FileType)f.file_type,
                            Serial = f.file_serial,
                            FileSize = f.file_size,
                            IsSelected = false
                        };
                        // Only firmware items behave as radio buttons; log files can be ticked in
                        // any number.
                        if (!isLogFilesWanted)
                        {
                            fileInfo.PropertyChanged += _FirmwareFile_OnPropertyChanged;
                        }
                        filesList.Add(fileInfo);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("_GetFileListFromAmplifier failed. Error: ", ex);
                }
            }
        }

        /// <summary>
        /// Switches the amplifier to the single selected firmware file. On success the list is
        /// cleared and the version fields are refreshed on the next poll even if the serial is
        /// empty. On failure only a message is shown.
        /// </summary>
        private void _ChangeFirmwareVersion()
        {
            //--- Get file info of selected firmware (only one allowed to select)
            _logger.Debug("_ChangeFirmwareVersion");
            AmpUI_FileInfo file = _GetSelectedFirmwareFile();
            if (file == null)
            {
                return;
            }
            //--- Execute change firmware
            try
            {
                UploadFirmwareResultMessage = String.Empty;
                _WaitUntilStopTimer();
                if (_stratusAmpConfigHelper.ChangeFirmware(file.Filename, file.FileType))
                {
                    _isChangeFirmwareInitiated = true;
                    _Clear_FirmwareFileList();
                    _logger.Info("Change Firmware Version (to: " + file.Filename + ") initiated.");
                }
                else
                {
                    UploadFirmwareResultMessage = "Error Change Firmware failed.";
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_ChangeFirmwareVersion failed. Error: ", ex);
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Deletes the single selected firmware file on the amplifier and reloads the list when the
        /// helper reports success.
        /// </summary>
        private void _DeleteFirmwareVersion()
        {
            //--- Get file info of selected firmware (only one allowed to select)
            AmpUI_FileInfo file = _GetSelectedFirmwareFile();
            if (file == null)
            {
                return;
            }
            // Logged only once a file is selected; a missing selection returns before this line.
            _logger.Debug("_DeleteFirmwareVersion");
            try
            {
                UploadFirmwareResultMessage = "";
                _WaitUntilStopTimer();
                if (_stratusAmpConfigHelper.DeleteFirmware(file.Filename, file.FileType))
                {
                    _GetFileListFromAmplifierForUI(false, FirmwareFilesList);
                }
                else
                {
                    UploadFirmwareResultMessage = "Error Delete Firmware failed.";
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_DeleteFirmwareVersion failed. Error: ", ex);
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Exactly one selected file is required. With none, or more than one, a message box is
        /// shown and null is returned. Callers then return without stopping the timer.
        /// </summary>
        private AmpUI_FileInfo _GetSelectedFirmwareFile()
        {
            try
            {
                IMessageBoxService msgBoxSvc = _GetService<IMessageBoxService>();
                List<AmpUI_FileInfo> selFiles = FirmwareFilesList.Where(f => f.IsSelected == true).ToList();
                if (selFiles.Count == 0)
                {
                    msgBoxSvc.ShowErrorMessage(Strings.AmplifierManageFirmwareString, Strings.AmplifierSelectedFirmwareNoneString);
                    return null;
                }
                if (selFiles.Count > 1)
                {
                    msgBoxSvc.ShowErrorMessage(Strings.AmplifierManageFirmwareString, Strings.AmplifierSelectedFirmwareManyString);
                    return null;
                }
                return selFiles[0];
            }
            catch (Exception ex)
            {
                _logger.Error("_GetSelectedFirmwareFile failed. Error: ", ex);
                return null;
            }
        }

        /// <summary>
        /// The file dialog and the SSU check happen while polling still runs; the timer is stopped
        /// only once the upload starts. The file type comes from the parsed SSU file, and the size
        /// comes from the file on disk. The finally block restarts the timer on every path,
        /// including a cancelled dialog.
        /// </summary>
        private void _UploadFirmware()
        {
            _logger.Debug("_UploadFirmware");
            try
            {
                //--- Open file dialog and select a firmware
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "Select a Amplifier software update file for upload";
                // Only files with the .SSU extension are offered.
                openFileDialog.Filter = "All Files (*.SSU)|*.SSU";
                if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                //--- Load and parse Firmware file to get information
                bool canLoad;
                // A file that fails to load or parse is rejected, and the helper's LastError is
                // shown before anything is sent.
                SecureSoftwareUpdateHelper ssu_helper = _LoadSSUfile(openFileDialog.FileName, out canLoad);
                if (!canLoad)
                {
                    _GetService<IMessageBoxService>().ShowErrorMessage("Upload error", "Load and parse SSU file failed. " + ssu_helper.LastError);
                    return;
                }
                SelraLor.Packets.FileType fileType = ssu_helper.FileType;
                //--- Execute Upload
                using (WaitCursor wc = new WaitCursor("_UploadFirmware"))
                {
                    _WaitUntilStopTimer();
                    //--- Upload firmware
                    _transferType = TransferType.Firmware;
                    // The old list is cleared before the upload; the progress handler reloads it
                    // when the transfer ends.
                    _Clear_FirmwareFileList();
                    _total_filesize = new System.IO.FileInfo(openFileDialog.FileName).Length;
                    List<AmpFileTransferInfo> fileList = new List<AmpFileTransferInfo>();
                    // The upload info carries the size as uint, taken from the same length used as
                    // the percentage denominator.
                    AmpFileTransferInfo file = AmpFileTransferInfo.MakeUploadInfo(fileType, openFileDialog.FileName, (uint)_total_filesize);
                    fileList.Add(file);
                    _stratusAmpConfigHelper.UploadFilesAsync(fileList);
                    UploadProgress = 0;
                    IsTransfering = true;
                    _upload_filename = Path.GetFileName(openFileDialog.FileName);    // for update status only
                    //--- Update UI immediately with 0
                    AmpFileTransferProgressInfo progressInfo = _stratusAmpConfigHelper.GetFileTransferProgress();
                    _UpdateFileTransferProgressUI(progressInfo);
                    System.Windows.Application.Current.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_UploadFirmware failed. Error: ", ex);
            }
            finally
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Builds the secure update helper from the connection parameters, passes the signature
        /// string as its ASCII bytes, and reports through isLoadOk whether the file loaded and
        /// parsed. The helper is returned either way, so callers can read LastError.
        /// </summary>
        protected SelraLor.SecureSoftwareUpdateHelper _LoadSSUfile(string pathname, out bool isLoadOk)
        {
            // Notice the IV and KEY, both are necessary to decrypt the file!
            StratusAmplifierConnectionParams stratusConnectionParams = StratusAmplifierTools.GetStratusAmplifierConnectionParams();
            SelraLor.SecureSoftwareUpdateHelper ssu_helper = new SelraLor.SecureSoftwareUpdateHelper(stratusConnectionParams.IV, stratusConnectionParams.KEY);
            string smSig = "<SSU_SIGNATURE_KEY>";
            byte[] ba = System.Text.Encoding.ASCII.GetBytes(smSig);
            isLoadOk = ssu_helper.LoadAndParseFile(pathname, ba);
            return ssu_helper;
        }

        /// <summary>
        /// Does the same as _CancelDownload but without try/finally; the timer restarts only if the
        /// calls before it return normally.
        /// </summary>
        private void _CancelUpload()
        {
            _WaitUntilStopTimer();
            _stratusAmpConfigHelper.CancelFileTransfer();
            System.Threading.Thread.Sleep(100);
            _UpdateAmplifierStatus();
            _statusTimer.Start();
        }

        /// <summary>
        /// Runs when tab 3 is entered. It reads the level first and then the flag mask, with
        /// polling stopped.
        /// </summary>
        private void _RefreshLogLevelUI()
        {
            _logger.Debug("_RefreshLogLevelUI");
            using (WaitCursor waitCursor = new WaitCursor("_RefreshLogLevelUI"))
            {
                try
                {
                    _WaitUntilStopTimer();
                    _RefreshCurrentLoggingLevel();
                    _RefreshCurrentLoggingSettings();
                }
                catch (Exception ex)
                {
                    _logger.Error("_SetLogLevel failed. Error: ", ex);
                }
                finally
                {
                    _statusTimer.Start();
                }
            }
        }

        private void _RefreshCurrentLoggingLevel()
        {
            string logLevel;
            // Parameter 1 is read as the level string, for example "INFO" or "DEBUG". If the read
            // fails, the level shown stays as it was.
            if (_stratusAmpConfigHelper.GetParameterInfo(1, out logLevel))
            {
                CurrentLoggingLevel = logLevel;
            }
        }

        private void _SetDebugLevel()
        {
            _SendSetLogLevelPacket("DEBUG");
        }

        private void _SetInfoLevel()
        {
            _SendSetLogLevelPacket("INFO");
        }

        /// <summary>
        /// Sends the new level, then reads it back, so CurrentLoggingLevel shows the value the
        /// amplifier reports. That value also decides which of the two level commands is enabled.
        /// </summary>
        private void _SendSetLogLevelPacket(string logLevel)
        {
            _logger.Debug("_SendSetLogLevelPacket");
            using (WaitCursor waitCursor = new WaitCursor("_SendSetLogLevelPacket"))
            {
                try
                {
                    _WaitUntilStopTimer();
                    if (_stratusAmpConfigHelper.SetParameterInfo(1, logLevel))
                    {
                        _RefreshCurrentLoggingLevel();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("_SendSetLogLevelPacket failed. Error: ", ex);
                }
                finally
                {
                    _statusTimer.Start();
                }
            }
        }

        private void _RefreshCurrentLoggingSettings()
        {
            string paramVal;
            // The value of parameter 65005 is parsed as an unsigned decimal bit mask. A box is
            // ticked when its ItemId bit is set; for example, "5" ticks the boxes with ItemIds 1
            // and 4. A failed read or a non-numeric value leaves the boxes unchanged.
            if (_stratusAmpConfigHelper.GetParameterInfo(65005, out paramVal))
            {
                uint iparamVal;
                if (UInt32.TryParse(paramVal, out iparamVal))
                {
                    // Setting IsChecked raises PropertyChanged. The handler is held off while the
                    // boxes are refreshed, so a refresh sends no set packets.
                    _IsInitializingUI = true;
                    try
                    {
                        foreach (CheckboxSetting i in LogFlagsItems)
                            i.IsChecked = (iparamVal & i.ItemId) != 0;
                    }
                    finally
                    {
                        _IsInitializingUI = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every checkbox change made by the user. It ORs the ItemIds of all ticked boxes
        /// (for example, 1 and 4 give "5"), sends that mask, and reads it back to resync the boxes.
        /// </summary>
        private void _SendSetLoggingSettingsPacket()
        {
            _logger.Debug("_SendSetLoggingSettingsPacket");
            using (WaitCursor waitCursor = new WaitCursor("_SendSetLoggingSettingsPacket"))
            {
                try
                {
                    _WaitUntilStopTimer();
                    int logMask = 0;
                    foreach (CheckboxSetting i in LogFlagsItems)
                    {
                        if (i.IsChecked)
                            logMask |= i.ItemId;
                    }
                    if (_stratusAmpConfigHelper.SetParameterInfo(65005, logMask.ToString()))
                    {
                        _RefreshCurrentLoggingSettings();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("_SendSetLoggingSettingsPacket failed. Error: ", ex);
                }
                finally
                {
                    _statusTimer.Start();
                }
            }
        }

        private void _AddLoggingFlagCheckBox(string label, int bit_flag)
        {
            // Each box keeps its bit mask as ItemId, which the refresh and send methods compare
            // and OR together.
            CheckboxSetting chk = new CheckboxSetting(label, bit_flag);
            chk.PropertyChanged += _LoggingFlags_OnPropertyChanged;
            LogFlagsItems.Add(chk);
        }

        private void _AddLoggingFlagsCheckBoxes()
        {
            // Labels and masks come from ParameterInfoRequest.GetAllLoggingFlags, and each uint
            // mask is cast to int.
            foreach(Tuple<string, uint> tup in ParameterInfoRequest.GetAllLoggingFlags())
            {
                _AddLoggingFlagCheckBox(tup.Item1, (int)tup.Item2);     // label, mask
            }
        }

        void _LoggingFlags_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignored during construction and during _RefreshCurrentLoggingSettings.
            if (!_IsInitializingUI)
                _SendSetLoggingSettingsPacket();
        }

        /// <summary>
        /// Makes the firmware list act like radio buttons. Ticking one item unticks every other
        /// ticked item with a different file name. Each untick re-enters this handler, which only
        /// recomputes IsAnyFirmwareSelected.
        /// </summary>
        void _FirmwareFile_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //--- Radio button checked
            AmpUI_FileInfo finfo = (AmpUI_FileInfo)sender;
            if (finfo.IsSelected == true)
            {
                foreach (AmpUI_FileInfo f in FirmwareFilesList)
                {
                    if (finfo.Filename != f.Filename && f.IsSelected == true)
                    {
                        f.IsSelected = false;
                    }
                }
            }
            // Recomputed on every change, including unticks.
            IsAnyFirmwareSelected = FirmwareFilesList.Any(f => f.IsSelected);
        }

        /// <summary>
        /// Detaches the handler from each item before clearing, so items removed from the list no
        /// longer call back into this view model.
        /// </summary>
        private void _Clear_FirmwareFileList()
        {
            foreach (AmpUI_FileInfo f in FirmwareFilesList)
            {
                f.PropertyChanged -= _FirmwareFile_OnPropertyChanged;
            }
            FirmwareFilesList.Clear();
        }
    }
}
