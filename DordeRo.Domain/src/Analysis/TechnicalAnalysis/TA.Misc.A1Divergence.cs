/*
 * Runs a bar-by-bar long/short state machine over an OHLC series and tags every bar with the
 * resulting trade side and stop level. Calculate walks the bars in order, sets the shared
 * current-bar fields, and gates each step on IsInTrade: entry checks run only while flat, close
 * checks only while in a trade. An entry needs two things. First, the two prior-bar closes must
 * sit beyond their oscillator values by noiseLevel, with a matching trend signal. Second, an RSI
 * extreme must be followed by a price/RSI divergence. The stop comes from the last divergence bar
 * found. All helpers read and write the instance fields, so Calculate must run the bars in
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Helpers;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class Misc
        {
            public partial class A1Divergence
            {
                #region Variables
                /// <summary>
                /// Rebuilt at the start of every Calculate call; it supplies the RSI source,
                /// period, scan bounds, extreme bounds and the wait before divergence bars count.
                /// </summary>
                Settings SettingsVals;
                OHLCDataList Data;
                /// <summary>
                /// IsInTrade, Stop and TradeSide form the position state carried from one bar to
                /// the next; they are copied into each bar's output indicator.
                /// </summary>
                bool IsInTrade;
                double Stop;
                TradeSides TradeSide;

                /// <summary>
                /// CurrentBarIndex is taken from the bar's BarIndex but used as a position in
                /// Data.Data, so BarIndex must equal the bar's list position.
                /// </summary>
                OHLCEntry CurrentBar;
                int CurrentBarIndex;
                OHLCEntry bar0;
                OHLCEntry bar1;
                OHLCEntry bar2;

                /// <summary>
                /// The signal and close checks require these prior-bar indicator fields to be
                /// non-null; while any required one is null they report no signal and no close.
                /// </summary>
                IndicatorOscillatorOnChange bar1OOC;
                IndicatorRSI bar1RSI;
                IndicatorNCS bar1NCS;
                IndicatorA1Divergency bar1A1Div;

                IndicatorOscillatorOnChange bar2OOC;
                IndicatorNCS bar2NCS;

                /// <summary>
                /// Margin added to or subtracted from every price threshold, so a close must clear
                /// an oscillator value by more than this amount to count.
                /// </summary>
                double noiseLevel;
                #endregion Variables

                /// <summary>
                /// Only IsInTrade is reset here; Stop and TradeSide keep whatever they held until a
                /// signal or close on this run assigns them.
                /// </summary>
                public void Calculate(OHLCDataList data)
                {
                    SettingsVals = new Settings();
                    Data = data;
                    IsInTrade = false;

                    foreach (var bar in data.Data)
                    {
                        CurrentBar = bar;
                        CurrentBarIndex = bar.BarIndex;

                        // A null entry in the list is skipped entirely and gets no output
                        // indicator.
                        if (CurrentBar != null)
                        {
                            //Get indicators
                            GetIndicatorVals();


                            //Look for Entry, Close and Modify
                            if (LookForEntry())
                            {
                                //Check Long First
                                SignalResult longResult = CheckLongSignalConditions();
                                // The long stop sits noiseLevel below the low of the last bar in
                                // the detected divergence chain.
                                if(longResult.IsSignalGenerated)
                                {
                                    Stop = GetBarAtIndex(longResult.StopBar).Low - noiseLevel;

                                    IsInTrade = true;
                                    TradeSide = TradeSides.Long;
                                }

                                //Check Short 
                                SignalResult shortResult = CheckShortSignalConditions();
                                // The short check runs even when the long check fired on this bar;
                                // if both fire, the short side and stop overwrite the long ones.
                                if (shortResult.IsSignalGenerated)
                                {
                                    Stop = GetBarAtIndex(shortResult.StopBar).High + noiseLevel;

                                    IsInTrade = true;
                                    TradeSide = TradeSides.Short;
                                }
                            }

                            if (LookForModify())
                            {
                            }

                            // This runs after the entry step on the same bar, so a position opened
                            // on this bar can be closed on it too if the close conditions already
                            // hold.
                            if (LookForClose())
                            {
                                if(TradeSide == TradeSides.Long && CheckCloseLongConditions())
                                {
                                    IsInTrade = false;
                                    TradeSide = TradeSides.Close;
                                    // Stop is set to -1 while flat, so the emitted values show no
                                    // active stop.
                                    Stop = -1;
                                }

                                // After a long close TradeSide is Close, so this short close check
                                // cannot also fire on the same bar.
                                if(TradeSide == TradeSides.Short && CheckCloseShortConditions())
                                {
                                    IsInTrade = false;
                                    TradeSide = TradeSides.Close;
                                    Stop = -1;
                                }
                            }
                            
                            //Add Indicator
                            var TrendSignal = new TAIndicator()
                            {
                                Type = Indicators.StratA1Divergency,
                                Settings = new List<object>() { },
                                Values = new List<object>() { TradeSide, Stop },
                                PaintLocation = IndicatorLocations.BelowChartNoRange,
                            };
                            // The indicator records the state after this bar's entry and close
                            // steps, as the pair of TradeSide and Stop.
                            CurrentBar.AddIndicator(TrendSignal);
                        }
                            
                    }

                }

                /// <summary>
                /// Treats index as a position in Data.Data; a negative index, such as the -1
                /// StopBar of a failed signal, returns null instead of a bar.
                /// </summary>
                public OHLCEntry GetBarAtIndex(int index)
                {
                    if (index >= 0)
                    {
                        return Data.Data[index];
                    }
                    return null;
                }

                /// <summary>
                /// Returns the bar barsBack positions before the current one, or null when that
                /// would fall before the first bar.
                /// </summary>
                OHLCEntry GetBarBack(int barsBack)
                {
                    if (CurrentBarIndex - barsBack >= 0)
                    {
                        return Data.Data[CurrentBarIndex - barsBack];
                    }
                    return null;
                }

                private void GetIndicatorVals()
                {
                }

                /// <summary>
                /// Stage 1 checks the oscillator threshold and the trend. Stage 2 finds the lowest
                /// RSI in the run of low readings just before the current bar. Stage 3 looks for
                /// later bars whose lows fall while RSI rises from that point.
                /// </summary>
                private SignalResult CheckLongSignalConditions()
                {
                    if (bar1 != null && bar2 != null && bar1RSI != null && bar1OOC != null && bar2NCS != null && bar2OOC != null)
                    {
                        // Both prior bars must close above their oscillator value by more than
                        // noiseLevel.
                        bool aboveLongToThershold = bar1.Close > bar1OOC.Value + noiseLevel && bar2.Close > bar2OOC.Value + noiseLevel;
                        // The latest NCS signal on bar2 must be bullish, and bar1 must close
                        // higher than bar2.
                        bool isBullishTrend = bar2NCS != null && bar2NCS.Signals.Any() && bar2NCS.Signals.Last().IsBullish && bar1.Close > bar2.Close;

                        if (aboveLongToThershold && isBullishTrend) //stage 1 is done
                        {
                            //Find lowest point for RSI lows
                            int rsiCountBackStart = 3;
                            double? minRSI = null;
                            int? minRSIBar = null;

                            bool shouldBreak = false;
                            // The scan starts three bars back, so the bars nearest the current one
                            // are never chosen as the RSI low.
                            int incl = rsiCountBackStart;
                            while (!shouldBreak)
                            {
                                if (CurrentBarIndex - incl >= 0)
                                {
                                    var rsiIndTmp = IndicatorRSI.Parse(TA.GetIndicator(Data, CurrentBarIndex - incl, Indicators.RSI, new object[] { SettingsVals.RSISource, SettingsVals.RSIPeriod }));

                                    // The backward scan continues only while RSI stays below the
                                    // reset bound. For example, at current index 50 with RSI below
                                    // the bound at 47, 46 and 45 but not at 44, bars 47 to 45 are
                                    // scanned and the lowest of them is kept.
                                    if (rsiIndTmp != null && rsiIndTmp.Value < SettingsVals.RSIResetLongScanBound)
                                    {
                                        if (minRSI == null)
                                        {
                                            minRSI = rsiIndTmp.Value;
                                            minRSIBar = CurrentBarIndex - incl;
                                        }
                                        else if (rsiIndTmp.Value < minRSI)
                                        {
                                            minRSI = rsiIndTmp.Value;
                                            minRSIBar = CurrentBarIndex - incl;
                                        }

                                        incl++;
                                    }
                                    else
                                    {
                                        shouldBreak = true;
                                    }
                                }
                                else
                                {
                                    // Reaching the start of the series also ends the scan, keeping
                                    // any minimum found so far.
                                    break;
                                }
                            }

                            // When no bar qualified, minRSI is null and the lifted comparison is
                            // false, so no signal is produced; otherwise the low must also be
                            // under RSILowBound.
                            if (minRSI < SettingsVals.RSILowBound)
                            {
                                var rsilowest = IndicatorRSI.Parse(TA.GetIndicator(Data, minRSIBar.Value, Indicators.RSI, new object[] { SettingsVals.RSISource, SettingsVals.RSIPeriod }));

                                if (rsilowest != null)
                                {
                                    // The low and RSI at the RSI minimum become the starting
                                    // reference for the divergence chain.
                                    double lastMinPriceBar = GetBarAtIndex(minRSIBar.Value).Low;
                                    double lastRSI = rsilowest.Value;

                                    List<int> returnBars = new List<int>();

                                    // Candidates run from MinBarsToWaitForDivergence bars after
                                    // the minimum up to the bar before the current one. For
                                    // example, with the minimum at 45, a wait of 2 and current
                                    // index 50, bars 47 to 49 are checked.
                                    for (int i = minRSIBar.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                                    {
                                        if (CurrentBarIndex - i >= 0)
                                        {
                                            var rsiIndTmp = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, new object[] { SettingsVals.RSISource, SettingsVals.RSIPeriod }));

                                            double lowBar = GetBarAtIndex(i).Low;
                                            double rsiBar = rsiIndTmp.Value;

                                            // A bar joins the chain when its low is below the
                                            // reference low by more than noiseLevel while its RSI
                                            // is higher. It then becomes the new reference.
                                            // Example: a reference low of 100 with RSI 25, noise
                                            // 0.5; a bar with low 99 and RSI 28 qualifies, and
                                            // then the next bar must go below 99 with RSI above
                                            // 28.
                                            if (lowBar < lastMinPriceBar - noiseLevel && rsiBar > lastRSI) //these two conditions define the divergence
                                            {
                                                returnBars.Add(i);
                                                lastMinPriceBar = lowBar;
                                                lastRSI = rsiBar;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // Any chained bar is enough to signal, and the stop is placed
                                    // at the most recent one.
                                    bool divergenceFound = returnBars.Any();

                                    if (divergenceFound)
                                    {
                                        return new SignalResult()
                                        {
                                            IsSignalGenerated = true,
                                            StopBar = returnBars.Last()
                                        };
                                    }
                                }
                            }
                        }

                    }

                    return new SignalResult()
                    {
                        IsSignalGenerated = false,
                        StopBar = -1
                    };
                }

                private SignalResult CheckShortSignalConditions()
                {
                    if (bar1 != null && bar2 != null && bar1RSI != null && bar1OOC != null && bar2NCS != null && bar2OOC != null )
                    {
                        // This is the mirror of the long threshold: both prior closes must sit
                        // below their oscillator values by more than noiseLevel.
                        bool aboveLongToThershold = bar1.Close < bar1OOC.Value - noiseLevel && bar2.Close < bar2OOC.Value - noiseLevel;
                        // The latest NCS signal on bar2 must be non-bullish, and bar1 must close
                        // lower than bar2.
                        bool isNonBullishTrend = bar2NCS != null && bar2NCS.Signals.Any() && !bar2NCS.Signals.Last().IsBullish && bar1.Close < bar2.Close;

                        if (aboveLongToThershold && isNonBullishTrend) //stage 1 is done
                        {
                            //Find highest point for RSI highs
                            int rsiCountBackStart = 3;
                            double? maxRSI = null;
                            int? maxRSIBar = null;

                            bool shouldBreak = false;
                            int incl = rsiCountBackStart;
                            while (!shouldBreak)
                            {
                                if (CurrentBarIndex - incl >= 0)
                                {
                                    var rsiIndTmp = IndicatorRSI.Parse(TA.GetIndicator(Data, CurrentBarIndex - incl, Indicators.RSI, new object[] { SettingsVals.RSISource, SettingsVals.RSIPeriod }));

                                    // The backward scan continues while RSI stays above the short
                                    // reset bound, and the highest reading in that run is kept.
                                    if (rsiIndTmp != null && rsiIndTmp.Value > SettingsVals.RSIResetShortScanBound)
                                    {
                                        if (maxRSI == null)
                                        {
                                            maxRSI = rsiIndTmp.Value;
                                            maxRSIBar = CurrentBarIndex - incl;
                                        }
                                        else if (rsiIndTmp.Value > maxRSI)
                                        {
                                            maxRSI = rsiIndTmp.Value;
                                            maxRSIBar = CurrentBarIndex - incl;
                                        }

                                        incl++;
                                    }
                                    else
                                    {
                                        shouldBreak = true;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // A null maxRSI compares false, so a signal also needs the peak to
                            // exceed RSIHighBound.
                            if (maxRSI > SettingsVals.RSIHighBound)
                            {
                                var rsihighest = IndicatorRSI.Parse(TA.GetIndicator(Data, maxRSIBar.Value, Indicators.RSI, new object[] { SettingsVals.RSISource, SettingsVals.RSIPeriod }));

                                if (rsihighest != null)
                                {
                                    double lastMaxPriceBar = GetBarAtIndex(maxRSIBar.Value).High;
                                    double lastRSI = rsihighest.Value;

                                    List<int> returnBars = new List<int>();

                                    for (int i = maxRSIBar.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                                    {
                                        if (CurrentBarIndex - i >= 0)
                                        {
                                            var rsiIndTmp = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, new object[] { SettingsVals.RSISource, SettingsVals.RSIPeriod }));

                                            double highBar = GetBarAtIndex(i).High;
                                            double rsiBar = rsiIndTmp.Value;

                                            // Here the divergence is a high above the reference
                                            // high by more than noiseLevel, paired with a lower
                                            // RSI; each hit becomes the new reference.
                                            if (highBar > lastMaxPriceBar + noiseLevel && rsiBar < lastRSI) //these two conditions define the divergence
                                            {
                                                returnBars.Add(i);
                                                lastMaxPriceBar = highBar;
                                                lastRSI = rsiBar;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    bool divergenceFound = returnBars.Any();

                                    if (divergenceFound)
                                    {
                                        return new SignalResult()
                                        {
                                            IsSignalGenerated = true,
                                            StopBar = returnBars.Last()
                                        };
                                    }
                                }
                            }


                        }

                    }

                    return new SignalResult()
                    {
                        IsSignalGenerated = false,
                        StopBar = -1
                    };
                }

                /// <summary>
                /// A long closes when both prior closes fall below their oscillator values by more
                /// than noiseLevel, the same test that stage 1 of a short entry uses.
                /// </summary>
                private bool CheckCloseLongConditions()
                {
                    if (bar1 != null && bar2 != null && bar1OOC != null && bar2OOC != null)
                    {
                        bool aboveLongToThershold = bar1.Close < bar1OOC.Value - noiseLevel && bar2.Close < bar2OOC.Value - noiseLevel;

                        if (aboveLongToThershold)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                /// <summary>
                /// A short closes when both prior closes rise above their oscillator values by more
                /// than noiseLevel, matching the long entry threshold.
                /// </summary>
                private bool CheckCloseShortConditions()
                {
                    if (bar1 != null && bar2 != null && bar1OOC != null && bar2OOC != null)
                    {
                        bool aboveLongToThershold = bar1.Close > bar1OOC.Value + noiseLevel && bar2.Close > bar2OOC.Value + noiseLevel;

                        if (aboveLongToThershold)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Entries are looked for only while flat, so a held position blocks new signals
                /// until it is closed.
                /// </summary>
                private bool LookForEntry()
                {
                    return !IsInTrade;
                }

                /// <summary>
                /// Close and modify steps apply only while a position is open.
                /// </summary>
                private bool LookForClose()
                {
                    return IsInTrade;
                }

                private bool LookForModify()
                {
                    return IsInTrade;
                }
            }
        }
    }
}
