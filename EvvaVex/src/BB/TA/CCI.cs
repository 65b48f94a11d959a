/*
 * Computes a commodity channel index over a typical-price series. It works on the series returned
 * by Alignment.RemoveHoles and maps the result back with AddHoles, using the same index list. A
 * running sum gives the simple average of the last _period points. The mean absolute deviation
 * around that average scales how far the current point lies from it.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class CCI
    {
        private int _period;
        private TimeSeries _result;


        public CCI(TimeSeries hlcAvg, int period)
        {
            _period = period;
            _result = calculate(hlcAvg);
        }


        private TimeSeries calculate(TimeSeries series)
        {
            IList<Int32> indexes;
            TimeSeries seriesShort = Alignment.RemoveHoles(series, out indexes);
            Int32 count = seriesShort.Count;

            TimeSeries result = new TimeSeries(count, seriesShort.DateTimes);
            Double sum = 0;
            Double tempCci = Double.NaN;
            for (Int32 index = 0; index < count; ++index)
            {
                // Drop the value that just left the window, so sum always covers the last _period
                // points.
                if (index >= _period)
                {
                    sum -= seriesShort[index - _period];
                }
                sum += seriesShort[index];
                // The first full window ends at index _period - 1; entries before it stay NaN.
                if (index >= (_period - 1))
                {
                    Double sma = sum/_period;
                    Double mdev = 0;
                    Int32 j;
                    for (j = 0; j < _period; j++)
                    {
                        mdev += Math.Abs(sma - seriesShort[index - j]);
                    }
                    // Divisor is 0.015 times the mean deviation; e.g. period 3 with values 10, 12,
                    // 14 gives sma 12, mdev 4, tp = 4/3*0.015 = 0.02, so CCI = (14 - 12)/0.02 =
                    // 100.
                    Double tp = mdev/_period*0.015;

                    // When the deviation is effectively zero, the previous CCI value is repeated
                    // instead of dividing; before any valid value this repeats NaN.
                    if (tp > 1E-100)
                    {
                        tempCci = (seriesShort[index] - sma)/tp;
                    }
                }
                result[index] = tempCci;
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
