/*
 * Writes backtest risk figures into a card's labels. Initialize stores a BacktestAnalysisResult
 * and calls SetValues to format it, so SetValues needs Initialize to have run first.
 */
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Helpers;
using System;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardRiskStatistics.xaml
    /// </summary>
    public partial class CardRiskStatistics : UserControl
    {
        private BacktestAnalysisResult AnalysisResults { get; set; }
        public CardRiskStatistics()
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
            LblStDevReturns.Text = Math.Round(AnalysisResults.MonthlyReturnsStandardDeviation, 2) + "%";
            // The longest drawdown is a time span formatted by Common.TimespanToString. The other
            // figures are rounded to two decimals and given a % suffix, RSquaredGrowth included.
            LblLongestDD.Text = Common.TimespanToString(AnalysisResults.LongestDrawDown);
            LblMaxDrawdownPer.Text = Math.Round(AnalysisResults.MaxDrawDownPercentage, 2) + "%";
            LblAvgDrawdownPer.Text = Math.Round(AnalysisResults.AvgDrawDownPercentage, 2) + "%";
            LblRSquared.Text = Math.Round(AnalysisResults.RSquaredGrowth, 2) + "%";

        }
    }
}
