/*
 * Extension methods that compare the months of two moments and find the first day of the next
 * month.
 */
using System;

namespace Customers.Data
{
    public static class DateTimeExtensions
    {
        public static bool WasPreviousMonth(this DateTime current, DateTime other)
        {
            // True for any later moment in a different month. The 12 and 1 bounds always hold.
            return current < other && (current.Month < other.Month || 
                (current.Month <= 12 && other.Month >= 1 && other.Month < current.Month));
        }

        public static DateTime GetFirstOfNextMonth(this DateTime current)
        {
            // On day 30 of a 31-day month, this adds 31-30+1=2 days and lands on day 1.
            var date = current.Date.AddDays(DateTime.DaysInMonth(current.Year, current.Month) - current.Day + 1);
            return new DateTime(date.Year, date.Month, date.Day);

        }
    }
}
