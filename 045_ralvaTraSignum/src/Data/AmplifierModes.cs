namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Run modes of the amplifier; None means no mode has been set.
    /// </summary>
    public enum AmplifierModes
    {
        None,
        Stop,
        FENVEZAData,
        Impedance
    }
}
