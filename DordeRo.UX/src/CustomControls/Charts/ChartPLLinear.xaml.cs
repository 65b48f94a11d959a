/*
 * Shows a backtest's profit and loss curve on a stock chart. A dashed regression trendline goes on
 * the same panel, and a dotted drawdown percentage series goes in a panel of its own. Initialize
 * must run first, since rendering reads the stored analysis result and passes its log to the
 * chart. Rendering starts from Refresh or the render button, and both do nothing while no result
 * or P&L data is set. Each extra series is appended between Freeze and Melt, and Update follows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartPLLinear.xaml
    /// </summary>
    public partial class ChartPLLinear : UserControl
    {
        #region Properties
        public BacktestAnalysisResult AnalysisResult { get; set; }
        public LogMessenger Log { get; set; }
        #endregion

        #region Constructor

        public ChartPLLinear()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads analysis.Log directly, so a null analysis throws here; the call itself draws
        /// nothing.
        /// </summary>
        public void Initialize(BacktestAnalysisResult analysis)
        {
            AnalysisResult  = analysis;
            Log             = analysis.Log;
        }
        #endregion

        #region Methods
        // renders the P&L chart
        internal void RenderChart()
        {
            // hide the overlay
            Overlay.Visibility = Visibility.Collapsed;
           
            // create series
            SCXPLChart.AddNewLineSeries("P&L Curve", AnalysisResult.PLData, 0, AnalysisResult.PLData.Count(), AnalysisResult.PLData.Count());
            
            // render the chart
            SCXPLChart.Initialize(Log);
            // add trendline
            AddTrendline();
            // add drawowns
            AddDrawdownChart();
        }

        private void AddDrawdownChart()
        {
            List<LineChartEntry> data = AnalysisResult.DrawDownsDataPercent;
            string seriesName = $"Drawdown";

            SCXPLChart.StockChartX.Freeze();
            // A new panel is added on every call, and its Index puts the drawdown series in that
            // panel instead of on panel 0.
            var panel = SCXPLChart.StockChartX.AddChartPanel();
            var series = SCXPLChart.StockChartX.AddSeries(seriesName, panel.Index);
            series.StrokeThickness = 2;
            series.StrokePattern = M4.StockChartX.LinePattern.Dots;
            series.StrokeColor = SCXPLChart.ChartSettings.LineColorRed;
            
            foreach (LineChartEntry entry in data)
            {
                SCXPLChart.StockChartX.AppendValue(seriesName, entry.Date, entry.Value);
            }

            SCXPLChart.StockChartX.Melt();
            SCXPLChart.StockChartX.Update();
        }
        private void AddTrendline()
        {
            List<LineChartEntry> data = AnalysisResult.PLDataLinearRegression;
            string seriesName = $"Trendline";

            SCXPLChart.StockChartX.Freeze();
            // Panel index 0 is used directly and no panel is added, so the trendline shares a
            // panel with whatever series already sit there.
            var series = SCXPLChart.StockChartX.AddSeries(seriesName, 0);
            series.StrokeThickness = 1;
            series.StrokePattern = M4.StockChartX.LinePattern.Dashed;
            series.StrokeColor = SCXPLChart.ChartSettings.LineColor;
            
            foreach (LineChartEntry entry in data)
            {
                SCXPLChart.StockChartX.AppendValue(seriesName, entry.Date, entry.Value);
            }
            SCXPLChart.StockChartX.Melt();
            SCXPLChart.StockChartX.Update();
        }

        private void BtnRender_OnClick(object sender, RoutedEventArgs e)
        {
            if (AnalysisResult != null && AnalysisResult.PLData != null)
            { 
                RenderChart();
            }
        }

        /// <summary>
        /// Uses the same guard as the button handler, because RenderChart reads
        /// AnalysisResult.PLData and would throw on null.
        /// </summary>
        public void Refresh()
        {
            if (AnalysisResult != null && AnalysisResult.PLData != null)
            {
                RenderChart();
            }
        }
        #endregion
    }
}
