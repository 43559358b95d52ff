/*
 * Carries a serial port error report for a vital-signs device in a data contract: its slot and
 * device type, an error state and a message. The three enum values are kept in int fields and
 * turned back into enums by the properties, so the serialised form holds only their numbers.
 */
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// For alarm messages to detect and display com port issues open errors, parity checks, device overruns etc.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VitalSignsComOpenError : ralvaTra.Patient.Extensions.IInfoBase
    {

        /// <summary>
        /// Stored as an int, and the DeviceSlot property casts in both directions. A cast from int
        /// yields the enum even for a number that names no member, and changing the enum's
        /// numbering changes what stored reports mean.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private int _vitalSignsDeviceSlot;
        [System.Runtime.Serialization.DataMember]
        private int _deviceType;
        [System.Runtime.Serialization.DataMember]
        private int _errorState;
        [System.Runtime.Serialization.DataMember]
        public string ErrorMessage { get; set; }



        public VitalSignsComOpenError()
        {
        }

        // Serializable version
        public VitalSignsComOpenError(VitalSignsCommon.VitalSignsDeviceSlot deviceSlot, VitalSignsCommon.VitalSignsDeviceType deviceType, VitalSignsCommon.VS_SerialIO_Error errorState, string errorMessage)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            ErrorState = errorState;
            ErrorMessage = errorMessage;
        }

        public Guid InfoType
        {
            get { return InfoTypes.VitalSignsComOpenError; }
        }
        /// <summary>
        /// Returns the same constant for every instance, so it cannot tell two reports apart.
        /// </summary>
        public string UniqueId
        {
            get { return ""; }
        }

        public VitalSignsCommon.VitalSignsDeviceSlot DeviceSlot
        {
            get { return (VitalSignsCommon.VitalSignsDeviceSlot)_vitalSignsDeviceSlot; }
            set { _vitalSignsDeviceSlot = (int)value; }
        }
        public VitalSignsCommon.VitalSignsDeviceType DeviceType
        {
            get { return (VitalSignsCommon.VitalSignsDeviceType)_deviceType; }
            set { _deviceType = (int)value; }
        }
        public VitalSignsCommon.VS_SerialIO_Error ErrorState
        {
            get { return (VitalSignsCommon.VS_SerialIO_Error)_errorState; }
            set { _errorState = (int)value; }
        }
    }
}
