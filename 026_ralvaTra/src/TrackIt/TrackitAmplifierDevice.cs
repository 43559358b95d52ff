/*
 * Presents the amplifier as a single object. It builds a DeviceLogic from the link, the timing
 * settings and the EDF info, and hands it to TrackitDevice, which handles connection and
 * heartbeat. Each public member forwards to that DeviceLogic. Impedance commands are followed by
 * acquire-on whenever the current status is not acquiring. Before each heartbeat tick, the average
 * data rate is checked while the headbox is on.
 */
using System;
using System.Collections.Concurrent;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using log4net;

namespace TrackIt
{
    public class TrackitAmplifierDevice : TrackitDevice, ITrackitAmplifierDevice
    {
        /// <summary>
        /// The argument order for DeviceLogic differs from this constructor's own order:
        /// compensateForRoundtripTime goes after the two data-rate intervals. The base constructor
        /// has already called Connect before the optional handlers below are registered, and a null
        /// handler is simply skipped.
        /// </summary>
        public TrackitAmplifierDevice(IDeviceCommunication device, int frontPanelHeartbeatIntervalMs, bool compensateForRoundtripTime,
            int averageIncomingDataRateMeasurementIntervalMs, int incomingDataRateTooLowMaxDurationMs, 
            EDFInfo edfInfo, EventHandler<DeviceMessage> deviceMessageHandler, IncomingData.HeartbeatCallback heartbeatCallback,
            IncomingData.FrontPanelHeartbeatCallback frontPanelHeartbeatCallback = null, EventHandler<HeadboxData> headboxDataHandler = null,
            EventHandler<HeadboxData> impedanceDataHandler = null, EventHandler<VersionResponse> versiondatahandler = null, EventHandler<DateTimeResponse> dateTimeHandler = null)
            : base(new DeviceLogic(device, frontPanelHeartbeatIntervalMs, averageIncomingDataRateMeasurementIntervalMs, incomingDataRateTooLowMaxDurationMs, compensateForRoundtripTime, edfInfo), deviceMessageHandler, heartbeatCallback)
        {
            if (headboxDataHandler != null)
            {
                _device.RegisterHeadbox(headboxDataHandler);
            }
            if (impedanceDataHandler != null)
            {
                _device.RegisterImpedancedata(impedanceDataHandler);
            }
            if (frontPanelHeartbeatCallback != null)
            {
                _device.RegisterFronPanelHeartbeat(frontPanelHeartbeatCallback);
            }
            if (versiondatahandler != null)
            {
                _device.RegisterVersionHander(versiondatahandler);
            }
            if (dateTimeHandler != null)
            {
                _device.RegisterDateTimeHandler(dateTimeHandler);
            }
        }

        protected override void _OnBeforeSendingHeartbeat()
        {
            // This runs on the heartbeat timer thread. The data-rate check is skipped until the
            // status is valid and shows the headbox on; the base hook is empty in TrackitDevice.
            if (_device.CurrentStatus.IsValid &&
                _device.CurrentStatus.HeadboxOn)
            {
                _device.CheckAverageDataRate();
            }
            base._OnBeforeSendingHeartbeat();
        }

        public EDFInfo EdfInfo
        {
            get
            {
                return _device.EdfInfo;
            }
        }


        public TrackitStatus CurrentStatus
        {
            get
            {
                return _device.CurrentStatus;
            }
        }

        public void SetFastBaud(uint baud)
        {
            _device.SetFastBaud(baud);
        }

        public void SendHeadboxStop()
        {
            _device.SendHeadboxStop();
        }

        /// <summary>
        /// The defaults 2 and 24 are passed through unchanged.
        /// </summary>
        public void SendHeadboxStart(byte type = 2, byte res = 24)
        {
            _device.SendHeadboxStart(type, res);
        }

        public void SetRecordingInfo(string patient, string exam, string filename = null)
        {
            _device.SetRecordingInfo(patient, exam, filename);
        }

        public void SendRecordStart()
        {
            _device.SendRecordStart();
        }

        public void SendImpedanceStop()
        {
            // The stop command goes out first, then acquire-on if needed.
            _device.SendImpedanceStop();
            _CheckSendAcquireOn();
        }
        public void SendImpedanceThreshold(int threshold)
        {
            _device.SendImpedanceThreshold(threshold);
        }

        public void SendImpedanceLEDStatus(byte[] bytes)
        {
            _device.SendImpedanceLEDStatus(bytes);
        }

        public void RequestDiagnosticsInfo()
        {
            _device.RequestDiagnosticsInfo();
        }

        /// <summary>
        /// Reads CurrentStatus at call time, so acquire-on is sent unless the last known status
        /// already shows acquiring.
        /// </summary>
        private void _CheckSendAcquireOn()
        {
            if (!CurrentStatus.IsAcquiring)
            {
                SendAcquireOn();
            }
        }

        public void SendSwitchToRefImp()
        {
            _device.SendSwitchToRefImp();
            _CheckSendAcquireOn(); 
        }
        public void SendSwitchToRegularImp()
        {
            _device.SendSwitchToRegularImp();
            _CheckSendAcquireOn(); 
        }
        public void SendImpedanceStart()
        {
            _device.SendImpedanceStart();
            _CheckSendAcquireOn();
        }

        /// <summary>
        /// As with the other impedance commands, the start is sent first and acquire-on follows
        /// when the device is not acquiring.
        /// </summary>
        public void SendContinuousImpedanceStart()
        {
            _device.SendContinuousImpedanceStart();
            _CheckSendAcquireOn();
        }

        public bool SetDateTime(DateTime dateTime)
        {
            return _device.SetDateTime(dateTime);
        }

        public void SendFrontPanelHeartbeat(int wait = 200)
        {
            // The default wait of 200 is passed through unchanged.
            _device.SendFrontPanelHeartbeat(wait);
        }

        public void SendRecordStop()
        {
            _device.SendRecordStop();
        }
        public bool WriteEDFInfo(EDFInfo info)
        {
            return _device.WriteEDFInfo(info);
        }

        public bool ReadEDFInfo(EDFInfo edfInfo)
        {
            return _device.ReadEDFInfo(edfInfo);
        }

        public void SendCalibrationStart()
        {
            _device.SendCalibrationStart();
        }
         
        public void SendCalibrationStop()
        {
            _device.SendCalibrationStop();
        }

        public void SendAcquireOn()
        {
            _device.SendAcquireOn();
        }

        public void SetDataRateLowerBounds(uint dataRate)
        {
            _device.SetDataRateLowerBounds(dataRate);
        }

        public void SetIgnoreImpedanceMode(bool val)
        {
            _device.SetIgnoreImpedanceMode(val);
        }
    }
}
