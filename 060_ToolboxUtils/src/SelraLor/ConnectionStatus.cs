namespace Toolbox.Utils.SelraLor
{
    /// <summary>
    /// None is 0, the default before any connection attempt; only ConnectedToAmplifier means
    /// success.
    /// </summary>
    public enum ConnectionStatus : byte
    {
        None,
        UnableToCreateConnection,
        UnableToConnectToAmplifier,
        NoResponseToRequestNetworkStatus,
        NackResponseToRequestNetworkStatus,
        UnexpectedResponseToRequestNetworkStatus,
        ConnectedToAmplifier,
        // The names 034's Stratus config screen uses: from FAILED_WIRELESS on the amplifier
        // answered (is reachable); FAILED is a connection that could not be made.
        FAILED = UnableToConnectToAmplifier,
        FAILED_WIRELESS = NoResponseToRequestNetworkStatus,
    }
}
