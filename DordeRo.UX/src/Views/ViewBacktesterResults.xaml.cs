/*
 * Shows backtest results in a WPF control. Initialize stores its inputs in the public properties,
 * and RefreshData then does the analysis on a background thread. That thread builds
 * BacktestAnalysisResult objects for all closed trades, for each strategy and for each instrument,
 * and sends control updates back through the application dispatcher. AddInstrumentTabs starts one
 * more thread per instrument, and each of those threads posts a portfolio tab. RefreshData polls
 * the number of portfolio tabs until every instrument's tab exists, then makes the portfolio tab
 * control visible.
 */
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.CustomControls.Cards;
using DordeRo.UX.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.Views
{
    public partial class ViewBacktesterResults : UserControl
    {
        /// <summary>
        /// Used only to turn data-set ids into Instrument objects when the portfolio is in
        /// portfolio-backtester mode, and called only inside a dispatcher call.
        /// </summary>
        MainWindowManipulator windowManipulator;

        #region Public Properties

        /// <summary>
        /// Starting balance given to every BacktestAnalysisResult, and the opening value of the
        /// running balance in AddInstrumentTabs.
        /// </summary>
        public decimal InitialAccountSize { get; set; }

        /// <summary>
        /// Each strategy gets its own tab, holding the closed trades whose InitiatorStrategyId
        /// matches its Id.
        /// </summary>
        public List<VelteTec> Strategies { get; set; }

        public BacktesterResults BacktesterResults { get; set; }

        /// <summary>
        /// When null, the chart is not initialized and no instrument tabs are built.
        /// </summary>
        public Portfolio Portfolio { get; set; }

        public LogMessenger Log { get; set; }

        #endregion Public Properties

        #region Constructor

        public ViewBacktesterResults()
        {
            InitializeComponent();
            windowManipulator = new MainWindowManipulator();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// The properties are set before RefreshData runs because the background work reads them,
        /// not these arguments.
        /// </summary>
        public void Initialize(decimal initialAccSize, List<VelteTec> strategies, BacktesterResults results, Portfolio portfolio, LogMessenger messages)
        {
            Strategies = strategies;
            InitialAccountSize = initialAccSize;
            BacktesterResults = results;
            Portfolio = portfolio;
            Log = messages;
            RefreshData();
        }

        #endregion Public Methods

        #region Private Methods

        // Process UI

        internal void RefreshData()
        {
            // Shown at once on the calling thread; the worker collapses it after the strategy tabs
            // are added.
            LoadingOverlay.Visibility = Visibility.Visible;

            // Run in another thread
            Thread backthread = new Thread(async () =>
            {
                // Create Analysis objects

                // BACKTEST --------------------------------------------------
                BacktestAnalysisResult backAnalysis = new BacktestAnalysisResult
                    (BacktesterResults.ClosedTrades, InitialAccountSize, Log);

                // Main UI Elements
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CardLog.Initialize(Log);
                    CardTradesGrid.Initialize(BacktesterResults.AllTrades);
                    CardResampling.Initialize(backAnalysis, Log);
                    // Both tab controls are cleared first so that a second refresh does not append
                    // to tabs from an earlier one.
                    TabsStrategyStats.Items.Clear();
                    TabsPortfolioStats.Items.Clear();
                    TabsPortfolioStats.Visibility = Visibility.Collapsed;
                }));

                // Charts per Instrument
                Portfolio portf = Portfolio;
                // Filled only in portfolio-backtester mode; otherwise the instruments come from
                // portf.Instruments.
                List<Instrument> instruments = new List<Instrument>();
                if (Portfolio != null)
                {
                    // We create the subsets of data for the charts
                    if (Portfolio.PortfolioBacktester)
                        foreach (string dataSetId in portf.DataSets)
                        {
                            // Each lookup runs on the UI thread, and the results are added in the
                            // order of portf.DataSets.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Instrument tinstr = windowManipulator.GetInstrumentById(dataSetId);
                                instruments.Add(tinstr);
                            }));
                        }

                    if (Portfolio.PortfolioBacktester)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // In portfolio-backtester mode the chart gets the instruments resolved
                            // from the data-set ids.
                            ViewChart.Initialize(instruments.ToList<IInstrument>(), BacktesterResults.AllTrades.ToList<ITrade>(), Log);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           ViewChart.Initialize(portf.Instruments.ToList<IInstrument>(), BacktesterResults.AllTrades.ToList<ITrade>(), Log);
                       }));
                    }
                }


                // Tabs
                Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The aggregate tab is the only strategy tab that renders a P/L chart.
                AddTabStrategyStats("All Strategies", backAnalysis, true);
            }));

                // DordeRo Tab Items
                foreach (VelteTec strategy in Strategies)
                {
                    // A trade whose InitiatorStrategyId matches no strategy is counted only in the
                    // All Strategies tab.
                    List<BacktesterTrade> strategyTrades =
                        BacktesterResults.ClosedTrades.Where(x => x.InitiatorStrategyId == strategy.Id).ToList();
                    BacktestAnalysisResult strategyAnalysis = new BacktestAnalysisResult
                        (strategyTrades, InitialAccountSize, Log);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        AddTabStrategyStats(strategy.StrategyName, strategyAnalysis, false);
                    }));
                }

                // Loading Overlay visibility
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Hidden before the instrument work starts, so the strategy tabs can be used
                    // while portfolio stats are still being computed.
                    Overlay.Visibility = Visibility.Collapsed;
                    LoadingOverlay.Visibility = Visibility.Collapsed;
                }));


                // Portfolio Trade Summary
                int count = 0;
                if (Portfolio != null)
                {
                    if (Portfolio.PortfolioBacktester)
                    {
                        foreach (Instrument instrument in instruments)
                        {
                            AddInstrumentTabs(instrument);
                            // count equals the number of AddInstrumentTabs calls, and each call is
                            // expected to add exactly one portfolio tab.
                            count = count + 1;
                        }
                    }
                    else
                    {
                        foreach (Instrument instrument in portf.Instruments)
                        {
                            AddInstrumentTabs(instrument);
                            count = count + 1;
                        }
                    }
                }

                // Polls every 100 ms until each instrument thread has posted its tab; with three
                // instruments it waits for three tabs. With no instruments the loop is skipped and
                // an empty tab control is shown.
                while (TabsPortfolioStats.Items.Count < count)
                {
                    Thread.Sleep(100);
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TabsPortfolioStats.Visibility = Visibility.Visible;
                }));

            });

            backthread.Start();

        }

        // Processes
        private  void AddInstrumentTabs(IInstrument instrument)
        {
            // Each instrument runs on its own thread, so tabs appear in the order the threads
            // finish, not in list order.
            Thread backthread = new Thread( async () =>
            {
                // Trades are ordered by CloseDate so that the running balance below follows
                // closing order, and the account-size fields are written to the objects returned
                // by Clone().
                List<BacktesterTrade> portfolioTrades =
                    BacktesterResults.ClosedTrades.Where(x => x.Instrument.Id == instrument.Id).Select(x => x.Clone()).OrderBy(x=>x.CloseDate).ToList();
                BacktestAnalysisResult portfolioAnalysis = new BacktestAnalysisResult(portfolioTrades, InitialAccountSize, Log);
                // Running account size over the closed trades
                decimal runningPL = InitialAccountSize;
                // Example: with 10000 to start and P/L of +200 then -50, the first trade opens at
                // 10000 and closes at 10200, and the second opens at 10200 and closes at 10150. A
                // trade with no ClosedPL makes .Value throw.
                foreach (var d in portfolioTrades)
                {
                    d.AccountSizeOnOpen = runningPL;
                    runningPL = runningPL + d.ClosedPL.Value;
                    d.AccountSizeOnClose = runningPL;
                }
                // Create Tabs
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The tab is headed with the instrument symbol and renders a P/L chart.
                    AddTabPortfolioStats(instrument.Symbol, portfolioAnalysis, true);
                }));
            });
            backthread.Start();
        }

        /// <summary>
        /// Creates controls, so it must run on the UI thread; every caller reaches it through the
        /// dispatcher.
        /// </summary>
        private void AddTabStrategyStats(string name, BacktestAnalysisResult result, bool renderPLChart)
        {
            CardAnalysis cardAnalysis = new CardAnalysis();
            cardAnalysis.Initialize(result, renderPLChart);

            System.Windows.Controls.TabItem tabItem = new System.Windows.Controls.TabItem();
            tabItem.Header = name;
            tabItem.Content = cardAnalysis;

            TabsStrategyStats.Items.Add(tabItem);
        }

        /// <summary>
        /// Each call adds one to the Items.Count that RefreshData waits on before showing the
        /// portfolio tabs.
        /// </summary>
        private void AddTabPortfolioStats(string name, BacktestAnalysisResult result, bool renderPLChart)
        {
            CardAnalysis cardAnalysis = new CardAnalysis();
            cardAnalysis.Initialize(result, renderPLChart);

            System.Windows.Controls.TabItem tabItem = new System.Windows.Controls.TabItem();
            tabItem.Header = name;
            tabItem.Content = cardAnalysis;

            TabsPortfolioStats.Items.Add(tabItem);
        }

        #endregion Private Methods

    }
}
