// Stand-in for the M4 StockChartX charting control (not served here): the members DordeRo calls, no rendering.
using System.Windows.Controls;

namespace M4.StockChartX
{
    public class StockChartX : UserControl
    {
    }
}
