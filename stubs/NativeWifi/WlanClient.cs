// Stand-in for Managed Wifi (ManagedWifi.dll, namespace NativeWifi), the wrapper over the Windows
// Native Wifi API (wlanapi.dll). Only the members 006's HotspotHelper calls. No wireless interfaces here.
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
        }
        public struct WlanBssEntry { }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            public Wlan.WlanInterfaceState InterfaceState { get; private set; } = Wlan.WlanInterfaceState.Disconnected;
            public Wlan.WlanConnectionAttributes CurrentConnection { get; private set; }
            public Wlan.WlanBssEntry[] GetNetworkBssList() { return new Wlan.WlanBssEntry[0]; }
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                throw new InvalidOperationException("No wireless interface.");
            }
        }

        public WlanInterface[] Interfaces { get; } = new WlanInterface[0];
    }
}
