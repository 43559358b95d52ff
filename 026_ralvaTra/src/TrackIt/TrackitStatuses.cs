using System;

namespace TrackIt
{
    // The three Trackit status bytes and the wireless status byte that TrackitStatus reads. Bit 0x80 of the first
    // byte marks the status invalid (TrackitStatus.IsValid); ImpedanceCheckOn is the 0x10 bit that
    // TrackitStatus.OverrideImpedanceStatus clears; Headbox is the 0x04 bit BTStatusResponse reads; 64 is the value
    // TrackitStatus stores for a missing or out-of-range wireless byte.
    [Flags]
    public enum Trackit1Statuses : byte
    {
        Acquiring = 0x01,
        Recording = 0x02,
        ExternalPower = 0x04
    }

    [Flags]
    public enum Trackit2Statuses : byte
    {
        PCCardInserted = 0x01,
        Button1Pressed = 0x02,
        Button2or3Pressed_RefImp = 0x04,
        ExternalButtonPressed = 0x08
    }

    [Flags]
    public enum Trackit3Statuses : byte
    {
        CalibrationOn = 0x01,
        BatteryReversedOrIMPFwd = 0x02,
        BatteryVeryLowOrIMPBack = 0x04,
        ImpedanceCheckOn = 0x10
    }

    [Flags]
    public enum BlueToothStatuses : byte
    {
        Headbox = 0x04,
        INVALID = 64
    }

    /// <summary>
    /// Status byte of the photic stimulator heartbeat; its values pass through as numbers.
    /// </summary>
    public enum PhoticStatus : byte
    {
    }
}
