// Stand-in for the AmCharts.Windows graphs, data points and axis choice (not served here): plain properties, no
// drawing logic.
using System.Collections;
using System.Windows.Controls;
using System.Windows.Media;
using AmCharts.Windows.Core;

namespace AmCharts.Windows.Core
{
    public enum GraphValueAxes
    {
        Left,
        Right
    }
}

namespace AmCharts.Windows.Column
{
    public class ColumnChartGraph : Control
    {
        public IEnumerable DataItemsSource { get; set; }

        public string ValueMemberPath { get; set; }

        public string SeriesIDMemberPath { get; set; }

        public GraphValueAxes ValueAxis { get; set; }

        public Brush Brush { get; set; }

        public double LineThickness { get; set; }
    }

    public class ColumnDataPoint
    {
        public object SeriesID { get; set; }

        public string Title { get; set; }

        public double Value { get; set; }
    }
}

namespace AmCharts.Windows.Line
{
    public class LineChartGraph : Control
    {
        public IEnumerable DataItemsSource { get; set; }

        public string ValueMemberPath { get; set; }

        public string SeriesIDMemberPath { get; set; }

        public GraphValueAxes ValueAxis { get; set; }

        public Brush Brush { get; set; }
    }

    public class LineDataPoint
    {
        public object SeriesID { get; set; }

        public double Value { get; set; }
    }
}
