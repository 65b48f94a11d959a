/*
 * Hands one backtest analysis result to four child cards and keeps it in Result; only the overview
 * card also receives the renderPLChart flag.
 */
using System.Windows.Controls;
using DordeRo.Domain.Analysis;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardAnalysis
    {
        public BacktestAnalysisResult Result { get; set; }

        public CardAnalysis()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult result, bool renderPLChart)
        {
            Result = result;

            CardReturns.Initialize(result);
            CardOverview.Initialize(renderPLChart, result);
            CardRiskAnalysis.Initialize(result);
            CardEdge.Initialize(result);
        }
    }
}
