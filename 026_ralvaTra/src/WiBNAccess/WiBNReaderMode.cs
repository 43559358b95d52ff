namespace WiBNAccess
{
    /// <summary>
    /// Impedance is the default value, so an unset mode field reads as Impedance, not FENVEZAData.
    /// </summary>
    public enum WiBNReaderMode
    {
        Impedance,
        FENVEZAData,
        Unknown
    }
}
