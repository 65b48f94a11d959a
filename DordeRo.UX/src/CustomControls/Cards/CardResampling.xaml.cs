/*
 * Resamples a backtest by shuffling its closed trades into a chosen number of new orderings, and
 * wraps each one in a new BacktestAnalysisResult with the original starting balance. The summary
 * labels show averages across all runs, except the maximum drawdown, which is the worst value of
 * any run. A selector picks one run, and Render draws that run's P&L curve with a dotted
 * linear-regression trendline. Initialize must run before Randomize, and nothing is drawn until
 * Randomize has produced runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Data;
using DordeRo.Domain.GlobalUI;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using M4.StockChartX;
using Series = M4.StockChartX.Series;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardResampling
    {
        /// <summary>
        /// Holds one result per shuffled run in selector order, so selector entry i+1 is the run at
        /// index i.
        /// </summary>
        private List<BacktestAnalysisResult> ShuffledLists { get; set; }
        /// <summary>
        /// This Random is shared by every instance of the card.
        /// </summary>
        private static Random randomizer = new Random();
        /// <summary>
        /// This is the run that Render draws. It stays null until the first Randomize.
        /// </summary>
        private BacktestAnalysisResult ActiveAnalysis { get; set; }
        private BacktestAnalysisResult OriginalAnalysis { get; set; }
        public LogMessenger Log { get; set; }
        public CardResampling() { InitializeComponent(); }

        public void Initialize(BacktestAnalysisResult result, LogMessenger log)
        {
            Log = log;
            OriginalAnalysis = result;
            ShuffledLists = new List<BacktestAnalysisResult>();
        }

        internal void Randomize(int amount)
        {
            // Runs from the previous press are discarded, so the selector and the labels describe
            // only the new batch.
            ShuffledLists.Clear();
            for (int i = 0; i < amount; i++)
            {
                // ShuffleList works on a copy of the trade list, so the order of the original
                // analysis's trades is kept.
                ShuffledLists.Add(new BacktestAnalysisResult(ShuffleList(OriginalAnalysis.ClosedTrades), OriginalAnalysis.StartingBalance, Log));
            }

            // The first run becomes the one charted when Render is pressed; the selector lists
            // the runs by number and charts the one picked.
            ActiveAnalysis = ShuffledLists.First();
            // For an amount of 3, the selector lists 1, 2 and 3, and the entry picked maps to
            // ShuffledLists at that entry minus one.
            CbxListIndex.ItemsSource = Enumerable.Range(1, amount).ToList();
            CbxListIndex.SelectedIndex = 0;
            SetValues();
        }

        internal void RenderChart()
        {
            if (ActiveAnalysis != null)
            { 
                Overlay.Visibility = Visibility.Collapsed;
                SCXPLChart.AddNewLineSeries("P&L Curve", ActiveAnalysis.PLData, 0, ActiveAnalysis.PLData.Count(), ActiveAnalysis.PLData.Count());
                // The chart is initialized with the log after the P&L series has been added.
                SCXPLChart.Initialize(Log);

                AddTrendline();
            }
        }

        private void AddTrendline()
        {
            // The regression is computed from the same PLData as the curve, so the trendline
            // covers the same dates.
            var list = BacktestAnalysis.ChartAnalysis.LinearRegression(ActiveAnalysis.PLData);

            // This name must match the name passed to AppendValue below, because the points are
            // added by series name.
            string seriesName = string.Format($"Trendline");

            // Freeze and Melt bracket the point-by-point appends, and Update redraws the chart
            // once at the end.
            SCXPLChart.StockChartX.Freeze();

            Series ser = SCXPLChart.StockChartX.AddSeries(seriesName, 0);
            ser.StrokeThickness = 1;
            ser.StrokePattern = LinePattern.Dot;
            ser.StrokeColor = SCXPLChart.ChartSettings.LineColor;
            foreach (LineChartEntry entry in list)
            {
                SCXPLChart.StockChartX.AppendValue(seriesName, entry.Date, entry.Value);
            }

            SCXPLChart.StockChartX.Melt();
            SCXPLChart.StockChartX.Update();
        }

        private void BtnRender_OnClick(object sender, RoutedEventArgs e)
        {
            if (ActiveAnalysis != null  && ActiveAnalysis.PLData != null)
            {
                RenderChart();
            }

        }
        internal void SetValues()
        {
            // The values are averaged across runs; for example, runs with 4, 5 and 6 profitable
            // trades show 5.
            LblAvgProfitableAmt.Text = ShuffledLists.Average(x => x.ProfitableTrades).ToString();
            LblAvgProfitablePer.Text = Math.Round(ShuffledLists.Average(x => x.PercentProfitableTrades), 2) + "%";

            LblAvgLosingAmt.Text = ShuffledLists.Average(x => x.LosingTrades).ToString();
            LblAvgLosingPer.Text = Math.Round(ShuffledLists.Average(x => x.PercentLosingTrades), 2) + "%";

            // The maximum drawdown is the largest value of any run, not an average.
            LblMaxDrawdownPer.Text = Math.Round(ShuffledLists.Max(x => x.MaxDrawDownPercentage), 2) + "%";
            LblMaxDrawdownAmt.Text = "$ " + Math.Round(ShuffledLists.Max(x => x.MaxDrawDownAmount), 2);

            LblAvgDrawdownPer.Text = Math.Round(ShuffledLists.Average(x => x.AvgDrawDownPercentage), 2) + "%";
            LblAvgDrawdownAmt.Text = "$ " + Math.Round(ShuffledLists.Average(x => x.AvgDrawDownAmount), 2);
        }

        internal List<BacktesterTrade> ShuffleList(List<BacktesterTrade> initialList)
        {
            // The new list holds the same trade objects in a separate list, so swapping does not
            // reorder the caller's list.
            List<BacktesterTrade> shuffledList = new List<BacktesterTrade>(initialList);

            int n = initialList.Count;
            // This is a Fisher–Yates shuffle. With 3 trades, n becomes 2 and a random k from 0 to
            // 2 is swapped into the last slot, then n becomes 1 and k is from 0 to 1. Lists of
            // zero or one trade come back unchanged.
            while (n > 1)
            {
                n--;
                int k = randomizer.Next(n + 1);
                BacktesterTrade temp = shuffledList[k];
                shuffledList[k] = shuffledList[n];
                shuffledList[n] = temp;
            }

            return shuffledList;
        }

        private void BtnRandomize_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsAmountValid())
            {
                Randomize(GetAmount());
            }
        }

        private bool IsAmountValid()
        {
            // Empty, non-numeric, zero and negative inputs are rejected, so Randomize always gets
            // at least one run and First has an element.
            if (!string.IsNullOrEmpty(TbxAmount.Text) && int.TryParse(TbxAmount.Text, out int am) && am > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private int GetAmount()
        {
            // This returns 0 when the text does not parse, but the click handler calls it only
            // after IsAmountValid has passed.
            if (!string.IsNullOrEmpty(TbxAmount.Text) && int.TryParse(TbxAmount.Text, out int am))
            {
                return am;
            }
            else
            {
                return 0;
            }
        }

        private void CbxListIndex_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index can be -1 while the selector's items are being replaced, and that case
            // leaves the active run unchanged.
            if (CbxListIndex.SelectedIndex >= 0)
            {
                ActiveAnalysis = ShuffledLists[CbxListIndex.SelectedIndex];
            }
        }
    }
}
