/*
 * Computes an exponential moving average that skips holes. The constructor runs calculate once,
 * which packs out the NaN bars with Alignment.RemoveHoles and runs the seed and then the
 * recurrence over the packed values. It then restores NaN at the hole positions with AddHoles, so
 * Result lines up bar for bar with the input.
 */
using EvvaVex.BB.Util;
using System;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
    /// <summary>
    /// Exponential moving average, seeded with a simple average of the first period values.
    /// </summary>
    public class EMAvg
    {
        private int _period;
        private TimeSeries _result;

        /// <summary>
        /// _period is set first because calculate reads it.
        /// </summary>
        public EMAvg(TimeSeries series, int period)
        {
            _period = period;
            _result = calculate(series);
        }

        public TimeSeries Result
        {
            get { return _result; }
        }

        private TimeSeries calculate(TimeSeries series)
        {
            IList<int> holes;
            TimeSeries aligned = Alignment.RemoveHoles(series, out holes);
            int count = aligned.Count;
            TimeSeries result = new TimeSeries(count, aligned.DateTimes);
            double alpha = 2.0 / (_period + 1);
            double sum = 0;
            // ema stays NaN until the seed bar, so the first period - 1 packed values come out
            // NaN, and all of them do when there are fewer values than period.
            double ema = Double.NaN;

            for (int i = 0; i < count; i++)
            {
                // Period 3 over 1, 2, 3, 7 seeds at 2, then 2 + 0.5 × (7 - 2) = 4.5.
                if (i < _period)
                {
                    sum += aligned[i];
                    if (i == _period - 1)
                        ema = sum / _period;
                }
                else
                    ema += alpha * (aligned[i] - ema);
                result[i] = ema;
            }

            return Alignment.AddHoles(result, holes);
        }
    }
}
