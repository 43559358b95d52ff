/*
 * Kinds of change to a schedule items container: added or removed.
 */
namespace Toolbox.Utils.ScheduleControl
{
    public enum SchedulItemsContainerAction
    {
        ItemAdded = 0x0001,
        ItemRemoved = 0x0002,
    }
}
