/*
 * Declares data-contract types for file listings, file transfer requests and progress, network
 * status, device status, parameters and USB NIC details. Raw byte and int fields become enums only
 * through the Get methods, which cast without checking the value. Network snapshots are compared
 * through IsChanged: AmpNetworkStatusInfo checks its own fields, then hands each network_infos
 * entry, in list order, to AmpNetworkStatusItem.IsChanged. The IP accessors pick interfaces from
 * network_infos by type and format the address through Misc.
 */
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace Toolbox.Utils.SelraLor
{
#region AmpFileListInfo
	[DataContract]
	public class AmpFileListInfo
	{
		[DataMember]
		public byte file_type;

		[DataMember]
		public string file_name;

		[DataMember]
		public uint file_size;

		[DataMember]
		public uint file_serial;

		[DataMember]
		public DateTime last_modified;
	}
#endregion


#region AmpFileTransferInfo

	public class AmpFileTransferInfo
	{
		public FileType file_type;
		public byte direction;
		public string file_name;
		public uint file_serial;
		public uint offset;
		public uint read_write_size;
		public ushort chunk_size;

		/// <summary>
		/// Download request: direction 0, the serial picks the file, offset 0, and read_write_size
		/// is uint.MaxValue rather than a known length.
		/// </summary>
		public static AmpFileTransferInfo MakeDownloadInfo(FileType fileType, string filename, uint fileSerial)
		{
			var ret = new AmpFileTransferInfo
			{
				direction = 0,
				file_type = fileType,
				file_serial = fileSerial,
				offset = 0,
				read_write_size = uint.MaxValue,
				chunk_size = 49152,
				file_name = filename
			};
			return ret;
		}

		/// <summary>
		/// Upload request: direction 1, serial 0, and read_write_size is the exact fileSize; both
		/// factories use the same 49152-byte chunk_size.
		/// </summary>
		public static AmpFileTransferInfo MakeUploadInfo(FileType fileType, string filename, uint fileSize)
		{
			var ret = new AmpFileTransferInfo
			{
				direction = 1,
				file_type = fileType,
				file_serial = 0,
				offset = 0,
				read_write_size = fileSize,
				chunk_size = 49152,
				file_name = filename
			};
			return ret;
		}
	}

	/// <summary>
	/// Every flag starts false and both messages start null; ToString writes all seven fields on
	/// one line.
	/// </summary>
	public class AmpFileTransferProgressInfo
	{
		public uint bytes_transferred;

		public bool is_try_transfer = false;
		public bool is_transfer_finished = false;
		public bool is_cancelled = false;
		public bool is_transfer_fail = false;

		public string transfer_error_message = null;
		public string transfer_progress_message = null;

		public override string ToString()
		{
			return string.Format("bytes_transferred={0}, is_try_transfer={1}, is_transfer_finished={2}, is_cancelled={3}, is_transfer_fail={4}, transfer_error_message={5}, transfer_progress_message={6}", 
				bytes_transferred, 
				is_try_transfer, 
				is_transfer_finished, 
				is_cancelled, 
				is_transfer_fail, 
				transfer_error_message, 
				transfer_progress_message);
		}
	}

#endregion

#region AmpNetworkStatusInfo

	[DataContract]
	public struct AmpNetworkStatusItem
	{
		[DataMember]
		public string name;
		[DataMember]
		public byte type;
		[DataMember]
		public byte[] mac;
		[DataMember]
		public uint ip;
		[DataMember]
		public bool enabled;
		[DataMember]
		public bool connected;

		/// <summary>
		/// True when any field differs. Strings compare by value, and the mac bytes compare element
		/// by element through SequenceEqual, so both items need a non-null mac.
		/// </summary>
		public bool IsChanged(AmpNetworkStatusItem other)
		{
			return name != other.name || 
				type != other.type ||
				ip != other.ip || 
				enabled != other.enabled ||
				connected != other.connected ||
				!mac.SequenceEqual(other.mac);
		}

		public AmpNetworkType GetNetworkType()
		{
			return (AmpNetworkType)type;
		}
	}

	[DataContract]
	public struct AmpNetworkStatusInfo
	{
		[DataMember]
		public byte amp_connection_status;
		[DataMember]
		public sbyte wifi_status;
		[DataMember]
		public short wifi_signal_dbm;
		[DataMember]
		public string wifi_ssid;
		[DataMember]
		public byte[] wifi_ap_mac;
		[DataMember]
		public List<AmpNetworkStatusItem> network_infos;

		/// <summary>
		/// wifi_signal_dbm and wifi_ap_mac are not compared, so a snapshot that differs only in
		/// those fields reports no change.
		/// </summary>
		public bool IsChanged(AmpNetworkStatusInfo other)
		{
			return (amp_connection_status != other.amp_connection_status ||
				wifi_status != other.wifi_status ||
				wifi_ssid != other.wifi_ssid ||
				IsInfosChanged(other.network_infos));
		}

		/// <summary>
		/// Both lists null means unchanged, and exactly one null means changed. Otherwise entries
		/// are compared position by position, so [A,B] against [B,A] reports a change even though
		/// the items match.
		/// </summary>
		public bool IsInfosChanged(List<AmpNetworkStatusItem> other_network_infos)
		{
			if ((network_infos != null && other_network_infos == null) || (network_infos == null && other_network_infos != null))
				return true;

			if (network_infos == null && other_network_infos == null)
				return false;

			if (network_infos.Count != other_network_infos.Count)
				return true;

			for (int ii = 0; ii < network_infos.Count; ii++)
			{
				if (network_infos[ii].IsChanged(other_network_infos[ii]))
					return true;
			}

			return false;
		}

		public ConnectionStatus GetConnectionStatus()
		{
			return (ConnectionStatus)amp_connection_status;
		}

		/// <summary>
		/// Needs a wifi entry that is connected, a wifi_status of zero or more and a non-empty
		/// SSID; wifi_ssid must not be null once a wifi entry exists.
		/// </summary>
		public bool IsWifiConnected()
		{
			AmpNetworkStatusItem wifiItem;
			if (GetWiFiItem(out wifiItem))
			{
				return wifiItem.connected && wifi_status >= 0 && wifi_ssid.Length > 0;
			}
			return false;

		}

		/// <summary>
		/// Takes the first entry whose type casts to wifi. With no match, or a null list, wifiItem
		/// is a default struct and the result is false.
		/// </summary>
		public bool GetWiFiItem(out AmpNetworkStatusItem wifiItem)
		{
			wifiItem = new AmpNetworkStatusItem();
			if (network_infos != null)
			{
				foreach (var ii in network_infos)
				{
					if (ii.GetNetworkType() == AmpNetworkType.wifi)
					{
						wifiItem = ii;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null unless IsWifiConnected holds, so an unconnected wifi entry yields no
		/// address.
		/// </summary>
		public string GetWifiIPaddr()
		{
			if (IsWifiConnected())
			{
				AmpNetworkStatusItem wifiItem;
				if (GetWiFiItem(out wifiItem))
				{
					return Misc.GetIPaddress(wifiItem.ip);
				}
			}
			return null;
		}

		public string GetEthernet1IPaddr()
		{
			return GetEthernetIPaddr(0);
		}

		public string GetEthernet2IPaddr()
		{
			return GetEthernetIPaddr(1);
		}

		/// <summary>
		/// Ethernet entries are sorted by the MAC text from Misc.GetMacAddress, so the index
		/// follows that order, not list order. With two ethernet entries, idx 0 and 1 return
		/// addresses and idx 2 returns null. network_infos must be non-null here.
		/// </summary>
		public string GetEthernetIPaddr(int idx)
		{
			var tarray = network_infos.Where(i => i.GetNetworkType() == AmpNetworkType.ethernet).OrderBy(o => Misc.GetMacAddress(o.mac)).ToArray();
			if (idx >= 0 && idx < tarray.Length)
			{
				return Misc.GetIPaddress(tarray[idx].ip);
			}

			return null;
		}

		/// <summary>
		/// Uses the first usb_ethernet entry in list order without sorting, and returns null when
		/// there is none.
		/// </summary>
		public string GetUSBEthernetIPaddr()
		{
			var ni = network_infos.Where(i => i.GetNetworkType() == AmpNetworkType.usb_ethernet).ToArray();
			if (ni.Length > 0)
			{
				return Misc.GetIPaddress(ni[0].ip);
			}

			return null;
		}
	}

#endregion


#region AmpParameterInfo

	[DataContract]
	public class AmpParameterInfo
	{
		[DataMember]
		public UInt16 parameterType;

		[DataMember]
		public string string_value;
	}

#endregion

#region AmpStatusInfo
	[DataContract]
	public struct AmpStatusInfo
	{
		[DataMember]
		public byte recording_mode;
		[DataMember]
		public byte operation_flags;
		[DataMember]
		public byte battery_level;
		[DataMember]
		public byte battery_status;
		[DataMember]
		public UInt16 internal_storage_mb;
		[DataMember]
		public UInt16 remaining_mb;
		[DataMember]
		public UInt64 sample_counter;
		[DataMember]
		public UInt64 daisy_chain_crc;
		[DataMember]
		public Int16 wifi_signal_strength;
		[DataMember]
		public UInt32 ethernet_ip;

		/// <summary>
		/// The raw byte is cast directly, so a value with no matching member passes through as an
		/// undefined enum value.
		/// </summary>
		public RecMode GetRecMode()
		{
			return (RecMode)recording_mode;
		}

		public OpFlags GetOpflags()
		{
			return (OpFlags)operation_flags;
		}
	}
#endregion


#region AmpUsbNicInfo

	[DataContract]
	public class AmpUsbNicInfo
	{
		// NicStatus - Enum
		[DataMember]
		public int Status;

		[DataMember]
		public string Description;

		// IPV4Address
		[DataMember]
		public string IPV4address;

		[DataMember]
		public string SubnetMask;

		[DataMember]
		public string MacAddress;

		[DataMember]
		public bool DhcpEnabled;
		[DataMember]
		public int OperationalStatus;

		/// <summary>
		/// Status and OperationalStatus are cast unchecked, so ToString prints the number for any
		/// value with no matching member.
		/// </summary>
		public NicStatus GetNicStatus()
		{
			return (NicStatus)Status;
		}

		public OpStatus GetOpStatus()
		{
			return (OpStatus)OperationalStatus;
		}

		public override string ToString()
		{
			return "Status=" + GetNicStatus().ToString() + Description + " at " + IPV4address + ", mask=" + SubnetMask + ", MAC=" + MacAddress + ", DHCP=" + DhcpEnabled + ", OpStatus=" + GetOpStatus().ToString();
		}
	}

#endregion

}//namespace Toolbox.Utils.SelraLor
