/*
 * Helpers for the amplifier link: fixed USB-link addresses and ports, conversions between dotted
 * IPv4 strings and 32-bit values, and a MAC formatter. They also inspect and set up the host's USB
 * RNDIS adapters through Windows APIs. GetAmplifierUsbNICsInfo finds adapters by description and
 * builds an AmpUsbNicInfo for each through MakeNew, which classifies the adapter's IPv4 addresses.
 * ConfigureUsbNic matches an adapter by that same description in WMI and assigns it a static
 * address and mask.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using SelraLor;
using SelraLor.Packets;
using Toolbox.Utils.SelraLor;

using log4net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Management;

namespace SelraLor
{
    public static class Misc
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Misc));

        /// <summary>
        /// The IPV4 address of the amplifiers end of the USB link is this fixed address.
        /// </summary>
        public static string StratusAmplifier_USB_IPV4_address = "172.27.27.1"; //use this fixed IP-address
        public static int StratusAmplifier_ObservationPort = 4447;
        public static int StratusAmplifier_MainPort = 4445;
        public static int StratusAmplifier_CatchupPort = 4446;
        public static int StratusAmplifier_EchoPort = 4433;

        /// <summary>
        /// MakeNew treats any address beginning 172.27.27 as proper for the amplifier, and this
        /// default host address shares that /24 subnet with the amplifier address above.
        /// </summary>
        public static string StratusDefaultHost_USB_NIC_IPV4_address = "172.27.27.199";
        public static string StratusDefaultHost_USB_NIC_IPV4_subnet_mask = "255.255.255.0";

        public static string GetIPaddress(uint ip)
        {
            byte b0 = (byte)(ip >> 24);
            byte b1 = (byte)((ip & 0x00ff0000) >> 16);
            byte b2 = (byte)((ip & 0x0000ff00) >> 8);
            byte b3 = (byte)(ip & 0x000000ff);
            return b0.ToString() + "." + b1.ToString() + "." + b2.ToString() + "." + b3.ToString();
        }

        /// <summary>
        /// Returns 0 for anything that is not four integer parts from 0 to 255.
        /// </summary>
        public static uint GetIPaddressU32(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return 0;
            var p = ip.Split('.');
            if (p.Length != 4) return 0;

            int[] v = new int[4];
            for (int i = 0; i < 4; i++)
            {
                // int.TryParse with its default style also accepts surrounding whitespace and a
                // leading sign, so " 10" or "+10" pass. "256", "a" or an empty part return 0.
                if (!int.TryParse(p[i], out v[i]) || v[i] < 0 || v[i] > 255)
                {
                    return 0;
                }
            }
            return (uint)((v[0] << 24) | (v[1] << 16) | (v[2] << 8) | (v[3]));
        }

        /// <summary>
        /// Valid if not 0.0.0.0 or 169.254.xxx.xxx
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static bool IsIPaddressValid(string ip)
        {
            uint val = Misc.GetIPaddressU32(ip);
            byte b0 = (byte)(val >> 24);
            byte b1 = (byte)((val & 0x00ff0000) >> 16);
            return val != 0 && !(b0 == 169 && b1 == 254);
        }

        public static string GetMacAddress(byte[] mac)
        {
            string str = "";
            for (int v = 0; v < mac.Length; v++)
            {
                // Gives lowercase two-digit hex with colons between bytes, e.g. 00:1a:2b:3c:4d:5e.
                // An empty array gives an empty string.
                str += mac[v].ToString("x2");
                if (v < mac.Length - 1)
                {
                    str += ":";
                }
            }
            return str;
        }

        public static AmpUsbNicInfo[] GetAmplifierUsbNICsInfo()
        {
            try
            {
                // Adapters are recognised only by this description prefix. The method returns an
                // empty array when none match and null if enumeration throws, so callers have to
                // handle both.
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.Description.StartsWith("USB Ethernet/RNDIS Gadget")).ToArray();
                List<AmpUsbNicInfo> nicInfo = new List<AmpUsbNicInfo>();

                foreach (var v in nics)
                {
                    AmpUsbNicInfo info = Misc.MakeNew(v);
                    nicInfo.Add(info);
                }
                return nicInfo.ToArray();
            }
            catch (Exception ex)
            {
                _logger.Error("GetAmplifierUsbNICsInfo failed. Error: ", ex);
            }
            return null;
        }

        public static bool ConfigureUsbNic(AmpUsbNicInfo nicInfo, out string errstr)
        {
            errstr = "";
            bool bResult = false;
            try
            {
                _logger.Info("ConfigureUsbNic - " + nicInfo.ToString());

                // The description is the WMI match key below, so it must equal the adapter's WMI
                // Description exactly.
                if (string.IsNullOrEmpty(nicInfo.IPV4address) || string.IsNullOrEmpty(nicInfo.SubnetMask))
                {
                    errstr = "Parameters null or empty";
                    return false;
                }
                using (var mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (var instances = mc.GetInstances())
                    foreach (var mo in instances.Cast<ManagementObject>().Where(mo => (bool)mo["IPEnabled"] && (string)mo["Description"] == nicInfo.Description))
                    using (var configParams = mo.GetMethodParameters("EnableStatic"))
                    {
                        configParams["IPAddress"] = new string[] { nicInfo.IPV4address };
                        configParams["SubnetMask"] = new string[] { nicInfo.SubnetMask };
                        using (var outParams = mo.InvokeMethod("EnableStatic", configParams, null))
                        {
                            // 0 is success and 1 is success with a reboot required.
                            uint ret = Convert.ToUInt32(outParams["ReturnValue"]);
                            if (ret == 0 || ret == 1)
                            {
                                bResult = true;
                            }
                            else
                            {
                                _logger.Error("ConfigureUsbNic - EnableStatic returned " + ret);
                                errstr = "Failed to set IP address on " + nicInfo.Description;
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                _logger.Error("ConfigureUsbNic failed. Error: ", ex);
                // The ?. keeps building this message from throwing again when the failure came
                // from a null nicInfo.
                errstr = "Failed to set IP address on " + nicInfo?.Description;
            }
            return bResult;
        }

        public static AmpUsbNicInfo MakeNew(NetworkInterface nic)
        {
            AmpUsbNicInfo info = new AmpUsbNicInfo();

            info.Description = nic.Description;
            info.MacAddress = Misc.GetMacAddress(nic.GetPhysicalAddress().GetAddressBytes());
            // Statuses other than Up and Down are folded into one value.
            var opstatus = (nic.OperationalStatus == OperationalStatus.Up ? OpStatus.Up : nic.OperationalStatus == OperationalStatus.Down ? OpStatus.Down : OpStatus.Other_CheckSpeedParam);
            info.OperationalStatus = (int)opstatus;
            // Stays INVALID when the adapter has no IPv4 address, which also leaves IPV4address
            // and SubnetMask unset.
            info.Status = (int)AmpUsbStatus.INVALID;
            var addresses = nic.GetIPProperties().UnicastAddresses.Where(u => u.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();
            info.DhcpEnabled = nic.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;

            foreach (var add in addresses)
            {
                info.SubnetMask = add.IPv4Mask.ToString();

                string ip = add.Address.ToString();
                info.IPV4address = ip;
                if (ip.StartsWith("169.254"))
                {
                    info.Status = (int)AmpUsbStatus.ONLY_SELFASSIGNED_ADDR;
                }
                else if (ip.StartsWith("172.27.27"))
                {
                    info.Status = (int)AmpUsbStatus.PROPER_ADDR_FOR_AMP;
                    break;
                }
                else
                {
                    info.Status = (int)AmpUsbStatus.NOT_PROPER_ADDR_FOR_AMP;
                }
            }

            return info;
        }
    }
}
