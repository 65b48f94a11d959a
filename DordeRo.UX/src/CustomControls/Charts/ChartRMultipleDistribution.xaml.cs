/*
 * Fills two column charts, one for losing and one for profitable trades, each with a bar series of
 * absolute values and a line series of percentages, then styles both. Initialize stores the four
 * lists and must run before anything is shown; it calls SetChartData and then SetChartStyle.
 * SetChartData binds each series to its list through the Value and SeriesID member paths, gives
 * both bar axes one shared maximum and pins both percentage axes to 0 through 100.01.
 * SetChartStyle takes its colors from a fresh PriceChartSettings instance, hides the losing
 * chart's value labels and moves the percentage labels inside the plot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AmCharts.Windows.Column;
using AmCharts.Windows.Core;
using DordeRo.Domain.Data;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartRMultipleDistribution.xaml
    /// </summary>
    public partial class ChartRMultipleDistribution
    {
        #region Properties

        // profitable trades
        public List<ColumnDataPoint> ProfitableData { get; set; }

        // losing trades
        public List<ColumnDataPoint> LosingData { get; set; }

        // profitable trades, as %
        public List<ColumnDataPoint> ProfitableDataPer { get; set; }

        // losing trades, as %
        public List<ColumnDataPoint> LosingDataPer { get; set; }

        #endregion

        #region Constructor

        public ChartRMultipleDistribution()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ProfitableData and LosingData must be non-null and not both empty, since SetChartData
        /// merges them and takes a maximum, which throws otherwise.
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
        #endregion

        #region Methods
        private void SetChartData()
        {
            // profitable trades
            BarGraphProfitable.DataItemsSource = ProfitableData;
            BarGraphProfitable.ValueMemberPath = "Value";
            BarGraphProfitable.SeriesIDMemberPath = "SeriesID";

            // losing trades
            BarGraphLosing.ValueAxis = GraphValueAxes.Left;
            BarGraphLosing.DataItemsSource = LosingData;
            BarGraphLosing.ValueMemberPath = "Value";
            BarGraphLosing.SeriesIDMemberPath = "SeriesID";
            // The losing bars end up on the right value axis, replacing the Left set above, while
            // their % line uses the left axis; on the profitable chart the % line is on the right
            // instead.
            BarGraphLosing.ValueAxis = GraphValueAxes.Right;
            // losing trades %
            LineGraphLosingPer.DataItemsSource = LosingDataPer;
            LineGraphLosingPer.ValueMemberPath = "Value";
            LineGraphLosingPer.SeriesIDMemberPath = "SeriesID";
            LineGraphLosingPer.ValueAxis = GraphValueAxes.Left;

            // profitable trades %
            LineGraphProfitablePer.DataItemsSource = ProfitableDataPer;
            LineGraphProfitablePer.ValueMemberPath = "Value";
            LineGraphProfitablePer.SeriesIDMemberPath = "SeriesID";
            LineGraphProfitablePer.ValueAxis = GraphValueAxes.Right;

            // same max and min values for the absolute values axis
            var mergedList = new List<ColumnDataPoint>();
            mergedList.AddRange(ProfitableData);
            mergedList.AddRange(LosingData);
            // The maximum is the largest magnitude across both sets plus 2, so negative losing
            // values count by their size: values 3 and 7 with -5 give 7 + 2 = 9 for both bar axes,
            // which keeps the two charts on one scale.
            var max = mergedList.Max(x => System.Math.Abs(x.Value)) + 2;

            ValueAxisProfitable.Maximum = max;
            ValueAxisLosing.Maximum = max;
            ValueAxisLosingPer.Minimum = 0;
            // Percentage axes span 0 to just above 100, so a 100% point still lies within the
            // plotted range.
            ValueAxisLosingPer.Maximum = 100.01;

            ValueAxisProfitablePer.Minimum = 0;
            ValueAxisProfitablePer.Maximum = 100.01;

            // load the losing set
            ChartLosing.SeriesSource = LosingData;
            ChartLosing.IDMemberPath = "SeriesID";
            // Runs only after the data source and ID path are set, so the chart redraws from the
            // new data.
            ChartLosing.RefreshAndAnimate();
            
            // load profitable set
            ChartProfitable.SeriesSource = ProfitableData;
            ChartProfitable.IDMemberPath = "SeriesID";
            ChartProfitable.RefreshAndAnimate();
        }

        // sets up the look / feel and other stylistic settings
        private void SetChartStyle()
        {
            // Colors come from a new settings object on each call rather than a shared one.
            PriceChartSettings s = new PriceChartSettings();

            
            
            ChartLosing.Background = new SolidColorBrush(s.BackgroundColor);
            ChartLosing.PlotAreaBackground = new SolidColorBrush(s.BackgroundColor);
            ChartLosing.Foreground = new SolidColorBrush(s.ForeColor);
            ChartLosing.CategoryAxis.Stroke = new SolidColorBrush(s.GridColor);
            ChartLosing.LeftValueAxis.Stroke = new SolidColorBrush(s.GridColor);
            ChartLosing.RightValueAxis.Stroke = new SolidColorBrush(s.GridColor);
            ChartLosing.CategoryAxisGrid.Stroke = new SolidColorBrush(s.GridColor);
            ChartLosing.RightValueAxisGrid.Stroke = new SolidColorBrush(s.GridColor);
            // On the losing chart only the right axis, which carries the bars, draws grid lines;
            // the left axis with the % line draws none.
            ChartLosing.LeftValueAxisGrid.Stroke = Brushes.Transparent;
            BarGraphLosing.Brush = new SolidColorBrush(s.BearColor);
            LineGraphLosingPer.Brush = new SolidColorBrush(s.LineColor);
            LineGraphLosingPer.LineThickness = 2;

            ChartProfitable.Background = new SolidColorBrush(s.BackgroundColor);
            ChartProfitable.PlotAreaBackground = new SolidColorBrush(s.BackgroundColor);
            ChartProfitable.Foreground = new SolidColorBrush(s.ForeColor);
            ChartProfitable.CategoryAxis.Stroke = new SolidColorBrush(s.GridColor);
            ChartProfitable.LeftValueAxis.Stroke = new SolidColorBrush(s.GridColor);
            ChartProfitable.RightValueAxis.Stroke = new SolidColorBrush(s.GridColor);
            ChartProfitable.CategoryAxisGrid.Stroke = new SolidColorBrush(s.GridColor);
            ChartProfitable.LeftValueAxisGrid.Stroke = new SolidColorBrush(s.GridColor);
            // The profitable chart mirrors this: its % line is on the right axis, so the right
            // grid is hidden and the left one is drawn.
            ChartProfitable.RightValueAxisGrid.Stroke = Brushes.Transparent;
            BarGraphProfitable.Brush = new SolidColorBrush(s.BullColor);
            LineGraphProfitablePer.Brush = new SolidColorBrush(s.LineColor);
            LineGraphProfitablePer.LineThickness = 2;

            // hide values on the losing chart axis
            ValueAxisLosing.ValuesEnabled = false;

            // move the % values inside the charts
            ValueAxisLosingPer.ValuesInside = true;
            ValueAxisProfitablePer.ValuesInside = true;

            // remove last values for both percentage axes, as they just show 100% at max & spoil the main tidy look
            ValueAxisLosingPer.SkipLastValue = true;
            ValueAxisProfitablePer.SkipLastValue = true;

        }
        #endregion
    }
}
