/*
 * Contract for a time-stamped container of schedule items tied to one category, holding a selected
 * item and a preview item, and signalling changes through PropertyChanged and ContainerChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Toolbox.Utils.ScheduleControl
{
    public interface IScheduleItemsContainer
        : INotifyPropertyChanged
    {
        DateTime ContainerTime { get; set; }

        Guid ScheduleItemCategoryId { get; set; }

        void Add(IScheduleItem item);

        void Remove(IScheduleItem item);

        IScheduleItem[] ScheduleItems { get; }

        IScheduleItem SelectedScheduleItem { get; set; }

        /// <summary>
        /// Duration items have their own add and remove pair, separate from Add and Remove.
        /// </summary>
        void AddDurationItem(IScheduleItem item);
        bool RemoveDurationItem(IScheduleItem item);

        IScheduleItem PreviewItem { get; set; }

        Color PreviewColor { get; }

        event EventHandler<ScheduleItemsContainerItemEventArgs> ContainerChanged;
    }
}
