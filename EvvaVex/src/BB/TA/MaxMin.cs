/*
 * Tracks the highest high and the lowest low over a moving window, plus a retracement level
 * between them. The retracement lies retraceFactor percent of the way from the lower of the two
 * values toward the higher. It is computed per bar on the jointly hole-stripped min and max series
 * and mapped back with AddHoles.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;


namespace EvvaVex.BB.TA
{
    public class MaxMin
    {
        private TimeSeries _max;
        private TimeSeries _min;
        private int _period;
        private Double _retraceFactor;
        private TimeSeries _retracement;


        public MaxMin(TimeSeries high, TimeSeries low, int period, Double retraceFactor)
        {
            _period = period;
            _retraceFactor = retraceFactor;
            calculate(high, low);
        }


        private void calculate(TimeSeries high, TimeSeries low)
        {
            _max = Indicator.MovingMax(high, _period);
            _min = Indicator.MovingMin(low, _period);

            IList<Int32> indexes = null;
            TimeSeries[] series = Alignment.RemoveHoles(new TimeSeries[]{_min, _max}, out indexes);
            Int32 count = series[0].Count;
            TimeSeries result = new TimeSeries(count, series[0].DateTimes);
            // retraceFactor is a percentage, so 38.2 becomes 0.382.
            Double rf = _retraceFactor/100;
            for (Int32 n = 0; n < count; n++)
            {
                // The level is measured from whichever value is smaller; e.g. min 90, max 110
                // gives 100 at factor 50 and 95 at factor 25.
                if (series[0][n] < series[1][n])
                    result[n] = series[0][n]*(1 - rf) + series[1][n]*rf;
                else
                    result[n] = series[1][n]*(1 - rf) + series[0][n]*rf;
            }
            _retracement = Alignment.AddHoles(result, indexes);
        }


        public TimeSeries Max
        {
            get { return _max; }
        }


        public TimeSeries Min
        {
            get { return _min; }
        }


        public int Period
        {
            get { return _period; }
        }


        public Double RetraceFactor
        {
            get { return _retraceFactor; }
        }


        public TimeSeries Retracement
        {
            get { return _retracement; }
        }
    }
}
