/*
 * Turns a list of price bars into a volume-weighted price band and a breakout state for each bar,
 * and stores every result list in barData. Calculate first lines volume up with the closes by
 * time. It then walks the bars: an RSI-of-midprice turn pattern gives a signal from -3 to 3, and a
 * strong enough signal rebuilds top, middle and bottom levels from a 10-bin volume histogram of a
 * short window, while a weaker one repeats the previous levels. It also builds an ATR channel
 * trailing stop over the whole series. After the loop it calls the helpers, which read the stored
 * band lists: mid-level streaks, optional pinch percentages, long and short breakout labels with
 * stop-outs, and grouped pinch segments. The helpers must therefore run only after those lists are
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvvaVex.BB;
using EvvaVex.BB.TA;
using EvvaVex.Domain;
using EvvaVex.Property;
using EXPinchBreakInterfaces;
using EvvaVex.BB.Util;

namespace EvvaVex.TAS
{
    /// <summary>
    /// Public fields serve as the settings and as the result holder; the helpers clear the lists
    /// they fill before refilling them, so results are rebuilt on each call rather than appended.
    /// </summary>
    public class SimpleBreakout
    {
        /// <summary>
        /// Read as CondX in Calculate: a bar rebuilds the band only when the absolute momentum
        /// signal, which lies in -3..3, is at least this value; weaker bars repeat the previous
        /// band.
        /// </summary>
        public IntegerProperty SignalStrength = new IntegerProperty(2, 1, 3);
        /// <summary>
        /// Period of the RSI taken over the bar midprice (close + open) / 2.
        /// </summary>
        public IntegerProperty MomentumLookBack = new IntegerProperty(4, 1, Int32.MaxValue);
        /// <summary>
        /// Sets the band window: each rebuild scans LookBack + 2 bars ending at the signal bar.
        /// </summary>
        public IntegerProperty LookBack = new IntegerProperty(7, 1, Int32.MaxValue);
        /// <summary>
        /// When false, findPercentageFromPinch is skipped and outputPercentageFromPinchGlobal keeps
        /// whatever it held before.
        /// </summary>
        public Boolean DisplayPinchPercentage = true;
        /// <summary>
        /// Holds all outputs; its lists are replaced or refilled by Calculate and its helpers.
        /// </summary>
        public BarData barData = new BarData();

        /// <summary>
        /// Result lists hold one entry per bar, except outputPinchDatasGraphGlobal, which holds one
        /// list per detected pinch.
        /// </summary>
        public class BarData
        {
            /// <summary>
            /// NaN for warm-up bars, then the top of the high-volume zone, either freshly built or
            /// carried from the bar before.
            /// </summary>
            public List<double> outputTopGlobal = new List<double>();
            /// <summary>
            /// Upper edge of the price bin with the most volume.
            /// </summary>
            public List<double> outputMidGlobal = new List<double>();
            public List<double> outputBotGlobal = new List<double>();
            /// <summary>
            /// Momentum signal for each bar: 0 in warm-up and where no turn pattern occurs.
            /// </summary>
            public List<double> outputSignals = new List<double>();
            /// <summary>
            /// Streak counts of mid-level moves: positive for consecutive rises, negative for
            /// consecutive falls, null where the mid level is NaN or unchanged.
            /// </summary>
            public List<Int32?> outputPocSignalsGlobal = new List<Int32?>();
            /// <summary>
            /// Label and color for each bar: Long, Short, Wait or a stop notice; a null label with
            /// NONE at bar 0 and wherever the band is NaN.
            /// </summary>
            public List<KeyValuePair<String, SignalColor>> outputBreakoutSignalsGlobal = new List<KeyValuePair<String, SignalColor>>();
            /// <summary>
            /// Band width as a percent of the previous bar's width, set only on bars where the band
            /// narrows from both sides.
            /// </summary>
            public List<Double?> outputPercentageFromPinchGlobal = new List<Double?>();
            /// <summary>
            /// Trailing stop value for each bar from the two-state channel walk in Calculate.
            /// </summary>
            public List<Double?> outputTrailingValueGlobal = new List<Double?>();
            /// <summary>
            /// Two-bar max of EMA9 + ATR; entry 0 is NaN.
            /// </summary>
            public List<Double> outputTrailingUpperboundGlobal = new List<Double>();
            /// <summary>
            /// Two-bar min of EMA9 - ATR; entry 0 is NaN.
            /// </summary>
            public List<Double> outputTrailingLowerboundGlobal = new List<Double>();
            public List<KeyValuePair<DateTime?, SignalColor>> outputBreakoutGraphGlobal = new List<KeyValuePair<DateTime?, SignalColor>>();
            /// <summary>
            /// Stop level shown for a held position: lower bound while long, upper bound while
            /// short.
            /// </summary>
            public List<KeyValuePair<Double?, SignalColor>> outputTrailStopGraphGlobal = new List<KeyValuePair<Double?, SignalColor>>();
            /// <summary>
            /// Band width divided by the close.
            /// </summary>
            public List<KeyValuePair<Double?, SignalColor>> outputPercentageSignalGlobal = new List<KeyValuePair<Double?, SignalColor>>();
            /// <summary>
            /// Band width divided by the previous bar's band width.
            /// </summary>
            public List<KeyValuePair<Double?, SignalColor>> outputTBSignalGlobal = new List<KeyValuePair<Double?, SignalColor>>();
            /// <summary>
            /// Each list runs from the start of the band level before a pinch to the pinch's last
            /// bar.
            /// </summary>
            public List<List<PinchDataItem>> outputPinchDatasGraphGlobal = new List<List<PinchDataItem>>();
        }

        /// <summary>
        /// Needs at least 3 bars and otherwise returns before touching barData. Lookbacks treat a
        /// lower index as an earlier bar, and volume is matched to closes by time.
        /// </summary>
        public void Calculate(List<IBar> bars)
        {
            List<Double> outputTop = new List<double>();
            List<Double> outputMid = new List<double>();
            List<Double> outputBot = new List<double>();
            List<double> outputSignals = new List<double>();

            // Each field gets its own list so that all the series can share one DateTimeList.
            List<Double> openValues = bars.Select(o => o.Open).ToList();
            List<Double> highValues = bars.Select(h => h.High).ToList();
            List<Double> lowValues = bars.Select(l => l.Low).ToList();
            List<Double> closeValues = bars.Select(c => c.Close).ToList();
            List<Double> volumeValues = bars.Select(v => v.Volume).ToList();
            List<DateTime> timeValues = bars.Select(d => d.Time).ToList();
            
            DateTimeList dateTimeList = new DateTimeList(timeValues);
            TimeSeries iOpen = new TimeSeries(openValues, dateTimeList);
            TimeSeries iHigh = new TimeSeries(highValues, dateTimeList);
            TimeSeries iLow = new TimeSeries(lowValues, dateTimeList);
            TimeSeries iClose = new TimeSeries(closeValues, dateTimeList);
            TimeSeries iVolume = new TimeSeries(volumeValues, dateTimeList);
            // Returning here leaves barData holding the results of any earlier call.
            if (iClose.Count < 3)
                return;

            //Check to see if iVolume has actual data in it
            bool empty = false;
            TimeSeries iVol0 = iVolume;
            TimeSeries JunkData;
            try
            {
                // Volume is rebuilt to the close length: with 100 closes and 95 volumes, entries
                // 0..4 become 1 and volumes fill 5..99, so the last volume lines up with the last
                // close.
                iVolume = new TimeSeries(iClose.Count);
                JunkData = iVol0;
                if (iVolume.Count != JunkData.Count)
                {
                    int sizeDiff = Math.Abs(JunkData.Count - iVolume.Count);
                    //Two cases
                    //If ivolume is bigger(as supposed to what we expect)
                    if (iVolume.Count > JunkData.Count)
                    {
                        for (int i = 0; i < sizeDiff; i++)
                        {
                            iVolume[i] = 1;
                        }
                        for (int i = sizeDiff, j = 0; i < iClose.Count; i++, j++)
                        {
                            iVolume[i] = JunkData[j];
                        }
                    }
                    else
                    {
                        // A longer volume series is used unchanged; the time search below locates
                        // its first entry among the closes.
                        iVolume = JunkData;
                    }
                }
                else
                {
                    iVolume = JunkData;
                }
            }
            catch
            {
                // Any exception during alignment falls back to this series and marks volume empty,
                // which skips the time search so shift stays 0.
                iVolume = new TimeSeries(iClose.Count, 1);
                empty = true;
            }
            DateTime iVolume0;
            //iVolume[0] datetime
            try
            {
                // If reading the first volume time throws, the first close time is used, which the
                // search then finds at index 0.
                iVolume0 = iVolume.DateTimes[0];
            }
            catch
            {
                iVolume0 = iClose.DateTimes[0];
            }
            //Find where iVolume[0] is located in iClose
            bool Found = false;
            // shift is the close index whose time equals the first volume time, and volume for bar
            // i is read at i - shift. If no time matches, shift ends at iClose.Count, which makes
            // tempIndex equal the bar count, so the main loop does not run.
            int shift = 0;
            if (!empty)
            {
                while (!Found && shift < iClose.Count)
                {
                    if (iClose.DateTimes[shift] == iVolume0)
                        Found = true;
                    else
                        shift = shift + 1;
                }
            }
            //Calculate rest of shifts
            int size = iClose.DateTimes.Count;
            int count = size - shift;
            if (count > iVolume.Count)
            {
                count = iVolume.Count;
                shift -= (count - iVolume.Count);
            }
            //RSI Momentum
            int Length = MomentumLookBack.Value;
            int CondX = SignalStrength.Value;
            TimeSeries AvgPrice = (iClose + iOpen) / 2;
            // RSI of the midprice over MomentumLookBack bars; its 50-bar SMA sets the thresholds
            // below.
            TimeSeries RSIMa = Indicator.RSI(((iClose+iOpen)/2), Length);
            TimeSeries SMA50_RSIMa = Indicator.SMAvg(RSIMa, 50);
            // With SMA50_RSIMa at 50, Overbought is 60 - 50 / 1.68 ≈ 30.2 and Oversold is 40 + 50
            // / 1.68 ≈ 69.8; both rise with the average at the same slope and always stay about
            // 39.5 apart.
            TimeSeries RSIMa_Overbought = 60 - (100 - SMA50_RSIMa) / 1.68;
            TimeSeries RSIMa_Oversold = 40 + SMA50_RSIMa / 1.68;
            // A 3-bar weighted average of RSIMa; its turns drive the signal.
            TimeSeries WMA3_RSIMa = Indicator.WMAvg(RSIMa, 3);

            // These remember the midprice and RSI at the last bullish and last bearish turn; they
            // start at 0 and persist across bars, so each turn is compared with the previous turn
            // of its kind.
            double MomentumPriceHigh = 0;
            double MomentumRSIHigh = 0;
            double MomentumPriceLow = 0;
            double MomentumRSILow = 0;
            double signal = 0.0;

            signal = 0;
            bool foundVol = false;
            bool foundSignal = false;
            IList<double> ISignals = new List<double>();
            // Fill weight for missing volume; it persists across band rebuilds.
            double percentageSignal = 1;

            int tempIndex;
            // Bars before 50 + shift are warm-up and get NaN levels and signal 0. The count is
            // capped at the bar count, and the loop then adds one entry per bar from tempIndex on,
            // so every output list ends with one entry per bar.
            if (50 + shift < iClose.Count)
                tempIndex = 50 + shift;
            else
                tempIndex = iClose.Count;
            for (int i = 0; i < tempIndex; i++)
            {
                outputTop.Add(Double.NaN);
                outputMid.Add(Double.NaN);
                outputBot.Add(Double.NaN);
                outputSignals.Add(0);
            }
            // The turn test reads WMA3 back to i - 4. This raise only triggers with fewer than 5
            // bars, and then size is below 5, so the loop does not run.
            if (tempIndex < 5)
                tempIndex = 5;
            for (int i = tempIndex; i < size; i++)
            {
                // Bullish turn: WMA3 fell at i-3, i-2 and i-1 and rose at i, so i-1 is a trough.
                // Signal 3 needs the trough below Overbought + 15 with the midprice under, and RSI
                // above, the last bullish-turn values. Signal 2 needs the trough below Overbought.
                // Signal 1 needs it above Oversold - 15 with a higher midprice and RSI. One bar
                // cannot match both this and the bearish test, since one needs a rise at i and the
                // other a fall.
                signal = 0;
                //Change RSIM and price values when there is a change in WMA3_RSIMA
                if (WMA3_RSIMa[i - 1] < WMA3_RSIMa[i] &&
                    WMA3_RSIMa[i - 1] < WMA3_RSIMa[i - 2] &&
                    WMA3_RSIMa[i - 2] < WMA3_RSIMa[i - 3] &&
                    WMA3_RSIMa[i - 3] < WMA3_RSIMa[i - 4])
                {                    
                    //Hidden Diverge
                    if (WMA3_RSIMa[i - 1] < RSIMa_Overbought[i] + 15 && AvgPrice[i] < MomentumPriceHigh && MomentumRSIHigh < RSIMa[i])
                        signal = 3;
                    else if (WMA3_RSIMa[i - 1] < RSIMa_Overbought[i])
                        signal = 2;
                    else if (WMA3_RSIMa[i - 1] > RSIMa_Oversold[i] - 15 && AvgPrice[i] > MomentumPriceHigh && MomentumRSIHigh < RSIMa[i])
                        signal = 1;
                    // Updated on every bullish turn, whether or not a signal fired, so the next
                    // turn compares against this one.
                    MomentumPriceHigh = AvgPrice[i];
                    MomentumRSIHigh = RSIMa[i];
                }
                //Bearish
                if (WMA3_RSIMa[i - 1] > WMA3_RSIMa[i] &&
                    WMA3_RSIMa[i - 1] > WMA3_RSIMa[i - 2] &&
                    WMA3_RSIMa[i - 2] > WMA3_RSIMa[i - 3] &&
                    WMA3_RSIMa[i - 3] > WMA3_RSIMa[i - 4])
                {
                    // Bearish counterpart: reached on a peak at i-1 after three rises, with
                    // mirrored thresholds giving -3, -2 or -1.
                    if (WMA3_RSIMa[i - 1] > RSIMa_Oversold[i] - 15 && AvgPrice[i] > MomentumPriceLow && MomentumRSILow > RSIMa[i])
                        signal = -3;
                    else if (WMA3_RSIMa[i - 1] > RSIMa_Oversold[i])
                        signal = -2;
                    else if (WMA3_RSIMa[i - 1] < RSIMa_Overbought[i] + 15 && AvgPrice[i] < MomentumRSILow && MomentumRSILow > RSIMa[i])
                        signal = -1;
                    MomentumPriceLow = AvgPrice[i];
                    MomentumRSILow = RSIMa[i];
                }

                // Recorded before the band step, so outputSignals stays one entry per bar.
                outputSignals.Add(signal);

                //TrueRange Trailing Stop Claculation
                int Coefficient = 2;
                int Percent = 1;//The Percentage Based stop : 0 for Percentage, 1 for multiple of TrueRangeAvgerage
                bool Recording = false;
                double TrailingVal = 0.0;

                // With Percent at 1 the channel is EMA9 ± ATR, where ATR is a 27-period EMA of
                // true range.
                TimeSeries EMA9 = Indicator.MovingAverage(iClose, Indicator.MAType.Exponential, 9);
                TimeSeries TR = Indicator.TrueRange(iHigh, iLow, iClose);
                TimeSeries ATR = Indicator.EMAvg(TR, 27);
                TimeSeries Value1 = EMA9 + (double)Percent * ATR;
                TimeSeries Value2 = EMA9 - (double)Percent * ATR;

                List<double> Value1List = Value1.ToList();
                List<double> Value2List = Value2.ToList();
                List<double> Upperbound = new List<double>();
                List<double> LowerBound = new List<double>();
                List<double?> outputTrailingValueList = new List<double?>();

                // One NaN pads the front so each bound list has one entry per bar; entry j then
                // uses the channel at j-1 and j. Example: Value1 of 105 at bar 5 and 103 at bar 6
                // give Upperbound[6] = 105.
                for (int a = 0; a < Coefficient - 1; a++)
                {
                    Upperbound.Add(Double.NaN);
                    LowerBound.Add(Double.NaN);
                }
                for (int j = 0; j < Value1.Count - Coefficient + 1; j++)
                {
                    Upperbound.Add(Value1List.GetRange(j, Coefficient).Max());
                    LowerBound.Add(Value2List.GetRange(j, Coefficient).Min());
                }
                // Two-state stop: while Recording, the value is the higher of the last two lower
                // bounds; once a low falls under it, the value becomes the lower of the last two
                // upper bounds until a high exceeds it. TrailingVal starts at 0, so bar 0 usually
                // starts Recording and yields the NaN pad, and NaN comparisons being false keeps
                // that state into bar 1.
                for (int j = 0; j < iHigh.Count; j++)
                {
                    if (iHigh[j] > TrailingVal)
                        Recording = true;
                    if (Recording == true)
                    {
                        TrailingVal = LowerBound[j];
                        // j - 1 > 0 holds only from bar 2, so bar 1 takes its own bound without
                        // the comparison.
                        if (j - 1 > 0)
                            if (LowerBound[j] >= LowerBound[j - 1])
                                TrailingVal = LowerBound[j];
                            else
                                TrailingVal = LowerBound[j - 1];
                    }
                    // Checked right after the long-side value is set, so a single bar can switch
                    // to the upper-bound side.
                    if (iLow[j] < TrailingVal)
                        Recording = false;
                    if (Recording == false)
                    {
                        TrailingVal = Upperbound[j];
                        if (j - 1 > 0)
                            if (Upperbound[j] <= Upperbound[j - 1])
                                TrailingVal = Upperbound[j];
                            else
                                TrailingVal = Upperbound[j - 1];
                    }
                    outputTrailingValueList.Add(TrailingVal);
                }
                barData.outputTrailingValueGlobal = outputTrailingValueList;
                barData.outputTrailingLowerboundGlobal = LowerBound;
                barData.outputTrailingUpperboundGlobal = Upperbound;
                double signalStrength = System.Math.Abs(signal);//if its lower than CondX (the range of what we want to display), draw the last value again
                // With the default CondX of 2, only signals ±2 and ±3 rebuild the band; the else
                // branch repeats the last levels.
                if (signalStrength >= CondX)
                {
                    int sampleExtern = i;
                    // The window covers LookBack + 2 bars ending at i, e.g. LookBack 7 at bar 60
                    // gives bars 52..60. Near the start of the data the window is cut at bar 0.
                    int sampleIn = Math.Max(0, sampleExtern - (LookBack.Value + 1));
                    int num = 10;
                    double maxClose = 0.0;
                    double minLow = double.MaxValue;
                    foundSignal = false;
                    foundVol = false;
                    ISignals.Clear();
                    // maxClose tracks the highest high and minLow the lowest low of the window.
                    // Volume is read at ix - shift; a NaN or a read that throws counts as missing.
                    for (int ix = sampleIn; ix <= sampleExtern; ix++)
                    {
                        if (iHigh[ix] > maxClose)
                            maxClose = iHigh[ix];
                        if (iLow[ix] < minLow)
                            minLow = iLow[ix];
                        try
                        {
                            if (double.IsNaN(iVolume[ix - shift]))
                                foundSignal = true;
                            else
                            {
                                foundVol = true;
                                ISignals.Add(iVolume[ix - shift]);
                            }
                        }
                        catch
                        {
                            foundSignal = true;
                        }
                    }
                    // Missing volumes get an average fill only when the window has both missing
                    // and present volumes; otherwise the fill is 1. The sum adds onto the previous
                    // percentageSignal: starting from 1 with volumes 100 and 200, it gives (1 +
                    // 100 + 200) / 2 = 150.5.
                    if (foundSignal && foundVol != false)
                    {
                        //Calculate the avergae of these signals
                        foreach (double d in ISignals)
                        {
                            percentageSignal += (double)d;
                        }
                        percentageSignal = percentageSignal / ISignals.Count;
                    }
                    else
                    {
                        percentageSignal = 1;
                    }
                    double iL = minLow;
                    double iH = maxClose;
                    // Ten equal price bins span the window; a zero range uses a bin size of 1 so
                    // the divisions below stay finite.
                    double incrSize = (iH - iL) / num;
                    if (incrSize == 0.0)
                        incrSize = 1.0;
                    double sumSignalStrength = 0.0;
                    int LowIndex = 0;
                    int HighIndex = 0;
                    double iSignalValue = 0;
                    double signalSum = 0;
                    double[] signalTotal = new double[num + 1];
                    for (int k = sampleIn; k <= sampleExtern; k++)
                    {
                        // Bin k, counted from 1, covers iL + (k-1)*incrSize up to iL + k*incrSize.
                        // Example: with iL 100, iH 110 and size 1, a bar from 103.5 to 105.2 spans
                        // bins 4 to 6.
                        LowIndex = Convert.ToInt32(Math.Floor((iLow[k] - iL) / incrSize) + 1);
                        HighIndex = Convert.ToInt32(Math.Floor((iHigh[k] - iL) / incrSize) + 1);
                        try
                        {
                            // A read that throws gives the bar weight 1.
                            iSignalValue = iVolume[k - shift];
                        }
                        catch
                        {
                            iSignalValue = 1;
                        }

                        // Zero or NaN volume takes the fill value, so the bar still adds weight.
                        if (iSignalValue == 0 || Double.IsNaN(iSignalValue))
                            iSignalValue = percentageSignal;
                        sumSignalStrength += iSignalValue;
                        // The weight is split over the unclamped span: 300 over bins 4..6 adds 100
                        // to each, while a bar whose high equals iH gets HighIndex 11, so its
                        // weight is divided over one more bin than the clamp below fills.
                        signalSum = iSignalValue / (HighIndex - LowIndex + 1);

                        if (LowIndex < 1)
                            LowIndex = 1;
                        if (HighIndex > 10)
                            HighIndex = 10;
                        for (int k2 = LowIndex; k2 <= HighIndex; k2++)
                        {
                            signalTotal[k2] = signalTotal[k2] + signalSum;
                        }
                    }
                    // Guards the division below when every weight is 0.
                    if (sumSignalStrength == 0)
                        sumSignalStrength = 1;

                    double maxSignalCount = 0.0;
                    for (int k = 1; k <= num; k++)
                    {
                        // Each bin becomes its share of the window's total weight; bin 0 is never
                        // used.
                        signalTotal[k] = signalTotal[k] / sumSignalStrength; //Percent Signal
                        if (k == 1 || signalTotal[k] > maxSignalCount)
                        {
                            maxSignalCount = signalTotal[k];
                        }
                    }
                    if (maxSignalCount == 0)
                        maxSignalCount = 1;
                    double maxPct = 100.0;
                    for (int k = 1; k <= num; k++)
                    {
                        // Rescales so the fullest bin is near 100. Math.Round rounds half to even
                        // here: 49 + 0.5 gives 50, 50 + 0.5 gives 50, and the peak's 100 + 0.5
                        // gives 100.
                        signalTotal[k] = Math.Round((maxPct * signalTotal[k] / maxSignalCount) + 0.5, 0);
                    }
                    int maxIndex = 10;
                    double pctInc = 0.0;
                    int LowCount = 0;
                    int HighCount = 0;
                    double maxCount = 0.0;
                    double maxCandidate = 0.0;
                    double halfMax = 0;
                    // The peak is the first bin holding the highest value, since later ties fail
                    // the strict comparison.
                    for (int k = 1; k <= maxIndex; k++)
                    {
                        if (k == 1 || signalTotal[k] > maxCandidate)
                        {
                            maxCandidate = signalTotal[k];
                            maxCount = k;
                        }
                    }
                    // Half the peak, 50 when the peak is 100; bins above it form the high-volume
                    // zone.
                    halfMax = Math.Floor(0.5 * (maxCandidate));
                    LowCount = Convert.ToInt32(maxCount - 1);
                    // Walks down from the bin below the peak and stops at the first bin at or
                    // below halfMax, so LowCount is that bin, clamped to 1.
                    for (; LowCount > 0 && signalTotal[LowCount] > halfMax; LowCount--) ;
                    if (LowCount < 1)
                        LowCount = 1;
                    HighCount = Convert.ToInt32(maxCount + 1);
                    // Walks up and stops at the first bin at or below halfMax or at bin 10; a peak
                    // in bin 10 gives 11, which is clamped back to 10.
                    for (; HighCount < maxIndex && signalTotal[HighCount] > halfMax; HighCount++) ;
                    if (HighCount > maxIndex)
                        HighCount = maxIndex;

                    // Levels are bin upper edges: with iL 100, a range of 10, LowCount 3, a peak
                    // at 5 and HighCount 7, the band is 103, 105 and 107. A zero range gives
                    // pctInc 0, so all three equal the window low.
                    pctInc = (iH - iL) / maxIndex;
                    outputTop.Add(iL + (HighCount * pctInc));
                    outputMid.Add(iL + (maxCount * pctInc));
                    outputBot.Add(iL + (LowCount * pctInc));
                }
                else
                {
                    // The lists already hold at least 50 warm-up entries whenever the loop runs,
                    // so the last index exists; until the first rebuild the repeated value is NaN.
                    outputTop.Add(outputTop[outputTop.Count - 1]);
                    outputMid.Add(outputMid[outputMid.Count - 1]);
                    outputBot.Add(outputBot[outputBot.Count - 1]);
                }
            }

            // These are the same list objects that are passed to findPinchDataItems below.
            barData.outputTopGlobal = outputTop;
            barData.outputMidGlobal = outputMid;
            barData.outputBotGlobal = outputBot;
            barData.outputSignals = outputSignals;

            // The helpers read the lists just stored; findBreakoutSignalsAlternate also reads the
            // trailing bounds stored in the loop.
            findPocSignals();
            if(DisplayPinchPercentage)
                findPercentageFromPinch();
            findBreakoutSignalsAlternate(closeValues, timeValues);
            findPinchDataItems(outputTop, outputBot, timeValues);
        }

        /// <summary>
        /// Labels each bar with the length of the current run of mid-level moves. A NaN mid sets
        /// prevMidVal to NaN, and comparisons with NaN are false, so the first real level after
        /// warm-up only becomes the baseline. Example: mids NaN, 10, 10, 12, 13, 11 give null,
        /// null, null, 1, 2, -1.
        /// </summary>
        private void findPocSignals(){
            // MinValue marks that no level has been seen; it matters only when the first mid is
            // not NaN.
            double prevMidVal = double.MinValue;
            barData.outputPocSignalsGlobal.Clear();
            for (int i = 0; i < barData.outputMidGlobal.Count; i++)
            {
                barData.outputPocSignalsGlobal.Add(null);
            }

            int streakVal = 0;

            for (int i = 0; i < barData.outputMidGlobal.Count; i++)
            {
                double curMidVal = barData.outputMidGlobal[i];
                if (!Double.IsNaN(curMidVal))
                {
                    if (prevMidVal == Double.MinValue)
                    {
                        prevMidVal = curMidVal;
                        barData.outputPocSignalsGlobal[i] = null;
                    }
                    else if (!curMidVal.Equals(prevMidVal))
                    {
                        if (curMidVal > prevMidVal)
                        {
                            if (streakVal > 0)
                                barData.outputPocSignalsGlobal[i] = streakVal + 1;
                            else if (streakVal < 0)
                                barData.outputPocSignalsGlobal[i] = 1;
                            else if (streakVal == 0)
                                barData.outputPocSignalsGlobal[i] = 1;
                            // Only a change of direction resets the streak; a flat bar leaves
                            // streakVal as is, so 12, 12, 13 continues a rising run.
                            streakVal = (int)barData.outputPocSignalsGlobal[i];
                        }
                        else if (curMidVal < prevMidVal)
                        {
                            if (streakVal > 0)
                                barData.outputPocSignalsGlobal[i] = -1;
                            else if (streakVal < 0)
                                barData.outputPocSignalsGlobal[i] = streakVal - 1;
                            else
                                barData.outputPocSignalsGlobal[i] = -1;
                            streakVal = (int)barData.outputPocSignalsGlobal[i];
                        }
                        else {
                            barData.outputPocSignalsGlobal[i] = null;
                        }
                    }
                    else {
                        barData.outputPocSignalsGlobal[i] = null;
                    }
                }
                else
                {
                    barData.outputPocSignalsGlobal[i] = null;
                }

                prevMidVal = curMidVal;
            }
        }

        /// <summary>
        /// Runs a long, short or flat state machine over the band. A close above the top goes long,
        /// even from short, and a close under the bottom goes short when not long. A held position
        /// lasts until the close crosses its trailing bound, and counter counts held bars while the
        /// band stays the same.
        /// </summary>
        private void findBreakoutSignalsAlternate(List<Double> closeValues, List<DateTime> dateTimeList)
        {
            bool isLong = false;
            bool isShort = false;
            uint counter = 0;
            double prevTop = Double.NaN;
            double prevBot = Double.NaN;
            double top = Double.NaN;
            double bot = Double.NaN;
            List<double> topList = barData.outputTopGlobal;
            List<double> midList = barData.outputMidGlobal;
            List<double> botList = barData.outputBotGlobal;
            List<Double> closeValuesList = null;
            if (closeValues.Count > midList.Count)
            {
                int startIndex = midList.Count - closeValues.Count - 1;
                closeValuesList = closeValues.GetRange(startIndex, closeValues.Count - startIndex);
            }
            else
                closeValuesList = closeValues;
            barData.outputBreakoutSignalsGlobal.Clear();
            barData.outputBreakoutGraphGlobal.Clear();
            barData.outputTrailStopGraphGlobal.Clear();
            barData.outputPercentageSignalGlobal.Clear();
            barData.outputTBSignalGlobal.Clear();
            // Prefilled so that every bar, including bar 0, which the loop skips, has a neutral
            // entry.
            for (int i = 0; i < midList.Count; i++)
            {
                barData.outputBreakoutSignalsGlobal.Add(new KeyValuePair<String, SignalColor>(null, SignalColor.NONE));
                barData.outputBreakoutGraphGlobal.Add(new KeyValuePair<DateTime?, SignalColor>(null, SignalColor.NONE));
                barData.outputTrailStopGraphGlobal.Add(new KeyValuePair<Double?, SignalColor>(null, SignalColor.NONE));
                barData.outputPercentageSignalGlobal.Add(new KeyValuePair<Double?, SignalColor>(null, SignalColor.NONE));
                barData.outputTBSignalGlobal.Add(new KeyValuePair<Double?, SignalColor>(null, SignalColor.NONE));
            }
            for (int i = 0; i < midList.Count; i++)
            {
                if (i != 0)
                {
                    top = topList[i];
                    bot = botList[i];
                    prevTop = topList[i - 1];
                    prevBot = botList[i - 1];
                    // Any band change resets counter, and so does an unchanged band while flat, so
                    // counter grows only while a position is held on an unchanged band. With NaN
                    // levels every comparison fails, so no branch below fires on warm-up bars.
                    if (top < prevTop && bot > prevBot)
                    {
                        counter = 0;
                    }else if ((top == prevTop) && (bot == prevBot)){
                       if(!isLong && !isShort)
                           counter = 0;
                    }else{
                        counter = 0;
                    }
                    // isLong takes this branch whatever the close, so a long is kept here and can
                    // end only at the stop test below.
                    if (closeValuesList[i] > top || isLong) {
                        counter++;
                        if (counter == 1)
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Breakout", SignalColor.GREEN);
                        else
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long", SignalColor.GREEN);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.GREEN);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<Double?, SignalColor>(barData.outputTrailingLowerboundGlobal[i], SignalColor.RED);
                        isLong = true;
                        isShort = false;
                    }
                    else if (closeValuesList[i] < bot || isShort) {
                        ++counter;
                        if (counter == 1)
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Breakdown", SignalColor.RED);
                        else
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short", SignalColor.RED);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.RED);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<Double?, SignalColor>(barData.outputTrailingUpperboundGlobal[i], SignalColor.GREEN);
                        isLong = false;
                        isShort = true;
                    }
                    else if (closeValuesList[i] <= top && closeValuesList[i] >= bot) {
                        if (counter > 0)
                            ++counter;
                        else
                        {
                            isLong = false;
                            isShort = false;
                        }
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Wait " + counter, SignalColor.BLUE);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.BLUE);
                    }
                    //PercentageSignal and TBSignal calculations
                    double percentage = 0.0;
                    double TBsignal = 0.0;
                    try
                    {
                        // Double division does not throw: equal top and bottom on the previous bar
                        // give infinity or NaN in TBsignal, and NaN levels give NaN.
                        percentage = (topList[i] - botList[i]) / closeValuesList[i];
                        TBsignal = (topList[i] - botList[i]) / (topList[i - 1] - botList[i - 1]);
                    }
                    catch (Exception)
                    {
                    }
                    barData.outputPercentageSignalGlobal[i] = new KeyValuePair<Double?, SignalColor>(percentage, SignalColor.BLUE);
                    barData.outputTBSignalGlobal[i] = new KeyValuePair<Double?,SignalColor>(TBsignal, SignalColor.BLUE);
                    // Relabels every held bar as Long or Short, including one that just entered,
                    // so the Breakout and Breakdown labels set above are replaced.
                    if (isLong) {
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long", SignalColor.GREEN);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.GREEN);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<Double?, SignalColor>(barData.outputTrailingLowerboundGlobal[i], SignalColor.RED);
                        isLong = true;
                        isShort = false;
                    }
                    else if (isShort)
                    {
                        barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short", SignalColor.RED);
                        barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.RED);
                        barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<Double?, SignalColor>(barData.outputTrailingUpperboundGlobal[i], SignalColor.GREEN);
                        isLong = false; isShort = true;
                    }
                    // A close at or beyond the trailing bound returns to flat. Only with counter
                    // above 1 does the bar show a stop label; with counter 1 the Long or Short
                    // labels stay while the state is cleared.
                    if (isLong && closeValuesList[i] <= barData.outputTrailingLowerboundGlobal[i])
                    {
                        if (counter > 1)
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.MAGENTA);
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Long Stopped", SignalColor.OTHER_0_128_255);
                            barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<Double?, SignalColor>(null, SignalColor.NONE);
                        }
                        counter = 0;
                        isLong = false;
                        isShort = false;
                    }
                    else if (isShort && closeValuesList[i] >= barData.outputTrailingUpperboundGlobal[i])
                    {
                        if (counter > 1)
                        {
                            barData.outputBreakoutGraphGlobal[i] = new KeyValuePair<DateTime?, SignalColor>(dateTimeList[i], SignalColor.MAGENTA);
                            barData.outputBreakoutSignalsGlobal[i] = new KeyValuePair<string, SignalColor>("Short Stopped", SignalColor.OTHER_0_128_255);
                            barData.outputTrailStopGraphGlobal[i] = new KeyValuePair<Double?, SignalColor>(null, SignalColor.NONE);
                        }
                        counter = 0;
                        isShort = false;
                        isLong = false;
                    }
                }
            }
        }

        /// <summary>
        /// Example: a previous band of 100..110 (width 10) narrowing to 102..108 (width 6) gives
        /// 60. The i - 1 &gt; 0 test starts the check at bar 2.
        /// </summary>
        private void findPercentageFromPinch()
        {
            List<double> topList = barData.outputTopGlobal;
            List<double> midList = barData.outputMidGlobal;
            List<double> botList = barData.outputBotGlobal;
            barData.outputPercentageFromPinchGlobal.Clear();
            for (int i = 0; i < midList.Count; i++)
            {
                barData.outputPercentageFromPinchGlobal.Add(null);
            }
            for (int i = 0; i < midList.Count; i++)
            {
                if (i - 1 > 0 && topList[i] < topList[i - 1] && botList[i] > botList[i - 1])
                {
                    double percentageFromPinch = (topList[i] - botList[i]) / (topList[i - 1] - botList[i - 1]) * 100;
                    barData.outputPercentageFromPinchGlobal[i] = percentageFromPinch;
                }
            }
        }

        /// <summary>
        /// Groups pinch bars into segments. curDiffStart is the last bar where top and bottom both
        /// changed outside a pinch, and pinchStart is the one before it; on a pinch bar that update
        /// runs first, so pinchStart becomes the start of the band level the pinch narrows. Later
        /// pinch or unchanged bars extend endPinch, and the first other bar closes the segment
        /// pinchStart..endPinch.
        /// </summary>
        private void findPinchDataItems(List<double> topValuesList, List<double> bottomValuesList, List<DateTime> dateTimeList)
        {
            List<double> topList = topValuesList;
            List<double> botList = bottomValuesList;
            List<DateTime> timeList = dateTimeList;
            barData.outputPinchDatasGraphGlobal.Clear();

            int pinchStart = -1;
            int curDiffStart = -1;
            int endPinch = -1;
            bool foundPinch = false;
            double curTop = double.NaN;
            double curBot = double.NaN;
            double prevTop = double.NaN;
            double prevBot = double.NaN;
            for (int i = 0; i < topList.Count; i++)
            {
                curTop = topList[i];
                curBot = botList[i];

                // Bar 0 always passes because prevTop and prevBot start as NaN and NaN compares
                // unequal to everything, so pinchStart is at least 0 by the time a pinch is found.
                // The test runs before the pinch state is cleared, so the bar that ends a pinch
                // does not become curDiffStart.
                if (curTop != prevTop && curBot != prevBot && !foundPinch)
                {
                    pinchStart = curDiffStart;
                    curDiffStart = i;
                }
                // Example: tops 110, 110, 108, 108, 112 and bottoms 100, 100, 102, 102, 99 at bars
                // 60..64, with bar 60 a new level. Bar 62 starts the pinch with pinchStart 60, bar
                // 63 extends it, and bar 64 emits bars 60..63. A pinch still open at the last bar
                // is not emitted.
                if (curTop < prevTop && curBot > prevBot)
                {
                    foundPinch = true;
                    endPinch = i;
                }
                else if ((curTop == prevTop) && (curBot == prevBot) && foundPinch != false)
                {
                    endPinch = i;
                }
                else if (foundPinch)
                {
                    List<PinchDataItem> pinchDataItemList = new List<PinchDataItem>();
                    for (int h = pinchStart; h <= endPinch; h++)
                    {
                        pinchDataItemList.Add(new PinchDataItem(topList[h], botList[h], timeList[h], h));
                    }
                    barData.outputPinchDatasGraphGlobal.Add(pinchDataItemList);
                    foundPinch = false;
                }
                    //set prevTop & prevBot for next iteration
                    prevTop = curTop;
                    prevBot = curBot;
            }   
        }
    }
}
