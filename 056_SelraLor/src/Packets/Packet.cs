/*
 * Declares Pack=1 sequential structs that marshal their fields in declared order with no padding.
 * Fixed-length byte arrays are inlined through ByValArray. Multi-byte fields are copied in host
 * byte order. In a default struct the arrays are null, and they must be allocated at their
 * SizeConst length before marshalling out.
 */
using System;
using System.Runtime.InteropServices;

namespace SelraLor.Packets
{
    /// <summary>
    /// Marshals to 512 bytes: 1+1+256+2+4+4+4+16+224.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SecureSoftwareUpdateFileItem
    {
        public Byte file_number;
        public Byte unused1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] filename;
        public UInt16 unused2;
        public UInt32 file_size;
        public UInt32 payload_size;
        public UInt32 file_offset;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] md5_hash;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 224)]
        public Byte[] reserved;
    }

    /// <summary>
    /// Marshals to 512 bytes: 1+1+2+32+6+470.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NetworkStatusInfoHeader
    {
        public const int sizeof_ssid = 32;
        public const int sizeof_mac = 6;

        public Byte network_count;
        public sbyte wifi_status;
        public Int16 wifi_signal_dbm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_ssid)]
        public Byte[] wifi_ssid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_mac)]
        public Byte[] wifi_ap_mac;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 470)]
        public Byte[] reserved;
    }

    /// <summary>
    /// Marshals to 16 bytes: 1+8+7. Because of Pack=1, sample_counter starts at offset 1,
    /// unaligned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiveSerialDataHeader
    {
        public Byte serial_interface_id;
        public UInt64 sample_counter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public Byte[] reserved;
    }
    
    /// <summary>
    /// Marshals to 16 bytes: a one-byte interface id plus 15 reserved bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SendSerialDataHeader
    {
        public Byte serial_interface_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public Byte[] reserved;
    }


    /// <summary>
    /// Marshals to 513 bytes: a one-byte count plus 512 reserved bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InterfaceSetupHeader
    {
        public Byte interface_setup_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public Byte[] reserved;
    }
}
