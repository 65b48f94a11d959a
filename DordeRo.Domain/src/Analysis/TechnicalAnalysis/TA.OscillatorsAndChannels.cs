/*
 * Turns a bar list into a stochastic oscillator overlay. It copies the bars' high, low and close
 * prices into time series that share one date list. It runs an external stochastics routine on
 * them. It then writes the slow %K and %D values back onto the bars, matched by position, as
 * indicators painted in a 0 to 100 pane below the price chart. The caller's moving-average choice
 * is mapped onto the library's own enum first.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class Oscillators
        {
            public static void StochasticOscillatorBB(OHLCDataList data, int periodK, int periodD, int slowing, MATypes maType)
            {

                // One date list backs every series, so the series stay aligned on the same
                // timestamps; of these series only HIGH, LOW and CLOSE reach the stochastics call.
                var DATES = new EvvaVex.BB.Util.DateTimeList(data.Data.Select(x => x.Date).ToList());
                var OPEN = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Open).ToList(), DATES);
                var HIGH = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.High).ToList(), DATES);
                var LOW = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Low).ToList(), DATES);
                var CLOSE = new EvvaVex.BB.TimeSeries(data.Data.Select(x => x.Close).ToList(), DATES);
                var VOLUME = new EvvaVex.BB.TimeSeries(data.Data.Select(x => Convert.ToDouble(x.Volume)).ToList(), DATES);
                // Simple is the default, and the switch has no default branch, so any MATypes
                // value other than the three listed keeps Simple.
                EvvaVex.BB.TA.Indicator.MAType BBMA = EvvaVex.BB.TA.Indicator.MAType.Simple;
                switch (maType)
                {
                    case MATypes.Simple: break;
                    case MATypes.Exponential: BBMA = EvvaVex.BB.TA.Indicator.MAType.Exponential; break;
                    case MATypes.Smooth: BBMA = EvvaVex.BB.TA.Indicator.MAType.Smoothed; break;
                }
                // The one mapped type smooths both %K and %D, and periodK, periodD and slowing are
                // passed through unchanged.
                var result = EvvaVex.BB.TA.Indicator.Stochastics(HIGH, LOW, CLOSE, periodK, BBMA, periodD, BBMA, slowing, EvvaVex.BB.TA.Stochastics.AlgorithmType.MovAvgOfRatio);
                // Created once outside the loop, it supplies the %K and %D colors that are copied
                // into every bar's indicator.
                var settings = new PriceChartSettings();
                for (int i = 0; i < result.SlowK.Count; i++)
                {
                    var indicator = new TAIndicator()
                    {
                        Type = Indicators.StochasticOscillator,
                        Settings = new List<object>() { periodK, periodD, slowing, maType },
                        Values = new List<object>() { result.SlowK[i], result.SlowD[i] },
                        ValueColors = new List<Color> { settings.StochColorK, settings.StochColorD },
                        PaintLocation = IndicatorLocations.BelowChartRange_0_100,
                    };
                    // Result entry i is attached to bar i, so the stochastics output is assumed to
                    // start at the first bar and to be no longer than data.Data.
                    data.Data[i].AddIndicator(indicator);
                }

            }
        }
    }
}
