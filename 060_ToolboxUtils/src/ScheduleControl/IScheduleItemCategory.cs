/*
 * Describes a schedule item category: a Guid identity, a display name and a WPF color.
 */
using System;
using System.Windows.Media;

namespace Toolbox.Utils.ScheduleControl
{
    public interface IScheduleItemCategory
    {
        Guid ScheduleItemCategoryId { get; }
        string ScheduleItemCategoryName { get; }
        System.Windows.Media.Color ScheduleItemCategoryColor { get; }
    }
}
