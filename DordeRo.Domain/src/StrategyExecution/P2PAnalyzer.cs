/*
 * Loads historical peer-to-peer loan records, drops those with Unknown status, and turns them into
 * chart column series. Execute reads the file named in the settings, splits out the defaulted
 * loans, then groups the full list and the defaults by the same key (credit score, loan period or
 * listing category). Each pair of groupings goes to a helper that emits one ColumnDataPoint per
 * group with more than 300 loans. Execute then sorts each series by parsing the point titles as
 * integers.
 */
using AmCharts.Windows.Column;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.StrategyExecution
{
    public class P2PAnalyzer
    {
        /// <summary>
        /// Overwritten by every Execute call, so a reused instance holds only the latest settings.
        /// </summary>
        public P2PLoanAnalyzerSettings Settings { get; set; }

        public P2PLoanAnalysisResult Execute(P2PLoanAnalyzerSettings settings)
        {
            Settings = settings;

            // Unknown loans are removed before any counting, so they appear in no total and in no
            // group denominator.
            var allLoans = FileReader.P2PLoans.ReadHistoricalDataFinbeeNew(Settings.HistoricalLoanDataFile).Where(x => x.LoanStatus != P2PLoanStatus.Unknown).ToList();

            // Defaults are a subset of allLoans, so every default group has a full group with the
            // same key.
            var defaults = allLoans.Where(x => x.LoanStatus == P2PLoanStatus.Default).ToList();

            var retVal = new P2PLoanAnalysisResult();

            // Both totals are record counts, not sums of money.
            retVal.TotalLoansAmount = allLoans.Count;

            retVal.DefaultAmount = defaults.Count;

            var allLoansCreditGrouped = allLoans.GroupBy(x => x.CreditScore);

            var defaultCreditGrouped = defaults.GroupBy(x => x.CreditScore);

            // Credit score keys are strings, so every kept group's title must be numeric text for
            // int.Parse to succeed.
            retVal.DefaultsByCreditScrore = GetDefaultsByGroup(allLoansCreditGrouped, defaultCreditGrouped).OrderBy(x => int.Parse(x.Title)).ToList();

            var allLoansLTGrouped = allLoans.GroupBy(x => x.LoanPeriod);

            var defaultLTGrouped = defaults.GroupBy(x => x.LoanPeriod);

            // The three loan-period series share one grouping and the same 300-loan cut, so they
            // carry the same set of titles.
            retVal.DefaultsByLoanTerm = GetDefaultsByGroupInt(allLoansLTGrouped, defaultLTGrouped).OrderBy(x => int.Parse(x.Title)).ToList();

            retVal.CountByLoanTerm = GetTotalsByGroup(allLoansLTGrouped).OrderBy(x => int.Parse(x.Title)).ToList();

            retVal.InterestByLoanTerm = GetAvgInterestByGroup(allLoansLTGrouped).OrderBy(x => int.Parse(x.Title)).ToList();

            var allLoansCatgGrouped = allLoans.GroupBy(x => x.ListingCategory);

            var defaultCatgGrouped = defaults.GroupBy(x => x.ListingCategory);

            retVal.DefaultsByCategory = GetDefaultsByGroup(allLoansCatgGrouped, defaultCatgGrouped).OrderBy(x => int.Parse(x.Title)).ToList();

            return retVal;
        }

        /// <summary>
        /// Group sizes only: a group of 301 loans gives Value 301, and a group of exactly 300 is
        /// left out.
        /// </summary>
        private List<ColumnDataPoint> GetTotalsByGroup(IEnumerable<IGrouping<int?, HistoricalP2PLoanEntry>> creditGrouped)
        {
            var retVal = new List<ColumnDataPoint>();

            foreach (var group in creditGrouped)
            {
                var cnt = group.Count();

                if (group.Count() > 300)
                {
                    var datapoint = new ColumnDataPoint()
                    {
                        Title = group.Key.ToString(),
                        Value = cnt,
                        SeriesID = group.Key
                    };

                    retVal.Add(datapoint);
                }
            }

            return retVal;
        }

        private List<ColumnDataPoint> GetAvgInterestByGroup(IEnumerable<IGrouping<int?, HistoricalP2PLoanEntry>> creditGrouped)
        {
            var retVal = new List<ColumnDataPoint>();

            foreach (var group in creditGrouped)
            {
                // Mean rate over the group, computed before the size check; .Value throws if any
                // loan in the group has no rate. Example: rates 10, 12 and 14 give 36 / 3 = 12.
                var val = ((double)group.Sum(x => x.EffectiveAnnualInerestRate.Value) / (double)group.Count());

                if (group.Count() > 300)
                {
                    var datapoint = new ColumnDataPoint()
                    {
                        Title = group.Key.ToString(),
                        Value = val,
                        SeriesID = group.Key
                    };

                    retVal.Add(datapoint);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Default rate in percent for each full group, found by dividing the size of its matching
        /// default group by its own size. Example: 400 loans with 20 defaults gives 100 * 20 /
        /// 400.0 = 5.0.
        /// </summary>
        private List<ColumnDataPoint> GetDefaultsByGroup(IEnumerable<IGrouping<string, HistoricalP2PLoanEntry>> creditGrouped, IEnumerable<IGrouping<string, HistoricalP2PLoanEntry>> creditGroupedDefaults)
        {
            var retVal = new List<ColumnDataPoint>();

            foreach (var group in creditGrouped)
            {
                // GroupBy yields at most one group per key, so there is one match or none; none
                // means nothing with that key defaulted, giving a rate of 0.
                var loansInTermDefaulted = creditGroupedDefaults.SingleOrDefault(x => x.Key == group.Key);

                var NO = loansInTermDefaulted == null ? 0 : loansInTermDefaulted.Count();

                // 100 * NO is integer math, but dividing by a double keeps the fraction: 7 of 301
                // gives about 2.33, not 2.
                var value = 100 * NO / (double)group.Count();

                if (group.Count() > 300)
                {
                    var datapoint = new ColumnDataPoint()
                    {
                        Title = group.Key.ToString(),
                        Value = value,
                        SeriesID = group.Key
                    };

                    retVal.Add(datapoint);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Same calculation for int? keys; two null keys compare equal, so loans without a value
        /// still find their defaults.
        /// </summary>
        private List<ColumnDataPoint> GetDefaultsByGroupInt(IEnumerable<IGrouping<int?, HistoricalP2PLoanEntry>> creditGrouped, IEnumerable<IGrouping<int?, HistoricalP2PLoanEntry>> creditGroupedDefaults)
        {
            var retVal = new List<ColumnDataPoint>();

            foreach (var group in creditGrouped)
            {
                var loansInTermDefaulted = creditGroupedDefaults.SingleOrDefault(x => x.Key == group.Key);

                var NO = loansInTermDefaulted == null ? 0 : loansInTermDefaulted.Count();

                var value = 100 * NO / (double)group.Count();

                if (group.Count() > 300)
                {
                    var datapoint = new ColumnDataPoint()
                    {
                        Title = group.Key.ToString(),
                        Value = value,
                        SeriesID = group.Key
                    };

                    retVal.Add(datapoint);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Same calculation and 300-loan cut for groupings keyed by double, matched with ==.
        /// </summary>
        private List<ColumnDataPoint> GetDefaultsByGroupDouble(IEnumerable<IGrouping<double, HistoricalP2PLoanEntry>> creditGrouped, IEnumerable<IGrouping<double, HistoricalP2PLoanEntry>> creditGroupedDefaults)
        {
            var retVal = new List<ColumnDataPoint>();

            foreach (var group in creditGrouped)
            {
                var loansInTermDefaulted = creditGroupedDefaults.SingleOrDefault(x => x.Key == group.Key);

                var NO = loansInTermDefaulted == null ? 0 : loansInTermDefaulted.Count();

                var value = 100 * NO / (double)group.Count();

                if (group.Count() > 300)
                {
                    var datapoint = new ColumnDataPoint()
                    {
                        Title = group.Key.ToString(),
                        Value = value,
                        SeriesID = group.Key
                    };

                    retVal.Add(datapoint);
                }
            }

            return retVal;
        }
    }
}
