using System;
using System.Collections.Generic;

namespace EvvaVex.BB.Util
{
    /// <summary>
    /// Takes the holes (NaN values) out of series before a calculation and puts them back after it.
    /// </summary>
    public static class Alignment
    {
        /// <summary>
        /// The hole positions of a series, with the dates of the full series so AddHoles can
        /// restore them.
        /// </summary>
        private class Holes : List<int>
        {
            public DateTimeList DateTimes;
        }

        /// <summary>
        /// Returns the series without its NaN values and their dates; holes gets their positions.
        /// </summary>
        public static TimeSeries RemoveHoles(TimeSeries series, out IList<int> holes)
        {
            return RemoveHoles(new[] { series }, out holes)[0];
        }

        /// <summary>
        /// Removes a position from all series (of equal length) when any of them has a hole there.
        /// </summary>
        public static TimeSeries[] RemoveHoles(TimeSeries[] series, out IList<int> holes)
        {
            Holes found = new Holes { DateTimes = series[0].DateTimes };
            List<double>[] values = new List<double>[series.Length];
            for (int s = 0; s < series.Length; s++)
                values[s] = new List<double>();
            DateTimeList dateTimes = new DateTimeList();
            for (int i = 0; i < series[0].Count; i++)
            {
                bool hole = false;
                foreach (TimeSeries ts in series)
                    hole |= Double.IsNaN(ts[i]);
                if (hole)
                {
                    found.Add(i);
                    continue;
                }
                for (int s = 0; s < series.Length; s++)
                    values[s].Add(series[s][i]);
                if (i < found.DateTimes.Count)
                    dateTimes.Add(found.DateTimes[i]);
            }
            TimeSeries[] result = new TimeSeries[series.Length];
            for (int s = 0; s < series.Length; s++)
                result[s] = new TimeSeries(values[s], dateTimes);
            holes = found;
            return result;
        }

        /// <summary>
        /// Puts NaN back at the hole positions, so the result has the length (and, for holes from
        /// RemoveHoles, the dates) of the original series.
        /// </summary>
        public static TimeSeries AddHoles(TimeSeries series, IList<int> holes)
        {
            int count = series.Count + holes.Count;
            Holes found = holes as Holes;
            DateTimeList dateTimes = found != null && found.DateTimes.Count == count ? found.DateTimes : series.DateTimes;
            List<double> values = new List<double>(count);
            int h = 0, n = 0;
            for (int i = 0; i < count; i++)
            {
                if (h < holes.Count && holes[h] == i)
                {
                    values.Add(Double.NaN);
                    h++;
                }
                else
                    values.Add(series[n++]);
            }
            return new TimeSeries(values, dateTimes);
        }
    }
}
