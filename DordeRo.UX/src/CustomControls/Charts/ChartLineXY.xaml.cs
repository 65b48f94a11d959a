/*
 * Displays a list of X/Y entries as a line chart. Callers construct the control and then call
 * Initialize. Initialize loads the XAML, computes the mean Y and builds a flat average series
 * keyed by each X. It then binds the data and applies colors and axis settings from
 * PriceChartSettings. SetChartData and SetChartStyle both write the left axis range, and the style
 * step runs last, so its range is the one that remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using AmCharts.Windows.Core;
using AmCharts.Windows.Line;
using DordeRo.Domain.Data;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartLineXY.xaml
    /// </summary>
    public partial class ChartLineXY : UserControl
    {
        /// <summary>
        /// Source list for the plotted graph and for the chart's series, so each entry's X becomes
        /// a category on the axis.
        /// </summary>
        public List<LineChartEntryXY> Data { get; set; }
        public List<LineDataPoint> AvgLineData { get; set; }
        /// <summary>
        /// Does not load the XAML, so named parts such as Graph and LineChart are only usable after
        /// Initialize runs.
        /// </summary>
        public ChartLineXY()
        {
           
        }

        /// <summary>
        /// Data must not be null, because Any, Average and the foreach would throw. An empty list
        /// leaves the average at 0, builds no average points and skips both axis range settings.
        /// </summary>
        public void Initialize(List<LineChartEntryXY> data)
        {
            this.InitializeComponent();
            this.Data = data;
            this.AvgLineData = new List<LineDataPoint>();
            double avgPeformance = 0;
            //find line avg
            if (this.Data.Any())
            {
                // For Y values 2, 4 and -3 the average is 1, so every average point gets Value 1.
                avgPeformance = this.Data.Average(x => x.Y);
            }
            //generate the line charts line data
            foreach (var point in this.Data)
            {
                // One point per entry, with that entry's X as SeriesID, so the average forms a
                // horizontal line across the same categories.
                this.AvgLineData.Add(new LineDataPoint()
                {
                    Value = avgPeformance,
                    SeriesID = point.X
                });
            }
            this.SetChartData();
            this.SetChartStyle();
        }

        private void SetChartData()
        {
            this.Graph.DataItemsSource = this.Data;
            this.Graph.ValueMemberPath = "Y";
            this.Graph.SeriesIDMemberPath = "X";
            this.Graph.ValueAxis = GraphValueAxes.Left;
            this.LineChart.SeriesSource = this.Data;
            this.LineChart.IDMemberPath = "X";
            if (this.Data.Any())
            {
                // Sets a range symmetric around zero with a margin of 1: for Y values -3 and 5,
                // maxY is 5 and the axis spans -6 to 6.
                double maxY = this.Data.Max(x => Math.Abs(x.Y));
                this.LineChart.LeftValueAxis.Minimum = (-maxY) - 1;
                this.LineChart.LeftValueAxis.Maximum = maxY + 1;
            }
            this.LineChart.Refresh();
        }

        private void SetChartStyle()
        {
            PriceChartSettings tradeingChartSettings = new PriceChartSettings();
            //chart colors
            this.LineChart.Background = new SolidColorBrush(tradeingChartSettings.BackgroundColor);
            this.LineChart.PlotAreaBackground = new SolidColorBrush(tradeingChartSettings.BackgroundColor);
            this.LineChart.Foreground = new SolidColorBrush(tradeingChartSettings.ForeColor);
            this.LineChart.CategoryAxis.Stroke = Brushes.Transparent;
            this.LineChart.LeftValueAxis.Stroke = new SolidColorBrush(tradeingChartSettings.GridColor);
            this.LineChart.CategoryAxisGrid.Stroke = new SolidColorBrush(tradeingChartSettings.GridColor);
            this.LineChart.LeftValueAxisGrid.Stroke = new SolidColorBrush(tradeingChartSettings.GridColor);
            this.Graph.Brush = new SolidColorBrush(tradeingChartSettings.LineColor);
            this.ReturnsChartAvgLine.Brush = new SolidColorBrush(tradeingChartSettings.LineColorRed);

            // Integer division: 10 entries give a hint of 5 grid lines, and a single entry gives
            // 0.
            this.LineChart.CategoryAxisGrid.CountHint = this.Data.Count / 2;
            this.LineChart.CategoryAxis.SkipLastValue = true;
            this.LineChart.LeftValueAxis.SkipFirstValue = false;
            if (this.Data.Any())
            {
                // Replaces the symmetric range from SetChartData with the data's own bounds plus a
                // margin of 1: for Y values -3 and 5 the axis ends up at -4 to 6.
                this.LineChart.LeftValueAxis.Maximum = this.Data.Max(x => x.Y) + 1;
                this.LineChart.LeftValueAxis.Minimum = this.Data.Min(x => x.Y) - 1;
            }
        }

      

    }
}
