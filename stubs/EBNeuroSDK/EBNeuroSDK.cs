// Stand-in for the EB Neuro device SDK (EBNeuro.Hardware.*), a vendor library for the BE Micro amplifier
// and its flash stimulator. Only the members 026 calls. There is no device here: Open fails with HwException.
using System;
using System.Collections.Generic;
using EBNeuro.Hardware.Device.Flash;
using EBNeuro.Hardware.Device.Preset;

namespace EBNeuro.Hardware.Device
{
    public enum eAcquisitionMode { IDLE, COLLECTION, OHMMETER, CALIBRATION }

    public class HwException : Exception
    {
        public HwException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; private set; }
    }

    public class HwStatus
    {
        public bool PushButtonPressed { get; set; }
        public eAcquisitionMode AcquisitionMode { get; set; }
    }

    public class Impedance
    {
        public double Positive { get; set; }
        public double Negative { get; set; }
    }

    public interface IHardwareDataReceiver
    {
        void SendReceivedSamples(float[][] matrix, DateTime currentHardwareTime);
        void NotifyAcquisitionError(HwException hwexp);
        void SendImpedanceList(Impedance[] impedances);
        void SendStatus(HwStatus status);
        void SendStimulationFlashParameters(FlashParameters flashparameters);
    }

    public interface IHardwareCommunication
    {
        bool IsConnected { get; }
        eAcquisitionMode AcquisitionMode { get; set; }
        int CalibrationAmplitude { get; set; }
        bool IsStimulatorFlashEnabled { get; }
        void Open(string serialNumber);
        void Close();
        void SetReceiver(IHardwareDataReceiver receiver);
        void SendAcquisitionPreset(HwInput[] preset);
        void SendStimulationFlashProgram(FlashProgram program);
        void SendStimulationFlashFreeRunParameters(FlashParameters parameters);
        void SetStimulationFlashCommand(eFlashCommand command);
    }
}

namespace EBNeuro.Hardware.Device.USB
{
    using EBNeuro.Hardware.Device;

    public class HardwareInfo
    {
        public string RecoderSerialNumber { get; set; }
        public string RecorderFirmwareRelease { get; set; }
    }

    /// <summary>USB link to a BE Micro. No device is attached here, so Open throws.</summary>
    public class BeMicroCommunication : IHardwareCommunication
    {
        private IHardwareDataReceiver _receiver;

        /// <summary>
        /// The receiver is kept but never called: no samples, impedances, status or errors are
        /// delivered.
        /// </summary>
        public BeMicroCommunication(IHardwareDataReceiver receiver) { _receiver = receiver; }

        public HardwareInfo Info { get; } = new HardwareInfo();
        public bool IsConnected { get; private set; }
        public eAcquisitionMode AcquisitionMode { get; set; }
        public int CalibrationAmplitude { get; set; }
        public bool IsStimulatorFlashEnabled { get { return false; } }

        public void Open(string serialNumber) { throw new HwException(-1, "No EB Neuro device found (" + serialNumber + ")."); }
        public void Close() { IsConnected = false; }
        public void SetReceiver(IHardwareDataReceiver receiver) { _receiver = receiver; }
        public void SendAcquisitionPreset(HwInput[] preset) { }
        public void SendStimulationFlashProgram(FlashProgram program) { }
        public void SendStimulationFlashFreeRunParameters(FlashParameters parameters) { }
        public void SetStimulationFlashCommand(eFlashCommand command) { }
    }
}

namespace EBNeuro.Hardware.Device.Preset
{
    public enum eCoupling { AC, DC }

    public enum eChannelType { FENVEZA, POLY }

    public class HwInputSettings
    {
        public eCoupling Coupling { get; set; }
    }

    public class HwInput
    {
        public int HwIndex { get; set; }
        public int SamplingRate { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public eChannelType Type { get; set; }
        public HwInputSettings Settings { get; } = new HwInputSettings();

        /// <summary>The BE Micro's 21 FENVEZA inputs (hardware indexes 0..20), AC coupled.</summary>
        public static HwInput[] GetBemicroHwInput_21FENVEZA_Sat()
        {
            var inputs = new HwInput[21];
            for (int i = 0; i < inputs.Length; i++)
                inputs[i] = new HwInput { HwIndex = i, Type = eChannelType.FENVEZA };
            return inputs;
        }
    }
}

namespace EBNeuro.Hardware.Device.Flash
{
    public enum eFlashCommand { Start, Stop }

    public class FlashParameters
    {
        public int Rate { get; set; }
        public int Energy { get; set; }
    }

    public class FlashStepProgram
    {
        public FlashStepProgram(int startRate, int endRate, TimeSpan duration)
        {
            StartRate = startRate;
            EndRate = endRate;
            Duration = duration;
        }

        public int StartRate { get; private set; }
        public int EndRate { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    public class FlashProgram
    {
        public int Energy { get; set; }
        public List<FlashStepProgram> Steps { get; } = new List<FlashStepProgram>();
    }
}

namespace EBNeuro.Hardware.MachDevice
{
    // 026 imports this namespace; none of its types are called.
    internal static class NamespaceAnchor { }
}
