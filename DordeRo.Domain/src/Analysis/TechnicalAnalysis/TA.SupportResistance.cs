/*
 * Computes technical-analysis indicators over an OHLCDataList and attaches one TAIndicator per bar
 * through AddIndicator, so a result is read back from the bars rather than returned. Zigzag marks
 * and rising trendlines are built from the zigzag lows and highs, and the trendlines are fitted
 * through the lower candle bodies of the lows. Simple and exponential averages are computed over a
 * chosen price source, with list-based variants for plain decimal series. The EMA-based
 * oscillators read back EMA indicators that are already on the bars, looked up by source and
 * period, so the matching Exponential calls have to run on that data first. The stochastic
 * oscillator copies the bars into M4.TASDK fields, which are numbered from 1, and maps the results
 * back by position.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using M4.TASDK;
using MoreLinq;
using EvvaVex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class SupportResistance
        {
            /// <summary>
            /// Tags every bar with 1 if it is a zigzag high, -1 if it is a zigzag low and 0
            /// otherwise. Every bar gets exactly one ZigZag indicator, with swingPercent as its
            /// only setting.
            /// </summary>
            public static void ZigZagHL(OHLCDataList data, double swingPercent)
            {
                //DETERMINE AND DISPLAY TODAY ZIGZAG====================================
                var zigzags = GetZigZagHighLow(data, swingPercent);
                foreach (var entry in data.Data)
                {
                    int zigzagValue = 0;
                    // Both Any checks scan the whole high or low list for each bar, so the cost
                    // grows with bars times zigzag points.
                    if (zigzags.ZigZagHighs.Any(x => x.BarIndex == entry.BarIndex))
                    {
                        zigzagValue = 1;
                    }
                    // This check runs after the high check, so a bar listed as both a high and a
                    // low ends with -1.
                    if (zigzags.ZigZagLows.Any(x => x.BarIndex == entry.BarIndex))
                    {
                        zigzagValue = -1;
                    }
                    TAIndicator indicatorZigZag = new TAIndicator()
                    {
                        Type = Indicators.ZigZag,
                        Settings = new List<object>() { swingPercent },
                        Values = new List<object>() { zigzagValue },
                        PaintLocation = IndicatorLocations.MainChartHighDiamonds
                    };
                    entry.AddIndicator(indicatorZigZag);
                }
                //RETURN BY STORING INTO OHLC ENTRY
            }
            /// <summary>
            /// Fits a candidate line through every pair of zigzag lows that are at most lookback
            /// bars apart. It keeps only rising lines that touch at least three lows and are never
            /// cut through by a low between the pair. Each bar then gets a list of the kept lines
            /// whose pivot span covers it, with the line's price at that bar.
            /// </summary>
            public static void Trendlines(OHLCDataList data, double zigZagSwingPercent, double trendlinePointsErrorMarginPercent, int lookback)
            {
                //GET ZIGZAG POINTS, WITH OPEN/CLOSE VALUES
                var zigzags = GetZigZagOpenClose(data, zigZagSwingPercent);
                //GET RANGE OF ZIGZAG POINTS TO CURRENT BAR
                var zigzagLows = zigzags.ZigZagLows;
                //DetermineTrendline
                var uniqueTrendlines = new List<LineFormula>();
                // j is the later point and k walks back to earlier ones, so each pair is visited
                // once.
                for (int j = zigzagLows.Count - 1; j >= 1; j--)
                {
                    for (int k = j - 1; k >= 0; k--)
                    {
                        //for each pair of points, first check if the point pair lies within the lookback bars
                        if (zigzagLows[k].BarIndex < zigzagLows[j].BarIndex - lookback)
                        {
                            // The break relies on zigzagLows being ordered by ascending BarIndex.
                            // Once one earlier point falls outside the window, every point before
                            // it does too.
                            break;
                        }
                        //calculate line formula
                        double yr1 = Math.Min(zigzagLows[j].Open, zigzagLows[j].Close);
                        // Each line runs through the bottom of the candle body, the lower of open
                        // and close, not through the wick low.
                        double yr2 = Math.Min(zigzagLows[k].Open, zigzagLows[k].Close);
                        double xr1 = zigzagLows[j].BarIndex;
                        double xr2 = zigzagLows[k].BarIndex;
                        // Worked example: j at bar 50 with a body low of 110 and k at bar 40 with
                        // a body low of 100 give m = (100 - 110) / (40 - 50) = 1. Then c = 110 - 1
                        // * 50 = 60, so the line is at 105 on bar 45.
                        var m = (yr2 - yr1) / (xr2 - xr1);
                        var c = yr1 - (m * xr1);
                        uniqueTrendlines.Add(new LineFormula() { M = m, C = c, X1 = xr1, X2 = xr2, Y1 = yr1, Y2 = yr2 });
                    }
                }
                var allTrendlines = new List<Trendline>();
                foreach (var line in uniqueTrendlines)
                {
                    var ppoints = new List<OHLCEntry>();
                    Trendline trend = new Trendline();
                    trend.M = line.M;
                    trend.C = line.C;
                    // Only lows from the earlier point X2 to the later point X1, both included,
                    // are tested, so the two defining points count as pivots too. With a positive
                    // margin, each defining point falls inside its own touch band.
                    var pointsToTest = zigzagLows.Where(x => x.BarIndex >= line.X2 && x.BarIndex <= line.X1).ToList();
                    foreach (var point in pointsToTest)
                    {
                        var lineValAtBar = (line.M * point.BarIndex) + line.C;
                        var minVal = Math.Min(point.Open, point.Close);
                        // The margin is a fraction, so 0.01 means 1%. With the line at 105 and
                        // margin 0.01, any body low under 103.95 cuts through the line. Clearing
                        // the pivots leaves the line with zero points, and the filter below then
                        // drops it.
                        if ((minVal < lineValAtBar - (lineValAtBar * (trendlinePointsErrorMarginPercent))))
                        {
                            //this trendline is wrong, not touching one point
                            ppoints.Clear();
                            // break stops testing this line, so no later point can add pivots back
                            // after the clear.
                            break;
                        }
                        // This is a touch band around the point's body low. For a body low of
                        // 105.5 and margin 0.01 the band is (104.445, 106.555), which holds a line
                        // value of 105. Points well above the line are neither pivots nor reasons
                        // to reject it.
                        if (minVal - (minVal * trendlinePointsErrorMarginPercent) < lineValAtBar && lineValAtBar < minVal + (minVal * trendlinePointsErrorMarginPercent))
                        {
                            ppoints.Add(point);
                        }
                    }
                    // The sort keeps First and Last as the earliest and latest pivots, which the
                    // per-bar span test below depends on.
                    trend.PivotPoints = ppoints.OrderBy(x => x.BarIndex).ToList();
                    allTrendlines.Add(trend);
                }
                // At least three pivots means at least one low besides the two defining points
                // must touch. M > 0 keeps only rising support lines.
                allTrendlines = allTrendlines.Where(x => x.PivotPoints.Count >= 3 && x.M > 0).ToList();
                //STORE TRENDLINE TO EACH BAR===========================================
                foreach (var entry in data.Data)
                {
                    //EVERY TRENDLINE PIVOT POINT STARTS AT THIS OHLC OR BEFORE
                    var ctrendlines = allTrendlines.Where(x => x.PivotPoints.First().BarIndex <= entry.BarIndex
                         && x.PivotPoints.Last().BarIndex >= entry.BarIndex).ToList();
                    //ADD THIS REMAINING TRENDLINES TO DICTIONARY AND THIS BAR (PRICE@BAR)
                    List<object> indicatorValue = new List<object>();
                    // Only lines whose first-to-last pivot span includes this bar are listed. Bars
                    // outside every span get an indicator with an empty Values list.
                    foreach (Trendline trendline in ctrendlines)
                    {
                        // The line is projected at this bar's index with the same y = M * x + C
                        // used when it was fitted.
                        var trendlineValueAtBar = (trendline.M * entry.BarIndex) + trendline.C;
                        // The Id is the slope and intercept as text, so the same line carries the
                        // same Id on every bar it covers. Strength is its pivot count.
                        IndicatorTrendlines.Trendline trendlineAtBar = new IndicatorTrendlines.Trendline()
                        {
                            Id = trendline.M.ToString() + ";" + trendline.C.ToString(),
                            Value = trendlineValueAtBar,
                            Strength = trendline.PivotPoints.Count
                        };
                        indicatorValue.Add(trendlineAtBar);
                    }
                    TAIndicator indicatorTrendlines = new TAIndicator()
                    {
                        Type = Indicators.Trendlines,
                        Settings = new List<object>() { zigZagSwingPercent, trendlinePointsErrorMarginPercent, lookback },
                        Values = indicatorValue,
                        PaintLocation = IndicatorLocations.MainChart
                    };
                    entry.AddIndicator(indicatorTrendlines);
                }
            }

            /// <summary>
            /// Holds zigzag points split into lows and highs, each as the OHLCEntry bars
            /// themselves.
            /// </summary>
            internal class ZigZagReturn
            {
                internal List<OHLCEntry> ZigZagLows
                {
                    get; set;
                }
                internal List<OHLCEntry> ZigZagHighs
                {
                    get; set;
                }
            }

            /// <summary>
            /// A candidate line y = M * x + C in bar-index units. X1/Y1 is the later zigzag low and
            /// X2/Y2 the earlier one, with Y as the lower body price.
            /// </summary>
            internal class LineFormula
            {
                internal double M
                {
                    get;set;
                }

                internal double C
                {
                    get; set;
                }


                internal double X1
                {
                    get; set;
                }
                internal double X2
                {
                    get; set;
                }
                internal double Y1
                {
                    get; set;
                }
                internal double Y2
                {
                    get; set;
                }
            }

            /// <summary>
            /// A candidate kept with its slope, intercept and the zigzag lows that touch it. The
            /// constructor sets PivotPoints to an empty list, so First and Last are only safe after
            /// the count filter.
            /// </summary>
            internal class Trendline
            {
                internal double M;
                internal double C;
                internal List<OHLCEntry> PivotPoints
                {
                    get; set;
                }

                public Trendline()
                {
                    PivotPoints = new List<OHLCEntry>();
                }
            }
        }

        public static class MovingAverage
        {
            /// <summary>
            /// For each bar, sums the source price of the length bars ending at that bar, looked up
            /// by BarIndex. Missing bars add nothing, but the divisor stays length, so early bars
            /// read low. With length 3 and a first close of 10, the first value is 10 / 3 ≈ 3.33.
            /// The color is MA200Color whatever the length.
            /// </summary>
            public static void Simple(OHLCDataList data, int length, PriceSource source)
            {
                PriceChartSettings settings = new PriceChartSettings();

                foreach (var ohlc in data.Data)
                {
                    double average = 0;
                    int day = 0;
                    while (day < length)
                    {
                        OHLCEntry priorData = Common.GetBarAtIndex(data, ohlc.BarIndex - day);
                        if (priorData != null)
                        {
                            // A source matched by no case adds nothing to the sum.
                            switch (source)
                            {
                                case PriceSource.Close:
                                    average += priorData.Close;
                                    break;
                                case PriceSource.Open:
                                    average += priorData.Open;
                                    break;
                                case PriceSource.High:
                                    average += priorData.High;
                                    break;
                                case PriceSource.Low:
                                    average += priorData.Low;
                                    break;
                            }
                        }
                        day++;
                    }
                    double finalvalue = average / length;
                    TAIndicator indicatorTrendlines = new TAIndicator()
                    {
                        Type = Indicators.MovingAverage,
                        Settings = new List<object>() { source, length },
                        ValueColors = new List<System.Windows.Media.Color>() { settings.MA200Color },
                        Values = new List<object>() { finalvalue },
                        PaintLocation = IndicatorLocations.MainChart
                    };
                    ohlc.AddIndicator(indicatorTrendlines);
                }
            }

            /// <summary>
            /// Gives bars whose BarIndex is below length a 0 placeholder. The first later bar is
            /// seeded with a simple average of the last length bars, and the EMA then runs forward.
            /// prevEMA carries across iterations, so data.Data must be in bar order.
            /// </summary>
            public static void Exponential(OHLCDataList data, int length, PriceSource source)
            {
                //Alpha = 2 / N + 1
                double alpha = 2d / ((double)length + 1d);
                // prevEMA of 0 also signals that no seed exists yet. If an EMA ever came out
                // exactly 0, the next bar would be reseeded with a simple average.
                double prevEMA = 0;
                PriceChartSettings settings = new PriceChartSettings();
                foreach (var ohlc in data.Data)
                {
                    // With length 20, every bar with BarIndex 0 to 19 gets the 0 placeholder and
                    // does not touch prevEMA.
                    if (ohlc.BarIndex < length)
                    {
                        TAIndicator emaIND = new TAIndicator()
                        {
                            Type = Indicators.ExponentialMovingAverage,
                            Settings = new List<object>() { source, length },
                            Values = new List<object>() { 0 },
                            ValueColors = new List<System.Windows.Media.Color>() { settings.EMA200Color },
                            PaintLocation = IndicatorLocations.MainChart
                        };
                        ohlc.AddIndicator(emaIND);

                        continue;
                    }

                    // This branch runs once under normal data, on the first bar past the
                    // placeholders. That bar's own value is the simple average, including the bar
                    // itself.
                    if (prevEMA == 0)
                    {
                        //CALC SIMPLE MA to seed EMA for next bar
                        double average = 0;
                        int day = 0;
                        while (day < length)
                        {
                            OHLCEntry priorData = Common.GetBarAtIndex(data, ohlc.BarIndex - day);
                            if (priorData != null)
                            {
                                switch (source)
                                {
                                    case PriceSource.Close:
                                        average += priorData.Close;
                                        break;
                                    case PriceSource.Open:
                                        average += priorData.Open;
                                        break;
                                    case PriceSource.High:
                                        average += priorData.High;
                                        break;
                                    case PriceSource.Low:
                                        average += priorData.Low;
                                        break;
                                }
                            }
                            day++;
                        }
                        double finalvalue = average / length;
                        prevEMA = finalvalue;
                        TAIndicator emaIND = new TAIndicator()
                        {
                            Type = Indicators.ExponentialMovingAverage,
                            Settings = new List<object>() { source, length },
                            Values = new List<object>() { finalvalue },
                            ValueColors = new List<System.Windows.Media.Color>() { settings.EMA200Color },
                            PaintLocation = IndicatorLocations.MainChart
                        };
                        ohlc.AddIndicator(emaIND);
                    }
                    else
                    {
                        //ALL BARS HAVE EMA after step above
                        double value = 0;
                        switch (source)
                        {
                            case PriceSource.Close:
                                value = ohlc.Close;
                                break;
                            case PriceSource.Open:
                                value = ohlc.Open;
                                break;
                            case PriceSource.High:
                                value = ohlc.High;
                                break;
                            case PriceSource.Low:
                                value = ohlc.Low;
                                break;
                        }
                        //EMA = Closing price x multiplier + EMA (previous day) x (1-multiplier)
                        double ema = (value - prevEMA) * alpha + prevEMA;
                        prevEMA = ema;
                        TAIndicator emaIND = new TAIndicator()
                        {
                            Type = Indicators.ExponentialMovingAverage,
                            Settings = new List<object>() { source, length },
                            Values = new List<object>() { ema },
                            ValueColors = new List<System.Windows.Media.Color>() { settings.EMA200Color },
                            PaintLocation = IndicatorLocations.MainChart
                        };
                        ohlc.AddIndicator(emaIND);
                    }
                }
            }

            /// <summary>
            /// A simple moving average over list positions instead of bar indexes, returning one
            /// value per input element. The divisor is always length, so for [2, 4, 6] with length
            /// 2 the result is 1, 3, 5. A length of 0 makes the decimal division throw
            /// DivideByZeroException.
            /// </summary>
            public static List<decimal> ExtractMA(List<decimal> data, int length)
            {
                List<decimal> returnMA = new List<decimal>();

                //EXTRACT SIMPLE MAs=================================
                int dat = 0;
                foreach (decimal d in data)
                {
                    decimal average = 0;
                    int day = 0;
                    while (day < length)
                    {
                        // Positions before the start of the list are skipped rather than read,
                        // which keeps the index in range.
                        if (dat - day >= 0)
                        {
                            decimal priorData = data[dat - day];
                            average += priorData;
                        }
                        day++;
                    }
                    var ma = average / length;
                    returnMA.Add(ma);
                    dat++;
                }

                return returnMA;
            }

            /// <summary>
            /// An EMA over a decimal list. It is seeded with a partial simple average and then
            /// updated with the same recurrence as Exponential, returning one value per input
            /// element.
            /// </summary>
            public static List<decimal> ExtractEMA(List<decimal> data, int length)
            {
                List<decimal> returnMA = new List<decimal>();

                //EXTRACT EMAs=================================
                int dat = 0;
                decimal alpha = (decimal)2 / ((decimal)length + 1);
                decimal prevEMA = 0;
                PriceChartSettings settings = new PriceChartSettings();
                foreach (decimal d in data)
                {
                    // Unlike Exponential, there are no zero placeholders. The seed is the average
                    // of the elements summed, so the first value is the first element itself.
                    // Example: with data [10, …] and length 4, the first value is 10, and the EMA
                    // runs from there.
                    if (prevEMA == 0)
                    {
                        //CALC SIMPLE MA
                        decimal average = 0;
                        int day = 0;
                        while (day < length)
                        {
                            if (dat - day >= 0)
                            {
                                decimal priorData = data[dat - day];
                                average += priorData;
                            }
                            day++;
                        }
                        // Unlike ExtractMA, the divisor shrinks to the number of elements summed,
                        // so early seeds are true averages. If the data starts with zeros, prevEMA
                        // stays 0 and each element is reseeded. For [0, 0, 6] with length 4, the
                        // values are 0, 0 and 6 / 3 = 2.
                        var ma = average / Math.Min(length, dat + 1);
                        prevEMA = ma;
                        returnMA.Add(ma);
                    }
                    else
                    {
                        //ALL BARS HAVE EMA after step above
                        decimal value = d;
                        decimal ema = (value - prevEMA) * alpha + prevEMA;
                        prevEMA = ema;
                        returnMA.Add(ema);
                    }
                    dat++;
                }

                return returnMA;
            }
        }

        public static partial class Oscillators
        {
            /// <summary>
            /// Computes fast EMA minus slow EMA plus a third EMA on a second timeframe and shows it
            /// on each chart bar. Each chart bar is matched to a calcData bar by date, and the
            /// three EMAs are read from that bar. Bars with no date match get 0. The calc timeframe
            /// is stored first in the settings.
            /// </summary>
            public static void OscillatorOnChangeDiffTF(OHLCDataList chartData, OHLCDataList calcData, int emaAddPeriod, int emaSlowPeriod, int emaFastPeriod, PriceSource emaAddSource, PriceSource emaSlowSource, PriceSource emaFastSource)
            {
                foreach (var ohlc in chartData.Data)
                {
                    var dayOnCalcTimeframe = Common.GetAnyBarByDate(ohlc.Date, calcData);
                    double value = 0;
                    if (dayOnCalcTimeframe != null)
                    {
                        // The EMAs are looked up on calcData, not chartData, so Exponential must
                        // already have run on calcData for each of the three source and period
                        // pairs.
                        IndicatorEMA emaSlow = IndicatorEMA.Parse(TA.GetIndicator(calcData, dayOnCalcTimeframe.BarIndex, Indicators.ExponentialMovingAverage, emaSlowSource, emaSlowPeriod));
                        IndicatorEMA emaFast = IndicatorEMA.Parse(TA.GetIndicator(calcData, dayOnCalcTimeframe.BarIndex, Indicators.ExponentialMovingAverage, emaFastSource, emaFastPeriod));
                        IndicatorEMA emaAdd = IndicatorEMA.Parse(TA.GetIndicator(calcData, dayOnCalcTimeframe.BarIndex, Indicators.ExponentialMovingAverage, emaAddSource, emaAddPeriod));
                        value = emaFast.Value - emaSlow.Value + emaAdd.Value;
                    }

                    TAIndicator indOsc = new TAIndicator()
                    {
                        Type = Indicators.OscillatorOnChange,
                        Settings = new List<object>() { calcData.Timeframe, emaFastSource, emaFastPeriod, emaSlowSource, emaSlowPeriod, emaAddSource, emaAddPeriod },
                        Values = new List<object>() { value },
                        PaintLocation = IndicatorLocations.BelowChartRange_0_100
                    };
                    ohlc.AddIndicator(indOsc);
                }
            }
            /// <summary>
            /// The same fast minus slow plus add formula, read from EMAs already on this data's own
            /// bars. Unlike the other-timeframe version, it is painted on the main chart.
            /// </summary>
            public static void OscillatorOnChange(OHLCDataList data, int emaAddPeriod, int emaSlowPeriod, int emaFastPeriod, PriceSource emaAddSource, PriceSource emaSlowSource, PriceSource emaFastSource)
            {
                foreach (var ohlc in data.Data)
                {
                    IndicatorEMA emaSlow = IndicatorEMA.Parse(TA.GetIndicator(data, ohlc.BarIndex, Indicators.ExponentialMovingAverage, emaSlowSource, emaSlowPeriod));                    
                    IndicatorEMA emaFast = IndicatorEMA.Parse(TA.GetIndicator(data, ohlc.BarIndex, Indicators.ExponentialMovingAverage, emaFastSource, emaFastPeriod));
                    IndicatorEMA emaAdd = IndicatorEMA.Parse(TA.GetIndicator(data, ohlc.BarIndex, Indicators.ExponentialMovingAverage, emaAddSource, emaAddPeriod));
                    // Every bar is read with no null or placeholder check. Bars that Exponential
                    // left at 0 feed 0 into the sum for that EMA.
                    double value = emaFast.Value - emaSlow.Value + emaAdd.Value;
                    TAIndicator indOsc = new TAIndicator()
                    {
                        Type = Indicators.OscillatorOnChange,
                        Settings = new List<object>() { data.Timeframe, emaFastSource, emaFastPeriod, emaSlowSource, emaSlowPeriod, emaAddSource, emaAddPeriod },
                        Values = new List<object>() { value },
                        PaintLocation = IndicatorLocations.MainChart
                    };
                    ohlc.AddIndicator(indOsc);
                }
            }

            /// <summary>
            /// Fast EMA minus slow EMA per bar, from EMA indicators already attached to the same
            /// data. The settings list is fast period, fast source, slow period, slow source.
            /// </summary>
            public static void PriceOscillator(OHLCDataList data, int emaSlowPeriod, int emaFastPeriod, PriceSource emaSlowSource, PriceSource emaFastSource)
            {
                foreach (var ohlc in data.Data)
                {
                    IndicatorEMA emaSlow = IndicatorEMA.Parse(TA.GetIndicator(data, ohlc.BarIndex, Indicators.ExponentialMovingAverage, emaSlowSource, emaSlowPeriod));
                    IndicatorEMA emaFast = IndicatorEMA.Parse(TA.GetIndicator(data, ohlc.BarIndex, Indicators.ExponentialMovingAverage, emaFastSource, emaFastPeriod));
                    double value = emaFast.Value - emaSlow.Value;
                    TAIndicator ind = new TAIndicator()
                    {
                        Type = Indicators.PriceOscillator,
                        Settings = new List<object>() { emaFastPeriod, emaFastSource, emaSlowPeriod, emaSlowSource },
                        Values = new List<object>() { value },
                        PaintLocation = IndicatorLocations.BelowChartRange_0_100
                    };
                    ohlc.AddIndicator(ind);
                }
            }

            /// <summary>
            /// Computes %K and %D through M4.TASDK and attaches both values to each bar as one
            /// indicator. The settings are stored as periodK, periodD, slowing.
            /// </summary>
            public static void StochasticOscillatorM4(OHLCDataList data, int periodK, int periodD, int slowing, MATypes maType)
            {
                Navigator nav = new Navigator();
                Recordset rs = new Recordset();
                Field Open = new Field(data.Data.Count, "Open");
                Field High = new Field(data.Data.Count, "High");
                Field Low = new Field(data.Data.Count, "Low");
                Field Close = new Field(data.Data.Count, "Close");

                //DUMP DATA TO ARRAYS
                int dataSet = 1;
                foreach (var ohlc in data.Data)
                {
                    Open.Value(dataSet, ohlc.Open);
                    High.Value(dataSet, ohlc.High);
                    Low.Value(dataSet, ohlc.Low);
                    Close.Value(dataSet, ohlc.Close);

                    dataSet++;
                }
                rs.AddField(Open);
                rs.AddField(High);
                rs.AddField(Low);
                rs.AddField(Close);

                nav.Recordset_ = rs;

                // Any MA type not matched below stays a simple moving average.
                M4.TASDK.IndicatorType maTypeTAS = M4.TASDK.IndicatorType.SimpleMovingAverage;
                switch (maType)
                {
                    case MATypes.Simple:
                        maTypeTAS = M4.TASDK.IndicatorType.SimpleMovingAverage;
                        break;
                    case MATypes.Exponential:
                        maTypeTAS = M4.TASDK.IndicatorType.ExponentialMovingAverage;
                        break;
                    case MATypes.Smooth:
                        maTypeTAS = M4.TASDK.IndicatorType.SmoothedMovingAverage;
                        break;
                }
                M4.TASDK.Oscillator OscillatorInd = new Oscillator();
                // The library takes its arguments as periodK, slowing, periodD, which differs from
                // this method's parameter order.
                Recordset kd = OscillatorInd.StochasticOscillator(nav, rs, periodK, slowing, periodD, maTypeTAS);
                Field K = kd.GetField("K");
                Field D = kd.GetField("D");
                // Results are matched to bars by position. The M4 fields are numbered from 1, so
                // result record i + 1 goes to data.Data[i]; the result count must not exceed the
                // bar count.
                for(int i = 0; i < K.RecordCount; i++)
                {
                    TAIndicator ind = new TAIndicator()
                    {
                        Type = Indicators.StochasticOscillator,
                        Settings = new List<object>() { periodK, periodD, slowing },
                        Values = new List<object>() { K.Value(i + 1).Value, D.Value(i + 1).Value },
                        PaintLocation = IndicatorLocations.BelowChartRange_0_100
                    };
                    data.Data[i].AddIndicator(ind);
                }
            }
        }
    }
}
