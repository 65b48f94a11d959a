/*
 * Computes a simple moving average once, in the constructor. It works on the series after
 * Alignment.RemoveHoles, keeping a running sum that gains the newest sample and drops the one
 * leaving the window each step. It then hands the recorded hole positions to AddHoles for the
 * returned result.
 */
using EvvaVex.BB.Util;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
    /// <summary>
    /// Simple Moving Average 
    /// </summary>
    public class SMAvg
    {
        private int _period;
        private TimeSeries _result;

        public SMAvg(TimeSeries series, int period)
        {
            _period = period;
            _result = calculate(series);
        }

        private TimeSeries calculate(TimeSeries series)
        {
            IList<int> holes;
            var aligned = Alignment.RemoveHoles(series, out holes);
            var count = aligned.Count;
            var result = new TimeSeries(count, aligned.DateTimes);

            var accumulator = 0.0;
            // Stays NaN until the window first fills, so the first period-1 outputs are NaN.
            var sma = double.NaN;

            for (int i=0;i<count;i++)
            {
                //rm old sample
                if (i >= _period) accumulator -= aligned[i - _period];
                accumulator += aligned[i];
                // For period 3 and inputs 1,2,3,4, the outputs are NaN, NaN, 2, 3.
                if (i >= _period - 1)
                {
                    sma = accumulator / (double)_period;
                }

                result[i] = sma;
            }

            return Alignment.AddHoles(result, holes);
        }

        public int Period
{            get            {                return _period;            }        }
        public TimeSeries Result{            get            {                return _result;            }        }
    }
}
