/*
 * Contract for a schedule view's model: a day start time and time-scale step, a selected date and
 * view type, header and row arrays, unscheduled items, and closing through a command and event.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Toolbox.Utils.ScheduleControl
{
    public interface IScheduleViewModel
        : INotifyPropertyChanged
    {
        TimeSpan StartTimeOfDay { get; set; }

        TimeSpan TimeScaleResolution { get; set; }

        DateTime SelectedDate { get; set; }

        ScheduleColumnHeader[] Headers { get; }

        ScheduleContainerRow[] ScheduleContainerRows { get; }

        IScheduleItemsContainer UnScheduledItems { get; }

        void UpdateLayout();

        ScheduleViewType ViewType { get; set; }

        IScheduleItem SelectedScheduleItem { get; set; }

        /// <summary>
        /// Selection among unscheduled items is held apart from the scheduled selection.
        /// </summary>
        IScheduleItem SelectedUnScheduledItem { get; set; }

        bool HasCloseButton { get; }

        ICommand CloseCommand { get; }

        event EventHandler CloseControl;
    }
}
