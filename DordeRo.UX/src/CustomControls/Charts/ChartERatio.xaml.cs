/*
 * Draws a backtest's E-Ratio values as a line chart with two extra series: a dotted average line
 * in the main panel and a dashed trade-count series in a separate panel below it. Initialize only
 * stores the analysis, the length and the log, and shows the overlay. Drawing happens later, when
 * the render button calls RenderChart. RenderChart sorts the ratios by length and turns each one
 * into a dated point. The main panel then shows only the first ERatioLength points.
 * ChangeERatioLength can be called again after rendering to move that visible window and recompute
 * the average over the same points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.GlobalUI;
using DordeRo.Domain.Helpers;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartERatio.xaml
    /// </summary>
    public partial class ChartERatio : UserControl
    {
        #region Properties

        private BacktestAnalysisResult AnalysisResults { get; set; }
        private List<LineChartEntry> DataERatio { get; set; }
        private List<LineChartEntry> DataTrades { get; set; }
        public int ERatioLength { get; set; }
        public LogMessenger Log { get; set; }

        #endregion

        #region Class Init

        public ChartERatio()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult analysis, int length, LogMessenger log)
        {
            Log = log;
            AnalysisResults = analysis;
            Overlay.Visibility = Visibility.Visible;
            ERatioLength = length;
        }

        #endregion

        #region Draw Chart

        internal void RenderChart()
        {
            Overlay.Visibility = Visibility.Hidden;
            // Sorting by Length puts each list index in step with the ratio's length, which
            // ChangeERatioLength relies on when it keeps the first N entries. The sorted list is
            // also written back into AnalysisResults.
            AnalysisResults.ERatios = AnalysisResults.ERatios.OrderBy(x => x.Length).ToList();
            DataERatio= new List<LineChartEntry>();
            DataTrades = new List<LineChartEntry>();
            foreach (var x in AnalysisResults.ERatios)
            {
                // Lengths are not dates, so each point gets a made-up date offset by its length in
                // days. For example, lengths 1, 2 and 5 become now+1, now+2 and now+5 days. The
                // points stay in ascending order along the chart's time axis.
                var date = DateTime.Now.AddDays(x.Length);
                DataERatio.Add(new LineChartEntry(date, x.Value));
                DataTrades.Add(new LineChartEntry(date, x.TradeCount));
            }
            
            // The values passed here, 0 and ERatioLength - 1, are the same range set below as the
            // first and last visible records.
            SCXERatioChart.AddNewLineSeries("E-Ratio", DataERatio, 0, Convert.ToInt32(ERatioLength) - 1, DataERatio.Count);
            SCXERatioChart.Initialize(Log);
            SCXERatioChart.StockChartX.IsChartScrollerVisible = false;
            SCXERatioChart.StockChartX.FirstVisibleRecord = 0;
            SCXERatioChart.StockChartX.LastVisibleRecord = Convert.ToInt32(ERatioLength) - 1;
            SCXERatioChart.StockChartX.DisableZoomArea = true;
            SCXERatioChart.StockChartX.CalendarVersion = M4.StockChartX.CalendarVersionType.Gregorian;

            // This call runs after DataERatio has been filled, so the average line is drawn here
            // on the first render.
            ChangeERatioLength(ERatioLength);
            AddTradeCounts(DataTrades);
        }

        /// <summary>
        /// Each call adds a new panel below the main one. The trade-count points share the E-Ratio
        /// dates, so the two panels line up by length.
        /// </summary>
        private void AddTradeCounts(List<LineChartEntry> dataTrades)
        {
            string seriesName = $"Trade Count";
            // Freeze and Melt bracket the appends, and Update then redraws the chart once.
            this.SCXERatioChart.StockChartX.Freeze();
            var panel = SCXERatioChart.StockChartX.AddChartPanel(M4.StockChartX.ChartPanel.PositionType.AfterMainPanel);
            M4.StockChartX.Series series = SCXERatioChart.StockChartX.AddSeries(seriesName, panel.Index);
            series.StrokeThickness = 1;
            series.StrokePattern = M4.StockChartX.LinePattern.Dash;
            series.StrokeColor = SCXERatioChart.ChartSettings.LineColor;
            foreach (var item in dataTrades)
            {
                SCXERatioChart.StockChartX.AppendValue(seriesName, item.Date, item.Value);
            }

            this.SCXERatioChart.StockChartX.Melt();
            this.SCXERatioChart.StockChartX.Update();
        }

        private void AddAverageLine(List<LineChartEntry> dataList)
        {
            string seriesName = $"Average Value";
            // Any earlier "Average Value" series is removed first, so recalculating replaces the
            // line instead of drawing a second one.
            M4.StockChartX.Series avgSeries = SCXERatioChart.StockChartX.GetSeriesByName(seriesName);
            if (avgSeries != null)
            {
                SCXERatioChart.StockChartX.RemoveSeries(seriesName);
            }

            var avgData = DordeRo.Domain.Analysis.BacktestAnalysis.ChartAnalysis.AverageValueLine(dataList);
            this.SCXERatioChart.StockChartX.Freeze();

            M4.StockChartX.Series series = SCXERatioChart.StockChartX.AddSeries(seriesName, 0);
            series.StrokeThickness = 1;
            series.StrokePattern = M4.StockChartX.LinePattern.Dot;
            series.StrokeColor = SCXERatioChart.ChartSettings.LineColor;
            foreach (var item in avgData)
            {
                SCXERatioChart.StockChartX.AppendValue(seriesName, item.Date, item.Value);
            }

            this.SCXERatioChart.StockChartX.Melt();
            this.SCXERatioChart.StockChartX.Update();
        }

        #endregion

        private void BtnRender_OnClick(object sender, RoutedEventArgs e)
        {
            if (AnalysisResults.ERatios != null)
            {
                RenderChart();
            }
        }

        /// <summary>
        /// Before the first render, DataERatio is null, so only the last visible record is set and
        /// no average is drawn.
        /// </summary>
        public void ChangeERatioLength(int length)
        {
            ERatioLength = length;
            SCXERatioChart.StockChartX.LastVisibleRecord = (int)ERatioLength - 1;
            if (DataERatio != null)
            {
                // The copy keeps DataERatio whole, so a later call with a larger length can still
                // average more points.
                List<LineChartEntry> avgList = new List<LineChartEntry>(DataERatio);
                // Only the first ERatioLength entries are kept. For example, with 20 entries and
                // length 5, RemoveRange(5, 15) leaves 5 entries. If there are 5 or fewer entries,
                // all of them are averaged.
                if (avgList.Count > ERatioLength)
                {
                    avgList.RemoveRange((int)ERatioLength, avgList.Count - ERatioLength);
                }
                AddAverageLine(avgList);
            }
            
        }
    }
}
