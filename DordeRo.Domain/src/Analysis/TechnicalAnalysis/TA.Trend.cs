/*
 * Computes technical-analysis series over an OHLCDataList and attaches them to the bars as
 * TAIndicator objects through AddIndicator. The series are a rolling 50-bar correlation of close
 * against a popularity series, ADX with its running median and EMA, a rolling regression slope,
 * Wilder-smoothed true range with price bands around it, and zig-zag swing pivots. Most methods
 * walk data.Data once in order and carry a counter or state from bar to bar, such as the smoothed
 * ATR or the current swing extremes. That state only holds when bars arrive in BarIndex order.
 * Renko instead returns a new list of synthetic bricks and does not add indicators to the input.
 */
using DordeRo.Domain.Analysis.DSMath;
using TicTacTec.TA.Library;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using System.Windows.Media;
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class Alternative
        {
            /// <summary>
            /// Asks GetIndicator to populate the popularity indicator for the symbol at the last
            /// bar. It then correlates each bar's close with that popularity value over 50-bar
            /// windows using the TA-Lib Correl function. The coefficient is stored, together with
            /// the bar date, as a below-chart indicator on every bar.
            /// </summary>
            public static void RobinhoodPopularityCorrelation(OHLCDataList data, string symbol)
            {
                GetIndicator(data, data.Data.Last().BarIndex, Enums.Indicators.RobinhoodPopularity, new object[] { symbol });

                // If no bar carries a popularity indicator after the lookup, there is nothing to
                // correlate and no correlation indicator is added.
                if (!data.Data.Any(x => x.Indicators.Any(y => y.Value.Type == Enums.Indicators.RobinhoodPopularity)))
                    return;

                var arrClose = data.Data.Select(x => x.Close).ToArray();
                // Takes the first popularity indicator on each bar and its first value as the
                // series paired with the closes; both arrays must line up bar for bar for Correl.
                var arrRobinhoodPop = data.Data.Select(x =>
                {
                    var rhPop = x.Indicators.Values.FirstOrDefault(y => y != null && y.Type == Enums.Indicators.RobinhoodPopularity);
                    return Convert.ToDouble(rhPop.Values[0]);

                }).ToArray();

                int outBeg;
                int outNb;
                // output is sized to the full input, which is more than Correl fills, so the slots
                // after the first outNb stay 0.
                double[] output = new double[arrClose.Length];

                // Correl writes its first result, for the bar at outBeg, into output[0]. With a
                // 50-bar period and 100 bars, outBeg is 49 and outNb is 51, so the first 51 slots
                // hold results.
                TicTacTec.TA.Library.Core.RetCode ret = TicTacTec.TA.Library.Core.Correl(0, arrClose.Length - 1, arrClose, arrRobinhoodPop, 50, out outBeg, out outNb, output);

                var settings = new PriceChartSettings();

                if (output != null && output.Any())
                {
                    // counter is the bar's position in data.Data and is mapped onto output by
                    // subtracting outBeg, while bars before the first full window get 0. In the
                    // 100-bar example, bar 49 reads output[0] and bar 99 reads output[50].
                    var counter = 0;
                    foreach (var entry in data.Data)
                    {
                        var tempIndicator = new TAIndicator()
                        {
                            Type = Enums.Indicators.RobinhoodPopularityCorrelation,
                            ValueColors = new List<Color>() { settings.MA50Color },
                            Settings = new List<object>() { symbol },
                            Values = new List<object>() { counter >= outBeg ? output[counter - outBeg] : 0, entry.Date },
                            PaintLocation = IndicatorLocations.BelowChartNoRange
                        };
                        entry.AddIndicator(tempIndicator);

                        counter++;
                    }
                }
            }
        }
        /// <summary>
        /// Trend indicators built on the external ADX routine and on a rolling regression, each
        /// attaching one below-chart indicator per bar.
        /// </summary>
        public static class Trend
        {
            /// <summary>
            /// Direction and Strength of Trend
            /// Greater than 25 means trending, lower than 25 means chopping, greater than 25 going downwards means slowing of of trend.
            /// </summary>
            public static void ADX(OHLCDataList data, int period)
            {
                // Copies each bar into the entry type the external ADX routine expects, keeping
                // date, OHLC and volume in the order of data.Data.
                var dataEntries = new List<DordeRo.TechnicalAnalysis.Data.OHLCEntry>();

                var settings = new PriceChartSettings();

                foreach (var entry in data.Data)
                {
                    dataEntries.Add(new DordeRo.TechnicalAnalysis.Data.OHLCEntry(entry.Date, entry.Open, entry.High, entry.Low, entry.Close, entry.Volume));
                }

                // The loop below reads adx[counter] for every bar, so the result needs one value
                // per input entry, in the same order.
                var adx = DordeRo.TechnicalAnalysis.Indicators.AverageDirectionalIndex.Simple(dataEntries, period);
                
                int counter = 0;
                foreach (var entry in data.Data)
                {
                    // Values holds the ADX reading followed by the constants 25 and 50, which are
                    // the same on every bar.
                    var tempIndicator = new TAIndicator()
                    {
                        Type = Enums.Indicators.ADX,
                        ValueColors = new List<Color>() { settings.BearColor },
                        Settings = new List<object>() { period },
                        Values = new List<object>() { adx[counter], 25, 50 },
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };
                    entry.AddIndicator(tempIndicator);

                    counter++;
                }
            }
            /// <summary>
            /// For each bar, stores the median of the ADX values of all earlier bars, excluding the
            /// bar's own value.
            /// </summary>
            public static void ADXPastMedian(OHLCDataList data, int adxperiod)
            {
                var dataEntries = new List<DordeRo.TechnicalAnalysis.Data.OHLCEntry>();

                var settings = new PriceChartSettings();

                foreach (var entry in data.Data)
                {
                    dataEntries.Add(new DordeRo.TechnicalAnalysis.Data.OHLCEntry(entry.Date, entry.Open, entry.High, entry.Low, entry.Close, entry.Volume));
                }

                var adx = DordeRo.TechnicalAnalysis.Indicators.AverageDirectionalIndex.Simple(dataEntries, adxperiod);

                int counter = 0;
                foreach (var entry in data.Data)
                {
                    // Take(counter) keeps the values for bars 0 to counter-1, so bar 5 gets the
                    // median of adx[0] through adx[4]. The list is rebuilt for every bar, so the
                    // work grows with the square of the bar count.
                    var logicEntries = adx.Take(counter).ToList();

                    // Bars 0 and 1 have fewer than two earlier values and keep a median of 0.
                    double median = 0;
                    if (logicEntries.Count > 1)
                    {
                        median = Analysis.DSMath.Median.GetMedian(logicEntries);
                    }

                    var tempIndicator = new TAIndicator()
                    {
                        Type = Enums.Indicators.ADXMedian,
                        ValueColors = new List<Color>() { settings.BearColor },
                        Settings = new List<object>() { adxperiod },
                        Values = new List<object>() { median, 25, 50 },
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };
                    entry.AddIndicator(tempIndicator);

                    counter++;
                }
            }

            /// <summary>
            /// Smooths the ADX series with an exponential moving average of emaperiod, converting
            /// it to decimal for MovingAverage.ExtractEMA. The smoothed value is stored per bar
            /// with both periods as settings.
            /// </summary>
            public static void ADXEMA(OHLCDataList data, int adxperiod, int emaperiod)
            {
                var dataEntries = new List<DordeRo.TechnicalAnalysis.Data.OHLCEntry>();

                var settings = new PriceChartSettings();

                foreach (var entry in data.Data)
                {
                    dataEntries.Add(new DordeRo.TechnicalAnalysis.Data.OHLCEntry(entry.Date, entry.Open, entry.High, entry.Low, entry.Close, entry.Volume));
                }

                var adx = DordeRo.TechnicalAnalysis.Indicators.AverageDirectionalIndex.Simple(dataEntries, adxperiod);
                var emaPast = MovingAverage.ExtractEMA(adx.ConvertAll(x => Convert.ToDecimal(x)), emaperiod);

                int counter = 0;
                foreach (var entry in data.Data)
                {
                    // emaPast is indexed by bar position like the raw ADX, so ExtractEMA must
                    // return one value per ADX value.
                    var tempIndicator = new TAIndicator()
                    {
                        Type = Enums.Indicators.ADXEMA,
                        ValueColors = new List<Color>() { settings.BearColor },
                        Settings = new List<object>() { adxperiod, emaperiod },
                        Values = new List<object>() { emaPast[counter], 25, 50 },
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };
                    entry.AddIndicator(tempIndicator);

                    counter++;
                }
            }

            /// <summary>
            /// This is the slope of a rolling regression during the lookback period.
            /// </summary>
            public static void LinearRegressionK(OHLCDataList data, int lookback)
            {
                var settings = new PriceChartSettings();

                int counter = 0;
                foreach (var entry in data.Data)
                {
                    // The window starts at BarIndex - lookback - 1, clamped to 0, and takes
                    // lookback closes. With lookback 10, bar 20 uses closes 9 through 18, and bars
                    // 0 to 11 all share closes 0 through 9. BarIndex serves as a list position
                    // here, and GetRange throws if the list holds fewer than lookback bars.
                    var logicEntries = data.Data.GetRange(Math.Max(entry.BarIndex - lookback - 1, 0), lookback).Select(x => x.Close).ToList();
                    
                    // The slope for the window is stored with a constant 0 as the second value.
                    double slope = Regression.GetLinearRegressionK(logicEntries, lookback);

                    var tempIndicator = new TAIndicator()
                    {
                        Type = Enums.Indicators.RollingRegression,
                        ValueColors = new List<Color>() { settings.BearColor },
                        Settings = new List<object>() { lookback },
                        Values = new List<object>() { slope, 0 },
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };
                    entry.AddIndicator(tempIndicator);

                    counter++;
                }
            }
        }
        /// <summary>
        /// Measures volatility from the EMA and the EMA of the True Range
        /// </summary>
        public static class AverageTrueRange
        {
            /// <summary>
            /// Bars with BarIndex below length get 0. The first bar at or beyond length is seeded
            /// with the plain average of the last length true ranges, and every later bar blends
            /// the previous ATR with its own true range. atr carries the smoothed value between
            /// bars, so bars must be visited in BarIndex order.
            /// </summary>
            public static void Simple(OHLCDataList data, int length)
            {
                double atr = 0;

                foreach (var entry in data.Data)
                {
                    if (entry.BarIndex >= length)
                    {
                        // An atr of 0 means the seed has not been taken yet. If the seed itself
                        // comes out as exactly 0, as with flat prices, the next bar seeds again
                        // instead of smoothing.
                        if (atr == 0)
                        {
                            int i = 0;
                            double trTotal = 0;

                            // Walks back over length bars, each paired with the bar before it.
                            // With length 14 at BarIndex 14, it uses bars 14 down to 1, each
                            // against the close of the bar before.
                            while (i < length)
                            {
                                var barAtIndex = Common.GetBarAtIndex(data, entry.BarIndex - i); // current bar
                                var prevBarAtIndex = Common.GetBarAtIndex(data, entry.BarIndex - i - 1); // previous bar

                                // A pair with a missing bar adds nothing to the total, yet the
                                // total is still divided by the full length.
                                if (barAtIndex != null && prevBarAtIndex != null)
                                {
                                    // True range is the widest of the bar's own range and the gaps
                                    // from the prior close to its high and low. A high of 10, a
                                    // low of 8 and a prior close of 11 give max(2, 1, 3) = 3.
                                    var truerange = (new List<double>() {
                                        (barAtIndex.High - barAtIndex.Low),
                                        Math.Abs(barAtIndex.High - prevBarAtIndex.Close),
                                        Math.Abs(barAtIndex.Low - prevBarAtIndex.Close)
                                    }).Max();

                                    trTotal = (trTotal + truerange);

                                }
                                i++;
                            }

                            double value = trTotal / length;
                            atr = value;

                            var tempIndicator = new TAIndicator()
                            {
                                Type = Enums.Indicators.ATR,
                                Settings = new List<object>() { length },
                                Values = new List<object>() { value },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };
                            entry.AddIndicator(tempIndicator);
                        }
                        else
                        {

                            // This step needs the bar at BarIndex - 1 to exist.
                            var lastBar = Common.GetBarAtIndex(data, entry.BarIndex - 1);

                            var truerange = (new List<double>() {
                                (entry.High - entry.Low),
                                Math.Abs(entry.High - lastBar.Close),
                                Math.Abs(entry.Low - lastBar.Close)
                            }).Max();


                            // Wilder smoothing: with length 14, a previous ATR of 2.0 and a true
                            // range of 3.0, the new value is (2.0 * 13 + 3.0) / 14 ≈ 2.071.
                            var value = ((atr * (length - 1)) + truerange) / length;
                            atr = value;

                            var tempIndicator = new TAIndicator()
                            {
                                Type = Enums.Indicators.ATR,
                                Settings = new List<object>() { length },
                                Values = new List<object>() { value },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };
                            entry.AddIndicator(tempIndicator);

                        }
                    }
                    else
                    {
                        // Bars before length still get an ATR indicator, with value 0.
                        var tempIndicator = new TAIndicator()
                        {
                            Type = Enums.Indicators.ATR,
                            Settings = new List<object>() { length },
                            Values = new List<object>() { 0 },
                            PaintLocation = IndicatorLocations.BelowChartNoRange
                        };
                        entry.AddIndicator(tempIndicator);

                    }

                }

            }
            /// <summary>
            /// Builds ATR bands on the main chart. The price chosen by source, taken from the bar
            /// barDelay positions back, is offset up and down by the ATR times multiplier. The ATR
            /// is computed as in Simple, but on bars shifted back by barDelay. Values hold the
            /// upper band first, then the lower.
            /// </summary>
            public static void FromPrice(OHLCDataList data, int length, double multiplier, PriceSource source, int barDelay)
            {
                double atr = 0;

                foreach (var entry in data.Data)
                {
                    var dataBar = entry;
                    if (barDelay > 0)
                    {
                        // SingleOrDefault finds the bar barDelay positions earlier by BarIndex and
                        // throws if two bars share that index. For the first barDelay bars no such
                        // bar exists, dataBar is null and the bar gets no ATRFromPrice indicator
                        // at all.
                        dataBar = data.Data.SingleOrDefault(x => x.BarIndex == (entry.BarIndex - barDelay));
                    }

                    if (dataBar != null)
                    {
                        double price = dataBar.Close;

                        // Any source other than the four listed keeps the close assigned above.
                        switch (source)
                        {
                            case PriceSource.Open:
                                price = dataBar.Open;
                                break;
                            case PriceSource.High:
                                price = dataBar.High;
                                break;
                            case PriceSource.Low:
                                price = dataBar.Low;
                                break;
                            case PriceSource.Close:
                                price = dataBar.Close;
                                break;

                        }


                        // At BarIndex = length + barDelay, the seed window reaches bar 0 as its
                        // oldest previous bar, so bars before that get zero bands.
                        if (entry.BarIndex >= length + barDelay)
                        {
                            // As in Simple, a zero atr marks the seed as not yet taken.
                            if (atr == 0)
                            {
                                int i = 0;
                                double trTotal = 0;

                                while (i < length)
                                {
                                    var barAtIndex = Common.GetBarAtIndex(data, (entry.BarIndex - i - barDelay)); // current bar
                                    var prevBarAtIndex = Common.GetBarAtIndex(data, (entry.BarIndex - i - 1 - barDelay)); // previous bar

                                    if (barAtIndex != null && prevBarAtIndex != null)
                                    {
                                        var truerange = (new List<double>() {
                                                (barAtIndex.High - barAtIndex.Low),
                                                Math.Abs(barAtIndex.High - prevBarAtIndex.Close),
                                                Math.Abs(barAtIndex.Low - prevBarAtIndex.Close)
                                            }).Max();

                                        trTotal = (trTotal + truerange);

                                    }
                                    i++;
                                }

                                double value = trTotal / length;
                                atr = value;

                                // With a price of 100, an ATR of 2 and a multiplier of 1.5, the
                                // bands are 97 and 103.
                                double lower = price - (value * multiplier);
                                double upper = price + (value * multiplier);

                                var tempIndicator = new TAIndicator()
                                {
                                    Type = Enums.Indicators.ATRFromPrice,
                                    Settings = new List<object>() { source, multiplier, length, barDelay },
                                    Values = new List<object>() { upper, lower },
                                    PaintLocation = IndicatorLocations.MainChart
                                };
                                entry.AddIndicator(tempIndicator);
                            }
                            else
                            {
                                // The smoothing step uses the delayed bar and the bar before it,
                                // so the ATR lags the current bar by barDelay, like the price
                                // does.
                                var prevBarAtIndex = Common.GetBarAtIndex(data, (entry.BarIndex - 1 - barDelay));

                                var truerange = (new List<double>() {
                                        (dataBar.High - dataBar.Low),
                                        Math.Abs(dataBar.High - prevBarAtIndex.Close),
                                        Math.Abs(dataBar.Low - prevBarAtIndex.Close)
                                    }).Max();


                                var value = ((atr * (length - 1)) + truerange) / length;
                                atr = value;

                                double lower = price - (value * multiplier);
                                double upper = price + (value * multiplier);

                                var tempIndicator = new TAIndicator()
                                {
                                    Type = Enums.Indicators.ATRFromPrice,
                                    Settings = new List<object>() { source, multiplier, length, barDelay },
                                    Values = new List<object>() { upper, lower },
                                    PaintLocation = IndicatorLocations.MainChart
                                };
                                entry.AddIndicator(tempIndicator);

                            }
                        }
                        else
                        {
                            // Zero bands before enough history, keeping the same upper-then-lower
                            // order in Values.
                            var tempIndicator = new TAIndicator()
                            {
                                Type = Enums.Indicators.ATRFromPrice,
                                Settings = new List<object>() { source, multiplier, length, barDelay },
                                Values = new List<object>() { 0, 0 },
                                PaintLocation = IndicatorLocations.MainChart
                            };
                            entry.AddIndicator(tempIndicator);

                        }
                    }

                }

            }
        }
        public static class Charts
        {
            /// <summary>
            /// Turns closes into Renko bricks of boxSize. A brick is emitted only when a close
            /// clears the current box by more than one full box, and the box then moves one step in
            /// that direction. Each source bar adds at most one brick however far the price moved.
            /// Bricks get zero volume and synthetic dates one day apart, starting at the first
            /// bar's date. At least two bars are needed, since the starting box uses the second
            /// close.
            /// </summary>
            public static List<OHLCEntry> Renko(OHLCDataList data, double boxSize)
            {
                List<OHLCEntry> renkoData = new List<OHLCEntry>();

                // Define the initial date for Renko candles
                DateTime initialDate = data.Data.First().Date;

                double renkoHigh = 0;
                double renkoLow = 0;
                double currentPrice;
                int previousDirection = 0; // 0 - neutral, 1 - up, 2 - down
                int barsCount = 0;

                // Calculate Renko boxes
                for (int i = 0; i < data.Data.Count; i++)
                {
                    currentPrice = (double)data.Data[i].Close;

                    if (previousDirection == 0)
                    {
                        // Calculate the initial Renko box for the first price bar
                        currentPrice = (double)data.Data[0].Close;

                        // Look at the next bar to determine the direction
                        if ((double)data.Data[1].Close > currentPrice)
                        {
                            previousDirection = 1; // Upward direction
                            renkoHigh = currentPrice + boxSize;
                            renkoLow = currentPrice;
                        }
                        else
                        {
                            previousDirection = 2; // Downward direction
                            renkoHigh = (double)data.Data[1].Close;
                            renkoLow = (double)data.Data[1].Close - boxSize;
                        }
                    }

                    if (currentPrice < (renkoLow - boxSize))
                    {
                        previousDirection = 2; // Set direction to downward
                        renkoHigh = renkoLow; // Move the box down
                        renkoLow = renkoHigh - boxSize;

                        // Check if the Renko candle is within the bounds of the data
                        if (i >= 0 && i < data.Data.Count)
                        {
                            barsCount++;
                        }
                    }
                    else if (currentPrice > (renkoHigh + boxSize))
                    {
                        previousDirection = 1; // Set direction to upward
                        renkoLow = renkoHigh; // Move the box up
                        renkoHigh = renkoLow + boxSize;

                        // Check if the Renko candle is within the bounds of the data
                        if (i >= 0 && i < data.Data.Count)
                        {
                            barsCount++;
                        }
                    }
                }

                // Reset variables for Renko calculation
                previousDirection = 0;
                barsCount = 0;

                // Calculate Renko boxes and build the candles
                for (int i = 0; i < data.Data.Count; i++)
                {
                    currentPrice = (double)data.Data[i].Close;

                    // Only the first iteration enters here. When the second close is higher, the
                    // starting box is [c0, c0 + boxSize]; otherwise it ends at the second close,
                    // [c1 - boxSize, c1].
                    if (previousDirection == 0)
                    {
                        // Calculate the initial Renko box for the first price bar
                        currentPrice = (double)data.Data[0].Close;

                        // Look at the next bar to determine the direction
                        if ((double)data.Data[1].Close > currentPrice)
                        {
                            previousDirection = 1; // Upward direction
                            renkoHigh = currentPrice + boxSize;
                            renkoLow = currentPrice;
                        }
                        else
                        {
                            previousDirection = 2; // Downward direction
                            renkoHigh = (double)data.Data[1].Close;
                            renkoLow = (double)data.Data[1].Close - boxSize;
                        }
                    }

                    // A close below renkoLow - boxSize emits a down brick built from the current
                    // box, top given first and bottom last, then moves the box one step down. With
                    // boxSize 1 and box [100, 101], a close of 98.5 is below 99, so the brick is
                    // added and the box becomes [99, 100].
                    if (currentPrice < (renkoLow - boxSize))
                    {
                        if (i >= 0 && i < data.Data.Count)
                        {
                            var renkoEntry = new OHLCEntry();
                            renkoEntry.Initialize(initialDate, renkoHigh, renkoHigh, renkoLow, renkoLow, 0L);
                            renkoData.Add(renkoEntry);
                            // Each brick advances the synthetic date by one day, independent of
                            // the source bar dates.
                            initialDate = initialDate.AddDays(1);
                            barsCount++;
                        }
                        previousDirection = 2; // Set direction to downward
                        renkoHigh = renkoLow; // Move the box down
                        renkoLow = renkoHigh - boxSize;
                    }
                    else if (currentPrice > (renkoHigh + boxSize))
                    {
                        // The upward case mirrors this: with box [100, 101], a close of 103.5
                        // exceeds 102, so a brick is added and the box becomes [101, 102]. The
                        // next bar then needs a close above 103 for another brick.
                        if (i >= 0 && i < data.Data.Count)
                        {
                            var renkoEntry = new OHLCEntry();
                            renkoEntry.Initialize(initialDate, renkoLow, renkoHigh, renkoLow, renkoHigh, 0L);
                            renkoData.Add(renkoEntry);
                            initialDate = initialDate.AddDays(1);
                            barsCount++;
                        }
                        previousDirection = 1; // Set direction to upward
                        renkoLow = renkoHigh; // Move the box up
                        renkoHigh = renkoLow + boxSize;
                    }
                }

                return renkoData;
            }
        }
        public static partial class SupportResistance
        {
            /// <summary>
            /// Finds swing pivots from bar highs and lows, with latestHigh and latestLow tracking
            /// the extremes of the swing in progress. A swing counts once (high - low) / low
            /// reaches swingPercent, so 0.05 means 5%. Confirming an upswing records a low pivot
            /// and confirming a downswing records a high pivot. The swing still running at the end
            /// is not recorded.
            /// </summary>
            private static ZigZagReturn GetZigZagHighLow(OHLCDataList data, double swingPercent)
            {
                bool isDownswing = false; // The 'Downswing' indicates measuring the value away from the high
                bool isUpswing = false; // The 'Upswing' indicates measuring the value away from the low
                var latestHigh = data.Data.First();
                var latestLow = data.Data.First();

                List<OHLCEntry> zigzagLows = new List<OHLCEntry>();
                List<OHLCEntry> zigzagHighs = new List<OHLCEntry>();

                foreach (var entry in data.Data)
                {
                    // Identify pivot high
                    if (entry.High > latestHigh.High)
                    {
                        // A bar that makes both a new high and a new low is handled only as a new
                        // high, because of the else branch below.
                        latestHigh = entry;
                        // With latestLow.Low at 100 and a new high of 105, (105 - 100) / 100 =
                        // 0.05, which confirms an upswing at swingPercent 0.05 and records the low
                        // bar.
                        if (!isUpswing && (latestHigh.High - latestLow.Low) / latestLow.Low >= swingPercent) // Upswing now valid
                        {
                            zigzagLows.Add(latestLow);
                            isDownswing = false;
                            isUpswing = true;
                        }
                        if (isUpswing)
                        {
                            // During an upswing, the low reference moves to the newest high bar. A
                            // later bar whose low undercuts that bar's low then measures the
                            // pullback from the top.
                            latestLow = latestHigh;
                        }
                    }
                    // Identify pivot low
                    else if (entry.Low < latestLow.Low)
                    {
                        latestLow = entry;
                        // The downswing is the drop from latestHigh.High relative to the new low,
                        // and confirming it records the high bar as a pivot.
                        if (!isDownswing && (latestHigh.High - latestLow.Low) / latestLow.Low >= swingPercent) // Downswing now valid
                        {
                            zigzagHighs.Add(latestHigh);
                            isDownswing = true;
                            isUpswing = false;
                        }
                        if (isDownswing)
                        {
                            // During a downswing, the high reference follows the newest low bar,
                            // mirroring the upswing case.
                            latestHigh = latestLow;
                        }
                    }
                }

                return new ZigZagReturn()
                {
                    ZigZagHighs = zigzagHighs,
                    ZigZagLows = zigzagLows
                };
            }
            /// <summary>
            /// Same pivot logic as GetZigZagHighLow, but each bar's extremes are the larger and
            /// smaller of its open and close, so wicks are ignored.
            /// </summary>
            private static ZigZagReturn GetZigZagOpenClose(OHLCDataList data, double swingPercent)
            {
                bool isDownswing = false; // The 'Downswing' indicates measuring the value away from the high
                bool isUpswing = false; // The 'Upswing' indicates measuring the value away from the low
                var latestHigh = data.Data.First();
                var latestLow = data.Data.First();

                List<OHLCEntry> zigzagLows = new List<OHLCEntry>();
                List<OHLCEntry> zigzagHighs = new List<OHLCEntry>();

                foreach (var entry in data.Data)
                {
                    var barHighOC = Math.Max(entry.Open, entry.Close);
                    var barLowOC = Math.Min(entry.Open, entry.Close);

                    // Identify pivot high
                    if (barHighOC > Math.Max(latestHigh.Open, latestHigh.Close))
                    {
                        // latestHigh and latestLow stay whole bars, so their body extremes are
                        // recomputed from open and close at each comparison.
                        latestHigh = entry;

                        double latestHiDoc = Math.Max(latestHigh.Open, latestHigh.Close);
                        double latestLoDoc = Math.Min(latestLow.Open, latestLow.Close);

                        // With a body low of 50 and a body high of 52.5, (52.5 - 50) / 50 = 0.05,
                        // which meets a swingPercent of 0.05.
                        if (!isUpswing && (latestHiDoc - latestLoDoc) / latestLoDoc >= swingPercent) // Upswing now valid
                        {
                            zigzagLows.Add(latestLow);
                            isDownswing = false;
                            isUpswing = true;
                        }
                        if (isUpswing)
                        {
                            latestLow = latestHigh;
                        }
                    }
                    // Identify pivot low
                    else if (barLowOC < Math.Min(latestLow.Open, latestLow.Close))
                    {
                        latestLow = entry;

                        double latestHiDoc = Math.Max(latestHigh.Open, latestHigh.Close);
                        double latestLoDoc = Math.Min(latestLow.Open, latestLow.Close);

                        if (!isDownswing && (latestHiDoc - latestLoDoc) / latestLoDoc >= swingPercent) // Downswing now valid
                        {
                            zigzagHighs.Add(latestHigh);
                            isDownswing = true;
                            isUpswing = false;
                        }
                        if (isDownswing)
                        {
                            latestHigh = latestLow;
                        }
                    }
                }

                return new ZigZagReturn()
                {
                    ZigZagHighs = zigzagHighs,
                    ZigZagLows = zigzagLows
                };
            }
            /// <summary>
            /// A simple price action indicator that shows highs and lows in the data.
            /// </summary>
            public static void ZigZagOC(OHLCDataList data, double swingPercent)
            {
                // Pivots come from the body-based search and are matched to bars by BarIndex.
                var zigzagData = GetZigZagOpenClose(data, swingPercent);

                foreach (var entry in data.Data)
                {
                    // Each bar is marked 1 for a high pivot, -1 for a low pivot and 0 otherwise.
                    // The low check runs second, so a bar found in both lists ends up as -1.
                    var val = 0;
                    if (zigzagData.ZigZagHighs.Any(x => x.BarIndex == entry.BarIndex))
                    {
                        val = 1;
                    }
                    if (zigzagData.ZigZagLows.Any(x => x.BarIndex == entry.BarIndex))
                    {
                        val = -1;
                    }

                    var tempIndicator = new TAIndicator()
                    {
                        Type = Enums.Indicators.ZigZag,
                        Settings = new List<object>() { swingPercent },
                        Values = new List<object>() { val },
                        PaintLocation = IndicatorLocations.MainChartHighDiamonds
                    };
                    entry.AddIndicator(tempIndicator);
                }
            }

        }
    }
}
