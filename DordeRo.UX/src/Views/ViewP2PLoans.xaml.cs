/*
 * Hosts the P2P loan screen: Initialize creates a new analyzer, then hands this view to the
 * analyzer sub-view, which can reach it through the internal Analyzer property.
 */
using DordeRo.UX.CustomControls.Cards;
using log4net;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.StrategyExecution;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewP2PLoans.xaml
    /// </summary>
    public partial class ViewP2PLoans : UserControl
    {
        #region [Private Internal Properties]
        /// <summary>
        /// Null until Initialize runs; each call replaces it with a new instance.
        /// </summary>
        internal P2PAnalyzer Analyzer { get; set; }
        #endregion

        #region [Constructor]
        public ViewP2PLoans()
        {
            InitializeComponent();
        }
        #endregion

        #region [Public Methods]
        public void Initialize()
        {
            Analyzer = new P2PAnalyzer();
            // Comes after the assignment so Analyzer already exists when ViewAnalyzer receives
            // this view.
            ViewAnalyzer.Initialize(this);
        }
        #endregion
    }
}
