using System;
using System.Collections.Generic;
using System.Linq;
using Indicator.NCS.Data;
using Xunit;

namespace DordeRo.Tests
{
    public class NcsTests
    {
        [Fact]
        public void BullishEngulfingAfterADownTrendIsReportedBullish()
        {
            // Quiet bars on flat closes (the scanner's trend test reads the close averages),
            // then a down bar and an up bar whose body covers it.
            var bars = Enumerable.Range(0, 18).Select(i => new OHLCEntry(new DateTime(2020, 1, 1).AddDays(i), 10.3, 10.6, 10.2, 10.4, 20000 - 200 * i)).ToList();
            bars.Add(new OHLCEntry(new DateTime(2020, 1, 19), 10.5, 10.6, 9.95, 10.0, 16400));
            bars.Add(new OHLCEntry(new DateTime(2020, 1, 20), 9.9, 10.8, 9.85, 10.7, 16200));

            List<IndicatorNCS> result = new Indicator.NCS.NCS().Calculate(bars);

            Assert.Equal(bars.Count, result.Count);
            NCSIndicatorValue engulfing = result.Last().Signals.Single(s => s.Signal == Indicator.NCS.NCSEnums.CandleSignal.BullishEngulfing);
            Assert.True(engulfing.IsBullish);
            Assert.DoesNotContain(result[18].Signals, s => s.Signal == Indicator.NCS.NCSEnums.CandleSignal.BullishEngulfing);
        }

        [Fact]
        public void BullishEngulfingFollowsThePriceTrendNotTheVolume()
        {
            // Flat closes on rising volume, then a down bar that takes the 3-bar close average under
            // the 12-bar one, and an up bar whose body covers it.
            var bars = Enumerable.Range(0, 18).Select(i => new OHLCEntry(new DateTime(2020, 1, 1).AddDays(i), 10.3, 10.6, 10.2, 10.4, 20000 + 200 * i)).ToList();
            bars.Add(new OHLCEntry(new DateTime(2020, 1, 19), 10.5, 10.6, 9.95, 10.0, 23600));
            bars.Add(new OHLCEntry(new DateTime(2020, 1, 20), 9.9, 10.8, 9.85, 10.7, 23800));

            List<IndicatorNCS> result = new Indicator.NCS.NCS().Calculate(bars);

            Assert.Contains(result.Last().Signals, s => s.Signal == Indicator.NCS.NCSEnums.CandleSignal.BullishEngulfing && s.IsBullish);
        }
    }
}
