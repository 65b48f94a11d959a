/*
 * Fills a strategy result card from one backtest analysis result. The statistics panel always gets
 * that result, and the profit/loss chart either gets it too or is collapsed.
 */
using System.Windows.Controls;
using DordeRo.Domain;
using DordeRo.Domain.Analysis;
using DordeRo.UX.CustomControls.Charts;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardStrategyResultOverview.xaml
    /// </summary>
    public partial class CardStrategyResultOverview : UserControl
    {
        public CardStrategyResultOverview()
        {
            InitializeComponent();
        }

        private BacktestAnalysisResult AnalysisResults { get; set; }

        public void Initialize(bool renderPLChart, BacktestAnalysisResult result)
        {
            AnalysisResults = result;

            if (renderPLChart)
            {
                PLLinear.Initialize(AnalysisResults);
            }
            else
            {
                // Collapsing the chart removes it from the layout instead of leaving an empty,
                // uninitialized chart in place.
                PLLinear.Visibility = System.Windows.Visibility.Collapsed;
            }

            CardOverviewStatistics.Initialize(AnalysisResults);
        }
    }
}
