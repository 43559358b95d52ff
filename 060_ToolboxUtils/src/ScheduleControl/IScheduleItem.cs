/*
 * Bindable schedule entry that raises PropertyChanged. Besides an ID, caption and description it
 * holds a settable time, a processed flag, a category colour and ID, and a cancel command.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace Toolbox.Utils.ScheduleControl
{   
    public interface IScheduleItem:INotifyPropertyChanged
    {
        Guid ScheduleItemId { get; }
        /// <summary>
        /// Nullable, so an entry can exist without a scheduled time.
        /// </summary>
        DateTime? ScheduleItemDateTime { get; set; }
        TimeSpan ScheduleItemExpectedDuration { get; }
        string ScheduleItemCaption { get; }
        string ScheduleItemDescription { get; }
        bool IsProcessed { get; set; }
        Color ScheduleItemCategoryColor { get; set; }
        /// <summary>
        /// Nullable, so an entry may have no category.
        /// </summary>
        Guid? ScheduleItemCategoryId { get; set; }
        #region commands
        ICommand CancelScheduleCommand { get; set; }
        #endregion
    }
}
