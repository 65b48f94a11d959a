/*
 * Turns a list of OHLC bars into one volume-profile box per bar, returned with a leading zero box.
 * Calculate builds price and volume series, lines volume up with the close timestamps, and
 * computes a 7-period RSI of the open-close midpoint with thresholds from its 50-bar average and a
 * 3-bar weighted smoothing. When the smoothed RSI turns at a trough or peak in or near its zones,
 * the last nine bars are binned into a ten-level volume histogram whose peak and surrounding band
 * give PoC, Bot and Top. Between such turns the previous box is repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaVex.BB;
using EvvaVex.BB.TA;
using EvvaVex.BB.Util;
using JalraRix.Data;

namespace JalraRix
{
    public class DRANOVANBoxes
    {
        /// <summary>
        /// Result holds Bars + 1 boxes: a (0,0,0) box, warm-up NaN boxes, then one box per
        /// remaining bar. With 100 input entries, Bars is 99 after the trim and 100 boxes come
        /// back, with box k+1 describing bar k. Returns null when fewer than 7 bars remain.
        /// </summary>
        public static List<DRANOVANBox> Calculate(List<OHLCEntry> data)
        {
            List<DRANOVANBox> boxes = new List<DRANOVANBox>();

            // Kept parallel to boxes so the else branch can read their last entries and carry the
            // previous box forward.
            IList<double> top = new List<double>();
            IList<double> poC = new List<double>();
            IList<double> bot = new List<double>();
            IList<double> ret = new List<double>();

            // Skip last entry
            data.RemoveAt(data.Count - 1);

            // All five series share this timestamp list, built after RemoveAt has shortened the
            // caller's own list; an empty list makes RemoveAt throw.
            DateTimeList times = new DateTimeList(data.Select(x => x.Date).ToList());
            TimeSeries op = new TimeSeries(data.Select(x => x.Open).ToList(), times);
            TimeSeries hi = new TimeSeries(data.Select(x => x.High).ToList(), times);
            TimeSeries lo = new TimeSeries(data.Select(x => x.Low).ToList(), times);
            TimeSeries cl = new TimeSeries(data.Select(x => x.Close).ToList(), times);
            TimeSeries vol = new TimeSeries(data.Select(x => x.Volume).ToList(), times);


            // Ignore start, not enough data
            if (cl.Count < 7)
                return null;

            // Prepare volume

            TimeSeries volume;
            DateTime firstTimeAtrClose;
            bool badVolume = false;
            // Pads volume at the front when the new series is longer than vol, so the last volume
            // lines up with the last close: with a 3-bar gap, slots 0 to 2 get 1 and vol[0] lands
            // in slot 3. Any exception switches to the fallback series and sets badVolume.
            try
            {
                var vol2 = new TimeSeries(cl.Count);
                var vol3 = vol;


                if(vol2.Count != vol3.Count)
                {
                    int diff = Math.Abs(vol3.Count - vol2.Count);
                    if (vol2.Count > vol3.Count)
                    {
                        for (int i = 0; i < diff; i++)
                        {
                            vol2[i] = 1;
                        }
                        int jj = 0;
                        for (int i = diff; i < cl.Count; i++)
                        {
                            vol2[i] = vol3[jj];
                            jj++;
                        }
                        volume = vol2;
                    }
                    else
                    {
                        volume = vol3;
                    }
                }
                else
                {
                    volume = vol3;
                }
                
            }
            catch
            {
                volume = new TimeSeries(cl.Count, 1);
                badVolume = true;
            }

            // Find first time in volume
            try
            {
                firstTimeAtrClose = volume.DateTimes[0];
            }
            catch
            {
                firstTimeAtrClose = cl.DateTimes[0];
            }

            // i2 becomes the index of the first volume timestamp in the close series, the offset
            // later used as volume[c - i2]. It stays 0 with badVolume and reaches cl.Count when
            // the time is not found.
            bool found = false;
            int i2 = 0;
            if (!badVolume)
            {
                while (!found && i2 < cl.Count)
                {
                    if (cl.DateTimes[i2] == firstTimeAtrClose)
                    {
                        found = true;
                    }
                    else
                    {
                        i2++;
                    }
                }
            }

            int Bars = cl.DateTimes.Count;
            int currentBar;
            currentBar = Bars - i2;

            if (currentBar > volume.Count)
            {
                currentBar = volume.Count;
                i2 -= (currentBar - volume.Count);
            }

            int Rsi_Length = 7;
            int Sloop_Length = 2;
            // Both the RSI input and the divergence price tests use the open-close midpoint, not
            // the close.
            var TypeRsi = (cl + op) / 2;



            var RSI = Indicator.RSI(TypeRsi, Rsi_Length);
            var RSI_avg = Indicator.SMAvg(RSI, 50);
            // With a 50-bar RSI average of 50, the buy line is about 30.24 and the sell line about
            // 69.76; a higher average lifts both.
            var RSI_buy = 60 - (100 - RSI_avg) / 1.68;
            var RSI_sell = 40 + RSI_avg / 1.68;
            var RSI_ma = Indicator.WMAvg(RSI, 3);

            // Price, low and RSI at the latest trough and peak persist across bars and feed the
            // divergence tests at the next turn.
            double lastLowprice = 0;
            double lastLow = 0;
            double lastLowRSI = 0;

            double lastHiPrice = 0;
            double lastHi = 0;
            double lastHiRSI = 0;

            double mode = 0;

            bool hasNull = false;
            bool notOnlyNulls = false;
            IList<double> savedVolume = new List<double>();
            double avgVolume = 1;
            int starter = 0;
            // Warm-up lasts 50 bars past the volume start, capped at the bar count; when capped,
            // the main loop never runs and every box stays NaN.
            if (50 + i2 < cl.Count)
            {
                starter = 50 + i2;
            }
            else
            {
                starter = cl.Count;
            }
            for (int y = 0; y < starter; y++)
            {
                double t = double.NaN;
                double c = double.NaN;
                double b = double.NaN;

                top.Add(t);
                poC.Add(c);
                bot.Add(b);

                boxes.Add(new DRANOVANBox(t, c, b));
                ret.Add(0);
            }

            // Keeps x - 4 non-negative for the RSI_ma lookback below.
            if (starter < 5)
            {
                starter = 5;
            }

            for (int x = starter; x < Bars; x++)
            {
                mode = 0;

                // Trough: the smoothed RSI fell for three steps into bar x-1 and rose at x. Mode 3
                // is a lower midpoint with higher RSI near the buy zone, 2 a plain trough under
                // the buy line, and 1 a higher midpoint with higher RSI near the sell line.
                if (RSI_ma[x - 1] < RSI_ma[x] && RSI_ma[x - 1] < RSI_ma[x - 2] && RSI_ma[x - 2] < RSI_ma[x - 3] && RSI_ma[x - 3] < RSI_ma[x - 4])
                {
                    if (RSI_ma[x - 1] < RSI_buy[x] + 15 && TypeRsi[x] < lastLowprice && lastLowRSI < RSI[x])
                    {
                        mode = 3;
                    }
                    else if (RSI_ma[x - 1] < RSI_buy[x])
                    {
                        mode = 2;
                    }
                    else if (RSI_ma[x - 1] > RSI_sell[x] - 15 && TypeRsi[x] > lastLowprice && lastLowRSI < RSI[x])
                    {
                        mode = 1;
                    }
                    lastLowprice = TypeRsi[x];
                    lastLow = lo[x];
                    lastLowRSI = RSI[x];
                }
                // The mirror test for a peak gives -3, -2 or -1. The two tests exclude each other,
                // since one needs RSI_ma[x-1] below RSI_ma[x] and the other above.
                if (RSI_ma[x - 1] > RSI_ma[x] && RSI_ma[x - 1] > RSI_ma[x - 2] && RSI_ma[x - 2] > RSI_ma[x - 3] && RSI_ma[x - 3] > RSI_ma[x - 4])
                {

                    if (RSI_ma[x - 1] > RSI_sell[x] - 15 && TypeRsi[x] > lastHiPrice && lastHiRSI > RSI[x])
                    {
                        mode = -3;
                    }
                    else if (RSI_ma[x - 1] > RSI_sell[x])
                    {
                        mode = -2;
                    }
                    else if (RSI_ma[x - 1] < RSI_buy[x] + 15 && TypeRsi[x] < lastHiRSI && lastHiRSI > RSI[x])
                    {
                        mode = -1;
                    }
                    lastHiPrice = TypeRsi[x];
                    lastHi = hi[x];
                    lastHiRSI = RSI[x];

                }

                var check = Math.Abs(mode);
                // Only modes of ±2 and ±3 draw a new box; a ±1 turn still updates the remembered
                // pivot but repeats the previous box.
                if (check >= Sloop_Length)
                {
                    var current = x;
                    // The profile window is the nine bars from x-8 through x.
                    var start = current - 8;
                    var levels = 10;
                    double maxima = 0;
                    double minima = double.MaxValue;

                    // Rebuilt per window: a NaN or an index outside volume (caught) counts as
                    // missing.
                    hasNull = false;
                    notOnlyNulls = false;
                    savedVolume.Clear();

                    for (int c = start; c <= current; c++)
                    {
                        if (hi[c] > maxima)
                        {
                            maxima = hi[c];
                        }
                        if (lo[c] < minima)
                        {
                            minima = lo[c];
                        }
                        try
                        {
                            if (double.IsNaN(volume[(c - i2)]))
                            {
                                hasNull = true;
                            }
                            else
                            {
                                notOnlyNulls = true;
                                savedVolume.Add(volume[(c - i2)]);
                            }
                        }
                        catch
                        {
                            hasNull = true;
                        }
                    }

                    // A window mixing missing and valid volume adds its valid volumes onto the
                    // current avgVolume and divides by their count; any other window resets it to
                    // 1. This value fills zero or NaN bars below.
                    if (hasNull && notOnlyNulls)
                    {
                        foreach (var volumeEntry in savedVolume)
                        {
                            avgVolume += volumeEntry;
                        }
                        avgVolume = avgVolume / savedVolume.Count;
                    }
                    else
                    {
                        avgVolume = 1;
                    }


                    var price_low = minima;
                    var price_high = maxima;
                    var levelSize = (price_high - price_low) / levels;

                    // A flat window would divide by zero in the level math; with 1, every bar
                    // falls in level 1.
                    if (levelSize == 0)
                    {
                        levelSize = 1;
                    }
                    var sum = 0.0;
                    var level1 = 0;
                    var level2 = 0;
                    double thisVolume = 0;
                    double volPerBar = 0;

                    double[] histogram = new double[levels + 1];

                    for (int c = start; c <= current; c++)
                    {
                        // Levels are 1-based, and a bar spans from the level of its low to the
                        // level of its high. A high equal to price_high maps to level 11. So a bar
                        // covering the whole range gets volPerBar = volume/11, computed before
                        // clamping, added to each of levels 1 to 10.
                        level1 = Convert.ToInt32(Math.Floor((lo[c] - price_low) / levelSize) + 1);
                        level2 = Convert.ToInt32(Math.Floor((hi[c] - price_low) / levelSize) + 1);
                        try
                        {
                            thisVolume = volume[(c - i2)];
                        }
                        catch
                        {
                            thisVolume = 1;
                        }
                        if (thisVolume == 0 || double.IsNaN(thisVolume))
                        {
                            thisVolume = avgVolume;
                        }

                        sum = sum + thisVolume;
                        volPerBar = thisVolume / (level2 - level1 + 1);
                        
                        if (level1 < 1)
                        {
                            level1 = 1;
                        }
                        if (level2 > levels)
                        {
                            level2 = levels;
                        }

                        for (int l = level1; l <= level2; l++)
                        {
                                histogram[l] = histogram[l] + volPerBar;
                        }
                    }
                    // Each level becomes its share of the window's volume, then is scaled so the
                    // fullest level rounds to 100. Math.Round's default half-to-even turns 100.5
                    // into 100 and an empty level's 0.5 into 0.
                    if (sum == 0)
                    {
                        sum = 1;
                    }
                    var maxvol = 0.0;

                    for (int l = 1; l <= levels; l++)
                    {
                        histogram[l] = histogram[l] / sum;
                        if (l == 1 || histogram[l] > maxvol)
                        {
                            maxvol = histogram[l];
                        }
                    }

                    if (maxvol == 0)
                    {
                        maxvol = 1;
                    }
                    var size = 100;

                    for (int l = 1; l <= levels; l++)
                    {
                            histogram[l] = Math.Round(size * histogram[l] / maxvol + 0.5, 0);
                    }


                    var DivideFactor = 10;
                    double extraSize = 0;
                    int index = 0, upper = 0, lower = 0;
                    double max = 0, limit = 0;
                    
                    


                    // The PoC is the first level holding the maximum.
                    for (int l = 1; l <= DivideFactor; l++)
                    {
                        if (l == 1 || histogram[l] > max)
                        {
                            max = histogram[l];
                            index = l;
                        }
                    }
                    // The band walks outward from the PoC while levels exceed half the peak and
                    // stops on the first level at or below that limit. With levels 3 to 6 above
                    // the limit and the peak at 5, lower ends at 2 and upper at 7.
                    limit = Math.Floor(0.5 * max);

                    lower = Convert.ToInt32(index - 1);
                    while (lower > 0 && histogram[lower] > limit)
                    {
                        lower--;
                    }
                    if (lower < 1)
                    {
                        lower = 1;
                    }

                    upper = Convert.ToInt32(index + 1);
                    while (upper < DivideFactor && histogram[upper] > limit)
                    {
                        upper++;
                    }
                    if (upper > DivideFactor)
                    {
                        upper = DivideFactor;
                    }

                    // middle

                    extraSize = (price_high - price_low) / DivideFactor;
                    // Each boundary is the top edge of its level, using the unclamped range/10.
                    // For example, low 100, high 110, index 5, lower 2 and upper 7 give PoC 105,
                    // Bot 102 and Top 107. A flat window puts all three at price_low.
                    var box2_1 = price_low + upper * extraSize;

                    var box2_2 = price_low + index * extraSize;

                    var box2_3 = price_low + lower * extraSize;


                    top.Add(box2_1);
                    poC.Add(box2_2);
                    bot.Add(box2_3);

                    boxes.Add(new DRANOVANBox(box2_1, box2_2, box2_3));
                }
                else
                {
                    // During warm-up, the value carried forward is the NaN placeholder.
                    double t = top[top.Count-1];
                    double c = poC[top.Count-1];
                    double b = bot[top.Count-1];

                    top.Add(t);
                    poC.Add(c);
                    bot.Add(b);

                    boxes.Add(new DRANOVANBox(t, c, b));
                }
            }
            var last = boxes.Last();
            boxes.Add(new DRANOVANBox(last.Top, last.PoC, last.Bot));
            boxes.RemoveAt(boxes.Count() - 1);
            // The leading zero box makes the list one longer than Bars, matching the entry count
            // the caller passed in.
            boxes.Insert(0, new DRANOVANBox(0, 0, 0));

            return boxes;
        }
    }
}
