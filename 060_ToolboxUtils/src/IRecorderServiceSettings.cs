/*
 * WCF service contract through which a client configures and queries a recorder service: amplifier
 * network links, Wi-Fi, status and parameters, file and firmware transfers, camera settings,
 * service errors and exam info. SessionMode.Allowed lets a binding use sessions without requiring
 * one. Many calls report success as a bool and put the failure text in an out string, which WCF
 * returns to the client as part of the reply.
 */
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Toolbox.Utils.SelraLor;

namespace Toolbox.Utils
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IRecorderServiceSettings
    {
        [OperationContract]
        AmpUsbNicInfo[] GetAmplifierUsbNICsInfo();

        [OperationContract]
        bool ConfigureUsbNic(AmpUsbNicInfo nicInfo, out string errstr);

        /// <summary>
        /// One call carries the amplifier type, the host's identity and every network address; the
        /// bool result and error report the outcome.
        /// </summary>
        [OperationContract]
        bool SetStratusAmplifierToUse(StratusAmplifierType ampType, Guid hostId, string hostName, string amp_name, string serial_number, string wifi_ip_address, string eth1_ip_address, string eth2_ip_address, string usb_ip_address, out string error);

        [OperationContract]
        bool ForgetWiFiNetwork(string serial_number, string ssid, out string errstr);

        [OperationContract]
        string[] ScanAvailableWifi();

        [OperationContract]
        bool ConnectWifi(string ssid, string password);

        #region amplifier info

        [OperationContract]
        AmpVersionInfo GetAmplifierVersion();

        [OperationContract]
        AmpStatusInfo GetAmplifierStatus();

        [OperationContract]
        AmpNetworkStatusInfo GetAmplifierNetworkStatus();

        [OperationContract]
        AmpHostInfo GetAmplifierHostInfo();

        #endregion

        #region amplifier control

        /// <summary>
        /// The amplifier is named by serial number and the requesting host by ID and name.
        /// </summary>
        [OperationContract]
        bool StopCurrentRecording(string amplifier_serial_number, Guid hostId, string hostName);

        [OperationContract]
        AmpParameterInfo GetParameterInfo(ushort parameter_type);

        [OperationContract]
        bool SetParameterInfo(AmpParameterInfo parameterInfo);

        #endregion

        #region files

        [OperationContract]
        List<AmpFileListInfo> GetFileListInfo(FileType fileType);

        /// <summary>
        /// Returns nothing, so within this contract a transfer is followed through
        /// GetFileTransferProgress and stopped through CancelFileTransfer.
        /// </summary>
        [OperationContract]
        void DownloadFilesAsync(List<AmpFileTransferInfo> fileList, string dest_folder);

        [OperationContract]
        void UploadFilesAsync(List<AmpFileTransferInfo> fileList);

        [OperationContract]
        void CancelFileTransfer();

        [OperationContract]
        AmpFileTransferProgressInfo GetFileTransferProgress();

        #endregion

        #region firmware

        [OperationContract]
        bool ChangeFirmware(string firmware, FileType fileType);

        [OperationContract]
        bool DeleteFirmware(string firmware, FileType fileType);

        #endregion

        #region OBB

        /// <summary>
        /// Unlike the amplifier info calls above, which take no target, these calls name the device
        /// by an IPv4 address string.
        /// </summary>
        [OperationContract]
        AmpNetworkStatusInfo GetObsAmplifierNetworkStatus(string IPV4address);

        [OperationContract]
        AmpVersionInfo GetObsAmplifierVersion(string IPV4address);

        [OperationContract]
        AmpStatusInfo GetObsAmplifierStatus(string IPV4address);

        [OperationContract]
        AmpHostInfo GetObsAmplifierHostInfo(string IPV4address);

        #endregion

        #region Cameras

        [OperationContract]
        CameraSettingsModel[] GetAllCameraSettings();

        [OperationContract]
        void SynchronizeCameraClockWithComputerClock(CameraSettingsModel[] cameras);

        /// <summary>
        /// Saves the whole camera array together with the video extension and reports the outcome
        /// as a bool.
        /// </summary>
        [OperationContract]
        bool SaveCameraSettings(CameraSettingsModel[] cameras, string videoExtension);

        [OperationContract]
        string ReadDefaultCameraPassword();

        [OperationContract]
        string GetVideoFormat();

        [OperationContract]
        bool TestConnectionToCamera(CameraSettingsModel camera);
        #endregion

        #region errors

        /// <summary>
        /// Errors come back as plain strings rather than as faults.
        /// </summary>
        [OperationContract]
        string[] GetServiceErrors();

        #endregion

        #region examinfo

        [OperationContract]
        RecordFromFileModel ReadExamInfo();

        [OperationContract]
        void WriteExamInfo(RecordFromFileModel examPath);
        #endregion

        /// <summary>
        /// Parameterless bool check a client can call to see whether the service answers.
        /// </summary>
        [OperationContract]
        bool isAlive();
    }
}
