/*
 * Computes a rolling population standard deviation over _period points of the hole-free series. A
 * running sum supplies each window's mean. The squared deviations are then summed over the window
 * and divided by _period, not _period - 1.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class MovingStdDev
    {
        private int _period;
        private TimeSeries _result;


        public MovingStdDev(TimeSeries series, int period)
        {
            _period = period;
            _result = calculate(series);
        }


        private TimeSeries calculate(TimeSeries series)
        {
            IList<Int32> indexes;
            TimeSeries workingSeries = Alignment.RemoveHoles(series, out indexes);
            Int32 count = workingSeries.Count;

            TimeSeries result = new TimeSeries(count, workingSeries.DateTimes);
            Double sum = 0;
            Double sma = Double.NaN;
            Double tempStdDev = Double.NaN;
            for (Int32 n = 0; n < count; n++)
            {
                // Drop the value that just left the window, so sum covers exactly the last _period
                // points.
                if (n >= _period)
                {
                    sum -= workingSeries[n - _period];
                }
                sum += workingSeries[n];
                // Values before the first full window stay NaN.
                if (n >= (_period - 1))
                {
                    sma = sum/_period;
                    Double innerSum = 0;
                    for (Int32 j = 0; j < _period; j++)
                    {
                        Double mdev = workingSeries[n - j] - sma;
                        innerSum += mdev*mdev;
                    }
                    // e.g. period 2 with values 1, 3: mean 2, squared deviations sum to 2, so the
                    // result is sqrt(2/2) = 1.
                    tempStdDev = Math.Sqrt(innerSum/_period);
                }
                result[n] = tempStdDev;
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
