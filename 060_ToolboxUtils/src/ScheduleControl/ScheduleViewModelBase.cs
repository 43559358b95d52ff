/*
 * Builds the schedule grid on demand. UpdateLayout makes the column headers, then one
 * ScheduleContainerRow per slot from StartTimeOfDay to midnight, then puts each dated item into
 * the first matching container of those rows. Setting SelectedDate, ViewType, Categories or
 * ScheduledItems changes nothing shown until UpdateLayout runs again. Rows report selection back,
 * which clears selection across all rows and updates SelectedScheduleItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace Toolbox.Utils.ScheduleControl
{
    /// <summary>
    /// Lays out the schedule: Headers[0] labels the time column, then one column per category (day
    /// view) or per day from Monday to Sunday (week view); one row per time slot of the selected
    /// day, the scheduled items placed in the slot (and category) they start in.
    /// </summary>
    public class ScheduleViewModelBase : ViewModelBase, IScheduleViewModel
    {
        private DateTime _selectedDate = DateTime.Today;
        private ScheduleViewType _viewType = ScheduleViewType.Week;
        private IScheduleItem _selectedScheduleItem;
        private IScheduleItem _selectedUnScheduledItem;
        private IScheduleItemsContainer _unScheduledItems;
        /// <summary>
        /// Empty arrays rather than null, so bindings read an empty grid before the first
        /// UpdateLayout.
        /// </summary>
        private ScheduleColumnHeader[] _headers = new ScheduleColumnHeader[0];
        private ScheduleContainerRow[] _rows = new ScheduleContainerRow[0];

        public event EventHandler CloseControl;

        public virtual ICommand CloseCommand { get; protected set; }
        public virtual ICommand PreviousDateUnitCommand { get; protected set; }
        public virtual ICommand NextDateUnitCommand { get; protected set; }

        /// <summary>
        /// Raises no change notice of its own, so CloseCommand should be set before the view reads
        /// this.
        /// </summary>
        public bool HasCloseButton
        {
            get { return CloseCommand != null; }
        }

        public TimeSpan StartTimeOfDay { get; set; }

        /// <summary>
        /// Slot length and the step of the row loop in UpdateLayout. It must be above zero, or that
        /// loop never ends.
        /// </summary>
        public TimeSpan TimeScaleResolution { get; set; } = TimeSpan.FromMinutes(30);

        public IScheduleItemCategory[] Categories { get; set; }

        public IScheduleItem[] ScheduledItems { get; set; }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                _SendPropertyChanged("SelectedDate");
            }
        }

        public ScheduleViewType ViewType
        {
            get { return _viewType; }
            set
            {
                _viewType = value;
                _SendPropertyChanged("ViewType");
            }
        }

        public IScheduleItem SelectedScheduleItem
        {
            get { return _selectedScheduleItem; }
            set
            {
                _selectedScheduleItem = value;
                _SendPropertyChanged("SelectedScheduleItem");
            }
        }

        public IScheduleItem SelectedUnScheduledItem
        {
            get { return _selectedUnScheduledItem; }
            set
            {
                _selectedUnScheduledItem = value;
                _SendPropertyChanged("SelectedUnScheduledItem");
            }
        }

        public IScheduleItemsContainer UnScheduledItems
        {
            get { return _unScheduledItems; }
            set
            {
                _unScheduledItems = value;
                _SendPropertyChanged("UnScheduledItems");
            }
        }

        public ScheduleColumnHeader[] Headers
        {
            get { return _headers; }
        }

        public ScheduleContainerRow[] ScheduleContainerRows
        {
            get { return _rows; }
        }

        public void UpdateLayout()
        {
            var headers = new List<ScheduleColumnHeader>();
            // Column 0 belongs to the time column. Its week number uses the current calendar, with
            // weeks starting on Monday and week 1 being the first week with four days in the year.
            headers.Add(new ScheduleColumnHeader
            {
                SelectedDay = SelectedDate.ToShortDateString(),
                WeekOfYear = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(SelectedDate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday).ToString(),
                ColumnDay = SelectedDate.Date
            });
            if (ViewType == ScheduleViewType.Day)
            {
                // A null Categories leaves only the time column.
                foreach (var category in Categories ?? new IScheduleItemCategory[0])
                {
                    headers.Add(new ScheduleColumnHeader
                    {
                        DayViewColumnHeader = category.ScheduleItemCategoryName,
                        ScheduleItemCategoryId = category.ScheduleItemCategoryId,
                        ScheduleItemCategoryColor = category.ScheduleItemCategoryColor,
                        ColumnDay = SelectedDate.Date
                    });
                }
            }
            else
            {
                for (int day = 1; day <= 7; day++)
                {
                    DateTime date = _GetWeekDay(day, SelectedDate);
                    // Takes the first letter of the culture's abbreviated day name, so two days
                    // can share a letter.
                    headers.Add(new ScheduleColumnHeader
                    {
                        WeekDayLetter = date.ToString("ddd").Substring(0, 1),
                        MonthDayNumber = date.Day.ToString(),
                        ColumnDay = date
                    });
                }
            }
            _headers = headers.ToArray();

            var rows = new List<ScheduleContainerRow>();
            // With StartTimeOfDay 8:00 and 30-minute slots this makes 32 rows, 8:00 to 23:30. A
            // step that does not divide the remaining time leaves a last row whose span reaches
            // past midnight.
            for (TimeSpan time = StartTimeOfDay; time < TimeSpan.FromDays(1); time += TimeScaleResolution)
            {
                var row = new ScheduleContainerRow(time, TimeScaleResolution, SelectedDate.Date, ViewType, _headers);
                // Each selection change runs ClearSelection on all rows, passing along the row
                // that raised it, before the new item becomes SelectedScheduleItem.
                row.SelectedScheduleItemChanged += (sender, e) =>
                {
                    _ClearSelection(sender);
                    SelectedScheduleItem = e.SelectedItem;
                };
                // Links each row to the one after it in time order. The last row gets no NextRow
                // here.
                if (rows.Count > 0)
                    rows[rows.Count - 1].NextRow = row;
                rows.Add(row);
            }
            _rows = rows.ToArray();

            // Items without a date stay out of the grid.
            foreach (var item in (ScheduledItems ?? new IScheduleItem[0]).Where(i => i.ScheduleItemDateTime != null))
            {
                DateTime start = item.ScheduleItemDateTime.Value;
                // Takes the first container whose half-open slot holds the start: with 30-minute
                // slots, an item at 9:45 goes to the 9:30 slot, not 10:00. A container with an
                // empty category id takes items of any category.
                var container = _rows.SelectMany(r => r.ScheduleItemsContainers).FirstOrDefault(c =>
                    c.ContainerTime <= start && start < c.ContainerTime + c.ContainerSpan &&
                    (c.ScheduleItemCategoryId == Guid.Empty || c.ScheduleItemCategoryId == item.ScheduleItemCategoryId));
                // An item whose start falls in no container is simply not placed.
                if (container != null)
                {
                    container.Add(item);
                    // Add moves the item to the slot start; its own time is kept.
                    if (item.ScheduleItemDateTime != start)
                        item.ScheduleItemDateTime = start;
                }
            }

            // Raised only after both arrays are replaced, so views read headers and rows of the
            // same layout.
            _SendPropertyChanged("Headers");
            _SendPropertyChanged("ScheduleContainerRows");
        }

        protected void _ClearSelection(object sender = null)
        {
            foreach (var row in _rows)
            {
                row.ClearSelection(sender);
            }
        }

        protected void _CloseControl()
        {
            CloseControl?.Invoke(this, EventArgs.Empty);
        }

        protected void _ExecutePreviousDateUnit()
        {
            // Only moves SelectedDate; the grid follows once UpdateLayout is called.
            SelectedDate = SelectedDate.AddDays(ViewType == ScheduleViewType.Day ? -1 : -7);
        }

        protected void _ExecuteNextDateUnit()
        {
            SelectedDate = SelectedDate.AddDays(ViewType == ScheduleViewType.Day ? 1 : 7);
        }

        /// <summary>
        /// The Monday of the week holding date.
        /// </summary>
        protected DateTime _GetFirstWeekDay(DateTime date)
        {
            // Sunday (0) gives (0 + 6) % 7 = 6 days back and Wednesday (3) gives 2, both landing
            // on Monday. The time of day is dropped.
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        /// <summary>
        /// Day dayOfWeek (1 = Monday .. 7 = Sunday) of the week holding date.
        /// </summary>
        protected DateTime _GetWeekDay(int dayOfWeek, DateTime date)
        {
            // With dayOfWeek 7 this is that Monday plus 6 days, the Sunday.
            return _GetFirstWeekDay(date).AddDays(dayOfWeek - 1);
        }
    }
}
