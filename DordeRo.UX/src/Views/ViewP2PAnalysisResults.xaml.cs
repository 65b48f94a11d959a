/*
 * Shows a P2P loan analysis result by passing it, unchanged, to the statistics card in this view.
 */
using DordeRo.UX.CustomControls.Cards;
using log4net;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Data;
using DordeRo.Domain.StrategyExecution;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewP2PAnalysisResults.xaml
    /// </summary>
    public partial class ViewP2PAnalysisResults : UserControl
    {
        #region [Constructor]
        public ViewP2PAnalysisResults()
        {
            InitializeComponent();
        }
        #endregion

        #region [Public Methods]
        /// <summary>
        /// Call after construction; the result is not kept here, so showing a new result means
        /// calling this again.
        /// </summary>
        public void Initialize(P2PLoanAnalysisResult result)
        {
            CardStatistics.Initialize(result);
        }
        #endregion
    }
}
