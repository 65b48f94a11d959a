/*
 * Returns a cached or freshly computed technical indicator for one bar of an OHLC series, and
 * pulls external sunspot and Robinhood popularity series onto bars as indicators. GetIndicator
 * first looks for an indicator of the requested type and settings already stored on the bar. If
 * none is found, it unpacks the positional settings array, runs the matching calculation over the
 * whole series, and searches the same bar again. The Astro and Alternative helpers fetch remote
 * records and attach one indicator per bar, using a placeholder value where no record applies.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Brokers.APIConnectors;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    /// <summary>
    /// Technical Analysis
    /// </summary>
    public static partial class TA
    {

        /// <summary>
        /// Gets the bar via Common.GetBarAtIndex and returns null when that bar or its Indicators
        /// collection is null. Settings are positional and vary by type, so callers must pass them
        /// in the order each case reads them. Too few elements throws IndexOutOfRangeException
        /// before any calculation runs.
        /// </summary>
        public static TAIndicator GetIndicator(OHLCDataList data, int barIndex, Indicators type, params object[] settings)
        {
            var bar = Common.GetBarAtIndex(data, barIndex);

            if (bar != null && bar.Indicators != null)
            {
                // SequenceEqual compares settings one by one with Equals, so boxed types must
                // match exactly. For example, a stored int 14 and a requested long 14 compare
                // unequal, and the lookup misses. The BBRPC fallback below matches on the first
                // two settings only, so both sides need at least two.
                var existingIndicator = bar.Indicators.Values.FirstOrDefault(x => x != null && x.Type == type && x.Settings.SequenceEqual(settings));

                // Backwards compatibility
                if (existingIndicator == null && type == Indicators.BBRPC)
                    existingIndicator = bar.Indicators.Values.FirstOrDefault(x => x != null && x.Type == type && x.Settings[0].Equals(settings[0]) && x.Settings[1].Equals(settings[1]));

                // A hit returns the stored instance itself, not a copy, so changes to it show up
                // on the bar.
                if (existingIndicator != null)
                {
                    return existingIndicator;
                }
                else
                {
                    // Each case reads the settings by position and computes over the entire data
                    // list, not only barIndex. The result is found afterwards by the search below.
                    // Types with no case fall straight through to that search.
                    switch (type)
                    {
                        case Indicators.Trendlines:
                            double? trendwait = Convert.ToDouble(settings[0]);
                            double? TrendlinesSwingReversalSetting = Convert.ToDouble(settings[1]);

                            int? SensitivitySetting = Convert.ToInt32(settings[2]);

                            if (trendwait.HasValue && TrendlinesSwingReversalSetting.HasValue && SensitivitySetting.HasValue)
                                TA.SupportResistance.Trendlines(data, trendwait.Value, TrendlinesSwingReversalSetting.Value, SensitivitySetting.Value);

                            break;
                        case Indicators.ZigZag:
                            double? zwait = Convert.ToDouble(settings[0]);

                            if (zwait.HasValue)
                                TA.SupportResistance.ZigZagOC(data, zwait.Value);
                            break;
                        case Indicators.RollingRegression:
                            int? periodRR = Convert.ToInt32(settings[0]);
                            if (periodRR.HasValue)
                                TA.Trend.LinearRegressionK(data, periodRR.Value);
                            break;
                        case Indicators.ADXEMA:
                            int? periodADXEMA = Convert.ToInt32(settings[0]);
                            int? emaPeriod = Convert.ToInt32(settings[1]);
                            if (periodADXEMA.HasValue && emaPeriod.HasValue)
                                TA.Trend.ADXEMA(data, periodADXEMA.Value, emaPeriod.Value);
                            break;
                        case Indicators.ADXMedian:
                            int? periodADXMedian = Convert.ToInt32(settings[0]);
                            if (periodADXMedian.HasValue)
                                TA.Trend.ADXPastMedian(data, periodADXMedian.Value);
                            break;
                        case Indicators.ADX:
                            int? periodADX = Convert.ToInt32(settings[0]);
                            if (periodADX.HasValue)
                                TA.Trend.ADX(data, periodADX.Value);
                            break;
                        case Indicators.QuandlSunspots:
                            string quandlSunspots = settings[0] as string;
                            int? maPeriod = default(int?);
                            // The `as int?` cast only succeeds for a boxed int. Any other type, or
                            // a missing second element, leaves maPeriod null and the moving
                            // average is skipped.
                            if (settings.Count() > 1) maPeriod = settings[1] as int?;

                            // An empty or non-string first setting skips the fetch. The search
                            // below then usually finds nothing and returns null.
                            if (!string.IsNullOrEmpty(quandlSunspots))
                                Astro.SunspotsDaily(data, quandlSunspots, maPeriod);
                            break;
                        case Indicators.RobinhoodPopularity:
                            string robinhoodSymbol = settings[0] as string;
                            if (!string.IsNullOrEmpty(robinhoodSymbol))
                                Alternative.RobinhoodPopulatiry(data, robinhoodSymbol);
                            break;
                        case Indicators.RobinhoodPopularityCorrelation:
                            string robinhoodSymbolCorr = settings[0] as string;
                            if (!string.IsNullOrEmpty(robinhoodSymbolCorr))
                                Alternative.RobinhoodPopularityCorrelation(data, robinhoodSymbolCorr);
                            break;
                        case Indicators.StandardDeviation:
                            // `as PriceSource?` yields null unless the element is a boxed
                            // PriceSource, so passing an int here skips the calculation.
                            PriceSource? priceSourceStdev = settings[0] as PriceSource?;
                            int? stdevPeriod = Convert.ToInt32(settings[1]);

                            if (stdevPeriod.HasValue && priceSourceStdev.HasValue)
                                Volatility.StandardDeviationBB(data, stdevPeriod.Value, priceSourceStdev.Value);
                            break;
                        case Indicators.ParabolicSAR:
                            double? AF = Convert.ToDouble(settings[0]);
                            double? Max = Convert.ToDouble(settings[1]);
                            if (AF.HasValue && Max.HasValue)
                                Volatility.ParabolicSAR(data, AF.Value, Max.Value);
                            break;
                        case Indicators.StandardDeviationPercentage:
                            PriceSource? priceSourceStdev4 = settings[0] as PriceSource?;
                            int? stdevPeriod4 = Convert.ToInt32(settings[1]);

                            if (stdevPeriod4.HasValue && priceSourceStdev4.HasValue)
                                Volatility.StandardDeviationBBPercentage(data, stdevPeriod4.Value, priceSourceStdev4.Value);
                            break;
                        case Indicators.StandardDeviationCrossovers:
                            PriceSource? priceSourceStdev2 = settings[0] as PriceSource?;
                            int? barsBack2 = Convert.ToInt32(settings[1]);
                            int? bidLookback2 = Convert.ToInt32(settings[2]);

                            if (barsBack2.HasValue && bidLookback2.HasValue && priceSourceStdev2.HasValue)
                                Volatility.StandardDeviationBBCrossovers(data, barsBack2.Value, bidLookback2.Value, priceSourceStdev2.Value);
                            break;
                        case Indicators.N:
                            int? period = Convert.ToInt32(settings[0]);
                            if (period.HasValue)
                                TA.WayOfTheTurtle.N(data, period.Value);
                            break;
                        case Indicators.ATR:
                            int? periodATR = Convert.ToInt32(settings[0]);
                            if (periodATR.HasValue)
                                TA.AverageTrueRange.Simple(data, periodATR.Value);
                            break;
                        case Indicators.ATRFromPrice:
                            // Settings order is price source, multiplier, period, offset. The call
                            // below takes period before multiplier, so the positions differ from
                            // the argument order.
                            var priceSource = settings[0] as PriceSource?;
                            int? periodATRFP = Convert.ToInt32(settings[2]);
                            var multi = Convert.ToDouble(settings[1]);
                            var offset = Convert.ToInt32(settings[3]);
                            if (periodATRFP.HasValue && priceSource.HasValue)
                                TA.AverageTrueRange.FromPrice(data, periodATRFP.Value, multi, priceSource.Value, offset);
                            break;
                        case Indicators.RPC:
                            int? rprPeriod = Convert.ToInt32(settings[0]);
                            // The symbol and comparison series may be null after the `as` casts
                            // and are passed on unchanged. Only the period gates the call.
                            var rprSymb = settings[1] as string;
                            var rprDataObj = settings[2] as OHLCDataList;

                            if (rprPeriod.HasValue)
                                TA.RelativeChange.RelativePercentChange(data, rprPeriod.Value, rprSymb, rprDataObj);
                            break;
                        case Indicators.TASRPC:
                            int? smaPeriod = Convert.ToInt32(settings[0]);
                            int? rmsPeriod = Convert.ToInt32(settings[1]);
                            var tsasymb = settings[2] as string;
                            var tasdataObj = settings[3] as OHLCDataList;

                            if (smaPeriod.HasValue && rmsPeriod.HasValue)
                                TA.RelativeChange.TASRPC(data, smaPeriod.Value, rmsPeriod.Value, tsasymb, tasdataObj);
                            break;
                        case Indicators.TASROC:
                            int? smaPeriod3 = Convert.ToInt32(settings[0]);
                            int? rmsPeriod3 = Convert.ToInt32(settings[1]);
                            if (smaPeriod3.HasValue && rmsPeriod3.HasValue)
                                TA.RelativeChange.TASROC(data, smaPeriod3.Value, rmsPeriod3.Value);
                            break;
                        case Indicators.BBROC:
                            int? rocbbPeriod = Convert.ToInt32(settings[0]);

                            if (rocbbPeriod.HasValue)
                                TA.RelativeChange.ROCBB(data, rocbbPeriod.Value);
                            break;
                        case Indicators.BBRPC:
                            // BBRPC needs exactly three settings and a non-null comparison series.
                            // Otherwise nothing is computed, and the search below relies on an
                            // indicator computed earlier.
                            if (settings.Length == 3)
                            {
                                int? bbrprpc = Convert.ToInt32(settings[0]);
                                var symb = settings[1] as string;
                                var dataObj = settings[2] as OHLCDataList;

                                if (bbrprpc.HasValue && dataObj != null)
                                    TA.RelativeChange.BBRPC(data, bbrprpc.Value, symb, dataObj);
                            }
                            break;
                        case Indicators.MovingAverage:
                            PriceSource? priceSourceMA = settings[0] as PriceSource?;
                            int? smaPeriod2 = Convert.ToInt32(settings[1]);

                            if (smaPeriod2.HasValue && priceSourceMA.HasValue)
                                TA.MovingAverage.Simple(data, smaPeriod2.Value, priceSourceMA.Value);
                            break;
                        case Indicators.ExponentialMovingAverage:
                            PriceSource? priceSourceMAe = settings[0] as PriceSource?;
                            int? emaPeriod2 = Convert.ToInt32(settings[1]);

                            if (emaPeriod2.HasValue && priceSourceMAe.HasValue)
                                TA.MovingAverage.Exponential(data, emaPeriod2.Value, priceSourceMAe.Value);
                            break;
                        case Indicators.TASBoxes:
                            TA.TASMarketProfile.TASBoxesNew(data);
                            break;
                        case Indicators.TASTrend:
                            TA.TASMarketProfile.TASTrendArrow(data);
                            break;
                        case Indicators.TASBoxTrend:
                            // The first setting must be a boxed bool; anything else makes `.Value`
                            // throw InvalidOperationException. True selects the live variant and
                            // false the locked-in one.
                            if ((settings[0] as bool?).Value)
                                TA.TASMarketProfile.TASBoxesTrendLive(data);
                            else
                                TA.TASMarketProfile.TASBoxesTrendLockedIn(data);
                            break;
                        case Indicators.TASBreadth:
                            var massetoption = settings[0] as MarketIndex?;
                            if (massetoption.HasValue)
                                TA.TASMarketProfile.TASBreadthFromServers(data, massetoption.Value);
                            break;
                        case Indicators.RSI:
                            PriceSource? priceSource2 = settings[0] as PriceSource?;
                            int? rsiPeriod2 = Convert.ToInt32(settings[1]);

                            if (rsiPeriod2.HasValue && priceSource2.HasValue)
                                TA.RelativeStrength.RSI(data, priceSource2.Value, rsiPeriod2.Value);
                            break;
                        case Indicators.NCS:
                            TA.NCS.Calculate(data);

                            break;
                        case Indicators.StratA1Divergency:
                            // A new A1Divergence is built on every cache miss, so no state carries
                            // over between calls.
                            var a1div = new Misc.A1Divergence();
                            a1div.Calculate(data);
                            break;

                        case Indicators.OscillatorOnChange:
                            // Settings are read in the order sensitivity, source, smoother,
                            // source, smoother, source. The call below reorders them to
                            // sensitivity, smoother3, smoother1, then sources 1, 5, 3.
                            int? sensitivity = Convert.ToInt32(settings[0]);
                            PriceSource? priceSrc1 = settings[1] as PriceSource?;
                            int? smoother1 = Convert.ToInt32(settings[2]);
                            PriceSource? priceSrc3 = settings[3] as PriceSource?;
                            int? smoother3 = Convert.ToInt32(settings[4]);
                            PriceSource? priceSrc5 = settings[5] as PriceSource?;

                            if (priceSrc1.HasValue && sensitivity.HasValue && priceSrc5.HasValue
                                && smoother3.HasValue && smoother1.HasValue && priceSrc3.HasValue)
                            {
                                TA.Oscillators.OscillatorOnChange(data, sensitivity.Value, smoother3.Value, smoother1.Value,
                                    priceSrc1.Value, priceSrc5.Value, priceSrc3.Value);
                            }
                            break;
                        case Indicators.PriceOscillator:
                            int? smoothing = Convert.ToInt32(settings[0]);
                            PriceSource? priceSrc21 = settings[1] as PriceSource?;
                            int? smoother12 = Convert.ToInt32(settings[2]);
                            PriceSource? priceSrc32 = settings[3] as PriceSource?;

                            if (priceSrc21.HasValue && smoother12.HasValue && priceSrc32.HasValue && smoothing.HasValue)
                            {
                                // Arguments are passed in the order smoother12, smoothing,
                                // priceSrc32, priceSrc21, which is not the order the settings were
                                // read.
                                TA.Oscillators.PriceOscillator(data, smoother12.Value, smoothing.Value, priceSrc32.Value, priceSrc21.Value);
                            }
                            break;
                        case Indicators.StochasticOscillator:
                            int? lookback = Convert.ToInt32(settings[0]);//kperiod
                            int? dperiod = Convert.ToInt32(settings[1]);
                            int? smooth = Convert.ToInt32(settings[2]); //slowing
                            // The fourth setting must be a boxed MATypes value, or the calculation
                            // is skipped.
                            MATypes? mA = settings[3] as MATypes?;

                            if (lookback.HasValue && dperiod.HasValue && smooth.HasValue && mA.HasValue)
                            {
                                TA.Oscillators.StochasticOscillatorBB(data, lookback.Value, dperiod.Value, smooth.Value, mA.Value);
                            }
                            break;
                    }

                    // Repeats the exact-settings search on the same bar. Null comes back when the
                    // calculation stored settings that differ from the request, for example by
                    // element type or count, or when it stored nothing for this bar.
                    var returnValue = bar.Indicators.Values.FirstOrDefault(x => x != null && x.Type == type && x.Settings.SequenceEqual(settings));
                    return returnValue;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Holds the sunspot loader that maps dated Quandl records onto bars.
        /// </summary>
        public static class Astro
        {
            /// <summary>
            /// Fetches sunspot records for the span of the series and optionally appends a moving
            /// average of their first value. Every bar then receives either the latest record dated
            /// at or before it, or a placeholder. The data list must be non-empty, since Min and
            /// Max on an empty sequence throw.
            /// </summary>
            public static void SunspotsDaily(OHLCDataList data, string config, int? maPeriod = null)
            {
                // The date range runs from the earliest to the latest bar date, so one request
                // covers the whole series.
                var sunspot = APIConnector.Quandl.Astro.GetSunspots(config, data.Data.Min(x => x.Date), data.Data.Max(x => x.Date), new LogMessenger("QUANDL"));

                // The PriceChartSettings instance is used only for its color values.
                var d = new PriceChartSettings();
                var maResult = new List<decimal>();
                if (maPeriod.HasValue && sunspot != null)
                {
                    // The first value of each record is unboxed straight to decimal, so it must be
                    // a boxed decimal. maResult is then read by position and needs at least as
                    // many entries as there are records.
                    maResult = MovingAverage.ExtractMA(sunspot.Select(x => (decimal)x.Values[0]).ToList(), maPeriod.Value);
                    int i = 0;
                    foreach (var r in sunspot)
                    {
                        // Each record gains the average as a third value, two more colors and
                        // maPeriod as an extra setting. This makes its settings match a request
                        // made with both config and period.
                        r.Values.Add(maResult[i]);
                        r.ValueColors.Add(d.MA50Color);
                        r.ValueColors.Add(d.MA50Color);
                        r.Settings.Add(maPeriod);
                        i++;
                    }
                }

                // A null or empty fetch leaves every bar untouched: no placeholders are added.
                if (sunspot != null && sunspot.Any())
                {
                    foreach (var bar in data.Data)
                    {
                        // Values[1] holds the record's date. LastOrDefault takes the last
                        // qualifying record in list order, which is the nearest earlier one only
                        // when the list is in date order. Several bars can receive the same record
                        // instance.
                        var correspondingIndi = sunspot.LastOrDefault(x => (DateTime)x.Values[1] <= bar.Date);

                        // The existing-indicator check compares full settings. The else branch
                        // therefore runs both when no record precedes the bar and when the bar
                        // already holds a sunspot indicator with these settings.
                        if (correspondingIndi != null && !bar.Indicators.Values.Any(x => x.Type == Indicators.QuandlSunspots && x.Settings.SequenceEqual(correspondingIndi.Settings)))
                        {
                            bar.AddIndicator(correspondingIndi);
                        }
                        else
                        {
                            // The placeholder carries -1 as its value and the bar's own date, with
                            // three colors regardless of maPeriod. Its settings start with config,
                            // mirroring the request GetIndicator searches for.
                            var indi = new TAIndicator()
                            {
                                Type = Indicators.QuandlSunspots,
                                ValueColors = new List<Color>()
                                {
                                    d.EMA20Color,
                                    d.MA50Color,
                                    d.MA50Color
                                },
                                Settings = new List<object>()
                            {
                                config
                            },
                                Values = new List<object>()
                            {
                                -1,
                                bar.Date
                            },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };

                            // With a period, the placeholder also gets a -1 average and the period
                            // as a second setting. This keeps its shape and settings equal to
                            // those of an averaged record.
                            if (maPeriod.HasValue)
                            {
                                indi.Values.Add(-1);
                                indi.Settings.Add(maPeriod);
                            }

                            bar.AddIndicator(indi);
                        }
                    }
                }
            }
        }

        public static partial class Alternative
        {
            /// <summary>
            /// Fetches Robintrack popularity records for a symbol and attaches one to each bar, the
            /// latest record dated at or before it, or a placeholder otherwise. Nothing is attached
            /// when the fetch is null or empty.
            /// </summary>
            public static void RobinhoodPopulatiry(OHLCDataList data, string symbol)
            {
                var robinhoodPopularity = APIConnector.Robintrack.GetRobinhoodPopularity(symbol, new LogMessenger("Robintrack"));

                var d = new PriceChartSettings();
                if (robinhoodPopularity != null && robinhoodPopularity.Any())
                {
                    foreach (var bar in data.Data)
                    {
                        // Values[1] is cast to DateTime, so every record must carry its date
                        // there. As with sunspots, list order decides which qualifying record is
                        // last.
                        var correspondingIndi = robinhoodPopularity.LastOrDefault(x => (DateTime)x.Values[1] <= bar.Date);

                        // Unlike the sunspot loader, this check looks only at the type. A bar with
                        // any popularity indicator, whatever the symbol, goes to the placeholder
                        // branch.
                        if (correspondingIndi != null && !bar.Indicators.Values.Any(x => x.Type == Indicators.RobinhoodPopularity))
                        {
                            bar.AddIndicator(correspondingIndi);
                        }
                        else
                        {
                            // The placeholder holds the value 1, the bar's date, a single color
                            // and the symbol as its only setting. GetIndicator matches it only
                            // when called with just that symbol.
                            var indi = new TAIndicator()
                            {
                                Type = Indicators.RobinhoodPopularity,
                                ValueColors = new List<System.Windows.Media.Color>()
                                {
                                    d.MA50Color
                                },
                                Settings = new List<object>()
                            {
                                symbol
                            },
                                Values = new List<object>()
                            {
                                1,
                                bar.Date
                            },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };
                            bar.AddIndicator(indi);
                        }
                    }
                }
            }
        }
    }
}
