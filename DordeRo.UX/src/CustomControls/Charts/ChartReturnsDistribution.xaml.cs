/*
 * Shows a returns distribution as two charts, one for losing and one for profitable results, each
 * combining bar values with a percent line. Initialize stores the four lists and then runs
 * SetChartData before SetChartStyle. SetChartData binds each graph to its list, sizes the axes and
 * refreshes both charts. SetChartStyle applies colors from PriceChartSettings to both charts in
 * the same way, except for which value-axis grid each one hides.
 */
using AmCharts.Windows;
using AmCharts.Windows.Column;
using AmCharts.Windows.Core;
using AmCharts.Windows.Primitives;
using DordeRo.Domain.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartReturnsDistribution.xaml
    /// </summary>
    public partial class ChartReturnsDistribution
    {
        public List<ColumnDataPoint> ProfitableData { get; set; }
        public List<ColumnDataPoint> LosingData { get; set; }
        public List<ColumnDataPoint> ProfitableDataPer { get; set; }
        public List<ColumnDataPoint> LosingDataPer { get; set; }

        public ChartReturnsDistribution()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before the control is shown. SetChartData requires ProfitableData and
        /// LosingData to be non-null. Together they must hold at least one point, or the Max call
        /// throws.
        /// </summary>
        public void Initialize(List<ColumnDataPoint> profitableData, List<ColumnDataPoint> losingData, List<ColumnDataPoint> profitableDataPer, List<ColumnDataPoint> losingDataPer)
        {
            ProfitableData = profitableData;
            LosingData = losingData;
            LosingDataPer = losingDataPer;
            ProfitableDataPer = profitableDataPer;

            SetChartData();
            SetChartStyle();
        }

        private void SetChartData()
        {
            //
            // NORMAL GRAPHS
            //
            BarGraphProfitable.DataItemsSource = ProfitableData;
            BarGraphProfitable.ValueMemberPath = "Value";
            BarGraphProfitable.SeriesIDMemberPath = "SeriesID";

            BarGraphLosing.ValueAxis = GraphValueAxes.Left;
            BarGraphLosing.DataItemsSource = LosingData;
            BarGraphLosing.ValueMemberPath = "Value";
            BarGraphLosing.SeriesIDMemberPath = "SeriesID";
            // This overrides the Left set two lines up, so the losing bars plot against the right
            // axis and the losing percent line plots against the left.
            BarGraphLosing.ValueAxis = GraphValueAxes.Right;

            //
            // PERCENT LINE GRAPHS
            // 
            LineGraphLosingPer.DataItemsSource = LosingDataPer;
            LineGraphLosingPer.ValueMemberPath = "Value";
            LineGraphLosingPer.SeriesIDMemberPath = "SeriesID";
            LineGraphLosingPer.ValueAxis = GraphValueAxes.Left;

            LineGraphProfitablePer.DataItemsSource = ProfitableDataPer;
            LineGraphProfitablePer.ValueMemberPath = "Value";
            LineGraphProfitablePer.SeriesIDMemberPath = "SeriesID";
            LineGraphProfitablePer.ValueAxis = GraphValueAxes.Right;

            var allData = new List<ColumnDataPoint>();

            allData.AddRange(ProfitableData);
            allData.AddRange(LosingData);

            // Both bar axes share one maximum, so bars in the two charts are on the same scale.
            // The maximum is the largest absolute value plus 2 of headroom: values 5 and -8 give
            // 10.
            var max = allData.Max(x => Math.Abs(x.Value)) + 2;
            ValueAxisProfitable.Maximum = max;
            ValueAxisLosing.Maximum = max;
            // The percent lines get a fixed range from 0 to just over 100, independent of the bar
            // data.
            ValueAxisLosingPer.Minimum = 0;
            ValueAxisLosingPer.Maximum = 100.01;
            ValueAxisProfitablePer.Minimum = 0;
            ValueAxisProfitablePer.Maximum = 100.01;

            BarGraphLosing.UpdateLayout();
            BarGraphProfitable.UpdateLayout();
            LineGraphLosingPer.UpdateLayout();
            LineGraphProfitablePer.UpdateLayout();

            // Both charts take their series from the bar data, keyed by SeriesID, the same member
            // the graphs use as SeriesIDMemberPath. Refresh then redraws with the new sources.
            ChartLosing.SeriesSource = LosingData;
            ChartLosing.IDMemberPath = "SeriesID";
            ChartLosing.Refresh();

            ChartProfitable.SeriesSource = ProfitableData;
            ChartProfitable.IDMemberPath = "SeriesID";
            ChartProfitable.Refresh();
        }

        private void SetChartStyle()
        {
            // One settings instance supplies every color below, and each property gets its own new
            // brush.
            var pcs = new PriceChartSettings();

            ChartLosing.Background = new SolidColorBrush(pcs.BackgroundColor);
            ChartLosing.PlotAreaBackground = new SolidColorBrush(pcs.BackgroundColor);

            ChartLosing.Foreground = new SolidColorBrush(pcs.ForeColor);
            ChartLosing.CategoryAxis.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartLosing.LeftValueAxis.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartLosing.RightValueAxis.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartLosing.CategoryAxisGrid.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartLosing.RightValueAxisGrid.Stroke = new SolidColorBrush(pcs.GridColor);
            // The losing chart hides its left grid, while the profitable chart hides its right
            // grid, so each chart draws grid lines for only one value axis.
            ChartLosing.LeftValueAxisGrid.Stroke = Brushes.Transparent;

            BarGraphLosing.Brush = new SolidColorBrush(pcs.BearColor);
            LineGraphLosingPer.Brush = new SolidColorBrush(pcs.LineColor);
            LineGraphLosingPer.LineThickness = 2;

            ChartProfitable.Background = new SolidColorBrush(pcs.BackgroundColor);
            ChartProfitable.PlotAreaBackground = new SolidColorBrush(pcs.BackgroundColor);

            ChartProfitable.Foreground = new SolidColorBrush(pcs.ForeColor);
            ChartProfitable.CategoryAxis.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartProfitable.LeftValueAxis.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartProfitable.RightValueAxis.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartProfitable.CategoryAxisGrid.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartProfitable.LeftValueAxisGrid.Stroke = new SolidColorBrush(pcs.GridColor);
            ChartProfitable.RightValueAxisGrid.Stroke = Brushes.Transparent;

            BarGraphProfitable.Brush = new SolidColorBrush(pcs.BullColor);
            LineGraphProfitablePer.Brush = new SolidColorBrush(pcs.LineColor);
            LineGraphProfitablePer.LineThickness = 2;

            // The losing bar axis shows no labels. Both percent axes draw their labels inside the
            // plot and skip the last one.
            ValueAxisLosing.ValuesEnabled = false;
            ValueAxisLosingPer.ValuesInside = true;
            ValueAxisProfitablePer.ValuesInside = true;
            ValueAxisLosingPer.SkipLastValue =true;
            ValueAxisProfitablePer.SkipLastValue = true;
        }
    }
}
