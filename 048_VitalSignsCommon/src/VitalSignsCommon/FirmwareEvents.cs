using System;

namespace VitalSignsCommon
{
    /// <summary>
    /// Class to instance as event args to define a spot readig received event (used for numeric data)
    /// </summary>
    public class SpiDataEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor to create event to send numeric data from Vital Signs amp
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="deviceSlot">Device slot</param>
        /// <param name="spiData">Spot numeric data to forward</param>
        public SpiDataEventArgs(VitalSignsDeviceType deviceType, VitalSignsDeviceSlot deviceSlot, SpiNumericData spiData)
        {
            // SpiWave is not set by this constructor and stays null unless assigned afterwards.
            SpiData = spiData;
            DeviceType = deviceType;
            DeviceSlot = deviceSlot;
        }
        /// <summary>
        /// Vital Signs or NIRS device type
        /// </summary>
        public VitalSignsDeviceType DeviceType { get; set; }

        /// <summary>
        /// Device slot
        /// </summary>
        public VitalSignsDeviceSlot DeviceSlot { get; set; }

        /// <summary>
        /// Vital Signs spot data record
        /// </summary>
        public SpiNumericData SpiData { get; set; }

        /// <summary>
        /// Wave data
        /// </summary>
        public SpiWaveData SpiWave { get; set; }
    }

    /// <summary>
    /// Class to instance as event args to define a status changed event
    /// </summary>
    public class VitalSignsStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor to create argument to send status change from Vital Signs amp
        /// </summary>
        /// <param name="change">Status change to forward to parent classes</param>
        /// <param name="numericData">Spot numeric data to forward to parent classes</param>
        public VitalSignsStatusChangedEventArgs(VS_StatusChanged change, SpiNumericData numericData = null)
        {
            Change = change;
            NumericData = numericData;
        }

        /// <summary>
        /// Status changes such as license change, error protocol, sensor removed, which can be forwarded to GUI layer
        /// </summary>
        public VS_StatusChanged Change { get; set; }

        /// <summary>
        /// Numeric data (only used for ParameterStatus messages)
        /// </summary>
        public SpiNumericData NumericData { get; set; }

        /// <summary>
        /// Converts enum for displayable error
        /// </summary>
        public override string ToString()
        {
            // The parameter status is appended only for ParameterStatus changes that carry numeric
            // data.
            if (Change == VS_StatusChanged.ParameterStatus && NumericData != null)
                return Change.ToString() + " - Status: " + NumericData.ParameterStatus.ToString();
            else
                return Change.ToString();
        }

    }

    /// <summary>
    /// Args for connection state transitions (for External interface to inherit session management over serial port transitions)
    /// </summary>
    public class VS_ConnStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VS_ConnStateChangedEventArgs() { }

        /// <summary>
        /// Convert status change to connection state change args
        /// </summary>
        /// <param name="deviceSlot"></param>
        /// <param name="deviceType"></param>
        /// <param name="stsChg"></param>
        public VS_ConnStateChangedEventArgs(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType, VS_StatusChanged stsChg)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            // Each constructor sets ChangeType, which tells readers which of the other properties
            // are meaningful.
            ChangeType = VS_ConnStateChangeType.Status;
            StatusChanged = stsChg;
        }

        /// <summary>
        /// Convert to serial error to connection state change args
        /// </summary>
        /// <param name="deviceSlot"></param>
        /// <param name="deviceType"></param>
        /// <param name="serialError"></param>
        /// <param name="errorMessage"></param>
        public VS_ConnStateChangedEventArgs(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType, VS_SerialIO_Error serialError, string errorMessage)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            ChangeType = VS_ConnStateChangeType.SerialError;
            SerialIO_Error = serialError;
            SerialErrorMessage = errorMessage;
        }

        /// <summary>
        /// This constructor is used for port-name changes. Only SerialPort is filled in, besides
        /// the slot and type.
        /// </summary>
        public VS_ConnStateChangedEventArgs(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType, string serialPort)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            ChangeType = VS_ConnStateChangeType.SerialPort;
            SerialPort = serialPort;
        }

        /// <summary>
        /// License changes carry no slot or device, so VitalSignsAmpSetupSlots.Update ignores them.
        /// </summary>
        public VS_ConnStateChangedEventArgs(bool isVitalSignsLicensed, bool isNirsLicensed)
        {
            DeviceSlot = VitalSignsDeviceSlot.NoSlotAssigned;
            DeviceType = VitalSignsDeviceType.NoDevice;
            ChangeType = VS_ConnStateChangeType.License;
            IsVitalSignsLicensed = isVitalSignsLicensed;
            IsNirsLicensed = isNirsLicensed;
        }

        /// <summary>
        /// Virtual port (device slot) of device associated with this class
        /// </summary>
        public VitalSignsDeviceSlot DeviceSlot { get; set; }

        /// <summary>
        /// Vital Signs or NIRS - to be used in host over-ride upon status change
        /// </summary>
        public VitalSignsDeviceType DeviceType { get; set; }

        /// <summary>
        /// The type of parameter that has changed (determines which data members are used)
        /// </summary>
        public VS_ConnStateChangeType ChangeType { get; set; }

        /// <summary>
        /// Serial port name
        /// </summary>
        public string SerialPort { get; set; }

        /// <summary>
        /// A status change occurred on amp - forward to external interface
        /// </summary>
        public VS_StatusChanged StatusChanged { get; set; }

        /// <summary>
        /// Serial IO error
        /// </summary>
        public VS_SerialIO_Error SerialIO_Error { get; set; }

        /// <summary>
        /// Serial IO error message
        /// </summary>
        public string SerialErrorMessage { get; set; }

        /// <summary>
        /// True if Vital Signs is licensed
        /// </summary>
        public bool IsVitalSignsLicensed { get; set; }

        /// <summary>
        /// True if NIRS is licensed
        /// </summary>
        public bool IsNirsLicensed { get; set; }
    }
}
