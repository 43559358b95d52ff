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
    }
}
