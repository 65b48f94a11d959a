using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.TechnicalAnalysis.Data;
using DordeRo.TechnicalAnalysis.Indicators;
using Xunit;

namespace DordeRo.Tests
{
    public class TechnicalAnalysisTests
    {
        private static OHLCEntry Bar(int day, double high, double low, double close)
        {
            return new OHLCEntry(new DateTime(2020, 1, 1).AddDays(day), (high + low) / 2, high, low, close, 1000);
        }

        [Fact]
        public void AverageTrueRangeSeedsWithTheMeanTrueRangeThenSmoothsTheWilderWay()
        {
            var bars = new List<OHLCEntry>
            {
                Bar(0, 10, 8, 9),
                Bar(1, 11, 9, 10),     // TR 2
                Bar(2, 13, 10, 12),    // TR 3
                Bar(3, 12, 11, 11.5),  // TR 1
                Bar(4, 15, 12, 14),    // TR 3.5 (gap above the previous close)
                Bar(5, 14, 13, 13.5),  // TR 1
            };

            List<double> atr = AverageTrueRange.Simple(bars, 3);

            // 0 for the first three bars, then (2+3+1)/3 = 2, (2*2+3.5)/3 = 2.5, (2.5*2+1)/3 = 2.
            Assert.Equal(new[] { 0, 0, 0, 2, 2.5, 2 }, atr.Select(v => Math.Round(v, 10)));
        }

        [Fact]
        public void AverageDirectionalIndexOfAPureTrendClimbsFrom50TowardsHundred()
        {
            // Every bar is one higher than the last with range 2: +DM 1, -DM 0, so DX is 100 on
            // every bar and Wilder's ADX is 100 - 50 * (13/14)^n.
            var up = Enumerable.Range(0, 30).Select(i => Bar(i, 12 + i, 10 + i, 11 + i)).ToList();
            var down = Enumerable.Range(0, 30).Select(i => Bar(i, 42 - i, 40 - i, 41 - i)).ToList();

            List<double> adxUp = AverageDirectionalIndex.Simple(up, 14);
            List<double> adxDown = AverageDirectionalIndex.Simple(down, 14);

            Assert.Equal(30, adxUp.Count);
            for (int n = 0; n < 30; n++)
            {
                double expected = 100 - 50 * Math.Pow(13.0 / 14.0, n);
                Assert.Equal(expected, adxUp[n], 9);
                Assert.Equal(expected, adxDown[n], 9);
            }
        }

        [Fact]
        public void FewerBarsThanTheLengthGiveNeutralValues()
        {
            var bars = new List<OHLCEntry> { Bar(0, 10, 8, 9), Bar(1, 11, 9, 10), Bar(2, 11, 9, 10) };

            Assert.Equal(new double[] { 0, 0, 0 }, AverageTrueRange.Simple(bars, 14));
            // The first bar is always 50; flat bars after it have no directional movement.
            Assert.Equal(new double[] { 50, 50, 50 }, AverageDirectionalIndex.Simple(bars.Take(1).Concat(new[] { Bar(1, 10, 8, 9), Bar(2, 10, 8, 9) }).ToList(), 14));
        }
    }
}
