// Stand-in for TicTacTec.TA.Library (TA-Lib for .NET, not served by any registry): the two
// functions called, Correl and Sar, computed for real. As in TA-Lib, outReal is filled from index 0
// with outNBElement values, the first of which belongs to input bar outBegIdx.
using System;

namespace TicTacTec.TA.Library
{
    public static class Core
    {
        public enum RetCode
        {
            Success,
            BadParam,
            OutOfRangeStartIndex,
            OutOfRangeEndIndex
        }

        private static RetCode CheckRange(int startIdx, int endIdx)
        {
            if (startIdx < 0)
            {
                return RetCode.OutOfRangeStartIndex;
            }
            if (endIdx < 0 || endIdx < startIdx)
            {
                return RetCode.OutOfRangeEndIndex;
            }
            return RetCode.Success;
        }

        /// <summary>
        /// Pearson correlation of the two inputs over the last optInTimePeriod bars, 0 where either
        /// input is flat. The first output is for bar startIdx + optInTimePeriod - 1 at the earliest.
        /// </summary>
        public static RetCode Correl(int startIdx, int endIdx, double[] inReal0, double[] inReal1, int optInTimePeriod, out int outBegIdx, out int outNBElement, double[] outReal)
        {
            outBegIdx = 0;
            outNBElement = 0;
            var check = CheckRange(startIdx, endIdx);
            if (check != RetCode.Success)
            {
                return check;
            }
            if (inReal0 == null || inReal1 == null || outReal == null || optInTimePeriod < 1)
            {
                return RetCode.BadParam;
            }

            startIdx = Math.Max(startIdx, optInTimePeriod - 1);
            if (startIdx > endIdx)
            {
                return RetCode.Success;
            }

            double n = optInTimePeriod;
            for (int today = startIdx; today <= endIdx; today++)
            {
                double sumX = 0, sumY = 0, sumX2 = 0, sumY2 = 0, sumXY = 0;
                for (int i = today - optInTimePeriod + 1; i <= today; i++)
                {
                    double x = inReal0[i], y = inReal1[i];
                    sumX += x;
                    sumY += y;
                    sumX2 += x * x;
                    sumY2 += y * y;
                    sumXY += x * y;
                }
                double variances = (sumX2 - sumX * sumX / n) * (sumY2 - sumY * sumY / n);
                outReal[outNBElement++] = variances < 1e-8 ? 0.0 : (sumXY - sumX * sumY / n) / Math.Sqrt(variances);
            }
            outBegIdx = startIdx;
            return RetCode.Success;
        }

        /// <summary>
        /// Wilder's parabolic SAR. Bar startIdx - 1 (at least bar 0) seeds the first trend, so the
        /// first output is for bar 1 at the earliest. The acceleration factor starts at
        /// optInAcceleration, grows by it on each new extreme, is capped at optInMaximum and resets
        /// on each reversal.
        /// </summary>
        public static RetCode Sar(int startIdx, int endIdx, double[] inHigh, double[] inLow, double optInAcceleration, double optInMaximum, out int outBegIdx, out int outNBElement, double[] outReal)
        {
            outBegIdx = 0;
            outNBElement = 0;
            var check = CheckRange(startIdx, endIdx);
            if (check != RetCode.Success)
            {
                return check;
            }
            if (inHigh == null || inLow == null || outReal == null || optInAcceleration < 0 || optInMaximum < 0)
            {
                return RetCode.BadParam;
            }

            startIdx = Math.Max(startIdx, 1);
            if (startIdx > endIdx)
            {
                return RetCode.Success;
            }
            double step = Math.Min(optInAcceleration, optInMaximum);
            double af = step;

            // The first trend is short only when the first bar's downward move exceeds its upward one.
            double upMove = inHigh[startIdx] - inHigh[startIdx - 1];
            double downMove = inLow[startIdx - 1] - inLow[startIdx];
            bool isLong = !(downMove > 0 && upMove < downMove);

            double sar = isLong ? inLow[startIdx - 1] : inHigh[startIdx - 1];
            double ep = isLong ? inHigh[startIdx] : inLow[startIdx];
            double prevHigh, prevLow;
            double newHigh = inHigh[startIdx];
            double newLow = inLow[startIdx];

            for (int today = startIdx; today <= endIdx; today++)
            {
                prevHigh = newHigh;
                prevLow = newLow;
                newHigh = inHigh[today];
                newLow = inLow[today];

                if (isLong && newLow <= sar || !isLong && newHigh >= sar)
                {
                    // Reversal: the SAR jumps to the extreme point of the trend that ended.
                    isLong = !isLong;
                    sar = isLong ? Math.Min(ep, Math.Min(prevLow, newLow)) : Math.Max(ep, Math.Max(prevHigh, newHigh));
                    outReal[outNBElement++] = sar;
                    af = step;
                    ep = isLong ? newHigh : newLow;
                }
                else
                {
                    outReal[outNBElement++] = sar;
                    if (isLong && newHigh > ep || !isLong && newLow < ep)
                    {
                        ep = isLong ? newHigh : newLow;
                        af = Math.Min(af + step, optInMaximum);
                    }
                }

                // The SAR for the next bar may not enter the range of this bar or the one before.
                sar += af * (ep - sar);
                sar = isLong ? Math.Min(sar, Math.Min(prevLow, newLow)) : Math.Max(sar, Math.Max(prevHigh, newHigh));
            }
            outBegIdx = startIdx;
            return RetCode.Success;
        }
    }
}
