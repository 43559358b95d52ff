/*
 * Multi-value converter that picks the schedule items container for a data grid cell. values[0] is
 * the cell and values[1] an array of containers ordered by column display position. A missing cell
 * or array gives null.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using Toolbox.Utils.ScheduleControl;

namespace ralvaTra.Patient.CommonUI.ScheduleControls
{
    public class ScheduleItemsContainerBindingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            DataGridCell cell = values[0] as DataGridCell;
            if (cell == null) return null;

            IScheduleItemsContainer[] containers = values[1] as IScheduleItemsContainer[];
            if (containers == null) return null;

            if (cell.Column.DisplayIndex > containers.Length) return null;

            // Display index n maps to containers[n-1]. With three containers, index 3 gives the
            // last one and index 4 gives null.
            return containers[cell.Column.DisplayIndex - 1];
        }

        public Object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
