using Toolbox.Utils.ScheduleControl;

namespace ralvaTra.Patient.ViewModels.ScheduleControls
{
    /// <summary>
    /// The exams that have no scheduled date, listed beside the schedule.
    /// </summary>
    public class ScheduleNotRecordedExamsViewModel : ScheduleItemsContainerViewModel, IScheduleItemsContainer
    {
        public ScheduleNotRecordedExamsViewModel(IScheduleItem[] exams)
        {
            foreach (var exam in exams)
            {
                Add(exam);
            }
        }

        /// <summary>
        /// An item put here loses its scheduled date (the base gives it the container time).
        /// </summary>
        public new void Add(IScheduleItem item)
        {
            base.Add(item);
            item.ScheduleItemDateTime = null;
        }
    }
}
