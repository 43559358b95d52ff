namespace Toolbox.Utils.SelraLor
{
    /// <summary>
    /// Address state of the host's USB network adapter to the amplifier, stored as int in
    /// AmpUsbNicInfo.Status. Values line up with NicStatus: no address yet, an address of
    /// another subnet, only a self-assigned (169.254) address, the amplifier subnet (172.27.27).
    /// </summary>
    public enum AmpUsbStatus
    {
        INVALID = 0,
        NOT_PROPER_ADDR_FOR_AMP = 1,
        ONLY_SELFASSIGNED_ADDR = 2,
        PROPER_ADDR_FOR_AMP = 3,
    }
}
