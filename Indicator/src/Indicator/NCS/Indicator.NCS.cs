/*
 * Scans a list of bars and returns one IndicatorNCS per bar, in the same order as the input. The
 * bar values are wrapped in EvvaVex time series that share one date list, and a 14-period simple
 * moving average of volume is taken. A bar whose close is below 2 or whose average volume is below
 * 5000 gets an empty result; any other bar goes to PACalculations.Calculate with its index and the
 * full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Indicator.NCS.Data;
using NCSIndicator.Indicator;

namespace Indicator.NCS
{
    public class NCS
    {
        private PACalculations PACalculations; 

        public List<IndicatorNCS> Calculate(List<OHLCEntry> data)
        {
            // Each call builds a new PACalculations, so nothing held by that instance carries over
            // from an earlier call.
            PACalculations = new PACalculations();
            var alldates = new EvvaVex.BB.Util.DateTimeList(data.Select(x => x.Date).ToList());

            var open = new EvvaVex.BB.TimeSeries(data.Select(x => x.Open).ToList(), alldates);
            var high = new EvvaVex.BB.TimeSeries(data.Select(x => x.High).ToList(), alldates);
            var low = new EvvaVex.BB.TimeSeries(data.Select(x => x.Low).ToList(), alldates);
            var close = new EvvaVex.BB.TimeSeries(data.Select(x => x.Close).ToList(), alldates);
            var vol = new EvvaVex.BB.TimeSeries(data.Select(x => Convert.ToDouble(x.Volume)).ToList(), alldates);
            var avgvol = EvvaVex.BB.TA.Indicator.SMAvg(vol, 14);

            var ind = new List<IndicatorNCS>();
            int idx=0;
            foreach (var item in data) {
                // Both branches add exactly one entry and advance idx, which keeps the result
                // aligned with data and with avgvol by index.
                if (item.Close < filter_MinPrice || avgvol[idx]< filter_minVolume)
                {
                    ind.Add(new IndicatorNCS());
                    idx++;
                    continue;
                }
                var _data = PACalculations.Calculate(idx, data);
                ind.Add(_data);
                idx++;
            }
            return ind;
        }
        int filter_MinPrice = 2;
        private int filter_minVolume = 5000;
    }
}
