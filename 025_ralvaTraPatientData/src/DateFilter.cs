/*
 * Computes the bounds of the week, month or year around a date, plus the first day of the previous
 * month. Each start is at 00:00:00 and each end at 23:59:59 of its last day. Week bounds follow
 * the current culture's first day of week.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class DateFilter
    {
        public enum DateFilterValues
        {
            Custom = -2,
            Today = 1,
            ThisWeek = 2,
            ThisMonth = 3,
            ThisYear = 4
        }

        public static DateTime GetFirstDayOfWeek(DateTime date)
        {
            // Steps back one day at a time, at most six steps, until the culture's first weekday
            // is reached. A date already on that weekday only has its time cleared.
            while (date.DayOfWeek != System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)
            {
                date = date.AddDays(-1);
            }

            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }

        public static DateTime GetLastDayOfWeek(DateTime date)
        {
            // The last weekday is the one before the first. For example, with Monday (1) first, (1
            // + 6) % 7 = 0, which is Sunday.
            while ((int)date.DayOfWeek != ((int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 6) % 7)
            {
                date = date.AddDays(1);
            }

            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }

        public static DateTime GetFirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0);
        }

        public static DateTime GetLastDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month), 23, 59, 59);
        }

        public static DateTime GetFirstDayOfYear(DateTime date)
        {
            return new DateTime(date.Year, 1, 1, 0, 0, 0);
        }

        public static DateTime GetLastDayOfYear(DateTime date)
        {
            return new DateTime(date.Year, 12, DateTime.DaysInMonth(date.Year, 12), 23, 59, 59);
        }

        public static DateTime GetFirstDayOfLastWholeMonth(DateTime date)
        {
            // January wraps to December of the previous year.
            if (date.Month == 1)
                return GetFirstDayOfMonth(new DateTime(date.Year - 1, 12, 1));
            else
                return GetFirstDayOfMonth(new DateTime(date.Year, date.Month -1, 1));
        }
    }
}
