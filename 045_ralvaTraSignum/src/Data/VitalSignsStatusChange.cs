/*
 * Reports a status change for a vital-signs device in a slot, in a data contract, optionally with
 * a SpiNumericData value. Slot, type and status live in int fields behind casting properties.
 * IsConnectedStatusChange groups statuses by their numeric order.
 */
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Used for notifying GUIs about changes in the statuses of the devices and also comm port problems, if any. Also used for
    /// returning results such as Alive status.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VitalSignsStatusChange : ralvaTra.Patient.Extensions.IInfoBase
    {

        [System.Runtime.Serialization.DataMember]
        private int _vitalSignsDeviceSlot;
        [System.Runtime.Serialization.DataMember]
        private int _deviceType;
        [System.Runtime.Serialization.DataMember]
        private int _statusChange;

        /// <summary>
        /// Serialised as a property. It is null when the constructor's optional argument is left
        /// out or when the parameterless constructor is used.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public VitalSignsCommon.SpiNumericData NumericData { get; set; }




        public VitalSignsStatusChange()
        {
        }

        // Serializable version
        public VitalSignsStatusChange(VitalSignsCommon.VitalSignsDeviceSlot deviceSlot, VitalSignsCommon.VitalSignsDeviceType deviceType, VitalSignsCommon.VS_StatusChanged statusChange, VitalSignsCommon.SpiNumericData numericData=null)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            StatusChange = statusChange;
            NumericData = numericData;
        }

        public Guid InfoType
        {
            get { return InfoTypes.VitalSignsStatusChange; }
        }
        /// <summary>
        /// Returns the same constant for every instance.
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
        public VitalSignsCommon.VS_StatusChanged StatusChange
        {
            get { return (VitalSignsCommon.VS_StatusChanged)_statusChange; }
            set { _statusChange = (int)value; }
        }


        /// <summary>
        /// True for any status whose number lies between MESSAGE_DEVICE_CONNECTED and
        /// MESSAGE_DEVICE_CONNECTING_SIGNAL_DETECTION, with both ends included. It therefore
        /// depends on the enum's numbering: a member placed between them counts as connected, and
        /// one placed outside does not.
        /// </summary>
        public bool IsConnectedStatusChange 
        { 
            get { return ((StatusChange >= VitalSignsCommon.VS_StatusChanged.MESSAGE_DEVICE_CONNECTED) &&
                (StatusChange <= VitalSignsCommon.VS_StatusChanged.MESSAGE_DEVICE_CONNECTING_SIGNAL_DETECTION)); } 
        }
    }
}
