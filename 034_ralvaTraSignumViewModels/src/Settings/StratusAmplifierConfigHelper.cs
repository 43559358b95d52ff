/*
 * Links the settings UI to an amplifier through a recorder-service settings connection and keeps
 * the config store's per-amplifier records in step with what the amplifier reports. Callers first
 * run TryGetHostInfo, which caches host info and sets IsDesktop, then
 * TryOpenRecorderServiceSettingsConnection; most other public methods forward to that connection
 * and throw when it is not open. The Process methods drop reports whose serial differs from the
 * current connection and, when something changed, refresh the stored record on the WPF dispatcher
 * thread. Store edits work on a clone and, after a reported change on a dual connection, push
 * amplifier records to the server.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Server;
using ralvaTra.Signum.Data;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using Toolbox.Utils.SelraLor;
using SelraLor.Packets;
using ralvaTra.Localization;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class StratusAmplifierConfigHelper : IDisposable
    {
        /// <summary>
        /// Shared by all instances; errors in the Process methods are logged here instead of being
        /// thrown to the caller.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(StratusAmplifierConfigHelper));

        /// <summary>
        /// Public and static, so any code can read or replace these defaults; nothing in this class
        /// reads them.
        /// </summary>
        public static string DefaultHost_USB_NIC_IPV4_address = "172.27.27.199";
        public static string DefaultHost_USB_NIC_IPV4_subnet_mask = "255.255.255.0";

        /// <summary>
        /// Null whenever no settings connection is open; set only by
        /// TryOpenRecorderServiceSettingsConnection, cleared by Close, and checked by every
        /// pass-through method below.
        /// </summary>
        private IRecorderServiceSettings _stratusAmpSettings;
        private PatientStateManager _patientState;
        private SignumStateManager _signumState;
        /// <summary>
        /// Taken from the state manager's ConfigCache; every store lookup here finds an amplifier
        /// record by serial number in AmplifierUnitsEditable.
        /// </summary>
        protected IConfigCacheProxy _localConfig;
        /// <summary>
        /// Fetched once by TryGetHostInfo and then kept; SaveAmpToUseSettings refuses to save while
        /// it is null.
        /// </summary>
        protected HostInfoForStratusAmp _hostInfoForStratusAmp;
        /// <summary>
        /// False until TryGetHostInfo succeeds, then refreshed on each successful call;
        /// SaveAmpToUseSettings refuses to save while it is false.
        /// </summary>
        public bool IsDesktop;

        public bool IsRecorderServiceSettingsConnected
        {
            get
            {
                return _stratusAmpSettings != null;
            }
        }

        public bool IsHostInfoForStratusAmpValid
        {
            get
            {
                return _hostInfoForStratusAmp != null;
            }
        }

        public HostInfoForStratusAmp HostInfoForStratusAmp
        {
            get
            {
                return _hostInfoForStratusAmp;
            }
        }

        /// <summary>
        /// All three dependencies are required; a null patient state, state manager or config cache
        /// throws ArgumentNullException before the object can be used.
        /// </summary>
        public StratusAmplifierConfigHelper(PatientStateManager patientState, SignumStateManager state)
        {
            _patientState = patientState ?? throw new ArgumentNullException("patientState");
            _signumState = state ?? throw new ArgumentNullException("state");
            _localConfig = state.ConfigCache ?? throw new ArgumentNullException("ConfigCache");
        }

        public void Dispose()
        {
            Close();
        }


        /// <summary>
        /// Can be called repeatedly: the field is nulled after closing, so a second call does
        /// nothing.
        /// </summary>
        public void Close()
        {
            if (_stratusAmpSettings != null)
            {
                RecorderServiceSettingsConnectionHelper.Close(_stratusAmpSettings);
                _stratusAmpSettings = null;
            }
        }

        /// <summary>
        /// Handles a status report received while reconnecting. It stops when there is no current
        /// connection, when the serial differs, or when all four reported addresses (Wi-Fi, first
        /// Ethernet, second Ethernet, USB) equal the connection's Address, Address1, Address2 and
        /// Address3 in that order. Otherwise it refreshes the stored record and the
        /// amplifier-to-use settings on the dispatcher thread.
        /// </summary>
        public void ProcessStratusAmpNetworkStatusInfoForReconnect(Toolbox.Utils.SelraLor.AmpNetworkStatusInfo nsi, AmpVersionInfo ver, AmplifierConnection cur_conn)
        {
            _logger.Debug("ProcessStratusAmpNetworkStatusInfoForReconnect");
            try
            {
                if (cur_conn == null)
                {
                    _logger.Error("RecorderProxy.AmplifierConnection is null");
                    return;
                }
                // A null ver throws here and is logged by the outer catch.
                if (cur_conn.SerialNumber != ver.serial_number)
                {
                    _logger.Error("Reconnect to amplifier failed. Received serial number does not match current amplifier serial number.");
                    return;
                }

                string new_wifiAddr = nsi.GetWifiIPaddr();
                string new_eth0Addr = nsi.GetEthernet1IPaddr();
                string new_eth1Addr = nsi.GetEthernet2IPaddr();
                string new_usbAddr = nsi.GetUSBEthernetIPaddr();

                // Example: if only the USB address differs from Address3, this test fails and the
                // update below runs.
                if ((new_wifiAddr == cur_conn.Address) &&
                    (new_eth0Addr == cur_conn.Address1) &&
                    (new_eth1Addr == cur_conn.Address2) &&
                    (new_usbAddr == cur_conn.Address3))
                {
                    _logger.Warn("Reconnect to amplifer - no IP address has changed - connect normally.");
                    return;
                }

                // Invoke blocks this thread until the lambda finishes; failures inside the lambda
                // are caught and logged there, so the outer catch sees only failures before or
                // from the dispatch itself.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Host info must be present before saving, because SaveAmpToUseSettings
                        // needs the host id and the IsDesktop flag set by this call.
                        if (!TryGetHostInfo())
                        {
                            _logger.Error("TryGetHostInfo failed.");
                            return;
                        }

                        // Opens a fresh connection, closing any earlier one, because
                        // SaveAmpToUseSettings calls through it.
                        if (!TryOpenRecorderServiceSettingsConnection())
                        {
                            _logger.Error("TryOpenRecorderServiceSettingsConnection failed.");
                            return;
                        }

                        _logger.Debug("AddOrUpdateAmplifierNetworkInfosInDb");
                        string error;
                        bool isDbChanged;
                        // A store failure is only logged; the amplifier-to-use save still runs.
                        if (!AddOrUpdateAmplifierNetworkInfosInDb(nsi, ver, out isDbChanged, out error))
                        {
                            _logger.Error("AddOrUpdateAmplifierNetworkInfosInDb failed. Error: " + error);
                        }

                        _logger.Debug("SaveAmpToUseSettings - " + string.Format("Name: {0}, Serial: {1}, Wifi: {2}, Eth0: {3}, Eth1: {4}", ver.amplifier_name, ver.serial_number, new_wifiAddr, new_eth0Addr, new_eth1Addr));

                        error = SaveAmpToUseSettings(
                            ver.amplifier_name,
                            ver.serial_number,
                            new_wifiAddr,
                            new_eth0Addr,
                            new_eth1Addr,
                            new_usbAddr);

                        // SaveAmpToUseSettings returns null when it succeeds, which counts as success.
                        if (!string.IsNullOrEmpty(error))
                        {
                            _logger.Error("SaveAmpToUseSettings failed. Error: " + error);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ProcessStratusAmpNetworkStatusInfoForReconnect failed. Error: ", ex);
                    }
                });
            }
            catch (Exception ex2)
            {
                _logger.Error("ProcessStratusAmpNetworkStatusInfoForReconnect failed. Error: ", ex2);
            }
        }

        /// <summary>
        /// Handles a connection update for the amplifier in use. It continues only when an IP
        /// address changed, the stored firmware differs or no record exists, or the stored record
        /// has problem Wi-Fi items. It then updates the store on the dispatcher thread, saves the
        /// amplifier-to-use settings and writes the last used addresses to a text file.
        /// </summary>
        public void ProcessAmplifierConnectionUpdate(AmplifierConnectionUpdate connUpdate, AmplifierConnection cur_conn)
        {
            _logger.Debug("ProcessAmplifierConnectionUpdate");
            try
            {
                if (cur_conn == null)
                {
                    _logger.Error("RecorderProxy.AmplifierConnection is null");
                    return;
                }
                if (cur_conn.SerialNumber != connUpdate.SerialNumber)
                {
                    _logger.Error("_ProcessAmplifierConnectionUpdate failed. Received serial number (" + connUpdate.SerialNumber + ") does not match current amplifier serial number (" + cur_conn.SerialNumber + ").");
                    return;
                }

                bool ipAddressChanged = connUpdate.IsAnyIPaddressChanged(cur_conn);

                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == connUpdate.SerialNumber);

                if (unitInfo == null)
                {
                    _logger.Error("Amplifier '" + connUpdate.SerialNumber + "' not found in config DB CfgAmplifierUnitInfo table.");
                }

                bool problemInfoInDB = (unitInfo != null) && unitInfo.IsAnyProblemWifiInfoItemsInDB();
                // A missing record counts as new version info, so an unknown amplifier still
                // reaches the save below even though UpdateAmplifierNetworkInfosInDb will find
                // nothing to update.
                bool newVersionInfo = (unitInfo == null) || (unitInfo.FirmwareVersion != connUpdate.FirmwareVersion);

                // Example: same addresses, same firmware and no problem items give false, false,
                // false, and the method returns here.
                if (!ipAddressChanged && !newVersionInfo && !problemInfoInDB)
                {
                    _logger.Debug("Update Amplifier connection or Config cache not needed.");
                    return;
                }

                // Unlike the reconnect path, host info and the connection are set up on the
                // calling thread, before the dispatch.
                if (!TryGetHostInfo())
                {
                    _logger.Error("TryGetHostInfo failed.");
                    return;
                }
                if (!TryOpenRecorderServiceSettingsConnection())
                {
                    _logger.Error("TryOpenRecorderServiceSettingsConnection failed.");
                    return;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        _logger.Debug("UpdateAmplifierNetworkInfosInDb");
                        bool isDbChanged;
                        string error;
                        if (!UpdateAmplifierNetworkInfosInDb(connUpdate, out isDbChanged, out error))
                        {
                            _logger.Error("UpdateAmplifierNetworkInfosInDb failed. Error: " + error);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ProcessAmplifierConnectionUpdate failed. Error: ", ex);
                    }
                });

                _logger.Info("SaveAmpToUseSettings - " + String.Format(
                    "Name: {0}, Serial: {1}, Wifi: {2}, Eth0: {3}, Eth1: {4}",
                    connUpdate.AmplifierName,
                    connUpdate.SerialNumber,
                    connUpdate.WiFiIPV4address,
                    connUpdate.Eth0IPV4address,
                    connUpdate.Eth1IPV4address));

                // Runs after the blocking dispatcher call and regardless of whether the store
                // update succeeded. A null or empty result means success.
                string result = SaveAmpToUseSettings(
                    connUpdate.AmplifierName,
                    connUpdate.SerialNumber,
                    connUpdate.WiFiIPV4address,
                    connUpdate.Eth0IPV4address,
                    connUpdate.Eth1IPV4address,
                    connUpdate.USB_IPV4address);

                if (!string.IsNullOrEmpty(result))
                {
                    _logger.Error("SaveAmpToUseSettings failed. Error: " + result);
                }

                try
                {
                    // Built from the local application data folder plus two fixed subfolders;
                    // WriteAllText does not create folders, so a missing folder throws and is
                    // logged below.
                    string localTempPath = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Fenmerio", "Config"), "lastUsedStratusAmpConnection.txt");
                    // Four lines in a fixed order, Wi-Fi, first Ethernet, second Ethernet, USB,
                    // each ending in a newline; a null address becomes an empty line.
                    string output = connUpdate.WiFiIPV4address + "\n" +
                         connUpdate.Eth0IPV4address + "\n" +
                         connUpdate.Eth1IPV4address + "\n" +
                         connUpdate.USB_IPV4address + "\n";
                    System.IO.File.WriteAllText(localTempPath, output);
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to save lastUsedStratusAmpConnectiontxt file.", ex);
                }
            }
            catch (Exception ex2)
            {
                _logger.Error("ProcessAmplifierConnectionUpdate failed. Error: ", ex2);
            }
        }

        /// <summary>
        /// Handles a firmware version report for the amplifier in use; IsConfigDBupdateNeeded
        /// decides from the stored record, which may be null, whether the store must change, and
        /// only then is the update run on the dispatcher thread. No host info or settings
        /// connection is needed on this path.
        /// </summary>
        public void ProcessAmplifierVersionUpdate(AmplifierVersionUpdate amplifierVersionUpdate, AmplifierConnection cur_conn)
        {
            _logger.Debug("ProcessAmplifierVersionUpdate");
            try
            {
                if (cur_conn == null)
                {
                    _logger.Error("RecorderProxy.AmplifierConnection is null");
                    return;
                }
                if (cur_conn.SerialNumber != amplifierVersionUpdate.SerialNumber)
                {
                    _logger.Error("_ProcessAmplifierVersionUpdate failed. Received serial number (" + amplifierVersionUpdate.SerialNumber + ") does not match current amplifier serial number (" + cur_conn.SerialNumber + ").");
                    return;
                }

                // Looked up by the connection's serial, which equals the update's serial after the
                // check above.
                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == cur_conn.SerialNumber);

                if (!amplifierVersionUpdate.IsConfigDBupdateNeeded(unitInfo))
                {
                    _logger.Debug("AmplifierVersion Update in Config cache not needed");
                    return;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        _logger.Debug("UpdateAmplifierNetworkInfosInDb");
                        bool isDbChanged;
                        string error;
                        if (!UpdateAmplifierVersionInfoInDb(amplifierVersionUpdate, out isDbChanged, out error))
                        {
                            _logger.Error("UpdateAmplifierNetworkInfosInDb failed. Error: " + error);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("_ProcessAmplifierVersionUpdate failed. Error: ", ex);
                    }
                });
            }
            catch (Exception ex2)
            {
                _logger.Error("_ProcessAmplifierVersionUpdate failed. Error: ", ex2);
            }
        }

        /// <summary>
        /// Connects to the patient service on every call and refreshes IsDesktop each time, but
        /// fetches host info only while the cached value is null, so the first value obtained is
        /// kept for the life of this object. Any exception returns false; IsDesktop may already
        /// have been updated by then.
        /// </summary>
        public bool TryGetHostInfo()
        {
            try
            {
                IPatientServiceInfo patientServiceInfo = PatientServiceInfo.ConnectToPatientService("desktopPatientServiceInfo");
                IsDesktop = patientServiceInfo.IsDesktop();

                if (_hostInfoForStratusAmp == null)
                    _hostInfoForStratusAmp = patientServiceInfo.GetHostInfoForStratusAmp();
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to connect to Patient Service, will retry. Error: ", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each call closes the current settings connection before opening a new one. A
        /// null result from Connect counts as failure.
        /// </summary>
        public bool TryOpenRecorderServiceSettingsConnection()
        {
            try
            {
                Close();
                // The result is stored before the null check, so a null leaves the field null and
                // later pass-through calls throw.
                _stratusAmpSettings = RecorderServiceSettingsConnectionHelper.Connect();
                if (_stratusAmpSettings == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The field is assigned only when Connect returns; this Close matters only when
                // the Close at the top of the try threw.
                Close();
                _logger.Info("Unable to connect to Recorder Server Service, will retry. Error: ", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This and the other pass-through methods below need an open connection from
        /// TryOpenRecorderServiceSettingsConnection and throw a plain Exception otherwise; results
        /// come straight from the connection.
        /// </summary>
        public AmpUsbNicInfo[] GetAmplifierUsbNICsInfo()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetAmplifierUsbNICsInfo();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public bool ConfigureUsbNic(AmpUsbNicInfo nicInfo, out string errstr)
        {
            // Cleared before the connection call, which may then overwrite it with its own error
            // text.
            errstr = "";
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.ConfigureUsbNic(nicInfo, out errstr);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public AmpVersionInfo GetAmplifierVersion()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetAmplifierVersion();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public AmpStatusInfo GetAmplifierStatus()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetAmplifierStatus();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public AmpNetworkStatusInfo GetAmplifierNetworkStatus()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetAmplifierNetworkStatus();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public AmpHostInfo GetAmplifierHostInfo()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetAmplifierHostInfo();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        /// <summary>
        /// Returns true when no record has this serial, NeedsUpdate's answer when one does, and
        /// false if anything throws, so a failure never asks for an update.
        /// </summary>
        public bool IsUpdateOrAddAmpInDbAndAmpToUseNeeded(AmpNetworkStatusInfo nwSts, AmpVersionInfo ver)
        {
            try
            {
                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == ver.serial_number);

                if (unitInfo != null)
                    return unitInfo.NeedsUpdate(nwSts, ver);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("IsUpdateOrAddAmpInDbAndAmpToUseNeeded failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Rejects an empty serial or the missing_ser_no marker. A new serial is added from
        /// ConvertAsNew with the add flag true; an existing record is cloned, updated, and saved
        /// with the flag false only when Update reports a change. The result is true whenever no
        /// error text was set, apart from isDbChanged: an unchanged record returns true with
        /// isDbChanged false.
        /// </summary>
        public bool AddOrUpdateAmplifierNetworkInfosInDb(AmpNetworkStatusInfo nws, AmpVersionInfo ver, out bool isDbChanged, out string error)
        {
            isDbChanged = false;
            error = "";
            try
            {
                // A null serial_number throws here and its message becomes the error.
                if (ver.serial_number.Length == 0 || ver.serial_number == "missing_ser_no")
                {
                    error = "Serial number invalid or missing";
                    return false;
                }

                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == ver.serial_number);

                if (unitInfo == null)
                {
                    _logger.Info("Add (new) Amplifier '" + ver.serial_number + "' to CfgAmplifierUnitInfo.");
                    AmplifierUnitInfo amp = AmplifierUnitInfo.ConvertAsNew(nws, ver);
                    isDbChanged = _localConfig.PreserveState_AddOrUpdateThenSave(amp, true);
                }
                else
                {
                    // The cached record is not edited in place; changes go onto a clone that is
                    // handed to the store to save.
                    AmplifierUnitInfo amp = unitInfo.Clone<AmplifierUnitInfo>();
                    if (amp.Update(nws, ver))
                    {
                        _logger.Info("Update Amplifier '" + ver.serial_number + "' in CfgAmplifierUnitInfo.");
                        isDbChanged = _localConfig.PreserveState_AddOrUpdateThenSave(amp, false);
                    }
                }

                // The server is synced only when the local save reports a change and the patient
                // state has a dual connection.
                if (isDbChanged && _patientState.IsDualConnection)
                {
                    _logger.Info("Sync CfgAmplifierUnitInfo to server.");
                    RemoteConfigHelper.UpdateAmpUnitInfos(_patientState, _signumState);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("AddOrUpdateAmplifierNetworkInfosInDb failed. Error: ", ex);
                error = ex.Message;
            }

            return String.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Updates only an existing record; an unknown serial leaves the store untouched and still
        /// returns true, with isDbChanged false.
        /// </summary>
        public bool UpdateAmplifierNetworkInfosInDb(AmplifierConnectionUpdate connUpdate, out bool isDbChanged, out string error)
        {
            isDbChanged = false;
            error = "";
            try
            {
                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == connUpdate.SerialNumber);

                if (unitInfo != null)
                {
                    AmplifierUnitInfo amp = unitInfo.Clone<AmplifierUnitInfo>();
                    if (amp.Update(connUpdate))
                    {
                        isDbChanged = _localConfig.PreserveState_AddOrUpdateThenSave(amp, false);
                    }
                }

                if (isDbChanged && _patientState.IsDualConnection)
                {
                    RemoteConfigHelper.UpdateAmpUnitInfos(_patientState, _signumState);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("AddOrUpdateAmplifierNetworkInfosInDb failed. Error: ", ex);
                error = ex.Message;
            }

            return String.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Changes only FirmwareVersion and LastUpdated (UTC), and only when the stored firmware
        /// differs; an unknown serial or equal firmware returns true with isDbChanged false.
        /// </summary>
        public bool UpdateAmplifierVersionInfoInDb(AmplifierVersionUpdate verUpdate, out bool isDbChanged, out string error)
        {
            isDbChanged = false;
            error = "";
            try
            {
                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == verUpdate.SerialNumber);

                if (unitInfo != null)
                {
                    AmplifierUnitInfo amp = unitInfo.Clone<AmplifierUnitInfo>();
                    if (amp.FirmwareVersion != verUpdate.FirmwareVersion)
                    {
                        amp.FirmwareVersion = verUpdate.FirmwareVersion;
                        amp.LastUpdated = DateTime.UtcNow;
                        isDbChanged = _localConfig.PreserveState_AddOrUpdateThenSave(amp, false);
                    }
                }

                if (isDbChanged && _patientState.IsDualConnection)
                {
                    RemoteConfigHelper.UpdateAmpUnitInfos(_patientState, _signumState);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateAmplifierVersionInfoInDb failed. Error: ", ex);
                error = ex.Message;
            }

            return String.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Marks every Wi-Fi item of the amplifier's record as forgotten: items already true are
        /// skipped, null or false becomes true. The record is stamped with the UTC time and saved
        /// only when at least one item changed, and the server sync follows only if that save
        /// reports a change. Errors are logged, not thrown.
        /// </summary>
        public void SetAllWiFiConfigDBitemsAsForgotten(string amp_serial_number)
        {
            try
            {
                AmplifierUnitInfo unitInfo = _localConfig.AmplifierUnitsEditable
                    .FirstOrDefault(u => u.SerialNumber == amp_serial_number);

                if (unitInfo != null)
                {
                    AmplifierUnitInfo amp = unitInfo.Clone<AmplifierUnitInfo>();
                    bool needToSave = false;
                    foreach (AmplifierUnitInfoItem item in amp.UnitInfoItems)
                    {
                        if (item.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.Wifi)
                        {
                            if (item.WifiForgotten != null)
                            {
                                if ((bool)item.WifiForgotten == true)
                                {
                                    continue;
                                }
                            }
                            item.WifiForgotten = true;
                            needToSave = true;
                        }
                    }
                    if (needToSave)
                    {
                        amp.LastUpdated = DateTime.UtcNow;
                        // needToSave now holds the store's answer, which gates the server sync
                        // below.
                        needToSave = _localConfig.PreserveState_AddOrUpdateThenSave(amp, false);
                    }

                    if (needToSave && _patientState.IsDualConnection)
                    {
                        RemoteConfigHelper.UpdateAmpUnitInfos(_patientState, _signumState);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SetAllWiFiConfigDBitemsAsDeleted for " + amp_serial_number + " failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Returns null on success and an error text otherwise, so callers test with IsNullOrEmpty.
        /// Checks run in order: serial, IsDesktop, host info; a later failed check overwrites the
        /// earlier message, so with both of the last two failing the caller gets the
        /// missing-host-id text. Only when no error is set is the choice sent over the settings
        /// connection as the Amp24 device type.
        /// </summary>
        public string SaveAmpToUseSettings(string amp_name, string serial_number, string wifi_ip, string eth1_ip_address, string eth2_ip_address, string usb_ip_address)
        {
            string error = null;
            try
            {
                _logger.Info("SaveAmpToUseSettings - " +
                    "amp_name=" + amp_name +
                    ", serial_number=" + serial_number +
                    ", wifi_ip=" + wifi_ip +
                    ", eth1_ip=" + eth1_ip_address +
                    ", eth2_ip=" + eth2_ip_address +
                    ", usb_ip=" + usb_ip_address);

                // Checked first and returned at once, so this text is a fixed literal rather than
                // a localized string.
                if (serial_number.Length == 0 || serial_number == "missing_ser_no")
                {
                    return "Serial number invalid or missing";
                }

                if (!IsDesktop)
                {
                    error = Strings.AmplifierCantSaveNotAcquireString;
                }
                if (_hostInfoForStratusAmp == null)
                {
                    error = Strings.AmplifierMissingHostIdString;
                }

                // If no settings connection is open, the call below throws and the catch returns
                // the localized error with the exception message.
                if (string.IsNullOrWhiteSpace(error))
                {
                    if (!_stratusAmpSettings.SetStratusAmplifierToUse(
                                    StratusAmplifierType.StratusAmplifierType_Amp24Device,
                                    _hostInfoForStratusAmp.HostId,
                                    _hostInfoForStratusAmp.HostName,
                                    amp_name,
                                    serial_number,
                                    wifi_ip,
                                    eth1_ip_address,
                                    eth2_ip_address,
                                    usb_ip_address,
                                    out error))
                    {
                        _logger.Error("Save amplifier to use settings failed. Error: " + error);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_SaveAmpToUseSettings Failed. Error: ", ex);
                error = Strings.AmplifierSetToUseError4String + "\r\n" + ex.Message;
            }

            return error;
        }

        /// <summary>
        /// Returns the connection's result and error text unchanged.
        /// </summary>
        public bool ForgetWiFiNetwork(string serial_number, string ssid, out string errstr)
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.ForgetWiFiNetwork(serial_number, ssid, out errstr);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public string[] ScanAvailableWifi()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.ScanAvailableWifi();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public bool ConnectWifi(string ssid, string password)
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.ConnectWifi(ssid, password);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        /// <summary>
        /// Uses the host id and name passed by the caller, not the cached host info.
        /// </summary>
        public bool StopCurrentRecording(string amplifier_serial_number, Guid hostId, string hostName)
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.StopCurrentRecording(amplifier_serial_number, hostId, hostName);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        /// <summary>
        /// Returns true and the string value only when the reply exists and echoes the requested
        /// parameter type; any other reply gives false and an empty value.
        /// </summary>
        public bool GetParameterInfo(UInt16 parameter_type, out string value)
        {
            if (_stratusAmpSettings != null)
            {
                AmpParameterInfo info = _stratusAmpSettings.GetParameterInfo(parameter_type);
                if (info != null)
                {
                    if (info.parameterType == parameter_type)
                    {
                        value = info.string_value;
                        return true;
                    }
                }
                value = "";
                return false;
            }
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public bool SetParameterInfo(UInt16 parameter_type, string value)
        {
            if (_stratusAmpSettings != null)
            {
                // Only the type and string value are set on the request.
                AmpParameterInfo info = new AmpParameterInfo();
                info.parameterType = parameter_type;
                info.string_value = value;
                return _stratusAmpSettings.SetParameterInfo(info);
            }
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public List<AmpFileListInfo> GetFileListInfo(FileType fileType)
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetFileListInfo(fileType);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        /// <summary>
        /// Needs the same open connection; GetFileTransferProgress and CancelFileTransfer forward
        /// through that connection too.
        /// </summary>
        public void DownloadFilesAsync(List<AmpFileTransferInfo> fileList, string dest_folder)
        {
            if (_stratusAmpSettings != null)
                _stratusAmpSettings.DownloadFilesAsync(fileList, dest_folder);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public void UploadFilesAsync(List<AmpFileTransferInfo> fileList)
        {
            if (_stratusAmpSettings != null)
                _stratusAmpSettings.UploadFilesAsync(fileList);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public void CancelFileTransfer()
        {
            if (_stratusAmpSettings != null)
                _stratusAmpSettings.CancelFileTransfer();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public AmpFileTransferProgressInfo GetFileTransferProgress()
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.GetFileTransferProgress();
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        /// <summary>
        /// Both firmware calls pass the name and file type unchanged and return the connection's
        /// result.
        /// </summary>
        public bool ChangeFirmware(string firmware, FileType fileType)
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.ChangeFirmware(firmware, fileType);
            else
                throw new Exception("_stratusAmpSettings is null");
        }

        public bool DeleteFirmware(string firmware, FileType fileType)
        {
            if (_stratusAmpSettings != null)
                return _stratusAmpSettings.DeleteFirmware(firmware, fileType);
            else
                throw new Exception("_stratusAmpSettings is null");
        }
    }
}
