/*
 * Models an amplifier unit and its network interfaces as data-contract objects, and keeps them in
 * step with what the amplifier reports. AmplifierUnitInfo holds version fields plus an
 * AmplifierUnitInfoItems collection of per-interface entries. ConvertAsNew builds a unit from a
 * network status and version report, and NeedsUpdate tests whether such a report differs from the
 * stored unit. The two Update overloads merge a report or a connection update into the unit,
 * stamping LastUpdated only when something changed. Items are never removed: stale WiFi items are
 * soft-deleted via IsDeleted, and every lookup by type, name or SSID skips deleted items.
 * GetAsAmplifierConnectionObject flattens the live items into one connection record, while
 * AmplifierVersionUpdate carries version data alone.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.SelraLor;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Joins the settings framework through ISettingsInfo; equality covers every stored field,
    /// while the hash uses only AmplifierUnitId.
    /// </summary>
    [DataContract]
    public class AmplifierUnitInfo : SignumDataBase, ISettingsInfo
    {
        /// <summary>
        /// The setter discards any value, so this id always mirrors AmplifierUnitId, including
        /// after deserialization.
        /// </summary>
        public Guid UniqueId { get => AmplifierUnitId; set { } }

        #region Update From SDK

        /// <summary>
        /// EmitDefaultValue=false leaves this out of serialized output while it is null; either
        /// Update overload sets it when it reports a change.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastUpdated { get; set; }

        #endregion

        #region Utilities

        /// <summary>
        /// The display name is the serial number itself, so it stays null until SerialNumber is
        /// set.
        /// </summary>
        public string Name { get { return this.SerialNumber; } }

        #endregion


        public Guid InfoType { get => InfoTypes.AmplifierUnitInfo; }

        #region IInfoBase implementation

        /// <summary>
        /// The explicit interface form returns the id as text in the hyphenated "d" format, 32 hex
        /// digits grouped 8-4-4-4-12.
        /// </summary>
        string IInfoBase.UniqueId { get { return this.AmplifierUnitId.ToString("d"); } }

        /// <summary>
        /// Has no work to do before settings are applied.
        /// </summary>
        public void PreApply()
        {
        }
        #endregion

        [DataMember]
        public Guid AmplifierUnitId { get; set; }

        [DataMember]
        public string AmplifierType { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Holds the per-interface entries, soft-deleted ones included, and lookups filter on
        /// IsDeleted. A plain constructor leaves it null, so ConvertAsNew assigns a fresh
        /// collection.
        /// </summary>
        [DataMember]
        public AmplifierUnitInfoItems UnitInfoItems { get; set; }

        [DataMember]
        public string VersionsFPGAs { get; set; }

        /// <summary>
        /// Compares every field including LastUpdated, so two otherwise equal units differ once one
        /// has been updated. Items are compared through AmplifierUnitInfoItems.Equals, which pairs
        /// them by nic id regardless of order.
        /// </summary>
        public override bool Equals(object obj)
        {
            AmplifierUnitInfo target = obj as AmplifierUnitInfo;
            if (target == null) return false;
            if (this == target) return true; // same ref
            if (this.GetType() != target.GetType()) return false;
            if (this.AmplifierUnitId != target.AmplifierUnitId) return false;
            if (this.AmplifierType != target.AmplifierType) return false;
            if (this.SerialNumber != target.SerialNumber) return false;
            if (this.FirmwareVersion != target.FirmwareVersion) return false;
            if (this.VersionsFPGAs != target.VersionsFPGAs) return false;
            if (this.LastUpdated != target.LastUpdated) return false;
            if (!this.UnitInfoItems.Equals(target.UnitInfoItems)) return false;

            return true;
        }

        /// <summary>
        /// Hashes only AmplifierUnitId; instances equal under Equals always share that id, so the
        /// hash agrees with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return AmplifierUnitId.GetHashCode();
        }

        /// <summary>
        /// Gives "serial - type"; for example serial A1 with type X yields "A1 - X".
        /// </summary>
        public override string ToString()
        {
            return SerialNumber + " - " + AmplifierType;
        }

        #region Class Conversions

        #region To Amplifier Connection String

        /// <summary>
        /// Builds a connection record from live items. Address comes from a non-deleted WiFi item
        /// not marked forgotten (null counts as not forgotten), Address1 and Address2 from the
        /// first two Ethernet items sorted by NicName, and Address3 from the first USB Ethernet
        /// item. Any slot without a matching item stays null.
        /// </summary>
        public AmplifierConnection GetAsAmplifierConnectionObject()
        {
            var wifi = UnitInfoItems.Where(i => !i.IsDeleted && i.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.WiFi && i.WifiForgotten != true).ToArray();

            // Several usable WiFi items are only logged; the first one in collection order is
            // still used.
            if (wifi.Length > 1)
            {
                _logger.Error($"More than one Wifi found for amplifier {this.SerialNumber} - this is currently not supported");
            }

            AmplifierUnitInfoItem wifiInfoItem = null;

            if (wifi.Length >= 1)
            {
                wifiInfoItem = wifi[0];
            }

            // Sorting by NicName fixes the slot order: eth0 and eth1 map to Address1 and Address2,
            // and a third Ethernet item gets no slot.
            var eth = UnitInfoItems.Where(i => !i.IsDeleted && i.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.Ethernet).OrderBy(o => o.NicName).ToArray();

            String eth0IP = eth.Length >= 1 ? eth[0].IPV4 : null;
            String eth1IP = eth.Length >= 2 ? eth[1].IPV4 : null;
            var usb = UnitInfoItems.FirstOrDefault(i => !i.IsDeleted && i.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.USBEthernet);

            var conn = new AmplifierConnection
            {
                AmplifierName = this.AmplifierType + " | " + this.SerialNumber,
                Address = wifiInfoItem?.IPV4,
                Address1 = eth0IP,
                Address2 = eth1IP,
                Address3 = usb?.IPV4,
                SerialNumber = this.SerialNumber
            };

            return conn;
        }

        #endregion
        #endregion

        /// <summary>
        /// here we do not compare SSID for changes, since empty strings can not
        /// currently be sent as SSID while disconnected.
        /// </summary>
        /// <param name="nwSts"></param>
        /// <param name="ver"></param>
        /// <returns></returns>
        public bool NeedsUpdate(AmpNetworkStatusInfo nwSts, AmpVersionInfo ver)
        {
            // NOTE - we currently compare only firmware version, not the amplifier type
            if (this.FirmwareVersion != ver.firmware_version)
            {
                return true;
            }

            // WiFi is checked only when the status reports a non-negative wifi_status and a
            // non-empty SSID. A live stored item must match that SSID and the status must carry a
            // WiFi entry. In that case a changed IP, or WifiForgotten being null or true, needs an
            // update. A reported SSID with no stored item does not trigger an update here.
            if (nwSts.wifi_status >= 0 && nwSts.wifi_ssid.Length > 0)
            {
                var wifiitem = this.UnitInfoItems.FirstOrDefault(i => !i.IsDeleted && i.WifiSSID == nwSts.wifi_ssid);
                AmpNetworkStatusItem n;
                bool foundNetwriggItem = nwSts.GetWiFiItem(out n);
                // Misc.GetIPaddress yields the same string form that ConvertAsNew stores in IPV4,
                // so the two compare directly.
                var newip = foundNetwriggItem ? Misc.GetIPaddress(n.ip) : null;

                if (wifiitem != null && foundNetwriggItem && (wifiitem.IPV4 != newip || wifiitem.WifiForgotten != false))
                {
                    return true;
                }
            }

            // Each reported Ethernet interface must have a live stored item with the same NicName
            // and the same IP. Stored items the amplifier no longer reports do not trigger an
            // update.
            var ethitems = this.UnitInfoItems.Where(i => !i.IsDeleted && i.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.Ethernet).ToArray();
            var networks = nwSts.network_infos.Where(n => n.GetNetworkType() == AmpNetworkType.Ethernet).ToArray();

            for (int i = 0; i < networks.Length; i++)
            {
                AmpNetworkStatusItem nwItem = networks[i];
                var enic = ethitems.FirstOrDefault(d => !d.IsDeleted && d.NicName == nwItem.name);

                if (enic == null)
                {
                    return true;
                }

                if (enic.IPV4 != Misc.GetIPaddress(nwItem.ip))
                {
                    return true;
                }
            }

            var usb0item = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.USBEthernet);
            // USB is compared only when the status reports a USB address; a missing report never
            // needs an update, even if a stored item exists.
            var usbipv4 = nwSts.GetUSBEthernetIPaddr();

            if (usbipv4 != null)
            {
                if (usb0item == null)
                {
                    return true;
                }

                if (usb0item.IPV4 != usbipv4)
                {
                    return true;
                }
            }

            // Reached only when firmware and every reported interface match the stored data.
            return false;
        }

        /// <summary>
        /// Creates a unit with a fresh id and copies name, serial and firmware from the version
        /// report; VersionsFPGAs and LastUpdated stay unset. Each reported interface becomes an
        /// item, except WiFi entries while WiFi is not connected, or while it is connected with a
        /// blank SSID.
        /// </summary>
        public static AmplifierUnitInfo ConvertAsNew(AmpNetworkStatusInfo nws, AmpVersionInfo ver)
        {
            var newInfo = new AmplifierUnitInfo()
            {
                AmplifierUnitId = Guid.NewGuid(),
                AmplifierType = ver.amplifier_name,
                SerialNumber = ver.serial_number,
                FirmwareVersion = ver.firmware_version
            };

            newInfo.UnitInfoItems = new AmplifierUnitInfoItems();

            bool iswifiConnected = nws.IsWifiConnected();

            foreach (var n in nws.network_infos)
            {
                // The item is built before the WiFi checks, so a reported interface with a blank
                // name throws even when it would be skipped.
                var nwk = AmplifierUnitInfoItem.ConvertAsNew(newInfo.AmplifierUnitId, n, nws.wifi_ssid);

                if (n.GetNetworkType() == AmpNetworkType.WiFi && !iswifiConnected)
                {
                    continue;
                }
                else if (n.GetNetworkType() == AmpNetworkType.WiFi && iswifiConnected)
                {
                    if (!string.IsNullOrWhiteSpace(nwk.WifiSSID))
                    {
                        newInfo.UnitInfoItems.Add(nwk);
                    }
                    else
                    {
                        _logger.Error("ConvertAsNew - WiFi state is connected but WifiSSID is empty");
                        continue;
                    }
                }
                else
                {
                    newInfo.UnitInfoItems.Add(nwk);
                }
            }

            return newInfo;
        }

        /// <summary>
        /// Updates the unit from the amplifier's version and network status.
        /// </summary>
        /// <param name="nws"></param>
        /// <param name="ver"></param>
        /// <returns></returns>
        public bool Update(AmpNetworkStatusInfo nws, AmpVersionInfo ver)
        {
            // Each version field is overwritten only when it differs, so changed stays false for
            // an identical report.
            bool changed = false;
            if (this.AmplifierType != ver.amplifier_name)
            {
                this.AmplifierType = ver.amplifier_name;
                changed = true;
            }

            if (this.SerialNumber != ver.serial_number)
            {
                this.SerialNumber = ver.serial_number;
                changed = true;
            }

            if (this.FirmwareVersion != ver.firmware_version)
            {
                this.FirmwareVersion = ver.firmware_version;
                changed = true;
            }

            if (this.VersionsFPGAs != ver.versions_fpgas)
            {
                this.VersionsFPGAs = ver.versions_fpgas;
                changed = true;
            }

            AmplifierUnitInfoItem dbNic;

            // Merges each reported interface: a new item is added when no live match exists,
            // otherwise the IP is updated in place. Stored items absent from the report are left
            // untouched, and interface types outside the three cases are ignored.
            foreach (var nic in nws.network_infos)
            {
                var ip = Misc.GetIPaddress(nic.ip);
                switch (nic.GetNetworkType())
                {
                    case Toolbox.Utils.SelraLor.AmpNetworkType.WiFi:
                        // WiFi is merged only while connected with a non-blank SSID. Matching is
                        // by SSID, so joining a different network adds a second WiFi item rather
                        // than replacing the first.
                        if (string.IsNullOrWhiteSpace(nws.wifi_ssid) || !nws.IsWifiConnected())
                        {
                            break;
                        }
                        dbNic = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.WiFi && u.WifiSSID == nws.wifi_ssid);
                        if (dbNic == null)
                        {
                            var newNIC = AmplifierUnitInfoItem.ConvertAsNew(this.AmplifierUnitId, nic, nws.wifi_ssid);
                            this.UnitInfoItems.Add(newNIC);
                            changed = true;
                        }
                        else
                        {
                            if(dbNic.IPV4 != ip)
                            {
                                dbNic.IPV4 = ip;
                                changed = true;
                            }

                            // Seeing the network connected clears the forgotten flag, including a
                            // null one, and that counts as a change.
                            if(dbNic.WifiForgotten != false)
                            {
                                dbNic.WifiForgotten = false;
                                changed = true;
                            }
                        }
                        break;
                    case AmpNetworkType.Ethernet:
                        // Ethernet items are matched by interface name, so eth0 and eth1 stay
                        // separate items.
                        dbNic = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.Ethernet && u.NicName == nic.name);
                        if (dbNic == null)
                        {
                            var newNIC = AmplifierUnitInfoItem.ConvertAsNew(this.AmplifierUnitId, nic, null);
                            this.UnitInfoItems.Add(newNIC);
                            changed = true;
                        }
                        else
                        {
                            if (dbNic.IPV4 != ip)
                            {
                                dbNic.IPV4 = ip;
                                changed = true;
                            }
                        }
                        break;
                    case AmpNetworkType.USBEthernet:
                        // Only one USB Ethernet item is kept, and it matches regardless of name.
                        dbNic = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.USBEthernet);
                        if (dbNic == null)
                        {
                            var newNIC = AmplifierUnitInfoItem.ConvertAsNew(this.AmplifierUnitId, nic, null);
                            this.UnitInfoItems.Add(newNIC);
                            changed = true;
                        }
                        else
                        {
                            if (dbNic.IPV4 != ip)
                            {
                                dbNic.IPV4 = ip;
                                changed = true;
                            }
                        }
                        break;
                }
            }

            // The timestamp is UTC and is set only on a change, so repeating the same report
            // leaves LastUpdated as it was.
            if (changed)
            {
                this.LastUpdated = DateTime.UtcNow;
            }
            return changed;
        }

        /// <summary>
        /// Updates the unit from a connection update.
        /// </summary>
        /// <param name="connUpdate"></param>
        /// <returns></returns>
        public bool Update(AmplifierConnectionUpdate connUpdate)
        {
            // Only serial and firmware come from a connection update; AmplifierType and
            // VersionsFPGAs keep their stored values.
            bool changed = false;

            if (this.SerialNumber != connUpdate.SerialNumber)
            {
                this.SerialNumber = connUpdate.SerialNumber;
                changed = true;
            }

            if (this.FirmwareVersion != connUpdate.FirmwareVersion)
            {
                this.FirmwareVersion = connUpdate.FirmwareVersion;
                changed = true;
            }

            // WIFI
            if (!string.IsNullOrWhiteSpace(connUpdate.WifiSSID))
            {
                // Each address is merged only when non-blank, so an empty field never clears a
                // stored IP. Interface names are fixed (wlan0, eth0, eth1, usb0), and |= lets
                // every present address be merged even after an earlier change.
                changed |= _AddOrUpdateItem(AmpNetworkType.WiFi, connUpdate.WiFiIPV4address, "wlan0", connUpdate.WifiSSID);
            }

            // ETH0
            if (!string.IsNullOrWhiteSpace(connUpdate.Eth0IPV4address))
            {
                changed |= _AddOrUpdateItem(AmpNetworkType.Ethernet, connUpdate.Eth0IPV4address, "eth0", null);
            }

            // ETH1
            if (!string.IsNullOrWhiteSpace(connUpdate.Eth1IPV4address))
            {
                changed |= _AddOrUpdateItem(AmpNetworkType.Ethernet, connUpdate.Eth1IPV4address, "eth1", null);
            }

            // USB
            if (!string.IsNullOrWhiteSpace(connUpdate.USB_IPV4address))
            {
                changed |= _AddOrUpdateItem(AmpNetworkType.USBEthernet, connUpdate.USB_IPV4address, "usb0", null);
            }

            // Check existing WIFI items in db for 0.0.0.0... 
            // Somehow we can get into @bad@ state and thereafter send SDK new items with ip=0.0.0.0 ... we quickly recover this - however we need to remove this orphan data here
            if (IsAnyProblemWifiInfoItemsInDB())
            {
                // Matching items are soft-deleted rather than removed. They stay in the collection
                // and in equality comparisons, but drop out of every lookup.
                var badWifiItems = this.UnitInfoItems.Where(i => !i.IsDeleted && i.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.WiFi && i.IPV4 == "0.0.0.0" && string.IsNullOrWhiteSpace(i.WifiSSID)).ToArray();
                foreach (var badWifiItem in badWifiItems)
                {
                    badWifiItem.IsDeleted = true;
                    changed = true;
                }
            }

            if (changed)
            {
                this.LastUpdated = DateTime.UtcNow;
            }
            return changed;
        }

        public bool IsAnyProblemWifiInfoItemsInDB()
        {
            return this.UnitInfoItems.Count(i => !i.IsDeleted && i.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.WiFi && i.IPV4 == "0.0.0.0" && string.IsNullOrWhiteSpace(i.WifiSSID)) > 0;
        }

        /// <summary>
        /// Finds the live item for the type: WiFi by SSID, Ethernet by name, USB Ethernet by type
        /// alone. It adds a new item when none exists, otherwise it updates the IP, and returns
        /// whether anything changed. Any other type returns false without touching the collection.
        /// </summary>
        protected bool _AddOrUpdateItem(AmpNetworkType nicType, string ip, string nic_name, string wifi_ssid)
        {
            AmplifierUnitInfoItem infoItem;

            AmpNetworkType nicTypeToCreate;

            if (nicType == AmpNetworkType.WiFi)
            {
                infoItem = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.WiFi && u.WifiSSID == wifi_ssid);
                nicTypeToCreate = AmpNetworkType.WiFi;
            }
            else if (nicType == AmpNetworkType.Ethernet)
            {
                infoItem = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.Ethernet && u.NicName == nic_name);
                nicTypeToCreate = AmpNetworkType.Ethernet;
            }
            else if (nicType == AmpNetworkType.USBEthernet)
            {
                infoItem = this.UnitInfoItems.FirstOrDefault(u => !u.IsDeleted && u.GetNetworkType() == AmplifierUnitInfoItem.NetworkType.USBEthernet);
                nicTypeToCreate = AmpNetworkType.USBEthernet;
            }
            else
            {
                return false;
            }

            if (infoItem == null)
            {
                // ConvertAsNew throws on a blank nic_name; the callers above always pass a fixed
                // name.
                var newItem = AmplifierUnitInfoItem.ConvertAsNew(this.AmplifierUnitId, nicTypeToCreate, ip, nic_name, wifi_ssid);

                if (nicTypeToCreate == AmpNetworkType.WiFi)
                {
                    if (ip == "0.0.0.0" || string.IsNullOrWhiteSpace(wifi_ssid))
                    {
                        // skip creating of a Wifi item
                        // this is needed since somehow we can get into @bad@ condition
                        // and thereafter send SDK new items with ip=0.0.0.0 ... we quickly recover this - however we do not want to receive these bad items...
                        return false;
                    }
                }

                this.UnitInfoItems.Add(newItem);
                return true;
            }
            else
            {
                bool changed = false;
                if (infoItem.IPV4 != ip)
                {
                    infoItem.IPV4 = ip;
                    changed = true;
                }

                // A found item whose WifiForgotten is null or true is reset to false, which counts
                // as a change.
                if (!string.IsNullOrWhiteSpace(wifi_ssid)) // update forgotten status ONLY for wifi items!
                {
                    if (infoItem.WifiForgotten != false)
                    {
                        infoItem.WifiForgotten = false;
                        changed = true;
                    }
                }

                return changed;
            }
        }

        /// <summary>
        /// A static log4net logger shared by the static ConvertAsNew and the instance methods.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(AmplifierUnitInfo));

    }

    /// <summary>
    /// A collection of interface items; the sequence constructor appends the given items to the
    /// base _elements list.
    /// </summary>
    [DataContract]
    public class AmplifierUnitInfoItems : ACollectionBase<AmplifierUnitInfoItem>
    {

        #region Creation
        public AmplifierUnitInfoItems() { }

        public AmplifierUnitInfoItems(IEnumerable<AmplifierUnitInfoItem> items)
        {
            _elements.AddRange(items);
        }

        #endregion

        /// <summary>
        /// Equal when both lists are null, or both hold the same number of items and each item here
        /// has a field-equal match by AmplifierUnitNicId. Order is ignored, so [A,B] equals [B,A].
        /// </summary>
        public override bool Equals(object obj)
        {
            AmplifierUnitInfoItems target = obj as AmplifierUnitInfoItems;
            if (target == null) return false;
            if (this == target) return true; // same ref
            if (this.GetType() != target.GetType()) return false;

            if ((_elements != null && target._elements == null) || (_elements == null && target._elements != null)) return false;

            if(_elements != null && target._elements != null)
            {
                if (this._elements.Count != target._elements.Count) return false;

                foreach(var item in this._elements)
                {
                    var matchingItem = target._elements.FirstOrDefault(i => i.AmplifierUnitNicId == item.AmplifierUnitNicId);
                    if (matchingItem == null) return false; //not found
                    if (!item.Equals(matchingItem)) return false;
                }

            }

            return true;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// One network interface of a unit, linked to it by AmplifierUnitId; NicType holds the raw
    /// integer of NetworkType.
    /// </summary>
    [DataContract]
    public class AmplifierUnitInfoItem
    {
        /// <summary>
        /// Values mirror the integer stored in NicType; Wifi is an alias with the same value 1 as
        /// WiFi.
        /// </summary>
        public enum NetworkType
        {
            Ethernet = 0,
            WiFi = 1,
            USBEthernet = 2,
            Wifi = WiFi
        }


        [DataMember]
        public Guid AmplifierUnitNicId { get; set; }

        [DataMember]
        public Guid AmplifierUnitId { get; set; }

        [DataMember]
        public int NicType { get; set; }

        [DataMember]
        public string IPV4 { get; set; }

        [DataMember]
        public string NicName { get; set; }

        [DataMember]
        public string WifiSSID { get; set; }

        /// <summary>
        /// Nullable. GetAsAmplifierConnectionObject hides an item only when this is true, while
        /// NeedsUpdate and Update treat null like true and reset it to false.
        /// </summary>
        [DataMember]
        public bool? WifiForgotten { get; set; }

        /// <summary>
        /// Soft-delete flag: deleted items stay in the collection but are skipped by lookups.
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// A plain cast, so a NicType outside 0 to 2 yields an unnamed enum value.
        /// </summary>
        public NetworkType GetNetworkType()
        {
            return (NetworkType)NicType;
        }

        public string NicTypeName
        {
            get
            {
                switch (GetNetworkType())
                {
                    case NetworkType.Ethernet:
                        return "Ethernet";
                    case NetworkType.WiFi:
                        return "WiFi";
                    case NetworkType.USBEthernet:
                        return "USB Ethernet";
                    default:
                        // Reached for any NicType other than 0, 1 or 2.
                        return null;
                }
            }
        }

        /// <summary>
        /// Compares every stored field, IsDeleted included, so a soft-deleted copy is not equal to
        /// its live version.
        /// </summary>
        public override bool Equals(object obj)
        {
            AmplifierUnitInfoItem target = obj as AmplifierUnitInfoItem;
            if (target == null) return false;
            if (this == target) return true; // same ref
            if (this.GetType() != target.GetType()) return false;
            if (this.AmplifierUnitNicId != target.AmplifierUnitNicId) return false;
            if (this.AmplifierUnitId != target.AmplifierUnitId) return false;
            if (this.NicType != target.NicType) return false;
            if (this.IPV4 != target.IPV4) return false;
            if (this.NicName != target.NicName) return false;
            if (this.WifiSSID != target.WifiSSID) return false;
            if (this.WifiForgotten != target.WifiForgotten) return false;
            if (this.IsDeleted != target.IsDeleted) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds an item from a reported interface and throws on a blank name. It keeps the
        /// reported type number, converts the IP with Misc.GetIPaddress and keeps the SSID only for
        /// WiFi. The item starts neither forgotten nor deleted.
        /// </summary>
        public static  AmplifierUnitInfoItem ConvertAsNew(Guid amplifierUnitId, AmpNetworkStatusItem nic, string wifi_ssid)
        {
            if (string.IsNullOrWhiteSpace(nic.name))
            {
                throw new Exception("NIC name can not be empty");
            }

            return new AmplifierUnitInfoItem()
            {
                AmplifierUnitNicId = Guid.NewGuid(),
                AmplifierUnitId = amplifierUnitId,
                NicType = nic.type,
                IPV4 = Misc.GetIPaddress(nic.ip),
                NicName = nic.name,
                WifiSSID = ((nic.GetNetworkType() == AmpNetworkType.WiFi ? wifi_ssid : null)),
                WifiForgotten = false,
                IsDeleted = false
            };
        }


        /// <summary>
        /// Same as the other overload but built from loose values, and the IP is stored as given
        /// without conversion.
        /// </summary>
        public static AmplifierUnitInfoItem ConvertAsNew(Guid amplifierUnitId, AmpNetworkType nicType, string ip, string nic_name, string wifi_ssid)
        {
            if (string.IsNullOrWhiteSpace(nic_name))
            {
                throw new Exception("NIC name can not be empty");
            }

            return new AmplifierUnitInfoItem()
            {
                AmplifierUnitNicId = Guid.NewGuid(),
                AmplifierUnitId = amplifierUnitId,
                NicType = (int)nicType,
                IPV4 = ip,
                NicName = nic_name,
                WifiSSID = ((nicType == AmpNetworkType.WiFi ? wifi_ssid : null)),
                WifiForgotten = false,
                IsDeleted = false
            };
        }
    }

    /// <summary>
    /// A version-only report without interface data.
    /// </summary>
    [DataContract]
    public class AmplifierVersionUpdate : IInfoBase
    {
        #region IInfoBase Members

        public Guid InfoType
        {
            get { return InfoTypes.AmplifierVersionUpdate; }
        }

        public string UniqueId
        {
            get { return ""; }
        }

        #endregion

        [DataMember]
        public string AmplifierName { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public string VersionsFPGAs { get; set; }

        /// <summary>
        /// True when firmware differs from the stored unit. A null unitInfo compares against null,
        /// so any non-null FirmwareVersion, such as "1.2", yields true.
        /// </summary>
        public bool IsConfigDBupdateNeeded(AmplifierUnitInfo unitInfo)
        {
            return this.FirmwareVersion != unitInfo?.FirmwareVersion;
        }
    }

}
