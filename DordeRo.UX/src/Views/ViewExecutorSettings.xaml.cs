/*
 * Code-behind for the settings panel of one executor. It fills the broker, portfolio, timeframe
 * and strategy-vendor choices, writes stored settings for this executor's index back into the
 * controls, and on Start turns the controls into an ExecutorSettings and starts the executor with
 * log and chart views. Initialize must run before the panel is used, because it sets ExecutorView,
 * which the broker handler and PopulatePortfolios read. The controls are the shared state:
 * ReadSettingsFromUI and CollectSettings read them, the stored settings fill them, and
 * TryEnableStartButton re-checks them after edits. Strategy objects are cloned from the vendors
 * into SupportedStrategies and found there by Id when list items are checked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using DordeRo.UX.CustomControls.Cards;
using DordeRo.UX.Domain;
using log4net;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.Views
{
    public partial class ViewExecutorSettings : ExecutorSettingsControl, IObserver
    {
        #region Props
        /// <summary>
        /// The view that owns this panel. Its ActiveBroker, executor, chart, log tab and position
        /// monitor are all reached through it, so Initialize must set it before any handler here
        /// uses it.
        /// </summary>
        public ViewExecutor ExecutorView { get; set; }
        /// <summary>
        /// Holds clones of the strategies of every vendor together in one list, looked up by Id. It
        /// is created empty here so that the Clear in PopulateStrategyVendors never meets null.
        /// </summary>
        public List<VelteTec> SupportedStrategies { get; set; }
        /// <summary>
        /// Used as the suffix of the stored-settings key, so each executor keeps separate saved
        /// settings; for example, index 2 uses the key "ExecutorSettings_2".
        /// </summary>
        public int ExecutorIndex { get; set; }
        #endregion

        public ViewExecutorSettings()
        {
            InitializeComponent();
            // Hands the concrete buttons to the base control's StartButton and StopButton
            // properties so the shared base type can work with them.
            this.StartButton = this.BtnStart;
            this.StopButton = this.BtnStop;
            this.WindowManipulator = new MainWindowManipulator(); 
            this.SupportedStrategies = new List<VelteTec>();
        }

        /// <summary>
        /// ExecutorView is set first because CbxBrokers_OnSelectionChanged and PopulatePortfolios
        /// read it. Defaults are filled before ReadSettingsFromUI reads the controls, and the
        /// stored values are applied last, so they replace both the defaults and the sample account
        /// id written by the broker handler.
        /// </summary>
        internal void Initialize(ViewExecutor executorView, int executorIndex)
        {
            this.ExecutorView = executorView;
            this.ExecutorIndex = executorIndex; 
            this.CbxBrokers.DisplayMemberPath = "DisplayName";
            this.CbxBrokers.ItemsSource = WindowManipulator.GetSupportedBrokers();
            this.CbxBrokers.SelectedIndex = 0;

            // The base-currency combo offers two codes and starts on the first; the stored value
            // replaces it further down.
            this.CbxKrakenBaseCurrency.ItemsSource = new List<string>() { "EUR", "USD" };
            this.CbxKrakenBaseCurrency.SelectedIndex = 0;

            //Populate default times
            this.TpMarketOpenTime.SelectedTime = new DateTime(2018, 9, 13, 9, 30, 0);
            this.TpTradingStartTime.SelectedTime = new DateTime(2018, 9, 13, 9, 31, 0);
            this.TpMarketCloseTime.SelectedTime = new DateTime(2018, 9, 13, 16, 0, 0);
            this.TpExecTime.SelectedTime = new DateTime(2018, 9, 13, 10, 30, 0);

            this.TpTimeAfterMarketOpen.SelectedTime = new DateTime(2018, 9, 13, 9, 31, 0);
            this.TpTimeBeforeMarketClose.SelectedTime = new DateTime(2018, 9, 13, 15, 45, 0);

            // Default output folder on the user's desktop, kept only until the stored
            // ExecutionLogOutput replaces it at the end of this method.
            this.TbxOutputLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Execution outputs");

            //Populate timeframes
            this.CbxTimeframes.ItemsSource = Common.GetSupportedTimeframesList();
            this.CbxTimeframes.SelectedItem = Timeframes.D;

            // PopulateStrategyVendors selects the first vendor, which fills the strategy list.
            // TryEnableStartButton then sets Start's enabled state from the margin box, the
            // timeframe and the portfolio.
            PopulateStrategyVendors();
            TryEnableStartButton();

            //Hide the running buttons because execution is not running
            this.PanelExeuctorRunningBtns.Visibility = Visibility.Collapsed;
            this.BtnCustomVendorAction.Visibility = Visibility.Visible;

            //Attach to portfolio changes
            this.WindowManipulator.GetMainData().Attach(this);


            //Populate values from stored settings
            ExecutorSettings s = ReadSettingsFromUI();
            // The settings just read from the controls are passed along with a key built from
            // ExecutorIndex, and the returned settings are written back into every control below.
            s = SettingsService.LoadSettingsConfig($"ExecutorSettings_{this.ExecutorIndex}", s);

            this.TbxAccountId.Text = s.AccountId;
            this.TbxAPIKey.Text = s.APIKey;
            this.TbxAPISecret.Text = s.APISecret;
            this.CbxKrakenBaseCurrency.SelectedValue = s.KrakenBaseCurrency;
            // Formatted with the invariant culture to match the invariant double.Parse in
            // ReadSettingsFromUI, so a value such as 1500.5 keeps its dot whatever the system
            // locale.
            this.TbxMarginMaintenanceBalance.Text = s.MarginMaintenanceBalance.ToString(CultureInfo.InvariantCulture);
            this.CkbReexecute.IsChecked = s.ReexecuteAfterFullClose;
            this.RbExecOnNewBar.IsChecked = s.ExecuteOnNewBar;
            this.RbExecOnFirstData.IsChecked = s.ExecuteOnNewData;
            this.RbExecAtGivenTime.IsChecked = s.ExecuteAtGivenTime;
            this.RbEveryXSecs.IsChecked = s.ExecuteEveryXSecs;
            this.TbxExecuteEveryXSecs.Text = s.ExecuteEverySecs.ToString();
            this.TpExecTime.SelectedTime = s.ExecTime;


            this.TpMarketOpenTime.SelectedTime = s.MarketOpenTime;
            this.TpMarketCloseTime.SelectedTime = s.MarketCloseTime;
            this.RbIndexCurrent.IsChecked = s.UseCurrentBarAs0Index;
            this.TglAfterHoursTradingEnabled.IsChecked = s.AfterHoursSignalGenEnabled;
            this.TbxOutputLocation.Text = s.ExecutionLogOutput;
            this.CkbUseLocalDB.IsChecked = s.ReadHistoricalFromLocalDB;
            this.CkbCacheToDB.IsChecked = s.CacheHistoricalToLocalDB;
            // Only the time of day is kept for these two pickers. Adding the stored TimeSpan to
            // the earliest DateTime date rebuilds a value the picker can show; for example, 15:45
            // becomes 15:45 on that date, and ReadSettingsFromUI later takes back only TimeOfDay.
            this.TpTimeBeforeMarketClose.SelectedTime = new DateTime(1, 1, 1) + s.TimeBeforeMarketCloseToExecActions;
            this.TpTimeAfterMarketOpen.SelectedTime = new DateTime(1, 1, 1) + s.TimeAfterMarketOpenToExecActions;
            this.TpTradingStartTime.SelectedTime = s.TradingStartTime;
            this.TglAfterMarketOpenActionsEnabled.IsChecked = s.AfterMarketOpenActionsEnabled;
            this.TglBeforeMarketCloseActionsEnabled.IsChecked = s.BeforeMarketCloseActionsEnabled;
            this.TglDetailedSymbolLogs.IsChecked = s.DetailedSymbolLogsEnabled;
            this.TglSendEmails.IsChecked = s.SendNotificationEmails;
            this.Tgl24hmarket.IsChecked = s.MarketOpen24Hours;
            this.TglIgnoreBadTicks.IsChecked = s.IgnoreBadTicks;
            this.TglDupCheckEnabled.IsChecked = s.DuplicateTradeCheckEnabled;
        }

        #region Helpers
        /// <summary>
        /// Builds the settings from the controls in one object initializer. Any failure discards
        /// every value read and returns a new ExecutorSettings instead: double.Parse throwing on an
        /// empty margin box, SelectedValue.ToString throwing with no currency selected, int.Parse
        /// throwing on a bad interval, or SelectedTime.Value throwing on a cleared picker.
        /// </summary>
        private ExecutorSettings ReadSettingsFromUI()
        {
            try
            {
                ExecutorSettings s = new ExecutorSettings()
                {
                    AccountId = this.TbxAccountId.Text,
                    APIKey = this.TbxAPIKey.Text,
                    APISecret = this.TbxAPISecret.Text,
                    KrakenBaseCurrency = this.CbxKrakenBaseCurrency.SelectedValue.ToString(),
                    MarginMaintenanceBalance = double.Parse(TbxMarginMaintenanceBalance.Text, CultureInfo.InvariantCulture),
                    ReexecuteAfterFullClose = this.CkbReexecute.IsChecked.GetValueOrDefault(),
                    ExecuteOnNewBar = RbExecOnNewBar.IsChecked.GetValueOrDefault(),
                    ExecuteOnNewData = RbExecOnFirstData.IsChecked.GetValueOrDefault(),
                    ExecuteAtGivenTime = RbExecAtGivenTime.IsChecked.GetValueOrDefault(),
                    ExecuteEveryXSecs = this.RbEveryXSecs.IsChecked.GetValueOrDefault(),
                    ExecuteEverySecs = int.Parse(this.TbxExecuteEveryXSecs.Text),
                    ExecTime = this.TpExecTime.SelectedTime,
                    MarketOpenTime = this.TpMarketOpenTime.SelectedTime,
                    MarketCloseTime = this.TpMarketCloseTime.SelectedTime,
                    UseCurrentBarAs0Index = this.RbIndexCurrent.IsChecked.GetValueOrDefault(),
                    AfterHoursSignalGenEnabled = this.TglAfterHoursTradingEnabled.IsChecked.GetValueOrDefault(),
                    ExecutionLogOutput = this.TbxOutputLocation.Text,
                    ReadHistoricalFromLocalDB = this.CkbUseLocalDB.IsChecked.GetValueOrDefault(),
                    CacheHistoricalToLocalDB = this.CkbCacheToDB.IsChecked.GetValueOrDefault(),
                    TimeBeforeMarketCloseToExecActions = this.TpTimeBeforeMarketClose.SelectedTime.Value.TimeOfDay, 
                    TimeAfterMarketOpenToExecActions = this.TpTimeAfterMarketOpen.SelectedTime.Value.TimeOfDay,
                    TradingStartTime = this.TpTradingStartTime.SelectedTime, 
                    AfterMarketOpenActionsEnabled = this.TglAfterMarketOpenActionsEnabled.IsChecked.GetValueOrDefault(),
                    BeforeMarketCloseActionsEnabled = this.TglBeforeMarketCloseActionsEnabled.IsChecked.GetValueOrDefault(),
                    DetailedSymbolLogsEnabled = this.TglDetailedSymbolLogs.IsChecked.GetValueOrDefault(),
                    SendNotificationEmails = this.TglSendEmails.IsChecked.GetValueOrDefault(),
                    MarketOpen24Hours = this.Tgl24hmarket.IsChecked.GetValueOrDefault()
                    , IgnoreBadTicks = this.TglIgnoreBadTicks.IsChecked.GetValueOrDefault()
                    ,DuplicateTradeCheckEnabled = this.TglDupCheckEnabled.IsChecked.GetValueOrDefault()

                };

                return s;
            }
            catch (Exception)
            {
                return new ExecutorSettings();
            }
        }

        /// <summary>
        /// Start is enabled only when the margin box parses as a number, a timeframe is chosen and
        /// a portfolio is chosen; for example, a margin of "abc" keeps it disabled. The interval
        /// box is not checked here; BtnStart_OnClick checks it.
        /// </summary>
        private void TryEnableStartButton()
        {
            if (Common.TryParseDoubleNullable(TbxMarginMaintenanceBalance.Text) != null &&
               CbxTimeframes.SelectedIndex != -1 &&
               CbxPortfolio.SelectedIndex != -1)
            {
                this.BtnStart.IsEnabled = true;
            }
            else
            {
                this.BtnStart.IsEnabled = false;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Each check runs before any view or executor is touched. A non-integer interval,
        /// incomplete vendor or strategy settings, or a full portfolio each return early with
        /// nothing started.
        /// </summary>
        private void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            int everySecs;
            // For example, "30" passes, while "30.5" or an empty box fails and shows the dialog.
            if (!int.TryParse(this.TbxExecuteEveryXSecs.Text, out everySecs))
            {
                CardConfirmation secsCard = new CardConfirmation("Invalid execution interval.",
                    "Enter a whole number of seconds and try again.", true);
                DialogHost.Show(secsCard, "RootDialog");
                return;
            }
            // One LogMessenger feeds the settings, the log card and the chart, so all three report
            // into the same log.
            LogMessenger log = new LogMessenger("Executor");
            ExecutorSettings executorSettings = this.CollectSettings(log);
            if (executorSettings == null)
            {
                return;
            }

            // A portfolio is accepted only while its instrument count is below MaxPortfolioSize;
            // with a limit of 10, 9 instruments pass and 10 are rejected.
            if (executorSettings.Portfolio.Instruments.Count >= this.WindowManipulator.GetConfig().MaxPortfolioSize)
            {
                CardConfirmation card = new CardConfirmation("Portfolio size limit reached.",
                    $"Only {this.WindowManipulator.GetConfig().MaxPortfolioSize} instrument portfolio is allowed for your account. Remove some instruments from the portfolio and try again.", true);
                DialogHost.Show(card, "RootDialog");
                return;
            }
            //Initialize the log
            CardLog cardLog = new CardLog();
            cardLog.Initialize(log);
            executorSettings.Log = log;

            //Initialize the Log View
            this.ExecutorView.TabLog.IsEnabled = true;
            this.ExecutorView.TabLog.Content = cardLog;

            //Initialize the Chart View
            this.ExecutorView.TabPriceCharts.IsEnabled = true;            
            this.ExecutorView.ViewChart.InitializeExecutor(log);

            // Update all historical trades to chart
            List<ExecutorTrade> historical = WindowManipulator.GetDatabase().GetHistoricalTrades(executorSettings.Portfolio.Instruments, executorSettings.Strategies);
            this.ExecutorView.ViewChart.UpdateTradesList(historical.Select(x => (ITrade)x));

            // Start execution
            this.ExecutorView.Executor.Execute(log, this.ExecutorView.ViewChart, this.ExecutorView.CardPositionMonitor);
            this.BtnStop.IsEnabled = true;
            this.PanelExeuctorRunningBtns.Visibility = Visibility.Visible;
            this.BtnStart.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Releasing a key in this box re-checks whether Start may be enabled.
        /// </summary>
        private void PwdExecutor_OnKeyUp(object sender, KeyEventArgs e)
        {
            TryEnableStartButton();
        }

        private void CbxKrakenBaseCurrency_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Sets ActiveBroker before calling PopulatePortfolios, because that method reads it to
        /// load this broker's portfolios. Each case shows either the account box or the key and
        /// secret boxes with their labels, and only the key-and-secret case shows the base-currency
        /// combo. The two account cases also overwrite the account box with a sample id, replacing
        /// what the user typed.
        /// </summary>
        private void CbxBrokers_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Broker activeBroker = this.CbxBrokers.SelectedItem as Broker;
            this.ExecutorView.ActiveBroker = activeBroker;

            PopulatePortfolios();
            // A broker id with no case here leaves the visibility of all these controls as it was.
            switch (activeBroker.BrokerId)
            {
                case BrokerIds.OANDA:
                    this.TbxAccountId.Text = "U1234567";
                    this.TbxAccountId.Visibility = Visibility.Visible;
                    this.TbxAPIKey.Visibility = Visibility.Collapsed;
                    this.TbxAPISecret.Visibility = Visibility.Collapsed;

                    this.CbxKrakenBaseCurrency.Visibility = Visibility.Collapsed;
                    this.LblKrakenBaseCurrency.Visibility = Visibility.Collapsed;


                    this.LblAccount.Visibility = Visibility.Visible;
                    this.LblAPIKey.Visibility = Visibility.Collapsed;
                    this.LblAPISecret.Visibility = Visibility.Collapsed;


                    break;
                    case BrokerIds.InteractiveBrokers:
                    this.TbxAccountId.Text = "000-000-0000000-000";
                    this.TbxAccountId.Visibility = Visibility.Visible;
                    this.TbxAPIKey.Visibility = Visibility.Collapsed;
                    this.TbxAPISecret.Visibility = Visibility.Collapsed;

                    this.LblAccount.Visibility = Visibility.Visible;
                    this.LblAPIKey.Visibility = Visibility.Collapsed;
                    this.LblAPISecret.Visibility = Visibility.Collapsed;

                    this.CbxKrakenBaseCurrency.Visibility = Visibility.Collapsed;
                    this.LblKrakenBaseCurrency.Visibility = Visibility.Collapsed;
                    break;
                    case BrokerIds.Kraken:
                    this.TbxAccountId.Visibility = Visibility.Collapsed;
                    this.TbxAPIKey.Visibility = Visibility.Visible;
                    this.TbxAPISecret.Visibility = Visibility.Visible;

                    this.LblAccount.Visibility = Visibility.Collapsed;
                    this.LblAPIKey.Visibility = Visibility.Visible;
                    this.LblAPISecret.Visibility = Visibility.Visible;

                    this.CbxKrakenBaseCurrency.Visibility = Visibility.Visible;
                    this.LblKrakenBaseCurrency.Visibility = Visibility.Visible;
                    break;

            }
        }

        /// <summary>
        /// The IObserver callback for the main data this panel attached to in Initialize; it only
        /// rebuilds the portfolio list.
        /// </summary>
        public void Update()
        {
            PopulatePortfolios();
        }

        /// <summary>
        /// Does nothing until a broker is active. Otherwise it reloads that broker's portfolios,
        /// shows each Description, uses Id as the selected value (which CollectSettings casts to
        /// Guid), selects the first one and re-checks Start.
        /// </summary>
        private void PopulatePortfolios()
        {
            if (this.ExecutorView.ActiveBroker != null)
            {
                this.CbxPortfolio.DisplayMemberPath = "Description";
                this.CbxPortfolio.SelectedValuePath = "Id";                
                this.CbxPortfolio.ItemsSource = WindowManipulator.GetPortfolios(
                                                                    this.ExecutorView.ActiveBroker.BrokerId);
                this.CbxPortfolio.SelectedIndex = 0;
                TryEnableStartButton();
            }
        }
        #endregion

        #region Long Term Improvement
        /// <summary>
        /// Works on copies. Each vendor is cloned, and each strategy of the cloned vendors is
        /// cloned again into SupportedStrategies, so settings edited in this panel go to these
        /// copies. Setting SelectedIndex to 0 after ItemsSource picks the first vendor.
        /// </summary>
        public void PopulateStrategyVendors()
        {
            List<IStrategyVendor> vendors = this.WindowManipulator.GetStrategyVendors();

            // Create a clone of the strategy vendors as not to manipulate 
            //  the settings controls in the strategy vendors while tweaking it in the main app
            List<IStrategyVendor> clonedVendors = new List<IStrategyVendor>();
            foreach (IStrategyVendor vendor in vendors)
            {
                clonedVendors.Add(vendor.Clone());
            }

            this.CbxStrategyVendor.ItemsSource = clonedVendors;
            this.CbxStrategyVendor.DisplayMemberPath = "DisplayName";
            this.CbxStrategyVendor.SelectedValuePath = "DisplayName";
            this.CbxStrategyVendor.SelectedIndex = 0;

            // Cleared before refilling so a repeat call does not add each strategy twice.
            // Strategies from all vendors share this one list, so Ids must differ across vendors
            // as well for each lookup to find a single match.
            this.SupportedStrategies.Clear();
            foreach (IStrategyVendor vendor in clonedVendors)
            {
                foreach (VelteTec strategy in vendor.Strategies)
                {
                    SupportedStrategies.Add(strategy.Clone());
                }
            }
        }

        /// <summary>
        /// Passes the click straight to the executor's PerformCustomVendorAction.
        /// </summary>
        private void BtnCustomVendorAction_OnClick(object sender, RoutedEventArgs e)
        {
            this.ExecutorView.Executor.PerformCustomVendorAction();
        }
        #endregion

        /// <summary>
        /// Gathers the full settings for a run. It reads the portfolio by the selected Guid, the
        /// timeframe, the active broker, the vendor's global settings and each checked strategy's
        /// settings, then the control values from ReadSettingsFromUI. A null return means some
        /// vendor or strategy settings were incomplete, and BtnStart_OnClick stops there.
        /// </summary>
        public override ExecutorSettings CollectSettings(LogMessenger log)
        {           
            // The unboxing cast needs a selected portfolio; TryEnableStartButton keeps Start
            // disabled while none is chosen.
            Portfolio portfolio = this.WindowManipulator.GetPortfolioById((Guid) this.CbxPortfolio.SelectedValue);
            // The "as Timeframes?" cast gives null when nothing is selected, and the later cast to
            // Timeframes needs a value, which Start's enabling rule also demands.
            Timeframes? timeframe = this.CbxTimeframes.SelectedItem as Timeframes?;

            List<VelteTec> strategies = new List<VelteTec>();            
            Broker broker = this.ExecutorView.ActiveBroker;
            IStrategyVendor vendor = this.CbxStrategyVendor.SelectedItem as IStrategyVendor;

            if (vendor != null)
            {
                // Were vendor settings changed?
                vendor.CollectSettings();
                if (vendor.GlobalStrategySettings == null)
                {
                    // If settings are not complete, return empty (error is sent from the vendor)
                    return null;
                }
            }            

            // Figure out which strategies are enabled

            foreach (SelectableViewModel item in this.ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    // The Ids come from list items built in CbxStrategyVendor_OnSelectionChanged
                    // and are matched against SupportedStrategies. SingleOrDefault throws
                    // InvalidOperationException when two strategies share an Id.
                    VelteTec strategy = this.SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                    strategy.CollectSettings();
                    if (strategy.StrategySettings == null)
                    {
                        // If settings are not complete, return empty (error is sent from the strategy)
                        return null;
                    }

                    // Links the strategy to the vendor copy selected in this panel.
                    strategy.StrategyVendor = vendor;
                                        
                    strategies.Add(strategy);
                }
            }                       

            ExecutorSettings settings = this.ReadSettingsFromUI();
            settings.Log = log;
            settings.ChartView = ExecutorView.ViewChart;
            settings.Broker = broker;
            settings.Portfolio = portfolio;
            settings.Strategies = strategies;
            settings.MainTimeframe = (Timeframes)timeframe;
            settings.StrategyVendor = vendor;

            // Reading historical data from the local database turns caching to it off, whatever
            // its checkbox says; with both boxes checked, the result is read true and cache false.
            if(settings.ReadHistoricalFromLocalDB)
            {
                settings.CacheHistoricalToLocalDB = false;
            }

            return settings;
        }

        #region Events
        /// <summary>
        /// The 24-hour toggle locks the open, close and trading-start pickers while it is on and
        /// unlocks them when it is off. Their values are left unchanged and are still read into the
        /// settings.
        /// </summary>
        private void Tgl24hmarket_Checked(object sender, RoutedEventArgs e)
        {
            this.TpMarketOpenTime.IsEnabled = false;
            this.TpMarketCloseTime.IsEnabled = false;
            this.TpTradingStartTime.IsEnabled = false;
        }

        private void Tgl24hmarket_Unchecked(object sender, RoutedEventArgs e)
        {
            this.TpMarketOpenTime.IsEnabled = true;
            this.TpMarketCloseTime.IsEnabled = true;
            this.TpTradingStartTime.IsEnabled = true;
        }

        /// <summary>
        /// Each action toggle enables its own time picker only while it is checked.
        /// </summary>
        private void TglAfterMarketOpenActionsEnabled_Checked(object sender, RoutedEventArgs e)
        {
            this.TpTimeAfterMarketOpen.IsEnabled = true;
        }

        private void TglAfterMarketOpenActionsEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            this.TpTimeAfterMarketOpen.IsEnabled = false;
        }

        private void TglBeforeMarketCloseActionsEnabled_Checked(object sender, RoutedEventArgs e)
        {
            this.TpTimeBeforeMarketClose.IsEnabled = true;
        }

        private void TglBeforeMarketCloseActionsEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            this.TpTimeBeforeMarketClose.IsEnabled = false;
        }

        private void CbxTimeframes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableStartButton();
        }

        /// <summary>
        /// Stops the executor and restores the idle layout set up in Initialize: Stop disabled,
        /// running panel collapsed, Start visible.
        /// </summary>
        private void BtnStop_OnClick(object sender, RoutedEventArgs e)
        {
            this.ExecutorView.Executor.StopExecution();
            this.BtnStop.IsEnabled = false;
            this.PanelExeuctorRunningBtns.Visibility = Visibility.Collapsed;
            this.BtnStart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A key handler that only re-checks whether Start may be enabled.
        /// </summary>
        private void Validate(object sender, KeyEventArgs e)
        {
            TryEnableStartButton();
        }

        /// <summary>
        /// Rejects any typed text that contains a character other than a digit, a dot or a minus;
        /// "7" and "-" pass, while "a" or "," is blocked. It checks each input on its own, not the
        /// whole value, so "1.2.3" can still be typed and the parse checks elsewhere still apply.
        /// </summary>
        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Rebuilds the strategy settings panel from scratch on every check, adding the settings
        /// control of each selected strategy in list order. A shared Id makes SingleOrDefault
        /// throw, which the catch turns into a dialog for that item while the loop goes on.
        /// </summary>
        private void Strategy_OnChecked(object sender, RoutedEventArgs e)
        {
            this.StrategySettings.Items.Clear();
            foreach (SelectableViewModel item in this.ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    try
                    {                        
                        VelteTec strat = this.SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);                        
                        this.StrategySettings.Items.Add(strat.StrategySettingsControl);
                    }
                    catch (InvalidOperationException)
                    {
                        CardConfirmation card = new CardConfirmation("Multiple strategies with the same ID",
                            "Cannot load strategy settings veiw. Seems like you have multiple strategies loaded that use the same ID: " +
                            item.IdString + ". Please change the ID of the strategy so that it would be UNIQUE and relaunch DordeRo.", true);
                        DialogHost.Show(card, "RootDialog");
                    }
                }
            }
        }

        /// <summary>
        /// Switching vendor clears both settings panels, shows the vendor's global settings control
        /// and lists its strategies unselected, using the first letter of each strategy name as
        /// Code.
        /// </summary>
        private void CbxStrategyVendor_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IStrategyVendor vendor = this.CbxStrategyVendor.SelectedItem as IStrategyVendor;
            if (vendor != null)
            {
                // Populate global settings for the vendor
                VelteTecSettingsControl settings = vendor.GlobalStrategySettingsControl;
                this.StrategySettings.Items.Clear();
                this.VendorSettings.Items.Clear();
                this.VendorSettings.Items.Add(settings);
                                
                // Populate supported strategies
                List<SelectableViewModel> strategies = new List<SelectableViewModel>();
                foreach (VelteTec strategy in vendor.Strategies)
                {
                    strategies.Add(new SelectableViewModel()
                    {
                        IsSelected = false,
                        Name = strategy.StrategyName,
                        Description = "VelteTec",
                        IdString = strategy.Id,
                        Code = strategy.StrategyName.First()
                    });
                }

                this.ListStrategies.ItemsSource = strategies;

                // Check if we need to use our own execute button - It will bypass strategies settings
                if (vendor.CustomActionButtonName != null)
                {
                    this.BtnCustomVendorAction.Content = vendor.CustomActionButtonName;
                }
                else
                {
                    this.BtnCustomVendorAction.Visibility = Visibility.Hidden;
                }
            }            
        }

        /// <summary>
        /// Opens the folder picker and puts the chosen path in the box, with the caret at the end
        /// so the tail of a long path stays visible.
        /// </summary>
        private void TbxOutputLocation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string path = Common.OpenFolderSelectorDlg();
            this.TbxOutputLocation.Text = path;
            this.TbxOutputLocation.CaretIndex = path.Length; //Place cursor at the end of the string. 
        }

        /// <summary>
        /// Forwards the click to the executor's ReinitSettings, passing true.
        /// </summary>
        private void BtnTransmitSettings_Click(object sender, RoutedEventArgs e)
        {
            this.ExecutorView.Executor.ReinitSettings(true);
        }

        /// <summary>
        /// Each execution-mode radio shows only what its mode needs: the seconds label and box for
        /// the interval mode, and the time picker for the given-time mode. Hidden keeps the layout
        /// from shifting.
        /// </summary>
        private void RbExecuteEveryXSeconds_Checked(object sender, RoutedEventArgs e)
        {
            this.LblEveryXSecs.Visibility = Visibility.Visible;
            this.TbxExecuteEveryXSecs.Visibility = Visibility.Visible;
            this.TpExecTime.Visibility = Visibility.Hidden;
        }

        private void RbExecOnNewBar_Checked(object sender, RoutedEventArgs e)
        {
            this.LblEveryXSecs.Visibility = Visibility.Hidden;
            this.TbxExecuteEveryXSecs.Visibility = Visibility.Hidden;
            this.TpExecTime.Visibility = Visibility.Hidden;
        }

        private void RbExecOnFirstData_Checked(object sender, RoutedEventArgs e)
        {
            this.LblEveryXSecs.Visibility = Visibility.Hidden;
            this.TbxExecuteEveryXSecs.Visibility = Visibility.Hidden;
            this.TpExecTime.Visibility = Visibility.Hidden;
        }

        private void RbExecAtGivenTime_Checked(object sender, RoutedEventArgs e)
        {
            this.LblEveryXSecs.Visibility = Visibility.Hidden;
            this.TbxExecuteEveryXSecs.Visibility = Visibility.Hidden;
            this.TpExecTime.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
