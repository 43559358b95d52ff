/*
 * Drives a Stratus amplifier over its packet connection. On connect it logs the amplifier's clock,
 * asks for network status, sets a 1000 ms status interval, and requests status and version. It
 * authenticates with host id, host name and serial number, tracks the daisy chain of modules, and
 * relays vital-sign serial port traffic both ways. It also serves the photic callback by
 * configuring a trigger output. Entering impedance mode drops the common rate to 250 Hz and starts
 * a self-restarting timer that alternates direct-reference and normal impedance configuration;
 * leaving impedance stops the timer and can restore the FENVEZA rate. Results reach clients as
 * packets on _packetQueue.
 */
using log4net;
using System;
using System.Configuration;
using System.Timers;
using ralvaTra.Patient.Extensions;
using SelraLor;
using SelraLor.Packets;
using SelraLor.Tools;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using SybeTix;

namespace ralvaTra.Signum.Amplifiers
{
    class StratusAmplifier : CatchupStratusInterfaceAmplifier, IStratusPhoticCallBack
    {
        #region Implementation
        protected static ILog _logger = log4net.LogManager.GetLogger(typeof(StratusAmplifier));

        /// <summary>
        /// One-shot timer for alternating impedance configuration; it is replaced on each entry
        /// into impedance mode and restarted from its own handler.
        /// </summary>
        private Timer _impedanceSwitchTimer;
        /// <summary>
        /// Period of the impedance switch timer in milliseconds.
        /// </summary>
        private int _refImpedanceTimeSwitchInMilliseconds;
        /// <summary>
        /// Written in _RequestDaisyChain as the reported module count minus one.
        /// </summary>
        private int _physicalAmplifierModuleCount;
        /// <summary>
        /// Created with this instance as its callback. SetInfo hands it recording and photic
        /// commands, and Dispose disposes it.
        /// </summary>
        protected StratusAmplifierPhotic _amplifierPhotic;
        /// <summary>
        /// Common sampling rate in Hz applied when entering impedance mode.
        /// </summary>
        private int _defaultImpedanceSamplingRate = 250;

        public StratusAmplifier() : base()
        {
            _ampBehaviour = StratusAmpBehaviour.StopAll_SendEndOfRecording | StratusAmpBehaviour.SendOStimeWhenSendExamInfo | StratusAmpBehaviour.EnsureImpedanceLEDsOff;
            // TryParse fails for a missing or non-integer setting, which leaves the 1500 ms
            // default.
            if (!int.TryParse(ConfigurationManager.AppSettings["StratusAmp_RefImpedanceTimeSwitch"], out _refImpedanceTimeSwitchInMilliseconds))
            {
                _refImpedanceTimeSwitchInMilliseconds = 1500;
            }
            _amplifierPhotic = new StratusAmplifierPhotic(this);
        }

        public override void Dispose()
        {
            _amplifierPhotic.Dispose();	
			_amplifierPhotic = null;
            base.Dispose();
        }

        /// <summary>
        /// Order on connect: the OS time query runs before the base connect handling, then network
        /// status, the status interval, status and version are requested.
        /// </summary>
        protected override void _OnConnected()
        {
            _RequestAmplifierOStime();
            base._OnConnected();

            _RequestNetworkStatus();

            _SendAmplifierConfiguration(1000); 


            _RequestAmplifierStatus(1000);
            _RequestAmplifierVersion();
        }

        protected override void _SetIPAddressIfNeeded(IStratusConnection connection)
        {
            try
            {
                // Without a stored connection there are no addresses to send, so nothing is sent.
                if (_lastConnection == null)
                {
                    _logger.Warn("_lastConnection is null");
                    return;
                }

                StratusPacket setIPAddress = new StratusPacket();
                var wholeHBpacket = false;

                // Each interface takes its address from _lastConnection, and a null address is
                // sent as 0.0.0.0. Address1 goes to 802.1, Address2 to CAT5, Address3 to WiFi and
                // Address to USB.
                var ipAdd = new System.Collections.Generic.List<IPaddrAndType>
                {
                    new IPaddrAndType { IP = _lastConnection.Address1 ?? "0.0.0.0", Type = EthernetType.ETH_802_1  },
                    new IPaddrAndType { IP = _lastConnection.Address2 ?? "0.0.0.0", Type = EthernetType.ETH_CAT5 },
                    new IPaddrAndType { IP = _lastConnection.Address3 ?? "0.0.0.0", Type = EthernetType.WIFI      },
                    new IPaddrAndType { IP = _lastConnection.Address  ?? "0.0.0.0", Type = EthernetType.USB_NCM   }
                };

                // The connection parameters supply the IV and key that are passed into the
                // SetIPaddress payload.
                var strInf = StratusAmplifierTools.GetStratusAmplifierConnectionParams();
                setIPAddress.SetPayload(new SelraLor.Packets.SetIPaddress(ipAdd, strInf.IV, strInf.KEY, wholeHBpacket));

                // Sent with timeout 0; no reply is read.
                connection.SendPacket(setIPAddress, 0);
                
            }
            catch (Exception e)
            {
                // Any failure is logged and not rethrown.
                _logger.Error("_SetIPAddressIfNeeded failed. Error: ", e);
            }
        }



        /// <summary>
        /// After the base handling, an event whose event_type_id is 2 triggers a new daisy-chain
        /// query; the payload is read as an Event.
        /// </summary>
        protected override void _ProcessAmpEvent(StratusPacket data)
        {
            base._ProcessAmpEvent(data);
            if (((SelraLor.Packets.Event)data.GetPayload()).event_type_id == 2)
            {
                _RequestDaisyChain();
            }
        }


        /// <summary>
        /// If the same amplifier (same serial) is connected and only an address differs, the new
        /// connection is stored and base.SetConnection is skipped. Every other case goes through
        /// base.SetConnection and then a daisy-chain query: a changed serial, a first or null
        /// connection, not being connected, or no address change.
        /// </summary>
        public override void SetConnection(AmplifierConnection connection)
        {
            _logger.Info("SetConnection - " + connection);

            var selectedAmpWasChanged = (connection != null) && (_lastConnection != null) && (connection.SerialNumber != _lastConnection.SerialNumber);
            if (selectedAmpWasChanged)
            {
                _logger.Info("Selected amplifier has changed: " + connection.SerialNumber + " - was: " + _lastConnection.SerialNumber);
            }

            var addressChange = false;
            if((IsConnected) && (connection != null) && (_lastConnection != null))
            {
                addressChange = connection.IsAnyAddressChanged(_lastConnection);
            }

            // Stored before the early return, so later IP and authentication packets use the new
            // addresses.
            _lastConnection = connection;

            // Don't use a new connection because the amplifier is the same
            // Is address change = will not set anything
            if (!selectedAmpWasChanged && addressChange)
            {
                _logger.Debug("SetConnection - IP address change detected " + connection.ToString());
                return;
            }

            base.SetConnection(connection);

            _RequestDaisyChain();
        }

        /// <summary>
        /// Recording command info goes to the photic handler and then also reaches base.SetInfo.
        /// Vital-sign port open, vital-sign write and photic commands are handled here only. The
        /// as-casts give null for a mismatched type, which the vital-sign handlers log.
        /// </summary>
        public override void SetInfo(IInfoBase info)
        {
            if (info.InfoType == InfoTypes.RecorderCommandInfo)
            {
                _amplifierPhotic.OnRecordingCommand(info as RecordingCommandInfo);
            }
            if (info.InfoType == InfoTypes.VitalSigns_StratusAmp_OpenPort)
            {
                _OnVitalSigns_StratusAmp_OpenPort(info as VitalSigns_StratusAmp_OpenPort);
                return;
            }
            else if (info.InfoType == InfoTypes.VitalSigns_StratusAmp_Write)
            {
                _OnVitalSigns_StratusAmp_Write(info as VitalSigns_StratusAmp_Write);
                return;
            }
            else if (info.InfoType == InfoTypes.PhoticCommandInfo)
            {
                _amplifierPhotic.OnPhoticCommand(info as PhoticCommandInfo);
                return;
            }
            base.SetInfo(info);
        }

        /// <summary>
        /// Sends host id (Guid.Empty when HostId is null), host name and serial number with a 2000
        /// ms timeout. On a NACK reply, its error code becomes nackStatus and sets the top warning:
        /// wrong amplifier for a serial mismatch, authentication error otherwise. With no reply,
        /// nackStatus stays Unassigned and no warning is set. The return value is _IsAck's verdict.
        /// </summary>
        protected override bool _Authenticate(IStratusConnection connection, out NackStatus nackStatus)
        {
            Guid MID = _lastConnection.HostId != null ? (Guid)_lastConnection.HostId : Guid.Empty;
            var serverSn = "Send Authenticate";          
            _logger.Debug(serverSn);

            var ak = new AuthenticationKey();
            ak.SetHostID(MID);
            ak.SetHostName(_lastConnection.HostName);
            ak.SetSerialNumber(_lastConnection.SerialNumber);

            StratusPacket verInfo = base._SendPacket<AuthenticationKey>(connection, ak, timeOut_mS: 2000);
            var isAck = _IsAck(verInfo);
            nackStatus = NackStatus.Unassigned;
            if (!isAck && (verInfo != null))
            {
                var nack = (Nack)verInfo.GetPayload();
                nackStatus = (NackStatus)nack.error_code;
                if (nackStatus == NackStatus.StratusSL_SerialNumberMismatch)
                { 
                    _SetTopWarningMessage(TopWarningMessage.WrongAmplifier);
                }
                else
                {
                    _SetTopWarningMessage(TopWarningMessage.AmplifierAuthenticationError);
                }

            }
           
            return isAck;
        }


        /// <summary>
        /// Reads the amplifier clock with a 1000 ms timeout only to log it; the timestamp is
        /// converted as Unix time. A null reply is logged at debug level, and exceptions are
        /// logged, not thrown.
        /// </summary>
        protected void _RequestAmplifierOStime()
        {
            try
            {
                _logger.Debug("Send OSTimeRequest");
                StratusPacket packetOSTime = base._SendPacket<OSTimeRequest>
                    (_stratusConnection, new OSTimeRequest(), timeOut_mS: 1000);
                if (packetOSTime != null)
                {
                    OSTime osTime = (OSTime)packetOSTime.GetPayload();
                    DateTime value2 = Time.FromUnixTime(osTime.timestamp);
                    _logger.Info("Time on Amplifier: " + value2.ToString("yyyy-MM-dd HH:mm:ss,fff"));
                }
                else
                    _logger.Debug("Failed to get OS time from amp. Response was null");
            }
            catch (Exception ex)
            {
                _logger.Error("_RequestAmplifierOStime failed.", ex);
            }
        }

        /// <summary>
        /// Asks for the daisy chain with a 1000 ms timeout. On a reply that is not a NACK, the
        /// module count is stored in the setup and the converted info is queued for clients. The
        /// raw reply is returned, but every caller in this class ignores it.
        /// </summary>
        private StratusPacket _RequestDaisyChain()
        {
            var ec = "SendRequestDaisyChain";
            _logger.Debug(ec);

            StratusPacket daisyRes = base._SendPacket<DaisyChainRequest>(_stratusConnection, new DaisyChainRequest(), timeOut_mS: 1000);

            if (daisyRes != null && daisyRes.GetPacketType() != StratusPacketType.Nack)
            {
                DaisyChain dc = (DaisyChain)daisyRes.GetPayload();
                DaisyChainInfo sDaisyChainInfo = _StratusToSoftwareDaisy(dc);

                // For example, a reported ModuleCount of 3 stores 2 here and 3 in
                // DaisyChainsModuleCount.
                _physicalAmplifierModuleCount = sDaisyChainInfo.ModuleCount - 1;

                _amplifierSetup.DaisyChainsModuleCount = sDaisyChainInfo.ModuleCount;
                _packetQueue.Enqueue(new InfoPacket(sDaisyChainInfo));
            }
            return daisyRes;
        }


        /// <summary>
        /// The same arguments are passed for every channel (M10, empty input type, channel 0); desc
        /// is not used.
        /// </summary>
        protected override double _GetResolution(ChannelDescription desc)
        {
            return AmplifierBase.GetResolution(AmplifierConstants.M10, Guid.Empty, 0, 0);
        }

        /// <summary>
        /// Flags are OR-ed together. For example, HeadboxOn and Record with calibration off give
        /// HeadboxOn | Rec, and all three false leave NoOp.
        /// </summary>
        protected override OperationFlags _SoftwareToAmpOperationFlags(ralvaTra.Signum.Data.RecordingCommand recordingCommand)
        {
            OperationFlags flags = OperationFlags.NoOp;
            if (recordingCommand.HeadboxOn)
            {
                flags |= OperationFlags.HeadboxOn;
            }
            if (recordingCommand.Record)
            {
                flags |= OperationFlags.Rec;
            }
            if (recordingCommand.CalibrationMode)
            {
                flags |= OperationFlags.Calibrate;
            }
            return flags;
        }

        /// <summary>
        /// Only a transition into impedance starts the 250 Hz rate, the impedance calculators and a
        /// fresh switch timer: the amplifier status must not yet report impedance while impedance
        /// is requested. A repeated impedance request while the amplifier already reports impedance
        /// changes nothing here. Any non-impedance mode stops the timer and may restore the rate.
        /// Both branches need a setup with OnChannels.
        /// </summary>
        protected override void _ConfigureImpedanceCalculators(RecordingMode recordingMode)
        {
            bool sendRecordingCommand = ((_GetStratusAmpStatusRecordingMode() != RecordingMode.impedance)
                                                       && (recordingMode == RecordingMode.impedance));

            if ( sendRecordingCommand 
                 && (_amplifierSetup != null) 
                 && (_amplifierSetup.OnChannels != null))
            {
                // Impedance runs at 250 Hz; the FENVEZA rate is restored when leaving impedance.
                _UpdateSamplingRate(_defaultImpedanceSamplingRate);
                _stratusDataHelper.ConfigureImpedanceCalculators(_NotchFrequency);


                // Switch beween REF and normal impedance on amplifier 
                _DisposeTimer(_impedanceSwitchTimer, _ImpedanceSwitchTimer_Elapsed);
                _impedanceSwitchTimer = new System.Timers.Timer(_refImpedanceTimeSwitchInMilliseconds);
                _impedanceSwitchTimer.Elapsed += _ImpedanceSwitchTimer_Elapsed;
                // AutoReset false makes each tick fire once; the handler restarts the timer in its
                // finally block, so the next tick is scheduled only after the switch has been
                // sent.
                _impedanceSwitchTimer.AutoReset = false;
                _impedanceSwitchTimer.Start();
            }
            else
            if (recordingMode != RecordingMode.impedance 
                && (_amplifierSetup != null) 
                && (_amplifierSetup.OnChannels != null))
            {
                _DisposeTimer(_impedanceSwitchTimer, _ImpedanceSwitchTimer_Elapsed);
		// Rate is restored only when an FENVEZA rate is known and differs from the current common
		// rate.
		if (_fenvezaSamplingRate != 0 && ((int)(double)_amplifierSetup.CommonSamplingRate != _fenvezaSamplingRate))
                {
                    // For example, with a common rate of 250 after impedance and a FENVEZA rate of
                    // 500, the rate goes back to 500. A FENVEZA rate of 0 leaves 250 in place.
                    _UpdateSamplingRate(_fenvezaSamplingRate);
                }
            }
            // Every path, including the no-change case, ends by refreshing the daisy chain and
            // turning the impedance LEDs off.
            _RequestDaisyChain();
            _SendImpedanceLEDstatus_AllOff();
        }

        /// <summary>
        /// Each tick toggles the configuration, but only while both the requested mode and the
        /// amplifier's reported mode are impedance. If the status shows DirectReference,
        /// UseNormalValues is sent; otherwise DirectReference is sent. The choice reads the last
        /// reported impedance_config, so it follows status updates received between ticks.
        /// Exceptions are logged, and the finally restarts whatever timer the field holds, if any.
        /// </summary>
        private void _ImpedanceSwitchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {  
                if( (_recordingCommand.AmplifierMode == AmplifierModes.Impedance)
                    && (_stratusAmpStatus.recording_mode == (byte)RecordingMode.impedance))
                {
                    if (_stratusAmpStatus.impedance_config == (byte)ImpedanceConfig.DirectReference)
                    {
                        _SwitchImpedanceModeTo(ImpedanceConfig.UseNormalValues);
                    }
                    else
                    {
                        _SwitchImpedanceModeTo(ImpedanceConfig.DirectReference);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                _impedanceSwitchTimer?.Start();
            }
        }

        /// <summary>
        /// Sent with timeout 0; the reply is not checked.
        /// </summary>
        private void _SwitchImpedanceModeTo(ImpedanceConfig impedance_config)
        {
            var crapPacket = new ImpedanceConfiguration();
            crapPacket.impedance_config = (byte)impedance_config;
            base._SendPacket<SelraLor.Packets.ImpedanceConfiguration>(_stratusConnection, crapPacket, timeOut_mS: 0);


        }

        /// <summary>
        /// Sets the amplifier's status interval to the given milliseconds (1000 on connect);
        /// failures are logged and not rethrown.
        /// </summary>
        private void _SendAmplifierConfiguration(ushort statusFrequency_mS)
        {
            try
            {
                var channelPacket = new AmplifierConfiguration()
                {
                    amplifier_status_frequency = statusFrequency_mS
                };

                base._SendPacket<AmplifierConfiguration>(_stratusConnection, channelPacket, timeOut_mS: 1000);
            }
            catch (Exception ex)
            {
                _logger.Error("_SendAmplifierConfiguration failed. Error: ", ex);
            }
        }


        /// <summary>
        /// Turns the port settings into a SerialInterfaceConfiguration sent with a 1000 ms timeout.
        /// A null info is logged and nothing is sent.
        /// </summary>
        private void _OnVitalSigns_StratusAmp_OpenPort(VitalSigns_StratusAmp_OpenPort amp_OpenPort)
        {
            try
            {
                if (amp_OpenPort == null)
                {
                    _logger.Error("VitalSigns_StratusAmp_OpenPort info is not of correct type.");
                    return;
                }
                _logger.Debug("_OnVitalSigns_StratusAmp_OpenPort - port: " + amp_OpenPort.SerialIOport + ", settings: " + amp_OpenPort.SerialIOsettings);

                SerialInterfaceConfiguration serInterConfig = new SerialInterfaceConfiguration();

                serInterConfig.serial_interface_id = (byte)amp_OpenPort.SerialIOport;
                serInterConfig.baud_rate = (uint)amp_OpenPort.SerialIOsettings.BaudRate;
                serInterConfig.parity = (byte)amp_OpenPort.SerialIOsettings.Parity;
                serInterConfig.data_bits = (byte)amp_OpenPort.SerialIOsettings.DataBits;
                serInterConfig.stop_bits = (byte)amp_OpenPort.SerialIOsettings.StopBits;
                // Only Handshake.RequestToSend gives 1; RequestToSendXOnXOff and every other
                // handshake give 0.
                serInterConfig.rtscts = (byte)(amp_OpenPort.SerialIOsettings.Handshake == System.IO.Ports.Handshake.RequestToSend ? 0x01 : 0x00);

                StratusPacket packetRespond = base._SendPacket<SerialInterfaceConfiguration>(_stratusConnection, serInterConfig, timeOut_mS: 1000);

                var isAck = _IsAck(packetRespond);
                if (!isAck)
                {
                    _logger.Error("SerialInterfaceConfiguration packet - response is not Ack");
                }

                // The log separates three outcomes: ACK, a reply that is not an ACK, and no reply
                // at all.
                _logger.Debug("Response to SerialInterfaceConfiguration was " + (isAck ? "Ack" : packetRespond != null ? "Nack" : "No response"));

                // Send response to client
                _packetQueue.Enqueue(new InfoPacket(new VitalSigns_StratusAmp_OpenPortResponse()
                {
                    SerialIOport = amp_OpenPort.SerialIOport,
                    OpenPortResponse = isAck
                }));
            }
            catch (Exception ex)
            {
                _logger.Error("_OnVitalSigns_StratusAmp_OpenPort failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Sends the write buffer to the given serial interface with a 1000 ms timeout. A non-ACK
        /// is only logged and nothing is reported back to the client.
        /// </summary>
        private void _OnVitalSigns_StratusAmp_Write(VitalSigns_StratusAmp_Write amp_Write)
        {
            try
            {
                if (amp_Write == null)
                {
                    _logger.Error("VitalSigns_StratusAmp_Write info is not of correct type.");
                    return;
                }

                var sendSerialData = new SendSerialData();
                sendSerialData.data_array = amp_Write.WriteBuffer;
                sendSerialData.header = new SendSerialDataHeader()
                {
                    serial_interface_id = (byte)amp_Write.SerialIOport
                };

                StratusPacket packetRespond = base._SendPacket<SendSerialData>(_stratusConnection, sendSerialData, timeOut_mS: 1000);

                var isAck = _IsAck(packetRespond);
                if (!isAck)
                {
                    _logger.Error("SerialInterfaceConfiguration packet - response is not Ack");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_OnVitalSigns_StratusAmp_Write failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Photic connectivity is judged by the amplifier connection status alone.
        /// </summary>
        public bool IsPhoticConnected()
        {
            return (_amplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Connected);
        }

        /// <summary>
        /// Photic packets go to the same client queue as all other outgoing info.
        /// </summary>
        public void SendPhoticPacket(ralvaTra.Signum.Data.Packets.IPacket packet)
        {
            _packetQueue.Enqueue(packet);
        }

        /// <summary>
        /// Configures trigger output 1 with the given frequency byte and a 1000 ms timeout. It
        /// returns true only for an ACK reply; no reply, a NACK or an exception gives false.
        /// </summary>
        public bool SendPhoticCommandToAmplifier(byte freq)
        {
            bool response = false;
            try
            {
                var triggerOutputConfiguration = new TriggerOutputConfiguration();
                triggerOutputConfiguration.trigger_id = 1;
                triggerOutputConfiguration.frequency = freq;

                StratusPacket packetRespond = base._SendPacket<TriggerOutputConfiguration>(_stratusConnection, triggerOutputConfiguration, timeOut_mS: 1000);

                response = packetRespond != null && packetRespond.GetPacketType() == StratusPacketType.Ack;
                if (!response)
                {
                    _logger.Debug("_SendPhoticCmdToAmp - response is not Ack :(");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_SendPhoticCmdToAmp failed. Error: ", ex);
            }
            return response;
        }

        /// <summary>
        /// Every time check is made with ensureSegmentBreak set to true, whatever the caller
        /// passed.
        /// </summary>
        protected override TimeAndDuration _CheckTime(DateTime PCTime, int samlesNow, bool ensureSegmentBreak)
        {
            return base._CheckTime(PCTime, samlesNow, true);
        }

        /// <summary>
        /// The CRC is captured before the base handling, which can refresh _stratusAmpStatus. A
        /// changed daisy_chain_crc triggers a new version request.
        /// </summary>
        protected override void _ProcessAmplifierStatus(StratusPacket data)
        {
            var daisyHashVar = _stratusAmpStatus.daisy_chain_crc;

                base._ProcessAmplifierStatus(data);
          
            if (daisyHashVar != _stratusAmpStatus.daisy_chain_crc)
            {
                _logger.Debug("Daisy chain CRC changed - will update Amplifier Info");
                _RequestAmplifierVersion();
            }
            
          
        }

        /// <summary>
        /// Combines the latest version info with this network status into one update for clients.
        /// Ethernet 0 and 1 are both read from ETH_CAT5 at indexes 0 and 1, and signal strength is
        /// the interpolated dBm value as text. Without a stored connection, nothing is sent.
        /// </summary>
        protected override void _ProcessNetworkStatus(StratusPacket data)
        {
            var nwStat = (NetworkStatusInfo)data.GetPayload();
            _logger.Info("_ProcessNetworkStatus - NetworkStatus: " + nwStat);
            if (_lastConnection == null)
            {
                _logger.Error("Current AmplifierConnection is null");
                return;
            }

            var ampVersion = GetLatestAmplifierVersionInfo();
            var networkUpdate = new AmplifierConnectionUpdate()
            {
                AmplifierName = ampVersion.GetAmplifierName(),
                SerialNumber = ampVersion.GetSerialNumber(),
                FirmwareVersion = ampVersion.GetFirmwareVersion(),
                ModuleSerial = ampVersion.GetModuleSerial(),

                WifiSSID = nwStat.GetWifiSSID(),
                WiFiIPV4address = nwStat.GetNicIFstring(NetworkType.WIFI, 0, true),
                WiFiMACaddress = nwStat.GetNicIFstring(NetworkType.WIFI, 0, false),
                Eth0IPV4address = nwStat.GetNicIFstring(NetworkType.ETH_CAT5, 0, true),
                Eth0MACaddress = nwStat.GetNicIFstring(NetworkType.ETH_CAT5, 0, false),
                Eth1IPV4address = nwStat.GetNicIFstring(NetworkType.ETH_CAT5, 1, true),
                Eth1MACaddress = nwStat.GetNicIFstring(NetworkType.ETH_CAT5, 1, false),

                USB_IPV4address = nwStat.GetNicIFstring(NetworkType.USB_NCM, 0, true),
                USB_MACaddress = nwStat.GetNicIFstring(NetworkType.USB_NCM, 0, false),
                WifiSignalStrength = SelraLor.Packets.NetworkStatusInfo.GetInterpolatedSignalStrength(nwStat.header.wifi_signal_dbm).ToString()
            };
            _packetQueue.Enqueue(new InfoPacket(networkUpdate));
        }


        /// <summary>
        /// After the base handling, the version fields are republished to clients as an
        /// AmplifierVersionUpdate.
        /// </summary>
        protected override void _ProcessAmplifierVersion(StratusPacket data)
        {
            base._ProcessAmplifierVersion(data);
            var ampVersion = (AmplifierVersionInfo)data.GetPayload();
            var ampVersionUpdate = new AmplifierVersionUpdate()
            {
                AmplifierName = ampVersion.GetAmplifierName(),
                SerialNumber = ampVersion.GetSerialNumber(),
                FirmwareVersion = ampVersion.GetFirmwareVersion(),
                VersionsFPGAs = ampVersion.GetVersionsFPGAs()
            };
            _packetQueue.Enqueue(new InfoPacket(ampVersionUpdate));
        }

        /// <summary>
        /// Forwards serial data received by the amplifier to clients, keeping its interface id and
        /// sample counter.
        /// </summary>
        protected override void _ProcessReceiveSerialData(StratusPacket data)
        {
          
            var receivedSerialData = (ReceiveSerialData)data.GetPayload();
            var ampSerialData = new VitalSigns_StratusAmp_ReceiveData()
            {
                SerialIOport = receivedSerialData.header.serial_interface_id,
                SampleCounter = receivedSerialData.header.sample_counter,
                ReceivedDataBuffer = receivedSerialData.data_array
            };
            _packetQueue.Enqueue(new InfoPacket(ampSerialData));
        }

        /// <summary>
        /// Order: the setup gets the new common rate, the data helper receives that setup, then the
        /// setup is sent to the amplifier.
        /// </summary>
        private void _UpdateSamplingRate(int newSamplingRate)
        {
            _amplifierSetup.CommonSamplingRate = new SamplingRate(newSamplingRate);

            _stratusDataHelper.SetAmplifierSetup(_amplifierSetup);

            _SendAmplifierSetup();
        }
        #endregion  // Implementation
    }
}
