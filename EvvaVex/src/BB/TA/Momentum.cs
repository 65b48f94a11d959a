/*
 * Computes momentum as the difference between each value and the value _period positions earlier
 * in the hole-free series. The result is mapped back with AddHoles.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class Momentum
    {
        private int _period;
        private TimeSeries _result;


        public Momentum(TimeSeries series, int period)
        {
            _period = period;
            _result = calculate(series);
        }


        private TimeSeries calculate(TimeSeries series)
        {
            IList<Int32> indexes;
            TimeSeries workingSeries = Alignment.RemoveHoles(series, out indexes);
            Int32 count = workingSeries.Count;

            // used direct TimeSeries as per data dependency
            TimeSeries result = new TimeSeries(count, workingSeries.DateTimes);
            Double temp = Double.NaN;
            for (Int32 n = 0; n < count; n++)
            {
                // The first _period entries stay NaN; e.g. period 2 with values 10, 11, 13 gives
                // NaN, NaN, 3.
                if (n >= _period)
                    temp = workingSeries[n] - workingSeries[n - _period];
                result[n] = temp;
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
