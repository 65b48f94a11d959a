/*
 * Builds the fund assets screen. Initialiaze must run first: it sets the log, opens an SQLService
 * with it and loads the trade history into AllTrades. It then passes that history to the investors
 * sub-view, initializes the other sub-views and fills SupportedStrategies from the strategy
 * vendors. Last, InitializePerformanceTabs uses the same AllTrades together with investor
 * transactions to track account size across closed trades, and adds the results as the first tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using Dragablz;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewFundAssets.xaml
    /// </summary>
    public partial class ViewFundAssets : UserControl
    {
        SQLService Database { get; set; }
        LogMessenger Log { get; set; }
        List<ExecutorTrade> AllTrades { get; set; }

        /// <summary>
        /// Holds Clone() results of every strategy of every vendor, and is handed to the
        /// performance results view.
        /// </summary>
        public List<VelteTec> SupportedStrategies = new List<VelteTec>();


        public ViewFundAssets()
        {
            InitializeComponent();           
        }


        public void Initialiaze(LogMessenger log)
        {
            this.Log = log;
            this.Database = new SQLService(this.Log);

            // AllTrades must be set before ViewInvestors and InitializePerformanceTabs run,
            // because both read it.
            AllTrades = this.Database.GetHistoricalTrades(null);

            ViewInvestors.Initialize(AllTrades);
            ViewOverview.Initialize();
            ViewOpenPositions.Initialize();
            ViewClosedPositions.Initialize();

            var mng = new MainWindowManipulator();
            var vendosrs = mng.GetStrategyVendors();

            List<IStrategyVendor> unloadedVendors = new List<IStrategyVendor>();

            foreach (var v in vendosrs)
            {
                unloadedVendors.Add(v.Clone());
            }

            // Cleared first so that calling Initialiaze again does not add the strategies twice.
            SupportedStrategies.Clear();
            foreach (var vendor in unloadedVendors)
            {
                foreach (var st in vendor.Strategies)
                {
                    SupportedStrategies.Add(st.Clone());
                }
            }

            InitializePerformanceTabs();
        }

        public void InitializePerformanceTabs()
        {
            DateTime firstTrade = DateTime.MinValue;

            List<Investor> invest = ((ApplicationDS)Application.Current).GlobalData.Investors;
            var transactions = invest.SelectMany(x => x.Transactions);
            // With no trades, the cutoff becomes the current time, so every transaction dated
            // before now counts toward the starting size.
            if (AllTrades.Count() > 0)
                firstTrade = AllTrades.Min(x => x.ExecutionDate);
            else
                firstTrade = DateTime.Now;

            double accountSize;
            // Deposits add and every other transaction type subtracts; for example, deposits of
            // 1000 and 500 and a withdrawal of 200, all before the first trade, give 1300.
            if (transactions.Count() > 0)
                accountSize = transactions.Where(x => x.Date < firstTrade).Sum(x => (x.Type == DordeRo.Domain.Enums.TransactionTypes.Deposit) ? x.Amount : -x.Amount);
            else
                accountSize = 0;

            // A starting size of zero or less is replaced by 1, so the running equity always
            // starts above zero.
            decimal totalAmount = accountSize > 0 ? (decimal)accountSize : 1;
            List<BacktesterTrade> trades = AllTrades.Select(x => x.ExtractBacktesterTrade()).ToList();

            var results = new BacktesterResults(trades, new BacktesterSettings() { Log = this.Log });

            // Running equity in execution order: starting from 1300, a PL of +100 gives open 1300
            // and close 1400, then a PL of -50 gives open 1400 and close 1350; a null PL adds 0.
            foreach (var trade in results.ClosedTrades.OrderBy(x => x.ExecutionDate))
            {
                trade.AccountSizeOnOpen = totalAmount;
                totalAmount += trade.ClosedPL != null ? trade.ClosedPL.Value : 0;
                trade.AccountSizeOnClose = totalAmount;
            }
            foreach (var trade in results.ActiveTrades.OrderBy(x => x.ExecutionDate))
            {
                if (results.ClosedTrades.Count() > 0)
                {
                    // Takes the last entry, in ClosedTrades' own order, that closed before this
                    // trade opened; if there is none, AccountSizeOnOpen is left unchanged.
                    var lastTrade = results.ClosedTrades.LastOrDefault(x => x.CloseDate < trade.ExecutionDate);
                    if (lastTrade != null)
                        trade.AccountSizeOnOpen = lastTrade.AccountSizeOnClose;
                }
            }

            var content = new ViewBacktesterResults();
            // The starting size is passed; totalAmount is now the closing size after every closed trade.
            content.Initialize(accountSize > 0 ? (decimal)accountSize : 1, SupportedStrategies, results, results.SettingsUsed.Portfolio, results.SettingsUsed.Log);

            var header = "EXEUTOR PERFORMANCE";
            var EAPerformance = new TabItem() { Header = header, Content = content };
            // Inserting at index 0 puts this tab ahead of the tabs declared in XAML.
            this.Tabs.Items.Insert(0, EAPerformance);
        }
    }
}
