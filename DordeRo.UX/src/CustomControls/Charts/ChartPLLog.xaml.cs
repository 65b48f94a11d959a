/*
 * Reuses the linear P&L chart control: it hands that control the backtest result, then switches
 * its stock chart to logarithmic price scaling, and that control's Refresh or button does the
 * drawing.
 */
using System.Windows.Controls;
using DordeRo.Domain.Analysis;

namespace DordeRo.UX.CustomControls.Charts
{
    /// <summary>
    /// Interaction logic for ChartPLLog.xaml
    /// </summary>
    public partial class ChartPLLog : UserControl
    {
        public ChartPLLog()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult result)
        {
            PLChart.Initialize(result);
            PLChart.SCXPLChart.StockChartX.ScalingType = M4.StockChartX.ScalingTypeEnum.LogPrice;
        }
    }
}
