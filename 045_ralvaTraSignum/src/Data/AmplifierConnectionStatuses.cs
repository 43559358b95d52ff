namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Connection states in the order Disconnected, Connecting, Connected.
    /// </summary>
    public enum AmplifierConnectionStatuses
    {
        Disconnected,
        Connecting,
        Connected,
        DisplayWaiting,
        // The names the drivers and views use for the states above.
        NotConnected = Disconnected, NOTCONNECTED = Disconnected, NoAmplifierConnected = Disconnected, Ok = Connected, CONNECTED = Connected
    }
}
