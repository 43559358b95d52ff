/*
 * Declares payloads made of a Pack = 1 header struct followed by a list of fixed-layout item
 * structs or by raw bytes. Each payload reports its StratusPacketTypes code through IPayload.
 * ByValArray gives every text or id field a fixed marshalled width, so each item type has one
 * constant size. Small helpers turn raw fields into usable values: labels, names and SSIDs through
 * StringHelper, ids and MACs as hex, IPv4 as dotted text, Unix seconds as a UTC DateTime, and dBm
 * as a 0–100 percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using SelraLor.Tools;

namespace SelraLor.Packets
{
    // Payloads made of a fixed header followed by a run of items (or raw bytes). The header holds
    // the item count the reader uses; the writer does not fill it in.

    public class Data : IPayload
    {
        /// <summary>
        /// number_of_samples and data_type in the header describe what data_array holds. The array
        /// itself carries no length or type of its own beyond its .NET length.
        /// </summary>
        public DataHeader header;
        public byte[] data_array;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.Data; }
        // Bit 0 of the flags: the catch-up reader (026) marks a packet whose CRC32 check failed.
        public bool IsCrc32Bad { get { return (header.flags & 0x1) != 0; } }
    }

    /// <summary>
    /// Pack = 1 keeps the four fields back to back. With default packing, the UInt64's 8-byte
    /// alignment would round the struct up to 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataHeader
    {
        public UInt64 sample_counter;
        public Int16 number_of_samples;
        public Byte data_type;
        public Byte flags;

        // The wire header is 12 bytes (the four fields above; StratusPacketHelper: "data header 12") and carries
        // no checksum: 0, which the catch-up reader takes as "no checksum sent".
        public UInt32 crc32 { get { return 0; } }

        private const byte TELLERA_CatchupFlag = 0x01;
        public bool IsTELLERA_CatchupFlag() { return (flags & TELLERA_CatchupFlag) != 0; }
        /// <summary>
        /// Only bit 0 is set or cleared and the other flag bits are kept. For example, flags 0x06
        /// with true gives 0x07, and 0x07 with false gives 0x06. The int result of the bit
        /// operation is cast back to a byte.
        /// </summary>
        public void SetTELLERA_CatchupFlag(bool isCatchup) { flags = (byte)(isCatchup ? flags | TELLERA_CatchupFlag : flags & ~TELLERA_CatchupFlag); }
    }

    public class AmplifierSetup : IPayload
    {
        public AmplifierSetupHeader header;
        public List<InputDescription> inputs = new List<InputDescription>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierSetup; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmplifierSetupHeader
    {
        public UInt16 sampling_rate;
        /// <summary>
        /// input_count is a separate field from the inputs list in AmplifierSetup, and nothing here
        /// sets one from the other.
        /// </summary>
        public UInt16 input_count;
        public Byte continuous_impedance_config;
    }

    /// <summary>
    /// With Pack = 1, one input marshals to 2+8+2+2+1+1+1 = 17 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InputDescription
    {
        /// <summary>
        /// InputResponseDescription uses this constant as well, so labels in a setup and in its
        /// response have the same 8-byte width.
        /// </summary>
        public const int sizeof_label = 8;

        public UInt16 hardware_input_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_label)]
        public Byte[] label;
        public UInt16 channel_options;
        public UInt16 channel_sampling_rate;
        public Byte dc_filter_type_id;
        public Byte gain;
        public Byte gain_after_dc_filter;

        /// <summary>
        /// label is assigned whatever array the helper returns, even when it also reports an error.
        /// The error text is passed back so the caller can check it.
        /// </summary>
        public string SetLabel(string text) { string err; label = StringHelper.GetBytesRightPad(text, sizeof_label, out err); return err; }
    }

    public class AmplifierSetupResponse : IPayload
    {
        public AmplifierSetupResponseHeader header;
        public List<InputResponseDescription> inputs = new List<InputResponseDescription>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierSetupResponse; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmplifierSetupResponseHeader
    {
        public UInt16 sampling_rate;
        public UInt16 input_count;
        public Byte continuous_impedance_config;
    }

    /// <summary>
    /// Begins with the same seven fields as InputDescription, then adds the sample format and the
    /// digital and physical ranges. That makes 17 + 1+1+8+8+4+4+1 = 44 bytes per input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InputResponseDescription
    {
        public UInt16 hardware_input_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = InputDescription.sizeof_label)]
        public Byte[] label;
        public UInt16 channel_options;
        public UInt16 channel_sampling_rate;
        public Byte dc_filter_type_id;
        public Byte gain;
        public Byte gain_after_dc_filter;
        public Byte bits_data;
        public Byte data_interpretation;
        public Int64 digital_min;
        public Int64 digital_max;
        public Int32 physical_min;
        public Int32 physical_max;
        public Byte physical_units;

        /// <summary>
        /// Reads the same 8-byte label field that InputDescription.SetLabel writes.
        /// </summary>
        public string GetLabel() { return StringHelper.GetString(label); }
    }

    public class DataSegmentInfo : IPayload
    {
        public DataSegmentInfoHeader header;
        public List<DataSegment> segments = new List<DataSegment>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.DataSegmentInfo; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataSegmentInfoHeader
    {
        /// <summary>
        /// segment_count is a separate field from the segments list.
        /// </summary>
        public UInt16 segment_count;
    }

    /// <summary>
    /// Each segment marshals to 8+8+8 = 24 bytes: a start sample, a length in samples and a start
    /// time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataSegment
    {
        public UInt64 sample_counter;
        public UInt64 segment_length;
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public Double time_stamp;

        /// <summary>
        /// Start time as UTC; a stamp outside the DateTime range gives DateTime.MinValue instead
        /// of throwing.
        /// </summary>
        public DateTime GetTimeStampSafe()
        {
            try
            {
                // AddSeconds takes the fractional part too. For example, 86400.5 gives one day and
                // 500 ms after the epoch.
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time_stamp);
            }
            catch (ArgumentException)
            {
                // DateTime.MinValue works as a marker that callers can compare against, instead of
                // having to handle an exception.
                return DateTime.MinValue;
            }
        }
    }

    public class DaisyChain : IPayload
    {
        public DaisyChainHeader header;
        public List<DaisyChainModule> modules = new List<DaisyChainModule>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.DaisyChain; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DaisyChainHeader
    {
        /// <summary>
        /// module_count is a separate field from the modules list.
        /// </summary>
        public Byte module_count;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DaisyChainModule
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] unique_id;

        /// <summary>
        /// BitConverter.ToString gives uppercase hex pairs joined by hyphens. Removing the hyphens
        /// turns the 16 bytes into 32 hex digits. A null array gives an empty string, not an
        /// exception.
        /// </summary>
        public string GetUniqueID() { return unique_id == null ? string.Empty : BitConverter.ToString(unique_id).Replace("-", ""); }
    }

    public class InterfaceSetup : IPayload
    {
        public InterfaceSetupHeader header;
        public List<Interface> interfaces = new List<Interface>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.InterfaceSetup; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Interface
    {
    }

    public class AvailableWifiNetworks : IPayload
    {
        public AvailableWifiNetworksHeader header;
        public List<AvailableWifiNetwork> networks = new List<AvailableWifiNetwork>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AvailableWifiNetworks; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AvailableWifiNetworksHeader
    {
        /// <summary>3 when the scan finished and the list is valid.</summary>
        public Byte status;
        /// <summary>
        /// network_count is a separate field from the networks list, and the status byte is kept
        /// next to it.
        /// </summary>
        public Byte network_count;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AvailableWifiNetwork
    {
        /// <summary>
        /// The SSID width comes from NetworkStatusInfoHeader.sizeof_ssid, not from
        /// WifiConnect.sizeof_ssid.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NetworkStatusInfoHeader.sizeof_ssid)]
        public Byte[] ssid;

        public string GetSSID() { return StringHelper.GetString(ssid); }
    }

    public class ReceiveSerialData : IPayload
    {
        public ReceiveSerialDataHeader header;
        /// <summary>
        /// Raw serial bytes with no item structure. The header type is declared outside this file.
        /// </summary>
        public byte[] data_array;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ReceiveSerial; }
    }

    public class SendSerialData : IPayload
    {
        public SendSerialDataHeader header;
        /// <summary>
        /// Outgoing serial bytes, laid out like ReceiveSerialData but with its own packet type
        /// code.
        /// </summary>
        public byte[] data_array;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.SendSerialData; }
    }

    public class DataRequest : IPayload
    {
        public DataRequestHeader header;
        public List<DataRequestInterval> intervals = new List<DataRequestInterval>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.DataRequest; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataRequestHeader
    {
        /// <summary>
        /// interval_count is a separate field from the intervals list.
        /// </summary>
        public Byte interval_count;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataRequestInterval
    {
        /// <summary>
        /// Each interval asks for sample_count samples starting at start_sample, which is 8+4 = 12
        /// bytes with Pack = 1.
        /// </summary>
        public UInt64 start_sample;
        public UInt32 sample_count;
    }

    public class ImpedanceLedState : IPayload
    {
        public ImpedanceLedStateHeader header;
        public List<ImpedanceLedStateItem> infos = new List<ImpedanceLedStateItem>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ImpedanceLedState; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImpedanceLedStateHeader
    {
        public Byte cmd_type;
        /// <summary>
        /// With Pack = 1 the header is 1+2 = 3 bytes. channel_count is kept apart from the infos
        /// list.
        /// </summary>
        public UInt16 channel_count;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImpedanceLedStateItem
    {
        /// <summary>
        /// One 3-byte entry per input, keyed by the same hardware_input_id that the setup packets
        /// use.
        /// </summary>
        public UInt16 hardware_input_id;
        public Byte led_state;
    }

    public class NetworkStatusInfo : IPayload
    {
        public NetworkStatusInfoHeader header;
        public List<NetworkStatusItem> network_infos = new List<NetworkStatusItem>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.NetworkStatusResponse; }

        /// <summary>
        /// The SSID lives in the header, not in the per-interface items.
        /// </summary>
        public string GetWifiSSID() { return StringHelper.GetString(header.wifi_ssid); }

        /// <summary>
        /// IP (ipv4 true) or MAC text of the index-th interface of the given type, or an empty
        /// string when there is no such interface.
        /// </summary>
        public string GetNicIFstring(NetworkType type, int index, bool ipv4)
        {
            // Only items whose type byte equals the requested NetworkType are kept, in list order.
            // A null list counts as empty.
            var items = (network_infos ?? new List<NetworkStatusItem>()).Where(i => i.type == (byte)type).ToList();
            // index counts only among interfaces of the requested type. For example, with items
            // typed [wifi, eth, wifi], wifi index 1 picks the third item. Any index at or past the
            // filtered count gives an empty string.
            if (index >= items.Count)
            {
                return string.Empty;
            }
            return ipv4 ? items[index].GetIP() : items[index].GetMAC();
        }

        /// <summary>
        /// Signal strength in percent: -90 dBm and weaker is 0, -30 dBm and stronger is 100,
        /// linear in between; 0 dBm means no signal.
        /// </summary>
        public static int GetInterpolatedSignalStrength(short dbm)
        {
            // This check comes first because 0 dBm lies above the upper bound and would otherwise
            // be clamped to 100.
            if (dbm == (short)WifiSignalStrengthEnum.NoSignal)
            {
                return 0;
            }
            int low = (int)WifiSignalStrengthEnum.ExtreamlyWeek, high = (int)WifiSignalStrengthEnum.Maximum;
            // Integer division truncates toward zero, and Math.Max and Math.Min clamp the result
            // to 0–100. With the bounds the summary gives, -90 and -30, a reading of -60 gives
            // 30*100/60 = 50. A reading of -100 gives -1000/60 = -16, which becomes 0.
            return Math.Max(0, Math.Min(100, (dbm - low) * 100 / (high - low)));
        }

        public override string ToString()
        {
            // Lists every interface as name=IP, whatever its type. A null list gives an empty
            // string.
            return string.Join(", ", (network_infos ?? new List<NetworkStatusItem>()).Select(i => i.GetName() + "=" + i.GetIP()));
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NetworkStatusItem
    {
        public const int sizeof_name = 16;

        /// <summary>
        /// With Pack = 1 the name takes exactly 16 bytes whatever the text length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_name)]
        public Byte[] name;
        public Byte type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NetworkStatusInfoHeader.sizeof_mac)]
        public Byte[] mac;
        /// <summary>IPv4 address, first octet in the lowest byte.</summary>
        public UInt32 ip;
        public Byte enabled;
        public Byte connected;

        public string GetName() { return StringHelper.GetString(name); }
        /// <summary>
        /// The uint widens to a non-negative long. IPAddress(long) takes the lowest byte as the
        /// first dotted number, matching the summary of ip.
        /// </summary>
        public string GetIP() { return new IPAddress(ip).ToString(); }
        /// <summary>
        /// The MAC text is uppercase hex pairs joined by hyphens. A null array gives an empty
        /// string.
        /// </summary>
        public string GetMAC() { return mac == null ? string.Empty : BitConverter.ToString(mac); }
    }

    public class FileListInfo : IPayload
    {
        public FileListInfoHeader header;
        public List<FileListInfoItem> fileListInfos = new List<FileListInfoItem>();
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.FILE_LIST_INFO; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileListInfoHeader
    {
        /// <summary>
        /// file_count is a separate field from the fileListInfos list.
        /// </summary>
        public UInt16 file_count;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileListInfoItem
    {
        public Byte file_type;
        /// <summary>
        /// The name width is FileTransferRequest's 64 bytes, so one item is 1+64+4+4+4 = 77 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FileTransferRequest.sizeof_file_name)]
        public Byte[] file_name;
        public UInt32 file_size;
        public UInt32 file_serial;
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public UInt32 last_modified;

        public string GetFileName() { return StringHelper.GetString(file_name); }
        /// <summary>
        /// The largest UInt32 second count is about 136 years, which stays well inside the DateTime
        /// range. So this AddSeconds needs no catch, unlike DataSegment's.
        /// </summary>
        public DateTime GetLastModifiedSafe() { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(last_modified); }
    }

    public class FileTransferData : IPayload
    {
        public FileTransferDataHeader header;
        public byte[] file_data;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.FileTransferData; }
        /// <summary>
        /// The raw byte is cast as is, so values other than 0 and 1 come back as unnamed
        /// FileTransferStatus values.
        /// </summary>
        public FileTransferStatus GetStatus() { return (FileTransferStatus)header.status; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileTransferDataHeader
    {
        /// <summary>
        /// The header is 1+4+4+4+2+16 = 31 bytes. data_size is a separate field from the length of
        /// file_data.
        /// </summary>
        public Byte status;
        public UInt32 packet_number;
        public UInt32 file_serial;
        public UInt32 offset;
        public UInt16 data_size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] md5_hash;
    }

    /// <summary>
    /// 1+1+256+254 = 512 bytes, the size of the file items that follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SecureSoftwareUpdateHeader
    {
        /// <summary>
        /// file_type takes FileType values. num_files gives how many file items follow this header.
        /// </summary>
        public Byte file_type;
        public Byte num_files;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] signature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 254)]
        public Byte[] reserved;
    }
}
