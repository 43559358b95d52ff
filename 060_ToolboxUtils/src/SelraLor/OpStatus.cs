/*
 * Operation status values; the later names are aliases of Up or Unknown.
 */
namespace Toolbox.Utils.SelraLor
{
    public enum OpStatus
    {
        Up = 0x00,
        Down = 0x01,
        Unknown = 0x02,
        Other_CheckSpeedParam = Unknown,
        Other = Unknown,
        SUCCESS = Up,
    }
}
