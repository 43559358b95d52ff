/*
 * Adds optional lower and upper bounds to the date picker. When a newly picked date falls outside
 * MinDate or MaxDate, the pick is undone by restoring the previous date and its text. Base
 * handling, which raises SelectedDateChanged, is skipped for that pick. In-range dates and
 * clearing the date pass through normally.
 */
using System;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    public class AdvancedDatePicker : DatePicker
    {
        /// <summary>
        /// MinDate defaults to the smallest value SQL Server's datetime type can hold. MaxDate
        /// defaults to null, meaning no upper bound.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty = DependencyProperty.Register
            ("MinDate", typeof (DateTime?), typeof (AdvancedDatePicker), new UIPropertyMetadata(SqlDateTime.MinValue.Value, null));

        public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register
            ("MaxDate", typeof(DateTime?), typeof(AdvancedDatePicker), new UIPropertyMetadata(null));

        public DateTime? MinDate
        {
            get { return (DateTime?)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public DateTime? MaxDate
        {
            get { return (DateTime?)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            var selectedDate = e.AddedItems.Count > 0 ? e.AddedItems[0] as DateTime? : null;
            var removed = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as DateTime? : null;
            // A null bound is ignored. Example: with MinDate set and a date one day earlier
            // picked, the first test is true, so the picker returns to the previously selected
            // date, or to empty if there was none.
            if (selectedDate.HasValue &&
                ((MinDate != null && selectedDate < MinDate) || (MaxDate != null && selectedDate > MaxDate)))
            {
                Text = removed.HasValue ? removed.ToString() : null;
                SelectedDate = removed;
            }
            else
                base.OnSelectedDateChanged(e);
        }
    }
}
