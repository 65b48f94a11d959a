using System;
using System.Collections.Generic;
using System.Linq;
using EvvaVex.BB;
using EvvaVex.BB.Util;
using Xunit;
using TA = EvvaVex.BB.TA.Indicator;

namespace DordeRo.Tests
{
    public class EvvaVexTests
    {
        private static readonly double NaN = double.NaN;

        private static DateTimeList Days(int count)
        {
            return new DateTimeList(Enumerable.Range(0, count).Select(i => new DateTime(2020, 1, 1).AddDays(i)));
        }

        private static TimeSeries Series(params double[] values)
        {
            return new TimeSeries(values, Days(values.Length));
        }

        private static void Same(double[] expected, TimeSeries actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], 9);
        }

        [Fact]
        public void AveragesSkipHolesAndPutThemBack()
        {
            // The hole at index 2 is left out: SMA3 of 1,2,3,4,5 is 2,3,4 on the bars that have values.
            Same(new[] { NaN, NaN, NaN, 2, 3, 4 }, TA.SMAvg(Series(1, 2, NaN, 3, 4, 5), 3));
            // EMA3 seeds with the mean 2, then 2 + 0.5 * (7 - 2) = 4.5 and 4.5 + 0.5 * (1 - 4.5) = 2.75.
            Same(new[] { NaN, NaN, 2, 4.5, NaN, 2.75 }, TA.EMAvg(Series(1, 2, 3, 7, NaN, 1), 3));
            Same(new[] { NaN, NaN, 2, 4.5, NaN, 2.75 }, TA.MovingAverage(Series(1, 2, 3, 7, NaN, 1), TA.MAType.Exponential, 3));
        }

        [Fact]
        public void RsiAndTrueRangeMatchHandWorkedValues()
        {
            // Changes 1, 2, -1, 2; Wilder smoothing over 2: gains 1.5, 0.75, 1.375, losses 0, 0.5, 0.25.
            Same(new[] { NaN, NaN, 100, 60, 1.375 / 1.625 * 100 }, TA.RSI(Series(10, 11, 13, 12, 14), 2));
            // The gap bar reaches back to the previous close: max(15, 11.5) - min(12, 11.5) = 3.5.
            Same(new[] { 2, 2, 3, 1, 3.5 }, TA.TrueRange(Series(10, 11, 13, 12, 15), Series(8, 9, 10, 11, 12), Series(9, 10, 12, 11.5, 14)));
        }

        [Fact]
        public void HolesComeOutTogetherAndGoBackToTheirPlaces()
        {
            DateTimeList days = Days(5);
            IList<int> holes;
            TimeSeries[] both = Alignment.RemoveHoles(new[] { new TimeSeries(new[] { 1, NaN, 3, 4, 5 }, days), new TimeSeries(new[] { 10, 20, 30, NaN, 50 }, days) }, out holes);

            Assert.Equal(new[] { 1, 3 }, holes);
            Assert.Equal(new double[] { 1, 3, 5 }, both[0]);
            Assert.Equal(new double[] { 10, 30, 50 }, both[1]);
            Assert.Equal(new[] { days[0], days[2], days[4] }, both[1].DateTimes);

            TimeSeries back = Alignment.AddHoles(both[1], holes);
            Same(new[] { 10, NaN, 30, NaN, 50 }, back);
            Assert.Equal(days, back.DateTimes);
            // Radar1FG sums on the unholed bars and must hand back the full length.
            TimeSeries close = new TimeSeries(Enumerable.Range(0, 30).Select(i => i == 5 ? NaN : 10.0 + i % 3).ToList(), Days(30));
            Assert.Equal(30, TA.Radar1FG(1 + close, -1 + close, close, 1).Radar.Count);
        }

        [Fact]
        public void ReadingOutsideTheSeriesThrows()
        {
            // The breakout engines and the TAS boxes catch this to mean "no volume at this bar".
            TimeSeries series = Series(1, 2, 3);
            Assert.Throws<ArgumentOutOfRangeException>(() => series[3]);
            Assert.Throws<ArgumentOutOfRangeException>(() => series[-1]);
            Assert.Throws<ArgumentOutOfRangeException>(() => new TimeSeries(3).DateTimes[0]);
        }

        [Fact]
        public void TrenderTurnsDownWhenTheCloseFallsUnderARisingBand()
        {
            // A steady climb, then a bar that spikes to 140 but closes at its low 120: the up band
            // rises to about 120.9, above the previous close 120.5, and the close ends under it.
            double[] high = Enumerable.Range(0, 20).Select(i => 102.0 + i).Concat(new[] { 140.0 }).ToArray();
            double[] low = Enumerable.Range(0, 20).Select(i => 100.0 + i).Concat(new[] { 120.0 }).ToArray();
            double[] close = Enumerable.Range(0, 20).Select(i => 101.5 + i).Concat(new[] { 120.0 }).ToArray();

            var trender = TA.Trender(Series(high), Series(low), Series(close), 0, true);

            Assert.False(double.IsNaN(trender.TrenderUp[19]));
            Assert.True(double.IsNaN(trender.TrenderUp[20]));
            Assert.False(double.IsNaN(trender.TrenderDown[20]));
        }
    }
}
