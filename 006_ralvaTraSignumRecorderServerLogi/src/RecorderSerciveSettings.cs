/*
 * Exposes the recorder's settings service by forwarding each call to one of three helper objects
 * built in the constructor: amplifier settings, camera settings and record-from-file settings.
 * Amplifier calls that take no address are sent to the USB-attached amplifier, whose IP is read
 * from application settings. The "Obs" variants call the same amplifier queries with an IPv4
 * address the caller supplies. Results and out error strings come back from the helpers unchanged,
 * and no other state is kept here.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.LittleHelper;
using NAudio.Wave;
using SelraLor.Command;
using SelraLor.Command.RequestProcessor;
using SelraLor.Packets;
using Toolbox.Utils;
using Toolbox.Utils.SelraLor;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class RecorderSerciveSettings : IRecorderServiceSettings
    {
        private RecordFromFileSettings _recordFromFile;
        private CameraSettings _cameraSettings;
        private StratusAmpSettings _ampSettings;

        /// <summary>
        /// Read once for each instance from the StratusAmplifierUsbIp app setting; a built-in
        /// default is used only when the key is missing, since ?? does not replace an empty string.
        /// </summary>
        private readonly string _ampUSBip = System.Configuration.ConfigurationManager.AppSettings["StratusAmplifierUsbIp"] ?? "172.27.27.1";

        /// <summary>
        /// Each helper is created once for each settings instance, and every later call goes
        /// through these same objects.
        /// </summary>
        public RecorderSerciveSettings()
        {
            _recordFromFile = new RecordFromFileSettings();
            _cameraSettings = new CameraSettings();
            _ampSettings = new StratusAmpSettings();
        }

        public AmpUsbNicInfo[] GetAmplifierUsbNICsInfo()
        {
            return _ampSettings.GetAmplifierUsbNICsInfo();
        }

        public bool ConfigureUsbNic(AmpUsbNicInfo nicInfo, out string errstr)
        {
            return _ampSettings.ConfigureUsbNic(nicInfo, out errstr);
        }

        /// <summary>
        /// Every amplifier identity and address field, plus the host id and name, is passed through
        /// unchanged, and the helper's success flag and error text come back as they are.
        /// </summary>
        public bool SetStratusAmplifierToUse(StratusAmplifierType ampType, Guid hostId, string hostName, string amp_name,
            string serial_number, string wifi_ip_address, string eth1_ip_address, string eth2_ip_address,
            string usb_ip_address,
            out string error)
        {
            return _ampSettings.SetStratusAmplifierToUse(ampType, hostId, hostName, amp_name, serial_number,
                wifi_ip_address, eth1_ip_address, eth2_ip_address, usb_ip_address, out error);
        }

        /// <summary>
        /// This and the WiFi, version, status, parameter, firmware and file calls below all add the
        /// configured USB IP as the first argument to the helper call.
        /// </summary>
        public bool ForgetWiFiNetwork(string serial_number, string ssid, out string errstr)
        {
            return _ampSettings.ForgetWiFiNetwork(_ampUSBip, serial_number, ssid, out errstr);
        }

        public string[] ScanAvailableWifi()
        {
            return _ampSettings.ScanAvailableWifi(_ampUSBip);
        }

        public bool ConnectWifi(string ssid, string password)
        {
            return _ampSettings.ConnectWifi(_ampUSBip, ssid, password);
        }

        public AmpVersionInfo GetAmplifierVersion()
        {
            return _ampSettings.GetAmplifierVersion(_ampUSBip);
        }

        public AmpStatusInfo GetAmplifierStatus()
        {
            return _ampSettings.GetAmplifierStatus(_ampUSBip);
        }

        public AmpNetworkStatusInfo GetAmplifierNetworkStatus()
        {
            return _ampSettings.GetAmplifierNetworkStatus(_ampUSBip);
        }

        public AmpHostInfo GetAmplifierHostInfo()
        {
            return _ampSettings.GetAmplifierHostInfo(_ampUSBip);
        }

        /// <summary>
        /// The stop request sends the caller's serial number, host id and host name to the
        /// USB-attached amplifier.
        /// </summary>
        public bool StopCurrentRecording(string amplifier_serial_number, Guid hostId, string hostName)
        {
            return _ampSettings.StopCurrentRecording(_ampUSBip, amplifier_serial_number, hostId, hostName);
        }

        public AmpParameterInfo GetParameterInfo(ushort parameter_type)
        {
            return _ampSettings.GetParameterInfo(_ampUSBip, parameter_type);
        }

        public bool SetParameterInfo(AmpParameterInfo parameterInfo)
        {
            return _ampSettings.SetParameterInfo(_ampUSBip, parameterInfo);
        }

        public List<AmpFileListInfo> GetFileListInfo(FileType fileType)
        {
            return _ampSettings.GetFileListInfo(_ampUSBip, fileType);
        }

        /// <summary>
        /// Returns nothing; the transfer started here is followed through GetFileTransferProgress
        /// and stopped with CancelFileTransfer, both aimed at the same USB IP.
        /// </summary>
        public void DownloadFilesAsync(List<AmpFileTransferInfo> fileList, string dest_folder)
        {
            _ampSettings.DownloadFilesAsync(_ampUSBip, fileList, dest_folder);
        }

        public void UploadFilesAsync(List<AmpFileTransferInfo> fileList)
        {
            _ampSettings.UploadFilesAsync(_ampUSBip, fileList);
        }

        public void CancelFileTransfer()
        {
            _ampSettings.CancelFileTransfer(_ampUSBip);
        }

        public AmpFileTransferProgressInfo GetFileTransferProgress()
        {
            return _ampSettings.GetFileTransferProgress(_ampUSBip);
        }

        public bool ChangeFirmware(string firmware, FileType fileType)
        {
            return _ampSettings.ChangeFirmware(_ampUSBip, firmware, fileType);
        }

        public bool DeleteFirmware(string firmware, FileType fileType)
        {
            return _ampSettings.DeleteFirmware(_ampUSBip, firmware, fileType);
        }

        /// <summary>
        /// Calls the same helper method as GetAmplifierNetworkStatus, with the caller's address in
        /// place of the USB IP, so another amplifier can be queried the same way.
        /// </summary>
        public AmpNetworkStatusInfo GetObsAmplifierNetworkStatus(string IPV4address)
        {
            return _ampSettings.GetAmplifierNetworkStatus(IPV4address);
        }

        public AmpVersionInfo GetObsAmplifierVersion(string IPV4address)
        {
            return _ampSettings.GetAmplifierVersion(IPV4address);
        }

        public AmpStatusInfo GetObsAmplifierStatus(string IPV4address)
        {
            return _ampSettings.GetAmplifierStatus(IPV4address);
        }

        public AmpHostInfo GetObsAmplifierHostInfo(string IPV4address)
        {
            return _ampSettings.GetAmplifierHostInfo(IPV4address);
        }

        public CameraSettingsModel[] GetAllCameraSettings()
        {
            return _cameraSettings.GetAllCameraSettings();
        }

        public string ReadDefaultCameraPassword()
        {
            return _cameraSettings.ReadDefaultCameraPassword();
        }

        public string GetVideoFormat()
        {
            return _cameraSettings.GetVideoFormat();
        }


        public void SynchronizeCameraClockWithComputerClock(CameraSettingsModel[] cameras)
        {
            _cameraSettings.SynchronizeCameraClockWithComputerClock(cameras);
        }

        /// <summary>
        /// The video extension is handed to the camera helper with the camera list, and the
        /// helper's success flag is returned.
        /// </summary>
        public bool SaveCameraSettings(CameraSettingsModel[] cameras, string videoExtension)
        {
            return _cameraSettings.SaveCameraSettings(cameras, videoExtension);
        }

        public RecordFromFileModel ReadExamInfo()
        {
            return _recordFromFile.ReadExamInfo();
        }

        public void WriteExamInfo(RecordFromFileModel examPath)
        {
            _recordFromFile.WriteExamInfo(examPath);
        }

        public bool TestConnectionToCamera(CameraSettingsModel camera)
        {
            return _cameraSettings.TestConnectionToCamera(camera);
        }

        public string[] GetServiceErrors()
        {
            return _cameraSettings.GetServiceErrors();
        }

        /// <summary>
        /// Liveness is answered by the record-from-file helper, not the amplifier or camera
        /// helpers.
        /// </summary>
        public bool isAlive()
        {
            return _recordFromFile.isAlive();
        }
    }
}
