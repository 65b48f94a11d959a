using System.Windows.Controls;
using DordeRo.Domain.Analysis;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardStrategyResultsEdgeAnalysis
    {
        /// <summary>
        ///     Gets or sets the analysis.
        /// </summary>
        /// <value>The analysis.</value>
        public BacktestAnalysisResult Analysis { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CardStrategyResultsEdgeAnalysis" /> class.
        /// </summary>
        public CardStrategyResultsEdgeAnalysis()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Initializes the specified analysis.
        /// </summary>
        /// <param name="analysis">The analysis.</param>
        public void Initialize(BacktestAnalysisResult analysis)
        {
            // The result is kept on Analysis, and the same instance goes to CardERatio. This card
            // does no calculation itself.
            Analysis = analysis;

            CardERatio.Initialize(Analysis);
        }
    }
}
