namespace Toolbox.Utils.SelraLor
{
    /// <summary>
    /// Flags are bits and may be combined, such as 0x06 for storage and host streaming.
    /// </summary>
    public enum OpFlags : byte
    {
        None = 0x00,
        Calibration = 0x01,
        WriteToInternalStorage = 0x02,
        SendDataToHost = 0x04,
        // 034's Stratus config screen: recording without this flag is only a preview.
        POST_OPR = WriteToInternalStorage,
    }
}
