/*
 * Computes the turtle-system N value, a smoothed average true range, for every bar and attaches it
 * as an indicator. Bars with index below length get 0. The first later bar seeds N with a plain
 * average of the last length true ranges. Each bar after that blends the previous N with its own
 * true range, using prevN as the running state across the ordered loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DordeRo.Domain.Enums;
using DordeRo.Domain.Data;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Helpers;
using EvvaVex.BB;
using MoreLinq;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static class WayOfTheTurtle
        {
            /// <summary>
            /// N - the smoothed average true range over the given length
            /// </summary>
            public static void N(OHLCDataList data, int length)
            {
                double prevN = 0;
                foreach(var bar in data.Data)
                {
                    // Too few earlier bars exist for a full window, so N is reported as 0.
                    if(bar.BarIndex < length)
                    {
                        //N is 0
                        TAIndicator nInd = new TAIndicator()
                        {
                            Type = Indicators.N,
                            Settings = new List<object>() { length },
                            Values = new List<object>() { 0 },
                            PaintLocation = IndicatorLocations.BelowChartNoRange
                        };

                        bar.AddIndicator(nInd);
                    }
                    else
                    {
                        // prevN of 0 means no seed yet. If the seed itself comes out as 0, for
                        // example on flat bars, the next bar seeds again from a fresh window.
                        if(prevN == 0)
                        {
                            double n = 0;
                            int i = 0;
                            while(i < length)
                            {
                                // Each true range takes the largest of the bar's range and its
                                // distances from the previous close. A missing pair adds nothing
                                // but still counts in the divide by length.
                                var b0 = Common.GetBarAtIndex(data, bar.BarIndex - i);
                                var b1 = Common.GetBarAtIndex(data, bar.BarIndex - i - 1);
                                if(b0 != null && b1 != null)
                                {
                                    double tr = (new List<double>() { b0.High - b0.Low, Math.Abs(b0.High - b1.Close), Math.Abs(b0.Low - b1.Close) }).Max();
                                    n += tr;
                                }
                                i++;
                            }
                            // Example with length 3 at bar 3: the true ranges of bars 3, 2 and 1,
                            // say 2, 4 and 3, give a seed of 9 / 3 = 3.
                            double avgN = n / length;

                            prevN = avgN;
                            TAIndicator nInd = new TAIndicator()
                            {
                                Type = Indicators.N,
                                Settings = new List<object>() { length },
                                Values = new List<object>() { avgN },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };

                            bar.AddIndicator(nInd);
                        }
                        else
                        {
                            OHLCEntry prevBar = Common.GetBarAtIndex(data, bar.BarIndex - 1);
                            double tr2 = (new List<double>() { bar.High - bar.Low, Math.Abs(bar.High - prevBar.Close), Math.Abs(bar.Low - prevBar.Close) }).Max();
                            // Wilder-style smoothing: with length 20, prevN 2.0 and a true range
                            // of 4.0, N becomes (19 × 2.0 + 4.0) / 20 = 2.1.
                            double newN = (((length - 1) * prevN) + tr2) / length;

                            prevN = newN;
                            TAIndicator nInd = new TAIndicator()
                            {
                                Type = Indicators.N,
                                Settings = new List<object>() { length },
                                Values = new List<object>() { newN },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };

                            bar.AddIndicator(nInd);
                        }
                    }
                }
            }
        }
    }
}
