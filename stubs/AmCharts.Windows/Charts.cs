// Stand-in for the AmCharts.Windows chart controls (not served here): ColumnChart and LineChart with the members
// DordeRo sets, no drawing logic.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using AmCharts.Windows.Column;
using AmCharts.Windows.Line;
using AmCharts.Windows.Primitives;
using System.Windows.Controls;
using System.Windows.Media;

namespace AmCharts.Windows
{
    public class ColumnChart : Control
    {
        public ObservableCollection<ColumnChartGraph> Graphs { get; } = new ObservableCollection<ColumnChartGraph>();

        public IEnumerable SeriesSource { get; set; }

        public string IDMemberPath { get; set; }

        public Brush PlotAreaBackground { get; set; }

        public double ColumnSpacing { get; set; }

        public CategoryAxis CategoryAxis { get; } = new CategoryAxis();

        public AxisGrid CategoryAxisGrid { get; } = new AxisGrid();

        public AxisGrid LeftValueAxisGrid { get; } = new AxisGrid();

        public AxisGrid RightValueAxisGrid { get; } = new AxisGrid();

        public ValueAxis LeftValueAxis { get; set; } = new ValueAxis();

        public ValueAxis RightValueAxis { get; set; } = new ValueAxis();

        /// <summary>
        /// Neither visible-item event is ever raised in this stub, so handlers attached to them
        /// never run, unlike the AmCharts chart, which raises them when its first or last visible
        /// item changes.
        /// </summary>
        public event EventHandler FirstVisibleItemChanged;

        public event EventHandler LastVisibleItemChanged;

        public void Refresh()
        {
        }

        public void RefreshAndAnimate()
        {
        }
    }

    public class LineChart : Control
    {
        public ObservableCollection<LineChartGraph> Graphs { get; } = new ObservableCollection<LineChartGraph>();

        public IEnumerable SeriesSource { get; set; }

        public string IDMemberPath { get; set; }

        public Brush PlotAreaBackground { get; set; }

        public CategoryAxis CategoryAxis { get; } = new CategoryAxis();

        public AxisGrid CategoryAxisGrid { get; } = new AxisGrid();

        public AxisGrid LeftValueAxisGrid { get; } = new AxisGrid();

        public ValueAxis LeftValueAxis { get; set; } = new ValueAxis();

        public void Refresh()
        {
        }
    }
}
