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
        ValidAmpIPV4address
    }
}
