/*
 * Drives a WPF editor that shows portfolios in a tree and instruments in a list, in one of two
 * modes picked by which Initialize overload runs. Initialize(broker) stores the broker, lists its
 * instruments and portfolios, and for Interactive Brokers rebuilds the S&P 100 and S&P 500
 * portfolios from bundled CSV files. Initialize() leaves Broker null, lists datasets and shows
 * backtester portfolios. Selecting a tree node fills PanelInfo with a card, and selecting a
 * portfolio also enables the list's Add buttons. Edits change the in-memory data and the database
 * through MainWindowManipulator, then call Notify on the main data, whose observer callback Update
 * rebuilds the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.CustomControls.Cards;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewPortfolioManagerEditor.xaml
    /// </summary>
    public partial class ViewPortfolioManagerEditor : IObserver
    {
        /// <summary>
        /// Stays null in dataset mode, and Update, ShowDialogAddPortfolio and
        /// ShowDialogNewPortfolioFromCSV branch on that to choose between broker and backtester
        /// behaviour.
        /// </summary>
        internal Broker Broker { get; set; }
        /// <summary>
        /// Set when a portfolio node is selected and cleared when a portfolio is deleted.
        /// AddSymbolToPortfolio_OnClick does nothing while it is null, and the search handlers
        /// enable Add buttons only when it is set.
        /// </summary>
        Portfolio SelectedPortfolio { get; set; }
        /// <summary>
        /// Holds the dataset chosen in MenuItemDeleteDataset_OnClick until the confirmation card
        /// calls DeleteDataset, which reads it and then resets it to null.
        /// </summary>
        Instrument InstrumentToDelete { get; set; }

        /// <summary>
        /// Source of all portfolio, instrument, config, database and main-data access in this view.
        /// </summary>
        private MainWindowManipulator windowManipulator;
        public ViewPortfolioManagerEditor()
        {
            InitializeComponent();
            windowManipulator = new MainWindowManipulator();
        }

        internal void Initialize(Broker broker)
        {
            // Setting Broker here is what switches Update and the dialogs into broker mode for the
            // rest of the view's life.
            Broker = broker;

            // Broker mode hides the new-dataset button, titles the list "Instruments" and shows
            // the search box. Initialize() sets the opposite state.
            BtnNewDataSet.Visibility = Visibility.Collapsed;
            LblInstruments.Text = "Instruments";
            TbxSearch.Visibility = Visibility.Visible;
            windowManipulator = new MainWindowManipulator();

            // Only Interactive Brokers gets the two S&P portfolios, and they are rebuilt from the
            // CSV files on every call.
            if (broker.BrokerId == BrokerIds.InteractiveBrokers)
            {
                AddPortfolioSP100();
                AddPortfolioSP500();
            }

            // The broker's instrument list is loaded only when the connectivity check passes, so
            // offline the list starts empty. Later searches can still fill it.
            if (Common.CheckForInternetConnection())
            {
                List<Instrument> instruments = Broker.APIInterface.GetInstruments();
                foreach (Instrument instrument in instruments)
                {
                    LbSymbols.Items.Add(instrument);
                }
            }

            // The tree shows only the portfolios that GetPortfolios returns for this broker's id.
            PopulatePortfolioTree(windowManipulator.GetPortfolios(Broker.BrokerId));
            // Runs after the tree is filled, because CommonInitActions picks its prompt text from
            // the tree's item count.
            CommonInitActions();
        }

        /// <summary>
        /// Builds the "S&amp;P 100" portfolio from the bundled Interactive Brokers CSV, with SPY as
        /// the benchmark for the portfolio and for each instrument.
        /// </summary>
        private void AddPortfolioSP100()
        {
            // Check if it exists, and remove it if it does.
            string portfolioName = "S&P 100";
            // Clears every portfolio with this name from the list GetPortfolios returns before
            // adding the fresh one. The name has no broker suffix, so a same-named portfolio of
            // any broker matches.
            if(windowManipulator.GetPortfolios().Any(x => x.Name == portfolioName))
            {
                windowManipulator.GetPortfolios().RemoveAll(x => x.Name == portfolioName);
            }
            // The full name adds the broker's display name, for example "S&P 100 (Interactive
            // Brokers)" when DisplayName is "Interactive Brokers".
            string portfolioFullName = $"{portfolioName} ({ Broker.DisplayName })";
            Portfolio portfolio = new Portfolio();
            portfolio.Initialize(Broker.BrokerId, portfolioName, portfolioFullName, CommonContracts.ETFs.SPY);
            windowManipulator.AddPortfolio(portfolio);

            // Each CSV row becomes one instrument. The same ticker is used for Id and Symbol, with
            // tick 0.01, 2 pair decimals and an empty data list.
            List<ContractInformation> contractInformation = FileReader.ReadIBSymbols("Resources/Data/SP100Symbols_InteractiveBrokers.csv");
            foreach(ContractInformation symbol in contractInformation)
            {
                // For example, a row with Symbol "ABC", Exchange "NYSE", Type "STK" and Currency
                // "USD" is shown as "ABC (NYSE) - Type: STK, Cur: USD".
                string displayName = $"{symbol.Symbol} ({symbol.Exchange}) - Type: {symbol.Type}, Cur: {symbol.Currency}";
                // The row's Capitalization is copied into CapitalizationOfBenchmarkInstrument. The
                // row object itself is kept as ContractInformation, so exchange, type and currency
                // stay available later.
                Instrument instrument = new Instrument
                {
                    Id = symbol.Symbol,
                    Symbol = symbol.Symbol,
                    DisplayName = displayName,
                    FullLotSize = 1,
                    Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                    PairDecimals = 2,
                    DataLists = new List<OHLCDataList>(),
                    CapitalizationOfBenchmarkInstrument = symbol.Capitalization,
                    ContractInformation = symbol,
                    BenchmarkInstrument = CommonContracts.ETFs.SPY,

                };
                // Instruments are added to the same portfolio object that was already registered
                // with the manipulator.
                portfolio.AddInstrument(instrument);
            }
        }

        private void AddPortfolioIxsaLin()
        {
            // Check if it exists, and remove it if it does.
            string portfolioName = "IxsaLin";
            if (windowManipulator.GetPortfolios().Any(x => x.Name == portfolioName))
            {
                windowManipulator.GetPortfolios().RemoveAll(x => x.Name == portfolioName);
            }
            string portfolioFullName = $"{portfolioName} ({ Broker.DisplayName })";
            Portfolio portfolio = new Portfolio();
            portfolio.Initialize(Broker.BrokerId, portfolioName, portfolioFullName);
            windowManipulator.AddPortfolio(portfolio);

            List<ContractInformation> contractInformation = FileReader.ReadIBSymbols("Resources/Data/IxsaLinPortfolio.csv");
            foreach (ContractInformation symbol in contractInformation)
            {
                string displayName = $"{symbol.Symbol} ({symbol.Exchange}) - Type: {symbol.Type}, Cur: {symbol.Currency}";
                Instrument instrument = new Instrument
                {
                    Id = symbol.Symbol,
                    Symbol = symbol.Symbol,
                    DisplayName = displayName,
                    FullLotSize = 1,
                    Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                    PairDecimals = 2,
                    DataLists = new List<OHLCDataList>(),
                    ContractInformation = symbol,
                };
                portfolio.AddInstrument(instrument);
            }
        }

        private void AddPortfolioCrypto()
        {
            string portfolioName = "Crypto";
            if (windowManipulator.GetPortfolios().Any(x => x.Name == portfolioName))
            {
                windowManipulator.GetPortfolios().RemoveAll(x => x.Name == portfolioName);
            }
            string portfolioFullName = $"{portfolioName} ({ Broker.DisplayName })";
            Portfolio portfolio = new Portfolio();
            portfolio.Initialize(Broker.BrokerId, portfolioName, portfolioFullName);
            windowManipulator.AddPortfolio(portfolio);


            Instrument instrumentBCHUSD = new Instrument
            {
                Id = "BCHUSD",
                Symbol = "BCHUSD",
                DisplayName = "BCHUSD Cryptocurrency",
                FullLotSize = 1,
                Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                LotDecimals = 8,
                DataLists = new List<OHLCDataList>(),
                MaxBuyLeverage = 3,
                MaxSellLeverage = 3,
                KrakenQuote = "BCH",
                KrakenCurrency = "ZUSD",
                KrakenWSSymbol = "BCH/USD",
                InnerSymbol = "BCHUSD",
                ContractInformation = new ContractInformation()
                {
                    Currency = "BCH",
                    Exchange = "kraken",
                    LocalSymbol = "BCH/USD",
                    Symbol = "BCHUSD",
                    Type = "cryptocurrency",
                    SectorETF = String.Empty,
                    Capitalization = -1
                }
            };
            portfolio.AddInstrument(instrumentBCHUSD);

            Instrument instrumentXXBTZUSD = new Instrument
            {
                Id = "XXBTZUSD",
                Symbol = "XXBTZUSD",
                DisplayName = "XXBTZUSD Cryptocurrency",
                FullLotSize = 1,
                Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                LotDecimals = 8,
                DataLists = new List<OHLCDataList>(),
                MaxBuyLeverage = 5,
                MaxSellLeverage = 5,
                KrakenQuote = "XXBT",
                KrakenCurrency = "ZUSD",
                KrakenWSSymbol = "XBT/USD",
                InnerSymbol = "XBTUSD",
                ContractInformation = new ContractInformation()
                {
                    Currency = "XXBT",
                    Exchange = "kraken",
                    LocalSymbol = "XBT/USD",
                    Symbol = "XXBTZUSD",
                    Type = "cryptocurrency",
                    SectorETF = String.Empty,
                    Capitalization = -1
                }
            };
            portfolio.AddInstrument(instrumentXXBTZUSD);

            Instrument instrumentXETHZUSD = new Instrument
            {
                Id = "XETHZUSD",
                Symbol = "XETHZUSD",
                DisplayName = "XETHZUSD Cryptocurrency",
                FullLotSize = 1,
                Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                LotDecimals = 8,
                DataLists = new List<OHLCDataList>(),
                MaxBuyLeverage = 5,
                MaxSellLeverage = 5,
                KrakenQuote = "XETH",
                KrakenCurrency = "ZUSD",
                KrakenWSSymbol = "ETH/USD",
                InnerSymbol = "ETHUSD",
                ContractInformation = new ContractInformation()
                {
                    Currency = "XETH",
                    Exchange = "kraken",
                    LocalSymbol = "ETH/USD",
                    Symbol = "XETHZUSD",
                    Type = "cryptocurrency",
                    SectorETF = String.Empty,
                    Capitalization = -1
                }
            };
            portfolio.AddInstrument(instrumentXETHZUSD);


            Instrument instrumentXMRUSD = new Instrument
            {
                Id = "XXMRZUSD",
                Symbol = "XXMRZUSD",
                DisplayName = "XXMRZUSD Cryptocurrency",
                FullLotSize = 1,
                Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                LotDecimals = 8,
                DataLists = new List<OHLCDataList>(),
                MaxBuyLeverage = 2,
                MaxSellLeverage = 2,
                KrakenQuote = "XXMR",
                KrakenCurrency = "ZUSD",
                KrakenWSSymbol = "XMR/USD",
                InnerSymbol = "XMRUSD",
                ContractInformation = new ContractInformation()
                {
                    Currency = "XXMR",
                    Exchange = "kraken",
                    LocalSymbol = "XMR/USD",
                    Symbol = "XXMRZUSD",
                    Type = "cryptocurrency",
                    SectorETF = String.Empty,
                    Capitalization = -1
                }
            };
            portfolio.AddInstrument(instrumentXMRUSD);
        }

        private void AddPortfolioSynemex()
        {
            // Check if it exists, and remove it if it does.
            string portfolioName = "Synemex";
            if (windowManipulator.GetPortfolios().Any(x => x.Name == portfolioName))
            {
                windowManipulator.GetPortfolios().RemoveAll(x => x.Name == portfolioName);
            }
            string portfolioFullName = $"{portfolioName} ({ Broker.DisplayName })";
            Portfolio portfolio = new Portfolio();
            portfolio.Initialize(Broker.BrokerId, portfolioName, portfolioFullName, CommonContracts.ETFs.SPY);
            windowManipulator.AddPortfolio(portfolio);

            List<ContractInformation> contractInformation = FileReader.ReadIBSymbols("Resources/Data/Synemex.csv");
            foreach (ContractInformation symbol in contractInformation)
            {
                string displayName = $"{symbol.Symbol} ({symbol.Exchange}) - Type: {symbol.Type}, Cur: {symbol.Currency}";
                Instrument instrument = new Instrument
                {
                    Id = symbol.Symbol,
                    Symbol = symbol.Symbol,
                    DisplayName = displayName,
                    FullLotSize = 1,
                    Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                    PairDecimals = 2,
                    DataLists = new List<OHLCDataList>(),
                    ContractInformation = symbol,
                    BenchmarkInstrument = CommonContracts.ETFs.SPY,

                };
                portfolio.AddInstrument(instrument);
            }
        }

        private void AddPortfolioForexTest()
        {
            // Check if it exists, and remove it if it does.
            string portfolioName = "Forex - EUR AUD";
            if (windowManipulator.GetPortfolios().Any(x => x.Name == portfolioName))
            {
                windowManipulator.GetPortfolios().RemoveAll(x => x.Name == portfolioName);
            }
            string portfolioFullName = $"{portfolioName} ({ Broker.DisplayName })";
            Portfolio portfolio = new Portfolio();
            portfolio.Initialize(Broker.BrokerId, portfolioName, portfolioFullName, CommonContracts.Currencies.EURUSD);
            windowManipulator.AddPortfolio(portfolio);

            Instrument instrument = new Instrument();
            instrument.Initialize("EUR", "EurAud", 100000, decimal.Parse("0.00001", System.Globalization.CultureInfo.InvariantCulture), 5, "IDEALPRO", "CASH", "AUD");
            instrument.BenchmarkInstrument = CommonContracts.Currencies.CADJPY;
            portfolio.AddInstrument(instrument);
        }

        /// <summary>
        /// Same steps as AddPortfolioSP100, but named "S&amp;P 500" and reading the S&amp;P 500
        /// CSV. It also copies capitalization and uses SPY as the benchmark.
        /// </summary>
        private void AddPortfolioSP500()
        {
            // Check if it exists, and remove it if it does.
            if (windowManipulator.GetPortfolios().Any(x => x.Name == "S&P 500"))
            {
                windowManipulator.GetPortfolios().RemoveAll(x => x.Name == "S&P 500");
            }

            string portfolioName = "S&P 500";
            string portfolioFullName = $"{portfolioName} ({ Broker.DisplayName })";
            Portfolio portfolio = new Portfolio();
            portfolio.Initialize(Broker.BrokerId, portfolioName, portfolioFullName, CommonContracts.ETFs.SPY);
            windowManipulator.AddPortfolio(portfolio);

            // The path must match the resource file name exactly as spelled here, or
            // FileReader.ReadIBSymbols is given a file that does not exist.
            List<ContractInformation> contractInformation = FileReader.ReadIBSymbols("Resources/Data/SP500Sybols_InteractiveBrokers.csv");
            foreach (ContractInformation symbol in contractInformation)
            {
                string displayName = $"{symbol.Symbol} ({symbol.Exchange}) - Type: {symbol.Type}, Cur: {symbol.Currency}";
                Instrument instrument = new Instrument
                {
                    Id = symbol.Symbol,
                    Symbol = symbol.Symbol,
                    DisplayName = displayName,
                    FullLotSize = 1,
                    Tick = decimal.Parse("0.01", System.Globalization.CultureInfo.InvariantCulture),
                    PairDecimals = 2,
                    DataLists = new List<OHLCDataList>(),
                    CapitalizationOfBenchmarkInstrument = symbol.Capitalization,
                    ContractInformation = symbol,
                    BenchmarkInstrument = CommonContracts.ETFs.SPY,

                };
                portfolio.AddInstrument(instrument);
            }
        }

        /// <summary>
        /// Dataset mode: Broker is not set, so Update later refreshes the dataset list and the
        /// backtester portfolios instead of broker portfolios.
        /// </summary>
        internal void Initialize()
        {
            // Invoke runs the control changes synchronously on the UI thread, so the button, label
            // and search box are switched before the list and tree are filled.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtnNewDataSet.Visibility = Visibility.Visible;
                LblInstruments.Text = "Datasets";
                TbxSearch.Visibility = Visibility.Hidden;
            }));

            // Fills the list with datasets and hooks the list's selection handler, which broker
            // mode never attaches.
            PopulateInstruments();
            // Only backtester portfolios are shown, and PopulatePortfolioTree lists only their
            // dataset instruments.
            PopulatePortfolioTree(windowManipulator.GetBacktesterPortfolios());
            CommonInitActions();
        }

        private void CommonInitActions()
        {
            // The prompt depends only on whether at least one portfolio node exists.
            if (TVPortfolios.Items.Count > 0)
            {
                LblSelectPortfolio.Text = "Select a Portfolio or a DataSet to view detailed information.";
            }
            else
            {
                LblSelectPortfolio.Text = "You have to create a portfolio first before you can view anything here.";
            }

            // Registers this view as an observer, so each later Notify on the main data calls
            // Update.
            windowManipulator.ObserverMainData(this);
        }

        /// <summary>
        /// Rebuilds the list from the manipulator's full instrument set. Update calls it in dataset
        /// mode after every change.
        /// </summary>
        public void PopulateInstruments()
        {
            LbSymbols.Items.Clear();
            List<Instrument> instruments = windowManipulator.GetInstruments();

            foreach (Instrument instrument in instruments)
            {
                LbSymbols.Items.Add(instrument);
            }

            // Detaching before attaching keeps exactly one DatasetItemOnSelected subscription,
            // however many times this method runs.
            LbSymbols.SelectionChanged -= DatasetItemOnSelected;
            LbSymbols.SelectionChanged += DatasetItemOnSelected;
        }

        /// <summary>
        /// Clears the tree and adds one node per portfolio, with child nodes for the instruments
        /// that suit the portfolio's kind.
        /// </summary>
        private void PopulatePortfolioTree(List<Portfolio> portfolios)
        {
            TVPortfolios.Items.Clear();
            foreach (Portfolio portfolio in portfolios)
            {
                TreeViewItem portfolioTreeNode = CreatePortfolioTreeNode(portfolio);

                // Populate Instruments/Indicators
                if (portfolio.PortfolioBacktester)
                {
                    // Backtester portfolios show only dataset instruments, and their nodes are
                    // tagged with the instrument Id.
                    List<Instrument> instrumentsToDisplay = portfolio.Instruments.Where(x => x.IsDataSet).ToList();
                    foreach (Instrument instrument in instrumentsToDisplay)
                    {
                        TreeViewItem instrumentTreeNode = CreateInstrumentTreeNode(instrument.FullTitle, instrument.Id);
                        portfolioTreeNode.Items.Add(instrumentTreeNode);
                    }
                }
                else
                {
                    // Other portfolios show only non-dataset instruments, tagged with Symbol.
                    // ItemRemoveInstrumentOnClick therefore matches either field.
                    List<Instrument> instrumentsToDisplay = portfolio.Instruments.Where(x => !x.IsDataSet).ToList();
                    foreach (Instrument instrument in instrumentsToDisplay)
                    {
                        TreeViewItem instrumentTreeNode = CreateInstrumentTreeNode(instrument.FullTitle, instrument.Symbol);
                        portfolioTreeNode.Items.Add(instrumentTreeNode);
                    }
                }
                TVPortfolios.Items.Add(portfolioTreeNode);
            }
        }

        /// <summary>
        /// The node's Tag holds the portfolio Guid, which selection and instrument removal read
        /// back. The Delete item carries the Portfolio object itself in CommandParameter.
        /// </summary>
        private TreeViewItem CreatePortfolioTreeNode(Portfolio portfolio)
        {
            MenuItem deletePortfolioItem = new MenuItem();
            deletePortfolioItem.Header = "Delete";
            deletePortfolioItem.Click += ItemDeletePortfolioOnClick;
            deletePortfolioItem.CommandParameter = portfolio;
            var deletePortfolioContextMenu = new ContextMenu();
            deletePortfolioContextMenu.Items.Add(deletePortfolioItem);

            TreeViewItem portfolioTreeNode = new TreeViewItem();
            portfolioTreeNode.Header = portfolio.Name;
            portfolioTreeNode.Tag = portfolio.Id;
            portfolioTreeNode.ContextMenu = deletePortfolioContextMenu;
            portfolioTreeNode.Selected += PortfolioItemOnSelected;
            return portfolioTreeNode;
        }

        /// <summary>
        /// The Remove item's CommandParameter is the node itself, so the click handler can walk up
        /// from it to the portfolio node and read that node's tag.
        /// </summary>
        private TreeViewItem CreateInstrumentTreeNode(string title, object tag)
        {
            TreeViewItem instrumentTreeNode = new TreeViewItem();
            instrumentTreeNode.Header = title;
            instrumentTreeNode.Tag = tag;
            instrumentTreeNode.Selected += InstrumentItemOnSelected;

            // Context Menu
            MenuItem itemRemoveInstrument = new MenuItem();
            itemRemoveInstrument.Header = "Remove from Portfolio";
            itemRemoveInstrument.Click += ItemRemoveInstrumentOnClick;
            itemRemoveInstrument.CommandParameter = instrumentTreeNode;
            var instrumentContextMenu = new ContextMenu();
            instrumentContextMenu.Items.Add(itemRemoveInstrument);
            instrumentTreeNode.ContextMenu = instrumentContextMenu;

            return instrumentTreeNode;
        }

        /// <summary>
        /// Selected is a bubbling routed event, so selecting a child instrument node also fires
        /// this handler on its parent. The IsSelected check on the sender ignores those calls,
        /// because the parent node is not the selected one.
        /// </summary>
        private void PortfolioItemOnSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            var selectedItem = sender as TreeViewItem;
            if (selectedItem.IsSelected)
            {
                // The Guid cast relies on CreatePortfolioTreeNode having stored portfolio.Id in
                // Tag.
                Portfolio selectedPortfolio = windowManipulator.GetPortfolioById((Guid)selectedItem.Tag);
                SelectedPortfolio = selectedPortfolio;

                PanelInfo.Content = null;
                PanelInfo.Content = new CardPortfolioInfo(selectedPortfolio, Broker);

                // Every listed item is treated as an IInstrument and has its Add button enabled,
                // because a target portfolio now exists.
                foreach (var item in LbSymbols.Items)
                {
                    var instrument = (IInstrument)item;
                    instrument.AddToPortfButtonEnabled = true;
                }

                // Refresh regenerates the item views so that the changed button flags are shown.
                LbSymbols.Items.Refresh();
            }
        }

        /// <summary>
        /// Selecting an instrument node shows a CardDataSetInfo for it, with this view passed to
        /// the card.
        /// </summary>
        private void InstrumentItemOnSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            var selectedItem = sender as TreeViewItem;
            if (selectedItem.IsSelected)
            {
                // The tag is an Id for dataset nodes and a Symbol for others. The lookup is by Id,
                // and when it yields null the panel is left as it was.
                Instrument selectedInstrument = windowManipulator.GetInstrumentById((string)selectedItem.Tag);
                if (selectedInstrument != null)
                {
                    PanelInfo.Content = null;
                    PanelInfo.Content = new CardDataSetInfo(selectedInstrument, this);
                }
            }
        }

        /// <summary>
        /// The remove action is only taken when the clicked node has a TreeViewItem parent, which
        /// is the portfolio node whose Tag is the Guid. The child tag is the Id in backtester
        /// portfolios and the Symbol otherwise, so the instrument is removed by either, from the
        /// portfolio and from the database. Notify then triggers Update, which rebuilds the tree.
        /// </summary>
        private void ItemRemoveInstrumentOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                var treeViewItem = menuItem.CommandParameter as TreeViewItem;
                if (treeViewItem != null)
                {
                    ItemsControl itemsControlParent = Common.GetSelectedTreeViewItemParent(treeViewItem);
                    TreeViewItem parentNode = itemsControlParent as TreeViewItem;
                    if (parentNode != null)
                    {
                        Guid portfolioId = (Guid)parentNode.Tag;
                        Portfolio portfolio = windowManipulator.GetPortfolioById(portfolioId);

                        var instrumentId = (string)treeViewItem.Tag;
                        // The instrument is fetched before it is removed, so the database call
                        // still has the object. First throws InvalidOperationException if neither
                        // Id nor Symbol matches.
                        Instrument instrument = portfolio.Instruments.First(x => x.Id == instrumentId || x.Symbol == instrumentId);
                        // Removing by ticker and then by Id covers both kinds of tag used by
                        // PopulatePortfolioTree.
                        portfolio.RemoveInstrumentByTicker(instrumentId);
                        portfolio.RemoveInstrumentById(instrumentId);
                        windowManipulator.GetDatabase().RemoveInstrumentFromPortfolio(portfolio, instrument);
                        windowManipulator.GetMainData().Notify();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the portfolio both from the in-memory set and from the database. After deletion
        /// no portfolio is selected, so every Add button is disabled and SelectedPortfolio is
        /// cleared.
        /// </summary>
        private void ItemDeletePortfolioOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                var portfolio = menuItem.CommandParameter as Portfolio;
                if (portfolio != null)
                {
                    // Removing from memory and then from the database keeps the two in step. No
                    // Notify is raised here, unlike the instrument removal path.
                    windowManipulator.RemovePortfolioById(portfolio.Id);
                    windowManipulator.GetDatabase().RemovePortfolio(portfolio);
                    SelectedPortfolio = null;
                    PanelInfo.Content = null;
                    // With no portfolio selected, every Add button is turned off until another
                    // portfolio node is selected.
                    foreach (var item in LbSymbols.Items)
                    {
                        var instrument = (IInstrument)item;
                        instrument.AddToPortfButtonEnabled = false;
                    }

                    LbSymbols.Items.Refresh();

                }
            }
        }

        /// <summary>
        /// In broker mode the CSV dialog receives the broker and the manipulator, and otherwise
        /// only the manipulator. The await completes when the "RootDialog" host closes the dialog.
        /// </summary>
        private async void ShowDialogNewPortfolioFromCSV()
        {
            CardNewPortfolioFromCSV cardNewPortfolio;
            if(Broker != null)
            {
                cardNewPortfolio = new CardNewPortfolioFromCSV(Broker, windowManipulator);
            }
            else
            {
                cardNewPortfolio = new CardNewPortfolioFromCSV(windowManipulator);
            }

            await DialogHost.Show(cardNewPortfolio, "RootDialog");
        }

        /// <summary>
        /// Adds the instrument bound to the clicked row's button to the selected portfolio, within
        /// the configured size limit.
        /// </summary>
        private void AddSymbolToPortfolio_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedPortfolio != null)
            {
                // A full portfolio is rejected. With MaxPortfolioSize 10, a portfolio holding 10
                // instruments refuses the add, while one holding 9 accepts it and reaches 10.
                if (SelectedPortfolio.Instruments.Count >= windowManipulator.GetConfig().MaxPortfolioSize)
                {
                    CardConfirmation cardConfirmation = new CardConfirmation("Instrument was not added to the portfolio", $"Only {windowManipulator.GetConfig().MaxPortfolioSize} instrument portfolio is allowed for your account.", true);
                    // The dialog is shown without await, so the handler returns at once.
                    DialogHost.Show(cardConfirmation, "RootDialog");
                }
                else
                {
                    // The button's DataContext is the list item it belongs to, which is the
                    // Instrument to add.
                    Instrument selectedInstrument = ((Button)sender).DataContext as Instrument;
                    SelectedPortfolio.AddInstrument(selectedInstrument);
                    // The change is applied in memory and persisted, then Notify triggers Update
                    // to rebuild the tree with the new child.
                    windowManipulator.GetDatabase().AddInstrumentToPortfolio(SelectedPortfolio, selectedInstrument);
                    windowManipulator.GetMainData().Notify();
                }
            }
        }

        private void BtnNewEmptyPortfolio_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialogAddPortfolio();
        }

        private void BtnNewPortfolioFromCSV_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialogNewPortfolioFromCSV();
        }

        /// <summary>
        /// The broker-aware constructor is used in broker mode and the parameterless one in dataset
        /// mode.
        /// </summary>
        private async void ShowDialogAddPortfolio()
        {
            CardNewPortfolio cardNewPortfolio;
            if(Broker != null)
            {
                cardNewPortfolio = new CardNewPortfolio(Broker);
            }
            else
            {
                cardNewPortfolio = new CardNewPortfolio();
            }

            await DialogHost.Show(cardNewPortfolio, "RootDialog");
        }

        /// <summary>
        /// Observer callback registered in CommonInitActions. Broker being null marks dataset mode,
        /// which also reloads the dataset list.
        /// </summary>
        public void Update()
        {
            if (Broker != null)
            {
                PopulatePortfolioTree(windowManipulator.GetPortfolios(Broker.BrokerId));
            }
            else
            {
                PopulateInstruments();
                PopulatePortfolioTree(windowManipulator.GetBacktesterPortfolios());
            }
        }

        private void BtnNewDataSet_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialogAddDataset();
        }

        /// <summary>
        /// The button's DataContext is the dataset row. The field keeps it until the confirmation
        /// card calls DeleteDataset.
        /// </summary>
        private void MenuItemDeleteDataset_OnClick(object sender, RoutedEventArgs e)
        {
            InstrumentToDelete = ((Button)sender).DataContext as Instrument;
            CardConfirmation confirmationCard = new CardConfirmation("Are you sure you want to delete this Dataset?", "This action cannot be undone.", DeleteDataset, null);
            DialogHost.Show(confirmationCard, "RootDialog");
        }

        /// <summary>
        /// Removes the dataset from the manipulator, the database and each backtester portfolio.
        /// The info panel is cleared only when it is showing that same dataset.
        /// </summary>
        private void DeleteDataset()
        {
            if (InstrumentToDelete != null)
            {
                windowManipulator.RemoveInstrumentById(InstrumentToDelete.Id);
                windowManipulator.GetDatabase().RemoveInstrument(InstrumentToDelete);
                foreach (Portfolio portfolio in windowManipulator.GetBacktesterPortfolios())
                {
                    portfolio.RemoveInstrumentById(InstrumentToDelete.Id);
                }
                if (PanelInfo.Content is CardDataSetInfo selectedInstrumentCard)
                {
                    if(selectedInstrumentCard.Instrument.Id == InstrumentToDelete.Id)
                    {
                        PanelInfo.Content = null;
                    }
                }
            }
            // Reset and Notify run even when nothing was pending, so the views are rebuilt either
            // way.
            InstrumentToDelete = null;
            windowManipulator.GetMainData().Notify();
        }

        /// <summary>
        /// Fires on list selection in dataset mode and shows the chosen dataset's card. A cleared
        /// selection yields null and leaves the panel unchanged.
        /// </summary>
        private void DatasetItemOnSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            Instrument selectedInstrument = LbSymbols.SelectedItem as Instrument;
            if(selectedInstrument != null)
            {
                PanelInfo.Content = null;
                PanelInfo.Content = new CardDataSetInfo(selectedInstrument, this);
            }
        }

        private async void ShowDialogAddDataset()
        {
            var cardNewDataset = new CardNewDataset(windowManipulator.GetLog());
            await DialogHost.Show(cardNewDataset, "RootDialog");
        }

        /// <summary>
        /// A non-empty query with connectivity starts a broker search that reports back through
        /// SearchCallback. An empty query, or no connection, reloads the full broker instrument
        /// list.
        /// </summary>
        private void OnSearch(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var query = TbxSearch.Text;

            if (!String.IsNullOrEmpty(query) && Common.CheckForInternetConnection())
            {
                Broker.APIInterface.SearchInstruments(SearchCallback, query);
            }
            else
            {
                List<Instrument> instruments = Broker.APIInterface.GetInstruments();
                LbSymbols.Items.Clear();
                foreach (Instrument instrument in instruments)
                {
                    // Add buttons are enabled only when a portfolio is already selected, matching
                    // PortfolioItemOnSelected.
                    if(SelectedPortfolio != null)
                    {
                        instrument.AddToPortfButtonEnabled = true;
                    }
                    LbSymbols.Items.Add(instrument);
                }
            }
        }

        /// <summary>
        /// Replaces the list with the search results and enables their Add buttons when a portfolio
        /// is selected.
        /// </summary>
        private void SearchCallback(List<Instrument> searchResults)
        {
            LbSymbols.Items.Clear();
            foreach (Instrument instrument in searchResults)
            {
                if(SelectedPortfolio != null)
                {
                    instrument.AddToPortfButtonEnabled = true;
                }
                LbSymbols.Items.Add(instrument);
            }
        }

        public delegate Point GetPosition(IInputElement element);
    }
}
