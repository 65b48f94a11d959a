/*
 * Draws one list of dated values as a line series named "E-Ratio", with a dotted average line over
 * all of its points. Initialize stores the data and log and shows the overlay. Nothing is drawn
 * until the render button is clicked while data is set. RenderChart then hides the overlay, adds
 * the series, initializes the chart with the log and adds the average line.
 */
using System.Collections.Generic;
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
    /// Interaction logic for ChartLine.xaml
    /// </summary>
    public partial class ChartLine : UserControl
    {
        #region Properties

        private List<LineChartEntry> ChartData { get; set; }
        public LogMessenger Log { get; set; }

        #endregion

        #region Class Init

        public ChartLine()
        {
            InitializeComponent();
        }

        public void Initialize(List<LineChartEntry> chartData, LogMessenger log)
        {
            Log = log;
            ChartData = chartData;
            Overlay.Visibility = Visibility.Visible;
        }
        #endregion

        #region Draw Chart

        internal void RenderChart()
        {
            Overlay.Visibility = Visibility.Hidden;
            // The series is added before the chart is initialized with the log, and the average
            // line is drawn after that.
            SCXLineChart.AddNewLineSeries("E-Ratio", ChartData);
            SCXLineChart.Initialize(Log);
            AddAverageLine();
            SCXLineChart.StockChartX.CalendarVersion = M4.StockChartX.CalendarVersionType.Gregorian;
        }

        private void AddAverageLine()
        {
            string seriesName = $"Average Value";
            // Removing an existing "Average Value" series first means rendering again replaces the
            // average line instead of stacking a copy of it.
            M4.StockChartX.Series avgSeries = SCXLineChart.StockChartX.GetSeriesByName(seriesName);
            if (avgSeries != null)
            {
                SCXLineChart.StockChartX.RemoveSeries(seriesName);
            }

            // The average is taken over the whole of ChartData, because this chart has no length
            // window.
            var avgData = DordeRo.Domain.Analysis.BacktestAnalysis.ChartAnalysis.AverageValueLine(ChartData);
            this.SCXLineChart.StockChartX.Freeze();

            M4.StockChartX.Series series = SCXLineChart.StockChartX.AddSeries(seriesName, 0);
            series.StrokeThickness = 1;
            series.StrokePattern = M4.StockChartX.LinePattern.Dot;
            series.StrokeColor = SCXLineChart.ChartSettings.LineColor;
            foreach (var item in avgData)
            {
                SCXLineChart.StockChartX.AppendValue(seriesName, item.Date, item.Value);
            }

            this.SCXLineChart.StockChartX.Melt();
            this.SCXLineChart.StockChartX.Update();
        }

        private void BtnRender_OnClick(object sender, RoutedEventArgs e)
        {
            // Rendering is skipped until Initialize has supplied data.
            if (ChartData != null)
            {
                RenderChart();
            }
        }

        #endregion
    }
}
