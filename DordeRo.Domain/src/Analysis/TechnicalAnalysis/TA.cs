/*
 * Builds the catalogue of chart indicators offered for selection, and turns an indicator request
 * made by bar date into one made by bar index. GetSupportedIndis constructs a fresh list of
 * containers on each call. Each container pairs a TAIndicator template with a display name and a
 * map of setting labels to types. In every entry the positional Settings list holds one default
 * per IndicatorSettings entry, in the same order, and each default's boxed type matches the
 * declared type. The date-based GetIndicator finds the matching or nearest earlier bar, then
 * passes its BarIndex to the GetIndicator overload that takes an index, forwarding the type and
 * settings unchanged.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    //Just some global indicator functions
    public static partial class TA
    {
        /// <summary>
        /// Returns 21 indicator templates, built fresh on each call, so a caller can edit one
        /// entry's Settings or Values without touching any other call's list. Within an entry,
        /// Settings holds positional defaults whose count and order follow IndicatorSettings.
        /// Values holds one zero per output slot, and ValueColors holds the colors the entry paints
        /// with. The counts of Values and ValueColors differ between entries, so nothing here pairs
        /// them one to one.
        /// </summary>
        public static List<IndicatorContainer> GetSupportedIndis()
        {
            // A new PriceChartSettings instance is made only so its color properties can be read.
            // No other member of it is used in this method.
            var settings = new Data.PriceChartSettings();
            // Entries are appended in a fixed order, and callers receive them in that same order.
            var list = new List<IndicatorContainer>();

            // Rolling regression takes a single default, a lookback of 20. It reserves two output
            // slots but has one color.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.RollingRegression,
                    Settings = new List<object>() { 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0
                                        }
                },
                Name = "Rolling Linear Regression",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Lookback", typeof(int) }
                }
            });

            // The two defaults of 20 are, in order, the Length and the EMA Period. Three zero
            // slots are reserved for the outputs.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ADXEMA,
                    Settings = new List<object>() { 20, 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0, 0
                                        }
                },
                Name = "ADX Exponential Moving Average",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Length", typeof(int) },
                    { "EMA Period", typeof(int) }
                }
            });

            // The ADX median has one Length default of 20 and reserves three output slots, like
            // the entries on either side.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ADXMedian,
                    Settings = new List<object>() { 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0, 0
                                        }
                },
                Name = "ADX Median",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Length", typeof(int) }
                }
            });

            // Plain ADX has the same shape as the ADX median: a Length of 20, three slots and one
            // color.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ADX,
                    Settings = new List<object>() { 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0, 0
                                        }
                },
                Name = "ADX",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Length", typeof(int) }
                }
            });

            // The first default is the enum value PriceSource.Close, boxed as a PriceSource so
            // that it matches the declared typeof(PriceSource). It is followed by a Length of 20
            // and a single output slot.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.StandardDeviation,
                    Settings = new List<object>() { PriceSource.Close, 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "Standard Deviation",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Price source", typeof(PriceSource) },
                    { "Length", typeof(int) }
                }
            });

            // This entry has the same settings shape as Standard Deviation, a price source and
            // then a length, but a different Type. That Type is what tells the two entries apart.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.StandardDeviationPercentage,
                    Settings = new List<object>() { PriceSource.Close, 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "Standard Deviation Percentage",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Price source", typeof(PriceSource) },
                    { "Length", typeof(int) }
                }
            });

            // There are three defaults: the source, then the length of the first standard
            // deviation (20), then the length of the second (14). The two slots line up with the
            // two colors, MA20Color and MA50Color.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.StandardDeviationCrossovers,
                    Settings = new List<object>() { PriceSource.Close, 20, 14 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color, settings.MA50Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0
                                        }
                },
                Name = "Standard Deviation Crossovers",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Price source", typeof(PriceSource) },
                    { "Length 1st stdev", typeof(int) },
                    { "Length 2nd stdev", typeof(int) },
                }
            });

            // The Type is the enum member N, and its single Length default is 14.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.N,
                    Settings = new List<object>() { 14 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "N (Way of the turtle)",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Length", typeof(int) }
                }
            });

            // ATR takes one Length of 14 and is colored with ATRColor rather than MA20Color.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ATR,
                    Settings = new List<object>() { 14 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.ATRColor
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "ATR",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Length", typeof(int) }
                }
            });

            // This is painted on MainChart, not below the chart. Its four defaults are Close,
            // 1.0D, 14 and 0, in the order source, multiplier, length, bar delay. The D suffix
            // boxes the multiplier as a double, matching typeof(double). A bare 1 would box as
            // Int32 instead. There are two slots, both painted with ATRColor.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ATRFromPrice,
                    Settings = new List<object>() { PriceSource.Close, 1.0D, 14, 0 },
                    PaintLocation = IndicatorLocations.MainChart,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.ATRColor, settings.ATRColor
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0
                                        }
                },
                Name = "ATR From Price",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Source price", typeof(PriceSource) },
                    { "ATR multiplier", typeof(double) },
                    { "Length", typeof(int) },
                    { "Bar Delay", typeof(int) }
                }
            });

            // The Type is BBROC while the display Name is "ROC". Only the Name text is shown to
            // users. The single Length default is 14.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.BBROC,
                    Settings = new List<object>() { 14 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.ATRColor
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "ROC",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Length", typeof(int) }
                }
            });

            // The moving average is painted on MainChart. Its defaults, a source of Close and a
            // period of 20, follow the order of its IndicatorSettings keys.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.MovingAverage,
                    Settings = new List<object>() { PriceSource.Close, 20 },
                    PaintLocation = IndicatorLocations.MainChart,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "Moving Average",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Price source", typeof(PriceSource) },
                    { "Period", typeof(int) }
                }
            });

            // The defaults are in IndicatorSettings order: price source, then period.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ExponentialMovingAverage,
                    Settings = new List<object>() { PriceSource.Close, 20 },
                    PaintLocation = IndicatorLocations.MainChart,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.MA20Color
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "Exponential Moving Average",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Price source", typeof(PriceSource) },
                    { "Period", typeof(int) }
                }
            });

            // TAS Boxes takes no settings at all. Settings and IndicatorSettings are both empty,
            // so their counts still match at zero. Its three slots sit beside three colors, read
            // from the top, PoC and bottom box color properties in that order.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.TASBoxes,
                    Settings = new List<object>() { },
                    PaintLocation = IndicatorLocations.MainChartNoRisers,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.TASBoxTopColor, settings.TASBoxPoCColor, settings.TASBoxBotColor
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0, 0, 0
                                        }
                },
                Name = "TAS Boxes",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                }
            });

            // The single default is the bool false. It is boxed as Boolean to match typeof(bool),
            // and the key's own label states what each value means. This entry is painted at
            // MainChartUpDownArrows.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.TASBoxTrend,
                    Settings = new List<object>() { false },
                    PaintLocation = IndicatorLocations.MainChartUpDownArrows,
                    ValueColors = new List<System.Windows.Media.Color>()
                                        {
                                            settings.ATRColor
                                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                                        {
                                            0
                                        }
                },
                Name = "TAS Trend (based on TAS Boxes)",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Live trend (true = updates live, false = locked in)", typeof(bool) }
                }
            });

            // RSI defaults to Close and a period of 20, in IndicatorSettings order. It is colored
            // with LineColor.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.RSI,
                    Settings = new List<object>() { PriceSource.Close, 20 },
                    PaintLocation = IndicatorLocations.BelowChartNoRange,
                    ValueColors = new List<System.Windows.Media.Color>()
                        {
                            settings.LineColor
                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                        {
                            0
                        }
                },
                Name = "RSI",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Price source", typeof(PriceSource) },
                    { "Period", typeof(int) }
                }
            });

            // The defaults are in IndicatorSettings order: period and price source of the fast EMA,
            // then of the slow EMA.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.PriceOscillator,
                    Settings = new List<object>() { 20, PriceSource.Close, 20, PriceSource.Close },
                    PaintLocation = IndicatorLocations.MainChart,
                    ValueColors = new List<System.Windows.Media.Color>()
                        {
                            settings.EMA200Color
                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                        {
                            0
                        }
                },
                Name = "Price Oscillator (EMA Difference (monetary value))",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Period fast EMA", typeof(int) },
                    { "Price source fast EMA", typeof(PriceSource) },
                    { "Period slow EMA", typeof(int) },
                    { "Price source slow EMA", typeof(PriceSource) }
                }
            });

            // The four defaults carry inline labels. The fourth is an MATypes enum value, which
            // matches the declared typeof(MATypes). Six zero slots are reserved but only two
            // colors are given, the K and D colors. The paint location is the fixed 0–100 range
            // below the chart.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.StochasticOscillator,
                    Settings =
                        new List<object>()
                            { 10/*StoLine*/, 8/*StoDLine*/, 3/*StoDSlowingPeriod*/, MATypes.Smooth/*StoDMAType*/},
                    PaintLocation = IndicatorLocations.BelowChartRange_0_100,
                    ValueColors = new List<System.Windows.Media.Color>()
                        {
                            settings.StochColorK,
                            settings.StochColorD
                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                        {
                            0,0, 0, 0, 0,0
                        }
                },
                Name = "Stochastic Oscillator",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Period K", typeof(int) },
                    { "Period D", typeof(int) },
                    { "Slowing", typeof(int) },
                    { "MA Type", typeof(MATypes) }
                }
            });

            // Zig zag takes one double, a swing percentage of 1.0. The D suffix keeps it boxed as
            // a double. Two output slots share one color.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ZigZag,
                    Settings = new List<object>() { 1.0D },
                    PaintLocation = IndicatorLocations.MainChartHighDiamonds,
                    ValueColors = new List<System.Windows.Media.Color>()
                        {
                            settings.EMA50Color
                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                        {
                            0, 0
                        }
                },
                Name = "Zig Zag Pivots",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Swing %", typeof(double) }
                }
            });

            // The defaults are two doubles, the pivot swing % and the margin %, both 1.0, followed
            // by an int lookback of 50. Their order must stay in line with the three
            // IndicatorSettings keys.
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.Trendlines,
                    Settings = new List<object>() { 1.0D, 1.0D, 50 },
                    PaintLocation = IndicatorLocations.MainChart,
                    ValueColors = new List<System.Windows.Media.Color>()
                        {
                            settings.EMA5Color
                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                        {
                            0, 0
                        }
                },
                Name = "Trendlines",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Pivot swing %", typeof(double) },
                    { "Margin of error around pivot %", typeof(double) },
                    { "Lookback", typeof(int) }
                }
            });

            // Both defaults are doubles: a Step of 0.02 and a Max of 0.20. If they were written as
            // ints, their boxed types would no longer match typeof(double).
            list.Add(new IndicatorContainer()
            {
                Indicator = new TAIndicator()
                {
                    Type = Indicators.ParabolicSAR,
                    Settings = new List<object>() { 0.02D, 0.20D },
                    PaintLocation = IndicatorLocations.MainChart,
                    ValueColors = new List<System.Windows.Media.Color>()
                        {
                            settings.EMA5Color
                        },
                    Values = new List<object>() //0 => value1, 1 => value2
                        {
                            0
                        }
                },
                Name = "Parabolic SAR",
                IndicatorSettings = new Dictionary<string, Type>()
                {
                    { "Step", typeof(double) },
                    { "Max", typeof(double) }
                }
            });

            // The list returned holds one container per Add call above, in the order they were
            // added.
            return list;
        }

        /// <summary>
        /// Resolves a bar date to a bar index and delegates to the index-based overload. If no bar
        /// matches the date exactly, the last bar dated earlier is used. It returns null when no
        /// such bar exists.
        /// </summary>
        public static TAIndicator GetIndicator(OHLCDataList data, DateTime barDate, Indicators type, params object[] settings)
        {
            // SingleOrDefault returns null when no bar carries exactly this date. It throws if
            // more than one bar does.
            var ohlc = data.Data.SingleOrDefault(x => x.Date == barDate);
            // This fallback picks the last bar in list order whose date is earlier than barDate.
            // For example, with bars dated Mon, Tue and Wed and a request for Tue 12:00, there is
            // no exact match, so the Tue bar is used.
            if (ohlc == null) { ohlc = data.Data.LastOrDefault(x => x.Date < barDate); }
            // This is reached when the data is empty or every bar is dated at or after barDate. In
            // that case null is returned rather than an indicator.
            if (ohlc == null) { return null; }
            // Only the bar's index is carried forward. The overload below locates the bar again by
            // this index, not by date.
            var barIndex = ohlc.BarIndex;

            // The settings array is forwarded as the same params array, so its positional order
            // must follow the indicator's IndicatorSettings order from GetSupportedIndis.
            return GetIndicator(data, barIndex, type, settings);
        }
    }
}
