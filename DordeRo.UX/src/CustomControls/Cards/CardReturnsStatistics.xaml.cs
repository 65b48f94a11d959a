/*
 * Fills a card with return and risk-adjusted-return figures taken from a BacktestAnalysisResult.
 * Initialize stores the result and writes every label at once. SetValues can later rewrite the
 * labels from the stored result, but only after Initialize, because it reads AnalysisResults with
 * no null check.
 */
using DordeRo.Domain.Analysis;
using System;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardReturnsStatistics.xaml
    /// </summary>
    public partial class CardReturnsStatistics : UserControl
    {
        /// <summary>
        /// Kept so SetValues can read it again, and set only in Initialize.
        /// </summary>
        private BacktestAnalysisResult AnalysisResults { get; set; }
        public CardReturnsStatistics()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult result)
        {
            AnalysisResults = result;
            SetValues();
        }

        internal void SetValues()
        {
            // Every value is rounded to two decimals with Math.Round's default midpoint-to-even
            // rule, so 0.125 shows as 0.12. Return figures get a % suffix, while ratios are shown
            // bare through ToString in the current culture.
            LblCAGR.Text = Math.Round(AnalysisResults.CAGRPer, 2) + "%";
            LblClosedPLPer.Text = Math.Round(AnalysisResults.ClosedPLPer, 2) + "%";
            LblAvgMonthlyPLPer.Text = Math.Round(AnalysisResults.AvgMonthlyReturns, 2) + "%";
            LblDiamondMAR.Text = Math.Round(AnalysisResults.DiamondMAR, 2).ToString();
            LblMonthlySortino.Text = Math.Round(AnalysisResults.MonthlySortinoRatio, 2).ToString();
            LblAnnualSortino.Text = Math.Round(AnalysisResults.AnnualSortinoRatio, 2).ToString();
            LblRAR.Text = Math.Round(AnalysisResults.RARPer, 2) + "%";
            LblRRRR.Text = Math.Round(AnalysisResults.RRRR, 2).ToString();
            LblRobustSharpe.Text = Math.Round(AnalysisResults.RobustSharpeRatio, 2).ToString();
            LblModifiedSharpe.Text = Math.Round(AnalysisResults.ModifiedSharpeRatio, 2).ToString();
            LblDailyGeometricSharpe.Text = Math.Round(AnalysisResults.DailyGeometricSharpeRatio, 2).ToString();
            LblMonthlySharpe.Text = Math.Round(AnalysisResults.MonthlySharpeRatio, 2).ToString();
            // The annual Sharpe label is filled from CAGRSharpeRatio.
            LblAnnualSharpe.Text = Math.Round(AnalysisResults.CAGRSharpeRatio, 2).ToString();
            LblDiamondRollingAnnualSharpe.Text = Math.Round(AnalysisResults.Diamond1MRolling1YSharpeRatio, 2).ToString();
            // The trailing and rolling return rows each cover 1, 3 and 5 years, and each horizon
            // is read from its own property.
            LblTrailingReturns1.Text = Math.Round(AnalysisResults.TrailingReturns1Y, 2) + "%";
            LblTrailingReturns3.Text = Math.Round(AnalysisResults.TrailingReturns3Y, 2) + "%";
            LblTrailingReturns5.Text = Math.Round(AnalysisResults.TrailingReturns5Y, 2) + "%";
            LblRollingReturns1.Text = Math.Round(AnalysisResults.Avg1MRollingReturns1Y, 2) + "%";
            LblRollingReturns3.Text = Math.Round(AnalysisResults.Avg1MRollingReturns3Y, 2) + "%";
            LblRollingReturns5.Text = Math.Round(AnalysisResults.Avg1MRollingReturns5Y, 2) + "%";
        }
    }
}
