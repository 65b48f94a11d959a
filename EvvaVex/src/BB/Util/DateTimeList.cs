using System;
using System.Collections.Generic;

namespace EvvaVex.BB.Util
{
    /// <summary>
    /// The dates of a TimeSeries, one per value.
    /// </summary>
    public class DateTimeList : List<DateTime>
    {
        public DateTimeList()
        {
        }

        public DateTimeList(IEnumerable<DateTime> dateTimes)
            : base(dateTimes)
        {
        }
    }
}
