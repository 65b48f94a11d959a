/*
 * Shows the statistics of a backtest as text in a WPF card. Initialize stores a
 * BacktestAnalysisResult and then calls SetValues, which copies each figure into a text element
 * named in the XAML. Most decimal figures are rounded to two places. Percentages get a "%" suffix
 * and money amounts a "$ " prefix, while counts and ratios are shown bare. SetValues reads the
 * stored result, so Initialize has to run before it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Brokers.APIConnectors;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using System.Windows.Threading;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardOverviewStatistics.xaml
    /// </summary>
    public partial class CardOverviewStatistics : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the result last passed to Initialize. It is null until then, so SetValues called
        /// earlier would fail on its first read.
        /// </summary>
        BacktestAnalysisResult AnalysisResults { get; set; }
        public CardOverviewStatistics()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The constructor only builds the XAML tree, so the card stays blank until this is called.
        /// Calling it again with another result overwrites every label.
        /// </summary>
        public void Initialize(BacktestAnalysisResult results)
        {
            this.AnalysisResults = results;
            SetValues();
        }

        /// <summary>
        /// Reads the stored object again on each call, so if that object's values have changed,
        /// calling this again redraws the card from them.
        /// </summary>
        internal void SetValues()
        {
            this.LblTradeCount.Text = AnalysisResults.TradeCount.ToString();
            // Math.Round with two digits rounds exact midpoints to even by default. ToString
            // neither pads nor groups digits and uses the current culture's decimal separator, so
            // 1234.567 shows as "$ 1234.57" and 12.5 shows as "$ 12.5".
            this.LblClosedPLAmount.Text = "$ " + Math.Round(AnalysisResults.ClosedPLAmt, 2).ToString();
            // The suffix is only appended and the value is not multiplied by 100, so the stored
            // figure must already be in percent units: 12.3456 becomes "12.35%".
            this.LblClosedPLPer.Text = Math.Round(AnalysisResults.ClosedPLPer, 2).ToString() + "%";
            this.LblProfitableAmt.Text = AnalysisResults.ProfitableTrades.ToString();
            this.LblProfitablePer.Text = Math.Round(AnalysisResults.PercentProfitableTrades, 2).ToString() + "%";
            this.LblLosingAmt.Text = AnalysisResults.LosingTrades.ToString();
            this.LblLosingPer.Text = Math.Round(AnalysisResults.PercentLosingTrades, 2).ToString() + "%";
            this.LblMaxDrawdownPer.Text = Math.Round(AnalysisResults.MaxDrawDownPercentage, 2).ToString() + "%";
            this.LblMaxDrawdownAmt.Text = "$ " + Math.Round(AnalysisResults.MaxDrawDownAmount, 2).ToString();
            this.LblAvgDrawdownPer.Text = Math.Round(AnalysisResults.AvgDrawDownPercentage, 2).ToString() + "%";
            this.LblAvgDrawdownAmt.Text = "$ " + Math.Round(AnalysisResults.AvgDrawDownAmount, 2).ToString();
            this.LblCAGR.Text = Math.Round(AnalysisResults.CAGRPer, 2).ToString() + "%";
            this.LblAvgMonthlyPLPer.Text = Math.Round(AnalysisResults.AvgMonthlyReturns, 2).ToString() + "%";
            this.LblStDevReturns.Text = Math.Round(AnalysisResults.MonthlyReturnsStandardDeviation, 2).ToString() + "%";
            // A duration rather than a number, so it is formatted by the shared helper instead of
            // being rounded.
            this.LblLongestDD.Text = Common.TimespanToString(AnalysisResults.LongestDrawDown);
            this.LblRSquared.Text = Math.Round(AnalysisResults.RSquaredGrowth, 2).ToString() + "%";

            // The long-side block follows the same pattern as the overall block: counts are shown
            // as they are, and shares are rounded and given "%".
            this.LblLongTradeCount.Text = AnalysisResults.LongTradeCount.ToString();
            this.LblLongProfitableAmt.Text = AnalysisResults.LongProfitableTrades.ToString();
            this.LblLongProfitablePer.Text = Math.Round(AnalysisResults.LongPercentProfitableTrades, 2).ToString() + "%";
            this.LblLongLosingAmt.Text = AnalysisResults.LongLosingTrades.ToString();
            this.LblLongLosingPer.Text = Math.Round(AnalysisResults.LongPercentLosingTrades, 2).ToString() + "%";

            // The short-side block uses the same formatting as the long side and reads only the
            // Short properties.
            this.LblShortTradeCount.Text = AnalysisResults.ShortTradeCount.ToString();
            this.LblShortProfitableAmt.Text = AnalysisResults.ShortProfitableTrades.ToString();
            this.LblShortProfitablePer.Text = Math.Round(AnalysisResults.ShortPercentProfitableTrades, 2).ToString() + "%";
            this.LblShortLosingAmt.Text = AnalysisResults.ShortLosingTrades.ToString();
            this.LblShortLosingPer.Text = Math.Round(AnalysisResults.ShortPercentLosingTrades, 2).ToString() + "%";

            // Ratios are rounded but get no unit.
            this.LblDiamondMAR.Text = Math.Round(AnalysisResults.DiamondMAR, 2).ToString();
            this.LblMonthlySortino.Text = Math.Round(AnalysisResults.MonthlySortinoRatio, 2).ToString();
            this.LblAnnualSortino.Text = Math.Round(AnalysisResults.AnnualSortinoRatio, 2).ToString();
            // RARPer, unlike the ratios around it, is a percentage and takes the "%" suffix.
            this.LblRAR.Text = Math.Round(AnalysisResults.RARPer, 2).ToString() + "%";
            this.LblRRRR.Text = Math.Round(AnalysisResults.RRRR, 2).ToString();
            this.LblRobustSharpe.Text = Math.Round(AnalysisResults.RobustSharpeRatio, 2).ToString();
            this.LblModifiedSharpe.Text = Math.Round(AnalysisResults.ModifiedSharpeRatio, 2).ToString();
            this.LblDailyGeometricSharpe.Text = Math.Round(AnalysisResults.DailyGeometricSharpeRatio, 2).ToString();
            this.LblMonthlySharpe.Text = Math.Round(AnalysisResults.MonthlySharpeRatio, 2).ToString();
            this.LblAnnualSharpe.Text = Math.Round(AnalysisResults.CAGRSharpeRatio, 2).ToString();
            this.LblDiamondRollingAnnualSharpe.Text = Math.Round(AnalysisResults.Diamond1MRolling1YSharpeRatio, 2).ToString();
            // The three rolling-return labels differ only in the property they read, and all of
            // them are shown as percentages.
            this.LblRollingReturns1.Text = Math.Round(AnalysisResults.Avg1MRollingReturns1Y, 2).ToString() + "%";
            this.LblRollingReturns3.Text = Math.Round(AnalysisResults.Avg1MRollingReturns3Y, 2).ToString() + "%";
            this.LblRollingReturns5.Text = Math.Round(AnalysisResults.Avg1MRollingReturns5Y, 2).ToString() + "%";


        }

    }
}
