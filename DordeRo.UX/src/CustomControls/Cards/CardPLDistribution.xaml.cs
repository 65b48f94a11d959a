/*
 * Draws a distribution of monthly percentage returns from three text boxes: a negative start, a
 * positive end and a positive step. Every edit re-reads all three boxes. A box turns red and its
 * value is cleared when its text does not parse or is on the wrong side of zero. The chart is
 * rebuilt only when all three values are valid and a result with closed trades is set. Returns are
 * bucketed into step-wide ranges on each side of zero, giving bucket counts and cumulative
 * percentage series for the profitable and losing sides.
 */
using AmCharts.Windows.Column;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using DordeRo.Domain.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardPLDistribution.xaml
    /// </summary>
    public partial class CardPLDistribution : UserControl
    {
        private BacktestAnalysisResult AnalysisResults { get; set; }

        public CardPLDistribution()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult result)
        {
            AnalysisResults = result;

            PopulateChart();
        }

        private void PopulateChart()
        {
            // All three are re-read on each call, so one handler covers edits to any box.
            CollectStartValue();
            CollectEndValue();
            CollectStepValue();

            if (step.HasValue && start.HasValue && end.HasValue)
            {
                // The text-change handlers call this whether or not Initialize has stored a
                // result, so a null result just skips the build.
                if (AnalysisResults != null && AnalysisResults.ClosedTrades != null)
                {
                    // A one-month window gives one value per month, and these monthly figures are
                    // what get bucketed.
                    var returns = DordeRo.Domain.Analysis.BacktestAnalysis.Returns.RollingMonthlyPeriodPercentage(AnalysisResults.PLData, 1);

                    // The profitable side runs from 0 up to end and the losing side from start up
                    // to 0. A month of exactly 0% lands in the losing side's last bucket, because
                    // buckets exclude their lower bound.
                    var dataProf = CalculateChartData(returns, step.Value, 0, end.Value);
                    var profitable = CalculateChartDataPercentageProfitable(returns, step.Value, 0, end.Value);

                    var dataLos = CalculateChartData(returns, step.Value, start.Value, 0);
                    var losing = CalculateChartDataPercentageLosing(returns, step.Value, start.Value, 0);

                    ChartDistribution.Initialize(dataProf, dataLos, profitable, losing);
                }
            }
        }

        /// <summary>
        /// Each bucket covers values above i and up to i + step. The loop runs while i &lt; last,
        /// so the last bucket can reach past last. For example, first 0, last 12 and step 5 give
        /// the buckets 0-5, 5-10 and 10-15.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartData(List<StrategyYearReturns> returns, double step, double first, double last)
        {
            List<ColumnDataPoint> chartData = new List<ColumnDataPoint>();

            for (double i = first; i < last; i = i + step)
            {
                double firstPer = i;
                double secontPer = i + step;

                string label = string.Format("{0}% - {1}%", firstPer, secontPer);

                int count = returns.Sum(x => x.Months.Count(y => y.Value > firstPer && y.Value <= secontPer));

                chartData.Add(
                        new ColumnDataPoint
                        {
                            Title = label,
                            Value = count,
                            SeriesID = label
                        }
                    );
            }

            return chartData;
        }

        /// <summary>
        /// The total counts months in (first, last]. Each bucket's share counts months from its
        /// lower bound up to last, so the shares fall toward zero: with start -10 and step 5,
        /// bucket -10..-5 shows 100% and bucket -5..0 shows the share in (-5, 0]. The division is
        /// done in double, so a total of zero yields NaN rather than throwing.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartDataPercentageLosing(List<StrategyYearReturns> returns, double step, double first, double last)
        {
            List<ColumnDataPoint> chartData = new List<ColumnDataPoint>();

            int total = returns.Sum(x => x.Months.Count(y => y.Value > first && y.Value <= last));

            for (double i = first; i < last; i = i + step)
            {
                double firstPer = i;
                double secontPer = i + step;

                string label = string.Format("{0}% - {1}%", firstPer, secontPer);

                int count = returns.Sum(x => x.Months.Count(y => y.Value > firstPer && y.Value <= last));

                double perc = (count * 1.0 / total) * 100;

                chartData.Add(
                        new ColumnDataPoint
                        {
                            Title = label,
                            Value = perc,
                            SeriesID = label
                        }
                    );
            }

            return chartData;
        }

        /// <summary>
        /// This mirrors the losing series but accumulates upward from first to each bucket's upper
        /// bound. With end 10 and step 5, bucket 0-5 shows the share in (0, 5] and bucket 5-10
        /// shows 100%.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartDataPercentageProfitable(List<StrategyYearReturns> returns, double step, double first, double last)
        {
            List<ColumnDataPoint> chartData = new List<ColumnDataPoint>();

            int total = returns.Sum(x => x.Months.Count(y => y.Value > first && y.Value <= last));

            for (double i = first; i < last; i = i + step)
            {
                double firstPer = i;
                double secondPer = i + step;

                string label = string.Format("{0}% - {1}%", firstPer, secondPer);

                int count = returns.Sum(x => x.Months.Count(y => y.Value > first && y.Value <= secondPer));

                double perc = (count * 1.0 / total) * 100;

                chartData.Add(
                        new ColumnDataPoint
                        {
                            Title = label,
                            Value = perc,
                            SeriesID = label
                        }
                    );
            }

            return chartData;
        }

        /// <summary>
        /// This overload buckets trades by closed P/L percentage, using the same ranges and labels
        /// as the monthly version.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartData(List<BacktesterTrade> executedTrades, double step, double first, double last)
        {
            List<ColumnDataPoint> chartData = new List<ColumnDataPoint>();

            for (double i = first; i < last; i = i + step)
            {
                double firstPer = i;
                double secontPer = i + step;

                string label = string.Format("{0}% - {1}%", firstPer, secontPer);

                int count = executedTrades.Count(x => (double)x.ClosedPLPercentage.Value > firstPer && (double)x.ClosedPLPercentage.Value <= secontPer);

                chartData.Add(
                        new ColumnDataPoint
                        {
                            Title = label,
                            Value = count,
                            SeriesID = label
                        }
                    );
            }

            return chartData;
        }

        private void TbxDouble_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only single characters are screened, so text like "1.2.3" can still be typed in and
            // is then rejected by TryParse in the Collect methods.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void TbxEndPer_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateChart();
        }

        private void TbxStartPer_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateChart();
        }

        private void TbxStep_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateChart();
        }

        /// <summary>
        /// These are null whenever the matching box is missing, unparseable or out of range, and
        /// that null blocks PopulateChart.
        /// </summary>
        private double? step { get; set; } = null;
        private double? start { get; set; } = null;
        private double? end { get; set; } = null;

        private void CollectEndValue()
        {
            // An early TextChanged can arrive before this box is assigned, in which case the value
            // is simply cleared.
            if (TbxEndPer != null)
            {
                if (double.TryParse(TbxEndPer.Text, out double value))
                {
                    // The end must be strictly positive, so 0 is rejected.
                    if (value > 0)
                    {
                        TbxEndPer.Foreground = Brushes.Black;
                        end = value;
                    }
                    else
                    {
                        TbxEndPer.Foreground = Brushes.Red;
                        end = null;
                    }
                }
                else
                {
                    TbxEndPer.Foreground = Brushes.Red;
                    end = null;
                }
            }
            else
            {
                end = null;
            }
        }

        private void CollectStartValue()
        {
            if (TbxStartPer != null)
            {
                if (double.TryParse(TbxStartPer.Text, out double value))
                {
                    // The start must be strictly negative, so the losing range always lies below
                    // zero.
                    if (value < 0)
                    {
                        TbxStartPer.Foreground = Brushes.Black;
                        start = value;
                    }
                    else
                    {
                        TbxStartPer.Foreground = Brushes.Red;
                        start = null;
                    }
                }
                else
                {
                    TbxStartPer.Foreground = Brushes.Red;
                    start = null;
                }
            }
            else
            {
                start = null;
            }
        }

        private void CollectStepValue()
        {
            if (TbxStep != null)
            {
                if (double.TryParse(TbxStep.Text, out double value))
                {
                    // A positive step is required, because the bucket loops only move forward and
                    // would never reach their limit with zero or a negative step.
                    if (value > 0)
                    {
                        TbxStep.Foreground = Brushes.Black;
                        step = value;
                    }
                    else
                    {
                        TbxStep.Foreground = Brushes.Red;
                        step = null;
                    }
                }
                else
                {
                    TbxStep.Foreground = Brushes.Red;
                    step = null;
                }
            }
            else
            {
                step = null;
            }
        }
    }
}
