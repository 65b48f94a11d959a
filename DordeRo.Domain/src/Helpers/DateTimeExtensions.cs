/*
 * Calendar helpers written as DateTime extensions: start of week or day, and stepping over working
 * days that skip weekends and, in one overload, listed holidays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Helpers
{
    public static class DateTimeExtensions
    {
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Counts the days back to the latest startOfWeek day, with the +7 keeping the value
            // non-negative. With a Monday start, a Sunday gives (7 + (0 - 1)) % 7 = 6 and a
            // Wednesday gives 2.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }

        public static DateTime StartOfDay(this DateTime theDate)
        {
            return theDate.Date;
        }

        /// <summary>
        /// Steps one calendar day at a time and counts only non-holiday weekdays, so Friday plus 1
        /// gives Monday. Zero returns date unchanged, and the time of day is kept.
        /// </summary>
        public static DateTime AddWorkDays(this DateTime date, int workingDays, List<DateTime> holidays)
        {
            var dir = workingDays < 0 ? -1 : 1;
            var newDate = date;
            while (workingDays != 0)
            {
                newDate = newDate.AddDays(dir);
                if (newDate.DayOfWeek != DayOfWeek.Saturday &&
                    newDate.DayOfWeek != DayOfWeek.Sunday &&
                    !IsHoliday(newDate, holidays))
                {
                    workingDays -= dir;
                }
            }
            return newDate;
        }

        public static DateTime AddWorkDays(this DateTime date, int workingDays)
        {
            var dir = workingDays < 0 ? -1 : 1;
            var newDate = date;
            while (workingDays != 0)
            {
                newDate = newDate.AddDays(dir);
                if (newDate.DayOfWeek != DayOfWeek.Saturday &&
                    newDate.DayOfWeek != DayOfWeek.Sunday)
                {
                    workingDays -= dir;
                }
            }
            return newDate;
        }

        /// <summary>
        /// Compares the date part only, so list entries need a midnight time to match.
        /// </summary>
        public static bool IsHoliday(this DateTime date, List<DateTime> holidays)
        {
            return holidays.Contains(date.Date);
        }
    }
}
