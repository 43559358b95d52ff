/*
 * Flags naming which parts of a perspective changed. Each distinct part has its own bit, so
 * several parts combine with bitwise OR.
 */
using System;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// Parts of the held perspective that a PerspectiveUpdated event reports as changed.
    /// </summary>
    [Flags]
    public enum PerspectiveChangedProperties
    {
        None = 0,
        Montage = 1 << 0,
        AcquireMontage = 1 << 1,
        AvailableMontages = 1 << 2,
        /// <summary>
        /// Montages is an alias with the same bit as AvailableMontages, so the two cannot be told
        /// apart.
        /// </summary>
        Montages = AvailableMontages,
        AmplifierSetup = 1 << 3,
        AmplifierSetupId = AmplifierSetup,
        EventPalette = 1 << 4,
        AcquireEventPalette = 1 << 5,
        AvailableEventPalettes = 1 << 6,
        AllChannelControl = 1 << 7,
        AcquireAllChannelControl = 1 << 8,
        Timebase = 1 << 9,
        AcquireTimebase = 1 << 10,
        OverviewSetup = 1 << 11,
        Layout = 1 << 12,
        PerspectiveID = 1 << 13,
        Perspective = PerspectiveID,
        RightToolbarProps = 1 << 14,
        /// <summary>
        /// (1 &lt;&lt; 15) - 1 is 32767: bits 0 to 14 are set, covering every part up to
        /// RightToolbarProps.
        /// </summary>
        All = (1 << 15) - 1
    }
}
