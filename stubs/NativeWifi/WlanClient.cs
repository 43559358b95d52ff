// Stand-in for Managed Wifi (ManagedWifi.dll, namespace NativeWifi), the wrapper over the Windows
// Native Wifi API (wlanapi.dll). Only the members 006's HotspotHelper and 007's WifiViewModel call. No wireless interfaces here.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanInterfaceState { NotReady = 0, Connected = 1, AdHocNetworkFormed = 2, Disconnecting = 3, Disconnected = 4, Associating = 5, Discovering = 6, Authenticating = 7 }
        public enum WlanConnectionMode { Profile = 0, TemporaryProfile, DiscoverySecure, DiscoveryUnsecure, Auto, Invalid }
        public enum Dot11BssType { Infrastructure = 1, Independent = 2, Any = 3 }
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public WlanConnectionMode wlanConnectionMode;
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
        }
        public struct WlanBssEntry { }
        public struct Dot11Ssid { public byte[] SSID; }
        public struct WlanAssociationAttributes { public Dot11Ssid dot11Ssid; }
        public struct WlanAvailableNetwork { public string profileName; public Dot11Ssid dot11Ssid; }
        [Flags]
        public enum WlanNotificationSource { None = 0, ACM = 0x08, MSM = 0x10, Security = 0x20, IHV = 0x40, All = 0xFFFF }
        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public object NotificationCode { get { return notificationCode; } }
        }
        public enum WlanReasonCode { Success = 0, UNKNOWN = 0x10001 }
        public struct WlanConnectionNotificationData { public string profileName; }
        public enum WlanProfileFlags { AllUser = 0, GroupPolicy = 1, User = 2 }
        public enum WlanGetAvailableNetworkFlags { IncludeAllAdhocProfiles = 1, IncludeAllManualHiddenProfiles = 2 }
    }

    public class WlanClient
    {
        public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);
        public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);
        public delegate void WlanReasonNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanReasonCode reasonCode);

        public class WlanInterface
        {
            /// <summary>
            /// None of the three events is ever raised in this stub.
            /// </summary>
            public event WlanNotificationEventHandler WlanNotification;
            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;
            public event WlanReasonNotificationEventHandler WlanReasonNotification;
            public Guid InterfaceGuid { get; private set; }
            public System.Net.NetworkInformation.NetworkInterface NetworkInterface { get; private set; }
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags) { return new Wlan.WlanAvailableNetwork[0]; }
            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                throw new InvalidOperationException("No wireless interface.");
            }
            public Wlan.WlanInterfaceState InterfaceState { get; private set; } = Wlan.WlanInterfaceState.Disconnected;
            public Wlan.WlanConnectionAttributes CurrentConnection { get; private set; }
            public Wlan.WlanBssEntry[] GetNetworkBssList() { return new Wlan.WlanBssEntry[0]; }
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                throw new InvalidOperationException("No wireless interface.");
            }
        }

        /// <summary>
        /// Always an empty array, so no WlanInterface is handed out, and its methods, which return
        /// empty arrays or throw, run only on an instance built directly. Managed Wifi fills this
        /// with one entry per wireless adapter on the machine.
        /// </summary>
        public WlanInterface[] Interfaces { get; } = new WlanInterface[0];
    }
}
