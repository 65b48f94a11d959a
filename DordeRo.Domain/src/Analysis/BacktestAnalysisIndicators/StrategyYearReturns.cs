/*
 * Groups month return entries under a year number; the one-argument constructor starts an empty
 * list, while the other stores the caller's list itself, so later changes to that list show here.
 */
using System.Collections.Generic;

namespace DordeRo.Domain.Analysis.BacktestAnalysisIndicators
{
    public class StrategyYearReturns
    {
        public int Year { get; set; }

        public List<StrategyMonthReturns> Months { get; set; }

        public StrategyYearReturns(int year)
        {
            Year = year;
            Months = new List<StrategyMonthReturns>();
        }

        public StrategyYearReturns(int year, List<StrategyMonthReturns> months)
        {
            Year = year;
            Months = months;
        }
    }
}
