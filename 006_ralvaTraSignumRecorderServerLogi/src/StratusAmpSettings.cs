/*
 * Lets a recorder server query and control Stratus amplifiers over a packet protocol, and set up
 * the host's USB network adapters that reach them. Most amplifier calls follow one pattern: wrap
 * one payload in a StratusPacket, pass it to SendPacket, check the response type, and convert the
 * reply into an Amp* result with one of the static MakeNew overloads. SendPacket keeps a single
 * connection thread, reused while it is connected to the requested address and rebuilt for any
 * other address, so alternating between amplifiers reconnects each time. File transfers share one
 * transfer object in the same way, and GetFileTransferProgress and CancelFileTransfer read it.
 * Failures are logged and returned as null, false, empty or default results; UploadFilesAsync's
 * file-count check is the exception and throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;
using log4net;
using SelraLor;
using SelraLor.Packets;
using SybeTix;
using Toolbox.Utils;
using Toolbox.Utils.SelraLor;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Holds the connection and the transfer state between calls, so one instance should serve all
    /// requests to the amplifiers it manages. A fresh instance starts with neither, and both are
    /// created on first use.
    /// </summary>
    public class StratusAmpSettings
    {
        private static ILog _logger = LogManager.GetLogger(typeof(StratusAmpSettings));

        /// <summary>
        /// Shared by every packet request made through SendPacket. It is reconnected whenever a
        /// request names an address it does not currently hold.
        /// </summary>
        protected StratusAmpConnectionWorkThread _connectionWorkThread;
        /// <summary>
        /// Shared by downloads, uploads, progress queries and cancellation. It is replaced when a
        /// transfer targets an address it was not created for.
        /// </summary>
        protected StratusAmplifierFileTransferAsync _transferAsync;

        /// <summary>
        /// The connection type and the assembly file that AssemblyLoader uses to build the
        /// IStratusConnection each time SendPacket has to reconnect.
        /// </summary>
        private string _connectionName = "SybeTix.ConfigConnection";
        private string _assemblyName = "SybeTix.dll";

        public StratusAmpSettings()
        {
        }

        /// <summary>
        /// Central send path for every amplifier request in this class. If there is no thread yet,
        /// or it is not connected to IPV4address, it closes any existing link, loads a new
        /// connection from the assembly and connects to the new address before sending. It then
        /// waits for a reply using the packet's own typical timeout.
        /// </summary>
        protected IStratusPacket SendPacket(string IPV4address, SelraLor.Packets.StratusPacket packet)
        {
            try
            {
                if (_connectionWorkThread == null || !_connectionWorkThread.HasConnection(IPV4address))
                {
                    if (_connectionWorkThread == null)
                    {
                        _connectionWorkThread = new StratusAmpConnectionWorkThread();
                    }
                    // Close runs on a freshly created thread too, so the reconnect path is the
                    // same whether or not a connection existed. The old link is dropped before the
                    // new one is opened.
                    _connectionWorkThread.Close();
                    // If the loaded object is not an IStratusConnection, the as-cast yields null.
                    // Connect then receives null, and whatever it throws is caught below.
                    IStratusConnection connection = AssemblyLoader.GetConnectionFromAssembly(_connectionName, _assemblyName) as IStratusConnection;
                    _connectionWorkThread.Connect(connection, IPV4address);
                }
                return _connectionWorkThread.SendPacket(packet, packet.GetTypicalTimeout_mS());
            }
            catch (System.Exception e)
            {
               // Every exception in connecting or sending ends here, and callers see only a null
               // response. Callers therefore treat null as "no reply" and cannot tell a connection
               // failure apart from a timeout.
               _logger.Error("SendPacket failed. Error: ", e);
            }
            return null;
        }

        /// <summary>
        /// Finds the host adapters whose description starts with the USB gadget prefix and converts
        /// each one with MakeNew(NetworkInterface). It returns an empty array when none match, and
        /// null only when enumeration or conversion throws.
        /// </summary>
        public AmpUsbNicInfo[] GetAmplifierUsbNICsInfo()
        {
            try
            {
                var nics = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.StartsWith("USB Ethernet/RNDIS Gadget"))
                    .ToArray();

                List<AmpUsbNicInfo> nicInfos = new List<AmpUsbNicInfo>();
                foreach (NetworkInterface nic in nics)
                {
                    AmpUsbNicInfo nicInfo = MakeNew(nic);
                    nicInfos.Add(nicInfo);
                }
                return nicInfos.ToArray();
            }
            catch (System.Exception e)
            {
                _logger.Error("GetAmplifierUsbNICsInfo failed. Error: ", e);
            }
            return null;
        }

        /// <summary>
        /// Sets a static IPv4 address and mask through WMI on the host adapters matching
        /// nicInfo.Description. If no adapter matches, it returns false with errstr left empty. If
        /// several match and only some fail, it can return true while errstr still holds the last
        /// failure message.
        /// </summary>
        public bool ConfigureUsbNic(AmpUsbNicInfo nicInfo, out string errstr)
        {
            errstr = "";
            bool success = false;
            try
            {
                // If nicInfo is null, this line throws and control goes to the catch. There the
                // null-conditional keeps the error message from throwing a second time.
                _logger.Info("ConfigureUsbNic - " + nicInfo.ToString());

                // Only the address and mask are checked here. An empty Description simply matches
                // no IP-enabled adapter, which gives false with no error text.
                if (string.IsNullOrEmpty(nicInfo.IPV4address) || string.IsNullOrEmpty(nicInfo.SubnetMask))
                {
                    errstr = "Parameters null or empty";
                    return false;
                }

                using (var managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    using (var objectCollection = managementClass.GetInstances())
                    {
                        // Adapters are matched by exact description and must be IP-enabled. If
                        // several match, each gets the same static address, and success is true if
                        // any call succeeded.
                        foreach (ManagementObject managementObject in objectCollection.Cast<ManagementObject>().Where(mo => (bool)mo["IPEnabled"] && (string)mo["Description"] == nicInfo.Description))
                        {
                            using (var managementBaseObject = managementObject.GetMethodParameters("EnableStatic"))
                            {
                                // EnableStatic takes arrays, so a single address and mask are each
                                // wrapped in a one-element array with matching positions.
                                managementBaseObject["IPAddress"] = new string[] { nicInfo.IPV4address };
                                managementBaseObject["SubnetMask"] = new string[] { nicInfo.SubnetMask };
                                // The result of EnableStatic is inspected. Zero means success and
                                // one means success with a restart required.
                                using (var result = managementObject.InvokeMethod("EnableStatic", managementBaseObject, null))
                                {
                                    // Convert.ToUInt32 accepts the boxed WMI value whatever its
                                    // numeric type. Any code other than 0 or 1 is reported in
                                    // errstr, but it does not reset success if an earlier adapter
                                    // already succeeded.
                                    uint returnValue = Convert.ToUInt32(result["ReturnValue"]);
                                    if (returnValue == 0 || returnValue == 1)
                                        success = true;
                                    else
                                        errstr = "Failed to set IP address on " + nicInfo.Description + ", error code " + returnValue;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("ConfigureUsbNic failed. Error: ", e);
                errstr = "Failed to set IP address on " + nicInfo?.Description;
            }
            return success;
        }

        /// <summary>
        /// Asks the amplifier to forget one stored WiFi network. Success requires a
        /// COMMAND_ACKNOWLEDGE reply; a null reply or any other packet type gives false with an
        /// explanatory errstr.
        /// </summary>
        public bool ForgetWiFiNetwork(string IPV4address, string serial_number, string ssid, out string errstr)
        {
            errstr = "";
            bool success = false;
            try
            {
                _logger.Info("ForgetWiFiNetwork - Amp.IPV4=" + IPV4address + ", Serial number=" + serial_number + ", SSID=" + ssid);

                // Serial number and SSID must contain non-whitespace text. The serial number is
                // only used in log and error text, and IPV4address is not checked here; a bad
                // address fails inside SendPacket.
                if (string.IsNullOrWhiteSpace(serial_number) || string.IsNullOrWhiteSpace(ssid))
                {
                    errstr = "Failed to Forget WiFi - parameters invalid";
                    return false;
                }

                StratusPacket requestWifiForget = new StratusPacket();
                WifiForget forget = new WifiForget();
                forget.SetSSID(ssid);
                requestWifiForget.SetPayload(forget);

                IStratusPacket response = SendPacket(IPV4address, requestWifiForget);
                // A null response covers both send failures and timeouts, because SendPacket turns
                // exceptions into null.
                success = (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE);
                if (!success)
                {
                    errstr = "Failed to Forget WiFi - unexpected command response";
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("ForgetWiFiNetwork failed. Error: ", e);
                errstr = "Failed to Forget WiFi '" + ssid + "' for amplifier '" + serial_number + "'";
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the SSIDs the amplifier reports seeing. It returns null when there is no reply,
        /// when the reply header status is anything other than 3, or when an exception occurs; an
        /// empty array means the scan succeeded but listed no networks.
        /// </summary>
        public string[] ScanAvailableWifi(string IPV4address)
        {
            try
            {
                _logger.Debug("ScanAvailableWifi - Amp.IPV4=" + IPV4address);
                StratusPacket request = new StratusPacket();
                request.SetPayload(new AvailableWifiNetworksRequest());
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null)
                {
                    // The payload is cast without checking the packet type first. A reply carrying
                    // a different payload makes this cast throw, and the catch then turns it into
                    // a null result.
                    AvailableWifiNetworks availableWifiNetworks = (AvailableWifiNetworks)response.GetPayload();
                    if (availableWifiNetworks.header.status == 3)
                    {
                        // SSIDs are copied in the amplifier's order, one array slot per network
                        // entry.
                        string[] ssids = new string[availableWifiNetworks.networks.Count];
                        for (int i = 0; i < availableWifiNetworks.networks.Count; ++i)
                        {
                            ssids[i] = availableWifiNetworks.networks[i].GetSSID();
                        }
                        return ssids;
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("ScanAvailableWifi failed. Error: ", e);
            }
            return null;
        }


        /// <summary>
        /// Sends the SSID and key in one connect request and returns true only on
        /// COMMAND_ACKNOWLEDGE. Only the SSID is logged, so the password does not reach the log.
        /// </summary>
        public bool ConnectWifi(string IPV4address, string ssid, string password)
        {
            try
            {
                _logger.Info("ConnectWifi - Amp.IPV4=" + IPV4address + ", SSID=" + ssid);

                StratusPacket request = new StratusPacket();
                var connect = new WifiConnect();
                connect.SetSSID(ssid);
                connect.SetKey(password);
                request.SetPayload(connect);
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null)
                {
                    return (response.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE);
                }
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Always returns an object. If the reply is missing or has another type, version_packet
        /// stays a default AmplifierVersionInfo and is still converted, so the caller receives a
        /// version built from an empty packet rather than null.
        /// </summary>
        public AmpVersionInfo GetAmplifierVersion(string IPV4address)
        {
            AmpVersionInfo version = new AmpVersionInfo();
            try
            {
                AmplifierVersionInfo version_packet = new AmplifierVersionInfo();
                StratusPacket request = new StratusPacket();
                request.SetPayload(new AmplifierVersionInfoRequest());
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null)
                {
                    var type = (StratusPacketTypes)response.GetPacketType();
                    if (type == StratusPacketTypes.AMPLIFIER_VERSION_INFO)
                    {
                        version_packet = (AmplifierVersionInfo)response.GetPayload();
                    }
                    else
                        _logger.Warn(string.Format("Unexpected response to get amplifier version: {0}", type));
                }
                // This runs on both paths, so a failed query still produces a populated-shape
                // result. If the conversion itself throws, the version created at the top of the
                // method is returned instead.
                version = MakeNew(version_packet);
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            return version;
        }

        /// <summary>
        /// Any reply other than ERROR_RESPONSE is treated as a status packet. With no reply or an
        /// error reply, the result is converted from a default AmplifierStatus, so the caller
        /// always receives an object.
        /// </summary>
        public AmpStatusInfo GetAmplifierStatus(string IPV4address)
        {
            AmpStatusInfo status = new AmpStatusInfo();
            try
            {
                AmplifierStatus status_packet = new AmplifierStatus();
                StratusPacket request = new StratusPacket();
                request.SetPayload(new AmplifierStatusRequest());
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null)
                {
                    if (response.GetPacketType() != (ushort)StratusPacketTypes.ERROR_RESPONSE)
                        status_packet = (AmplifierStatus)response.GetPayload();
                }
                status = MakeNew(status_packet);
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            return status;
        }

        /// <summary>
        /// Reports a connection state code alongside the network data so callers can tell where the
        /// query stopped. The code starts at UnableToCreateConnection and is moved forward as each
        /// stage is reached.
        /// </summary>
        public AmpNetworkStatusInfo GetAmplifierNetworkStatus(string IPV4address)
        {
            AmpNetworkStatusInfo nwStatus = new AmpNetworkStatusInfo();
            nwStatus.amp_connection_status = (int)ConnectionStatus.UnableToCreateConnection;
            try
            {
                // Set as soon as the try is entered. An exception thrown before a reply is
                // classified leaves this value in the result.
                nwStatus.amp_connection_status = (int)ConnectionStatus.UnableToConnectToAmplifier;
                StratusPacket request = new StratusPacket();
                request.SetPayload(new NetworkStatusRequest());
                IStratusPacket response = null;
                response = SendPacket(IPV4address, request);

                // A null reply means SendPacket failed to connect, failed to send, or timed out.
                if (response == null)
                {
                    nwStatus.amp_connection_status = (int)ConnectionStatus.NoResponseToRequestNetworkStatus;
                }
                else if (response.GetPacketType() == (ushort)StratusPacketTypes.ERROR_RESPONSE)
                {
                    nwStatus.amp_connection_status = (int)ConnectionStatus.NackResponseToRequestNetworkStatus;
                }
                else if (response.GetPacketType() == (ushort)StratusPacketTypes.NETWORK_STATUS_INFO)
                {
                    // MakeNew builds a new object, which replaces the one holding the status code.
                    // The ConnectedToAmplifier code therefore has to be assigned after the
                    // conversion, not before it.
                    nwStatus = MakeNew((NetworkStatusInfo)response.GetPayload());
                    nwStatus.amp_connection_status = (int)ConnectionStatus.ConnectedToAmplifier;
                }
                else
                {
                    nwStatus.amp_connection_status = (int)ConnectionStatus.UnexpectedResponseToRequestNetworkStatus;
                }
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            return nwStatus;
        }

        /// <summary>
        /// Only a HOST_INFO reply is used; anything else leaves a default HostInfo. That default is
        /// still converted, so the returned AmpHostInfo holds whatever a default packet's getters
        /// produce.
        /// </summary>
        public AmpHostInfo GetAmplifierHostInfo(string IPV4address)
        {
            AmpHostInfo amp_host_info = new AmpHostInfo();
            try
            {
                HostInfo hostInfo = new HostInfo();
                StratusPacket request = new StratusPacket();
                request.SetPayload(new HostInfoRequest());
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.HOST_INFO)
                {
                    hostInfo = (HostInfo)response.GetPayload();
                }
                amp_host_info = MakeNew(hostInfo);
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            return amp_host_info;
        }

        /// <summary>
        /// Saves the chosen amplifier's details as two stored connections, one under the M10 id and
        /// one under the M48 id, then decides whether to push the new connection to a running
        /// recorder. It returns true whenever the saves succeed, even if nothing is pushed; in that
        /// case error explains why when a recording is active.
        /// </summary>
        public bool SetStratusAmplifierToUse(StratusAmplifierType ampType, Guid hostId, string hostName,
            string amp_name, string serial_number, 
            string wifi_ip_address, string eth1_ip_address, string eth2_ip_address, string usb_ip_address,
            out string error)
        {
            _logger.Info(string.Format("SetStratusAmplifierToUse - amp.type={0}, hostId={1}, hostName={2}, amp_name={3}, serial_number={4}, wifi_ip={5}, eth1_ip={6}, eth2_ip={7}, usb_ip={8}",
                ampType, hostId, hostName, amp_name, serial_number, wifi_ip_address, eth1_ip_address, eth2_ip_address, usb_ip_address));

            error = "";
            // An empty or null serial number is rejected before anything is saved, with a
            // localized message.
            if (string.IsNullOrEmpty(serial_number))
            {
                error = ralvaTra.Localization.Strings.AmplifierSetToUseError1String;
                return false;
            }

            try
            {
                RecorderBuilder recorderBuilder = RecorderBuilder.GetInstance();
                Guid currentAmpId = recorderBuilder.CurrentAmplifierId;

                // When the current amplifier is M48, amplifier_guid_first is M48 and
                // amplifier_guid_second is M10. In every other case, including a current amplifier
                // that is neither, first is M10 and second is M48.
                var m10_is_current = (currentAmpId == ralvaTra.Signum.Data.AmplifierConstants.M10);
                var m48_is_current = (currentAmpId == ralvaTra.Signum.Data.AmplifierConstants.M48);
                bool current_connection_type_is_stratus = m10_is_current || m48_is_current;
                Guid amplifier_guid_first  = m48_is_current ? ralvaTra.Signum.Data.AmplifierConstants.M48 : ralvaTra.Signum.Data.AmplifierConstants.M10;
                Guid amplifier_guid_second = amplifier_guid_first == ralvaTra.Signum.Data.AmplifierConstants.M10 ? ralvaTra.Signum.Data.AmplifierConstants.M48 : ralvaTra.Signum.Data.AmplifierConstants.M10;
                
                // This record takes the id that is not currently in use. For example, with M48
                // current, this record is saved as M10 while amplifier_second is saved as M48.
                var amplifier_first = new ralvaTra.Signum.Data.AmplifierConnection()
                {
                    AmplifierId = amplifier_guid_second,
                    AmplifierName = amp_name + " | " + serial_number,
                    ConnectionType = ralvaTra.Signum.Data.AmplifierConnectionType.Isource1,
                    Address = wifi_ip_address,
                    SerialNumber = serial_number,
                    HostId = hostId, HostName = hostName,
                    Address1 = eth1_ip_address, Address2 = eth2_ip_address, Address3 = usb_ip_address
                };

                // This record takes amplifier_guid_first, which is the current id whenever a
                // Stratus amplifier is current. That is why this record, not amplifier_first, is
                // sent to the recorder below.
                var amplifier_second = new ralvaTra.Signum.Data.AmplifierConnection()
                {
                    AmplifierId = amplifier_guid_first,
                    AmplifierName = amp_name + " | " + serial_number,
                    ConnectionType = ralvaTra.Signum.Data.AmplifierConnectionType.Isource1,
                    Address = wifi_ip_address,
                    SerialNumber = serial_number,
                    HostId = hostId, HostName = hostName,
                    Address1 = eth1_ip_address, Address2 = eth2_ip_address, Address3 = usb_ip_address
                };

                // Both records are saved before any recorder decision is made. Either id can then
                // be selected later with the new addresses already stored.
                amplifier_first.Save();
                amplifier_second.Save();

                bool recording_is_active = recorderBuilder.IsRecordingToAmplifier || recorderBuilder.IsRecordingToFile;
                ralvaTra.Signum.Data.AmplifierConnection currentAmplifier = recorderBuilder.CurrentAmplifierConnection;

                // A reconnect is forced only for the same physical amplifier (same serial number)
                // whose stored addresses differ from the new ones. This lets an address change
                // take effect even during recording.
                bool reconnect_to_new_amplifier = (currentAmplifier != null && currentAmplifier.SerialNumber == amplifier_second.SerialNumber && currentAmplifier.IsAnyAddressChanged(amplifier_second));
                // The packet is sent only when the recorder is initialized and a Stratus amplifier
                // is current. On top of that, either no recording may be running or the
                // same-serial address change above must apply. For example, an idle recorder on
                // M10 gets the new connection, while a recording recorder on M10 with a different
                // serial does not.
                if (recorderBuilder.IsInitialized && current_connection_type_is_stratus && (!recording_is_active || reconnect_to_new_amplifier))
                {
                    ralvaTra.Signum.Data.Packets.AmplifierConnectionPacket packet = new ralvaTra.Signum.Data.Packets.AmplifierConnectionPacket(amplifier_second);
                    recorderBuilder.SetPacket(packet);
                }
                else
                {
                    // Recording blocks the switch, so that case gets a localized message. Any
                    // other reason for skipping the packet, such as an uninitialized recorder or a
                    // non-Stratus current amplifier, leaves error empty.
                    error = recording_is_active ? ralvaTra.Localization.Strings.AmplifierSetToUseError3String : "";
                }
                return true;
            }
            catch (System.Exception e)
            {
                _logger.Error("WriteToFile StratusAmplifierToUse failed. Error: ", e);
                return false;
            }
        }

        /// <summary>
        /// Stops recording on the amplifier in two steps on the same connection: first the host's
        /// authentication key, then the stop command. It returns true only if both requests are
        /// acknowledged.
        /// </summary>
        public bool StopCurrentRecording(string IPV4address, string amplifier_serial_number, Guid hostId, string hostName)
        {
            _logger.Info("StopCurrentRecording - IPV4address: " + IPV4address +
                         ", Amplifier serial number: " + amplifier_serial_number +
                         ", hostId: " + hostId.ToString() + 
                         ", hostName: " + hostName);
            bool success = false;
            try
            {
                // account to use for stop command
                var authentificationKey = new AuthenticationKey();
                // The key ties the stop request to this host id, host name and amplifier serial
                // number.
                authentificationKey.SetHostID(hostId);
                authentificationKey.SetHostName(hostName);
                authentificationKey.SetSerialNumber(amplifier_serial_number);

                StratusPacket request = new StratusPacket();
                request.SetPayload(authentificationKey);

                var recordingCommand = new RecordingCommand()
                {
                    host_time = DateTime.Now.Ticks,
                    operation_flags = (int)RecordingOperationFlags.StopRecording,
                    recording_mode = (int)RecordingMode.ContinuousMonitoring
                };

                // command
                StratusPacket request2 = new StratusPacket();
                request2.SetPayload(recordingCommand);

                // The command is sent only after the key is acknowledged. If the key is refused,
                // the stop command never goes out and the method returns false.
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE)
                {
                    IStratusPacket response2 = SendPacket(IPV4address, request2);
                    if (response2 != null && response2.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE)
                    {
                        success = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("StopCurrentRecording failed. Error: ", e);
            }
            return success;
        }

        /// <summary>
        /// Reads one parameter as a string. If the reply is missing or is not PARAMETER_INFO, the
        /// returned object keeps its default fields, so callers cannot tell a failed read from a
        /// default value.
        /// </summary>
        public AmpParameterInfo GetParameterInfo(string IPV4address, ushort parameter_type)
        {
            AmpParameterInfo info = new AmpParameterInfo();
            try
            {
                ParameterInfoRequest parameterInfoRequest = new ParameterInfoRequest();
                // The raw ushort is cast straight to ParameterType without a range check, so any
                // number is sent as given.
                parameterInfoRequest.SetParameterType((ParameterType)parameter_type);

                StratusPacket request = new StratusPacket();
                request.SetPayload(parameterInfoRequest);
                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.PARAMETER_INFO)
                {
                    ParameterInfo v = (ParameterInfo)response.GetPayload();
                    info.parameterType = v.parameterType;
                    info.string_value = v.GetStringValue();
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("GetParameterInfo failed. Error: ", e);
            }
            return info;
        }
        /// <summary>
        /// Writes one parameter's string value to the amplifier and returns true only when the
        /// reply is COMMAND_ACKNOWLEDGE. The value is logged in clear text.
        /// </summary>
        public bool SetParameterInfo(string IPV4address, AmpParameterInfo parameterInfo)
        {
            try
            {
                ParameterType param_type = (ParameterType)parameterInfo.parameterType;
                _logger.Info(string.Format("SetParameterInfo - Amp.IPV4={0}, parameter_type={1}, value={2}", IPV4address, param_type, parameterInfo.string_value));

                SelraLor.Packets.ParameterInfo parameterInfo_info = new SelraLor.Packets.ParameterInfo();
                parameterInfo_info.SetParameterType(param_type);
                parameterInfo_info.SetStringValue(parameterInfo.string_value);

                StratusPacket request = new StratusPacket();
                request.SetPayload(parameterInfo_info);
                IStratusPacket response = SendPacket(IPV4address, request);
                return (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE);
            }
            catch (System.Exception e)
            {
                _logger.Error("SetParameterInfo failed. Error: ", e);
            }
            return false;
        }
        
        /// <summary>
        /// Lists files of one type on the amplifier, converting each entry with
        /// MakeNew(FileListInfoItem). It returns an empty list when there is no reply, an
        /// unexpected reply or an exception, so an empty result does not prove the amplifier has no
        /// files.
        /// </summary>
        public List<AmpFileListInfo> GetFileListInfo(string IPV4address, FileType fileType)
        {
            List<AmpFileListInfo> fileList = new List<AmpFileListInfo>();
            try
            {
                StratusPacket request = new StratusPacket();
                FileListRequest flr = new FileListRequest();
                flr.file_type = (byte)fileType;
                request.SetPayload(flr);

                IStratusPacket response = SendPacket(IPV4address, request);
                if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.FILE_LIST_INFO)
                {
                    var packet = (FileListInfo)response.GetPayload();
                    foreach (var item in packet.fileListInfos)
                    {
                        fileList.Add(MakeNew(item));
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("GetFileListInfo failed. Error: ", e);
            }
            return fileList;
        }

        /// <summary>
        /// Joins file names with ", " for log lines; for example "a.bin" and "b.bin" become "a.bin,
        /// b.bin". An empty list gives an empty string, and a null list throws into the caller's
        /// catch.
        /// </summary>
        private string _filelist_to_string(List<AmpFileTransferInfo> fileList)
        {
            string files = "";
            foreach (var item in fileList)
            {
                if (files.Length > 0)
                    files += ", ";
                files += item.file_name;
            }
            return files;
        }

        /// <summary>
        /// Starts a download of the listed files into dest_folder through the shared transfer
        /// object and returns without waiting. Progress is read later with GetFileTransferProgress.
        /// </summary>
        public void DownloadFilesAsync(string IPV4address, List<AmpFileTransferInfo> fileList, string dest_folder)
        {
            try
            {
                string files = _filelist_to_string(fileList);
                _logger.Info("DownloadFilesAsync - Amp.IPV4=" + IPV4address + ", filelist=" + files);

                // The transfer object is created on first use, and the address is recorded at that
                // time. A call with a different address creates a new transfer object for that
                // amplifier.
                if (_transferAsync == null || !_transferAsync.IPaddresses.Contains(IPV4address))
                {
                    // Replacing the object drops the reference to the previous transfer. From then
                    // on, progress and cancellation refer only to this new object.
                    _transferAsync = new StratusAmplifierFileTransferAsync();
                    _transferAsync.IPaddresses.Add(IPV4address);
                }

                List<FileTransferRequest> reqList = new List<FileTransferRequest>();
                foreach (var item in fileList)
                {
                    var req = MakeNew(item);
                    reqList.Add(req);
                }
                // An empty list returns here, after the transfer object may already have been
                // created or replaced for this address.
                if (reqList.Count == 0)
                    return;

                _transferAsync.TryDownloadFiles(dest_folder, reqList);
            }
            catch (System.Exception e)
            {
                _logger.Error("DownloadFilesAsync failed. Error: ", e);
            }
        }

        /// <summary>
        /// Starts uploading exactly one file. The empty-list return and the multi-file exception
        /// both sit outside the try, so a null list or a list of two or more files throws to the
        /// caller instead of being logged.
        /// </summary>
        public void UploadFilesAsync(string IPV4address, List<AmpFileTransferInfo> fileList)
        {
            if (fileList.Count == 0)
                return;

            if (fileList.Count != 1)
            {
                // current TransferAsync class doesn't support upload multi-file at the same time yet !
                throw new System.Exception("UploadFilesAsync only supports one file at a time");
            }

            try
            {
                string files = _filelist_to_string(fileList);
                _logger.Info("UploadFilesAsync - Amp.IPV4=" + IPV4address + ", filelist=" + files);

                if (_transferAsync == null || !_transferAsync.IPaddresses.Contains(IPV4address))
                {
                    _transferAsync = new StratusAmplifierFileTransferAsync();
                    _transferAsync.IPaddresses.Add(IPV4address);
                }

                // Only the name and type of the single entry are passed on; its serial, offset and
                // size fields are not used for uploads.
                _transferAsync.TryUploadFile(fileList[0].file_name, fileList[0].file_type);
            }
            catch (System.Exception e)
            {
                _logger.Error("UploadFilesAsync failed. Error: ", e);
            }
        }

        /// <summary>
        /// Cancels whatever the shared transfer object is doing. The address is only logged, and
        /// with no transfer object the call does nothing.
        /// </summary>
        public void CancelFileTransfer(string IPV4address)
        {
            try
            {
                _logger.Info("CancelFileTransfer - Amp.IPV4=" + IPV4address);
                if (_transferAsync != null)
                {
                    _transferAsync.CancelTransfer();
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("CancelFileTransfer failed. Error: ", e);
            }
        }

        /// <summary>
        /// Tells the amplifier to apply an update file it already holds, identified by name and
        /// file type. Returns true on COMMAND_ACKNOWLEDGE.
        /// </summary>
        public bool ChangeFirmware(string IPV4address, string firmware, FileType fileType)
        {
            try
            {
                _logger.Info("ChangeFirmware - Amp.IPV4=" + IPV4address + ", firmware=" + firmware);
                StratusPacket request = new StratusPacket();
                ApplySoftwareUpdateCommand command = new ApplySoftwareUpdateCommand();
                command.SetFileName(firmware);
                command.file_type = (byte)fileType;
                request.SetPayload(command);
                IStratusPacket response = SendPacket(IPV4address, request);
                return (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE);
            }
            catch (System.Exception e)
            {
                _logger.Error("ChangeFirmware failed. Error: ", e);
            }
            return false;
        }

        /// <summary>
        /// Asks the amplifier to delete a stored update file by name and type. Like ChangeFirmware,
        /// success is judged only by a COMMAND_ACKNOWLEDGE reply.
        /// </summary>
        public bool DeleteFirmware(string IPV4address, string firmware, FileType fileType)
        {
            try
            {
                _logger.Info("DeleteFirmware - Amp.IPV4=" + IPV4address + ", firmware=" + firmware);
                StratusPacket request = new StratusPacket();
                DeleteSoftwareUpdateFileCommand command = new DeleteSoftwareUpdateFileCommand();
                command.SetFileName(firmware);
                command.file_type = (byte)fileType;
                request.SetPayload(command);
                IStratusPacket response = SendPacket(IPV4address, request);
                return (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.COMMAND_ACKNOWLEDGE);
            }
            catch (System.Exception e)
            {
                _logger.Error("DeleteFirmware failed. Error: ", e);
            }
            return false;
        }

        /// <summary>
        /// Snapshots the shared transfer object's state into a plain result. Before any transfer
        /// has started, or if reading throws, it returns a default AmpFileTransferProgressInfo.
        /// </summary>
        public AmpFileTransferProgressInfo GetFileTransferProgress(string IPV4address)
        {
            try
            {
                if (_transferAsync != null)
                {
                    AmpFileTransferProgressInfo iux = new AmpFileTransferProgressInfo
                    {
                        bytes_transferred = _transferAsync.BytesTransferred,
                        is_try_transfer = _transferAsync.IsTrying,
                        is_transfer_finished = _transferAsync.IsTransferFinished,
                        is_cancelled = _transferAsync.IsTransferCancelled(),
                        is_transfer_fail = (_transferAsync.TransferErrorMessage.Length > 0),
                        transfer_error_message = _transferAsync.TransferErrorMessage,
                        transfer_progress_message = _transferAsync.GetDownloadProgressString()
                    };

                    _logger.Debug("GetFileTransferProgress - " + iux);

                    return iux;
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("GetFileTransferProgress failed. Error: ", e);
            }
            return new AmpFileTransferProgressInfo();
        }

        #region ConvertStratusAmpNetworkInterfaces

        /// <summary>
        /// Converts a host adapter into an AmpUsbNicInfo and grades its IPv4 address. Status starts
        /// as INVALID, so an adapter with no IPv4 address keeps INVALID and leaves the address and
        /// mask unset.
        /// </summary>
        public static AmpUsbNicInfo MakeNew(NetworkInterface nic)
        {
            AmpUsbNicInfo nicInfo = new AmpUsbNicInfo();
            nicInfo.Description = nic.Description;
            nicInfo.MacAddress = SelraLor.Misc.GetMacAddress(nic.GetPhysicalAddress().GetAddressBytes());

            // Only Up and Down keep their meaning; every other operational state collapses to
            // Other.
            OpStatus status = nic.OperationalStatus == OperationalStatus.Up ? OpStatus.Up
                                : nic.OperationalStatus == OperationalStatus.Down ? OpStatus.Down
                                : OpStatus.Other;
            nicInfo.OperationalStatus = (int)status;

            nicInfo.Status = (int)AmpUsbStatus.INVALID;

            var ip_v4_unicasts = nic.GetIPProperties().UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
            nicInfo.DhcpEnabled = nic.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
            foreach (UnicastIPAddressInformation unicastAddress in ip_v4_unicasts)
            {
                nicInfo.SubnetMask = unicastAddress.IPv4Mask.ToString();
                var ipaddress = unicastAddress.Address.ToString();
                nicInfo.IPV4address = ipaddress;
                // 169.254 is the IPv4 link-local range, which a host assigns itself when no
                // address is configured or leased.
                if (ipaddress.StartsWith("169.254"))
                    nicInfo.Status = (int)AmpUsbStatus.ONLY_SELFASSIGNED_ADDR;
                else if (ipaddress.StartsWith("172.27.27"))
                {
                    nicInfo.Status = (int)AmpUsbStatus.PROPER_ADDR_FOR_AMP;
                    break;
                }
                else
                    nicInfo.Status = (int)AmpUsbStatus.NOT_PROPER_ADDR_FOR_AMP;
            }
            return nicInfo;
        }

        /// <summary>
        /// Copies both the host identity and the authenticated host identity reported by the
        /// amplifier into the host-side result.
        /// </summary>
        public static AmpHostInfo MakeNew(HostInfo hostInfo)
        {
            return new AmpHostInfo()
            {
                host_id = hostInfo.GetHostID(),
                host_name = hostInfo.GetHostName(),
                authenticated_host_id = hostInfo.GetAuthenticatedHostID(),
                authenticated_host_name = hostInfo.GetAuthenticatedHostName()
            };
        }

        /// <summary>
        /// Copies WiFi and per-interface status from the packet into new objects. MAC addresses are
        /// copied into fresh 6-byte arrays, so the result does not share those arrays with the
        /// packet. A source MAC shorter than 6 bytes makes Array.Copy throw.
        /// </summary>
        public static AmpNetworkStatusInfo MakeNew(NetworkStatusInfo nwStatus)
        {
            AmpNetworkStatusInfo ans = new AmpNetworkStatusInfo();

            ans.wifi_status = nwStatus.header.wifi_status;
            ans.wifi_signal_dbm = nwStatus.header.wifi_signal_dbm;
            ans.wifi_ssid = nwStatus.GetWifiSSID();
            ans.wifi_ap_mac = new byte[6];
            Array.Copy(nwStatus.header.wifi_ap_mac, ans.wifi_ap_mac, 6);

            ans.network_infos = new List<AmpNetworkStatusItem>();
            foreach (NetworkStatusItem nsi in nwStatus.network_infos)
            {
                AmpNetworkStatusItem item = new AmpNetworkStatusItem();
                item.name = nsi.GetName();
                item.type = (byte)nsi.type;
                item.mac = new byte[6];
                Array.Copy(nsi.mac, item.mac, 6);
                item.ip = nsi.ip;
                // The packet stores enabled and connected as numbers; any non-zero value becomes
                // true.
                item.enabled = (nsi.enabled != 0);
                item.connected = (nsi.connected != 0);
                ans.network_infos.Add(item);
            }
            return ans;
        }

        /// <summary>
        /// Maps the version packet field by field; string fields come through the packet's getter
        /// methods.
        /// </summary>
        public static AmpVersionInfo MakeNew(AmplifierVersionInfo version_packet)
        {
            return new AmpVersionInfo()
            {
                amplifier_name = version_packet.GetAmplifierName(),
                module_info = version_packet.GetModuleInfo(),
                firmware_version = version_packet.GetFirmwareVersion(),
                serial_number = version_packet.GetSerialNumber(),
                sdk_major_version = version_packet.sdk_major_version,
                sdk_minor_version = version_packet.sdk_minor_version,
                monfw_version = version_packet.GetMonitorFW_Version(),
                module_serial = version_packet.GetModuleSerial(),
                versions_fpgas = version_packet.GetVersionsFPGAs()
            };
        }

        /// <summary>
        /// Copies the status fields one to one with no conversion, so units and ranges are exactly
        /// those the packet carries.
        /// </summary>
        public static AmpStatusInfo MakeNew(AmplifierStatus amplifierStatus)
        {
            return new AmpStatusInfo()
            {
                recording_mode = amplifierStatus.recording_mode,
                operation_flags = amplifierStatus.operation_flags,
                battery_level = amplifierStatus.battery_level,
                battery_status = amplifierStatus.battery_status,
                internal_storage_mb = amplifierStatus.internal_storage_mb,
                remaining_mb = amplifierStatus.remaining_mb,
                sample_counter = amplifierStatus.sample_counter,
                daisy_chain_crc = amplifierStatus.daisy_chain_crc,
                wifi_signal_strength = amplifierStatus.wifi_signal_strength
            };
        }

        /// <summary>
        /// Uses GetLastModifiedSafe for the timestamp, while the other fields are copied directly
        /// from the packet item.
        /// </summary>
        public static AmpFileListInfo MakeNew(FileListInfoItem infoItem)
        {
            return new AmpFileListInfo()
            {
                file_type = infoItem.file_type,
                file_name = infoItem.GetFileName(),
                file_serial = infoItem.file_serial,
                file_size = infoItem.file_size,
                last_modified = infoItem.GetLastModifiedSafe()
            };
        }

        /// <summary>
        /// Builds one transfer request per requested file. The file name is set through SetFileName
        /// after the initializer because the packet exposes it only through that setter.
        /// </summary>
        public static FileTransferRequest MakeNew(AmpFileTransferInfo infoItem)
        {
            var ftr = new FileTransferRequest()
            {
                file_type = (byte)infoItem.file_type,
                file_serial = infoItem.file_serial,
                offset = infoItem.offset,
                read_write_size = infoItem.read_write_size,
                chunk_size = infoItem.chunk_size
            };
            ftr.SetFileName(infoItem.file_name);
            return ftr;
        }

        #endregion
    }


}
