/*
 * Value type holding one grid column's display texts together with the day, category id and
 * category color that each row copies into its slot containers.
 */
namespace Toolbox.Utils.ScheduleControl
{
	using System;
	using System.Windows.Media;

	public struct ScheduleColumnHeader
	{
		public string WeekDayLetter { get; set; }
		public string MonthDayNumber { get; set; }
		public string WeekOfYear { get; set; }
		public string SelectedDay { get; set; }
		public string DayViewColumnHeader { get; set; }
		public Guid ScheduleItemCategoryId { get; set; }
		/// <summary>
		/// Rows use only the date part of this value and take the hours and minutes from their own
		/// time of day.
		/// </summary>
		public DateTime ColumnDay { get; set; }
		public Color ScheduleItemCategoryColor { get; set; }
	}
}
