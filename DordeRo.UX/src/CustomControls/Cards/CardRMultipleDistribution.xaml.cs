/*
 * Draws histograms of the R multiples of closed trades on ChartDistribution, one for winners and
 * one for losers, each with a cumulative percentage series. Initialize stores the result and calls
 * PopulateChart, and edits to the range and step boxes call it again. PopulateChart reads the text
 * boxes into nullable fields, then builds bins only when every value parsed and trades exist. If
 * any value is invalid, the last drawn chart stays as it is. Profitable bins run from 0 to the end
 * value, and losing bins run from the start value to 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AmCharts.Windows.Column;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Data;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardRMultipleDistribution
    {
        /// <summary>
        /// Bin width for the losing side. It is null while TbxStepLosing is missing or does not
        /// hold a positive number.
        /// </summary>
        private double? stepLosing;

        /// <summary>
        ///     Gets or sets the strategy analysis.
        /// </summary>
        /// <value>The model analysis results.</value>
        private BacktestAnalysisResult AnalysisResults { get; set; }
        private double? stepProfitable;
        /// <summary>
        /// start must be negative and end positive, so the losing range ends at 0 and the
        /// profitable range begins there. A null in either field blocks drawing.
        /// </summary>
        private double? start;
        private double? end;

        public CardRMultipleDistribution()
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
            CollectStartValue();
            CollectEndValue();
            CollectStepLosingValue();
            CollectStepProfitableValue();

            if (stepLosing.HasValue && stepProfitable.HasValue && start.HasValue && end.HasValue && AnalysisResults != null && AnalysisResults.ClosedTrades != null)
            {
                // Profitable Trades
                var step = stepProfitable.Value;
                var first = 0d;
                var last = end.Value;
                var chartData = CalculateChartData(AnalysisResults.ClosedTrades, step, first, last);
                var chartDataPer = CalculateChartDataPercentageProfitable(AnalysisResults.ClosedTrades, step, first, last);

                // Losing Trades 
                step = stepLosing.Value;
                first = start.Value;
                // Both ranges meet at 0. Bins are (lower, upper], so a trade with an R multiple of
                // exactly 0 lands in the top losing bin and never in a profitable one.
                last = 0;
                var chartDataLosing = CalculateChartData(AnalysisResults.ClosedTrades, step, first, last);
                var chartDataLosingPer = CalculateChartDataPercentageLosing(AnalysisResults.ClosedTrades, step, first, last);


                ChartDistribution.Initialize(chartData, chartDataLosing, chartDataPer, chartDataLosingPer);
            }
        }

        /// <summary>
        /// Counts the trades in each bin (i, i + step], stepping i from first while i &lt; last.
        /// The same string is used as both label and key. Example: first 0, last 2.5, step 1 gives
        /// 0R - 1R, 1R - 2R and 2R - 3R, so the last bin can reach past last. A trade at 1.5 counts
        /// only in 1R - 2R.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartData(List<BacktesterTrade> trades, double step, double first, double last)
        {
            var chartData = new List<ColumnDataPoint>();
            for (double i = first; i < last; i += step)
            {
                double firstVal = i;
                double secondVal = i + step;
                string seriesId = $"{firstVal}R - {secondVal}R";
                int count = trades.Count(y => y.TradeAnalysis.RMultiple > firstVal && y.TradeAnalysis.RMultiple <= secondVal);
                chartData.Add(new ColumnDataPoint
                {
                    Title = seriesId,
                    Value = count,
                    SeriesID = seriesId
                });
            }

            return chartData;
        }

        /// <summary>
        /// Each bin's value is the percentage of trades in (first, last] whose R multiple lies
        /// above the bin's lower edge, so it adds up the bin and every bin closer to 0. Example:
        /// first -3, last 0, step 1, with losers at -2.5, -1.5 and -0.5, gives 100, 66.7 and 33.3.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartDataPercentageLosing(List<BacktesterTrade> trades, double step, double first, double last)
        {
            var chartData = new List<ColumnDataPoint>();
            var totalLosers = trades.Count(x => x.TradeAnalysis.RMultiple > first && x.TradeAnalysis.RMultiple <= last);
            for (double i = first; i < last; i += step)
            {
                double firstPer = i;
                double secondPer = i + step;
                string seriesId = $"{firstPer}R - {secondPer}R";
                int count = trades.Count(y => y.TradeAnalysis.RMultiple > firstPer && y.TradeAnalysis.RMultiple <= last);
                // With no trades in range, both count and divisor are 0, and double division
                // yields NaN instead of throwing.
                var finalPercentage = (((double)count * 1) / totalLosers) * 100;
                chartData.Add(new ColumnDataPoint
                {
                    Title = seriesId,
                    Value = finalPercentage,
                    SeriesID = seriesId
                });
            }

            return chartData;
        }

        /// <summary>
        /// The cumulative share grows from 0, because each bin counts trades from first up to its
        /// own upper edge. Example: first 0, last 3, step 1, with winners at 0.5, 1.5 and 2.5,
        /// gives 33.3, 66.7 and 100.
        /// </summary>
        private List<ColumnDataPoint> CalculateChartDataPercentageProfitable(List<BacktesterTrade> trades, double step, double first, double last)
        {
            var chartData = new List<ColumnDataPoint>();
            var totalWinners = trades.Count(x => x.TradeAnalysis.RMultiple > first && x.TradeAnalysis.RMultiple <= last);
            for (double i = first; i < last; i += step)
            {
                double firstPer = i;
                double secondPer = i + step;
                string seriesId = $"{firstPer}R - {secondPer}R";
                int count = trades.Count(y => y.TradeAnalysis.RMultiple > first && y.TradeAnalysis.RMultiple <= secondPer);
                var finalPercentage = (((double)count * 1) / totalWinners) * 100;
                chartData.Add(new ColumnDataPoint
                {
                    Title = seriesId,
                    Value = finalPercentage,
                    SeriesID = seriesId
                });
            }

            return chartData;
        }

        /// <summary>
        /// Cancels any typed text that holds a character other than a digit, '.' or '-'. This
        /// filters single keystrokes only, so text such as "1-." can still form, and the Collect
        /// parsers then reject it.
        /// </summary>
        private void TbxDouble_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The handlers ignore which box changed, because PopulateChart re-reads every box on each
        /// call.
        /// </summary>
        private void TbxEndPer_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateChart();
        }

        private void TbxStartPer_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateChart();
        }

        private void TbxStepLosing_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateChart();
        }

        /// <summary>
        /// Accepts only a positive end. Anything else turns the text red and clears the field,
        /// which stops PopulateChart from drawing.
        /// </summary>
        private void CollectEndValue()
        {
            if (TbxEndPer != null)
            {
                if (double.TryParse(TbxEndPer.Text, out double step) && step > 0)
                {
                    TbxEndPer.Foreground = Brushes.Black;
                    end = step;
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

        /// <summary>
        /// Works like CollectEndValue but requires a negative start, since it is the lower edge of
        /// the losing range.
        /// </summary>
        private void CollectStartValue()
        {
            if (TbxStartPer != null)
            {
                if (double.TryParse(TbxStartPer.Text, out double step) && step < 0)
                {
                    TbxStartPer.Foreground = Brushes.Black;
                    start = step;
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

        /// <summary>
        /// Step widths must be positive, because a zero step would keep the bin loops from
        /// advancing past first.
        /// </summary>
        private void CollectStepLosingValue()
        {
            if (TbxStepLosing != null)
            {
                if (double.TryParse(TbxStepLosing.Text, out double step) && step > 0)
                {
                    TbxStepLosing.Foreground = Brushes.Black;
                    stepLosing = step;
                }
                else
                {
                    TbxStepLosing.Foreground = Brushes.Red;
                    stepLosing = null;
                }
            }
            else
            {
                stepLosing = null;
            }
        }

        private void CollectStepProfitableValue()
        {
            if (TbxStepProfitable != null)
            {
                if (double.TryParse(TbxStepProfitable.Text, out double step) && step > 0)
                {
                    TbxStepProfitable.Foreground = Brushes.Black;
                    stepProfitable = step;
                }
                else
                {
                    TbxStepProfitable.Foreground = Brushes.Red;
                    stepProfitable = null;
                }
            }
            else
            {
                stepProfitable = null;
            }
        }
    }
}
