/*
 * Computes a rolling Pearson correlation of two series over windows of _period points. Holes are
 * removed from both series together so their indices line up. Each window is processed one point
 * at a time, updating running means and co-moments instead of summing around a precomputed mean.
 * Values stay NaN before the first full window and where either window has zero variance. The loop
 * is skipped entirely when _period is not positive.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class MovingCorrelation
    {
        private int _period;
        private TimeSeries _result;


        public MovingCorrelation(TimeSeries series1, TimeSeries series2, int period)
        {
            _period = period;
            _result = calculate(series1, series2);
        }


        private TimeSeries calculate(TimeSeries series1, TimeSeries series2)
        {
            IList<Int32> indexes = null;
            TimeSeries[] series = Alignment.RemoveHoles(new TimeSeries[]{series1, series2}, out indexes);
            Int32 count = series[0].Count;
            TimeSeries result = new TimeSeries(count, series[0].DateTimes);
            if (_period > 0)
            {
                for (Int32 n = 0; n < count; n++)
                {
                    Double val = Double.NaN;
                    if (n >= (_period - 1))
                    {
                        Int32 offset = n - _period + 1;
                        Double sumDev1 = 0;
                        Double sumDev2 = 0;
                        // The means start at the window's first point; the inner loop folds in
                        // points 2 through _period.
                        Double sumMean1 = series[0][offset];
                        Double sumMean2 = series[1][offset];
                        Double sumDevIj = 0;
                        Int32 tempOffset = offset + 1;
                        for (Int32 d = 2; d <= _period; d++)
                        {
                            // With d points seen, the new point's deviation from the old mean,
                            // times (d-1)/d, adds to the sum of squares, and the mean moves by
                            // deviation/d; e.g. values 1 then 3 give temp 2, buffer 0.5, sum 2,
                            // mean 2.
                            Double buffer = ((Double) d - 1)/d;
                            Double temp1 = series[0][tempOffset] - sumMean1;
                            Double temp2 = series[1][tempOffset] - sumMean2;
                            sumDev1 += temp1*temp1*buffer;
                            sumDev2 += temp2*temp2*buffer;
                            sumDevIj += temp1*temp2*buffer;
                            sumMean1 += temp1/d;
                            sumMean2 += temp2/d;
                            tempOffset++;
                        }
                        // Deviations and covariance are all divided by _period, so their ratio is
                        // the correlation in -1..1.
                        Double devi = Math.Sqrt(sumDev1/_period);
                        Double devj = Math.Sqrt(sumDev2/_period);
                        Double devij = sumDevIj/_period;
                        // Zero variance in either window would divide by zero, so val stays NaN.
                        if (devi*devj != 0)
                        {
                            val = devij/(devi*devj);
                        }
                    }
                    result[n] = val;
                }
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
