/*
 * Computes a rolling minimum over the hole-free series. From index _period on, it scans the
 * current value and the _period - 1 values before it; earlier indexes get NaN. The result is
 * mapped back with AddHoles.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class MovingMin
    {
        private int _period;
        private TimeSeries _result;


        public MovingMin(TimeSeries series, int period)
        {
            _period = period;
            _result = calculate(series);
        }


        private TimeSeries calculate(TimeSeries series)
        {
            IList<Int32> indexes;
            TimeSeries seriesShort = Alignment.RemoveHoles(series, out indexes);
            Int32 count = seriesShort.Count;
            TimeSeries result = new TimeSeries(count, seriesShort.DateTimes);
            for (Int32 n = 0; n < count; n++)
            {
                Double res = Double.NaN;
                // The first output is at index _period; e.g. period 3 with values 5, 1, 4, 2 gives
                // NaN, NaN, NaN, 2.
                if (n >= _period)
                {
                    res = seriesShort[n];
                    // m starts at 1 because res is already seeded with the current value.
                    for (Int32 m = 1; m < _period; m++)
                    {
                        if (seriesShort[n - m] < res)
                            res = seriesShort[n - m];
                    }
                }
                result[n] = res;
            }
            return Alignment.AddHoles(result, indexes);
        }


        public int Period
        {
            get { return _period; }
        }


        public TimeSeries Result
        {
            get { return _result; }
        }
    }
}
