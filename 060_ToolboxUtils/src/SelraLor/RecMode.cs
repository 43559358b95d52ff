namespace Toolbox.Utils.SelraLor
{
    /// <summary>
    /// Byte-backed; Stop is 0 so a default value means not recording.
    /// </summary>
    public enum RecMode : byte
    {
        Stop = 0x00,
        FENVEZA = 0x01,
        Impedance = 0x02,
        // The names 034's Stratus config screen uses: STBY is ready to record, NORM is recording.
        STBY = Stop,
        NORM = FENVEZA
    }
}
