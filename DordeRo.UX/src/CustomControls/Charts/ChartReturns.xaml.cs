/*
 * Shows a list of points as a column chart, with a second graph drawn at their average value.
 * Callers construct the control and then call Initialize. Initialize loads the XAML, averages all
 * values and builds one average point per column with the same Title and SeriesID. It then binds
 * both lists to their graphs and applies colors and layout from PriceChartSettings. Last, it hooks
 * the chart's visible-range events so that zooming or scrolling redraws the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AmCharts.Windows.Column;
using AmCharts.Windows.Core;
using DordeRo.Domain.Data;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartReturns.xaml
    /// </summary>
    public partial class ChartReturns : UserControl
    {
        /// <summary>
        /// Columns to plot, which also serve as the chart's series source, keyed by SeriesID.
        /// </summary>
        public List<ColumnDataPoint> Data { get; set; }
        /// <summary>
        /// Filled by Initialize with one entry per column, copying its Title and SeriesID and
        /// setting Value to the overall average.
        /// </summary>
        public List<ColumnDataPoint> AvgLineData { get; set; }
        /// <summary>
        /// Does not load the XAML, so ReturnsChart and its graphs are only usable after Initialize
        /// runs.
        /// </summary>
        public ChartReturns()
        {
        }

        /// <summary>
        /// Data must not be null. With an empty list the average stays 0, no average points are
        /// made and the axis range keeps its default.
        /// </summary>
        public void Initialize(List<ColumnDataPoint> data)
        {
            this.InitializeComponent();
            this.Data = data;
            this.AvgLineData = new List<ColumnDataPoint>();
            double avgPeformance = 0;
            //find line avg
            if (this.Data.Any())
            {
                // For values 2, 4 and -3 the average is 1, so every point of the average graph
                // sits at 1.
                avgPeformance = this.Data.Average(x => x.Value);
            }
            //generate the line charts line data
            foreach (var point in this.Data)
            {
                this.AvgLineData.Add(new ColumnDataPoint()
                {
                    Value = avgPeformance,
                    Title = point.Title,
                    SeriesID = point.SeriesID
                });
            }
            this.SetChartData();
            this.SetChartStyle();
            // Both the first and the last visible item events call Refresh, so a change at either
            // end of the visible range redraws the chart.
            this.ReturnsChart.LastVisibleItemChanged += OnZoom;
            this.ReturnsChart.FirstVisibleItemChanged += OnZoom;
        }

        private void OnZoom(object sender, EventArgs eventArgs)
        {
            this.ReturnsChart.Refresh();
        }

        private void SetChartData()
        {
            this.ReturnsChartPercentGraph.DataItemsSource = this.Data;
            this.ReturnsChartPercentGraph.ValueMemberPath = "Value";
            this.ReturnsChartPercentGraph.SeriesIDMemberPath = "SeriesID";
            this.ReturnsChartPercentGraph.ValueAxis = GraphValueAxes.Left;
            // The average graph shares the left axis and the SeriesID path with the columns, so
            // each average point lines up with its column.
            this.ReturnsChartAvgLine.DataItemsSource = this.AvgLineData;
            this.ReturnsChartAvgLine.ValueMemberPath = "Value";
            this.ReturnsChartAvgLine.SeriesIDMemberPath = "SeriesID";
            this.ReturnsChartAvgLine.ValueAxis = GraphValueAxes.Left;
            this.ReturnsChart.SeriesSource = this.Data;
            this.ReturnsChart.IDMemberPath = "SeriesID";
            if (this.Data.Any())
            {
                // Keeps zero centered with a margin of 1: for values -2 and 4, maxY is 4 and the
                // axis spans -5 to 5. SetChartStyle does not change this range afterwards.
                double maxY = this.Data.Max(x => Math.Abs(x.Value));
                this.ReturnsChart.LeftValueAxis.Minimum = (-maxY) - 1;
                this.ReturnsChart.LeftValueAxis.Maximum = maxY + 1;
            }
            this.ReturnsChart.Refresh();
        }

        private void SetChartStyle()
        {
            PriceChartSettings tradeingChartSettings = new PriceChartSettings();
            //chart colors
            this.ReturnsChart.Background = new SolidColorBrush(tradeingChartSettings.BackgroundColor);
            this.ReturnsChart.PlotAreaBackground = new SolidColorBrush(tradeingChartSettings.BackgroundColor);
            this.ReturnsChart.Foreground = new SolidColorBrush(tradeingChartSettings.ForeColor);
            this.ReturnsChart.CategoryAxis.Stroke = Brushes.Transparent;
            this.ReturnsChart.LeftValueAxis.Stroke = new SolidColorBrush(tradeingChartSettings.GridColor);
            this.ReturnsChart.CategoryAxisGrid.Stroke = new SolidColorBrush(tradeingChartSettings.GridColor);
            this.ReturnsChart.LeftValueAxisGrid.Stroke = new SolidColorBrush(tradeingChartSettings.GridColor);
            this.ReturnsChartPercentGraph.Brush = new SolidColorBrush(tradeingChartSettings.LineColor);
            // The average line is drawn in the grid color at thickness 2, which sets it apart from
            // the columns in LineColor.
            this.ReturnsChartAvgLine.Brush = new SolidColorBrush(tradeingChartSettings.GridColor);
            ReturnsChartAvgLine.LineThickness = 2;
            ReturnsChart.ColumnSpacing = 1;

            // Hints one grid line per column, so 12 columns give a hint of 12.
            this.ReturnsChart.CategoryAxisGrid.CountHint = this.Data.Count;
            this.ReturnsChart.CategoryAxis.SkipLastValue = false;
            this.ReturnsChart.LeftValueAxis.SkipFirstValue = false;
            
        }

    }
}
