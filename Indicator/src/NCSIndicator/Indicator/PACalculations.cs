/*
 * Scans a bar series for candlestick reversal and continuation patterns and returns the patterns
 * found on one chosen bar. Calculate converts the input bars into price, volume and body-size
 * series, derives moving averages, ATR and ADX from them, then reads the chosen bar and up to
 * seven bars before it. Each pattern block tests shape, trend and size rules against those values
 * and calls Signal, which adds an entry to the shared signalsList unless that pattern's filter is
 * No. Some blocks read flags set by earlier blocks, so the order of the blocks matters.
 */
using EvvaVex.BB.Util;
using EvvaVex.BB;
using EvvaVex.BB.TA;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System;
using NCSIndicator.Indicator;
using Indicator.NCS.Data;
using Indicator.NCS;
using DordeRo.TechnicalAnalysis.Data;

namespace NCSIndicator.Indicator
{
    /// <summary>
    /// Holds the pattern settings and per-call results; each Calculate call rebuilds signalsList
    /// from scratch, and callers read the outcome through the returned IndicatorNCS.
    /// </summary>
    [Description("Belvinix Candle Scanner")]
    internal class PACalculations
    {
        /// <summary>
        /// Replaced with a new list at the start of every Calculate call, so it only holds the
        /// signals of the most recent bar scanned.
        /// </summary>
        internal List<NCSIndicatorValue> signalsList;
        private Dictionary<int, string> signalNames = new Dictionary<int, string>();
        private string debugStr = "";
        // Properties from the EasyLanguage code
        private string barSignalsText = "";
        private Color longSignalDot = Color.Blue;
        private Color shortSignalDot = Color.Red;
        private string soundAlertName = @"Alert4.wav";
        private const bool ibTrading = false;
        private const bool ntDatabase = true;
        /// <summary>
        /// Number of decimals the shadow lengths are rounded to before they are compared; rounding
        /// lets the exact-zero shadow tests in the Hammer and Shooting Star filters match despite
        /// floating-point noise.
        /// </summary>
        private int priceDecimals = 2;
        /// <summary>
        /// Periods of the fast and slow simple averages of close; Calculate reads these fields
        /// through this. because it declares local series with the same names.
        /// </summary>
        private int trendFast = 3;
        private int trendSlow = 12;
        /// <summary>
        /// Largest allowed ratio of the opposite shadow to the main shadow for bearish hammers and
        /// bullish shooting stars; the other candle colour gets 0.15 instead.
        /// </summary>
        private double hammerUpper = 0.10;
        /// <summary>
        /// The main shadow must be at least this many times the body, so a 0.10 body needs a shadow
        /// of at least 0.20.
        /// </summary>
        private double hammerLower = 2.0;
        private double hammerBodySize = 0.03;

        public NCSEnums.FilterType filter_NorthernDoji;
        public NCSEnums.FilterType filter_SouthernDoji;

        /// <summary>
        /// For these filters Yes selects the looser pattern test; any other value demands the extra
        /// shape conditions in that pattern's filter clause, and No also makes Signal drop the
        /// pattern.
        /// </summary>
        private NCSEnums.FilterType filter_Hammer = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_InvertedHammer = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_BullCounterAttack = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_BullishEngulfing = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_BullHarami = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_Piercing = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_BullSash = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_BullSeperatingLine = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_TweezersBottom = NCSEnums.FilterType.No;
        /// <summary>
        /// The two window patterns use this second enum; Calculate maps it to the first one when
        /// signalling, turning No into No and every other value into Yes.
        /// </summary>
        private NCSEnums.FilterType2 filter_RisingWindow = NCSEnums.FilterType2.Yes;
        private NCSEnums.FilterType filter_MorningStar = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_RisingThree = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_ThreeWhiteSoldiers = NCSEnums.FilterType.No;

        private NCSEnums.FilterType filter_ShootingStar = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_HangingMan = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_BearCounterAttack = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_BearishEngulfing = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_BearHarami = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_DarkCloudCover = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_BearSash = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_BearSeperatingLine = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_TweezersTop = NCSEnums.FilterType.No;
        private NCSEnums.FilterType2 filter_FallingWindow = NCSEnums.FilterType2.Yes;
        private NCSEnums.FilterType filter_EveningStar = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_FallingThree = NCSEnums.FilterType.No;
        private NCSEnums.FilterType filter_ThreeBlackCrows = NCSEnums.FilterType.No;

        private NCSEnums.FilterType filter_Doji = NCSEnums.FilterType.Yes;
        private NCSEnums.FilterType filter_HighWave = NCSEnums.FilterType.No;

        private string license;
        /// <summary>
        /// Set to the bar index of the latest Calculate call.
        /// </summary>
        private int lastBar;
        private bool enableAlerts;
        private bool debugLogging;
        internal bool indCom;
        private bool usePatternAbbriviations = true;
        private int adxLength = 14;
        /// <summary>
        /// ADX change from the previous bar to the scanned bar; it is only assigned when the index
        /// is above 1, so for lower indexes it keeps whatever the previous call left.
        /// </summary>
        private double adxSlopeValue = 0;

        private int lookback = 1;


        /// <summary>
        /// Copies date, OHLC and volume into a new entry of the indicator's own bar type; Calculate
        /// does the reverse conversion inline for the ATR and ADX inputs.
        /// </summary>
        private global::Indicator.NCS.Data.OHLCEntry ConvertOHLC(DordeRo.TechnicalAnalysis.Data.OHLCEntry entry)
        {
            // Create a new instance of Indicator.NCS.Data.OHLCEntry using the values from entry.
            global::Indicator.NCS.Data.OHLCEntry convertedEntry = new global::Indicator.NCS.Data.OHLCEntry(entry.Date, entry.Open, entry.High, entry.Low, entry.Close, entry.Volume);

            return convertedEntry;
        }


        /// <summary>
        /// Scans the bar at currentBarIndex against the whole data list and returns its signals.
        /// All series are built over the full list, so each index into them refers to the same bar
        /// as data[index]. The index must be valid for data, and at least 5 is needed for any
        /// pattern to be tested.
        /// </summary>
        internal IndicatorNCS Calculate(int currentBarIndex, List<global::Indicator.NCS.Data.OHLCEntry> data)
        {

            // A fresh list per call, so signals of earlier calls never carry over.
            signalsList = new List<NCSIndicatorValue>();
            var ohlcData = new List<DordeRo.TechnicalAnalysis.Data.OHLCEntry>();

            // Body size is the absolute open-to-close distance, collected for the 20-bar average
            // body that scales most size rules below.
            var bodySizeList = new List<double>();

            foreach(var entry in data)
            {
                // Close 10.4 and open 10.1 give 0.3; a bearish bar with the same two prices gives
                // the same 0.3.
                double bodySize = Math.Max(entry.Close, entry.Open) - Math.Min(entry.Close, entry.Open);
                bodySizeList.Add(bodySize);

                // The ATR and ADX helpers take their own bar type, so each entry is copied into it
                // alongside the body size.
                var newEntry = new DordeRo.TechnicalAnalysis.Data.OHLCEntry(entry.Date, entry.Open, entry.High, entry.Low, entry.Close, entry.Volume);
                ohlcData.Add(newEntry);
            }

            // One shared date list keys every series below, so they all stay aligned with data.
            var dateTimes = new DateTimeList(data
                .Select(x => x.Date)
                .ToList());

            var open = new TimeSeries(data
                .Select(x => x.Open)
                .ToList(), dateTimes);

            var high = new TimeSeries(data
                .Select(x => x.High)
                .ToList(), dateTimes);

            var low = new TimeSeries(data
                .Select(x => x.Low)
                .ToList(), dateTimes);

            var close = new TimeSeries(data
                .Select(x => x.Close)
                .ToList(), dateTimes);

            // Volume is converted to double because the series hold doubles.
            var volume = new TimeSeries(data
                .Select(x => Convert.ToDouble(x.Volume))
                .ToList(), dateTimes);

            var bodySizes = new TimeSeries(bodySizeList, dateTimes);
            // Average body over 20 bars; avgBody, read from it at the scanned bar, is the unit for
            // most "large" and "small" size tests.
            var avgBodySize = EvvaVex.BB.TA.Indicator.SMAvg(bodySizes, 20);

            var avgVolume = EvvaVex.BB.TA.Indicator.SMAvg(volume, 14);
            // The 20- and 50-bar volume averages are read only by the Rising Three and Falling
            // Three checks.
            var avgVolume20 = EvvaVex.BB.TA.Indicator.SMAvg(volume, 20);
            var avgVolume50 = EvvaVex.BB.TA.Indicator.SMAvg(volume, 50);

            // These fast and slow averages are taken over the close price series. Their crossing and
            // slope define upTrend and downTrend below.
            var trendFast = EvvaVex.BB.TA.Indicator.SMAvg(close, this.trendFast);
            var trendSlow = EvvaVex.BB.TA.Indicator.SMAvg(close, this.trendSlow);

            // The 14-bar ATR at the scanned bar sets the trend tolerance, the doji threshold and
            // the minimum shadow length.
            var atr = DordeRo.TechnicalAnalysis.Indicators.AverageTrueRange.Simple(ohlcData, 14);
            var atrLong = DordeRo.TechnicalAnalysis.Indicators.AverageTrueRange.Simple(ohlcData, 34);
            var adx = DordeRo.TechnicalAnalysis.Indicators.AverageDirectionalIndex.Simple(ohlcData, 14);

            // Records the scanned bar before the early return, so lastBar is updated even when no
            // pattern is tested.
            this.lastBar = currentBarIndex;

            if (currentBarIndex > 1)
            {
                // Reads adx by bar index, so it relies on the ADX result having one value per
                // input bar.
                adxSlopeValue = (adx[currentBarIndex]) - (adx[currentBarIndex - 1]);
            }


            // Bars up to five back are read below, so an index under 5 returns the empty list.
            if (currentBarIndex < 5) return new IndicatorNCS(signalsList);

            var currentOHLC = data[currentBarIndex];
            var prevCurrentOHLC = data[currentBarIndex - 1];
            var prevOHLC = data[currentBarIndex - 2];
            var prevPrevOHLC = data[currentBarIndex - 3];
            var prev4OHLC = data[currentBarIndex - 4];
            var prev5OHLC = data[currentBarIndex - 5];
            // The five bars before the scanned one, used only to find their lowest low and highest
            // high.
            var lastOHLC = new List<global::Indicator.NCS.Data.OHLCEntry>() { prevCurrentOHLC, prevOHLC, prevPrevOHLC, prev4OHLC, prev5OHLC };


            // The list is already empty here, so every signal returned comes from this bar.
            signalsList.Clear();

            double avgVolatility = atr[currentBarIndex];

            double avgTrendFast = trendFast[currentBarIndex];
            double avgTrendSlow = trendSlow[currentBarIndex];

            // An uptrend needs the fast average above the slow one and the fast average not to
            // have dropped by more than 15% of ATR since the previous bar; with ATR 2 the
            // tolerance is 0.3, so a fast average moving from 100.2 to 100.0 still counts as up.
            bool upTrend =  avgTrendFast > avgTrendSlow && trendFast[currentBarIndex] + (avgVolatility * 0.15) >= trendFast[currentBarIndex - 1];
            bool downTrend =  avgTrendFast < avgTrendSlow && trendFast[currentBarIndex] - (avgVolatility * 0.15) <= trendFast[currentBarIndex - 1];

            // The same trend test, repeated one and two bars back, but scaled by the scanned bar's
            // ATR rather than the ATR of those bars.
            bool prevUpTrend = trendFast[currentBarIndex - 1] > trendSlow[currentBarIndex - 1] && trendFast[currentBarIndex - 1] + (avgVolatility * 0.15) >= trendFast[currentBarIndex - 2];
            bool prevDownTrend = trendFast[currentBarIndex - 1] < trendSlow[currentBarIndex - 1] && trendFast[currentBarIndex - 1] - (avgVolatility * 0.15) <= trendFast[currentBarIndex - 2];
            bool prev2UpTrend = trendFast[currentBarIndex - 2] > trendSlow[currentBarIndex - 2] && trendFast[currentBarIndex - 2] + (avgVolatility * 0.15) >= trendFast[currentBarIndex - 3];
            bool prev2DownTrend = trendFast[currentBarIndex - 2] < trendSlow[currentBarIndex - 2] && trendFast[currentBarIndex - 2] - (avgVolatility * 0.15) <= trendFast[currentBarIndex - 3];

            // A doji body is under 3% of ATR; with ATR 2 an open of 50.00 and close of 50.05
            // qualify, since 0.05 is below 0.06.
            bool isDoji = Math.Abs(currentOHLC.Close - currentOHLC.Open) < (0.03 * avgVolatility);
            bool isPrevDoji = Math.Abs(prevCurrentOHLC.Close - prevCurrentOHLC.Open) < (0.03 * atr[currentBarIndex - 1]);


            // Calculate necessary values
            double bodyTop = Math.Max(currentOHLC.Close, currentOHLC.Open);
            double bodyBottom = Math.Min(currentOHLC.Close, currentOHLC.Open);
            double prevBodyTop = Math.Max(prevCurrentOHLC.Close, prevCurrentOHLC.Open);
            double prevBodyBottom = Math.Min(prevCurrentOHLC.Close, prevCurrentOHLC.Open);
            double prev2BodyTop = Math.Max(prevOHLC.Close, prevOHLC.Open);
            double prev2BodyBottom = Math.Min(prevOHLC.Close, prevOHLC.Open);

            // Shadows are measured from the body edges, rounded to priceDecimals; the High Wave
            // test further down measures its shadows without rounding.
            double upperShadow = Math.Round(currentOHLC.High - bodyTop, priceDecimals);
            double prevUpperShadow = Math.Round(prevCurrentOHLC.High - prevBodyTop, priceDecimals);
            double lowerShadow = Math.Round(bodyBottom - currentOHLC.Low, priceDecimals);
            double prevLowerShadow = Math.Round(prevBodyBottom - prevCurrentOHLC.Low, priceDecimals);

            double body = bodyTop - bodyBottom;
            double prevBody = prevBodyTop - prevBodyBottom;
            double prevPrevBody = prev2BodyTop - prev2BodyBottom;

            // True when the close is below the open, a bearish bar; each pattern pairs these three
            // flags to decide the candle colours it needs.
            var isLongCandle = currentOHLC.Close < currentOHLC.Open;
            var prevIsLongCandle = prevCurrentOHLC.Close < prevCurrentOHLC.Open;
            var prev2IsLongCandle = prevOHLC.Close < prevOHLC.Open;

            // Set by the Hammer and Shooting Star blocks and read later by the Tweezers blocks, so
            // those blocks must run first.
            bool isHammer = false;
            bool isShootingStar = false;
            // True when the scanned bar's low is below the lowest low of the five previous bars;
            // the next line is the mirror image, using the highest high.
            bool hasGapDown = lastOHLC.Min(x => x.Low) > currentOHLC.Low;
            bool hasGapUp = lastOHLC.Max(x => x.High) < currentOHLC.High;
            // Stays zero, so every test that adds or subtracts it compares prices exactly.
            double gapping = 0;

            // Average body at the scanned bar, the size unit for the comparisons below.
            var avgBody = avgBodySize[currentBarIndex];


            #region Pattern Calculations

            #region Hammer
            // Open 10.00, close 10.10, high 10.10, low 9.60 and ATR 1 give a body of 0.10, a lower
            // shadow of 0.40 and an upper shadow of 0; 0 ≤ 0.15 × 0.40, 0.40 ≥ 2 × 0.10 and 0.40 ≥
            // 0.2, so the bar is a hammer if downTrend holds.
            if (upperShadow <= (isLongCandle ? hammerUpper : 0.15) * lowerShadow && lowerShadow >= hammerLower * body && lowerShadow >= avgVolatility * 0.2 && downTrend)
                if (filter_Hammer == NCSEnums.FilterType.Yes || (!isLongCandle && upperShadow == 0))
                {
                    // The flag is set even when the filter is No and Signal then drops the hammer,
                    // so Tweezers Bottom can still use it.
                    isHammer = true;
                    Signal("H", "Hammer", global::Indicator.NCS.NCSEnums.CandleSignal.Hammer, false, filter_Hammer);
                }
            #endregion

            #region Shooting Star
            // The hammer test mirrored: a long upper shadow in an uptrend, with the 0.10 limit
            // applying to bullish bars.
            if ((lowerShadow <=  (!isLongCandle? hammerUpper: 0.15) * upperShadow) && upperShadow >= hammerLower * body && upperShadow >= avgVolatility * 0.2  && upTrend)
                if (filter_ShootingStar == NCSEnums.FilterType.Yes || (isLongCandle && lowerShadow == 0))
                {
                    isShootingStar = true;
                    Signal("S", "Shooting Star", global::Indicator.NCS.NCSEnums.CandleSignal.ShootingStar, true, filter_ShootingStar);
                }
            #endregion

            #region Doji
            // With a filter other than Yes, a doji must also open and close within a quarter of an
            // average body of the previous bar's high-low midpoint.
            if (isDoji && (filter_Doji == NCSEnums.FilterType.Yes || (Math.Abs(currentOHLC.Close - (prevCurrentOHLC.High + prevCurrentOHLC.Low) / 2) < avgBody * 0.25 && Math.Abs(currentOHLC.Open - (prevCurrentOHLC.High + prevCurrentOHLC.Low) / 2) < avgBody * 0.25)))
                Signal("D", "Doji", global::Indicator.NCS.NCSEnums.CandleSignal.Doji, true, filter_Doji);

            #endregion

            #region Piercing

            // Either the current or the previous bar may be in the downtrend. The previous bar
            // must be bearish and at least 0.9 average bodies long, and the current bullish bar
            // must open at or below its close and close from its body midpoint up to below its
            // open. With a previous open of 12 and close of 10, the close must lie in [11, 12).
            if (prevDownTrend || downTrend)
                if (prevIsLongCandle && !isLongCandle && prevBody >= 0.9 * avgBody &&
                    currentOHLC.Open <= prevCurrentOHLC.Close + gapping &&
                    currentOHLC.Close >= (prevCurrentOHLC.Open + prevCurrentOHLC.Close) / 2 &&
                    currentOHLC.Close < prevCurrentOHLC.Open)
                    if (filter_Piercing == NCSEnums.FilterType.Yes || (currentOHLC.Open < prevCurrentOHLC.Low && currentOHLC.Close >= (prevCurrentOHLC.High + prevCurrentOHLC.Low) / 2 && currentOHLC.Close < prevCurrentOHLC.High))
                        Signal("P", "Piercing", global::Indicator.NCS.NCSEnums.CandleSignal.Piercing, false, filter_Piercing);

            #endregion

            #region Dark Cloud Cover
            // Dark Cloud Cover mirrors Piercing: a large bullish bar, then a bearish bar opening
            // at or above its close and closing into the lower half of its body, but above its
            // open.
            if ((prevUpTrend || upTrend) && !prevIsLongCandle && isLongCandle && prevBody >= 0.9 * avgBody && currentOHLC.Open >= prevCurrentOHLC.Close - gapping && currentOHLC.Close <= (prevCurrentOHLC.Open + prevCurrentOHLC.Close) / 2 && currentOHLC.Close > prevCurrentOHLC.Open)
                if (filter_DarkCloudCover == NCSEnums.FilterType.Yes || (currentOHLC.Open > prevCurrentOHLC.High))
                    Signal("DC", "Dark Cloud Cover", global::Indicator.NCS.NCSEnums.CandleSignal.DarkCloudCover, true, filter_DarkCloudCover);
            #endregion

            #region Bullish Engulfing
            // The previous bar may be bearish or a doji, and the current bullish body must reach
            // from at or below its close to at or above its open. Any filter other than Yes also
            // needs a small previous body and a current body covering the previous bar's full
            // high-low range.
            if (prevDownTrend && (prevIsLongCandle || isPrevDoji) && !isLongCandle)
                if (currentOHLC.Open <= prevCurrentOHLC.Close && currentOHLC.Close >= prevCurrentOHLC.Open)
                    if (filter_BullishEngulfing == NCSEnums.FilterType.Yes || (prevBody < (0.6 * avgBody) && upperShadow < (0.25 * avgBody) && (bodyTop >= prevCurrentOHLC.High && bodyBottom <= prevCurrentOHLC.Low)))
                        Signal("E", "Bullish Engulfing", global::Indicator.NCS.NCSEnums.CandleSignal.BullishEngulfing, false, filter_BullishEngulfing);
            #endregion

            #region Bearish Engulfing

            // The bearish mirror of Bullish Engulfing; it shares the short name "E" and differs
            // only in direction and full name.
            if (prevUpTrend && (!prevIsLongCandle || isPrevDoji))
                if (isLongCandle)
                    if (currentOHLC.Open >= prevCurrentOHLC.Close && currentOHLC.Close <= prevCurrentOHLC.Open)
                        if (filter_BearishEngulfing == NCSEnums.FilterType.Yes || (prevBody < (0.6 * avgBody) && lowerShadow < (0.25 * avgBody) && (bodyTop >= prevCurrentOHLC.High && bodyBottom <= prevCurrentOHLC.Low)))
                            Signal("E", "Bearish Engulfing", global::Indicator.NCS.NCSEnums.CandleSignal.BearishEngulfing, true, filter_BearishEngulfing);
            #endregion

            #region Bull Harami
            // After a bearish bar above 1.15 average bodies, the current body must lie inside that
            // body and be at most a quarter of it; with a previous body of 2.0, the current body
            // can be at most 0.5.
            if (prevDownTrend && prevIsLongCandle && prevBody > 1.15 * avgBody && bodyTop <= prevBodyTop && bodyBottom >= prevBodyBottom && body <= 0.25 * prevBody)
                if (filter_BullHarami != NCSEnums.FilterType.No)
                    Signal("HR", "Bull Harami", global::Indicator.NCS.NCSEnums.CandleSignal.BullHarami, false, filter_BullHarami);
            #endregion

            #region Bear Harami
            if (prevUpTrend && !prevIsLongCandle && prevBody > 1.15 * avgBody && bodyTop <= prevBodyTop && bodyBottom >= prevBodyBottom && body <= 0.25 * prevBody)
                if (filter_BearHarami != NCSEnums.FilterType.No)
                    Signal("HR", "Bear Harami", global::Indicator.NCS.NCSEnums.CandleSignal.BearHarami, true, filter_BearHarami);
            #endregion

            #region Morning Star
            // Three bars: a large bearish bar two back, a small middle body, and a bullish bar
            // whose body top passes the midpoint of the first body. The middle body's top must
            // stay within 20% of the first body above its bottom and within 20% of the current
            // body above the current bottom.
            if (prev2DownTrend || prevDownTrend)
                if (prev2IsLongCandle && prevPrevBody >= 0.9 * avgBody && prevBody < 0.6 * avgBody && !isLongCandle &&
                    (bodyTop > (prev2BodyTop + prev2BodyBottom) / 2) &&
                    (prevBodyTop < prev2BodyBottom + (0.2 * prevPrevBody)) &&
                    (prevBodyTop < bodyBottom + (0.2 * body)))
                    if (filter_MorningStar == NCSEnums.FilterType.Yes || (upperShadow < (0.25 * avgBody) && currentOHLC.Close >= (prevOHLC.High + prevOHLC.Low) / 2))
                        Signal("MS", "Morning Star", global::Indicator.NCS.NCSEnums.CandleSignal.MorningStar, false, filter_MorningStar);
            #endregion

            #region Evening Star

            // The Evening Star mirror, with its filter clause folded into the same condition.
            if ((prev2UpTrend || prevUpTrend) && prev2IsLongCandle == false && prevPrevBody >= 0.9 * avgBody && prevBody < 0.6 * avgBody && isLongCandle &&
                bodyBottom < (prev2BodyTop + prev2BodyBottom) / 2 && prevBodyBottom > prev2BodyTop - 0.2 * prevPrevBody &&
                (prevBodyBottom > bodyTop - 0.2 * body) &&
                (filter_EveningStar == NCSEnums.FilterType.Yes || (lowerShadow < 0.25 * avgBody && currentOHLC.Close <= (prevOHLC.High + prevOHLC.Low) / 2)))
                Signal("ES", "Evening Star", global::Indicator.NCS.NCSEnums.CandleSignal.EveningStar, true, filter_EveningStar);

            #endregion

            #region Rising Window
            // A window is a price gap: the previous high must be below the current low. With a
            // FilterType2 value other than Yes, the current bar must also be bullish with a short
            // upper shadow.
            if (prevCurrentOHLC.High < currentOHLC.Low && (filter_RisingWindow == NCSEnums.FilterType2.Yes || (!isLongCandle && upperShadow < (0.25 * avgBody))))
                Signal("W", "Rising Window", global::Indicator.NCS.NCSEnums.CandleSignal.RisingWindow, false, filter_RisingWindow == NCSEnums.FilterType2.No ? NCSEnums.FilterType.No : NCSEnums.FilterType.Yes);

            #endregion

            #region Falling Window
            // Falling Window mirrors the rising test: the previous low is above the current high.
            if (prevCurrentOHLC.Low > currentOHLC.High && (filter_FallingWindow == NCSEnums.FilterType2.Yes || (isLongCandle && lowerShadow < (0.25 * avgBody))))
                Signal("W", "Falling Window", global::Indicator.NCS.NCSEnums.CandleSignal.FallingWindow, true, filter_FallingWindow == NCSEnums.FilterType2.No ? NCSEnums.FilterType.No : NCSEnums.FilterType.Yes);

            #endregion

            #region Inverted Hammer
            // Uses the shooting-star shape but in a downtrend, and also needs the current low to
            // be below the lows of the five previous bars.
            if (lowerShadow <= (!isLongCandle ? hammerUpper : 0.15) * upperShadow && upperShadow >= hammerLower * body && upperShadow >= avgVolatility * 0.2 && downTrend)
                if (hasGapDown && (filter_InvertedHammer == NCSEnums.FilterType.Yes || (!isLongCandle && lowerShadow < (upperShadow * 0.1)))) Signal("IH", "Inverted Hammer", global::Indicator.NCS.NCSEnums.CandleSignal.InvertedHammer, false, filter_InvertedHammer);
            #endregion

            #region Hanging Man
            // Uses the hammer shape in an uptrend, and also needs the current high to be above the
            // highs of the five previous bars.
            if ((upperShadow <= (isLongCandle ? hammerUpper: 0.15) * lowerShadow && lowerShadow >= hammerLower * body && lowerShadow >= avgVolatility * 0.2 && upTrend))
                if (hasGapUp && (filter_HangingMan == NCSEnums.FilterType.Yes || (isLongCandle && upperShadow < (lowerShadow * 0.1)))) Signal("HM", "Hanging Man", global::Indicator.NCS.NCSEnums.CandleSignal.HanginMan, true, filter_HangingMan);
            #endregion

            #region Tweezers Bottom
            // With gapping at zero, the two lows must be exactly equal. The current bar can be
            // bullish, a doji or a hammer, which relies on isHammer from the block above.
            if (prevIsLongCandle && prevBody > (0.4 * avgBody) && Math.Abs(prevCurrentOHLC.Low - currentOHLC.Low) <= gapping && (!isLongCandle || isDoji || isHammer))
                if (filter_TweezersBottom == NCSEnums.FilterType.Yes || (upperShadow < (0.25 * avgBody) && currentOHLC.Close > prevCurrentOHLC.Close)) Signal("TB", "Tweezer Bottom", global::Indicator.NCS.NCSEnums.CandleSignal.TweezersBottom, false, filter_TweezersBottom);
            #endregion

            #region Tweezers Top
            // The top mirror of Tweezers Bottom, with equal highs and relying on isShootingStar
            // set earlier.
            if ((!prevIsLongCandle) && prevBody > (0.4 * avgBody) && Math.Abs(prevCurrentOHLC.High - currentOHLC.High) <= gapping && (isLongCandle || isDoji || isShootingStar))
                if (filter_TweezersTop == NCSEnums.FilterType.Yes || (lowerShadow < 0.25 * avgBody && currentOHLC.Close < prevCurrentOHLC.Close)) Signal("TT", "Tweezer Top", global::Indicator.NCS.NCSEnums.CandleSignal.TweezersTop, true, filter_TweezersTop);
            #endregion

            #region Bull Counter Attack
            // The previous bar is bearish, so its body bottom is its close, and the current close
            // must fall in [previous close, previous close + 5% of its body). A previous body of 2
            // gives a window of 0.1 above the previous close.
            if (prevIsLongCandle && !isLongCandle &&
                prevBody >= 0.4 * avgBody &&
                body >= 0.4 * avgBody &&
                currentOHLC.Open < prevCurrentOHLC.Close &&
                currentOHLC.Close >= prevCurrentOHLC.Close - gapping && currentOHLC.Close < prevBodyBottom + (prevBody * 0.05))

                if (filter_BullCounterAttack != NCSEnums.FilterType.No) Signal("CA", "Bull Counter Attack", global::Indicator.NCS.NCSEnums.CandleSignal.BullCounterAttack, false, filter_BullCounterAttack);

            #endregion

            #region Bear Counter Attack
            // The bearish mirror: the close must land from just under the previous bullish close
            // up to that close.
            if (!prevIsLongCandle && isLongCandle && prevBody >= 0.4 * avgBody &&
                                body >= 0.4 * avgBody && currentOHLC.Open > prevCurrentOHLC.Close &&
                                currentOHLC.Close <= prevCurrentOHLC.Close + gapping && currentOHLC.Close > prevBodyTop - (prevBody * 0.05))

                if (filter_BearCounterAttack != NCSEnums.FilterType.No) Signal("CA", "Bear Counter Attack", global::Indicator.NCS.NCSEnums.CandleSignal.BearCounterAttack, true, filter_BearCounterAttack);
            #endregion

            #region Bull Sash
            // The current bullish bar opens inside the previous bearish body and closes above that
            // body's open. Any filter other than Yes also needs a close at or above the previous
            // high and a short upper shadow.
            if (prevIsLongCandle && !isLongCandle && prevBody >= 0.4 * avgBody
               && body >= 0.4 * avgBody &&
               currentOHLC.Open <= prevBodyTop && currentOHLC.Open >= prevBodyBottom &&
               currentOHLC.Close > prevCurrentOHLC.Open)
                if (filter_BullSash == NCSEnums.FilterType.Yes || (currentOHLC.Close >= prevCurrentOHLC.High && upperShadow < 0.25 * avgBody)) Signal("SH", "Bull Sash", global::Indicator.NCS.NCSEnums.CandleSignal.BullSash, false, filter_BullSash);
            #endregion

            #region Bear Sash
            // The bearish mirror: it opens inside the previous bullish body and closes below that
            // body's open.
            if (!prevIsLongCandle && isLongCandle && prevBody >= 0.4 * avgBody
               && body >= 0.4 * avgBody &&
               currentOHLC.Open <= prevBodyTop && currentOHLC.Open >= prevBodyBottom &&
               currentOHLC.Close < prevCurrentOHLC.Open)
                if (filter_BearSash == NCSEnums.FilterType.Yes || (currentOHLC.Close <= prevCurrentOHLC.Low && lowerShadow < 0.25 * avgBody)) Signal("SH", "Bear Sash", global::Indicator.NCS.NCSEnums.CandleSignal.BearSash, true, filter_BearSash);
            #endregion

            #region Bull Seperating Line
            // The previous bar is bearish, so its open is its body top, and the current bullish
            // bar must open at or above it and close above it.
            if (prevIsLongCandle && !isLongCandle && prevBody >= 0.4 * avgBody
               && body >= 0.4 * avgBody &&
               currentOHLC.Open >= prevCurrentOHLC.Open - gapping && currentOHLC.Close > prevCurrentOHLC.Open)
                if (filter_BullSeperatingLine == NCSEnums.FilterType.Yes || (upperShadow < (0.25 * avgBody))) Signal("SL", "Bull Seperation Line", global::Indicator.NCS.NCSEnums.CandleSignal.BullSeperatingLine, false, filter_BullSeperatingLine);
            #endregion

            #region Bear Seperating Line
            // The bearish mirror: it opens at or below the previous bullish open and closes below
            // it.
            if (!prevIsLongCandle && isLongCandle && prevBody >= 0.4 * avgBody
               && body >= 0.4 * avgBody &&
               currentOHLC.Open <= prevCurrentOHLC.Open + gapping && currentOHLC.Close < prevCurrentOHLC.Open)
                if (filter_BearSeperatingLine == NCSEnums.FilterType.Yes || (lowerShadow < (0.25 * avgBody))) Signal("SL", "Bear Seperation Line", global::Indicator.NCS.NCSEnums.CandleSignal.BearSeperatingLine, true, filter_BearSeperatingLine);
            #endregion

            #region High Wave
            // Both raw shadows must be at least 0.35 average bodies and the body at most 0.2,
            // while the bar fails the doji test; with an average body of 1, shadows of 0.35 or
            // more around a 0.1 body qualify unless the body is also under 3% of ATR.
            if (currentOHLC.High - bodyTop >= 0.35 * avgBody && bodyBottom - currentOHLC.Low >= 0.35 * avgBody && body <= 0.2 * avgBody && !isDoji)
                if (filter_HighWave == NCSEnums.FilterType.Yes || (Math.Abs(currentOHLC.Close - (prevCurrentOHLC.High + prevCurrentOHLC.Low) / 2) < avgBody * 0.25 && Math.Abs(currentOHLC.Open - (prevCurrentOHLC.High + prevCurrentOHLC.Low) / 2) < avgBody * 0.25)) Signal("HW", "High Wave", global::Indicator.NCS.NCSEnums.CandleSignal.HighWave, false, filter_HighWave);
            #endregion

            #region Three White Soldiers

            // Three bullish bars, with the trend judged at the first of them. Each body is at
            // least 0.3 average bodies, each opens at or below the previous body top, and the
            // closes rise. Each close sits in the top 35% of its range, so a bar with a 10.0 to
            // 11.0 range must close above 10.65.
            if (!prev2IsLongCandle && !prevIsLongCandle && !isLongCandle && prev2DownTrend && prevPrevBody >= 0.3 * avgBody && prevBody >= 0.3 * avgBody && body >= 0.3 * avgBody && prevCurrentOHLC.Open <= prev2BodyTop && currentOHLC.Open <= prevBodyTop && prevOHLC.Close < prevCurrentOHLC.Close && prevCurrentOHLC.Close < currentOHLC.Close && currentOHLC.High - currentOHLC.Close < 0.35 * (currentOHLC.High - currentOHLC.Low) && prevCurrentOHLC.High - prevCurrentOHLC.Close < 0.35 * (prevCurrentOHLC.High - prevCurrentOHLC.Low) && prevOHLC.High - prevOHLC.Close < 0.35 * (prevOHLC.High - prevOHLC.Low))
                if (filter_ThreeWhiteSoldiers == NCSEnums.FilterType.Yes || (upperShadow < avgBody * 0.25 && prevUpperShadow < avgBody * 0.25)) Signal("3S", "Three Soldiers", global::Indicator.NCS.NCSEnums.CandleSignal.ThreeWhiteSoldiers, false, filter_ThreeWhiteSoldiers);
            #endregion

            #region Three Black Crows
            // The bearish mirror: three falling bearish closes, each in the bottom 35% of its
            // range, after an uptrend at the first bar.
            if (prev2IsLongCandle && prevIsLongCandle && isLongCandle && prev2UpTrend && prevPrevBody >= 0.3 * avgBody && prevBody >= 0.3 * avgBody && body >= 0.3 * avgBody && prevCurrentOHLC.Open <= prev2BodyTop && currentOHLC.Open <= prevBodyTop && prevOHLC.Close > prevCurrentOHLC.Close && prevCurrentOHLC.Close > currentOHLC.Close && currentOHLC.Close - currentOHLC.Low < 0.35 * (currentOHLC.High - currentOHLC.Low) && prevCurrentOHLC.Close - prevCurrentOHLC.Low < 0.35 * (prevCurrentOHLC.High - prevCurrentOHLC.Low) && prevOHLC.Close - prevOHLC.Low < 0.35 * (prevOHLC.High - prevOHLC.Low))
                if (filter_ThreeBlackCrows == NCSEnums.FilterType.Yes || (lowerShadow < avgBody * 0.25 && prevLowerShadow < avgBody * 0.25)) Signal("3C", "Three Crows", global::Indicator.NCS.NCSEnums.CandleSignal.ThreeBlackCrows, true, filter_ThreeBlackCrows);
            #endregion

            #region Rising Three / Falling Three
            // The window and volume reads below go back as far as seven bars, so this check keeps
            // them well inside the data.
            if (currentBarIndex > 10)
            {
                // Tries a first bar 4, 5 and then 6 bars back; every bar between it and the
                // scanned bar must open and close within the first bar's high-low range.
                for (int barsBack = 4; barsBack <= 6; barsBack++)
                {
                    var firstOHLC = data[currentBarIndex - barsBack];

                    // For this pattern the trend is taken from the 20- and 50-bar volume averages
                    // at the bar before the first bar, not from the price trend flags used
                    // elsewhere.
                    bool firstUpTrend = avgVolume20[currentBarIndex - barsBack - 1] > avgVolume50[currentBarIndex - barsBack - 1] && avgVolume20[currentBarIndex - barsBack - 1] + (avgVolatility * 0.15) >= avgVolume20[currentBarIndex - barsBack - 1];
                    bool firstDownTrend = avgVolume20[currentBarIndex - barsBack - 1] < avgVolume50[currentBarIndex - barsBack - 1] && avgVolume20[currentBarIndex - barsBack - 1] - (avgVolatility * 0.15) <= avgVolume20[currentBarIndex - barsBack - 1];

                    bool firstIsLongCandle = firstOHLC.Close < firstOHLC.Open;
                    double firstBodyTop = Math.Max(firstOHLC.Close, firstOHLC.Open);
                    double firstBodyBottom = Math.Min(firstOHLC.Close, firstOHLC.Open);
                    double firstBody = firstBodyTop - firstBodyBottom;

                    // The first bar must be bullish, at least 0.4 average bodies, and close in the
                    // top 20% of its range. The scanned bar must be bullish, of similar size, and
                    // close above the first bar's close.
                    if (!isLongCandle && body >= 0.4 * avgBody && currentOHLC.Close > firstOHLC.Close && firstUpTrend && !firstIsLongCandle && firstBody >= 0.4 * avgBody && firstOHLC.High - firstOHLC.Close < 0.2 * (firstOHLC.High - firstOHLC.Low))
                    {
                        bool isInside = true;
                        // The loop runs over bars 1 to barsBack − 1 back, which are the bars
                        // strictly between the first bar and the scanned bar.
                        for (int j = 1; j < barsBack; j++)
                        {
                            var innerOHLC = data[currentBarIndex - j];
                            isInside = isInside && innerOHLC.Open <= firstOHLC.High && innerOHLC.Close <= firstOHLC.High && innerOHLC.Open >= firstOHLC.Low && innerOHLC.Close >= firstOHLC.Low;
                        }

                        if (isInside)
                        {
                            if (filter_RisingThree == NCSEnums.FilterType.Yes || (upperShadow <= avgBody * 0.25 && currentOHLC.Close > firstOHLC.Low))
                                Signal("R3", "Rising Three", global::Indicator.NCS.NCSEnums.CandleSignal.RisingThree, false, filter_RisingThree);
                            // Leaves the search at the first window whose bars fit, whether or not
                            // the filter let the signal through, so shorter windows take
                            // precedence.
                            break;
                        }
                    }

                    // The bearish mirror. Only one of these two branches can pass on a bar,
                    // because they need opposite colours for the scanned bar.
                    if (isLongCandle && body >= 0.4 * avgBody && currentOHLC.Close < firstOHLC.Close && firstDownTrend && firstIsLongCandle && firstBody >= 0.4 * avgBody && firstOHLC.Close - firstOHLC.Low < 0.2 * (firstOHLC.High - firstOHLC.Low))
                    {
                        bool isInside = true;
                        for (int j = 1; j < barsBack; j++)
                        {
                            var innerOHLC = data[currentBarIndex - j];
                            isInside = isInside && innerOHLC.Open <= firstOHLC.High && innerOHLC.Close <= firstOHLC.High && innerOHLC.Open >= firstOHLC.Low && innerOHLC.Close >= firstOHLC.Low;
                        }

                        if (isInside)
                        {
                            // A filter other than Yes also needs the close below the first bar's
                            // low and a short lower shadow.
                            if (filter_FallingThree == NCSEnums.FilterType.Yes || (lowerShadow <= avgBody * 0.25 && currentOHLC.Close < firstOHLC.Low))
                                Signal("F3", "Falling Three", global::Indicator.NCS.NCSEnums.CandleSignal.FallingThree, true, filter_FallingThree);
                            break;
                        }
                    }
                }
            }
            #endregion

            #endregion

            // A bar can match several patterns, so the result may hold more than one entry, or
            // none.
            return new IndicatorNCS(signalsList);

        }

        /// <summary>
        /// Central gate for every pattern. A filter of No drops the signal here even when the
        /// pattern test passed, so the per-pattern checks can stay simple. Any other filter value
        /// adds one entry. isLong follows isLongCandle (Close below Open, a bearish candle), so
        /// IsBullish is its negation.
        /// </summary>
        private void Signal(string shortName, string name, global::Indicator.NCS.NCSEnums.CandleSignal candleSignal, bool isLong, NCSEnums.FilterType enabled)
        {
            if (enabled == NCSEnums.FilterType.No) return;
            // Entries are appended in block order with no de-duplication, so both patterns sharing
            // a short name can appear for the same bar.
            signalsList.Add(new NCSIndicatorValue(shortName, name, candleSignal, !isLong));
        }


    }
}
