/*
 * Computes a rolling standard deviation over one price series and stores it on each bar of the
 * given data as an indicator entry. Both methods build date-aligned series for open, high, low and
 * close, choose one by the price source, and pass it to the library's moving standard deviation.
 * The raw variant stores each result as is, while the percentage variant divides it by that bar's
 * chosen price. Results are written back by position, so the result at index i goes onto the bar
 * at index i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using EvvaVex.BB;
using EvvaVex.BB.Util;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class Volatility
        {
            /// <summary>
            /// Changes the bars of data in place and returns nothing.
            /// </summary>
            public static void StandardDeviationBB(OHLCDataList data, int length, PriceSource source)
            {
                // The same date list backs all four series, which keeps them index-aligned with
                // data.Data.
                DateTimeList dates =
                    new DateTimeList(data.Data.Select(x => x.Date).ToList());
                TimeSeries openArr =
                    new TimeSeries(data.Data.Select(x => x.Open).ToList(), dates);
                TimeSeries highArr = new TimeSeries(data.Data.Select(x => x.High).ToList(), dates);
                TimeSeries lowArr = new TimeSeries(data.Data.Select(x => x.Low).ToList(), dates);
                TimeSeries closeArr = new TimeSeries(data.Data.Select(x => x.Close).ToList(), dates);

                // Starting from close means any price source the switch does not match falls back
                // to the close series.
                TimeSeries closePriceArr = closeArr;
                switch (source)
                {
                    case PriceSource.Close:
                        closePriceArr = closeArr;
                        break;
                    case PriceSource.Open:
                        closePriceArr = openArr;
                        break;
                    case PriceSource.High:
                        closePriceArr = highArr;
                        break;
                    case PriceSource.Low:
                        closePriceArr = lowArr;
                        break;
                }
                // Length is passed through unchanged as the window size of the moving deviation.
                TimeSeries result = EvvaVex.BB.TA.Indicator.MovingStdDev(closePriceArr, length);
                for (int i = 0; i < result.Count; i++)
                {
                    // Settings records source then length, so each stored value carries the inputs
                    // that produced it. Values holds the single deviation for this bar.
                    TAIndicator indicatorGreed = new TAIndicator
                    {
                        Type = Indicators.StandardDeviation,
                        Settings = new List<object> {source, length},
                        Values = new List<object> { result[i]},
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };
                    data.Data[i].AddIndicator(indicatorGreed);
                }
            }

            /// <summary>
            /// Follows the same flow as the raw variant and differs only in the indicator type and
            /// the scaling of the stored value.
            /// </summary>
            public static void StandardDeviationBBPercentage(OHLCDataList data, int length, PriceSource source)
            {
                DateTimeList dates =
                    new DateTimeList(data.Data.Select(x => x.Date).ToList());
                TimeSeries openArr =
                    new TimeSeries(data.Data.Select(x => x.Open).ToList(), dates);
                TimeSeries highArr = new TimeSeries(data.Data.Select(x => x.High).ToList(), dates);
                TimeSeries lowArr = new TimeSeries(data.Data.Select(x => x.Low).ToList(), dates);
                TimeSeries closeArr = new TimeSeries(data.Data.Select(x => x.Close).ToList(), dates);

                TimeSeries closePriceArr = closeArr;
                switch (source)
                {
                    case PriceSource.Close:
                        closePriceArr = closeArr;
                        break;
                    case PriceSource.Open:
                        closePriceArr = openArr;
                        break;
                    case PriceSource.High:
                        closePriceArr = highArr;
                        break;
                    case PriceSource.Low:
                        closePriceArr = lowArr;
                        break;
                }
                TimeSeries result = EvvaVex.BB.TA.Indicator.MovingStdDev(closePriceArr, length);
                for (int i = 0; i < result.Count; i++)
                {
                    // Expresses the deviation relative to the same bar's chosen price, times 100,
                    // so a deviation of 2 on a price of 50 stores 4.
                    TAIndicator indicatorGreed = new TAIndicator
                    {
                        Type = Indicators.StandardDeviationPercentage,
                        Settings = new List<object> { source, length },
                        Values = new List<object> { result[i] / closePriceArr[i] * 100 },
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };
                    data.Data[i].AddIndicator(indicatorGreed);
                }
            }
        }
    }
}
