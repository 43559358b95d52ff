namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Connection states in the order Disconnected, Connecting, Connected.
    /// </summary>
    public enum AmplifierConnectionStatuses
    {
        Disconnected,
        Connecting,
        Connected
    }
}
