/*
 * Builds a price band (top, mid, bottom) from a volume profile of recent bars and runs several
 * passes over that band to produce per-bar labels, counts and pinch groupings for display.
 * Calculate aligns volume with the bars and derives a momentum line. Each bar past a warm-up gets
 * a signed turn signal, and the band is recomputed only when that signal is strong enough;
 * otherwise the previous band is carried forward. The same loop stores trailing-stop bounds in
 * barData. After the loop, Calculate publishes the band and calls the private passes in a fixed
 * order, because each one reads lists that Calculate or an earlier pass has just written into
 * barData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaVex.BB;
using EvvaVex.BB.Util;
using EvvaVex.Domain;
using EvvaVex.Property;

using EvvaVex.BB.TA;

using EXPinchBreakInterfaces;


namespace EvvaVex.TAS
{
    
    public class DynamicBreakout
    {
        /// <summary>
        /// Result holder for the latest Calculate run. The lists rebuilt by the post-passes have
        /// one entry per entry of outputMidGlobal, and a null key or NONE colour marks a bar with
        /// nothing to show. outputPinchDatasGraphGlobal is different: it holds one inner list per
        /// detected pinch.
        /// </summary>
        public class BarData
        {
            
            /// <summary>
            /// After Calculate, the top, mid, bottom and signal fields reference the class's own
            /// scratch lists rather than copies, so the next Calculate empties them when it clears
            /// those lists.
            /// </summary>
            public List<double> outputTopGlobal = new List<double>(); 
            public List<double> outputMidGlobal = new List<double>();
            public List<double> outputBotGlobal = new List<double>();
            public List<double> outputSignals = new List<double>();
            /// <summary>
            /// Signed count of consecutive mid moves in the same direction, positive for rises and
            /// negative for falls; null where the mid is NaN, unchanged, or seen for the first
            /// time.
            /// </summary>
            public List<int?> outputPocSignalsGlobal = new List<int?>(); 
            /// <summary>
            /// Label and colour per bar from the breakout pass: Breakout or Long, Breakdown or
            /// Short, "Wait n", or a stopped label.
            /// </summary>
            public List<KeyValuePair<string, SignalColor>> outputBreakoutSignalsGlobal = new List<KeyValuePair<string, SignalColor>>(); 
            /// <summary>
            /// Band width as a percentage of the previous bar's width, set only on narrowing bars.
            /// Rebuilt only when DisplayPinchPercentage is set; otherwise it keeps its earlier
            /// contents.
            /// </summary>
            public List<double?> outputPercentageFromPinchGlobal = new List<double?>(); 

            /// <summary>
            /// Trailing level per bar: the lower bound while the inner state is long and the upper
            /// bound while it is short. NaN values stay non-null here.
            /// </summary>
            public List<double?> outputTrailingValueGlobal = new List<double?>(); 
            /// <summary>
            /// Two-bar maximum of the upper EMA band and two-bar minimum of the lower one; the
            /// first entry of each is NaN padding.
            /// </summary>
            public List<double> outputTrailingUpperboundGlobal = new List<double>();
            public List<double> outputTrailingLowerboundGlobal = new List<double>();

            /// <summary>
            /// Marker per bar with the bar's timestamp and a colour for the breakout state; the
            /// trail-stop, percentage and width-ratio lists below follow the same indexing.
            /// </summary>
            public List<KeyValuePair<DateTime?, SignalColor>> outputBreakoutGraphGlobal = new List<KeyValuePair<DateTime?, SignalColor>>();
            public List<KeyValuePair<double?, SignalColor>> outputTrailStopGraphGlobal = new List<KeyValuePair<double?, SignalColor>>();
            public List<KeyValuePair<double?, SignalColor>> outputPercentageSignalGlobal = new List<KeyValuePair<double?, SignalColor>>(); 
            public List<KeyValuePair<double?, SignalColor>> outputTBSignalGlobal = new List<KeyValuePair<double?, SignalColor>>();
            /// <summary>
            /// Each inner list is one pinch run, from the bar where the pre-pinch band level began
            /// through its last narrowing or flat bar.
            /// </summary>
            public List<List<PinchDataItem>> outputPinchDatasGraphGlobal = new List<List<PinchDataItem>>();

        }

        /// <summary>
        /// Threshold compared with the absolute turn signal, which ranges from 0 to 3. With a value
        /// of 2, only signals of ±2 and ±3 recompute the band.
        /// </summary>
        public IntegerProperty SignalStrength = new IntegerProperty(2, 1, 3);
        /// <summary>
        /// Period for the Indicator.RSI call on the open/close midpoint.
        /// </summary>
        public IntegerProperty MomentumLookBack = new IntegerProperty(4, 1, int.MaxValue);
        /// <summary>
        /// Profile window length: bars i-(LookBack+1) through i, clipped at 0. With 7, bar 60 uses
        /// bars 52 to 60, which is nine bars.
        /// </summary>
        public IntegerProperty LookBack = new IntegerProperty(7, 1, int.MaxValue); 
        /// <summary>
        /// Gates findPercentageFromPinch in Calculate.
        /// </summary>
        public bool DisplayPinchPercentage = true; 

        /// <summary>
        /// Contents are replaced on every Calculate; the post-passes read from and write to it.
        /// </summary>
        public BarData barData = new BarData();

        /// <summary>
        /// Scratch lists refilled by Calculate and then handed to barData by reference.
        /// </summary>
        List<double> outputTop = new List<double>();
        List<double> outputMid = new List<double>();
        List<double> outputBot = new List<double>();
        List<double> signal1  = new List<double>();

        /// <summary>
        /// Order matters inside this method. It aligns volume first, then computes the momentum
        /// series, pads the warm-up bars, and runs the per-bar loop that appends exactly one value
        /// per bar to the band and signal lists. Only after that does it publish to barData and
        /// call the post-passes, which index those lists by bar position.
        /// </summary>
        public void Calculate(List<IBar> bars)
        {
            // Because barData references these same lists after an earlier run, clearing them also
            // empties the published top, mid, bottom and signal outputs.
            outputTop.Clear();
            outputMid.Clear();
            outputBot.Clear();
            signal1.Clear();

            List<double> open   = bars.Select(o => o.Open).ToList(); 
            List<double> high   = bars.Select(h => h.High).ToList();
            List<double> low    = bars.Select(l => l.Low).ToList();
            List<double> close  = bars.Select(c => c.Close).ToList();
            List<double> volume = bars.Select(v => v.Volume).ToList();
            List<DateTime> dateTimeList = bars.Select(d => d.Time).ToList();

            // All five series share one timestamp list, so their indices line up bar for bar.
            DateTimeList dList = new DateTimeList(dateTimeList);

            var chOpen   = new TimeSeries(open, dList);
            var chHigh   = new TimeSeries(high, dList);
            var chLow    = new TimeSeries(low, dList);
            var chClose  = new TimeSeries(close, dList);
            var chVolume = new TimeSeries(volume, dList);

            // With fewer than three closes, the method returns right after the clears above. The
            // published band and signal lists stay empty, while every other barData list keeps its
            // previous contents.
            if(chClose.Count < 3)
            {
                return;
            }
            // volSeries is later read as volSeries[barIndex - k]. If the series freshly sized to
            // the close count has more entries than the volume series, the leading slots get 1 and
            // the volume is copied after them; for example, 100 against 98 puts 1 in slots 0 and 1
            // and volume 0 to 97 in slots 2 to 99. Otherwise the volume series is used as it is.
            TimeSeries volSeries;
            bool badData = false;
            try
            {
                volSeries = new TimeSeries(chClose.Count);
                var volList = chVolume;
                if(volSeries.Count != volList.Count)
                {
                    int difference = Math.Abs(volList.Count - volSeries.Count);
                    if(volSeries.Count > volList.Count)
                    {
                        for(int i = 0; i < difference; i++)
                        {
                            volSeries[i] = 1;
                        }
                        int voll = 0;
                        for(int i = difference; i < chClose.Count; i++)
                        {
                            volSeries[i] = volList[voll];
                            voll++;
                        }
                    }
                    else
                    {
                        volSeries = volList;
                    }
                }
                else
                {
                    volSeries = volList;
                }
            }
            catch
            {
                // Any failure while aligning falls back to new TimeSeries(chClose.Count, 1) and
                // sets badData, which keeps the offset k at 0.
                volSeries = new TimeSeries(chClose.Count, 1);
                badData = true;
            }

            DateTime firstDateTime;

            // The first volume timestamp anchors the offset; if reading it throws, the first close
            // timestamp is used instead.
            try
            {
                firstDateTime = volSeries.DateTimes[0];
            }
            catch
            {
                firstDateTime = chClose.DateTimes[0];
            }

            bool foundFirstDateTime = false;
            int k = 0;
            // k becomes the index of the first close whose timestamp equals firstDateTime. If none
            // matches, k ends at chClose.Count, which later makes the warm-up cover every bar so
            // the main loop does nothing.
            if(badData == false)
            {
                while(!foundFirstDateTime && k < chClose.Count)
                {
                    if(chClose.DateTimes[k] == firstDateTime)
                    {
                        foundFirstDateTime = true;
                    }
                    else
                    {
                        k++;
                    }
                }
            }
            

            int tList = chClose.DateTimes.Count;
            int length = tList - k;
            if(length  > volSeries.Count)
            {
                length = volSeries.Count;
                k = k - (length - volSeries.Count);
            }

            int length2 = MomentumLookBack.Value;
            int signalStrength = SignalStrength.Value;

            // av is the open/close midpoint per bar; the turn grading and the stored turn prices
            // below use it.
            var av = (chClose + chOpen)/2;
            var ch1 = Indicator.RSI((chClose + chOpen)/2, length2);
            // Thresholds move with the 50-bar average of ch1. With an average of 50, ch2 = 60 -
            // 50/1.68 ≈ 30.24 and ch3 = 40 + 50/1.68 ≈ 69.76.
            var ch2 = 60 - (100 - Indicator.SMAvg(ch1, 50))/1.68;
            var ch3 = 40 + (Indicator.SMAvg(ch1, 50))/1.68;
            // ch4 is the three-bar weighted average of ch1; its turning points drive the signal
            // grading.
            var ch4 = Indicator.WMAvg(ch1, 3);

            // of1 and of2 keep av and ch1 from the last upward turn, and of3 and of4 from the last
            // downward turn. They start at 0 and persist across bars. of5 is the current bar's
            // signal, of6 its absolute value, and of7 and of8 flag missing and valid volumes in
            // the profile window.
            double of1 = 0;
            double of2 = 0;
            double of3 = 0;
            double of4 = 0;
            double of5;
            of5 = 0;
            double of6 = 0;
            bool of7 = false;
            bool of8 = false;

            // Valid volumes of the current window, and the mean used to replace zero or NaN
            // volumes.
            IList<double> volmaList = new List<double>();
            double avgvol = 1;

            int loop = 0;
            // First bar processed by the formula: 50 bars past the volume offset, capped at the
            // bar count. With k = 0 and 200 bars, bars 0 to 49 are warm-up and 50 to 199 are
            // processed.
            if(50 + k < chClose.Count)
            {
                loop = 50 + k;
            }
            else
            {
                loop = chClose.Count;
            }
            
            // Loop draws the matching warm up for the bars unable to / by-passed by the formula
            for(int x = 0; x < loop; x++)
            {
                // Warm-up bars get a NaN band and a zero signal so every list stays index-aligned
                // with the bars.
                outputTop.Add(Double.NaN); // Nan
                outputMid.Add(Double.NaN); // Nan
                outputBot.Add(Double.NaN); // Nan
                signal1.Add(0);
            }
            
            // This Loop finds the POC (Point of Control) 
            if(loop < 5)
            {
                // The body reads ch4[i - 4], so i must start at 4 or more. This raise only happens
                // with fewer than five bars; then tList is at most 4, the loop body never runs,
                // and each list still holds one entry per bar.
                loop = 5;
            }

            // Each iteration appends exactly one entry to signal1 and to each of outputTop,
            // outputMid and outputBot.
            for(int i = loop; i < tList; i++)
            {
                // Bars with no turn keep a signal of 0.
                of5 = 0;
                // Upward turn: ch4 fell for three steps into bar i-1 and rose at bar i. The two
                // turn patterns exclude each other because they need opposite comparisons of
                // ch4[i-1] and ch4[i].
                if(ch4[i - 1] < ch4[i] &&
                   ch4[i - 1] < ch4[i - 2] &&
                   ch4[i - 2] < ch4[i - 3] &&
                   ch4[i - 3] < ch4[i - 4])
                {
                    // Grade 3 needs the turn low under ch2+15, a midpoint lower than at the last
                    // upward turn, and a ch1 higher than at that turn. Grade 2 needs only a turn
                    // low under ch2. Grade 1 needs a turn low above ch3-15 together with a higher
                    // midpoint and a higher ch1.
                    if(ch4[i - 1] < ch2[i] + 15 &&
                       av[i] < of1 &&
                       of2 < ch1[i])
                    {
                        of5 = 3;
                    }
                    else if(ch4[i - 1] < ch2[i])
                       {
                           of5 = 2;
                       }
                    else if(ch4[i - 1] > ch3[i] - 15 &&
                            av[i] > of1 &&
                            of2 < ch1[i])
                         {
                             of5 = 1;
                         }

                    // The reference values are updated on every upward turn, graded or not.
                    of1 = av[i];
                    of2 = ch1[i];
                }

                // Downward turn, graded -3, -2 or -1 against ch3, ch2 and the values stored at the
                // last downward turn.
                if(ch4[i - 1] > ch4[i] &&
                   ch4[i - 1] > ch4[i - 2] &&
                   ch4[i - 2] > ch4[i - 3] &&
                   ch4[i - 3] > ch4[i - 4])
                {
                    if(ch4[i - 1] > ch3[i] - 15 &&
                       av[i] > of3 &&
                       of4 > ch1[i])
                    {
                        of5 = -3;
                    }
                    else if(ch4[i - 1] > ch3[i])
                         {
                             of5 = -2;
                         }
                    else if(ch4[i - 1] < ch2[i] + 15 &&
                            av[i] < of4 &&
                            of4 > ch1[i])
                         {
                             of5 = -1;
                         }

                    of3 = av[i];
                    of4 = ch1[i];
                }

                // The signal is appended whether or not it is strong enough to rebuild the band.
                signal1.Add(of5);

                // leng is the rolling window for the two-bar max/min bounds; mult scales the range
                // offset.
                int leng = 2;
                int mult = 1;

                // hl true means the trailing state is long, following the lower bound.
                var hl = false;

                var src = chClose;
                // hi is bound to the lows and lo to the highs; the code below uses them under
                // these names.
                var hi = chLow;
                var lo = chHigh;
                var th = 0.0;

                // This trailing-stop block works on whole series and never reads i. The bounds
                // left in barData come from the last pass of the outer loop.
                var ma = Indicator.EMAvg(src, 9);
                var range = Indicator.TrueRange(lo, hi, src);
                var rangema = Indicator.EMAvg(range, 3 * 9);
                // Bands are the 9-bar EMA of close plus and minus the 27-bar EMA of
                // Indicator.TrueRange.
                var up = ma + mult*rangema;
                var dn = ma - mult*rangema;

                var upList = up.ToList();
                var dnList = dn.ToList();
                var t = new List<double?>();
                var th2 = new List<double>();
                var tl2  = new List<double>();

                // leng-1 NaN entries shift the rolling results so index n covers bars n-1 and n.
                for(int b = 0; b < leng - 1; b++)
                {
                    th2.Add(Double.NaN);
                    tl2.Add(Double.NaN);
                }

                // Upper values 5, 7, 6 give th2 = NaN, 7, 7; lower values 3, 2, 4 give tl2 = NaN,
                // 2, 2.
                for(int i1 = 0; i1 < up.Count - leng + 1; i1++)
                {
                    th2.Add(upList.GetRange(i1, leng).Max());
                    tl2.Add(dnList.GetRange(i1, leng).Min());
                }

                var size = lo.Count;

                for(int i1 = 0; i1 < size; i1++)
                {
                    // lo holds highs: a high above the current level switches to the long state.
                    // On bar 0 the level is 0, and the NaN padding of tl2 then makes the first
                    // level NaN.
                    if(lo[i1] > th)
                    {
                        hl = true;
                    }
                    if(hl)
                    {
                        // In the long state the level is the larger of the last two lower-bound
                        // values. The previous value is used only from index 2, because the test
                        // is i1 - 1 > 0.
                        th = tl2[i1];

                        if(i1 - 1 > 0)
                        {
                            if(tl2[i1] >= tl2[i1 - 1])
                            {
                                th = tl2[i1];
                            }
                            else
                            {
                                th = tl2[i1 - 1];
                            }
                        }

                    }
                    // hi holds lows: a low below the level switches to the short state.
                    // Comparisons with a NaN level are false, so a NaN level leaves the state as
                    // it is.
                    if(hi[i1] < th)
                    {
                        hl = false;
                    }

                    if(!hl)
                    {
                        // In the short state the level is the smaller of the last two upper-bound
                        // values.
                        th = th2[i1];

                        if(i1 - 1 > 0)
                        {
                            if(th2[i1] <= th2[i1 - 1])
                            {
                                th = th2[i1];
                            }
                            else
                            {
                                th = th2[i1 - 1];
                            }

                        }

                    }

                    t.Add(th);
                }

                // Published for the breakout passes, which read the stop levels by bar index.
                barData.outputTrailingValueGlobal = t;
                barData.outputTrailingLowerboundGlobal = tl2;
                barData.outputTrailingUpperboundGlobal = th2;

                // Only a signal of at least SignalStrength rebuilds the band; weaker bars repeat
                // the last band in the else branch.
                of6 = Math.Abs(of5);

                if(of6 >= signalStrength)
                {
                    var end = i;
                    // With i = 60 and LookBack 7, start = 52.
                    var start = Math.Max(0, end - (LookBack.Value + 1));
                    // The window's price range is split into 10 rows, numbered 1 to 10.
                    int rows = 10;
                    double high1 = 0;
                    double low1 = double.MaxValue;

                    of7 = false;
                    of8 = false;
                    // The flags and valid volumes are reset for each window.
                    volmaList.Clear();
                    for(int ii = start; ii <= end; ii++)
                    {
                        if(high[ii] > high1)
                        {
                            high1 = high[ii];
                        }
                        if(low[ii] < low1)
                        {
                            low1 = low[ii];
                        }
                        try
                        {
                            // ii - k shifts the bar index onto the aligned volume series. Any
                            // failure reading it is counted as a missing volume, like a NaN.
                            if(double.IsNaN(volSeries[ii - k]))
                            {
                                of7 = true;
                            }
                            else
                            {
                                of8 = true;
                                volmaList.Add(volSeries[ii - k]);
                            }
                        }
                        catch
                        {
                            of7 = true;
                        }
                    }

                    // The mean of valid volumes is used only when the window has both missing and
                    // valid entries. If all are valid or all are missing, avgvol stays 1. The list
                    // is non-empty whenever of8 is set, so the division has a divisor.
                    if(of7 && of8 != false)
                    {
                        avgvol = 0;
                        foreach (var f in volmaList)
                        {
                            avgvol += f;
                        }
                        avgvol = avgvol / volmaList.Count;
                    }
                    else
                    {
                        avgvol = 1;
                    }

                    #region POC Section

                    // xhigh takes the window's lowest low and xlow its highest high. A flat window
                    // would give a zero step, which is replaced by 1 to keep the row math finite.
                    var xhigh = low1;
                    var xlow = high1;
                    var step = (xlow - xhigh)/rows;
                    if(step == 0)
                    {
                        step = 1;
                    }

                    var lvol = 0;
                    var hvol = 0;
                    var vol = 0.0; 

                    var tvol = 0.0;
                    var total = 0.0;

                    var vprof = new double[rows + 1];

                    for(int i1 = start; i1 <= end; i1++)
                    {
                        // hi holds lows, so lvol is the row of the bar's low, and lo holds highs,
                        // so hvol is the row of the bar's high. With low 100, high 110 and step 1,
                        // a bar from 105 to 110 gets lvol 6 and hvol 11.
                        lvol = Convert.ToInt32(
                            Math.Floor((hi[i1 ] - xhigh)/step) + 1);
                        hvol = Convert.ToInt32(
                            Math.Floor((lo[i1 ] - xhigh)/step) + 1);
                        try
                        {
                            // A failed read counts as volume 1; a zero or NaN volume is replaced
                            // by the window average.
                            vol = volSeries[i1 - k];
                        }
                        catch
                        {
                            vol = 1;
                        }
                        if(vol == 0 || double.IsNaN((vol)))
                        {
                            vol = avgvol;
                        }

                        total = total + vol;
                        // The share is taken from the row span before clamping. The 105–110 bar
                        // gets vol/6, then hvol is clamped to 10, so rows 6 through 10 each
                        // receive vol/6.
                        tvol = vol/(hvol - lvol + 1);
                        if(lvol < 1)
                        {
                            lvol = 1;
                        }

                        if(hvol > rows)
                        {
                            hvol = rows;
                        }

                        // vprof has rows+1 slots; index 0 is never filled or read.
                        for(int i2 = lvol; i2 <= hvol; i2 ++)
                        {
                            vprof[i2] += tvol;
                        }
                    }

                    // Guards the normalisation against an all-zero total.
                    if(total == 0)
                    {
                        total = 1;
                    }

                    var rowmax = 0.0;

                    // Each row becomes a fraction of the total volume. Row 1 seeds rowmax, so a
                    // row of all zeros leaves rowmax 0, which is then replaced by 1.
                    for(int i2 = 1; i2 <= rows; i2 ++)
                    {
                        vprof[i2] = vprof[i2]/total;
                        if(i2 == 1 || vprof[i2] > rowmax)
                        {
                            rowmax = vprof[i2];
                        }
                    }

                    if(rowmax == 0)
                    {
                        rowmax = 1;
                    }

                    var barScale = 100.0;

                    for(int i2 = 1; i2 <= rows; i2 ++)
                    {
                        // Rows are scaled to the peak as 0 to 100, plus 0.5, then rounded.
                        // Math.Round defaults to round-half-to-even, so the peak row's 100.5
                        // becomes 100 and a row at 0.415 of the peak becomes 42.
                        vprof[i2] = Math.Round((barScale*vprof[i2])/rowmax + 0.5, 0);
                    }

                    // maxvol equals rows, so the scans below cover rows 1 to 10.
                    var maxvol = 10;
                    var optimalvol = 0.0;
                    var op = 0;
                    var up1 = 0;
                    var high2 = 0.0;
                    var maxhigh = 0.0;

                    var maxvol1 = 0.0;

                    // high2 is the peak row. The strict > keeps the lowest row when rows tie.
                    for(int i2 = 1; i2 <= maxvol; i2 ++)
                    {
                        if(i2 == 1 || vprof[i2] > maxhigh)
                        {
                            maxhigh = vprof[i2];
                            high2 = i2;
                        }
                    }

                    // op walks down from just below the peak until a row is at or under half the
                    // peak, stopping at 0, which is then raised to 1. With peak row 4 scoring 100,
                    // row 3 at 70 and row 2 at 40, op ends at 2.
                    optimalvol = Math.Floor(0.5*maxhigh);
                    op = Convert.ToInt32(high2 - 1);
                    for(; op > 0 && vprof[op] > optimalvol; op--)
                    {

                    }
                    if(op < 1)
                    {
                        op = 1;
                    }

                    // up1 walks up the same way and is capped at 10. With rows 5 at 60 and 6 at
                    // 30, up1 ends at 6. A peak in row 10 starts up1 at 11, skips the walk, and is
                    // clamped back to 10.
                    up1 = Convert.ToInt32(high2 + 1);
                    for(; up1 < maxvol && vprof[up1] > optimalvol; up1 ++)
                    {

                    }
                    if(up1 > maxvol)
                    {
                        up1 = maxvol;
                    }

                    // Band values are the upper edges of the chosen rows. With range 100 to 110,
                    // rows 6, 4 and 2 give top 106, mid 104 and bottom 102.
                    maxvol1 = (xlow - xhigh) / maxvol;

                    outputTop.Add(xhigh + up1 * maxvol1);

                    outputMid.Add(xhigh + high2 * maxvol1);

                    outputBot.Add(xhigh + op * maxvol1);

                    #endregion
                }
                else
                {
                    // if there is no signal the previous signal should repeat
                    outputTop.Add(outputTop[outputTop.Count - 1]);
                    // A NaN band from the warm-up keeps repeating until the first strong signal.
                    outputMid.Add(outputMid[outputMid.Count - 1]);
                    outputBot.Add(outputBot[outputBot.Count - 1]);
                }
            }

            var ts1 = new TimeSeries(outputTop);
            var ts2 = new TimeSeries(outputMid);
            var ts3 = new TimeSeries(outputBot);

            // barData now references the scratch lists directly.
            barData.outputTopGlobal = outputTop;
            barData.outputMidGlobal = outputMid;
            barData.outputBotGlobal = outputBot;
            barData.outputSignals = signal1;

            // The POC pass reads the mid list, the percentage pass reads the band, and the
            // breakout pass also reads the trailing bounds stored in the loop. The pinch pass is
            // given the local band lists and the bar timestamps.
            findPocSignals();

            if(DisplayPinchPercentage)
                findPercentageFromPinch();

            findBreakoutSignalsAlternate(closeValues: close, dateTimeList: dateTimeList);

            findPinchDataItems(topValuesList: outputTop, 
                               bottomValuesList: outputBot, 
                               dateTimeList: dateTimeList);

        }

        /// <summary>
        /// Rebuilds outputPocSignalsGlobal as a signed run count of mid moves. Mids 10, 11, 12, 11,
        /// 11, 10 give null, 1, 2, -1, null, -2; an unchanged mid gives null and keeps the run.
        /// </summary>
        private void findPocSignals()
        {
            // double.MinValue marks that no mid has been seen yet.
            var previousMid = double.MinValue;
            barData.outputPocSignalsGlobal.Clear();
            for(int i = 0; i < barData.outputMidGlobal.Count; i++)
            {
                barData.outputPocSignalsGlobal.Add(null as int?);
            }
            int numBars = 0;
            for(int k = 0; k < barData.outputMidGlobal.Count; k++)
            {
                double currentMid = barData.outputMidGlobal[k];
                if(!Double.IsNaN(currentMid))
                {
                    // Only a non-NaN first element hits this seed branch. After the NaN warm-up,
                    // the seeding happens through the NaN branch below instead.
                    if(previousMid == double.MinValue)
                    {
                        previousMid = currentMid;
                        barData.outputPocSignalsGlobal[k] = null;
                    }
                    else
                    {
                        if(currentMid != previousMid)
                        {
                            if(currentMid > previousMid)
                            {
                                // A rise continues an up run (a positive numBars) or restarts at 1
                                // after a down run or none.
                                if(numBars > 0)
                                {
                                    barData.outputPocSignalsGlobal[k] = numBars+1;
                                }
                                else if(numBars < 0)
                                {
                                    barData.outputPocSignalsGlobal[k] = 1;
                                }
                                else if(numBars == 0)
                                {
                                    barData.outputPocSignalsGlobal[k] = 1;
                                }
                                // numBars takes the value just written, so the next move either
                                // extends or restarts the run.
                                numBars = (int) barData.outputPocSignalsGlobal[k]; 
                            }
                            else if(currentMid < previousMid)
                            {
                                // A fall restarts at -1 after an up run and extends a down run by
                                // one.
                                if(numBars > 0)
                                {
                                    barData.outputPocSignalsGlobal[k] = -1;
                                }
                                else if(numBars < 0)
                                {
                                    barData.outputPocSignalsGlobal[k] = numBars-1;
                                }
                                else
                                {
                                    barData.outputPocSignalsGlobal[k] = -1;
                                }
                                numBars = (int) barData.outputPocSignalsGlobal[k]; 
                            }
                            else
                            {
                                // Reached when the previous mid was NaN: every comparison with NaN
                                // is false, so the first real bar after the warm-up gets null.
                                barData.outputPocSignalsGlobal[k] = null;
                            }
                        }
                        else
                        {
                            barData.outputPocSignalsGlobal[k] = null;
                        }
                    }
                }
                else
                {
                    barData.outputPocSignalsGlobal[k] = null;
                }
                // Assigned even for NaN bars, which makes the next bar take the NaN path above.
                previousMid = currentMid;
            }
        }
        
        /// <summary>
        /// Labels narrowing bars from the band and the single trailing level. It counts consecutive
        /// bars in numBars and labels Breakout or Long above the top, Breakdown or Short below the
        /// bottom, or Wait n inside the band, then marks stops where the close crosses
        /// outputTrailingValueGlobal.
        /// </summary>
        private void findBreakoutSignals(List<double> closeValues, List<DateTime> dateTimeList)
        {
            var topValuesList = barData.outputTopGlobal;
            var midValuesList = barData.outputMidGlobal;
            var bottomValuesList = barData.outputBotGlobal;
            
            int start;

            if(closeValues.Count > midValuesList.Count)
            {
                start = (midValuesList.Count - closeValues.Count) - 1;
                closeValues = closeValues.GetRange(start, closeValues.Count - start);
            }

            var numBars = 0;
            var pinchBars = 0;

            var trailLong = false;
            var trailShort = false;
            var tempString = string.Empty;

            var waitVal = 0;
            var waitString = string.Empty;

            barData.outputBreakoutSignalsGlobal.Clear();
            barData.outputBreakoutGraphGlobal.Clear();
            barData.outputTrailStopGraphGlobal.Clear();
            barData.outputPercentageSignalGlobal.Clear();
            barData.outputTBSignalGlobal.Clear();

            for(int i = 0; i < midValuesList.Count; i++)
            {
                barData.outputBreakoutSignalsGlobal.Add(new KeyValuePair<string, SignalColor>(null, SignalColor.NONE));
                barData.outputBreakoutGraphGlobal.Add(new KeyValuePair<DateTime?, SignalColor>(null, SignalColor.NONE));
                barData.outputTrailStopGraphGlobal.Add(new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE));
                barData.outputPercentageSignalGlobal.Add(new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE));
                barData.outputTBSignalGlobal.Add(new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE));
            }



            for(int i = 0; i < midValuesList.Count; i++)
            {
                // The body runs from index 2, because the test is i - 1 > 0.
                if(i - 1 > 0)
                {
                    // A narrowing bar has a lower top and a higher bottom than the bar before.
                    if(topValuesList[i] < topValuesList[i - 1] &&
                       bottomValuesList[i] > bottomValuesList[i - 1])
                    {
                        pinchBars = pinchBars + 1;
                        numBars = numBars + 1;
                        if(numBars < 10)
                        {
                            tempString = "  " + numBars;
                        }
                        else
                        {
                            tempString = " "+ numBars;
                        }
                        // TempString is unused

                        if(closeValues[i] > topValuesList[i] || 
                           trailLong)
                        {
                            if(numBars == 1)
                            {
                                barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Breakout", SignalColor.GREEN);
                            }
                            else
                            {
                                barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long", SignalColor.GREEN);
                            }
                            trailLong     = true;
                            trailShort    = false;
                            waitVal       = 0;
                        }
                        else if(closeValues[i] < bottomValuesList[i] || 
                                trailShort)
                             {
                                 if(numBars == 1)
                                 {
                                     barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Breakdown", SignalColor.RED);
                                 }
                                 else
                                 {
                                     barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short", SignalColor.RED);
                                 }
                                 trailLong     = false;
                                 trailShort    = true;
                                 waitVal       = 0;
                             }
                        else if(closeValues[i] >= bottomValuesList[i] && closeValues[i] <= topValuesList[i])
                             {
                                 waitVal += 1;
                                 if(waitVal < 10)
                                 {
                                     waitString = "Wait  " + waitVal.ToString();
                                 }
                                 else
                                 {
                                     waitString = "Wait " + waitVal.ToString();
                                 }
                                barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>(waitString, SignalColor.BLUE);
                                 trailLong     = false;
                                 trailShort    = false;
                                 numBars       = 0;
                             }

                        // Width relative to the close, and width relative to the previous bar's
                        // width, written only on narrowing bars.
                        barData.outputPercentageSignalGlobal[i] = new KeyValuePair<double?, SignalColor>((topValuesList[i] - bottomValuesList[i]) / closeValues[i], SignalColor.BLUE);
                        barData.outputTBSignalGlobal[i] = new KeyValuePair<double?, SignalColor>((topValuesList[i] - bottomValuesList[i]) / (topValuesList[i - 1] - bottomValuesList[i - 1]), SignalColor.BLUE);

                    }
                    else
                    {
                        pinchBars = 0;
                    }

                    if(topValuesList[i] < topValuesList[i - 1] && 
                       bottomValuesList[i] > bottomValuesList[i - 1])
                    {
                        if((closeValues[i] > topValuesList[i] || trailLong) &&
                           barData.outputTrailingValueGlobal[i] != null && closeValues[i] > barData.outputTrailingValueGlobal[i])
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.GREEN);  
                            barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingValueGlobal[i], SignalColor.GREEN); 
                            trailLong = true;
                            trailShort = false;
                        }
                        else if((closeValues[i] < bottomValuesList[i] || trailShort) &&
                                barData.outputTrailingValueGlobal[i] != null && closeValues[i] < barData.outputTrailingValueGlobal[i])
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.RED);  
                            barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingValueGlobal[i], SignalColor.RED);
                            trailLong = false;
                            trailShort = true;
                        }
                        else if(closeValues[i] >= bottomValuesList[i] && closeValues[i] <= topValuesList[i])
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.OTHER_0_128_255);
                            trailLong = false;
                            trailShort = false;
                        }
                    }

                    // A close across the trail ends the trade, adds a stopped label and restarts
                    // numBars.
                    if(trailLong &&
                       barData.outputTrailingValueGlobal[i] != null && closeValues[i] < barData.outputTrailingValueGlobal[i])
                    {
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long Stopped", SignalColor.OTHER_0_128_255);
                        trailLong = false;
                        numBars = 0;
                    }
                    else if(trailShort &&
                            barData.outputTrailingValueGlobal[i] != null && closeValues[i] > barData.outputTrailingValueGlobal[i])
                    {
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short Stopped", SignalColor.OTHER_0_128_255);
                        trailShort = false;
                        numBars = 0;
                    }


                    // The long state survives into the next bar only while the close stays above
                    // the trail; otherwise the bar is marked purple and the state is dropped.
                    if(trailLong &&
                       barData.outputTrailingValueGlobal[i] != null && 
                       closeValues[i] > barData.outputTrailingValueGlobal[i])
                    {
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.GREEN);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingValueGlobal[i], SignalColor.GREEN);
                    }
                    else
                    {
                        if(trailLong)
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.PURPLE);
                        }

                        trailLong = false;
                    }

                    if(trailShort)
                    {
                        if(barData.outputTrailingValueGlobal[i] != null && closeValues[i] < barData.outputTrailingValueGlobal[i])
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.RED);
                            barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingValueGlobal[i], SignalColor.RED);
                            // continue skips the reset below, so the short state carries forward
                            // only while the close stays under the trail.
                            continue;
                        }
                    }

                    if(trailShort)
                    {
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.PURPLE);
                    }

                    trailShort = false;

                }
            }
        }

        /// <summary>
        /// Rebuilds the breakout, graph, trail-stop, percentage and width-ratio lists with one
        /// state machine. A narrowing band starts tracking; a close above the top or below the
        /// bottom triggers a long or short; the trigger persists after tracking ends until the
        /// close crosses the matching trailing bound.
        /// </summary>
        private void findBreakoutSignalsAlternate(List<double> closeValues, List<DateTime> dateTimeList)
        {
            // The two trigger flags are never both true; each branch that sets one clears the
            // other.
            bool hasTriggeredBreakout = false;
            bool hasTriggeredBreakdown = false;
            bool trackBreakout = false;

            int waitCount = 0;

            double prevTop = double.NaN;
            double prevBottom = double.NaN;
            double currTop = double.NaN;
            double currBottom = double.NaN;

            var topValuesList = barData.outputTopGlobal;
            var midValuesList = barData.outputMidGlobal;
            var bottomValuesList = barData.outputBotGlobal;
            
            List<double> tmpCloseValues = null;

            if(closeValues.Count > midValuesList.Count)
            {
                int start = midValuesList.Count - closeValues.Count - 1;
                tmpCloseValues = closeValues.GetRange(start, closeValues.Count - start);
            }
            else
            {
                // From Calculate, the close list and the band lists both have one entry per bar,
                // so indices match directly.
                tmpCloseValues = closeValues;
            }

            // Placeholders let the loop assign by index and leave untouched bars empty.
            barData.outputBreakoutSignalsGlobal.Clear();
            barData.outputBreakoutGraphGlobal.Clear();
            barData.outputTrailStopGraphGlobal.Clear();
            barData.outputPercentageSignalGlobal.Clear();
            barData.outputTBSignalGlobal.Clear();

            for(int i = 0; i < midValuesList.Count; i++)
            {
                barData.outputBreakoutSignalsGlobal.Add(new KeyValuePair<string, SignalColor>(null, SignalColor.NONE));
                barData.outputBreakoutGraphGlobal.Add(new KeyValuePair<DateTime?, SignalColor>(null, SignalColor.NONE));
                barData.outputTrailStopGraphGlobal.Add(new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE));
                barData.outputPercentageSignalGlobal.Add(new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE));
                barData.outputTBSignalGlobal.Add(new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE));
            }

            for(int i = 0; i < midValuesList.Count; i++)
            {
                // Bar 0 has no previous band to compare with.
                if(i == 0)
                    continue;

                currTop = topValuesList[i];
                currBottom = bottomValuesList[i];
                prevTop = topValuesList[i - 1];
                prevBottom = bottomValuesList[i - 1];

                // A narrowing bar starts fresh tracking and clears the triggers. A flat band keeps
                // tracking and resets the count only when nothing is triggered. Any other change
                // stops tracking and resets the count but keeps an active trigger, which the
                // non-tracking branch then continues.
                if(currTop < prevTop && currBottom > prevBottom)
                {
                    trackBreakout = true;
                    waitCount = 0;
                    hasTriggeredBreakdown = false;
                    hasTriggeredBreakout = false;
                }
                else if(currTop == prevTop && currBottom == prevBottom)
                {
                    if(!hasTriggeredBreakout && !hasTriggeredBreakdown)
                    {
                        waitCount = 0;
                    }
                }
                else
                {
                    trackBreakout = false;
                    waitCount = 0;
                }
                
                if(trackBreakout)
                {
                    // Once triggered, the bar stays labelled Long while tracking even if the close
                    // falls back inside the band. The first counted bar reads Breakout, and the
                    // trail stop shows the lower bound.
                    if(tmpCloseValues[i] > currTop || hasTriggeredBreakout)
                    {
                        waitCount++;
                        if(waitCount == 1)
                        {
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Breakout", SignalColor.GREEN);
                        }
                        else
                        {
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long", SignalColor.GREEN);
                        }
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.GREEN);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingLowerboundGlobal[i], SignalColor.RED);

                        hasTriggeredBreakout = true;
                        hasTriggeredBreakdown = false;
                    }
                    else if(tmpCloseValues[i] < currBottom || hasTriggeredBreakdown)
                    {
                        waitCount++;
                        if(waitCount == 1)
                        {
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Breakdown", SignalColor.RED);
                        }
                        else
                        {
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short", SignalColor.RED);
                        }
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.RED);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingUpperboundGlobal[i], SignalColor.GREEN);

                        hasTriggeredBreakout = false;
                        hasTriggeredBreakdown = true;
                    }
                    else if(tmpCloseValues[i] <= currTop && tmpCloseValues[i] >= currBottom)
                    {
                        if(waitCount > 0)
                        {
                            waitCount++;
                        }
                        else
                        {
                            hasTriggeredBreakout = false;
                            hasTriggeredBreakdown = false;
                        }
                        
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Wait " + waitCount.ToString(), SignalColor.BLUE);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.BLUE);
                    }

                    double currPercent = 0;
                    double currTB = 0;

                    try
                    {
                        // A flat band copies the previous bar's values.
                        if(topValuesList[i] == topValuesList[i - 1] && bottomValuesList[i] == bottomValuesList[i - 1])
                        {
                            barData.outputPercentageSignalGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputPercentageSignalGlobal[i - 1].Key, SignalColor.BLUE);
                            barData.outputTBSignalGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTBSignalGlobal[i - 1].Key, SignalColor.BLUE);
                        }
                        else
                        {
                            // Width over the band midpoint, times 100. Top 106 and bottom 102 give
                            // 4/104·100 ≈ 3.85; with a previous band of 101 to 107, the width
                            // ratio is 4/6·100 ≈ 66.7.
                            currPercent = 100 * ((topValuesList[i] - bottomValuesList[i]) / (0.5 * (topValuesList[i] + bottomValuesList[i])));
                            currTB = (topValuesList[i] - bottomValuesList[i]) / (topValuesList[i - 1] - bottomValuesList[i - 1]) * 100;

                            barData.outputPercentageSignalGlobal[i] = new KeyValuePair<double?, SignalColor>(currPercent, SignalColor.BLUE);
                            barData.outputTBSignalGlobal[i] = new KeyValuePair<double?, SignalColor>(currTB, SignalColor.BLUE);
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
                else
                {
                    // Outside tracking, an active trigger keeps labelling each bar and keeps
                    // counting.
                    if(hasTriggeredBreakout)
                    {
                        waitCount++;
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long", SignalColor.GREEN);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.GREEN);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingLowerboundGlobal[i], SignalColor.RED);

                        hasTriggeredBreakout = true;
                        hasTriggeredBreakdown=false;
                    }
                    else if(hasTriggeredBreakdown)
                    {
                        waitCount++;
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short", SignalColor.RED);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.RED);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTrailingUpperboundGlobal[i], SignalColor.GREEN);

                        hasTriggeredBreakout=false;
                        hasTriggeredBreakdown=true;
                    }

                    // Percentages are carried from the previous bar only from index 2, and only if
                    // that bar had one.
                    if((hasTriggeredBreakout || hasTriggeredBreakdown) && i - 1 > 0 && barData.outputPercentageSignalGlobal[i-1].Key!=null)
                    {
                        barData.outputPercentageSignalGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputPercentageSignalGlobal[i - 1].Key, SignalColor.BLUE);
                        barData.outputTBSignalGlobal[i] = new KeyValuePair<double?, SignalColor>(barData.outputTBSignalGlobal[i - 1].Key, SignalColor.BLUE);
                    }
                }
                
                // This stop check runs after the labels. A stop is labelled only when waitCount is
                // over 1, so a close at or below the lower bound on the trigger bar itself just
                // clears the trigger and leaves the Breakout label.
                if(hasTriggeredBreakout  && tmpCloseValues[i] <= barData.outputTrailingLowerboundGlobal[i])
                {
                    if(waitCount>1)
                    {
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.PURPLE);
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long Stopped", SignalColor.OTHER_0_128_255);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE);            
                    }
                    waitCount=0;
                    hasTriggeredBreakout=false;
                    hasTriggeredBreakdown=false;
                }
                else if(hasTriggeredBreakdown && tmpCloseValues[i] >= barData.outputTrailingUpperboundGlobal[i])
                {
                    if(waitCount>1)
                    {
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.PURPLE);
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short Stopped", SignalColor.OTHER_0_128_255);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<double?, SignalColor>(null, SignalColor.NONE);
                    }
                    waitCount=0;
                    hasTriggeredBreakdown=false;
                    hasTriggeredBreakout=false;
                }
            }

        }

        /// <summary>
        /// Rebuilds outputPercentageFromPinchGlobal with nulls, then fills only narrowing bars.
        /// </summary>
        private void findPercentageFromPinch()
        {
            var topValuesList = barData.outputTopGlobal;
            var midValuesList = barData.outputMidGlobal;
            var bottomValuesList = barData.outputBotGlobal;

            barData.outputPercentageFromPinchGlobal.Clear();
            for(int i = 0; i < midValuesList.Count; i++)
            {
                barData.outputPercentageFromPinchGlobal.Add(null as double?);
            }

            for(int i = 0; i < midValuesList.Count; i++)
            {
                // Checks start at index 2, so bar 1 stays null.
                if(i - 1 > 0)
                {
                    if(topValuesList[i] < topValuesList[i - 1] && bottomValuesList[i] > bottomValuesList[i - 1])
                    {
                        // A band going from 102–106 to 103–105 gives 2/4·100 = 50.
                        var percentageFromPinch = (topValuesList[i] - bottomValuesList[i]) / (topValuesList[i - 1] - bottomValuesList[i - 1]) * 100;
                        barData.outputPercentageFromPinchGlobal[i] = percentageFromPinch;
                    }                                            
                }
            }
        }

        /// <summary>
        /// Groups runs of narrowing bars into lists of PinchDataItem. Tops 110, 110, 108, 107, 109
        /// with bottoms 100, 100, 102, 103, 101 give one run covering bars 0 to 3, emitted at bar 4
        /// when the band widens.
        /// </summary>
        private void findPinchDataItems(List<double> topValuesList, List<double> bottomValuesList, List<DateTime> dateTimeList)
        {
            var sampleTopList = topValuesList;
            var sampleBottomList = bottomValuesList;
            var sampleDateTimeList = dateTimeList;

            barData.outputPinchDatasGraphGlobal.Clear();

            // prePinch is the last bar where both edges changed outside a pinch, and pinchStart is
            // the one before it, which marks where the level before the narrowing began.
            int pinchStart = -1;
            int prePinch = -1;
            int pinchEnd = -1;
            bool inPinch = false;

            double top;
            double bottom;
            double prevTop = double.NaN;
            double prevBottom = double.NaN;

            for(int i = 0; i < sampleTopList.Count; i++)
            {
                top = sampleTopList[i];
                bottom = sampleBottomList[i];
                // A narrowing bar changes both edges, so this branch runs on each pinch's first
                // bar. Bar 0 always sets prePinch because any value compares unequal to NaN, so
                // pinchStart is at least 0 whenever a run is emitted.
                if(top != prevTop && bottom != prevBottom && !inPinch)
                {
                    pinchStart = prePinch;
                    prePinch = i;

                }
                // A narrowing bar enters or extends the pinch.
                if(top < prevTop && bottom > prevBottom)
                {
                    inPinch = true;
                    pinchEnd = i;
                }
                else if(top == prevTop && bottom == prevBottom && inPinch != false)
                {
                    // A flat band extends the pinch; if the data ends here, the open run is
                    // emitted.
                    pinchEnd = i;
                    if(i + 1 >= sampleTopList.Count)
                    {
                        List<PinchDataItem> pinchDataItems = new List<PinchDataItem>();
                        for(int j = pinchStart; j <= pinchEnd; j++)
                        {
                            pinchDataItems.Add(new PinchDataItem(sampleTopList[j], sampleBottomList[j], sampleDateTimeList[j], j));
                        }
                        barData.outputPinchDatasGraphGlobal.Add(pinchDataItems);
                    }
                }
                else if(inPinch)
                {
                    // Any other change while in a pinch closes the run, from pinchStart through
                    // pinchEnd inclusive.
                    List<PinchDataItem> pinchDataItems = new List<PinchDataItem>();
                    for(int j = pinchStart; j <= pinchEnd; j++)
                    {
                        pinchDataItems.Add(new PinchDataItem(sampleTopList[j], sampleBottomList[j], sampleDateTimeList[j], j));
                    }
                    barData.outputPinchDatasGraphGlobal.Add(pinchDataItems);

                    inPinch = false;
                }
                // The previous values start as NaN, so every equality test on bar 0 is false.
                prevTop = top;
                prevBottom = bottom;
            }
        }
    }
}
