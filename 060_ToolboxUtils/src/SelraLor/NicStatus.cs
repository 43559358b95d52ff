namespace Toolbox.Utils.SelraLor
{
    /// <summary>
    /// Without explicit values NoIPV4address is 0, the default.
    /// </summary>
    public enum NicStatus
    {
        NoIPV4address,
        InvalidIPV4address,
        UnusableIPV4address,
        ValidAmpIPV4address,
        // The names 034's Stratus config screen uses for the host's USB adapter.
        UNKNOWN = NoIPV4address,
        STATIC_IP_SET = UnusableIPV4address,
        DYNAMIC_IP_RENEWED = ValidAmpIPV4address
    }
}
