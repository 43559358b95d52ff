/*
 * Names a monitored path and reports its free space as an unsigned value.
 */
namespace Toolbox.Utils.Interfaces
{
    public interface IDiskSpaceProvider
    {
        string PathToMonitor { get; }
        ulong GetFreeSpace();
    }
}
