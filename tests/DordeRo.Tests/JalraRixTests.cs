using System;
using System.Collections.Generic;
using System.Linq;
using JalraRix;
using log4net.Appender;
using log4net.Config;
using Xunit;
using Box = JalraRix.Data.DRANOVANBox;
using Entry = JalraRix.Data.OHLCEntry;

namespace DordeRo.Tests
{
    public class JalraRixTests
    {
        [Fact]
        public void TasBoxesGiveOneOrderedBoxPerBar()
        {
            var bars = Enumerable.Range(0, 80).Select(i => new Entry(new DateTime(2020, 1, 1).AddDays(i), BreakoutTests.Wave(i - 1),
                Math.Max(BreakoutTests.Wave(i - 1), BreakoutTests.Wave(i)) + 1, Math.Min(BreakoutTests.Wave(i - 1), BreakoutTests.Wave(i)) - 1,
                BreakoutTests.Wave(i), 1000 + i)).ToList();

            List<Box> boxes = DRANOVANBoxes.Calculate(new List<Entry>(bars));

            Assert.Equal(bars.Count, boxes.Count);
            Assert.Equal(0, boxes[0].Top);
            List<Box> found = boxes.Skip(1).Where(b => !double.IsNaN(b.Top)).ToList();
            Assert.NotEmpty(found);
            Assert.All(found, b => Assert.True(b.Top >= b.PoC && b.PoC >= b.Bot && b.Bot >= 89 && b.Top <= 111));
            // Each box comes from a nine-bar window and is shown one bar later: the first swing (bar
            // 62) profiles bars 54..62, low 89, high 110.24, so the top is 89 + 4 levels of 2.124.
            double low = bars.Skip(54).Take(9).Min(b => b.Low), high = bars.Skip(54).Take(9).Max(b => b.High);
            Assert.True(double.IsNaN(boxes[62].Top));
            Assert.Equal(low + 4 * (high - low) / 10, boxes[63].Top, 9);
        }

        [Fact]
        public void NativeTasBoxesReportTheRefusedAuthentication()
        {
            // The native library (here its stand-in) refuses authentication with -3; JalraRix.NET logs that
            // status as the indicator id and hands out empty boxes.
            var log = new MemoryAppender();
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(JalraRix.NET.JalraRix).Assembly), log);

            var boxes = JalraRix.NET.JalraRixStatic.GetTASBoxesForDataSet("WTICOUSD",
                new List<JalraRix.NET.Data.OHLCEntry> { new JalraRix.NET.Data.OHLCEntry(new DateTime(2020, 1, 2, 14, 30, 0), 10, 11, 9, 10.5, 100) });

            Assert.Contains(log.GetEvents(), e => Equals(e.MessageObject, -3));
            Assert.Equal(0, boxes.Single().Top);
            Assert.Equal(0, boxes.Single().Bot);
        }
    }
}
