using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Flags for FENVEZA quality inspection; labels come from resource keys.
    /// </summary>
    [Flags]
    public enum FENVEZAQualityStatusInspection
    {
        [LocalizedDescription("")]
        NA = 0x00,
        [LocalizedDescription("FENVEZAGoodString")]
        FENVEZAGood = 0x001,
        [LocalizedDescription("FENVEZAFairString")]
        FENVEZAFair = 0x002,
        [LocalizedDescription("FENVEZAPoorString")]
        FENVEZAPoor = 0x004,
        Unknown = 0x1000,
    }
}
