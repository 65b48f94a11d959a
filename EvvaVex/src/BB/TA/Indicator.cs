/*
 * Acts as a static entry point to the technical indicators. Each factory constructs the indicator
 * class of the same name. It returns the whole object when that class exposes several series, or
 * only its Result otherwise. A few simple combinations are computed here directly: the
 * high/low/close average, the midpoint, the four-price average and the true variants that involve
 * the previous close. The MAType and OscType enums are read by MovingAverage and Oscillator to
 * choose the average and the comparison.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class Indicator
    {
        /// <summary>
        /// MovingAverage maps Simple to SMAvg, Exponential to EMAvg, Weighted to WMAvg, Variable to
        /// VMAvg, Triangular to TMAvg and Smoothed to SmoothAvg.
        /// </summary>
        public enum MAType
        {
            Simple,
            Exponential,
            Weighted,
            Variable,
            Triangular,
            Smoothed
        }

        /// <summary>
        /// Oscillator combines its two averages a and b as Difference a - b, Ratio a / b, or
        /// Percentage (a - b) / b * 100.
        /// </summary>
        public enum OscType
        {
            Difference,
            Ratio,
            Percentage
        }

        /// <summary>
        /// Returns the whole Boll object because callers need its several band series.
        /// </summary>
        public static Boll Boll(TimeSeries series, int period, double upperFactor, double lowerFactor)
        {
            return new Boll(series, period, upperFactor, lowerFactor);
        }

        /// <summary>
        /// The parameter is a typical-price series, such as the output of HLCAvg.
        /// </summary>
        public static TimeSeries CCI(TimeSeries hlcAvg, int period)
        {
            return new CCI(hlcAvg, period).Result;
        }

        public static DirMovement DirMovement(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            return new DirMovement(high, low, close);
        }

        public static DMI DMI(TimeSeries high, TimeSeries low, TimeSeries close, int period)
        {
            return new DMI(high, low, close, period);
        }

        public static TimeSeries EMAvg(TimeSeries series, int period)
        {
            return new EMAvg(series, period).Result;
        }

        /// <summary>
        /// Averages the three prices per bar on the jointly hole-stripped series, then maps the
        /// result back with AddHoles; e.g. 12, 9, 12 gives 11.
        /// </summary>
        public static TimeSeries HLCAvg(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            IList<Int32> indexes;
            TimeSeries[] series = Alignment.RemoveHoles(new TimeSeries[]{high, low, close}, out indexes);
            Int32 count = series[0].Count;
            TimeSeries result = new TimeSeries(count, series[0].DateTimes);
            for (Int32 n = 0; n < count; n++)
                result[n] = (series[0][n] + series[1][n] + series[2][n]) / 3;
            return Alignment.AddHoles(result, indexes);
        }

        public static MACD MACD(TimeSeries series, int period1, int period2, int period3)
        {
            return new MACD(series, period1, period2, period3);
        }

        public static MAOscillator MAOscillator(TimeSeries series, OscType oscType, MAType maType1, MAType maType2,
                                                MAType maType3, int period1, int period2, int period3)
        {
            return new MAOscillator(series, oscType, maType1, maType2, maType3, period1, period2, period3);
        }

        public static MaxMin MaxMin(TimeSeries high, TimeSeries low, int period, double retraceFactor)
        {
            return new MaxMin(high, low, period, retraceFactor);
        }

        /// <summary>
        /// Uses the same hole handling as HLCAvg for two series; e.g. 12 and 10 give 11.
        /// </summary>
        public static TimeSeries Mid(TimeSeries high, TimeSeries low)
        {
            IList<Int32> indexes;
            TimeSeries[] series = Alignment.RemoveHoles(new TimeSeries[]{high, low}, out indexes);
            Int32 count = series[0].Count;
            TimeSeries result = new TimeSeries(count, series[0].DateTimes);
            for (Int32 n = 0; n < count; n++)
                result[n] = (series[0][n] + series[1][n]) / 2;
            return Alignment.AddHoles(result, indexes);
        }

        public static TimeSeries Momentum(TimeSeries series, int period)
        {
            return new Momentum(series, period).Result;
        }

        public static TimeSeries MovingAverage(TimeSeries series, MAType maType, int period)
        {
            return new MovingAverage(series, maType, period).Result;
        }

        public static TimeSeries MovingCorrelation(TimeSeries series1, TimeSeries series2, int period)
        {
            return new MovingCorrelation(series1, series2, period).Result;
        }

        public static MovingLinearReg MovingLinearReg(TimeSeries series, int period)
        {
            return new MovingLinearReg(series, period);
        }

        public static TimeSeries MovingMax(TimeSeries series, int period)
        {
            return new MovingMax(series, period).Result;
        }

        public static TimeSeries MovingMin(TimeSeries series, int period)
        {
            return new MovingMin(series, period).Result;
        }

        public static TimeSeries MovingStdDev(TimeSeries series, int period)
        {
            return new MovingStdDev(series, period).Result;
        }

        /// <summary>
        /// Same pattern with four prices; e.g. 10, 12, 9, 11 gives 10.5.
        /// </summary>
        public static TimeSeries OHLCAvg(TimeSeries open, TimeSeries high, TimeSeries low, TimeSeries close)
        {
            IList<Int32> indexes;
            TimeSeries[] series = Alignment.RemoveHoles(new TimeSeries[]{open, high, low, close}, out indexes);
            Int32 count = series[0].Count;
            TimeSeries result = new TimeSeries(count, series[0].DateTimes);
            for (Int32 n = 0; n < count; n++)
                result[n] = (series[0][n] + series[1][n] + series[2][n] + series[3][n]) / 4;
            return Alignment.AddHoles(result, indexes);
        }

        public static TimeSeries Oscillator(TimeSeries series, OscType oscType, MAType maType1, MAType maType2,
                                            int period1, int period2)
        {
            return new Oscillator(series, oscType, maType1, maType2, period1, period2).Result;
        }

        public static TimeSeries PTPS(TimeSeries high, TimeSeries low, double accelFactor, double startFactor,
                                      double maxFactor)
        {
            return new PTPS(high, low, accelFactor, startFactor, maxFactor).Result;
        }

        public static Radar1FG Radar1FG(TimeSeries high, TimeSeries low, TimeSeries close, double alertLevel)
        {
            return new Radar1FG(high, low, close, alertLevel);
        }

        public static TimeSeries ROC(TimeSeries series, int period)
        {
            return new ROC(series, period).Result;
        }

        public static TimeSeries RSI(TimeSeries series, int period)
        {
            return new RSI(series, period).Result;
        }

        public static TimeSeries SMAvg(TimeSeries series, int period)
        {
            return new SMAvg(series, period).Result;
        }

        public static TimeSeries SmoothAvg(TimeSeries series, int period)
        {
            return new SmoothAvg(series, period).Result;
        }

        public static Stochastics Stochastics(TimeSeries high, TimeSeries low, TimeSeries close, int periodK,
                                              MAType maTypeD, int periodD, MAType maTypeSlowD, int periodSlowD,
                                              Stochastics.AlgorithmType algorithm)
        {
            return new Stochastics(high, low, close, periodK, maTypeD, periodD, maTypeSlowD, periodSlowD, algorithm);
        }

        public static TAS TAS(TimeSeries high, TimeSeries low, TimeSeries close, int periodK, int periodD,
                              int periodDS, int periodDSS)
        {
            return new TAS(high, low, close, periodK, periodD, periodDS, periodDSS);
        }

        public static TimeSeries TMAvg(TimeSeries series, int period)
        {
            return new TMAvg(series, period).Result;
        }

        public static Trender Trender(TimeSeries high, TimeSeries low, TimeSeries close, int sensitivity,
                                      bool changeTrendOnClose)
        {
            return new Trender(high, low, close, sensitivity, changeTrendOnClose);
        }


        /// <summary>
        /// Combines the high, through Higher, with the close shifted one step by ShiftRight, so the
        /// previous close takes part in the true high.
        /// </summary>
        public static TimeSeries TrueHigh(TimeSeries high, TimeSeries close)
        {
            return high.Higher(close.ShiftRight(1));
        }

        /// <summary>
        /// The true variants pass the true high and true low into the ordinary averages, while the
        /// close goes in unchanged.
        /// </summary>
        public static TimeSeries TrueHLCAvg(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            return HLCAvg(TrueHigh(high, close), TrueLow(low, close), close);
        }

        /// <summary>
        /// Mirror of TrueHigh: combines the low with the previous close through Lower.
        /// </summary>
        public static TimeSeries TrueLow(TimeSeries low, TimeSeries close)
        {
            return low.Lower(close.ShiftRight(1));
        }

        public static TimeSeries TrueMid(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            return Mid(TrueHigh(high, close), TrueLow(low, close));
        }

        public static TimeSeries TrueOHLCAvg(TimeSeries open, TimeSeries high, TimeSeries low, TimeSeries close)
        {
            return OHLCAvg(open, TrueHigh(high, close), TrueLow(low, close), close);
        }

        /// <summary>
        /// Builds the range from the shifted close. Its first entry is overwritten because bar 0
        /// has no earlier close.
        /// </summary>
        public static TimeSeries TrueRange(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            TimeSeries refClose = close.ShiftRight(1);
            refClose[0] = high[0];
            TimeSeries refCloseLow = refClose;
            refCloseLow[0] = low[0];
            return high.Higher(refClose) - low.Lower(refCloseLow);
        }

        public static TimeSeries VMAvg(TimeSeries series, int period)
        {
            return new VMAvg(series, period).Result;
        }

        /// <summary>
        /// Takes an explicit weight list instead of a period.
        /// </summary>
        public static TimeSeries WeightAvg(TimeSeries series, IList<Double> weights)
        {
            return new WeightAvg(series, weights).Result;
        }

        public static TimeSeries WLPR(TimeSeries high, TimeSeries low, TimeSeries close, int period)
        {
            return new WLPR(high, low, close, period).Result;
        }

        public static TimeSeries WMAvg(TimeSeries series, int period)
        {
            return new WMAvg(series, period).Result;
        }
    }
}
