using System.Windows.Controls;
using DordeRo.Domain.Analysis;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardStrategyResultsRiskAnalysis
    {
        /// <summary>
        ///     Gets or sets the strategy analysis.
        /// </summary>
        /// <value>The model analysis results.</value>
        private BacktestAnalysisResult AnalysisResults { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CardStrategyResultsRiskAnalysis" /> class.
        /// </summary>
        public CardStrategyResultsRiskAnalysis()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Initializes the specified result.
        /// </summary>
        /// <param name="result">The result.</param>
        public void Initialize(BacktestAnalysisResult result)
        {
            // Both child cards get the same result instance. The distribution card draws at once,
            // using the range and step values already in its text boxes.
            AnalysisResults = result;

            CardRMultipleDistribution.Initialize(AnalysisResults);
            CardRiskStats.Initialize(AnalysisResults);
        }
    }
}
