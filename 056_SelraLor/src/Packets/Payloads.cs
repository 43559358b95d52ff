/*
 * Declares the fixed-size payloads, one struct per packet type, each naming its StratusPacketTypes
 * code through IPayload. Structs without fields carry nothing but that code. The others use Pack =
 * 1, so their marshalled size is the plain sum of their field sizes. Helper members read fields
 * back as enums, Guids, text and flag tests, and write them from Guids and strings.
 * AmplifierStatus can also compare two readings and format them for a log, and FileTransferRequest
 * builds a ready-made upload request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using SelraLor.Tools;

namespace SelraLor.Packets
{
    // Fixed-size payloads, marshalled as they are (Pack = 1). Text fields are zero-padded byte
    // arrays set and read through the Set/Get methods; ids are 16-byte Guids.

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RecordingCommand : IPayload
    {
        /// <summary>
        /// RecordingCommand marshals to 1+1+8 = 10 bytes.
        /// </summary>
        public Byte recording_mode;
        public Byte operation_flags;
        public Int64 host_time;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.RecordingCommand; }

        /// <summary>
        /// The raw byte is cast unchecked, so an unknown mode is an unnamed RecordingMode value
        /// that matches none of the tests below.
        /// </summary>
        public RecordingMode Mode { get { return (RecordingMode)recording_mode; } }
        /// <summary>
        /// True when any bit of flag is set in operation_flags.
        /// </summary>
        private bool _Has(OperationFlags flag) { return (operation_flags & (byte)flag) != 0; }
        public bool IsStopMode { get { return Mode == RecordingMode.Stop; } }
        /// <summary>
        /// Three modes count as a FENVEZA mode whatever the flags are. Only Stop and modes outside
        /// these three make this false.
        /// </summary>
        public bool IsAnyFENVEZAMode { get { return Mode == RecordingMode.FENVEZA || Mode == RecordingMode.ambulatory || Mode == RecordingMode.ContinuousMonitoring; } }
        /// <summary>
        /// The calibration bit and the storage bit are tested independently, so a command can be
        /// calibration and record, or calibration and preview. Stop wins over every flag.
        /// </summary>
        public bool IsAnyCalibrationMode { get { return !IsStopMode && _Has(OperationFlags.Calibration); } }
        public bool IsAnyRecordMode { get { return !IsStopMode && _Has(OperationFlags.WriteToInternalStorage); } }
        /// <summary>Running but only sending to the host, nothing stored.</summary>
        public bool IsAnyPreviewMode { get { return !IsStopMode && !_Has(OperationFlags.WriteToInternalStorage); } }
        /// <summary>
        /// For example, mode FENVEZA with WriteToInternalStorage set makes IsAnyRecordMode and this
        /// property true and IsAnyPreviewMode false. The same mode with the bit clear is preview
        /// only. In Stop mode, record, preview and calibration are all false whatever the flags
        /// are.
        /// </summary>
        public bool IsRecordFENVEZAMode { get { return IsAnyFENVEZAMode && IsAnyRecordMode; } }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ExamInfo : IPayload
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] exam_id;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ExamInfo; }
        /// <summary>
        /// A null array gives Guid.Empty. new Guid(byte[]) throws ArgumentException unless the
        /// array holds exactly 16 bytes.
        /// </summary>
        public Guid GetExamID() { return exam_id == null ? Guid.Empty : new Guid(exam_id); }
        /// <summary>
        /// ToByteArray always gives 16 bytes, the marshalled width of exam_id, and GetExamID turns
        /// them back into the same Guid.
        /// </summary>
        public void SetExamID(Guid id) { exam_id = id.ToByteArray(); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RemoveData : IPayload
    {
        /// <summary>
        /// Same 16-byte Guid layout as ExamInfo, but sent under the RemoveData type code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] exam_id;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.RemoveData; }
        public void SetExamID(Guid id) { exam_id = id.ToByteArray(); }
    }

    /// <summary>
    /// Every struct from here through AmplifierVersionInfoRequest has no fields, so only its packet
    /// type code tells the packets apart.
    /// </summary>
    public struct EndOfRecording : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.EndOfRecording; } }
    public struct Deblock : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.Deblock; } }
    public struct Calibration : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.Calibration; } }
    public struct ImpedanceThreshold : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.ImpedanceThreshold; } }
    public struct FormatSDcard : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.FormatSDcard; } }
    public struct Reboot : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.Reboot; } }
    public struct ExamInfoRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.ExamInfoRequest; } }
    public struct Ping : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.Ping; } }
    public struct AmplifierConfigurationRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierConfigurationRequest; } }
    public struct DaisyChainRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.DaisyChainRequest; } }
    public struct OSTimeRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.OSTimeRequest; } }
    public struct InterfaceSetupRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.InterfaceSetupRequest; } }
    public struct AmplifierStatusRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierStatusRequest; } }
    public struct AvailableWifiNetworksRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.AvailableWifiNetworksRequest; } }
    public struct NetworkStatusRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.NetworkStatusRequest; } }
    public struct HostInfoRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.HostInfoRequest; } }
    public struct AmplifierVersionInfoRequest : IPayload { public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierVersionRequest; } }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmplifierSetupRequest : IPayload
    {
        /// <summary>
        /// Marshals to just the 8-byte sample_counter.
        /// </summary>
        public UInt64 sample_counter;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierSetupRequest; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmplifierConfiguration : IPayload
    {
        /// <summary>Milliseconds between AmplifierStatus packets.</summary>
        public UInt16 amplifier_status_frequency;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierConfiguration; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImpedanceConfiguration : IPayload
    {
        /// <summary>
        /// Holds an ImpedanceConfig value as a raw byte.
        /// </summary>
        public Byte impedance_config;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ImpedanceConfiguration; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataSegmentRequest : IPayload
    {
        /// <summary>
        /// DataSegmentRequest is 4+8+8 = 20 bytes. request_type takes DataSegmentRequestType
        /// values, which are declared as uint to match this field.
        /// </summary>
        public UInt32 request_type;
        public UInt64 starting_sample_counter;
        public UInt64 requested_length;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.DataSegmentRequest; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParameterInfoRequest : IPayload
    {
        public UInt16 parameter_type;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ParameterInfoRequest; }
        /// <summary>
        /// Cast unchecked, so an unknown number comes back as an unnamed ParameterType value.
        /// </summary>
        public ParameterType GetParameterType() { return (ParameterType)parameter_type; }
        public void SetParameterType(ParameterType type) { parameter_type = (UInt16)type; }

        /// <summary>
        /// Name and bit of every single logging flag (AllOff left out).
        /// </summary>
        public static List<Tuple<string, uint>> GetAllLoggingFlags()
        {
            // Enum.GetValues returns members in ascending unsigned value order, so the list comes
            // out in bit order. Each entry pairs the member's ToString name with its raw value as
            // a uint.
            return Enum.GetValues(typeof(LoggingFlags)).Cast<LoggingFlags>().Where(f => f != LoggingFlags.AllOff)
                .Select(f => Tuple.Create(f.ToString(), (uint)f)).ToList();
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParameterInfo : IPayload
    {
        public const int sizeof_string_value = 256;

        public UInt16 parameterType;
        /// <summary>
        /// ParameterInfo is 2+256 = 258 bytes, nearly all of it the string field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_string_value)]
        public Byte[] string_value;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ParameterInfo; }
        public void SetParameterType(ParameterType type) { parameterType = (UInt16)type; }
        /// <summary>
        /// string_value is assigned whatever the helper returns, and its error text is passed back
        /// to the caller.
        /// </summary>
        public string SetStringValue(string value) { string err; string_value = StringHelper.GetBytesRightPad(value, sizeof_string_value, out err); return err; }
        public string GetStringValue() { return StringHelper.GetString(string_value); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OSTime : IPayload
    {
        public Int64 timestamp;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.OSTime; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ApplySoftwareUpdateCommand : IPayload
    {
        /// <summary>
        /// ApplySoftwareUpdateCommand is 1+64 = 65 bytes. file_type takes FileType values.
        /// </summary>
        public const int sizeof_file_name = 64;
        public Byte file_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_file_name)]
        public Byte[] file_name;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.ApplySoftwareUpdate; }
        public string SetFileName(string fileName) { string err; file_name = StringHelper.GetBytesRightPad(fileName, sizeof_file_name, out err); return err; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeleteSoftwareUpdateFileCommand : IPayload
    {
        /// <summary>
        /// Same 65-byte layout as ApplySoftwareUpdateCommand; only the packet type code differs.
        /// </summary>
        public const int sizeof_file_name = 64;
        public Byte file_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_file_name)]
        public Byte[] file_name;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.DeleteSoftwareUpdateFile; }
        public string SetFileName(string fileName) { string err; file_name = StringHelper.GetBytesRightPad(fileName, sizeof_file_name, out err); return err; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Ack : IPayload
    {
        public Byte status;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.Ack; }

        /// <summary>Ack status codes of a RecordingCommand; same numbers as AckStatus.</summary>
        public enum RecordingCommand_Status : byte
        {
            /// <summary>
            /// These names map to AckStatus 1–3. Status 0 has no name in this enum and is
            /// AckStatus.ok.
            /// </summary>
            fenveza_started = AckStatus.FENVEZA_MODE,
            impedance_started = AckStatus.IMPEDANCE_MODE,
            recording_stopped = AckStatus.STOPPED,
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Nack : IPayload
    {
        /// <summary>
        /// One raw byte; no enum for it is declared in this file.
        /// </summary>
        public Byte error_code;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.Nack; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pong : IPayload
    {
        /// <summary>
        /// Pong is 8+8+8 = 24 bytes: a sample counter, a host time field of the same type as
        /// RecordingCommand.host_time, and a Unix-seconds timestamp.
        /// </summary>
        public UInt64 sample_counter;
        public Int64 host_time;
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public Double timestamp;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.Pong; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmplifierStatus : IPayload
    {
        /// <summary>
        /// With Pack = 1, AmplifierStatus marshals to 42 bytes: 1+1+8+2+1+1+2+2+4+8, then six
        /// single bytes, 2 for the signal and 4 for ethernet_ip.
        /// </summary>
        public Byte recording_mode;
        public Byte operation_flags;
        public UInt64 sample_counter;
        public UInt16 error;
        public Byte battery_level;
        public Byte battery_status;
        public UInt16 internal_storage_mb;
        public UInt16 remaining_mb;
        public UInt32 daisy_chain_crc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] connected_modules;
        public Byte impedance_config;
        public Byte alarm_status;
        public Byte fenveza_modules_state;
        public Byte fenveza_cfg_error;
        public Byte status2_flags;
        public Byte connection_type;
        /// <summary>
        /// wifi_signal_strength is a signed 16-bit dBm value, the same type
        /// NetworkStatusInfo.GetInterpolatedSignalStrength takes.
        /// </summary>
        public Int16 wifi_signal_strength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] ethernet_ip;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierStatus; }
        public AmplifierConnectionType GetConnectionType() { return (AmplifierConnectionType)connection_type; }

        /// <summary>
        /// null counts as an empty array, so null and a zero-length array compare equal, while null
        /// and an all-zero 8-byte array do not.
        /// </summary>
        private static bool _Same(byte[] a, byte[] b) { return (a ?? new byte[0]).SequenceEqual(b ?? new byte[0]); }

        /// <summary>
        /// Mode, flags, error, alarms, modules or connection differ; counters, battery level,
        /// storage and signal strength change all the time and do not count.
        /// </summary>
        public bool HasSignificantStatusChanged(AmplifierStatus old)
        {
            // ethernet_ip is not compared either, beside the fields the summary lists. Two
            // readings that differ only in address, counters, battery level, storage or signal
            // strength count as unchanged.
            return recording_mode != old.recording_mode || operation_flags != old.operation_flags || error != old.error ||
                   battery_status != old.battery_status || !_Same(connected_modules, old.connected_modules) ||
                   impedance_config != old.impedance_config || alarm_status != old.alarm_status ||
                   fenveza_modules_state != old.fenveza_modules_state || fenveza_cfg_error != old.fenveza_cfg_error ||
                   status2_flags != old.status2_flags || daisy_chain_crc != old.daisy_chain_crc || connection_type != old.connection_type;
        }

        /// <summary>
        /// One field a line; with an older status, fields that changed show the old value too.
        /// </summary>
        public string ToLogString(AmplifierStatus? old = null)
        {
            var sb = new StringBuilder();
            // The lambda reads the captured old, not o. So "(was …)" appears only when an older
            // status was passed and the two boxed values differ. Enums, numbers and strings
            // compare by value here.
            Action<string, object, object> line = (name, now, before) =>
                sb.AppendLine(old.HasValue && !Equals(now, before) ? string.Format("{0}={1} (was {2})", name, now, before) : string.Format("{0}={1}", name, now));
            // With no older status, o is an all-default struct. Its values are only passed to
            // line, which ignores them because old has no value.
            var o = old ?? default(AmplifierStatus);
            // Casting to the enum makes the log show member names instead of raw numbers.
            line("recording_mode", (RecordingMode)recording_mode, (RecordingMode)o.recording_mode);
            line("operation_flags", (OperationFlags)operation_flags, (OperationFlags)o.operation_flags);
            line("sample_counter", sample_counter, o.sample_counter);
            line("error", (StatusError)error, (StatusError)o.error);
            line("battery_level", battery_level, o.battery_level);
            line("battery_status", battery_status, o.battery_status);
            line("internal_storage_mb", internal_storage_mb, o.internal_storage_mb);
            line("remaining_mb", remaining_mb, o.remaining_mb);
            line("daisy_chain_crc", daisy_chain_crc, o.daisy_chain_crc);
            // Both arrays become hyphenated hex text, so Equals compares contents, not references.
            // A null array prints as an empty string.
            line("connected_modules", BitConverter.ToString(connected_modules ?? new byte[0]), BitConverter.ToString(o.connected_modules ?? new byte[0]));
            line("impedance_config", impedance_config, o.impedance_config);
            line("alarm_status", alarm_status, o.alarm_status);
            line("fenveza_modules_state", fenveza_modules_state, o.fenveza_modules_state);
            line("fenveza_cfg_error", fenveza_cfg_error, o.fenveza_cfg_error);
            line("status2_flags", status2_flags, o.status2_flags);
            // On the default struct this gives the enum value for 0, which is only used when an
            // older status exists.
            line("connection_type", GetConnectionType(), o.GetConnectionType());
            // ethernet_ip is not logged.
            line("wifi_signal_strength", wifi_signal_strength, o.wifi_signal_strength);
            return sb.ToString();
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Event : IPayload
    {
        public UInt64 sample_counter;
        public Byte event_type_id;
        public Byte info;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.Event; }
        /// <summary>
        /// Cast unchecked, so an unknown event id is an unnamed EventTypeEnum value.
        /// </summary>
        public EventTypeEnum GetEventType() { return (EventTypeEnum)event_type_id; }

        public enum Type : byte
        {
            /// <summary>
            /// Gives the button trigger value 1 a name local to Event.
            /// </summary>
            Trigger = EventTypeEnum.ButtonTrigger,
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SerialInterfaceConfiguration : IPayload
    {
        public Byte serial_interface_id;
        /// <summary>
        /// SerialInterfaceConfiguration is 1+4+1+1+1+1 = 9 bytes.
        /// </summary>
        public UInt32 baud_rate;
        public Byte data_bits;
        public Byte parity;
        public Byte stop_bits;
        public Byte rtscts;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.SerialConfiguration; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TriggerOutputConfiguration : IPayload
    {
        public Byte trigger_id;
        public Byte frequency;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.TriggerOutputConfiguration; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AuthenticationKey : IPayload
    {
        public const int sizeof_host_name = 64;
        public const int sizeof_serial_number = 32;

        /// <summary>
        /// AuthenticationKey is 16+64+32 = 112 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] host_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_host_name)]
        public Byte[] host_name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_serial_number)]
        public Byte[] serial_number;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AuthenticationKey; }
        /// <summary>
        /// ToByteArray's 16 bytes match the marshalled width of host_id.
        /// </summary>
        public void SetHostID(Guid id) { host_id = id.ToByteArray(); }
        public string SetHostName(string name) { string err; host_name = StringHelper.GetBytesRightPad(name, sizeof_host_name, out err); return err; }
        public string SetSerialNumber(string serial) { string err; serial_number = StringHelper.GetBytesRightPad(serial, sizeof_serial_number, out err); return err; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WifiConnect : IPayload
    {
        /// <summary>
        /// WifiConnect is 32+64 = 96 bytes. WifiForget and HostInfo reuse these width constants.
        /// </summary>
        public const int sizeof_ssid = 32;
        public const int sizeof_key = 64;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_ssid)]
        public Byte[] ssid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_key)]
        public Byte[] key;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.WifiConnect; }
        public string SetSSID(string value) { string err; ssid = StringHelper.GetBytesRightPad(value, sizeof_ssid, out err); return err; }
        public string SetKey(string value) { string err; key = StringHelper.GetBytesRightPad(value, sizeof_key, out err); return err; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WifiForget : IPayload
    {
        /// <summary>
        /// Shares WifiConnect's SSID width, so an SSID padded for connect has the same layout here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = WifiConnect.sizeof_ssid)]
        public Byte[] ssid;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.WifiForget; }
        public string SetSSID(string value) { string err; ssid = StringHelper.GetBytesRightPad(value, WifiConnect.sizeof_ssid, out err); return err; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HostInfo : IPayload
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] host_id;
        /// <summary>
        /// HostInfo is 16+64+16+64 = 160 bytes: one host id and name pair, then the authenticated
        /// host's pair in the same layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = AuthenticationKey.sizeof_host_name)]
        public Byte[] host_name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] authenticated_host_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = AuthenticationKey.sizeof_host_name)]
        public Byte[] authenticated_host_name;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.HOST_INFO; }

        /// <summary>Null when no host is set (all zero).</summary>
        private static Guid? _ToGuid(byte[] id) { return id == null || id.All(b => b == 0) ? (Guid?)null : new Guid(id); }
        /// <summary>
        /// Returns null for a null or all-zero id, and otherwise builds a Guid from the 16 bytes.
        /// </summary>
        public Guid? GetHostID() { return _ToGuid(host_id); }
        public string GetHostName() { return StringHelper.GetString(host_name); }
        public Guid? GetAuthenticatedHostID() { return _ToGuid(authenticated_host_id); }
        public string GetAuthenticatedHostName() { return StringHelper.GetString(authenticated_host_name); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmplifierVersionInfo : IPayload
    {
        /// <summary>
        /// AmplifierVersionInfo is 5×32 + 2+2+1 + 2×32 + 128 = 357 bytes.
        /// </summary>
        public const int sizeof_text = 32;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] amplifier_name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] module_info;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] firmware_version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] serial_number;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] mac_address;
        public UInt16 sdk_major_version;
        public UInt16 sdk_minor_version;
        public Byte connection_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] monfw_version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_text)]
        public Byte[] module_serial;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public Byte[] versions_fpgas;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.AmplifierVersionInfoResponse; }

        /// <summary>
        /// The helper's error text is dropped here, unlike the string-returning setters of the
        /// other payloads.
        /// </summary>
        private static byte[] _Pad(string text) { string err; return StringHelper.GetBytesRightPad(text, sizeof_text, out err); }
        public void SetAmplifierName(string text) { amplifier_name = _Pad(text); }
        public void SetModuleInfo(string text) { module_info = _Pad(text); }
        public void SetFirmwareVersion(string text) { firmware_version = _Pad(text); }
        public void SetSerialNumber(string text) { serial_number = _Pad(text); }
        public void SetMacAddress(string text) { mac_address = _Pad(text); }
        public void SetConnectionType(AmplifierConnectionType type) { connection_type = (byte)type; }
        public string GetAmplifierName() { return StringHelper.GetString(amplifier_name); }
        public string GetModuleInfo() { return StringHelper.GetString(module_info); }
        public string GetFirmwareVersion() { return StringHelper.GetString(firmware_version); }
        public string GetSerialNumber() { return StringHelper.GetString(serial_number); }
        /// <summary>
        /// Cast unchecked, so a number outside AmplifierConnectionType comes back as an unnamed
        /// value.
        /// </summary>
        public AmplifierConnectionType GetConnectionType() { return (AmplifierConnectionType)connection_type; }
        public string GetMonitorFW_Version() { return StringHelper.GetString(monfw_version); }
        public string GetModuleSerial() { return StringHelper.GetString(module_serial); }
        public string GetVersionsFPGAs() { return StringHelper.GetString(versions_fpgas); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileListRequest : IPayload
    {
        /// <summary>
        /// Holds a FileType value that picks which list of files is requested.
        /// </summary>
        public Byte file_type;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.FileListRequest; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileTransferRequest : IPayload
    {
        /// <summary>
        /// FileTransferRequest is 1+1+64+4+4+4+2 = 80 bytes. FileListInfoItem takes its file name
        /// width from here.
        /// </summary>
        public const int sizeof_file_name = 64;

        public Byte file_type;
        /// <summary>
        /// Holds a FileTransferDirection value: 0 for download, 1 for upload.
        /// </summary>
        public Byte direction;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_file_name)]
        public Byte[] file_name;
        public UInt32 file_serial;
        public UInt32 offset;
        public UInt32 read_write_size;
        public UInt16 chunk_size;

        public ushort GetPacketType() { return (ushort)StratusPacketTypes.FileTransferRequest; }
        public string SetFileName(string fileName) { string err; file_name = StringHelper.GetBytesRightPad(fileName, sizeof_file_name, out err); return err; }
        public string GetFileName() { return StringHelper.GetString(file_name); }

        /// <summary>
        /// Upload of a whole file from offset 0 in 48 KiB chunks.
        /// </summary>
        public static FileTransferRequest MakeUploadRq(FileType fileType, string fileName, UInt32 fileSerial, UInt32 fileSize)
        {
            // 1024 * 48 = 49152 fits the UInt16 chunk_size, whose maximum is 65535.
            // read_write_size is the whole file size, and the offset starts at 0.
            var rq = new FileTransferRequest
            {
                file_type = (byte)fileType,
                direction = (byte)FileTransferDirection.Upload,
                file_serial = fileSerial,
                offset = 0,
                read_write_size = fileSize,
                chunk_size = 1024 * 48
            };
            // rq is a local struct, so SetFileName changes it in place before it is returned by
            // value. The helper's error text is not checked.
            rq.SetFileName(fileName);
            return rq;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MissingData : IPayload
    {
        /// <summary>
        /// MissingData is 8+4 = 12 bytes, a start sample and a count, like one DataRequestInterval.
        /// </summary>
        public UInt64 sample_counter;
        public UInt32 number_of_samples;
        public ushort GetPacketType() { return (ushort)StratusPacketTypes.MissingDataPacket; }
    }
}
