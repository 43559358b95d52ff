/*
 * Lists nearby wireless networks through the Native WiFi client and connects to the selected one.
 * The client is created on a worker thread, and IsWifiEnabled stays false until that succeeds or
 * whenever no adapter exists, which also disables both commands. A refresh rebuilds NetworkList on
 * a worker thread under a lock, marshals collection changes to the UI dispatcher and keeps one
 * item per SSID across all adapters. Connecting asks for a key through a PIN dialog, then on a
 * worker thread joins an open or saved network or stores a WPA2 profile holding the key;
 * per-adapter notifications later update each item's status.
 */
using ralvaTra.Patient.Data;
using log4net;
using NativeWifi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Threading;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class WifiViewModel : NotifyPropertyChanged
    {
        public Command ConnectToNetworkCommand { get; private set; }

        public Command RefreshNetworkListCommand { get; private set; }
        ObservableCollection<NetworkInterfaceItem> _networkList;
        public ObservableCollection<NetworkInterfaceItem> NetworkList { get { return _networkList; } }

        /// <summary>
        /// Dialog view model whose Key is read after the PIN dialog to decide how to connect.
        /// </summary>
        EnterKeyViewModel _enterKey;

        /// <summary>
        /// Parallel to _networkList: the SSID at each index belongs to the item at the same index,
        /// which is how duplicates are merged.
        /// </summary>
        List<string> _ssidList;

        public WifiViewModel()
        {
            _enterKey = new EnterKeyViewModel();
            _ssidList = new List<string>();
            ConnectToNetworkCommand = new Command(_CanConnect, _ExecuteConnect);
            RefreshNetworkListCommand = new Command(_CanRefreshList, _ExecuteRefreshList);
            _networkList = new ObservableCollection<NetworkInterfaceItem>();
            _DetectWireless();
        }

        #region methods
        void _DetectWireless()
        {
            //  Initialize a new WlanClient object
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A failure is logged and leaves _client null, which keeps IsWifiEnabled
                    // false.
                    _client = new WlanClient();
                }
                catch(Exception ex)
                {

                    _logger.Error(ex);
                }
                try
                {
                    // Tells bindings to re-read IsWifiEnabled once creation has been tried; any
                    // error raised here is ignored.
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        _SendPropertyChanged("IsWifiEnabled");
                    });
                }
                catch
                {

                }
            });
        }

        private void _RefreshTimerTick(object sender, EventArgs e)
        {

        }
        #region commands

        bool _CanRefreshList()
        {
            return IsWifiEnabled;
        }
        void _ExecuteRefreshList()
        {
            // The selection is cleared because the refresh replaces every item.
            SelectedNetwork = null;
            _RefreshNetworkList();
        }

        bool _CanConnect()
        {
            if (!IsWifiEnabled)
                return false;
            if (SelectedNetwork == null)
                return false;
            return true;
        }

        /// <summary>
        /// GUIDs of adapters that already have handlers, so repeated connects don't attach the
        /// notification handlers twice.
        /// </summary>
        List<Guid> _subscribedInterfaces = new List<Guid>();
        void _SubscribeToInterfaceEvents(WlanClient.WlanInterface wlanInterface)
        {
            if (wlanInterface == null)
                return;
            if (_subscribedInterfaces.Contains(wlanInterface.InterfaceGuid))
                return;
            _subscribedInterfaces.Add(wlanInterface.InterfaceGuid);
            wlanInterface.WlanConnectionNotification += Interface_WlanConnectionNotification;
            wlanInterface.WlanNotification += Interface_WlanNotification;
            wlanInterface.WlanReasonNotification += Interface_WlanReasonNotification;
        }

        void _ExecuteConnect()
        {
            try
            {
                // The key prompt is shown before the worker task that reads _enterKey.Key.
                ServiceContainer.Current.GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.ValidatePinDialog", "ralvaTra.Acquire.Controls", _enterKey, 0.9);
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var networkName = SelectedNetwork.SSID;
                        var addressBytes = SelectedNetwork.Interface.NetworkInterface.GetPhysicalAddress().GetAddressBytes();
                        var macAdd = "";
                        for (int i = 0; i < addressBytes.Length; i++)
                        {
                            macAdd += addressBytes[i].ToString("X2");
                            if (i < addressBytes.Length - 1)
                                macAdd += "-";
                        }
                        var ssidHex = "";
                        // Hex form of the SSID for the profile's hex element, skipping zero bytes;
                        // e.g. bytes 0x4C 0x61 0x62 followed by zero padding give "4C6162".
                        foreach (var ss in SelectedNetwork.Network.dot11Ssid.SSID)
                        {
                            if (ss != 0)
                                ssidHex += ss.ToString("X2");
                        }
                        // Handlers are attached before connecting so this connection's
                        // notifications are received.
                        _SubscribeToInterfaceEvents(SelectedNetwork.Interface);
                        var key = _enterKey.Key;
                        if (string.IsNullOrEmpty(key))
                        {
                            // A network with no saved profile is joined as an open network through a
                            // temporary profile, so no profile is required or stored; otherwise the
                            // saved profile is used; make sure the name of the network is correct.
                            if (string.IsNullOrEmpty(SelectedNetwork.ProfileName))
                            {
                                // Temporary open profile named after the SSID, with the SSID given
                                // both as hex and as escaped name and with no authentication or
                                // encryption.
                                string openXml = String.Format(@"<?xml version=""1.0""?><WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1""><name>{1}</name><SSIDConfig><SSID><hex>{0}</hex><name>{1}</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>auto</connectionMode><MSM><security><authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption></security></MSM></WLANProfile>",
                                ssidHex, SecurityElement.Escape(networkName));
                                SelectedNetwork.Interface.Connect(NativeWifi.Wlan.WlanConnectionMode.TemporaryProfile, Wlan.Dot11BssType.Any, openXml);
                            }
                            else
                                SelectedNetwork.Interface.Connect(NativeWifi.Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, networkName);
                        }
                        else
                        {
                            // Proper profile is required, will depend on encyrption.
                            string xml = String.Format(@"<?xml version=""1.0""?><WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1""><name>{1}</name><SSIDConfig><SSID><hex>{0}</hex><name>{1}</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>auto</connectionMode><MSM><security><authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>{2}</keyMaterial></sharedKey></security></MSM></WLANProfile>",
                            ssidHex, SecurityElement.Escape(networkName), SecurityElement.Escape(key));
                            // The profile is named after the SSID and carries the key as a plain
                            // WPA2-PSK passphrase with AES. It is stored for all users,
                            // overwriting a profile of the same name, and then connected to by
                            // that name. Name and key are XML-escaped so characters such as & or <
                            // keep the profile valid.
                            SelectedNetwork.Interface.SetProfile(NativeWifi.Wlan.WlanProfileFlags.AllUser, xml, true);
                            SelectedNetwork.Interface.Connect(NativeWifi.Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, networkName);
                        }
                    }
                    catch(Exception ex)
                    {
                        // Failures in the connect task are only logged; progress is reported later
                        // through the adapter notifications.
                        _logger.Error(nameof(_ExecuteConnect) +".Task", ex);
                    }
                });
  
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Reason and general notifications are only logged, at debug and info level respectively.
        /// </summary>
        private void Interface_WlanReasonNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanReasonCode reasonCode)
        {
            _logger.Debug("Interface_WlanReasonNotification: " + notifyData.NotificationCode.ToString() + ":" + reasonCode.ToString());
        }

        private void Interface_WlanNotification(Wlan.WlanNotificationData notifyData)
        {
            _logger.Info("Interface_WlanNotification: " + notifyData.notificationSource.ToString() + ":" + notifyData.NotificationCode?.ToString());
        }

        private void Interface_WlanConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            _logger.Debug("Interface_WlanConnectionNotification: " + notifyData.NotificationCode.ToString());
            // Items are matched by profile name, so only networks with a saved profile get a
            // status; the notification code's text becomes the status.
            foreach (var it in NetworkList)
            {
                if (it.ProfileName == connNotifyData.profileName)
                {
                    it.ConnectionStatus = notifyData.NotificationCode.ToString();
                }
            }
        }

        #endregion
        #endregion
        #region properties

        public Boolean IsWifiEnabled
        {
            get
            {
                try
                {
                    // True only when the client exists and reports at least one adapter; an
                    // exception while reading the adapters is logged and counts as false.
                    return _client != null && _client.Interfaces != null && _client.Interfaces.Length > 0;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                return false;
            }
        }
        WlanClient.WlanInterface _GetConnectedInterface()
        {
            if (!IsWifiEnabled)
                return null;
            foreach (var it in _client.Interfaces)
            {
                // Returns the first adapter in the connected state, or null if none is connected.
                if (it.InterfaceState == Wlan.WlanInterfaceState.Connected)
                    return it;
            }
            return null;
        }
        public Boolean IsConnected
        {
            get
            {
                return _GetConnectedInterface() != null;
            }
        }

        /// <summary>
        /// Checks for an adapter first, as the refresh command's CanExecute does, before the
        /// refresh reads the client's adapters.
        /// </summary>
        public void StartRefreshNetworkList()
        {
            if (IsWifiEnabled)
            {
                _RefreshNetworkList();
            }
        }

        readonly object _refreshLock = new object();

        private void _RefreshNetworkList()
        {
            Task.Factory.StartNew(() =>
            {
                // The lock keeps two refreshes from interleaving their clear and add steps on the
                // shared lists.
                lock (_refreshLock)
                try
                {
                    // The bound collection is changed only on the UI dispatcher, and Invoke waits,
                    // so the clear finishes before any item is added.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _networkList.Clear();
                    });
                    _ssidList.Clear();
                    foreach (WlanClient.WlanInterface wlanIface in _client.Interfaces)
                    {
                        Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                        foreach (Wlan.WlanAvailableNetwork network in networks)
                        {
                            var ssid = GetSSID(network.dot11Ssid.SSID);
                            bool isConnected = false;
                            if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                            {
                                try
                                {
                                    // An entry counts as connected when the adapter's current
                                    // association has the same SSID; if reading the current
                                    // connection throws, the error is logged and the entry counts
                                    // as not connected.
                                    isConnected = GetSSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid.SSID) == 
                                        GetSSID(network.dot11Ssid.SSID)
                                        && wlanIface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected;
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex);
                                }
                            }
                            var indexOfSSid = _ssidList.IndexOf(ssid);
                            // An SSID already seen, on this or another adapter, adds no second
                            // item; the existing item's IsConnected is overwritten, so the last
                            // entry for that SSID decides.
                            if (indexOfSSid >= 0)
                            {
                                _networkList[indexOfSSid].IsConnected = isConnected;
                                continue;
                            }

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _networkList.Add(new NetworkInterfaceItem(network, wlanIface) { IsConnected = isConnected });
                            });
                            // Appended right after the item so both lists keep matching indexes.
                            _ssidList.Add(ssid);
                        }
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex);
                }
            });
        }

        public static string GetSSID(byte[] ssid)
        {
            // Decodes as ASCII and removes every zero byte, so padding after the SSID disappears;
            // bytes above 127 decode as '?'.
            return Encoding.ASCII.GetString(ssid, 0, ssid.Length).Replace("\0", "");
        }

        static ILog _logger = LogManager.GetLogger(typeof(WifiViewModel));
        NetworkInterfaceItem _selectedNetwork;
        public NetworkInterfaceItem SelectedNetwork
        {
            get
            {
                return _selectedNetwork;
            }
            set
            {
                _selectedNetwork = value;
                _SendPropertyChanged(nameof(SelectedNetwork));
            }
        }

        WlanClient _client;
        #endregion

        internal static void StopRefreshNetworkList()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
    /// <summary>
    /// One available-network entry together with the adapter it was seen on; SSID and ProfileName
    /// are read from that entry on each access.
    /// </summary>
    public class NetworkInterfaceItem : NotifyPropertyChanged
    {
        string _connectionStatus;
        public NativeWifi.Wlan.WlanAvailableNetwork Network { get; private set; }
        public NativeWifi.WlanClient.WlanInterface Interface { get; private set; }
        public string SSID
        {
            get
            {
                return WifiViewModel.GetSSID(Network.dot11Ssid.SSID);
            }
        }

        public String ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            set
            {
                _connectionStatus = value;
                // Only the exact texts "Connected" and "Disconnected" change IsConnected; any
                // other status leaves it unchanged.
                if(value == "Connected")
                    IsConnected = true;
                else if(value == "Disconnected")
                    IsConnected = false;
                _SendPropertyChanged(nameof(ConnectionStatus));
            }
        }

        public string ProfileName
        {
            get
            {
                return Network.profileName;
            }
        }

        bool _isConnected;
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                _isConnected = value;
                _SendPropertyChanged(nameof(IsConnected));
            }
        }

        public NetworkInterfaceItem(NativeWifi.Wlan.WlanAvailableNetwork network, NativeWifi.WlanClient.WlanInterface wlanInterface)
        {
            Network = network;
            Interface = wlanInterface;
        }
    }
}
