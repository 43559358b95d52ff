/*
 * Asks that the vital-signs device in a given slot and of a given type use the named com port,
 * sent as a data contract. Slot and type are held as int fields and exposed as enums through
 * casting properties. The port name travels as a plain string, and this class does not check it.
 */
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// For devices running the driver, this message can be used to request the use of given comm port.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VitalSignsComPort : ralvaTra.Patient.Extensions.IInfoBase
    {

        /// <summary>
        /// Kept as an int so the serialised form holds the enum's number, which means renumbering
        /// the slot enum changes what stored messages mean.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private int _vitalSignsDeviceSlot;
        [System.Runtime.Serialization.DataMember]
        private int _deviceType;
        [System.Runtime.Serialization.DataMember]
        public string ComPort { get; set; }


        public VitalSignsComPort()
        {
        }

        // Serializable version
        public VitalSignsComPort(VitalSignsCommon.VitalSignsDeviceSlot deviceSlot, VitalSignsCommon.VitalSignsDeviceType deviceType, string comPort)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            ComPort = comPort;
        }

        public Guid InfoType
        {
            get { return InfoTypes.VitalSignsComPort; }
        }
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

    }
}
