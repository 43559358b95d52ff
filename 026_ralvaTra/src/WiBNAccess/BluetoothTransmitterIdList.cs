/*
 * Keeps an ordered, process-wide list of known Bluetooth transmitters and converts it to and from
 * a single settings string. Add and MoveToTopOfList put the newest or chosen entry at index 0, so
 * list order follows recency, and the settings string keeps that order. Entries are separated by
 * tabs and fields by '|', in the order name, COM port, address. LoadFromViewerSettingsString
 * replaces the whole list, and SaveToViewerSettingsString writes it back.
 */
using System;
using System.Collections.Generic;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.Xml.Serialization;


namespace WiBNAccess
{
    /// <summary>
    /// One transmitter entry. Only DeviceName, ComPortName and DeviceAddress survive a round trip
    /// through the settings string; PNPDeviceId is never written or read there.
    /// </summary>
    public class BluetoothTransmitterId
    {
        public string DeviceName;

        public string DeviceAddress;
        public string PNPDeviceId = null;

        public string ComPortName = null;

        public BluetoothTransmitterId()
        {
            DeviceName = DeviceAddress = PNPDeviceId = ComPortName = null;
        }

        public override string ToString()
        {
            return string.Format("{0}  ({1})", DeviceName, ComPortName);
        }

    }

    public class BluetoothTransmitterIdList
    {
        private static BluetoothTransmitterIdList mSingleton;
        /// <summary>
        /// Created on first read and then shared, though the public constructor still allows
        /// separate instances.
        /// </summary>
        public static BluetoothTransmitterIdList Singleton
        {
            get
            {
                if (mSingleton == null)
                {
                    mSingleton = new BluetoothTransmitterIdList();
                }
                return mSingleton;
            }
        }

        private List<BluetoothTransmitterId> mList = new List<BluetoothTransmitterId>();

        public BluetoothTransmitterIdList()
        {
        }

        /// <summary>
        /// Reading serializes the current list, and assigning parses the given string and replaces
        /// the list.
        /// </summary>
        public string AsViewerSettingsString
        {
            get
            {
                return SaveToViewerSettingsString();
            }
            set
            {
                LoadFromViewerSettingsString(value);
            }
        }

        private void LoadFromViewerSettingsString(string str)
        {
            BluetoothTransmitterId item;
            // Example: "X|COM4|a1\tY|COM5|b2" splits into two parts and yields two entries, X on
            // COM4 and Y on COM5.
            string[] s1, parts = str.Split(new char[] { '\t' });
            mList.Clear();
            for (int ii=0; ii<parts.Length; ii++)
            {
                s1 = parts[ii].Split(new char[] { '|' });
                // Parts with fewer than three fields are skipped, including the single empty part
                // that an empty string produces; fields beyond the third are ignored.
                if (s1.Length >= 3)
                {
                    item = new BluetoothTransmitterId();
                    item.DeviceName = s1[0];
                    item.ComPortName = s1[1];
                    item.DeviceAddress = s1[2];
                    mList.Add(item);
                }
            }
        }

        /// <summary>
        /// An existing entry with the same name keeps its position and only gets the new address,
        /// while a new name goes to the front of the list.
        /// </summary>
        public BluetoothTransmitterId Add(string deviceName, string deviceAddress)
        {
            BluetoothTransmitterId item = FindObjByDeviceName(deviceName);
            if (item != null)
            {
                item.DeviceAddress = deviceAddress;
            }
            else 
            {
                item = new BluetoothTransmitterId();
                item.DeviceName = deviceName;
                item.DeviceAddress = deviceAddress; 
                mList.Insert(0, item);
            }
            return item;
        }

        private BluetoothTransmitterId FindObjByDeviceName(string deviceName)
        {
            foreach (BluetoothTransmitterId item in mList)
            {
                // The match is exact and case-sensitive, and the first matching entry wins.
                if (item.DeviceName.Equals(deviceName))
                {
                    return item;
                }
            }
            return null;
        }

        public List<string> GetDeviceNames()
        {
            List<string> names = new List<string>();
            foreach (BluetoothTransmitterId item in mList)
            {
                names.Add(item.DeviceName);
            }
            return names;
        }

        /// <summary>
        /// Returns the live internal list, so any change a caller makes changes this object's
        /// contents.
        /// </summary>
        public List<BluetoothTransmitterId> List
        {
            get
            {
                return mList;
            }
        }

        public string GetDeviceAddr(string deviceName)
        {
            BluetoothTransmitterId item = FindObjByDeviceName(deviceName);
            if (item != null)
            {
                return item.DeviceAddress;
            }
            return null;
        }

        public void MoveToTopOfList(BluetoothTransmitterId blueTmId)
        {
            // Entries not already in the list are ignored rather than added. Contains compares by
            // reference because Equals is not overridden.
            if (mList.Contains(blueTmId))
            { 
                mList.Remove(blueTmId);
                mList.Insert(0, blueTmId);
            }
        }

        private string SaveToViewerSettingsString()
        { 
            string s = "";
            foreach (BluetoothTransmitterId item in mList)
            {
                // A tab goes before every entry except the first, so there is no trailing
                // separator, and an empty list gives an empty string.
                if (s.Length > 0) 
                {
                    s += "\t"; 
                }
                s = s + item.DeviceName + "|" + item.ComPortName + "|" + item.DeviceAddress;
            }
            return s;
        }


    }

}
