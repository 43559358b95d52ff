using System;
using VitalSignsCommon;


namespace VitalSignsCommon
{
    /// <summary>
    /// VS setup slot state handling
    /// </summary>
    public class VitalSignsAmpSetupSlots
    {
        /// <summary>
        /// VS connection object to lock access to
        /// </summary>
        private object _lockVS_GUI_state = new object();

        /// <summary>
        /// VS-1 device type
        /// </summary>
        private VitalSignsDeviceType _vs_slot1_device = VitalSignsDeviceType.NoDevice;

        /// <summary>
        /// VS-2 device type
        /// </summary>
        private VitalSignsDeviceType _vs_slot2_device = VitalSignsDeviceType.NoDevice;

        /// <summary>
        /// NIRS device type
        /// </summary>
        private VitalSignsDeviceType _vs_slotNirs_device = VitalSignsDeviceType.NoDevice;    // must be NoDevice if NIRS not licenses in firmware

        /// <summary>
        /// Update connection slot
        /// </summary>
        /// <param name="changeType">The type of change event</param>
        /// <param name="deviceSlot">The device slot for the amp that changed </param>
        /// <param name="deviceType">The device type for the amp that changed (or NoDevice if not)</param>
        /// <returns>true if state changed, false if no change</returns>
        public bool Update(VS_ConnStateChangeType changeType, VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType)
        {
            bool didStateChange = false;

            // License changes and unassigned slots never change the slot table.
            if ((changeType == VS_ConnStateChangeType.SerialError ||
                changeType == VS_ConnStateChangeType.SerialPort ||
                changeType == VS_ConnStateChangeType.Status) &&
                deviceSlot != VitalSignsDeviceSlot.NoSlotAssigned)
            {
                lock (_lockVS_GUI_state)
                {
                    switch (deviceSlot)
                    {
                        case VitalSignsDeviceSlot.VS_1_Slot:
                            // NoDevice is stored like any other type, so a disconnect also counts
                            // as a change.
                            if (_vs_slot1_device != deviceType)
                            {
                                _vs_slot1_device = deviceType;
                                didStateChange = true;
                            }
                            break;
                        case VitalSignsDeviceSlot.VS_2_Slot:
                            if (_vs_slot2_device != deviceType)
                            {
                                _vs_slot2_device = deviceType;
                                didStateChange = true;
                            }
                            break;
                        case VitalSignsDeviceSlot.NIRS_Slot:
                            if (_vs_slotNirs_device != deviceType)
                            {
                                _vs_slotNirs_device = deviceType;
                                didStateChange = true;
                            }
                            break;
                    }
                }
            }

            // The return value lets a caller raise a GUI change event only when a slot actually
            // changed.
            return didStateChange;
        }

        /// <summary>
        /// Get connection slot
        /// </summary>
        public VS_AmpSetupSlotsChangedEventArgs GetState()
        {
            // A new args object is built each time, so callers get a snapshot that later updates
            // do not alter.
            VS_AmpSetupSlotsChangedEventArgs state = new VS_AmpSetupSlotsChangedEventArgs();
            lock (_lockVS_GUI_state)
            {
                state.VS_slot1_device = _vs_slot1_device;
                state.VS_slot2_device = _vs_slot2_device;
                state.VS_slotNirs_device = _vs_slotNirs_device;
            }
            return state;
        }
    }

    /// <summary>
    /// Amp configuration changed event state (for GUI coordination)
    /// </summary>
    public class VS_AmpSetupSlotsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// VS-1 device type
        /// </summary>
        public VitalSignsDeviceType VS_slot1_device { get; set; } = VitalSignsDeviceType.NoDevice;

        /// <summary>
        /// VS-2 device type
        /// </summary>
        public VitalSignsDeviceType VS_slot2_device { get; set; } = VitalSignsDeviceType.NoDevice;

        /// <summary>
        /// NIRS device type - will be NoDevice device type if NIRS not licensed
        /// </summary>
        public VitalSignsDeviceType VS_slotNirs_device { get; set; } = VitalSignsDeviceType.NoDevice;
    }

}
