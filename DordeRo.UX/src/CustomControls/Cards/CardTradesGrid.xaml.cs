/*
 * Shows backtest trades in a grid ordered by close date. A drop-down lets the user pick an
 * excursion index, which is then set as active on every trade before the grid view refreshes.
 * Initialize must run first, because RefreshGrid and the selection handler both read Trades.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardTradesGrid.xaml
    /// </summary>
    public partial class CardTradesGrid : UserControl
    {
        public List<BacktesterTrade> Trades { get; set; }

        public CardTradesGrid()
        {
            InitializeComponent();
        }

        public void Initialize(List<BacktesterTrade> trades)
        {
            Trades = trades;

            RefreshGrid();

            // Populate drop down from trade excursions
            if (Trades.Count > 0)
            {
                // The drop-down offers 1 up to the highest excursion Index among trades that have
                // excursions. For example, per-trade maxima of 3 and 5 give entries 1 to 5, and no
                // excursions at all give none.
                var excursionIndex =
                    Trades.Where(t => t.TradeAnalysis.Excursions.Any()).Select(trade => trade.TradeAnalysis.Excursions.Max(x => x.Index));
                var excursionMax = excursionIndex.Any() ? excursionIndex.Max() : 0;
                for (var i = 1; i < excursionMax + 1; i++)
                {
                    CbxExcursionIndex.Items.Add(i);
                }
            }
        }

        public void RefreshGrid()
        {
            // Setting DataContext to null first forces the bindings to re-evaluate against the
            // newly sorted sequence.
            DataContext = null;
            DataContext = Trades.OrderBy(x => ((ITrade) x).CloseDate);
            DGTrades.Items.Refresh();
        }

        private void CbxExcursionIndex_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CbxExcursionIndex.SelectedItem != null)
            {
                var excursionEntry = (int) CbxExcursionIndex.SelectedItem;

                foreach (var trade in Trades)
                {
                    trade.SetActiveExcursion(excursionEntry);
                }

                var itemSourceList = CollectionViewSource.GetDefaultView(DGTrades.ItemsSource);
                itemSourceList.Refresh();
            }
        }
    }
}
