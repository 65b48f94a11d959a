/*
 * Fits a least-squares line against x = 0, 1, 2, ... over a series. GetLinearRegressionK returns
 * only the slope over the last lookback values, while LinearRegression returns the fitted value at
 * every index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Analysis.DSMath
{
    public static class Regression
    {
        public static double GetLinearRegressionK(List<double> data, int lookback)
        {
            // Keeps the last lookback values; the loops below still run lookback times, so data
            // must hold at least that many.
            data = data.Skip(Math.Max(0, data.Count() - lookback)).ToList();
            double averageX = 0;
            double averageY = 0;
            for (int j = 0; j < lookback; j++)
            {
                averageX += j;
                averageY += data[j];
            }
            averageX /= lookback;
            averageY /= lookback;
            double dividerSum = 0;
            double divSum = 0;
            for (int j = 0; j < lookback; j++)
            {
                dividerSum += (j - averageX) * (data[j] - averageY);
                divSum += Math.Pow(j - averageX, 2);
            }
            // For 1, 3, 5 with lookback 3: averageX is 1, averageY is 3, the numerator is 4 and
            // the denominator 2, so k is 2. With lookback 1 both sums are 0 and k is NaN.
            double k = dividerSum / divSum;
            return k;
        }

        public static List<double> LinearRegression(List<double> data)
        {
            int n = data.Count();
            double averageX = 0;
            double averageY = 0;
            for (int j = 0; j < data.Count(); j++)
            {
                averageX += j;
                averageY += data[j];
            }


            averageX /= n;
            averageY /= n;
            double dividerSum = 0;
            double divSum = 0;
            for (int j = 0; j < n; j++)
            {
                dividerSum += (j - averageX) * (data[j] - averageY);
                divSum += Math.Pow(j - averageX, 2);
            }
            double k = dividerSum / divSum;
            // The intercept puts the line through the mean point; for 1, 3, 5, b is 3 - 2 * 1 = 1,
            // giving fitted values 1, 3, 5.
            double b = averageY - k * averageX;
            var list = new List<double>();

            for (int j = 0; j < n; j++)
            {
                double value = k * j + b;
                list.Add(value);
            }

            return list;
        }
    }
}
