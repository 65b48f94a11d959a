/*
 * Computes volatility indicators over an OHLC list and attaches one TAIndicator per bar. The first
 * method uses the EvvaVex.BB time-series library to produce two moving standard deviations of
 * different lengths for comparison. The second uses the M4.TASDK recordset API for a single
 * standard deviation with a chosen averaging type. The third uses TA-Lib's SAR function on highs
 * and lows. Each method copies bar prices into the library's own structure, runs the calculation,
 * then maps the results back onto bars by position, so output positions must line up with
 * data.Data.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using DordeRo.Domain.Enums;
using DordeRo.Domain.Data;
using M4.TASDK;
using EvvaVex.BB;
using EvvaVex.BB.Util;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        #region Volatility
        public static partial class Volatility
        {
            /// <summary>
            /// Builds one date list shared by all the price series, so every TimeSeries covers the
            /// same bars in the same order as data.Data.
            /// </summary>
            public static void StandardDeviationBBCrossovers(OHLCDataList data, int length1, int length2, PriceSource source)
            {
                //Convert to TS
                DateTimeList dts = new DateTimeList(data.Data.Select(x => x.Date).ToList());
                TimeSeries open = new TimeSeries(data.Data.Select(x => x.Open).ToList(), dts);
                TimeSeries high = new TimeSeries(data.Data.Select(x => x.High).ToList(), dts);
                TimeSeries low = new TimeSeries(data.Data.Select(x => x.Low).ToList(), dts);
                TimeSeries close = new TimeSeries(data.Data.Select(x => x.Close).ToList(), dts);
                TimeSeries volume = new TimeSeries(data.Data.Select(x => Convert.ToDouble(x.Volume)).ToList(), dts);

                //Calculate 
                EvvaVex.BB.TA.Indicator.MAType maType = EvvaVex.BB.TA.Indicator.MAType.Simple;

                // Close is the fallback, so any source value not listed in the switch computes on
                // closing prices.
                TimeSeries ts = close;
                switch (source)
                {
                    case PriceSource.Close:
                        ts = close;
                        break;
                    case PriceSource.Open:
                        ts = open;
                        break;
                    case PriceSource.High:
                        ts = high;
                        break;
                    case PriceSource.Low:
                        ts = low;
                        break;
                }

                // The same source series is measured over two windows, for example 10 and 20 bars,
                // so the two values on each bar can be compared for crossovers.
                TimeSeries std1 = EvvaVex.BB.TA.Indicator.MovingStdDev(ts, length1);

                TimeSeries std2 = EvvaVex.BB.TA.Indicator.MovingStdDev(ts, length2);

                //Add to data
                for (int i = 0; i < std1.Count; i++)
                {
                    // Output position i is written to data.Data[i], and std2 is read at the same
                    // position, so both result series must align one-to-one with the bars.
                    var ind = new TAIndicator()
                    {
                        Type = Indicators.StandardDeviationCrossovers,
                        Settings = new List<object>() { source, length1, length2 },
                        Values = new List<object>() { std1[i], std2[i] },
                        PaintLocation = IndicatorLocations.BelowChartNoRange,
                    };

                    data.Data[i].AddIndicator(ind);
                }
            }

            /// <summary>
            /// Copies the bar prices into M4 fields, picks the source field and averaging type, and
            /// has M4.TASDK.General compute the deviation into a recordset whose "value" field is
            /// read back per bar.
            /// </summary>
            public static void StandardDeviationM4(OHLCDataList data, int length, PriceSource source, MATypes maType)
            {
                var NAV_Position = new Navigator();
                var Data_REC_Position = new Recordset();

                Field Open_FLD_Position = new Field(data.Data.Count, "Open");
                Field High_FLD_Position = new Field(data.Data.Count, "High");
                Field Low_FLD_Position = new Field(data.Data.Count, "Low");
                Field Close_FLD_Position = new Field(data.Data.Count, "Close");

                // The M4 fields are filled starting at record 1, so result record j + 1 is
                // written to data.Data[j].
                int i = 1;
                foreach (var bar in data.Data)
                {
                    Open_FLD_Position.Value(i, bar.Open);
                    High_FLD_Position.Value(i, bar.High);
                    Low_FLD_Position.Value(i, bar.Low);
                    Close_FLD_Position.Value(i, bar.Close);
                    i++;
                }

                //Add fields to recordset
                Data_REC_Position.AddField(Open_FLD_Position);
                Data_REC_Position.AddField(High_FLD_Position);
                Data_REC_Position.AddField(Low_FLD_Position);
                Data_REC_Position.AddField(Close_FLD_Position);

                //Set navigator recordset
                NAV_Position.Recordset_ = Data_REC_Position;

                // Close is the fallback field for source values that the switch does not list.
                Field sourceF = Close_FLD_Position;

                switch (source)
                {
                    case PriceSource.Close:
                        sourceF = Close_FLD_Position;
                        break;
                    case PriceSource.Open:
                        sourceF = Open_FLD_Position;
                        break;
                    case PriceSource.High:
                        sourceF = High_FLD_Position;
                        break;
                    case PriceSource.Low:
                        sourceF = Low_FLD_Position;
                        break;
                }

                // Simple maps to M4's Regular type, which is also the fallback for any MATypes
                // value not listed.
                IndicatorType indType = M4.TASDK.IndicatorType.Regular;
                switch (maType)
                {
                    case MATypes.Simple:
                        indType = M4.TASDK.IndicatorType.Regular;
                        break;
                    case MATypes.Exponential:
                        indType = M4.TASDK.IndicatorType.Exponential;
                        break;
                    case MATypes.Smooth:
                        indType = M4.TASDK.IndicatorType.Smoothed;
                        break;
                }

                var ATRclass = new M4.TASDK.General();

                //Calculate standard deviation
                Recordset ATR_REC_Position = ATRclass.StandardDeviation(NAV_Position, sourceF, length, 0, indType);

                //Standard deviation output field
                Field ATR_FLD_Position = ATR_REC_Position.GetField("value");

                //Add to data
                for (int j = 0; j < ATR_FLD_Position.RecordCount; j++)
                {
                    // The indicator settings record source, length and MA type, so results from
                    // different parameter choices can be told apart on the same bar.
                    var ind = new TAIndicator()
                    {
                        Type = Indicators.StandardDeviation,
                        Settings = new List<object>() { source, length,  maType },
                        Values = new List<object>() { ATR_FLD_Position.Value(j + 1).Value },
                        PaintLocation = IndicatorLocations.BelowChartNoRange,
                    };

                    data.Data[j].AddIndicator(ind);
                }
            }

            /// <summary>
            /// Defaults of 0.02 for the acceleration step and 0.2 for its maximum are passed
            /// straight to TA-Lib's SAR.
            /// </summary>
            public static void ParabolicSAR(OHLCDataList data, double step = 0.02, double max = 0.2)
            {
                // Highs and lows are taken in list order, so array position equals the bar's
                // position in data.Data.
                double[] high = data.Data.Select(x => x.High).ToArray();
                double[] low = data.Data.Select(x => x.Low).ToArray();
                int outBegIdx;
                int outNbElement;
                double[] output = new double[high.Length];

                // Sar fills output from index 0 for outNbElement values, and those values start at
                // bar outBegIdx. The loop below writes output[i - outBegIdx] to bar i (0 before
                // outBegIdx), and it ignores retCode.
                var retCode = TicTacTec.TA.Library.Core.Sar(0, (high.Length - 1), high, low, step, max, out outBegIdx, out outNbElement, output);

                PriceChartSettings config = new PriceChartSettings();

                // An empty series gives an empty output array, so no bars get an indicator.
                if (output != null && output.Any())
                {
                    int i = 0;
                    foreach (var point in data.Data)
                    {
                        // The SAR is drawn on the main chart in the default chart settings' MA50
                        // color, and the bar's date is carried alongside the value.
                        var ind = new TAIndicator()
                        {
                            Type = Indicators.ParabolicSAR,
                            ValueColors = new List<Color>() { config.MA50Color },
                            Settings = new List<object>() { step, max },
                            Values = new List<object>() { i >= outBegIdx ? output[i - outBegIdx] : 0, point.Date },
                            PaintLocation = IndicatorLocations.MainChart,
                        };

                        point.AddIndicator(ind);
                        i++;
                    }
                }
            }
        }
        #endregion Volatility
    }
}
