using System;
using System.Collections.Generic;
using System.Linq;
using EvvaVex.TAS;
using EXPinchBreakInterfaces;
using Xunit;

namespace DordeRo.Tests
{
    public class BreakoutTests
    {
        private class Bar : IBar
        {
            public double Open { get; set; }
            public double High { get; set; }
            public double Low { get; set; }
            public double Close { get; set; }
            public double Volume { get; set; }
            public DateTime Time { get; set; }
        }

        /// <summary>
        /// A sine wave of period 16 around 100 (amplitude 10), each bar opening at the previous
        /// close with one point of shadow each side.
        /// </summary>
        internal static double Wave(int i)
        {
            return 100 + 10 * Math.Sin(i * Math.PI / 8);
        }

        [Fact]
        public void SimpleBreakoutBuildsVolumeBoxesAndLabelsBreaks()
        {
            List<IBar> bars = Enumerable.Range(0, 66).Select(i => (IBar)new Bar
            {
                Open = Wave(i - 1), Close = Wave(i), High = Math.Max(Wave(i - 1), Wave(i)) + 1,
                Low = Math.Min(Wave(i - 1), Wave(i)) - 1, Volume = 1000 + i, Time = new DateTime(2020, 1, 1).AddDays(i)
            }).ToList();

            var engine = new SimpleBreakout();
            engine.Calculate(bars);
            SimpleBreakout.BarData data = engine.barData;

            Assert.Equal(66, data.outputTopGlobal.Count);
            Assert.Equal(66, data.outputBreakoutSignalsGlobal.Count);
            Assert.Equal(66, data.outputSignals.Count);
            Assert.True(double.IsNaN(data.outputMidGlobal[53]));
            // The first swing (bar 54) profiles bars 46..54 on ten levels: top at the window high 111,
            // levels of (111 - 89.8) / 10, the point of control and bottom on that grid.
            double low = bars.Skip(46).Take(9).Min(b => b.Low), high = bars.Skip(46).Take(9).Max(b => b.High);
            Assert.Equal(high, data.outputTopGlobal[54], 9);
            for (int i = 54; i < 66; i++)
            {
                Assert.True(data.outputTopGlobal[i] >= data.outputMidGlobal[i] && data.outputMidGlobal[i] >= data.outputBotGlobal[i]);
            }
            double level = (data.outputMidGlobal[54] - low) / ((high - low) / 10);
            Assert.Equal(Math.Round(level), level, 9);
            // Inside the box and flat it waits; a close under the bottom turns short, over the top long.
            Assert.Equal("Wait 0", data.outputBreakoutSignalsGlobal[54].Key);
            Assert.True(bars[55].Close < data.outputBotGlobal[55]);
            Assert.Equal("Short", data.outputBreakoutSignalsGlobal[55].Key);
            Assert.True(bars[64].Close > data.outputTopGlobal[64]);
            Assert.Equal("Long", data.outputBreakoutSignalsGlobal[64].Key);
        }

        [Fact]
        public void BothEnginesCutALongLookBackAtTheFirstBar()
        {
            List<IBar> bars = Enumerable.Range(0, 66).Select(i => (IBar)new Bar
            {
                Open = Wave(i - 1), Close = Wave(i), High = Math.Max(Wave(i - 1), Wave(i)) + 1,
                Low = Math.Min(Wave(i - 1), Wave(i)) - 1, Volume = 1000 + i, Time = new DateTime(2020, 1, 1).AddDays(i)
            }).ToList();
            var simpleEngine = new SimpleBreakout();
            simpleEngine.LookBack.Value = 60;
            var dynamicEngine = new DynamicBreakout();
            dynamicEngine.LookBack.Value = 60;

            simpleEngine.Calculate(bars);
            dynamicEngine.Calculate(bars);

            // The first swing (bar 54) profiles bars 0..54 instead of reaching below bar 0.
            Assert.Equal(bars.Take(55).Max(b => b.High), simpleEngine.barData.outputTopGlobal[54], 9);
            Assert.Equal(66, dynamicEngine.barData.outputTopGlobal.Count);
            Assert.False(double.IsNaN(dynamicEngine.barData.outputTopGlobal[54]));
            Assert.Equal(66, dynamicEngine.barData.outputSignals.Count);
        }
    }
}
