namespace Toolbox.Utils.ScheduleControl
{
    /// <summary>
    /// Selects the span shown around SelectedDate; members keep default values 0, 1 and 2.
    /// </summary>
    public enum ScheduleViewType
    {
        Month,
        Week,
        Day,
        /// <summary>
        /// Names the schedule view models switch on: the day and week views are Day and Week.
        /// </summary>
        DayViewOnly = Day,
        WeekViewOnly = Week,
        DayAndWeekView = 3
    }
}
