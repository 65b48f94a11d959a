/*
 * Fits a least-squares line over each rolling window of _period points of the hole-free series. x
 * runs from 0 for the oldest point to _period - 1 for the newest. For every window end it records
 * slope, intercept, R-squared, the sum of squared residuals, the standard error of estimate and
 * the fitted value at the newest point. Before the first full window all six stay NaN. Each result
 * is mapped back with AddHoles using the same index list.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class MovingLinearReg
    {
        private TimeSeries _expectedValue;
        private TimeSeries _intercept;
        private int _period;
        private TimeSeries _residual;
        private TimeSeries _rsquared;
        private TimeSeries _slope;
        private TimeSeries _stdDevErr;


        public MovingLinearReg(TimeSeries series, int period)
        {
            _period = period;
            calculate(series);
        }


        private void calculate(TimeSeries series)
        {
            IList<Int32> indexes;
            TimeSeries shortSeries = Alignment.RemoveHoles(series, out indexes);
            Int32 count = shortSeries.Count;
            DateTimeList dates = shortSeries.DateTimes;

            TimeSeries expectedValue = new TimeSeries(count, dates);
            TimeSeries slope = new TimeSeries(count, dates);
            TimeSeries intercept = new TimeSeries(count, dates);
            TimeSeries rsquared = new TimeSeries(count, dates);
            TimeSeries residual = new TimeSeries(count, dates);
            TimeSeries stdDevErr = new TimeSeries(count, dates);
            // When _period is not positive, the loop is skipped and the series stay as
            // constructed.
            if (_period > 0)
            {
                for (Int32 n = 0; n < count; n++)
                {
                    Double tempExpVal = Double.NaN;
                    Double tempSlope = Double.NaN;
                    Double tempIntercept = Double.NaN;
                    Double tempRSquared = Double.NaN;
                    Double tempResidual = Double.NaN;
                    Double tempStdDevErr = Double.NaN;

                    if (n >= (_period - 1))
                    {
                        Double sumX = 0;
                        Double sumY = 0;
                        Double sumXY = 0;
                        Double sumX2 = 0;
                        Double sumY2 = 0;
                        // One pass accumulates all sums; x is the position in the window and y the
                        // value there.
                        for (Int32 m = 0; m < _period; m++)
                        {
                            Double x = m;
                            // m = 0 reads the oldest point, n - (_period - 1); m = _period - 1
                            // reads n itself.
                            Double y = shortSeries[n - (_period - 1 - m)];
                            sumX += x;
                            sumY += y;
                            sumX2 += x*x;
                            sumXY += x*y;
                            sumY2 += y*y;
                        }
                        // For window 1, 3, 5: sumX 3, sumY 9, sumXY 13, sumX2 5, so slope = (39 -
                        // 27)/(15 - 9) = 2 and intercept = (9 - 6)/3 = 1.
                        tempSlope = (_period*sumXY - sumX*sumY)/(_period*sumX2 - sumX*sumX);
                        tempIntercept = (sumY - tempSlope*sumX)/_period;
                        // R-squared is the squared co-moment over the product of both variance
                        // terms; for 1, 3, 5 that is 144/(24*6) = 1.
                        Double tempRSNum = Math.Pow(_period*sumXY - sumX*sumY, 2D);
                        Double tempRSDenom = (_period*sumY2 - sumY*sumY)*(_period*sumX2 - sumX*sumX);
                        tempRSquared = tempRSNum/tempRSDenom;
                        // Residual is the sum of squared distances from the fitted line over the
                        // whole window, not a single point's residual; it is 0 for 1, 3, 5.
                        tempResidual = 0;
                        for (Int32 m = 0; m < _period; m++)
                        {
                            Double y = shortSeries[n - (_period - 1 - m)];
                            tempResidual += Math.Pow(y - (tempSlope*m + tempIntercept), 2D);
                        }
                        // The standard error uses _period - 2 degrees of freedom, so windows of
                        // two or fewer points give NaN.
                        if (_period > 2)
                            tempStdDevErr =
                                Math.Sqrt((sumY2 - tempIntercept*sumY - tempSlope*sumXY)/(_period - 2));
                        else tempStdDevErr = Double.NaN;
                        // The expected value is the line at the newest point, x = _period - 1; for
                        // 1, 3, 5 that is 1 + 2*2 = 5.
                        tempExpVal = tempIntercept + tempSlope*(_period - 1);
                    }
                    expectedValue[n] = tempExpVal;
                    slope[n] = tempSlope;
                    intercept[n] = tempIntercept;
                    rsquared[n] = tempRSquared;
                    residual[n] = tempResidual;
                    stdDevErr[n] = tempStdDevErr;
                }
            }
            _slope = Alignment.AddHoles(slope, indexes);
            _residual = Alignment.AddHoles(residual, indexes);
            _intercept = Alignment.AddHoles(intercept, indexes);
            _stdDevErr = Alignment.AddHoles(stdDevErr, indexes);
            _rsquared = Alignment.AddHoles(rsquared, indexes);
            _expectedValue = Alignment.AddHoles(expectedValue, indexes);
        }


        public TimeSeries ExpectedValue
        {
            get { return _expectedValue; }
        }


        public TimeSeries Intercept
        {
            get { return _intercept; }
        }


        public int Period
        {
            get { return _period; }
        }


        public TimeSeries Residual
        {
            get { return _residual; }
        }


        public TimeSeries RSquared
        {
            get { return _rsquared; }
        }


        public TimeSeries Slope
        {
            get { return _slope; }
        }


        public TimeSeries StdDevError
        {
            get { return _stdDevErr; }
        }
    }
}
