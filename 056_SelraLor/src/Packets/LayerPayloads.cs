/*
 * Declares payloads that the host-side layer builds and reads. Each reports its StratusPacketTypes
 * code through IPayload. SetIPaddress carries the amplifier addresses with their link types, a
 * crypto IV and key, and a one-byte USB-only switch. The TCP status pair asks whether a client
 * socket is connected and reports the answer. The special-settings payload pairs a count header
 * with a list of name/value items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelraLor.Tools;

namespace SelraLor.Packets
{
    // Payloads handled by the host-side connection layer; they are never sent to the amplifier.

    public class IPaddrAndType
    {
        public string IP { get; set; }
        public EthernetType Type { get; set; }
    }

    public class SetIPaddress : IPayload
    {
        public List<IPaddrAndType> ip_list;
        public byte[] crypto_iv;
        public byte[] crypto_key;
        public byte is_USB_only;

        public SetIPaddress(List<IPaddrAndType> ipList, byte[] cryptoIv, byte[] cryptoKey, bool isUsbOnly)
        {
            // The list and the two arrays are stored by reference, not copied, so the caller's
            // later changes to them show up here.
            ip_list = ipList;
            crypto_iv = cryptoIv;
            crypto_key = cryptoKey;
            // The bool is stored as a byte, 1 or 0, and ToString prints that number.
            is_USB_only = (byte)(isUsbOnly ? 1 : 0);
        }

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.SetIPaddress; }
        public List<IPaddrAndType> GetIPlist() { return ip_list; }

        /// <summary>First address of the list, or null when the list is empty.</summary>
        public string GetIP() { return ip_list?.FirstOrDefault()?.IP; }

        public override string ToString()
        {
            // A null list is treated as empty, so it gives just ", USB only=0" or ", USB only=1".
            // An entry's Type prints one of the enum names that share its value.
            return string.Join(", ", (ip_list ?? new List<IPaddrAndType>()).Select(i => i.Type + " " + i.IP)) + ", USB only=" + is_USB_only;
        }
    }

    public class GetConnectionTcpStatus : IPayload
    {
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.GetConnectionTcpStatus; }
    }

    public class ConnectionTcpStatus : IPayload
    {
        public byte client_connected;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.StratusConnectionTcpStatus; }
        /// <summary>
        /// Any non-zero byte counts as connected, not only 1.
        /// </summary>
        public bool IsConnectedSocket() { return client_connected != 0; }
    }

    public class AmplifierSpecialSettingsInfo : IPayload
    {
        public AmplifierSpecialSettingsHeader header;
        /// <summary>
        /// settings_count in the header is kept apart from key_value_pairs, and nothing here sets
        /// one from the other.
        /// </summary>
        public List<AmplifierSpecialSettingInfo> key_value_pairs = new List<AmplifierSpecialSettingInfo>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierSpecialSettings; }
    }

    public struct AmplifierSpecialSettingsHeader
    {
        public UInt16 settings_count;
    }

    public class AmplifierSpecialSettingInfo
    {
        private string _name;
        private string _value;
        public void SetSettingName(string name) { _name = name; }
        public void SetSettingValue(string value) { _value = value; }
        public string GetSettingName() { return _name; }
        public string GetSettingValue() { return _value; }
    }
}
