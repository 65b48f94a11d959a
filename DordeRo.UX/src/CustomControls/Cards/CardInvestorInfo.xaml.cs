/*
 * Displays one investor's figures, transactions and closed trades, and offers rename, deposit,
 * withdrawal and deletion actions. The constructor attaches the card to the Investor as an
 * observer, so Update recomputes labels and rebinds grids whenever that investor notifies. Closed
 * trades are filtered from a trade history supplied by the caller. Deletions open CardConfirmation
 * dialogs in "RootDialog" whose Yes callbacks are DeleteInvestor or DeleteTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardInvestorInfo : UserControl, IObserver
    {
        #region Properties

        public Investor Investor { get; set; }

        /// <summary>
        /// Holds the row chosen from the menu until the confirmation callback, which takes no
        /// arguments, runs.
        /// </summary>
        private Transaction TransactionToDelete { get; set; }

        /// <summary>
        /// Replaced by reference in Initialize; it is not copied.
        /// </summary>
        private List<ExecutorTrade> allTradeHistory = new List<ExecutorTrade>();
        private Dictionary<ExecutorTrade, decimal> openTrades = new Dictionary<ExecutorTrade, decimal>();
        private List<ExecutorTrade> closedTrades = new List<ExecutorTrade>();

        #endregion

        #region Constructor

        public CardInvestorInfo(Investor investor, List<ExecutorTrade> allTradeHistory)
        {
            InitializeComponent();
            // Initialize must come first because it assigns Investor, which Attach is then called
            // on.
            Initialize(investor,allTradeHistory);
            Investor.Attach(this);
        }

        #endregion

        #region Methods

        public void Initialize(Investor investor, List<ExecutorTrade> allTradeHistory)
        {
            Investor = investor;
            this.allTradeHistory = allTradeHistory;
           
            RefreshData();
            RefreshGrid();
        }

        public void RefreshData()
        {
            LblName.Text = Investor.DisplayName;
            LblInvested.Text = Investor.TotalInvestment.ToString();
            LblFloatingPL.Text = Investor.InvestmentPL.ToString();
            // Assets are invested plus floating P/L, e.g. 1000 invested with -50 P/L shows 950.
            LblAssets.Text = (Investor.TotalInvestment + Investor.InvestmentPL).ToString();
            LblDisposableMoney.Text = Investor.DisposableInvestment.ToString();
            LblAlgos.Text = string.Join("; ", Investor.InvestedInAlgos);
            if (Investor.Transactions != null)
            {
                // Sums every deposit amount, e.g. deposits of 500 and 300 show 800; withdrawals
                // are summed the same way.
                LblTotalInvested.Text = Investor.Transactions.Where(x => x.Type == TransactionTypes.Deposit).Sum(x => x.Amount).ToString();
                LblTotalWithdrawn.Text = Investor.Transactions.Where(x => x.Type == TransactionTypes.Withdrawal).Sum(x => x.Amount).ToString();
            }
            else
            {
                LblTotalInvested.Text = "0";
                LblTotalWithdrawn.Text = "0";
            }
            
            // The Any check keeps Min from running on an empty deposit sequence, which would
            // throw; with no deposits, closedTrades keeps its previous contents, initially empty.
            if(Investor.Transactions != null && Investor.Transactions.Any(x => x.Type == TransactionTypes.Deposit))
            {
                // Keeps closed trades from strategies the investor is in, executed strictly after
                // the earliest deposit date.
                var closed = allTradeHistory.Where(x => x.State == TradeStates.Closed && Investor.InvestedInAlgos.Contains(x.InitiatorStrategyId) && x.ExecutionDate > Investor.Transactions.Where(y => y.Type == TransactionTypes.Deposit).Min(y => y.Date));
                closedTrades = closed.ToList();
            }
        }

        public void RefreshGrid()
        {
            // Clearing ItemsSource first makes the grids rebind even when the same list instances
            // are reassigned; the open-positions grid is left without a source.
            DGOpenPositions.ItemsSource = null;
            DGClosedPositions.ItemsSource = null;
            DGTransactions.ItemsSource = null;
            DGClosedPositions.ItemsSource = closedTrades;
            DGTransactions.ItemsSource = Investor.Transactions;
            DGOpenPositions.Items.Refresh();
            DGClosedPositions.Items.Refresh();
            DGTransactions.Items.Refresh();
        }

        private void BtnEditName_OnClick(object sender, RoutedEventArgs e)
        {
            PanelNameDisplay.Visibility = Visibility.Collapsed;
            PanelNameEdit.Visibility = Visibility.Visible;
        }

        private void BtnCancelName_OnClick(object sender, RoutedEventArgs e)
        {
            PanelNameDisplay.Visibility = Visibility.Visible;
            PanelNameEdit.Visibility = Visibility.Collapsed;
        }

        private void BtnSaveName_OnClick(object sender, RoutedEventArgs e)
        {
            // Splits on single spaces: "Ana Maria Pop" gives first "Ana" and last "Maria",
            // dropping the third word; a single word gives an empty last name.
            Investor.FirstName = TbxName.Text.Split(' ')[0];
            Investor.LastName = TbxName.Text.Split(' ').ElementAtOrDefault(1) ?? string.Empty;
            
            // Observers of the main data are notified before the investor is written to the
            // database.
            Investor.WindowManipulator.GetMainData().Notify();
            Investor.WindowManipulator.GetDatabase().UpdateInvestor(Investor);

            // The label shows the typed text as entered, not the recombined first and last names.
            LblName.Text = TbxName.Text;
            PanelNameDisplay.Visibility = Visibility.Visible;
            PanelNameEdit.Visibility = Visibility.Collapsed;
        }

        private void BtnAddFunds_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialogDeposit();
            RefreshData();
        }

        private void BtnWithdrawFunds_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialogWithdraw();
        }

        private void ShowDialogWithdraw()
        {
            CardFundsWithdraw content = new CardFundsWithdraw(Investor);
            DialogHost.Show(content, "RootDialog");
        }

        private void ShowDialogDeposit()
        {
            CardFundsAdd content = new CardFundsAdd(Investor);
            DialogHost.Show(content, "RootDialog");
        }

        #endregion

        #region Interface methods

        public void Update()
        {
            RefreshData();
            RefreshGrid();
        }

        #endregion

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            // Only an investor whose TotalInvestment is zero or less reaches the delete
            // confirmation.
            if (Investor.TotalInvestment > 0)
            {
                CardInformation card = new CardInformation("The investor cannot be deleted until he has money invested in the fund. Pay out all the money to the investor first.");
                DialogHost.Show(card, "RootDialog");
            }
            else
            {
                // DeleteInvestor becomes the Yes callback; No has no action.
                CardConfirmation card = new CardConfirmation("Confirm investor delete", "Are you sure you want to delete this investor? This action cannot be undone.", DeleteInvestor, null);
                DialogHost.Show(card, "RootDialog" );
            }
        }

        public void DeleteInvestor()
        {
            // The investor is removed from the in-memory collection first, then from the database.
            Investor.WindowManipulator.RemoveInvestorById(Investor.Id);
            Investor.WindowManipulator.GetDatabase().DeleteInvestor(Investor);
        }

        public void DeleteTransaction()
        {
            // TransactionToDelete is null when the sender was not a Button or its DataContext was
            // not a Transaction.
            if(TransactionToDelete != null)
            {
                Investor.DeleteTransaction(TransactionToDelete);
                // Update recomputes the totals and rebinds the transactions grid after the
                // removal.
                Update();
            }
        }

        private void MenuItemDeleteTransaction_OnClick(object sender, RoutedEventArgs e)
        {
            // The transaction comes from the clicked row's DataContext and is stored for
            // DeleteTransaction.
            TransactionToDelete = (sender as Button)?.DataContext as Transaction;
            CardConfirmation card = new CardConfirmation("Are you sure you want to delete this Transaction?", "This action cannot be undone.", DeleteTransaction, null);
            DialogHost.Show(card, "RootDialog");
        }
    }
}
