/*
 * Contract that hands one IScheduleItem to a scheduler.
 */
using Toolbox.Utils.ScheduleControl;

namespace Toolbox.Utils.Interfaces
{
    public interface IScheduleService
    {
        #region public methods
        void ScheduleItem(IScheduleItem selectedItem);
        #endregion
    }
}
