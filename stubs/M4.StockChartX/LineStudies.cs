// Stand-in for M4 StockChartX line studies (not served here): the drawn objects DordeRo creates, plain properties,
// no drawing logic.
using System.Windows.Media;

namespace M4.StockChartX.LineStudies
{
    public class LineStudy
    {
        public enum StudyTypeEnum
        {
            VLine,
            HLine,
            TrendLine,
            Circle,
            Rectangle,
            FibRetr,
            StaticText
        }

        public string Key { get; set; }
        public LinePattern StrokeType { get; set; }
        public double StrokeThickness { get; set; }

        public void SetXYValues(double x1, double y1, double x2, double y2)
        {
        }
    }

    public class StaticText : LineStudy
    {
        public string FontName { get; set; }
        public FontFamily FontFamily { get; set; }
        public Brush Foreground { get; set; }

        public void SetArgs(object[] args)
        {
        }
    }
}
