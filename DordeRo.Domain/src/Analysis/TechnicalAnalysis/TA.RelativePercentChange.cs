/*
 * Derives relative-performance and related indicators and attaches them to bars as TAIndicator
 * entries, mostly in panes below the chart. Rate-of-change values come either from an external ROC
 * routine (ROCBB) or from averaging several percent changes of the close (TASROC). TASRPC and
 * BBRPC read those stored values back from a symbol's bars and from the benchmark bar with the
 * same date, and store their rounded difference. So TASROC or ROCBB must already have run on both
 * lists with the same settings. TASROCNew and TASRPCNew instead return one number for the latest
 * bar without touching any bar. RSI, NCS and TASBoxes hand the bars to external calculators and
 * attach the results.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public class RelativeChange
        {
            /// <summary>
            /// For each bar at least length bars in, divides the symbol's percent change in open
            /// over length bars by the benchmark's change over the same two dates. Example: symbol
            /// open 100 to 110 gives 10, benchmark 200 to 210 gives 5, so the stored value is 10 /
            /// 5 = 2. Every other bar gets a 0 entry, so each bar ends up with exactly one RPC
            /// indicator.
            /// </summary>
            public static void RelativePercentChange(OHLCDataList data, int length, string benchmarkSymbol, OHLCDataList benchmarkData)
            {
                foreach (OHLCEntry _bar in data.Data)
                {
                    // data.Data is indexed by BarIndex, so this relies on each bar's BarIndex
                    // equalling its position in the list.
                    if (_bar.BarIndex >= length)
                    {
                        var prevBar = data.Data[_bar.BarIndex - length];
                        var curBar = _bar;

                        // Benchmark bars are found by exact date rather than by index, because the
                        // two lists need not have the same bars; a date missing from either end
                        // sends the bar to the 0 branch.
                        var prevBenchBar = Common.GetExactBarByDate(prevBar.Date, benchmarkData);
                        var curBenchBar = Common.GetExactBarByDate(curBar.Date, benchmarkData);
                        if (prevBenchBar != null && curBenchBar != null)
                        {
                            double sROC = ((double)curBar.Open - (double)prevBar.Open) / (double)prevBar.Open * 100;
                            double bROC= ((double)curBenchBar.Open - (double)prevBenchBar.Open) / (double)prevBenchBar.Open * 100;
                            var result = Math.Round(sROC / bROC, 2);
                            var indicator = new TAIndicator()
                            {
                                Type = Indicators.RPC,
                                Settings = new List<object>() { length, benchmarkSymbol },
                                Values = new List<object>() { result },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            _bar.AddIndicator(indicator);
                        }
                        else
                        {
                            // This 0 and the one below are boxed as int, while computed results
                            // are boxed doubles, so readers of Values can meet either type.
                            var indicator = new TAIndicator()
                            {
                                Type = Indicators.RPC,
                                Settings = new List<object>() { length, benchmarkSymbol },
                                Values = new List<object>() { 0 },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            _bar.AddIndicator(indicator);
                        }
                    }
                    else
                    {
                        var indicator = new TAIndicator()
                        {
                            Type = Indicators.RPC,
                            Settings = new List<object>() { length, benchmarkSymbol },
                            Values = new List<object>() { 0 },
                            PaintLocation = IndicatorLocations.BelowChartNoRange,
                        };
                        _bar.AddIndicator(indicator);
                    }
                }
            }
            /// <summary>
            /// For each bar, subtracts the benchmark's stored TASROC value (read from the benchmark
            /// bar with the same date) from the symbol's own stored TASROC value. Both values are
            /// looked up with the same length and lookback, so TASROC must have been run on both
            /// lists with those settings first. Example: 3.4 minus 1.25 is stored as 2.15.
            /// </summary>
            public static void TASRPC(OHLCDataList data, int length, int lookback, string benchmarkSymbol, OHLCDataList benchmarkData)
            {
                foreach (OHLCEntry _bar in data.Data)
                {
                    var benchBar = Common.GetExactBarByDate(_bar.Date, benchmarkData);
                    if (benchBar != null)
                    {
                        // The settings array is passed to the lookup together with the indicator
                        // type and bar index, so only a TASROC entry built with these length and
                        // lookback values is wanted.
                        var sTasROC = IndicatorROC.Parse(GetIndicator(data, _bar.BarIndex, Indicators.TASROC, new object[] { length, lookback }));
                        var bTasROC = IndicatorROC.Parse(GetIndicator(benchmarkData, benchBar.BarIndex, Indicators.TASROC, new object[] { length, lookback }));

                        // A null or NaN on either side yields 0 rather than a partial difference.
                        if (sTasROC != null && !double.IsNaN(sTasROC.Value) && bTasROC != null && !double.IsNaN(bTasROC.Value))
                        {
                            var result = Math.Round(sTasROC.Value - bTasROC.Value, 2);
                            var indicator = new TAIndicator()
                            {
                                Type = Indicators.TASRPC,
                                Settings = new List<object>() { length, lookback, benchmarkSymbol },
                                Values = new List<object>() { result },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            _bar.AddIndicator(indicator);
                        }
                        else
                        {
                            var indicator = new TAIndicator()
                            {
                                Type = Indicators.TASRPC,
                                Settings = new List<object>() { length, lookback, benchmarkSymbol },
                                Values = new List<object>() { 0 },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            _bar.AddIndicator(indicator);
                        }
                    }
                    else
                    {
                        var indicator = new TAIndicator()
                        {
                            Type = Indicators.TASRPC,
                            Settings = new List<object>() { length, lookback, benchmarkSymbol },
                            Values = new List<object>() { 0 },
                            PaintLocation = IndicatorLocations.BelowChartNoRange,
                        };
                        _bar.AddIndicator(indicator);
                    }
                }
            }
            /// <summary>
            /// Computes a rate of change of the close over length bars with the external ROC
            /// routine and stores entry i on bar i as BBROC. Of the series built here, only CLOSE
            /// is used.
            /// </summary>
            public static void ROCBB(OHLCDataList data, int length)
            {
                var DATES = new EvvaVex.BB.Util.DateTimeList(data.Data.Select(x => x.Date).ToList());
                var OPEN = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Open).ToList(), DATES);
                var HIGH = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.High).ToList(), DATES);
                var LOW = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Low).ToList(), DATES);
                var CLOSE = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Close).ToList(), DATES);
                var VOLUME = new EvvaVex.BB.TimeSeries(data.Data.Select(x => Convert.ToDouble(x.Volume)).ToList(), DATES);
                // The output is assumed to line up with data.Data from index 0, because the loop
                // below pairs them by position.
                var result = EvvaVex.BB.TA.Indicator.ROC(CLOSE, length);
                for (int i = 0; i < result.Count; i++)
                {
                    var indicator = new TAIndicator()
                    {
                        Type = Indicators.BBROC,
                        Settings = new List<object>() { length },
                        Values = new List<object>() { result[i] },
                        PaintLocation = IndicatorLocations.BelowChartNoRange,
                    };
                    data.Data[i].AddIndicator(indicator);
                }
            }

            /// <summary>
            /// For each bar, averages lookBack percent changes of the close, each measured over
            /// length bars, sliding back one bar at a time. Example: lookBack 5, length 2 and
            /// BarIndex 10 use the pairs (10,8), (9,7), (8,6), (7,5) and (6,4). Bars before the
            /// threshold get 0.
            /// </summary>
            public static void TASROC(OHLCDataList data, int length, int lookBack)
            {
                foreach (OHLCEntry _bar in data.Data)
                {
                    // Reset for each bar, so sums never carry over between bars.
                    double total = 0;
                    // With BarIndex equal to lookBack + length, the oldest bar read is at index 1,
                    // so every pair in the window falls inside the list.
                    if (_bar.BarIndex >= lookBack + length)
                    {
                        for (int i = 0; i < lookBack; i++)
                        {
                            var currBar = Common.GetBarAtIndex(data, _bar.BarIndex - i);
                            var prevBar = Common.GetBarAtIndex(data, currBar.BarIndex - length);
                            // A pair with a missing bar adds nothing to total but still counts in
                            // the lookBack divisor below.
                            if (currBar != null && prevBar != null)
                            {
                                total += (((double)currBar.Close - (double)prevBar.Close) / (double)prevBar.Close * 100);
                            }
                        }
                        // The divisor is lookBack, the number of changes summed. Example: changes
                        // summing to 12 with lookBack 5 and length 2 give 12 / 5 = 2.4.
                        var result = total / lookBack;
                        var indicator = new TAIndicator()
                        {
                            Type = Indicators.TASROC,
                            Settings = new List<object>() { length, lookBack },
                            Values = new List<object>() { result },
                            PaintLocation = IndicatorLocations.BelowChartNoRange,
                        };
                        _bar.AddIndicator(indicator);
                    }
                    else
                    {
                        var indicator = new TAIndicator()
                        {
                            Type = Indicators.TASROC,
                            Settings = new List<object>() { length, lookBack },
                            Values = new List<object>() { 0 },
                            PaintLocation = IndicatorLocations.BelowChartNoRange,
                        };
                        _bar.AddIndicator(indicator);
                    }
                }
            }


            /// <summary>
            /// Works like TASRPC but reads BBROC values stored by ROCBB with the same length. It
            /// checks only for null, so NaN values pass into the difference.
            /// </summary>
            public static void BBRPC(OHLCDataList data, int length, string benchmarkSymbol, OHLCDataList benchmarkData)
            {
                foreach (OHLCEntry _bar in data.Data)
                {
                    var benchBar = Common.GetExactBarByDate(_bar.Date, benchmarkData);
                    if (benchBar != null)
                    {
                        var sTasROC = IndicatorROC.Parse(GetIndicator(data, _bar.BarIndex, Indicators.BBROC, new object[] { length }));
                        var bTasROC = IndicatorROC.Parse(GetIndicator(benchmarkData, benchBar.BarIndex, Indicators.BBROC, new object[] { length }));

                        if (sTasROC != null && bTasROC != null)
                        {
                            var result = Math.Round(sTasROC.Value - bTasROC.Value, 2);
                            var indicator = new TAIndicator()
                            {
                                Type = Indicators.BBRPC,
                                Settings = new List<object>() { length, benchmarkSymbol },
                                Values = new List<object>() { result },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            _bar.AddIndicator(indicator);
                        }
                        else
                        {
                            var indicator = new TAIndicator()
                            {
                                Type = Indicators.BBRPC,
                                Settings = new List<object>() { length, benchmarkSymbol },
                                Values = new List<object>() { 0 },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            _bar.AddIndicator(indicator);
                        }
                    }
                    else
                    {
                        var indicator = new TAIndicator()
                        {
                            Type = Indicators.BBRPC,
                            Settings = new List<object>() { length, benchmarkSymbol },
                            Values = new List<object>() { 0 },
                            PaintLocation = IndicatorLocations.BelowChartNoRange,
                        };
                        _bar.AddIndicator(indicator);
                    }
                }
            }

            /// <summary>
            /// Returns the latest bar's TASROCNew for the symbol minus that of the benchmark,
            /// rounded to two places. Example: 4.0 and 1.5 give 2.5. A benchmark value of exactly 0
            /// returns 0 instead of the symbol's own value.
            /// </summary>
            public static double TASRPCNew(OHLCDataList data, int length, string benchmarkSymbol, OHLCDataList benchmarkData)
            {
                double tasROC = TASROCNew(data, length);
                double tasROCBenchmark = TASROCNew(benchmarkData, length);
                if (tasROCBenchmark != 0)
                {
                    var result = Math.Round(tasROC - tasROCBenchmark, 2);
                    return result;
                }
                return 0;
            }
            /// <summary>
            /// Starting from the last bar, takes up to five back-to-back percent changes of the
            /// close, each spanning length bars, and returns their average. Example: length 3 and
            /// last index 20 use the pairs (20,17), (17,14), (14,11), (11,8) and (8,5). Null or
            /// empty data returns 0.
            /// </summary>
            public static double TASROCNew(OHLCDataList data, int length)
            {
                var colors = new List<double>();
                if (data != null && data.Data.Count > 0)
                {
                    // The start is the BarIndex of the bar that GetBarAtIndex returns for Count -
                    // 1, not the count itself.
                    var currentBarIndex = Common.GetBarAtIndex(data, data.Data.Count - 1).BarIndex;
                    for (int i = 0; i < 5; i++)
                    {
                        var currBar = Common.GetBarAtIndex(data, currentBarIndex);
                        var prevBar = Common.GetBarAtIndex(data, currentBarIndex - length);
                        // Moving back by length makes each window end where the previous one
                        // began, so the windows never overlap.
                        currentBarIndex -= length;
                        if (prevBar != null && currBar != null)
                        {
                            var result = (((double)currBar.Close - (double)prevBar.Close) / (double)prevBar.Close * 100);
                            colors.Add(result);
                        }
                        else { break; }
                    }
                    if (colors.Count > 0)
                    {
                        return colors.Average();
                    }
                    return 0;
                }
                return 0;
            }
        }

        public static class RelativeStrength
        {
            /// <summary>
            /// Runs the external RSI routine on the close series and attaches result i to bar i.
            /// source is only recorded in Settings; the calculation always uses CLOSE.
            /// </summary>
            public static void RSI(OHLCDataList data, PriceSource source, int period)
            {
                var DATES = new EvvaVex.BB.Util.DateTimeList(data.Data.Select(x => x.Date).ToList());
                var OPEN = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Open).ToList(), DATES);
                var HIGH = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.High).ToList(), DATES);
                var LOW = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Low).ToList(), DATES);
                var CLOSE = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Close).ToList(), DATES);
                var VOLUME = new EvvaVex.BB.TimeSeries(data.Data.Select(x => Convert.ToDouble(x.Volume)).ToList(), DATES);
                var result = EvvaVex.BB.TA.Indicator.RSI(CLOSE, period);

                // i advances in step with the foreach, so the result must hold at least one entry
                // per bar.
                int i = 0;
                foreach (var _bar in data.Data)
                {
                    var indicator = new TAIndicator()
                    {
                        Type = Indicators.RSI,
                        Settings = new List<object>() { source, period },
                        Values = new List<object>() { result[i] },
                        PaintLocation = IndicatorLocations.BelowChartNoRange,
                    };
                    _bar.AddIndicator(indicator);
                    i++;
                }
            }
        }

        public static class NCS
        {
            /// <summary>
            /// Copies each bar into the NCS calculator's own entry type, runs it once over the
            /// whole list, and stores each entry's Signals on the matching bar for the main chart.
            /// A null result leaves the bars without any NCS indicator.
            /// </summary>
            public static void Calculate(OHLCDataList data)
            {
                var dataNCS = new List<Indicator.NCS.Data.OHLCEntry>();

                foreach (var bar in data.Data)
                {
                    var dataBar = new Indicator.NCS.Data.OHLCEntry(bar.Date, bar.Open, bar.High, bar.Low, bar.Close, (double)bar.Volume);
                    dataNCS.Add(dataBar);
                }

                var ncs = new Indicator.NCS.NCS();
                var result = ncs.Calculate(dataNCS);

                if (result != null)
                {
                    // The loop bound is data.Data.Count, so result is indexed as if it holds one
                    // entry per input bar in the same order.
                    for (int i = 0; i < data.Data.Count; i++)
                    {
                        var dataBar = result[i];
                        var indicator = new TAIndicator()
                        {
                            Type = Indicators.NCS,
                            Settings = new List<object>(),
                            Values = new List<object>() { dataBar.Signals },
                            PaintLocation = IndicatorLocations.MainChart,
                        };
                        data.Data[i].AddIndicator(indicator);
                    }
                }
            }
        }

        public static partial class TASMarketProfile
        {
            private static int retries = 0;
            private static bool detailsReceived;

            /// <summary>
            /// Computes a box (top, point of control, bottom) for each bar of the main timeframe
            /// with one JalraRix instance for the symbol, and draws them on the main chart.
            /// </summary>
            public static void TASBoxes(Inheritance.IInstrument dataSet)
            {
                // One instance serves every bar, so each bar is handed to it in list order
                // together with its BarIndex.
                var TM = new JalraRix.NET.JalraRix(dataSet.Symbol);
                var settings = new PriceChartSettings();
                foreach (OHLCEntry _bar in dataSet.MainTFData.Data)
                {
                    var data = new JalraRix.NET.Data.OHLCEntry(_bar.Date, _bar.Open, _bar.High, _bar.Low, _bar.Close, (double)_bar.Volume);
                    var result = TM.GetTASBoxForOHLC(data, _bar.BarIndex);
                    // Settings is empty because no parameters go into the box calculation; the
                    // three values are kept in the same order as the three colors.
                    var indicator = new TAIndicator()
                    {
                        Type = Indicators.TASBoxes,
                        Settings = new List<object>() { },
                        Values = new List<object>() { result.Top, result.PoC, result.Bot },
                        ValueColors = new List<System.Windows.Media.Color>() { settings.TASBoxTopColor, settings.TASBoxPoCColor, settings.TASBoxBotColor },
                        PaintLocation = IndicatorLocations.MainChartNoRisers,
                    };
                    _bar.AddIndicator(indicator);
                }
            }
        }

    }
}
