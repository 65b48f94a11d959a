/*
 * Turns backtest equity curves (date/value series) and closed trades into chart series and summary
 * statistics: drawdowns, fitted and reference lines, cumulative P/L, trailing, rolling, monthly
 * and annual returns, growth rates, Sharpe and Sortino ratios. Each public method sorts its own
 * copy of the input by date, so callers may pass unsorted lists and their lists are not reordered.
 * The usual chain is that Returns.PLChart builds an account-value curve from trades, and the other
 * groups read that curve. The ratio methods take returns produced here plus a treasury-yield
 * object and take the risk-free rate from the latest Year1 entry. No state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Data;
using AmCharts.Windows.Column;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using MoreLinq;

namespace DordeRo.Domain.Analysis
{
    /// <summary>
    /// Static container that only groups the nested analysis classes; it has no state of its own.
    /// </summary>
    public static class BacktestAnalysis
    {
        #region DrawDown
        /// <summary>
        /// Drawdown measures over a value curve; each method tracks a running peak through the
        /// date-sorted series.
        /// </summary>
        public static class DrawDown
        {
            /// <summary>
            /// Builds one Data.DrawDown per decline, closing each when a new high appears or the
            /// last entry is reached. Example with values 100, 120, 90, 130: at 120 the decline
            /// from 100 is 0 and is dropped; 90 becomes the valley; at 130 the amount is 30 and the
            /// percentage is -25 (30 of 120), with the length measured from 120's date to 130's
            /// date. An empty list returns an empty result.
            /// </summary>
            public static List<Data.DrawDown> DrawdownsList(List<LineChartEntry> plData)
            {
                List<Data.DrawDown> DDrawdowns = new List<Data.DrawDown>();

                // Sorting a new list leaves the caller's list in its original order; every later
                // step relies on date order.
                plData = plData.OrderBy(x => x.Date).ToList();
                if (plData.Any())
                {
                    LineChartEntry last_entry = plData.Last();
                    // Peak and valley both start at the first point, so a series that only rises
                    // never produces a nonzero amount.
                    LineChartEntry peak = plData.First();
                    LineChartEntry valley = plData.First();

                    foreach (var entry in plData)
                    {
                        //peak below entry.value(new highest peak)
                        //or entry is last day
                        if (entry.Value > peak.Value || entry == last_entry)
                        {
                            //if entry DD was at least greater than 0,checks to see if last stat is lower
                            if (entry.Value < valley.Value) valley = entry;
                            // Amount is peak minus lowest point since that peak; the percentage
                            // divides by the old peak's value and is negated so declines read as
                            // negative numbers.
                            double AmountDrawDown = peak.Value - valley.Value;
                            double PercentageDrawDown = 100 * AmountDrawDown / peak.Value;
                            PercentageDrawDown = -PercentageDrawDown;


                            LineChartEntry temp_old_peak = peak;
                            // After a decline is measured the current entry becomes both the new
                            // peak and the new valley; on the last entry this only ends the loop.
                            peak = entry;
                            valley = entry;

                            // Duration runs from the old peak to the entry that closed the
                            // decline, so it includes the recovery and not only the fall.
                            TimeSpan drawdown_length = peak.Date.Subtract(temp_old_peak.Date);
                            // Zero amounts are skipped; this drops the steps between consecutive
                            // new highs and a closing last entry that sits at its peak.
                            if(AmountDrawDown != 0)
                            {
                                DDrawdowns.Add(new Data.DrawDown(drawdown_length, PercentageDrawDown, AmountDrawDown));
                            }
                        }
                        else if (entry.Value < valley.Value)
                        {
                            valley = entry;
                        }
                    }
                }

                return DDrawdowns;
            }

            //Max Draw Duration
            public static TimeSpan LongestDrawdown(List<LineChartEntry> plData)
            {
                //Sorts Line Entry List
                plData = plData.OrderBy(x => x.Date).ToList();
                List<TimeSpan> drawdownPeriods = new List<TimeSpan>();
                if (plData.Any())
                {
                    LineChartEntry peak = plData.First();
                    foreach (var entry in plData)
                    {
                        // Only a strictly higher value counts as a new peak; an equal value keeps
                        // the older peak, so a flat run lengthens the period.
                        if (entry.Value > peak.Value)
                        {
                            //store old peak and make current new high peak
                            LineChartEntry temp_old_peak = peak;
                            peak = entry;

                            //finds new period
                            drawdownPeriods.Add(peak.Date.Subtract(temp_old_peak.Date));

                        }
                    }
                    // Adds the still-open period from the last peak to the last date; if the last
                    // point is itself the peak this adds zero.
                    drawdownPeriods.Add(plData.Last().Date.Subtract(peak.Date));
                }
                //Displays Longest Drawdown

                TimeSpan longestDrawdown = drawdownPeriods.Any() ? drawdownPeriods.Max() : TimeSpan.Zero;
                return longestDrawdown;
            }

            //Draw Down Chart Percentage
            public static List<LineChartEntry> DrawDownChartPercent(List<LineChartEntry> plData)
            {
                plData = plData.OrderBy(x => x.Date).ToList();
                List<LineChartEntry> drawDownChart = new List<LineChartEntry>();

                if (plData.Any())
                {
                    double peak = plData.First().Value;
                    foreach (var entry in plData)
                    {
                        //Replaces Peak
                        if (entry.Value > peak)
                        {
                            peak = entry.Value;
                        }

                        double decline = peak - entry.Value;
                        // Divides by the running peak, not by the first value, so each point is
                        // relative to the highest value seen so far.
                        double declineP = 100 * decline / peak;
                        declineP = -declineP;

                        drawDownChart.Add(new LineChartEntry(entry.Date, declineP));
                    }
                }

                return drawDownChart;
            }

            //Draw Down Chart Amount
            public static List<LineChartEntry> DrawDownChartAmount(List<LineChartEntry> plData)
            {
                //Sorts Line Entry List
                plData = plData.OrderBy(x => x.Date).ToList();
                List<LineChartEntry> drawDownChart = new List<LineChartEntry>();

                if (plData.Any())
                {
                    double peak = plData.First().Value;
                    foreach (var entry in plData)
                    {
                        //Replaces Peak
                        if (entry.Value > peak)
                        {
                            peak = entry.Value;
                        }

                        double decline = peak - entry.Value;
                        decline = -decline;

                        drawDownChart.Add(new LineChartEntry(entry.Date, decline));
                    }
                }

                return drawDownChart;
            }
        }
        #endregion

        #region ChartAnalysis
        /// <summary>
        /// Reference lines drawn over a value series; the x axis is the position in the date-sorted
        /// list, not the time between dates.
        /// </summary>
        public static class ChartAnalysis
        {
            //Linear Regression Line

            public static List<LineChartEntry> LinearRegression(List<LineChartEntry> data)
            {
                //Sorts Line Entry List
                data = data.OrderBy(x => x.Date).ToList();

                int n = data.Count;

                // Calculate means of x and y
                double xMean = 0;
                double yMean = 0;
                for (int i = 0; i < data.Count(); i++)
                {
                    // Adding the index rather than a date value makes uneven date gaps invisible
                    // to the fit.
                    xMean += i;
                    yMean += data[i].Value;
                }
                xMean /= n;
                yMean /= n;

                // Calculate slope and intercept
                double m = 0;
                double b = 0;

                double numerator = 0;
                double denominator = 0;
                for (int i = 0; i < n; i++)
                {
                    numerator += (i - xMean) * (data[i].Value - yMean);
                    denominator += Math.Pow(i - xMean, 2);
                }

                m = numerator / denominator;
                // Intercept follows from the fitted line passing through the point of means.
                b = yMean - m * xMean;


                // Generate regression line data
                List<LineChartEntry> regressionLine = new List<LineChartEntry>();
                for (int i = 0; i < n; i++)
                {
                    double yPred = m * i + b;
                    regressionLine.Add(new LineChartEntry(data[i].Date, yPred));
                }

                return regressionLine;
            }



            //Average Value Chart

            public static List<LineChartEntry> AverageValueLine(List<LineChartEntry> data)
            {
                //Sorts Line Entry List
                data = data.OrderBy(x => x.Date).ToList();

                //Calcs Average Of All Points
                double avgPoint = data.Average(x => x.Value);
                List<LineChartEntry> averageLine = new List<LineChartEntry>();

                foreach (var entry in data)
                {
                    averageLine.Add(new LineChartEntry(entry.Date, avgPoint));
                }

                return averageLine;
            }

            //First & Last 

            public static List<LineChartEntry> FirstLastPointsConnectionLine(List<LineChartEntry> data)
            {
                //Sorts Line Entry List
                data = data.OrderBy(x => x.Date).ToList();

                //Gets the First And Last Point
                LineChartEntry firstPoint = data.First();
                LineChartEntry lastPoint = data.Last();
                int dataCount = data.Count();

                // Calculate the slope (m) and y-intercept (b) of the line
                double x1 = firstPoint.Value;
                double y1 = lastPoint.Value;
                double x2 = 0;   // The X-value of the first point is always 0
                double x3 = dataCount - 1;  // The X-value of the last point


                // Slope
                double m = (y1 - x1) / (x3 - x2);
                double b = x1 - m * x2;

                List<LineChartEntry> LinearLine = new List<LineChartEntry>();

                for (int i = 0; i < dataCount; i++)
                {
                    double yPred = m * i + b;
                    LinearLine.Add(new LineChartEntry(data[i].Date, yPred));
                }


                return LinearLine;
            }

            //Growth Chart
            public static List<LineChartEntry> GrowthChart(List<LineChartEntry> initialChart, double growthPercentage)
            {
                List<LineChartEntry> projectedGrowth = new List<LineChartEntry>();
                double initialValue;

                if(System.Linq.Enumerable.Any(initialChart))
                {
                    initialChart = initialChart.OrderBy(x => x.Date).ToList();
                    initialValue = initialChart.First().Value;

                    foreach (var entry in initialChart)
                    {
                        projectedGrowth.Add(new LineChartEntry(entry.Date, initialValue));
                        // The value is stored before it is grown, so the first date keeps the
                        // starting value unchanged.
                        initialValue = initialValue + ((initialValue * growthPercentage) / 100);
                    }
                }
            

                return projectedGrowth;
            }
        }
        #endregion

        #region Returns
        /// <summary>
        /// Return series and return statistics built from trades or from an account-value curve.
        /// </summary>
        public static class Returns
        {
            /// <summary>
            /// Per close-date return as a percent of a running account size that starts at the
            /// first trade's AccountSizeOnOpen. Example: account 1000, a group P/L of 100 gives 10%
            /// and the account becomes 1100; a next group P/L of 110 also gives 10%.
            /// </summary>
            public static List<LineChartEntry> GroupedTradeReturns(List<BacktesterTrade> trades)
            {
                // Groups are not sorted here; GroupBy yields them in order of each close date's
                // first appearance in the trade list, and that order decides how the running
                // account grows.
                List<IGrouping<DateTime?, BacktesterTrade>> tradeGroup = trades.GroupBy(x => x.CloseDate).ToList();
                List<LineChartEntry> plChart = new List<LineChartEntry>();

                if (System.Linq.Enumerable.Any(trades))
                {
                    var firstTrade = System.Linq.Enumerable.First(trades);
                    decimal plAccount = (decimal)firstTrade.AccountSizeOnOpen;

                    foreach (var tGroup in tradeGroup)
                    {
                        decimal plSum = (decimal)tGroup.Sum(x => x.ClosedPL);
                        decimal plAccPercent = 0m;

                        // A zero account size leaves the percent at 0 instead of dividing by zero.
                        if (plAccount != 0)
                        {
                            plAccPercent = (plSum / plAccount * 100m);
                        }

                        // The nullable CloseDate key is cast to DateTime; a trade without a close
                        // date makes this cast throw.
                        plChart.Add(new LineChartEntry((DateTime)tGroup.Key, (double)plAccPercent));
                        // The account grows only after the group's percent is computed, so each
                        // group is measured against the balance before its own trades.
                        plAccount += plSum;
                    }
                }
                return plChart;
            }

            /// <summary>
            /// Cumulative account-value curve: a starting point holding initialAccSize, then one
            /// point per close date with all P/L closed so far. Example: 10000 with groups of +200
            /// and -50 gives 10000, 10200, 10150.
            /// </summary>
            public static List<LineChartEntry> PLChart(List<BacktesterTrade> trades, decimal initialAccSize)
            {
                List<IGrouping<DateTime?, BacktesterTrade>> tradeGroup = trades.GroupBy(x => x.CloseDate).OrderBy(x => x.Key).ToList();
                List<LineChartEntry> plChart = new List<LineChartEntry>();

                if (System.Linq.Enumerable.Any(trades))
                {
                    // MoreLinq MinBy yields every trade sharing the earliest close date; First
                    // picks one of them to date the starting point.
                    var firtTrade = MoreLinq.MoreEnumerable.MinBy(trades, t => t.CloseDate).First(); 
                    decimal plAccount = initialAccSize;
                        // The starting point sits one day before that trade's execution date, so
                        // the curve begins before any trade closes.
                        plChart.Add(new LineChartEntry(firtTrade.ExecutionDate.AddDays(-1), (double)plAccount));


                    foreach (var tGroup in tradeGroup)
                    {
                        decimal plSum = (decimal)tGroup.Sum(x => x.ClosedPL);
                        plAccount += plSum;
                        plChart.Add(new LineChartEntry((DateTime)tGroup.Key, (double)plAccount));
                    }
                }
                return plChart;
            }

            /// <summary>
            /// Simple, non-compounded percent change per year over the window from today back
            /// periodYears years. Example: 100 at the window start and 121 at the end with
            /// periodYears 2 gives 21 / 2 = 10.5. An empty window returns 0.
            /// </summary>
            public static double TrailingReturns(List<LineChartEntry> plChart, int periodYears)
            {
                DateTime startDate = DateTime.Today.AddYears(-periodYears);
                plChart = plChart.OrderBy(x => x.Date).ToList();

                // Points before the cutoff are removed from the sorted copy; the cutoff comes from
                // today's date, so the result changes with the day it is run.
                plChart.RemoveAll(x => x.Date < startDate);

                Double trailingReturn = 0.0;
                if (plChart.Any())
                {
                    //Start Chart Value
                    Double startChart = plChart.First().Value;

                    //End Chart Value
                    Double endChart = plChart.Last().Value;

                    Double tR = ((endChart - startChart) / startChart) * 100;
                    trailingReturn = tR / periodYears;
                }

                return trailingReturn;
            }

            /// <summary>
            /// Mean of the window returns from AverageRollingReturnsChart, or 0 when no window had
            /// data.
            /// </summary>
            public static double AverageRollingReturns(List<LineChartEntry> plChart, int periodYears, int rollingIntervalMonths)
            {
                var arR = AverageRollingReturnsChart(plChart, periodYears, rollingIntervalMonths);

                double avg = 0;

                if (arR.Any())
                {
                    avg = arR.Average(x => x.Value);
                }

                return avg;
            }
            /// <summary>
            /// Computes the TrailingReturns-style figure for windows of periodYears ending today,
            /// then each rollingIntervalMonths earlier, one point per window dated at its end.
            /// Example: periodYears 1 and rollingIntervalMonths 1 produce windows ending today, a
            /// month ago, two months ago, and so on. The walk stops when a window holds no data or
            /// when a window already contains the chart's first point.
            /// </summary>
            public static List<LineChartEntry> AverageRollingReturnsChart(List<LineChartEntry> plChart, int periodYears, int rollingIntervalMonths)
            {
                plChart = plChart.OrderBy(x => x.Date).ToList();

                List<LineChartEntry> plAvgChart = new List<LineChartEntry>();

                //End Date
                DateTime endDate = DateTime.Today;
                bool isEnough = false;
                while (!isEnough)
                {
                    DateTime startDate = endDate.AddYears(-periodYears);

                    //Get All Data Within Date Range
                    List<LineChartEntry> periodPL = new List<LineChartEntry>(plChart);
                    // Each window filters a fresh copy so the full sorted chart stays intact for
                    // the following windows.
                    periodPL.RemoveAll(x => x.Date < startDate || x.Date > endDate);

                    if (periodPL.Any())
                    {
                        //Start Chart Value
                        Double startChart = periodPL.First().Value;

                        //End Chart Value
                        Double endChart = periodPL.Last().Value;

                        Double tR = ((endChart - startChart) / startChart) * 100;
                        Double trailingReturn = tR / periodYears;

                        plAvgChart.Add(new LineChartEntry(endDate, trailingReturn));

                        //Set New End Date
                        endDate = endDate.AddMonths(-rollingIntervalMonths);

                        //Instances are the same. Break out of while loop
                        isEnough = System.Linq.Enumerable.First(plChart) == System.Linq.Enumerable.First(periodPL);
                    }
                    else
                    {
                        isEnough = true;
                    }
                }

                return plAvgChart;
            }

            /// <summary>
            /// Mean of every month value across all years; Enumerable.Average over nullable values
            /// skips nulls.
            /// </summary>
            public static double AverageMonthlyReturns(List<StrategyYearReturns> returns)
            {
                double average = 0.0;
                if (System.Linq.Enumerable.Any(returns))
                {
                    average = (double)returns.SelectMany(x => x.Months).Average(x => x.Value);
                }

                return average;
            }

            /// <summary>
            /// Builds a calendar grid of percent changes, each month measured from a point period
            /// months back, running from the first data year through the current calendar year.
            /// Example with period 1: March's last value 110 against February's last value 100
            /// gives 10.00. The grid is then ranked by RankReturns.
            /// </summary>
            public static List<StrategyYearReturns> RollingMonthlyPeriodPercentage(List<LineChartEntry> plData, int period)
            {
                plData = plData.OrderBy(x => x.Date).ToList();

                List<StrategyYearReturns> yearList = new List<StrategyYearReturns>();
                List<StrategyMonthReturns> monthList = new List<StrategyMonthReturns>();
                if (plData.Count > 0)
                {
                    LineChartEntry first = plData.First();
                    DateTime startDate = first.Date;


                    //First trade year
                    int currentYear = startDate.Year;

                    while (currentYear <= DateTime.Now.Year)
                    {
                        StrategyYearReturns yearReturns = new StrategyYearReturns(currentYear);

                        for (int i = 1; i <= 12; i++)
                        {
                            StrategyMonthReturns mR = new StrategyMonthReturns(i);

                            //End Date
                            LineChartEntry periodEndDate = plData.LastOrDefault(x => x.Date.Month == i && x.Date.Year == currentYear);

                            double percent = 0.0;
                            if (periodEndDate != null)
                            {
                                // The lookback target is period calendar months before the closing
                                // point's date.
                                DateTime periodStartDate = periodEndDate.Date.AddMonths(-period);

                                LineChartEntry periodStartDate1 = null;
                                // Walks back a month at a time until a month with data is found,
                                // without going before the first data date. Example: period 3 from
                                // an April end first checks January, then steps back if it has
                                // no data.
                                while (periodStartDate1 == null && periodStartDate > startDate)
                                {
                                    periodStartDate1 = plData.LastOrDefault(x => x.Date.Month == periodStartDate.Month && x.Date.Year == periodStartDate.Year);
                                    periodStartDate = periodStartDate.Date.AddMonths(-1);
                                }

                                // When the walk finds no earlier month with data, the series'
                                // first point is used as the base.
                                if (periodStartDate1 == null)
                                {
                                    periodStartDate1 = first;
                                }

                                percent = ((periodEndDate.Value - periodStartDate1.Value) / periodStartDate1.Value) * 100;
                            }

                            //while year == currentyear and month < startdate month, return null(even if percent > 0), first one should have a return but dont show
                            if (currentYear != startDate.Year || i >= startDate.Month)
                            {
                                mR.Value = Math.Round(percent, 2);
                            }
                            monthList.Add(mR);
                        }


                        yearReturns.Months = monthList;
                        yearList.Add(yearReturns);
                        // A new list per year keeps each year's Months separate; reusing one list
                        // would share it between years.
                        monthList = new List<StrategyMonthReturns>();
                        currentYear++;
                    }
                }


                RankReturns(yearList);
                return yearList;
            }

            /// <summary>
            /// One column per calendar year from the first data year to the current year: the last
            /// value in the year against the last value of the prior year, or against the first
            /// point when the prior year has no data. Example: first 100, last 2020 value 110, last
            /// 2021 value 121 give 10% for both years.
            /// </summary>
            public static List<ColumnDataPoint> AnualReturns(List<LineChartEntry> plData)
            {
                List<ColumnDataPoint> anualReturns = new List<ColumnDataPoint>();

                plData = plData.OrderBy(x => x.Date).ToList();

                if (plData.Any())
                {
                    LineChartEntry first = plData.First();
                    DateTime startDate = first.Date;


                    //First trade year
                    int currentYear = startDate.Year;

                    while (currentYear <= DateTime.Now.Year)
                    {
                        LineChartEntry yearEndPoint = plData.LastOrDefault(x => x.Date.Year == currentYear);
                        LineChartEntry yeartStartPoint = plData.LastOrDefault(x => x.Date.Year == currentYear - 1);


                        if (yeartStartPoint == null)
                        {
                            yeartStartPoint = first;
                        }


                        double percent = 0.0;
                        // Years with no points produce no column at all rather than a zero column.
                        if (yearEndPoint != null)
                        {

                            percent = ((yearEndPoint.Value - yeartStartPoint.Value) / yeartStartPoint.Value) * 100;

                            anualReturns.Add(new ColumnDataPoint()
                            {
                                Title = yearEndPoint.Date.Year.ToString(),
                                Value = percent,
                                SeriesID = yearEndPoint.Date.Year.ToString()
                            });
                        }
                        currentYear++;
                    }
                }

                return anualReturns;
            }

            //Ranks Return From 0,-100 To 100
            private static void RankReturns(List<StrategyYearReturns> returns)
            {
                if (returns.Count > 0)
                {
                    // Max and Min over the nullable month values ignore nulls; the extremes span
                    // every year in the list.
                    double maxVal = (double)returns.SelectMany(x => x.Months).Max(x => x.Value);
                    double minVal = (double)returns.SelectMany(x => x.Months).Min(x => x.Value);

                    foreach (var returnYears in returns)
                    {
                        foreach (var month in returnYears.Months)
                        {
                            //Negative
                            if (month.Value < 0)
                            {
                                month.Rank = ((month.Value / minVal) * 100).Value;

                            }

                            //Positive
                            if (month.Value > 0)
                            {
                                month.Rank = ((month.Value / maxVal) * 100).Value;
                            }

                            //Neutral
                            if (month.Value == 0)
                            {
                                month.Rank = 0;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Growth
        /// <summary>
        /// Compound growth rates taken from the first and last points of a value curve.
        /// </summary>
        public static class Growth
        {
            //Compount annual growth rate

            public static double CAGRPer(List<LineChartEntry> plData)
            {
                plData = plData.OrderBy(x => x.Date).ToList();

                double cagr = 0.0;
                if (System.Linq.Enumerable.Any(plData))
                {
                    LineChartEntry plFirst = System.Linq.Enumerable.First(plData);
                    LineChartEntry plLast = System.Linq.Enumerable.Last(plData);
                    double beginningAmount = plFirst.Value;
                    double finalAmount = plLast.Value;

                    double yearDiffPeriod = DordeRo.Domain.Helpers.Common.YearDifferenceWithFraction(plFirst.Date, plLast.Date);


                    cagr = (Math.Pow((finalAmount / beginningAmount), 1.0 / yearDiffPeriod) - 1.0) * 100.0;
                    cagr = Math.Round(cagr, 2);
                }

                return cagr;
            }

            //All Trades Returns

            public static double CTGPer(List<LineChartEntry> plData)
            {
                plData = plData.OrderBy(x => x.Date).ToList();

                double ctg = 0.0;
                if (System.Linq.Enumerable.Any(plData))
                {
                    LineChartEntry plFirst = System.Linq.Enumerable.First(plData);
                    LineChartEntry plLast = System.Linq.Enumerable.Last(plData);
                    double beginningAmount = plFirst.Value;
                    double finalAmount = plLast.Value;

                    int period_years = plData.Count();


                    ctg = (Math.Pow((finalAmount / beginningAmount), 1.0 / period_years) - 1.0) * 100.0;
                    ctg = Math.Round(ctg, 2);
                }

                return ctg;
            }
        }
        #endregion

        #region Mathematical
        /// <summary>
        /// Numeric helpers shared by the ratio classes.
        /// </summary>
        public static class Mathematical
        {
            //Calcs Standard Devai

            public static double PopulationStandardDeviation(List<double> data)
            {
                double standardDev = 0;
                if (System.Linq.Enumerable.Any(data))
                {
                    double mean = System.Linq.Enumerable.Average(data);
                    standardDev = Math.Sqrt(data.Average(x => Math.Pow(x - mean, 2)));
                }
                return standardDev;
            }

            /// <summary>
            /// Same index-based least-squares slope as ChartAnalysis.LinearRegression, returning
            /// only the slope. Example: values 1, 3, 5 give 2.
            /// </summary>
            public static double LinearRegressionSlopeOfACurve(List<LineChartEntry> data)
            {
                //Sorts Line Entry List
                data = data.OrderBy(x => x.Date).ToList();

                int n = data.Count;

                // Calculate means of x and y
                double xMean = 0;
                double yMean = 0;
                for (int i = 0; i < data.Count(); i++)
                {
                    xMean += i;
                    yMean += data[i].Value;
                }
                xMean /= n;
                yMean /= n;

                // Calculate slope
                double numerator = 0;
                double denominator = 0;
                for (int i = 0; i < n; i++)
                {
                    numerator += (i - xMean) * (data[i].Value - yMean);
                    denominator += Math.Pow(i - xMean, 2);
                }



                return (numerator / denominator);

            }

            /// <summary>
            /// Compounds a monthly percent over twelve periods. Example: 1 gives (1.01^12 - 1) *
            /// 100, about 12.68.
            /// </summary>
            public static double AnnualizeMonthlyValue(double monthlyVal)
            {
                return (Math.Pow(1.0 + (monthlyVal / 100.0), 12) - 1.0) * 100.0;
            }

            /// <summary>
            /// Converts a percent into 1 + r form, raises it to a fixed fractional exponent and
            /// converts back to a percent; 0 stays 0, and larger inputs give smaller outputs.
            /// </summary>
            public static double AnnualToCompoundDaily(double annualVal)
            {
                return (Math.Pow(1.0 + (annualVal / 100.0), 0.0027378432913256912) - 1.0) * 100.0;
            }

            /// <summary>
            /// Same shape as AnnualToCompoundDaily with a different fixed exponent.
            /// </summary>
            public static double AnnualToCompoundMonthly(double annualVal)
            {
                return (Math.Pow(1.0 + (annualVal / 100.0), 0.08333333333333333) - 1.0) * 100.0;
            }
        }

        #endregion


        public static class Misc
        {
            /// <summary>
            /// Fit of the analysis curve to the benchmark, as a percent rounded to two decimals: 1
            /// minus the squared gaps between matching-date points over the analysis curve's
            /// squared deviation from its own mean. Example: identical curves give 100. Each
            /// analysis date needs a benchmark entry with exactly the same DateTime.
            /// </summary>
            public static double RSquared(List<LineChartEntry> analysisChart, List<LineChartEntry> benchmarkChart)
            {

                List<double> equity_error = new List<double>();
                List<double> tot_error = new List<double>();

                double sumY = analysisChart.Average(x => x.Value);
                foreach (var entry in analysisChart)
                {
                    // Matching is by exact DateTime equality, so time-of-day differences count as
                    // a mismatch.
                    LineChartEntry key = benchmarkChart.FirstOrDefault(x => x.Date == entry.Date);

                    equity_error.Add(Math.Pow(key.Value - entry.Value, 2));
                    tot_error.Add(Math.Pow(entry.Value - sumY, 2));
                }

                double r_squard = 1.0 - (equity_error.Sum() / tot_error.Sum());
                r_squard = Math.Round((r_squard * 100), 2);

                return r_squard;
            }
        }

        /// <summary>
        /// Sharpe-style ratios: mean or growth return minus a risk-free rate, divided by the
        /// population standard deviation of a return series.
        /// </summary>
        public static class SharpeRatio
        {
            //Sharpe Ratio
            private static List<LineChartEntry> SelectTreasuryYieldTF(USTreasuryDailyYieldRates rates, DateTime startDate, DateTime endDate)
            {
                TimeSpan ts = endDate.Subtract(startDate);
                double totalDays = ts.TotalDays;

                if (totalDays <= 31)
                {
                    return rates.Month1;
                }
                if (totalDays <= 93)
                {
                    return rates.Month3;
                }
                if (totalDays <= 186)
                {
                    return rates.Month6;
                }
                if (totalDays <= 366)
                {
                    return rates.Year1;
                }
                if (totalDays <= 731)
                {
                    return rates.Year2;
                }
                if (totalDays <= 1096)
                {
                    return rates.Year3;
                }
                if (totalDays <= 1827)
                {
                    return rates.Year5;
                }
                if (totalDays <= 2557)
                {
                    return rates.Year7;
                }
                if (totalDays <= 3652)
                {
                    return rates.Year10;
                }

                return rates.Year30;
            }

           
            /// <summary>
            /// Uses the caller's ctg as the return; the risk-free rate is the latest Year1 yield
            /// converted with AnnualToCompoundDaily, and the deviation comes from the grouped trade
            /// returns.
            /// </summary>
            public static double CTGSharpeRatio(double ctg,List<LineChartEntry> groupedTradeReturns, USTreasuryDailyYieldRates rates)
            {
                //Sorts Line Entry List
                groupedTradeReturns = groupedTradeReturns.OrderBy(x => x.Date).ToList();

                List<LineChartEntry> timeTrading = rates.Year1;

                // Sorting by date and taking the last entry selects the most recent yield; Last
                // throws if Year1 is empty, as in every method of this class that reads it.
                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value);


                double stdDev = Mathematical.PopulationStandardDeviation(groupedTradeReturns.Select(x => x.Value).ToList());

                double sharpeR = (ctg - rfr) / stdDev;

                return sharpeR;
            }

            /// <summary>
            /// Like CTGSharpeRatio but uses the mean grouped trade return in place of a supplied
            /// growth figure.
            /// </summary>
            public static double PerTradeSharpeRatio(List<LineChartEntry> groupedTradeReturns, USTreasuryDailyYieldRates rates)
            {
                //Sorts Line Entry List
                groupedTradeReturns = groupedTradeReturns.OrderBy(x => x.Date).ToList();

                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value);


                double rec = groupedTradeReturns.Average(x => x.Value);
                double stdDev = Mathematical.PopulationStandardDeviation(groupedTradeReturns.Select(x => x.Value).ToList());

                double sharpeR = (rec - rfr) / stdDev;

                return sharpeR;
            }

            /// <summary>
            /// Monthly version: the risk-free rate comes from AnnualToCompoundMonthly and both mean
            /// and deviation come from the monthly return columns.
            /// </summary>
            public static double MonthlySharpeRatio(List<ColumnDataPoint> monthlyReturnsColumnChart, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double rfr = Mathematical.AnnualToCompoundMonthly(timeEntry.Value);

                double rec = monthlyReturnsColumnChart.Average(x => x.Value);

                double stdDev = Mathematical.PopulationStandardDeviation(monthlyReturnsColumnChart.Select(x => x.Value).ToList());


                double sharpeR = (rec - rfr) / stdDev;

                return sharpeR;
            }

            /// <summary>
            /// Annual version: the daily-converted yield is multiplied by 365.251 to give the
            /// annual risk-free figure, compared with the mean annual return.
            /// </summary>
            public static double AnnualSharpeRatio(List<ColumnDataPoint> annualReturns, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();



                double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value) * 365.251;

                double rec = annualReturns.Average(x => x.Value);

                double stdDev = Mathematical.PopulationStandardDeviation(annualReturns.Select(x => x.Value).ToList());

                double sharpeR = (rec - rfr) / stdDev;

                return sharpeR;
            }

            /// <summary>
            /// Same risk-free figure as AnnualSharpeRatio, but the numerator uses the supplied CAGR
            /// in place of the mean annual return.
            /// </summary>
            public static double CAGRSharpeRatio(double cagr, List<ColumnDataPoint> annualReturns, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value) * 365.251;

                double stdDev = Mathematical.PopulationStandardDeviation(annualReturns.Select(x => x.Value).ToList());

                double sharpeR = (cagr - rfr) / stdDev;

                return sharpeR;
            }

            /// <summary>
            /// Mean rolling return against the 365.251-scaled risk-free figure; an empty rolling
            /// series returns 0 instead of reaching the division.
            /// </summary>
            public static double Diamond1MRolling1YSharpeRatio(List<LineChartEntry> rollingReturns, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double sharpeR = 0.0;
                if (System.Linq.Enumerable.Any(rollingReturns))
                {
                    double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value) * 365.251;

                    double rec = rollingReturns.Average(x => x.Value);

                    double stdDev = Mathematical.PopulationStandardDeviation(rollingReturns.Select(x => x.Value).ToList());

                    sharpeR = (rec - rfr) / stdDev;
                }
                return sharpeR;
            }

            /// <summary>
            /// Supplied CAGR against the 365.251-scaled risk-free figure, scaled by the deviation
            /// of the rolling returns; an empty rolling series returns 0.
            /// </summary>
            public static double DiamondAnnualSharpeRatio(double cagr, List<LineChartEntry> rollingReturns, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double sharpeR = 0.0;
                if (System.Linq.Enumerable.Any(rollingReturns))
                {
                    double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value) * 365.251;

                    double stdDev = Mathematical.PopulationStandardDeviation(rollingReturns.Select(x => x.Value).ToList());

                    sharpeR = (cagr - rfr) / stdDev;
                }
                return sharpeR;
            }

            /// <summary>
            /// No risk-free term: the monthly mean is scaled by 12 and the deviation by the square
            /// root of 12. Example: mean 1 and deviation 2 give 12 / (3.464 * 2), about 1.73.
            /// </summary>
            public static double ModifiedSharpeRatio(double averageMonthlyReturns, double monthlyReturnsStandardDeviation)
            {
                return 12.0 * averageMonthlyReturns / (Math.Sqrt(12.0) * monthlyReturnsStandardDeviation);
            }

            /// <summary>
            /// Both the CAGR and the latest Year1 yield go through AnnualToCompoundDaily before
            /// subtracting; the divisor is the deviation of the monthly return columns.
            /// </summary>
            public static double DailyGeometricSharpeRatio(double cagr, List<ColumnDataPoint> monthlyReturns, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double rp = Mathematical.AnnualToCompoundDaily(cagr);
                double rf = Mathematical.AnnualToCompoundDaily(timeEntry.Value);

                double stdDev = Mathematical.PopulationStandardDeviation(monthlyReturns.Select(x => x.Value).ToList());

                double sharpeR = (rp - rf) / stdDev;

                return sharpeR;
            }
        }

        /// <summary>
        /// Sortino-style ratios that replace the full deviation with one built from the downside
        /// returns.
        /// </summary>
        public static class SortinoRatio
        {
            /// <summary>
            /// Same numerator as MonthlySharpeRatio; the divisor comes from the downside list built
            /// below.
            /// </summary>
            public static double MonthlySortinoRatio(List<ColumnDataPoint> monthlyReturnsColumnChart, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();

                double rfr = Mathematical.AnnualToCompoundMonthly(timeEntry.Value);

                double rec = monthlyReturnsColumnChart.Average(x => x.Value);
                List<double> downsideDeviation = new List<double>();
                // Negative months enter with their own value and positive months enter as 0.0;
                // months exactly at 0 are left out. Example: -2, 4, 0 gives the list -2, 0, whose
                // population deviation (about its own mean -1) is 1.
                downsideDeviation.AddRange(monthlyReturnsColumnChart.Where(x => x.Value < 0).Select(x => x.Value).ToList());
                downsideDeviation.AddRange(monthlyReturnsColumnChart.Where(x => x.Value > 0).Select(x => 0.0).ToList());

                double stdDev = Mathematical.PopulationStandardDeviation(downsideDeviation);

                double sortinoR = (rec - rfr) / stdDev;

                return sortinoR;
            }

            /// <summary>
            /// Annual counterpart of MonthlySortinoRatio, using the same 365.251-scaled risk-free
            /// figure as AnnualSharpeRatio.
            /// </summary>
            public static double AnnualSortinoRatio(List<ColumnDataPoint> annualReturns, USTreasuryDailyYieldRates rates)
            {
                List<LineChartEntry> timeTrading = rates.Year1;

                LineChartEntry timeEntry = timeTrading.OrderBy(x => x.Date).Last();


                double rfr = Mathematical.AnnualToCompoundDaily(timeEntry.Value) * 365.251;

                double rec = annualReturns.Average(x => x.Value);
                List<double> downsideDeviation = new List<double>();
                // Same downside list as the monthly version: negatives kept, positives as 0.0,
                // zero years omitted.
                downsideDeviation.AddRange(annualReturns.Where(x => x.Value < 0).Select(x => x.Value).ToList());
                downsideDeviation.AddRange(annualReturns.Where(x => x.Value > 0).Select(x => 0.0).ToList());

                double stdDev = Mathematical.PopulationStandardDeviation(downsideDeviation);

                double sortinoR = (rec - rfr) / stdDev;

                return sortinoR;
            }
        }
    }
}
