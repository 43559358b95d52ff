using System;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.EDF.Trackit;

namespace TrackIt
{
    /// <summary>
    /// What TrackitAmplifier asks of its Trackit device (TrackitAmplifierDevice).
    /// </summary>
    public interface ITrackitAmplifierDevice
    {
        bool IsRunning { get; }
        TrackitStatus CurrentStatus { get; }
        EDFInfo EdfInfo { get; }
        IDeviceCommunication DeviceCommunication { get; }

        void CloseAll();
        void UnRegisterAll();
        void ReadVersion();
        bool ReadEDFInfo(EDFInfo edfInfo);
        bool WriteEDFInfo(EDFInfo info);
        void SetFastBaud(uint baud);
        bool SetDateTime(DateTime dateTime);
        void SetRecordingInfo(string patient, string exam, string filename = null);
        void SetDataRateLowerBounds(uint dataRate);
        void SendAcquireOn();
        void SendHeadboxStart(byte type = 2, byte res = 24);
        void SendHeadboxStop();
        void SendRecordStart();
        void SendRecordStop();
        void SendCalibrationStart();
        void SendCalibrationStop();
        void SendImpedanceStart();
        void SendContinuousImpedanceStart();
        void SendImpedanceStop();
        void SendImpedanceThreshold(int threshold);
        void SendImpedanceLEDStatus(byte[] bytes);
        void SendSwitchToRefImp();
        void SendSwitchToRegularImp();
        void SendFrontPanelHeartbeat(int wait = 200);
    }
}
