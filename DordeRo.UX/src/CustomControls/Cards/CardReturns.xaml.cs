/*
 * Shows yearly strategy returns in a data grid: Initialize binds the list as the grid's items
 * source and refreshes the grid's view, while Refresh does nothing.
 */
using AmCharts.Windows;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardReturns.xaml
    /// </summary>
    public partial class CardReturns : UserControl
    {
        public CardReturns()
        {
            InitializeComponent();
        }

        public void Initialize(List<StrategyYearReturns> returns)
        {
            DGReturnsMatrix.ItemsSource = returns;

            DGReturnsMatrix.Items.Refresh();
        }

        public void Refresh()
        {
        }
    }
}
