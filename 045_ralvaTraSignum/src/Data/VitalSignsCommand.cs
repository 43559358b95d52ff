/*
 * Carries a command for a vital-signs device from one domain or device to another. It holds the
 * target slot and device type, the command and a free-form parameter string. All three enum values
 * live in int fields behind casting properties, so the serialised form holds only their numbers.
 */
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Used to send commands from domain/device to domain/device via appserver. Will typically only be used in standalone mode.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VitalSignsCommand : ralvaTra.Patient.Extensions.IInfoBase
    {

        [System.Runtime.Serialization.DataMember]
        private int _vitalSignsDeviceSlot;
        [System.Runtime.Serialization.DataMember]
        private int _deviceType;
        /// <summary>
        /// Kept as an int like slot and type. Reading it back casts to VitalSignsCmd, so a number
        /// with no matching member still comes through unchanged.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private int _command;

        [System.Runtime.Serialization.DataMember]
        public string ParameterString { get; set; }


        public VitalSignsCommand()
        {
        }

        // Serializable version
        public VitalSignsCommand(VitalSignsCommon.VitalSignsDeviceSlot deviceSlot, VitalSignsCommon.VitalSignsDeviceType deviceType, VitalSignsCmd command, string param)
        {
            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            Command = command;
            ParameterString = param;
        }
        public Guid InfoType
        {
            get { return InfoTypes.VitalSignsCommand; }
        }
        /// <summary>
        /// Returns the same constant for every instance, so it does not identify a command.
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

        public VitalSignsCmd Command
        {
            get { return (VitalSignsCmd)_command; }
            set { _command = (int)value; }
        }
    }
}
