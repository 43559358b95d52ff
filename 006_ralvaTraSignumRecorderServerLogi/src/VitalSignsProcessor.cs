/*
 * Extends recorded storage packets with vital-signs channels and runs the vital-signs devices that
 * supply their values. The constructor builds a fixed set of device objects, attaches this
 * processor to their events and can turn on data capture from config. Devices push readings into a
 * data dictionary. An AmplifierSetup info picks the vital-signs channels and subscribes each
 * device to its data codes. Each later storage packet is cloned and gets one constant series per
 * such channel, inserted before the trailing Event and SampleCounter series. Command infos query
 * or set ports and statuses and push replies to post-processors, and Stratus amp port traffic is
 * relayed both ways through the info manager.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Data;
using ralvaTra.Signum.Server.Processors;
using log4net;
using VitalSignsCommon;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    ///     Handles VitalSigns - Amplifier
    /// </summary>
    public class VitalSignsProcessor : AInfoPacketProcessor
    {
        /// <summary>
        /// Static, so every instance logs under this type; _GetLogger hands it to the base class.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(VitalSignsProcessor));

        /// <summary>
        /// Holds the device objects, filled in the constructor and looked up by type, by slot or by
        /// Stratus port in the handlers below.
        /// </summary>
        private VitalSignsObjectFactory _vitalSignsDevices = new VitalSignsObjectFactory();

        /// <summary>
        /// Stays null until the first AmplifierSetup info arrives; until then _OnStoragePacket
        /// leaves packets unchanged.
        /// </summary>
        private AmplifierSetup _currentAmplifierSetup;

        /// <summary>
        /// Written by _NewSpiDataEvent with each device's latest readings and read per hardware
        /// channel when a storage packet is extended.
        /// </summary>
        private VitalSignsDataDictionary _vitalSignsDataDictionary = new VitalSignsDataDictionary();

        /// <summary>
        /// Both licences default to true; HasLicense maps each device type to one of them, and
        /// _OnSetVitalSignsSerialPort opens a port only when it holds (or for the Stratus amp).
        /// </summary>
        public bool HasVitalSignsLicense { get; set; } = true;
        public bool HasNIRSLicense { get; set; } = true;

        public VitalSignsProcessor()
        {
            // Eight device types are registered here; T505_STRATUS_AMP is not among them.
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T505_326AC_WAVE);
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T505_326AC_RPM);
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T505_326AC_NELLCOR);

            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T503_CTEMP);
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T503_YSTEMP);
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T509_FORE);
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T509_BACK);
            _vitalSignsDevices.GetOrCreate(VitalSignsDeviceType.T509_MIDFORE);

            // Stays false when the VitalSignsDataCapture setting is missing or not a valid
            // boolean, because TryParse writes false on failure.
            var temp = false;
            Boolean.TryParse(ConfigurationManager.AppSettings["VitalSignsDataCapture"], out temp);
            // Every registered device gets the same three handlers, which Dispose detaches again.
            foreach (var device in _vitalSignsDevices.GetAll())
            {
                device.StatusChangedEvent += _VSdeviceStatusChangedEvent;
                device.NewSpiDataEvent += _NewSpiDataEvent;
                device.StratusNotifyEvent += _StratusNotifyEvent;
                if (temp)
                {
                    device.EnableDataCapture(true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            _logger.Info("Dispose called.");
            if (disposing)
            {
                try
                {
                    // Handlers are removed before Close so no device event reaches a disposed
                    // processor; the try wraps the whole loop, so an exception on one device ends
                    // the loop and is logged.
                    foreach (var device in _vitalSignsDevices.GetAll())
                    {
                        device.StatusChangedEvent -= _VSdeviceStatusChangedEvent;
                        device.NewSpiDataEvent -= _NewSpiDataEvent;
                        device.StratusNotifyEvent -= _StratusNotifyEvent;
                        device.Close();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Close comms error.", ex);
                }
            }
            // Runs whether or not disposing is set and whether closing succeeded.
            base.Dispose(disposing);
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        /// <summary>
        ///     Collector Info-packet event handler
        /// </summary>
        protected override void _OnNewInfo(IInfoBase info)
        {
            // Infos of any other type are ignored by this processor.
            if (info.InfoType == InfoTypes.AmplifierSetup)
            {
                _OnAmplifierSetup(info as AmplifierSetup);
            }
            else if (info.InfoType == InfoTypes.VitalSignsCommand)
            {
                _OnVitalSignsCommand(info as VitalSignsCommand);
            }
            else if (info.InfoType == InfoTypes.VitalSigns_StratusAmp_OpenPortResponse)
            {
                _OnVitalSigns_StratusAmp_OpenPortResponse(info as VitalSigns_StratusAmp_OpenPortResponse);
            }
        }

        #region RecorderServer.Processor - custom implementation with vital signs   

        /// <summary>
        /// The three storage packet types are cloned, so the incoming packet is not modified; the
        /// extended clone is the only output, and base._Process is not called for them.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            if (packetIn.PacketType == PacketTypes.StoragePacket)
            {
                StoragePacket packetOut = ((ICloneable)packetIn).Clone() as StoragePacket;
                _OnStoragePacket(packetOut, false);
                packetsOut = new StoragePacket[] { packetOut };
                return true;
            }
            if (packetIn.PacketType == PacketTypes.StoragePacketSkipLive)
            {
                var packetOut = ((ICloneable)packetIn).Clone() as StoragePacketSkipLive;
                // Skip-live packets get zeros instead of live readings in the added series.
                _OnStoragePacket(packetOut, true);
                packetsOut = new StoragePacketSkipLive[] { packetOut };
                return true;
            }
            if (packetIn.PacketType == PacketTypes.StoragePacketSkipFile)
            {
                var packetOut = ((ICloneable)packetIn).Clone() as StoragePacketSkipFile;
                _OnStoragePacket(packetOut, false);
                packetsOut = new StoragePacketSkipFile[] { packetOut };
                return true;
            }
            // Stratus receive data is handed to its device but not consumed here; the packet still
            // goes on to base._Process.
            if (packetIn.PacketType == InfoTypes.VitalSigns_StratusAmp_ReceiveData)
            {
                var amp_ReceiveDataPacket = packetIn as InfoPacket;
                _OnVitalSigns_StratusAmp_ReceiveData(amp_ReceiveDataPacket.Info as VitalSigns_StratusAmp_ReceiveData);
            }

            return base._Process(packetIn, out packetsOut);
        }

        /// <summary>
        /// Expects the packet to end in Event then SampleCounter, takes both off, appends the
        /// vital-signs series and re-adds them in finally. Example: EEG0, EEG1, Event,
        /// SampleCounter with two vital channels ends as EEG0, EEG1, VS (index 2), VS (index 3),
        /// Event (4), SampleCounter (5).
        /// </summary>
        private void _OnStoragePacket(StoragePacket storagePacket, bool isInsertZeroData)
        {
            AStorageSerie sampleCounterSerie = null;
            AStorageSerie eventSerie = null;
            try
            {
                // These early returns come before anything is removed, so finally adds nothing and
                // the packet stays as it was.
                if (_currentAmplifierSetup == null)
                {
                    return;
                }
                var serieCount = storagePacket.Count;
                if (serieCount == 0)
                {
                    return;
                }
                var vitalsignsChannels = _currentAmplifierSetup.GetVitalSignsOnChannels();
                if (vitalsignsChannels.Count == 0)
                {
                    return;
                }

                // SampleCounter is checked first because it is the last series; Event is then
                // looked for at the new end.
                AStorageSerie candidateSampleCounter = storagePacket[serieCount - 1];
                if (candidateSampleCounter.Name == "SampleCounter")
                {
                    sampleCounterSerie = candidateSampleCounter;
                    storagePacket.Items.RemoveAt(serieCount - 1);
                    //remove sampleCounter
                    serieCount = storagePacket.Count;
                }

                candidateSampleCounter = storagePacket[serieCount - 1];
                if (candidateSampleCounter.Name == "Event")
                {
                    eventSerie = candidateSampleCounter;
                    storagePacket.Items.RemoveAt(serieCount - 1);
                    //remove event
                    serieCount = storagePacket.Count;
                }

                // Sample count and sample type come from the last remaining data series; every
                // added series uses this length and type, so it lines up with the recorded
                // channels.
                var nSeriesOut = storagePacket[serieCount - 1].Samples.Length;
                var sampleType = storagePacket.Items[serieCount - 1].SampleType;

                foreach (var channelDesc in vitalsignsChannels)
                {
                    // The same cached value fills the whole block, so a vital-signs channel is a
                    // step that changes at most once per packet.
                    double dataValue = isInsertZeroData ? 0 : _vitalSignsDataDictionary.GetDataValue(channelDesc.HardwareChannel);
                    if (channelDesc.Resolution != 0)
                    {
                        // Converts the value into raw counts. Example: 36.5 with resolution 0.1
                        // gives 36.5 × 10 = 365; a resolution of 0 leaves the value as it is.
                        dataValue = dataValue * (1 / channelDesc.Resolution);
                    }

                    // Only short and int sample types get series; for any other type no channels
                    // are added.
                    if (sampleType == typeof(short))
                    {
                        // The index continues from serieCount, so new series number on after the
                        // existing data series.
                        StorageSerieShort ser = new StorageSerieShort(channelDesc.LabelName, (short)serieCount++, channelDesc.SamplingRate, 0, channelDesc.Resolution,
                            channelDesc.SeriesDescriptionId);
                        ser.Alloc(nSeriesOut);
                        // NaN and infinity are stored as 0; other values are truncated toward
                        // zero, so 365.9 becomes 365.
                        short recordDataValue = (double.IsNaN(dataValue) || double.IsInfinity(dataValue)) ? (short)0 : (short)dataValue;
                        for (int k = 0; k < nSeriesOut; ++k)
                        {
                            ser.SetSample(k, recordDataValue);
                        }

                        storagePacket.Add(ser);
                    }
                    else if (sampleType == typeof(int))
                    {
                        StorageSerieInt ser = new StorageSerieInt(channelDesc.LabelName, (short)serieCount++, channelDesc.SamplingRate, 0, channelDesc.Resolution,
                            channelDesc.SeriesDescriptionId);
                        ser.Alloc(nSeriesOut);
                        int recordDataValue = (double.IsNaN(dataValue) || double.IsInfinity(dataValue)) ? 0 : (int)dataValue;
                        for (int k = 0; k < nSeriesOut; ++k)
                        {
                            ser.SetSample(k, recordDataValue);
                        }

                        storagePacket.Add(ser);
                    }
                }
            }
            catch (Exception ex)
            {
                // The packet is still returned, with whatever series were added before the error.
                _logger.Error("Error in _OnStoragePacket.", ex);
            }
            finally
            {
                // Event and SampleCounter are re-indexed after the inserted channels, because
                // their earlier indices now belong to vital-signs series; this also runs when an
                // error left the packet half-built.
                if (eventSerie != null)
                {
                    eventSerie.Index = (short)storagePacket.Count;
                    storagePacket.Add(eventSerie);
                }
                if (sampleCounterSerie != null)
                {
                    sampleCounterSerie.Index = (short)storagePacket.Count;
                    storagePacket.Add(sampleCounterSerie);
                }
            }
        }
        #endregion

        #region Vital-signs - on AmplifierSetup

        /// <summary>
        /// Subscribes every device, including ones with no channels in the setup, which then get an
        /// empty list.
        /// </summary>
        private void _OnAmplifierSetup(AmplifierSetup amplifierSetup)
        {
            try
            {
                // Stored before subscribing, so storage packets use the new setup even if a
                // subscription throws.
                _currentAmplifierSetup = amplifierSetup;
                var vitalsignsChannels = amplifierSetup.GetVitalSignsOnChannels();
                foreach (var device in _vitalSignsDevices.GetAll())
                {
                    device.SubScribe(_GetDeviceChannelsDataCodes(device.DeviceType, vitalsignsChannels));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnAmplifierSetup.", ex);
            }
        }

        /// <summary>
        /// Keeps the channels that VShelper assigns to this device type and maps each to its data
        /// code in channel order; returns null if anything throws.
        /// </summary>
        private List<SpiDataCode> _GetDeviceChannelsDataCodes(VitalSignsDeviceType deviceType, List<ChannelDescription> channelList)
        {
            try
            {
                List<SpiDataCode> ret = new List<SpiDataCode>();
                var devChannelList = channelList.Where(c => VShelper.IsDeviceChannel(deviceType, c.HardwareChannel)).ToList();
                foreach (var chDesc in devChannelList)
                {
                    ret.Add(VShelper.GetSpiDataCode(chDesc.HardwareChannel));
                }
                return ret;
            }
            catch (Exception ex)
            {
                _logger.Error("_GetDeviceChannelsDataCodes failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// Commands not listed here are ignored without a reply.
        /// </summary>
        private void _OnVitalSignsCommand(VitalSignsCommand cmd)
        {
            switch (cmd.Command)
            {
                case VitalSignsCmd.GetSerialPort:
                    _OnGetVitalSignsComPort(cmd.DeviceSlot, cmd.DeviceType);
                    break;
                case VitalSignsCmd.SetSerialPort:
                    _OnSetVitalSignsSerialPort(cmd.DeviceSlot, cmd.DeviceType, cmd.ParameterString);
                    break;
                case VitalSignsCmd.GetComPortOpenError:
                    _OnGetComPortOpenErrorCmd(cmd.DeviceSlot, cmd.DeviceType);
                    break;
                case VitalSignsCmd.GetStatus:
                    _OnGetStatusCmd(cmd.DeviceSlot, cmd.DeviceType);
                    break;
                case VitalSignsCmd.GetAllStatuses:
                    _OnGetAllStatuses();
                    break;
                case VitalSignsCmd.GetAllNumericParameters:
                    _OnGetAllNumericParameters();
                    break;
            }
        }

        /// <summary>
        /// Sends no reply when no device of the given type is registered.
        /// </summary>
        private void _OnGetVitalSignsComPort(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType)
        {
            try
            {
                var device = _vitalSignsDevices.Get(deviceType);
                if (device == null)
                {
                    return;
                }
                VitalSignsComPort comportInfo = new VitalSignsComPort(deviceSlot, deviceType, device.ComPort);
                _PushToPostProcessors(new InfoPacket(comportInfo));
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnGetVitalSignsComPort.", ex);
            }
        }

        /// <summary>
        /// Works in two stages: the port is saved to the config database as "port,deviceType" under
        /// the slot's parameter, then the port is reopened; a failure in the first stage is logged
        /// and does not stop the second.
        /// </summary>
        private void _OnSetVitalSignsSerialPort(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType, string serialPort)
        {
            try
            {
                string section;
                var parameterId = VShelper.GetCfgParameterId(deviceSlot, VitalSignsCfgParameterType.SerialPort, out section);
                using (ConfigDomain db = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
                {
                    string value = serialPort + "," + deviceType.ToString();
                    db.SetParameter(parameterId, section, value);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in set parameter in Cfg DB.", ex);
            }

            //now do it...
            try
            {
                // The Stratus amp needs no licence; every other type must pass HasLicense.
                if (deviceType == VitalSignsDeviceType.T505_STRATUS_AMP || HasLicense(deviceType))
                {
                    // A device of another type still holding this slot is closed so the slot can
                    // take the requested device.
                    var devicePrio = _vitalSignsDevices.Get(deviceSlot);
                    if ((devicePrio != null) && (devicePrio.DeviceType != deviceType))
                    {
                        devicePrio.Close(); //there was temporary opened vitalsigns port; now close
                    }
                    // If the requested device is open on a different slot it is closed there
                    // before being reopened on this one.
                    var devicePort = _vitalSignsDevices.Get(deviceType);
                    if ((devicePort != null) && (devicePort.DeviceSlot != deviceSlot))
                    {
                        //close on other slot if port is used
                        devicePort.Close();
                    }
                    if (devicePort != null)
                    {
                        // The open result is reported at once with the device's slot and type
                        // after Open.
                        devicePort.Open(deviceSlot, serialPort);
                        _OnGetComPortOpenErrorCmd(devicePort.DeviceSlot, devicePort.DeviceType);
                    }
                    // For the Stratus amp an open-result reply is sent for the requested slot even
                    // when the factory holds no device of that type.
                    if (deviceType == VitalSignsDeviceType.T505_STRATUS_AMP)
                    {
                        _OnGetComPortOpenErrorCmd(deviceSlot, deviceType);
                    }
                }
                else
                {
                    // Without a licence no port is touched; a warning is logged only when a port
                    // was given.
                    if (!string.IsNullOrWhiteSpace(serialPort))
                    {
                        _logger.Warn("No license (" + deviceType.ToString() + ") but serial port specified (" + serialPort + ").");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnSetVitalSignsSerialPort.", ex);
            }
        }

        /// <summary> port returned in parameter string </summary>
        private void _OnGetComPortOpenErrorCmd(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType)
        {
            try
            {
                // With no device of that type the reply reports no error and an empty string; a
                // reply is pushed in either case.
                string parameterString = "";
                VS_SerialIO_Error portOpenError = VS_SerialIO_Error.No;
                var device = _vitalSignsDevices.Get(deviceType);
                if (device != null)
                {
                    portOpenError = device.GetLastOpenResult(out parameterString);
                }
                VitalSignsComOpenError cmd = new VitalSignsComOpenError(deviceSlot, deviceType, portOpenError, parameterString);
                _PushToPostProcessors(new InfoPacket(cmd));
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnGetComPortOpenErrorCmd.", ex);
            }
        }

        private void _OnGetStatusCmd(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType)
        {
            try
            {
                // Unknown device types are reported as Not_OK, with no numeric data.
                VS_StatusChanged status = VS_StatusChanged.Not_OK;
                var device = _vitalSignsDevices.Get(deviceType);
                if (device != null)
                {
                    status = device.GetStatus();
                }
                VitalSignsStatusChange infoStatus = new VitalSignsStatusChange(deviceSlot, deviceType, status, null);
                _PushToPostProcessors(new InfoPacket(infoStatus));
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnGetStatusCmd.", ex);
            }
        }

        /// <summary>
        /// Sends three replies per device (port, open result, status), then one more status for the
        /// Prio slot with type OTHER, which is Not_OK unless the factory holds a device of that
        /// type.
        /// </summary>
        private void _OnGetAllStatuses()
        {
            try
            {
                foreach (var device in _vitalSignsDevices.GetAll())
                {
                    _OnGetVitalSignsComPort(device.DeviceSlot, device.DeviceType);
                    _OnGetComPortOpenErrorCmd(device.DeviceSlot, device.DeviceType);
                    _OnGetStatusCmd(device.DeviceSlot, device.DeviceType);
                }
                _OnGetStatusCmd(VitalSignsDeviceSlot.Prio, VitalSignsDeviceType.OTHER);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnGetAllStatuses.", ex);
            }
        }

        /// <summary>
        /// Parameters from all devices are merged into one list and sent as a single reply.
        /// </summary>
        private void _OnGetAllNumericParameters()
        {
            try
            {
                List<SpiNumericData> paramList = new List<SpiNumericData>();
                foreach (var device in _vitalSignsDevices.GetAll())
                {
                    var pList = device.GetAllNumericParameters();
                    paramList.AddRange(pList);
                }
                VitalSignsNumericParametersList cmd = new VitalSignsNumericParametersList(paramList);
                _PushToPostProcessors(new InfoPacket(cmd));
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _OnGetAllNumericParameters.", ex);
            }
        }
        #endregion

        #region Stratus Amp - open port, receive

        /// <summary>
        /// Routes the open-port response to whichever device uses that Stratus port; an unknown
        /// port is logged and dropped.
        /// </summary>
        private void _OnVitalSigns_StratusAmp_OpenPortResponse(VitalSigns_StratusAmp_OpenPortResponse openResponse)
        {
            try
            {
                _logger.Debug("_OnVitalSigns_StratusAmp_OpenPortResponse - port: " + openResponse.SerialIOport.ToString() + ", response: " + openResponse.OpenPortResponse.ToString());
                var foundDevice = _vitalSignsDevices.GetVSdeviceUsingStratusPort(openResponse.SerialIOport);
                if (foundDevice == null)
                {
                    _logger.Error("_OnVitalSigns_StratusAmp_ReceiveData. Error no vital signs device is using port " + openResponse.SerialIOport.ToString());
                    return;
                }
                foundDevice.SetOpenStratusAmpPortResponse(openResponse.OpenPortResponse);
            }
            catch (Exception ex)
            {
                _logger.Error("_OnVitalSigns_StratusAmp_OpenPortResponse failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Passes the received buffer and its sample counter to the device that uses that Stratus
        /// port.
        /// </summary>
        private void _OnVitalSigns_StratusAmp_ReceiveData(VitalSigns_StratusAmp_ReceiveData amp_ReceiveData)
        {
            try
            {
                var foundDevice = _vitalSignsDevices.GetVSdeviceUsingStratusPort(amp_ReceiveData.SerialIOport);
                if (foundDevice == null)
                {
                    _logger.Error("_OnVitalSigns_StratusAmp_ReceiveData. Error no vital signs device is using port " + amp_ReceiveData.SerialIOport.ToString());
                    return;
                }
                foundDevice.SetRecievedDataFromStratusAmp(amp_ReceiveData.SampleCounter, amp_ReceiveData.ReceivedDataBuffer);
            }
            catch (Exception ex)
            {
                _logger.Error("_OnVitalSigns_StratusAmp_ReceiveData failed. Error: ", ex);
            }
        }
        #endregion

        #region Vital-signs device events

        /// <summary>
        /// WAVE and RPM fall under the vital-signs licence, NELLCOR, the temperature and T509 types
        /// under the NIRS licence; every other type, the Stratus amp included, returns false.
        /// </summary>
        public bool HasLicense(VitalSignsDeviceType deviceType)
        {
            switch (deviceType)
            {
                case VitalSignsDeviceType.T505_326AC_WAVE:
                case VitalSignsDeviceType.T505_326AC_RPM:
                    return HasVitalSignsLicense;

                case VitalSignsDeviceType.T503_CTEMP:
                case VitalSignsDeviceType.T503_YSTEMP:
                case VitalSignsDeviceType.T505_326AC_NELLCOR:
                case VitalSignsDeviceType.T509_FORE:
                case VitalSignsDeviceType.T509_BACK:
                case VitalSignsDeviceType.T509_MIDFORE:
                    return HasNIRSLicense;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Senders that are not vital-signs devices are ignored; otherwise the change goes out with
        /// the device's slot, type and numeric data.
        /// </summary>
        private void _VSdeviceStatusChangedEvent(object sender, VitalSignsStatusChangedEventArgs e)
        {
            try
            {
                var device = sender as IVitalSignsDevice;
                if (device != null)
                {
                    VitalSignsStatusChange infoStatus = new VitalSignsStatusChange(device.DeviceSlot, device.DeviceType, e.Change, e.NumericData);
                    _PushToPostProcessors(new InfoPacket(infoStatus));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _VSdeviceStatusChangedEvent.", ex);
            }
        }

        /// <summary>
        /// Readings only update the dictionary; they enter the recording when the next storage
        /// packet is extended.
        /// </summary>
        private void _NewSpiDataEvent(object sender, SpiDataEventArgs e)
        {
            try
            {
                _vitalSignsDataDictionary.Update(e.DeviceType, e.SpiData);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _NewSpiDataEvent.", ex);
            }
        }

        /// <summary>
        /// Turns a device's Stratus request into an info: SetPort becomes an open-port request with
        /// port and settings, Write a write request with the buffer; other notify types are
        /// ignored.
        /// </summary>
        private void _StratusNotifyEvent(object sender, VS_StratusNotifyEventArgs e)
        {
            try
            {
                if (e.NotifyType == VS_StratusNotifyEventArgs.StratusNotifyType.SetPort)
                {
                    VitalSigns_StratusAmp_OpenPort open = new VitalSigns_StratusAmp_OpenPort();
                    open.SerialIOport = e.SerialIOport;
                    open.SerialIOsettings = e.SerialIOsettings;
                    _infoManager.SetInfo(open);
                }
                else if (e.NotifyType == VS_StratusNotifyEventArgs.StratusNotifyType.Write)
                {
                    VitalSigns_StratusAmp_Write send = new VitalSigns_StratusAmp_Write();
                    send.SerialIOport = e.SerialIOport;
                    send.WriteBuffer = e.WriteBuffer;
                    _infoManager.SetInfo(send);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_StratusNotifyEvent (handler) failed. Error: ", ex);
            }
        }
        #endregion
    }
}
