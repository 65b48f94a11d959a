/*
 * Fills the returns-analysis card by passing one backtest analysis result to its child views.
 * Monthly, quarterly and annual return matrices come from rolling windows of 1, 3 and 12 months
 * over the P/L data. These matrices are built only when that data has entries. The stats card, the
 * linear and log P/L charts, the monthly column chart, the P/L distribution card and the
 * rolling-returns chart are initialized on every call.
 */
using AmCharts.Windows;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using DordeRo.Domain.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardStrategyResultsReturnsAnalysis.xaml
    /// </summary>
    public partial class CardStrategyResultsReturnsAnalysis : UserControl
    {
        public CardStrategyResultsReturnsAnalysis()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult analysis)
        {
            Analysis = analysis;

            // With null or empty P/L data the three matrices are not initialized at all, while
            // every other child view is still set up below.
            if (Analysis.PLData != null && Analysis.PLData.Any())
            {
                var monthly = DordeRo.Domain.Analysis.BacktestAnalysis.Returns.RollingMonthlyPeriodPercentage(Analysis.PLData, 1);
                var quarterly = DordeRo.Domain.Analysis.BacktestAnalysis.Returns.RollingMonthlyPeriodPercentage(Analysis.PLData, 3);
                var annual = DordeRo.Domain.Analysis.BacktestAnalysis.Returns.RollingMonthlyPeriodPercentage(Analysis.PLData, 12);

                ReturnsMatrixMonthly.Initialize(monthly);
                ReturnsMatrixQuarterly.Initialize(quarterly);
                ReturnsMatrixAnual.Initialize(annual);
            }

            CardReturnsStats.Initialize(Analysis);

            ChartPLLinear.Initialize(Analysis);
            ChartPLLog.Initialize(Analysis);

            ChartReturnsMonthly.Initialize(Analysis.MonthlyReturnsColumnChart);
            CardPLDistribution.Initialize(Analysis);

            ChartAnnual1MRollingReturns.Initialize(Analysis.AnnualRollingReturnsLineChart, analysis.Log);
        }

        private BacktestAnalysisResult Analysis { get; set; }
    

  }
}
