/*
 * Scans the RSI history behind the current bar for price/RSI divergences in two mirror-image
 * passes. Each pass first walks backward from the bar before CurrentBarIndex for as long as RSI
 * stays on one side of a reset bound, remembering the extreme RSI and its bar. If that extreme
 * lies beyond the outer bound, the pass then walks forward from that bar plus
 * MinBarsToWaitForDivergence up to the bar before the current one. It collects bars that push
 * price past the running extreme by more than noiseLevel while RSI fails to follow. Both passes
 * read Data, CurrentBarIndex, SettingsVals and noiseLevel from the enclosing instance, so those
 * must be set before either is called.
 */
using System.Collections.Generic;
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
            public partial class A1Divergence
            {
                #region Private Classes
                
                /// <summary>
                /// Pairs a flag saying whether a signal fired with the index of the bar whose price
                /// is used to place the stop.
                /// </summary>
                private class SignalResult
                {
                    internal bool IsSignalGenerated { get; set; }
                    internal int StopBar { get; set; }
                }
                
                /// <summary>
                /// Holds the strategy's tuning values; the constructor fills in defaults, and every
                /// property stays settable afterwards.
                /// </summary>
                private class Settings
                {
                    public Settings()
                    {
                        this.RSIPeriod = 14;
                        this.RSISource = Enums.PriceSource.Close;
                        // With these defaults, RSI must reach below 31 for the low pass or above
                        // 69 for the high pass before any divergence is searched for. The values
                        // 40 and 60 mark where the backward scan of one RSI swing stops.
                        this.RSILowBound = 31;
                        this.RSIHighBound = 69;
                        this.RSIResetShortScanBound = 40;
                        this.RSIResetLongScanBound = 60;
                        // The forward search starts this many bars after the RSI extreme, so with
                        // 5 the bars 1 to 4 after the extreme are never candidates.
                        this.MinBarsToWaitForDivergence = 5;

                        this.OOCAddPeriod = 19;
                        this.OOCAddSource = Enums.PriceSource.Close;

                        this.OOCSlowPeriod = 39;
                        this.OOCSlowSource = Enums.PriceSource.Close;
                        this.OOCFastPeriod = 19;
                        this.OOCFastSource = Enums.PriceSource.Close;

                        this.NoiseATRPeriod = 6;
                        this.NoiseATRCount = 0.25;
                    }

                    public int MinBarsToWaitForDivergence { get; set; }

                    public int RSIPeriod { get; set; }
                    public PriceSource RSISource { get; set; }
                    public int RSILowBound { get; set; }
                    public int RSIHighBound { get; set; }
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

                #region TA Functions

                /// <summary>
                /// Looks for bearish divergence: a later bar whose high exceeds the reference high
                /// by more than noiseLevel while its RSI is lower than the reference RSI.
                /// </summary>
                private void FindHighDivergences()
                {
                    // Starting at 1 leaves the current bar out of the backward scan.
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

                            // The scan covers one run of RSI above RSIResetShortScanBound. The
                            // first bar that has no RSI, or is at or below the bound, ends the
                            // run, and that bar itself is not recorded.
                            if (rsi != null && rsi.Value > SettingsVals.RSIResetShortScanBound)
                            {
                                // The comparison below is strict and the scan moves backward, so
                                // an equal RSI peak further back does not replace the more recent
                                // one.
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
                            // Running past the first bar of the data also ends the scan, keeping
                            // whatever peak was found so far.
                            break;
                        }


                    }

                    // If the very first bar back already failed the bound, the peak is still null
                    // and this lifted comparison is false, so nothing further runs. Example with
                    // defaults: RSI values of 45, 72, 66 and 38 going back stop the scan at 38
                    // with a peak of 72, which passes 69.
                    if (highestRSIAtLowerBarIndex > SettingsVals.RSIHighBound)
                    {
                        // The RSI at the peak bar is read again and becomes the reference RSI for
                        // the forward scan.
                        var lowerRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, lowerRSIBarIndex.Value, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                        if (lowerRSI != null)
                        {
                            var highestPricePointAtLowerBarIndex = GetBarAtIndex(lowerRSIBarIndex.Value).High;
                            var highestRSIPointAtLowerBarIndex = lowerRSI.Value;

                            List<int> candidateRSIValueIndices = new List<int>();
                            // Example: a peak at bar 32 with CurrentBarIndex 50 and the default
                            // wait of 5 checks bars 37 through 49. A peak 5 or fewer bars back
                            // leaves the range empty.
                            for (int i = lowerRSIBarIndex.Value + SettingsVals.MinBarsToWaitForDivergence; i < CurrentBarIndex; i++)
                            {

                                if (CurrentBarIndex - i >= 0)
                                {


                                    IndicatorRSI currentRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, i, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                                    var currentBarHighPricePoint = GetBarAtIndex(i).High;
                                    var currentBarHighRSIValue = currentRSI.Value;

                                    // Example: reference high 100 with RSI 75 and noiseLevel 0.5.
                                    // A bar with high 101 and RSI 70 qualifies (101 > 100.5 and 70
                                    // < 75). A later bar with high 101.3 does not, because it must
                                    // now beat 101.5.
                                    if ((currentBarHighPricePoint) > (highestPricePointAtLowerBarIndex + noiseLevel)
                                        && currentBarHighRSIValue < highestRSIPointAtLowerBarIndex)
                                    {
                                        candidateRSIValueIndices.Add(i);
                                        // The reference moves to each accepted bar, so every later
                                        // candidate must make a higher high and a lower RSI than
                                        // the previous candidate, not just than the original peak.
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
                /// Mirror of the high pass for bullish divergence: a later bar whose low is below
                /// the reference low by more than noiseLevel while its RSI is higher.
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

                            // The scan continues while RSI stays below RSIResetLongScanBound,
                            // tracking the lowest value. The first bar outside that run, or
                            // without RSI, stops it, and ties keep the more recent bar.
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

                    // Only a trough under RSILowBound (31 by default) leads to the forward search;
                    // a null trough compares as false.
                    if (lowestRSIAtLowerBarIndex < SettingsVals.RSILowBound)
                    {
                        var lowerRSI = IndicatorRSI.Parse(TA.GetIndicator(Data, lowerRSIBarIndex.Value, Indicators.RSI, SettingsVals.RSISource, SettingsVals.RSIPeriod));

                        if (lowerRSI != null)
                        {
                            // The trough bar's low and its RSI form the first reference pair that
                            // later bars must beat.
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

                                    // Example: reference low 50 with RSI 25 and noiseLevel 0.2. A
                                    // bar with low 49.7 and RSI 28 qualifies (49.7 < 49.8 and 28 >
                                    // 25) and becomes the new reference.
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
