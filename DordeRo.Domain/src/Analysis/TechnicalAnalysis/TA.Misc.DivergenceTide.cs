/*
 * Runs a bar-by-bar divergence strategy over an OHLCDataList and tags each non-null bar with the
 * resulting trade state. Calculate walks the bars in order, carrying IsInTrade, TradeSide and Stop
 * from bar to bar. While flat it asks CheckLongSignalConditions and CheckShortSignalConditions for
 * an entry, and while in a trade it asks the matching close check. Both entry checks combine a
 * candle condition on bar1 and bar2 with a backward RSI scan for an extreme beyond RSILowBound or
 * RSIHighBound. That scan is followed by a forward scan for bars whose price extends past the
 * extreme while RSI does not, and the short check also needs both closes below their OOC values.
 * The last such bar, offset by noiseLevel, sets the stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using MoreLinq;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class Misc
        {
            public partial class DivergenceTide
            {

                #region Private Classes
                
                /// <summary>
                /// Result of an entry check: whether it fired and, if so, the bar index whose low
                /// (long) or high (short) is offset by noiseLevel to give the stop. StopBar is -1
                /// when there is no signal.
                /// </summary>
                private class SignalResult
                {
                    internal bool IsSignalGenerated { get; set; }
                    internal int StopBar { get; set; }
                }
                
                private partial class Settings
                {
                    /// <summary>
                    /// The forward scan for a divergent bar begins this many bars past the RSI
                    /// extreme.
                    /// </summary>
                    public int MinBarsToWaitForDivergence { get; set; }

                    public int RSIPeriod { get; set; }
                    public PriceSource RSISource { get; set; }
                    public int RSILowBound { get; set; }
                    public int RSIHighBound { get; set; }
                    /// <summary>
                    /// Backward scans continue while RSI is under RSIResetLongScanBound (long) or
                    /// over RSIResetShortScanBound (short). The extreme found must then pass
                    /// RSILowBound or RSIHighBound.
                    /// </summary>
                    public int RSIResetLongScanBound { get; set; }
                    public int RSIResetShortScanBound { get; set; }

                    public int OOCAddPeriod { get; set; }
                    public PriceSource OOCAddSource { get; set; }
                    public int OOCSlowPeriod { get; set; }
                    public PriceSource OOCSlowSource { get; set; }
                    public int OOCFastPeriod { get; set; }
                    public PriceSource OOCFastSource { get; set; }

                    public int NoiseATRPeriod { get; set; }
                    public double NoiseATRCount { get; set; }
                }
                
                #endregion Private Classes

                #region Private Variables
                
                /// <summary>
                /// Recreated at the start of every Calculate call.
                /// </summary>
                private Settings SettingsVals = null;
                /// <summary>
                /// Bars are fetched by position in Data.Data, so the BarIndex values that Calculate
                /// reads must match list positions.
                /// </summary>
                private OHLCDataList Data = null;
                /// <summary>
                /// Trade state carried from one bar to the next; Stop is set to -1 whenever a trade
                /// closes.
                /// </summary>
                private bool IsInTrade;
                private double Stop;
                private TradeSides TradeSide;
                /// <summary>
                /// CurrentBar and CurrentBarIndex point at the bar Calculate is processing; the RSI
                /// scans and GetBarBack count from CurrentBarIndex.
                /// </summary>
                private OHLCEntry CurrentBar;
                private int CurrentBarIndex;
                /// <summary>
                /// Every check first tests its own set of these bar and indicator fields for null
                /// and reports no signal or no close if any is missing.
                /// </summary>
                private OHLCEntry bar0 = null, bar1 = null, bar2 = null;
                private IndicatorOscillatorOnChange bar1OOC;
                private IndicatorRSI bar1RSI;
                private IndicatorNCS bar1NCS;
                private IndicatorA1Divergency bar1A1Div;
                private IndicatorOscillatorOnChange bar2OOC;
                private IndicatorNCS bar2NCS;
                /// <summary>
                /// Price buffer that is subtracted from or added to OOC values, reference extremes
                /// and stop prices, so that moves no larger than it do not count.
                /// </summary>
                private double noiseLevel;
                
                #endregion Private Variables

                #region Public functions
                
                /// <summary>
                /// Processes bars in list order, and each bar's decisions see the state left by
                /// earlier bars. Within one bar the order is entry, then modify, then close, then
                /// writing the indicator.
                /// </summary>
                public void Calculate(OHLCDataList data)
                {
                    SettingsVals = new Settings();

                    this.Data = data;
                    // Starting flat means the first bar processed can only produce an entry.
                    IsInTrade = false;

                    foreach (var bar in data.Data)
                    {
                        CurrentBar = bar;
                        // BarIndex becomes the position used by every later lookup into Data.Data.
                        CurrentBarIndex = bar.BarIndex;

                        if (CurrentBar != null)
                        {
                            GetIndicatorVals();

                            if (LookForEntry())
                            {
                                // Long is checked before short. If both fire on one bar, the short
                                // branch runs last, so its Stop and TradeSide are the ones kept.
                                var longSignalResult = CheckLongSignalConditions();

                                if (longSignalResult.IsSignalGenerated)
                                {
                                    double setiQty = 1;
                                    // Example: a stop bar low of 98.2 with noiseLevel 0.3 gives a
                                    // long stop of 97.9.
                                    Stop = GetBarAtIndex(longSignalResult.StopBar).Low - noiseLevel;
                                    double? limit = null;

                                    IsInTrade = true;
                                    TradeSide = TradeSides.Long;
                                }

                                var shortSignalResult = CheckShortSignalConditions();

                                if (shortSignalResult.IsSignalGenerated)
                                {
                                    double setiQty = 1;
                                    // The short stop sits noiseLevel above the stop bar's high;
                                    // for example, a high of 105.0 with noise 0.3 gives 105.3.
                                    Stop = GetBarAtIndex(shortSignalResult.StopBar).High + noiseLevel;
                                    double? limit = null;

                                    IsInTrade = true;
                                    TradeSide = TradeSides.Short;
                                }
                            }

                            if (LookForModify())
                            {
                            }

                            // This block runs after the entry block, so a trade opened on this bar
                            // is already tested for closing on the same bar.
                            if (LookForClose())
                            {
                                // After a long closes, TradeSide becomes Close, so the short test
                                // below cannot also fire on this bar.
                                if (TradeSide == TradeSides.Long && CheckCloseLongConditions() )
                                {
                                    IsInTrade = false;
                                    TradeSide = TradeSides.Close;
                                    // -1 marks that no stop is active.
                                    Stop = -1;
                                }
                                if (TradeSide == TradeSides.Short && CheckCloseShortConditions() )
                                {
                                    IsInTrade = false;
                                    TradeSide = TradeSides.Close;
                                    Stop = -1;
                                }

                            }

                            // Written for every non-null bar whether or not anything changed,
                            // carrying the current TradeSide and Stop in that order. On a fresh
                            // instance, Stop is 0 until the first entry because the field starts
                            // at its default.
                            var indicator = new TAIndicator
                            {
                                Type = Indicators.StratA1Divergency,
                                Settings = new List<object>(),
                                Values = new List<object> {TradeSide,Stop},
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };

                            CurrentBar.AddIndicator(indicator);
                        }
                    }
                }

                /// <summary>
                /// Returns null for a negative index; any other index goes straight to Data.Data
                /// with no upper-bound check.
                /// </summary>
                public OHLCEntry GetBarAtIndex(int index)
                {
                    if (index >= 0)
                    {
                        return Data.Data[index];
                    }
                    else
                    {
                        return null;
                    }
                }

                /// <summary>
                /// Counts back from CurrentBarIndex: barsBack 0 is the current bar, and going back
                /// past the first bar gives null.
                /// </summary>
                private OHLCEntry GetBarBack(int barsBack)
                {
                    if (CurrentBarIndex - barsBack >= 0)
                    {
                        return Data.Data[CurrentBarIndex - barsBack];
                    }
                    return null;
                }

                #endregion Public functions

                #region Helper functions

                private void GetIndicatorVals()
                {
                }
                
                #endregion Helper functions

                #region TA Functions
                
                /// <summary>
                /// Long entry requires the last NCS signal on bar2 to be bullish and bar1 to close
                /// above bar2's open. After that, an RSI trough under RSILowBound must be followed
                /// by at least one bar making a lower low beyond noiseLevel with a higher RSI.
                /// </summary>
                private SignalResult CheckLongSignalConditions()
                {
                    if (bar1 != null &&
                        bar2 != null &&
                        bar1RSI != null &&
                        bar1OOC != null &&
                        bar2NCS != null &&
                        bar2OOC != null)
                    {
                        // Any() is checked before Last(), so an empty signal list yields false
                        // rather than an exception.
                        bool divergenceLongSignal = bar2NCS!=null && bar2NCS.Signals.Any() && bar2NCS.Signals.Last().IsBullish && (bar1.Close > bar2.Open);

                        if (divergenceLongSignal)
                        {

                            // Starting 3 bars back leaves the current bar and the two before it
                            // out of the trough search.
                            int startScan = 3;

                            double? lowestRSIAtLowerBarIndex = null;
                            int? lowerRSIBarIndex = null;

                            bool noRSIFound = false;
                            for (int barsBack = startScan; !noRSIFound; barsBack++)
                            {
                                if (CurrentBarIndex - barsBack >= 0)
                                {

                                    IndicatorRSI rsi = IndicatorRSI.Parse(TA.GetIndicator(Data, CurrentBarIndex - barsBack, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                                    // The trough search covers one run of RSI below
                                    // RSIResetLongScanBound and keeps the lowest value. On ties
                                    // the more recent bar stays, because the comparison is strict.
                                    if (rsi != null && rsi.Value < SettingsVals.RSIResetLongScanBound)
                                    {
                                        if (lowestRSIAtLowerBarIndex == null)
                                        {
                                            lowestRSIAtLowerBarIndex = rsi.Value;
                                            lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                        }
                                        else if (rsi.Value < lowestRSIAtLowerBarIndex)
                                        {
                                            lowestRSIAtLowerBarIndex = rsi.Value;
                                            lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                        }
                                    }
                                    else
                                    {
                                        noRSIFound = true;
                                    }
                                }
                                else
                                {
                                    break;
                                }


                            }

                            // A null trough, which results when the first scanned bar already
                            // fails the bound, compares false here.
                            if (lowestRSIAtLowerBarIndex < SettingsVals.RSILowBound)
                            {
                                var lowerRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, lowerRSIBarIndex.Value, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                                if (lowerRSI != null)
                                {
                                    var lowestPricePointAtLowerBarIndex = GetBarAtIndex(lowerRSIBarIndex.Value).Low;
                                    var lowestRSIPointAtLowerBarIndex = lowerRSI.Value;

                                    List<int> candidateRSIValueIndices = new List<int>();
                                    // The forward window runs from trough +
                                    // MinBarsToWaitForDivergence up to the bar before the current
                                    // one. For example, a trough at 30 with a wait of 5 and
                                    // current bar 45 checks bars 35 to 44.
                                    for (int i = lowerRSIBarIndex.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                                    {

                                        if (CurrentBarIndex - i >= 0)
                                        {


                                            IndicatorRSI currentRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));


                                            var currentBarLowPricePoint = GetBarAtIndex(i).Low;
                                            var currentBarLowRSIValue = currentRSI.Value;

                                            // Example: reference low 50, RSI 25, noise 0.2. A low
                                            // of 49.7 with RSI 28 qualifies and becomes the
                                            // reference. A later low of 49.6 then fails, because
                                            // it must beat 49.5.
                                            if ((currentBarLowPricePoint) < (lowestPricePointAtLowerBarIndex - noiseLevel)
                                                && currentBarLowRSIValue > lowestRSIPointAtLowerBarIndex)
                                            {
                                                candidateRSIValueIndices.Add(i);

                                                lowestPricePointAtLowerBarIndex = currentBarLowPricePoint;
                                                lowestRSIPointAtLowerBarIndex = currentBarLowRSIValue;

                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }

                                    }

                                    if (candidateRSIValueIndices.Any())
                                    {
                                        // Last() is the most recent qualifying bar, which is also
                                        // the lowest low of the chain; Calculate places the stop
                                        // noiseLevel below its low.
                                        return new SignalResult { IsSignalGenerated = true, StopBar = candidateRSIValueIndices.Last() };

                                    }

                                }
                            }
                        }
                    }

                    return new SignalResult { IsSignalGenerated = false, StopBar = -1 };

                }

                /// <summary>
                /// The short entry mirrors the long one with highs and RSI peaks. It also needs
                /// both bar1 and bar2 to close below their OOC values by more than noiseLevel.
                /// </summary>
                private SignalResult CheckShortSignalConditions()
                {

                    if (bar1 != null &&
                        bar2 != null &&
                        bar1RSI != null &&
                        bar1OOC != null &&
                        bar2NCS != null &&
                        bar2OOC != null)
                    {
                        // Example: bar1OOC 100, bar2OOC 101, noise 0.5. Closes of 99.4 and 100.3
                        // both qualify, since 99.4 < 99.5 and 100.3 < 100.5.
                        bool bar1NCSIsSignal = bar1.Close < (bar1OOC.Value - noiseLevel)
                                               && bar2.Close < (bar2OOC.Value - noiseLevel);

                        // Needs the last bar2 NCS signal to be non-bullish and bar1 to close below
                        // bar2's open.
                        bool divergenceShortSignal = bar2NCS != null && bar2NCS.Signals.Any()
                            && !bar2NCS.Signals.Last().IsBullish
                            && bar1.Close < bar2.Open;

                        if (bar1NCSIsSignal &&
                            divergenceShortSignal)
                        {

                            int startScan = 3;

                            double? highestRSIAtLowerBarIndex = null;
                            int? lowerRSIBarIndex = null;

                            bool noRSIFound = false;
                            for (int barsBack = startScan; !noRSIFound; barsBack++)
                            {
                                if (CurrentBarIndex - barsBack >= 0)
                                {

                                    IndicatorRSI rsi = IndicatorRSI.Parse(TA.GetIndicator(Data, CurrentBarIndex - barsBack, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));


                                    // Scans the run of RSI above RSIResetShortScanBound, keeping
                                    // the highest value and its bar.
                                    if (rsi != null && rsi.Value > SettingsVals.RSIResetShortScanBound)
                                    {
                                        if (highestRSIAtLowerBarIndex == null)
                                        {
                                            highestRSIAtLowerBarIndex = rsi.Value;
                                            lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                        }
                                        else if (rsi.Value > highestRSIAtLowerBarIndex)
                                        {
                                            highestRSIAtLowerBarIndex = rsi.Value;
                                            lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                        }
                                    }
                                    else
                                    {
                                        noRSIFound = true;
                                    }
                                }
                                else
                                {
                                    break;
                                }


                            }

                            // The peak must exceed RSIHighBound; a null peak compares false.
                            if (highestRSIAtLowerBarIndex > SettingsVals.RSIHighBound)
                            {
                                var lowerRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, lowerRSIBarIndex.Value, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                                if (lowerRSI != null)
                                {
                                    var highestPricePointAtLowerBarIndex = GetBarAtIndex(lowerRSIBarIndex.Value).High;
                                    var highestRSIPointAtLowerBarIndex = lowerRSI.Value;

                                    List<int> candidateRSIValueIndices = new List<int>();
                                    for (int i = lowerRSIBarIndex.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                                    {

                                        if (CurrentBarIndex - i >= 0)
                                        {


                                            IndicatorRSI currentRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));


                                            var currentBarHighPricePoint = GetBarAtIndex(i).High;
                                            var currentBarHighRSIValue = currentRSI.Value;

                                            // Each accepted bar must beat the previous reference
                                            // high by more than noiseLevel with a lower RSI, and
                                            // it then becomes the reference.
                                            if ((currentBarHighPricePoint) > (highestPricePointAtLowerBarIndex + noiseLevel)
                                                && currentBarHighRSIValue < highestRSIPointAtLowerBarIndex)
                                            {
                                                candidateRSIValueIndices.Add(i);

                                                highestPricePointAtLowerBarIndex = currentBarHighPricePoint;
                                                highestRSIPointAtLowerBarIndex = currentBarHighRSIValue;

                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }

                                    }

                                    if (candidateRSIValueIndices.Any())
                                    {
                                        // StopBar is the last and highest high in the chain;
                                        // Calculate places the stop noiseLevel above it.
                                        return new SignalResult { IsSignalGenerated = true, StopBar = candidateRSIValueIndices.Last() };

                                    }
                                }
                            }
                        }
                    }

                    return new SignalResult { IsSignalGenerated = false, StopBar = -1 };
                }

                /// <summary>
                /// Long exit happens when both bar1 and bar2 close more than noiseLevel below their
                /// OOC values; missing bar data keeps the trade open.
                /// </summary>
                private bool CheckCloseLongConditions()
                {

                    if (bar1 != null &&
                        bar2 != null &&
                        bar1OOC != null &&
                        bar2OOC != null)
                    {

                        bool bar1NCSIsSignal = bar1.Close < (bar1OOC.Value - noiseLevel)
                                               && bar2.Close < (bar2OOC.Value - noiseLevel);

                        if (bar1NCSIsSignal)
                        {
                            return true;
                        }
                    }

                    return false;

                }

                /// <summary>
                /// Short exit mirrors the long one: both closes must be above OOC by more than
                /// noiseLevel, so OOC 100 with noise 0.5 needs a close above 100.5.
                /// </summary>
                private bool CheckCloseShortConditions()
                {

                    if (bar1 != null &&
                        bar2 != null &&
                        bar1OOC != null &&
                        bar2OOC != null)
                    {

                        bool bar1NCSIsSignal = bar1.Close > (bar1OOC.Value + noiseLevel)
                                               && bar2.Close > (bar2OOC.Value + noiseLevel);

                        if (bar1NCSIsSignal)
                        {
                            return true;
                        }
                    }

                    return false;

                }

                /// <summary>
                /// Entries are sought only while flat, and the close and modify tests below only
                /// while in a trade.
                /// </summary>
                private bool LookForEntry()
                {
                    return !IsInTrade;
                }

                private bool LookForClose()
                {
                    return IsInTrade;
                }

                private bool LookForModify()
                {
                    return IsInTrade;
                }

                /// <summary>
                /// Same bearish-divergence search as the short entry check, but it starts one bar
                /// back and has no candle precondition.
                /// </summary>
                private void FindHighDivergences()
                {
                    int startScan = 1;

                    double? highestRSIAtLowerBarIndex = null;
                    int? lowerRSIBarIndex = null;

                    bool noRSIFound = false;
                    for (int barsBack = startScan; !noRSIFound; barsBack++)
                    {
                        if (CurrentBarIndex - barsBack >= 0)
                        {

                            IndicatorRSI rsi = IndicatorRSI.Parse(TA.GetIndicator(Data,
                                CurrentBarIndex - barsBack, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                            // Keeps the highest RSI in the run above RSIResetShortScanBound; the
                            // first bar at or below it, or without RSI, ends the run.
                            if (rsi != null && rsi.Value > SettingsVals.RSIResetShortScanBound)
                            {
                                if (highestRSIAtLowerBarIndex == null)
                                {
                                    highestRSIAtLowerBarIndex = rsi.Value;
                                    lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                }
                                else if (rsi.Value > highestRSIAtLowerBarIndex)
                                {
                                    highestRSIAtLowerBarIndex = rsi.Value;
                                    lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                }
                            }
                            else
                            {
                                noRSIFound = true;
                            }
                        }
                        else
                        {
                            break;
                        }


                    }

                    if (highestRSIAtLowerBarIndex > SettingsVals.RSIHighBound)
                    {
                        var lowerRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, lowerRSIBarIndex.Value, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                        if (lowerRSI != null)
                        {
                            var highestPricePointAtLowerBarIndex = GetBarAtIndex(lowerRSIBarIndex.Value).High;
                            var highestRSIPointAtLowerBarIndex = lowerRSI.Value;

                            List<int> candidateRSIValueIndices = new List<int>();
                            // Window example: a peak at bar 20 with a wait of 5 and current bar 30
                            // gives bars 25 to 29.
                            for (int i = lowerRSIBarIndex.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                            {

                                if (CurrentBarIndex - i >= 0)
                                {


                                    IndicatorRSI currentRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                                    var currentBarHighPricePoint = GetBarAtIndex(i).High;
                                    var currentBarHighRSIValue = currentRSI.Value;

                                    // Accepts a higher high beyond noiseLevel with a lower RSI;
                                    // the accepted bar replaces the reference for later bars.
                                    if ((currentBarHighPricePoint) > (highestPricePointAtLowerBarIndex + noiseLevel)
                                        && currentBarHighRSIValue < highestRSIPointAtLowerBarIndex)
                                    {
                                        candidateRSIValueIndices.Add(i);
                                        highestPricePointAtLowerBarIndex = currentBarHighPricePoint;
                                        highestRSIPointAtLowerBarIndex = currentBarHighRSIValue;
                                    }
                                }
                                else
                                {
                                    break;
                                }

                            }

                        }
                    }
                }

                /// <summary>
                /// Bullish counterpart: tracks the lowest RSI in the run below
                /// RSIResetLongScanBound, starting one bar back.
                /// </summary>
                private void FindLowDivergences()
                {
                    int startScan = 1;

                    double? lowestRSIAtLowerBarIndex = null;
                    int? lowerRSIBarIndex = null;

                    bool noRSIFound = false;
                    for (int barsBack = startScan; !noRSIFound; barsBack++)
                    {
                        if (CurrentBarIndex - barsBack >= 0)
                        {

                            IndicatorRSI rsi = IndicatorRSI.Parse(TA.GetIndicator(Data,
                                CurrentBarIndex - barsBack, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                            if (rsi != null && rsi.Value < SettingsVals.RSIResetLongScanBound)
                            {
                                if (lowestRSIAtLowerBarIndex == null)
                                {
                                    lowestRSIAtLowerBarIndex = rsi.Value;
                                    lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                }
                                else if (rsi.Value < lowestRSIAtLowerBarIndex)
                                {
                                    lowestRSIAtLowerBarIndex = rsi.Value;
                                    lowerRSIBarIndex = CurrentBarIndex - barsBack;
                                }
                            }
                            else
                            {
                                noRSIFound = true;
                            }
                        }
                        else
                        {
                            break;
                        }


                    }

                    // The forward search continues only for a trough under RSILowBound; a null
                    // trough compares false.
                    if (lowestRSIAtLowerBarIndex < SettingsVals.RSILowBound)
                    {
                        var lowerRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, lowerRSIBarIndex.Value, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                        if (lowerRSI != null)
                        {
                            var lowestPricePointAtLowerBarIndex = GetBarAtIndex(lowerRSIBarIndex.Value).Low;
                            var lowestRSIPointAtLowerBarIndex = lowerRSI.Value;

                            List<int> candidateRSIValueIndices = new List<int>();
                            for (int i = lowerRSIBarIndex.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                            {

                                if (CurrentBarIndex - i >= 0)
                                {


                                    IndicatorRSI currentRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                                    var currentBarLowPricePoint = GetBarAtIndex(i).Low;
                                    var currentBarLowRSIValue = currentRSI.Value;

                                    // Accepts a lower low beyond noiseLevel with a higher RSI;
                                    // each accepted bar tightens the reference for the bars after
                                    // it.
                                    if ((currentBarLowPricePoint) < (lowestPricePointAtLowerBarIndex - noiseLevel)
                                        && currentBarLowRSIValue > lowestRSIPointAtLowerBarIndex)
                                    {
                                        candidateRSIValueIndices.Add(i);
                                        lowestPricePointAtLowerBarIndex = currentBarLowPricePoint;
                                        lowestRSIPointAtLowerBarIndex = currentBarLowRSIValue;
                                    }
                                }
                                else
                                {
                                    break;
                                }

                            }

                        }
                    }
                }

                #endregion TA functions

            }
        }
    }
}
