// Stand-in for the AmCharts.Windows axes and grids (not served here): plain properties, no drawing logic.
using System.Windows.Controls;
using System.Windows.Media;

namespace AmCharts.Windows.Primitives
{
    public class ValueAxis : Control
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public bool ValuesEnabled { get; set; }

        public bool ValuesInside { get; set; }

        public bool SkipFirstValue { get; set; }

        public bool SkipLastValue { get; set; }

        public Brush Stroke { get; set; }
    }

    public class CategoryAxis : Control
    {
        public bool SkipLastValue { get; set; }

        public Brush Stroke { get; set; }
    }

    public class AxisGrid : Control
    {
        public int CountHint { get; set; }

        public Brush Stroke { get; set; }
    }
}
