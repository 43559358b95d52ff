namespace Toolbox.Utils.SelraLor
{
    /// <summary>
    /// Byte-backed; Stop is 0 so a default value means not recording.
    /// </summary>
    public enum RecMode : byte
    {
        Stop = 0x00,
        FENVEZA = 0x01,
        Impedance = 0x02
    }
}
