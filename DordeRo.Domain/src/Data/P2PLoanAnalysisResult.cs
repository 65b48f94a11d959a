/*
 * Gathers the output of a loan analysis: counts of defaulted and total loans, a derived default
 * percentage, and column-chart points broken down by credit score, term, category, DTI and income.
 */
using AmCharts.Windows.Column;
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class P2PLoanAnalysisResult
    {
        public int DefaultAmount { get; set; }
        public int TotalLoansAmount { get; set; }
        /// <summary>
        /// Uses double division, so 25 defaults out of 200 loans gives 12.5. When TotalLoansAmount
        /// is 0 the result is NaN or infinity instead of an exception.
        /// </summary>
        public double DefaultPer => ((DefaultAmount * 1.0) / (TotalLoansAmount * 1.0)) * 100;

        public List<ColumnDataPoint> DefaultsByCreditScrore { get; set; }
        public List<ColumnDataPoint> InterestByLoanTerm { get; set; }
        public List<ColumnDataPoint> CountByLoanTerm { get; set; }
        public List<ColumnDataPoint> DefaultsByLoanTerm { get; set; }
        public List<ColumnDataPoint> DefaultsByCategory { get; set; }
        public List<ColumnDataPoint> DefaultsByDTI { get; set; }
        public List<ColumnDataPoint> DefaultsByIncome { get; set; }
        public List<ColumnDataPoint> DefaultsByAvailableIncome { get; set; }
    }
}
