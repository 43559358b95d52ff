/*
 * Flags for amplifier inspection results. NA is zero, each reportable flag carries a
 * LocalizedDescription key, and Unknown sits at 0x1000 with no description.
 */
using System;

namespace ralvaTra.Signum.Data
{
    [Flags]
    public enum AmplifierStatusInspection
    {
        [LocalizedDescription("")]
        NA = 0x00,
        [LocalizedDescription("AmplifierInRangeString")]
        AmplifierInRange = 0x001,
        [LocalizedDescription("AmplifierOutOfRangeString")]
        AmplifierOutOfRange = 0x002,
        [LocalizedDescription("ImpedanceCheckedString")]
        ImpedanceOK = 0x004,
        Unknown = 0x1000,
    }
}
