/*
 * Builds the settings for a portfolio backtest from the panel's controls, runs it on a background
 * worker and adds the outcome as a new results tab in the parent view. Initialize fills the
 * portfolio and vendor combos and registers the view as an observer, so Update refreshes the
 * portfolio list when main data changes. Choosing a vendor lists its strategies, and checking
 * strategies puts cloned strategies and their settings controls on screen. Start turns the
 * controls into a BacktesterSettings on the UI thread and passes it to the worker, whose DoWork
 * marshals every UI change through the dispatcher. Initialize must run before any handler that
 * uses windowManipulator.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using static DordeRo.Domain.Helpers.Constants;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Domain;
using DordeRo.UX.Helpers;
using Colors = DordeRo.Domain.Helpers.Constants.Colors;

#endregion

namespace DordeRo.UX.Views
{
    /// <summary>
    ///     Interaction logic for ViewPortfolioOptimizerSettings.xaml
    /// </summary>
    public partial class ViewPortfolioOptimizerSettings : BacktesterSettingsControl, IObserver
    {
        /// <summary>
        /// Counts Start clicks and numbers result tabs: it is incremented before each run and read
        /// when that run's tab header is built.
        /// </summary>
        private int Iteration;

        /// <summary>
        /// Stays null until Initialize creates it. Portfolio, vendor, broker and main-window
        /// lookups all go through it.
        /// </summary>
        private MainWindowManipulator windowManipulator;

        /// <summary>
        /// Keyed by strategy Id string. Holds the clones whose settings controls are shown, rebuilt
        /// from empty on every check change; CollectSettings reads the user's edits from here.
        /// </summary>
        private readonly Dictionary<string, VelteTec> displayedStrategies = new Dictionary<string, VelteTec>();

        public ViewPortfolioOptimizerSettings()
        {
            InitializeComponent();
            Iteration = 0;

            // Hands the base class this view's own progress bar and message label.
            Progress = ProgressBar;
            InfoLabel = LblMessage;

            // Created empty so PopulateStrategyVendors can append to it.
            SupportedStrategies = new List<VelteTec>();
        }

        public ViewBacktester ParentView { get; set; }

        /// <summary>
        ///     All strategy types are copies of *first* initialized strategy vendors in the base backtester view model.
        /// </summary>
        public List<VelteTec> SupportedStrategies { get; set; }

        internal void Initialize(ViewBacktester parent)
        {
            // Must be created before the two Populate calls below, which read from it.
            windowManipulator = new MainWindowManipulator();

            ParentView = parent;

            PopulatePortfolios();
            PopulateStrategyVendors();

            // DateTo is set before DateFrom, so when the DateFrom handler fires, DateTo is already
            // later than 1 Jan 2012 and is not cleared; the handler then blacks out every day up
            // to 1 Jan 2012.
            DateTo.SelectedDate = DateTime.Now;
            DateFrom.SelectedDate = new DateTime(2012, 1, 1);

            CbxTimeframe.ItemsSource = Common.GetSupportedBacktestingTimeframesList();
            CbxTimeframe.SelectedValue = Timeframes.m30;

            // Runs after the defaults are in place so the Start button reflects the initial field
            // values.
            TryEnableStart();

            BtnStop.Visibility = Visibility.Hidden;

            // register for updates on main data rereshing
            windowManipulator.ObserverMainData(this);
        }

        /// <summary>
        /// Only the Edge ATR field is checked here, so that the int.Parse for it in CollectSettings
        /// receives a whole number; on failure nothing else changes and no run starts.
        /// </summary>
        private async void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            int edgeAtrLength;
            if (int.TryParse(TbxEdgeATR.Text, out edgeAtrLength) == false)
            {
                LblMessage.Text = "Edge ATR length must be a whole number";
                LblMessage.Visibility = Visibility.Visible;
                return;
            }

            BtnStop.IsEnabled = true;

            BtnStop.Visibility = Visibility.Visible;
            BtnStart.Visibility = Visibility.Hidden;

            LblMessage.Visibility = Visibility.Visible;
            ProgressBar.Value = 0;

            // Incremented before the run so the tab built at its end carries this run's number.
            Iteration++;

            // Collected here on the UI thread because it reads WPF controls, which the worker
            // thread cannot touch directly.
            var settings = CollectSettings();

            /*
             * Backtesting  can be easily interrupted as it doesn't maintain any local or remote
             * states but we use AbortableBackgroundWorker to enable ability to eventually interrupt process
             *  reliably.
             */
            BacktesterWorker = new AbortableBackgroundWorker();
            // Handlers are attached before RunWorkerAsync, and the settings travel to DoWork as
            // its Argument.
            BacktesterWorker.DoWork += BacktesterWorkerOnDoWork;
            BacktesterWorker.WorkerSupportsCancellation = true;

            BacktesterWorker.RunWorkerCompleted += ExecutorWorkerOnRunWorkerCompleted;

            BacktesterWorker.RunWorkerAsync(settings);
        }

        /// <summary>
        /// Runs on the worker thread, so each control access is wrapped in Dispatcher.Invoke. The
        /// main window's backtester indicator is light green while the run is going and light red
        /// once it ends.
        /// </summary>
        private void BacktesterWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightGreen);
            });

            var settings = doWorkEventArgs.Argument as BacktesterSettings;
            // GetAwaiter().GetResult() blocks this worker thread until the backtest finishes. An
            // exception thrown here ends DoWork before the UI reset below, which is why the
            // completed handler also resets on Error.
            var results = ParentView.Backtester.Execute(windowManipulator, this, settings, settings.Log).GetAwaiter().GetResult();

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Held at 99 while the results tab is built, and set to 100 only once it is added.
                ProgressBar.Value = 99;

                if (results != null)
                    LblMessage.Text = $@"Rendering results";
            });

            // Inject results
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A null result is treated as a user cancellation.
                if (results != null)
                {
                    var resultView = new ViewBacktesterResults();
                    // Account size and strategies come from the backtester's current Settings,
                    // which are cast to StrategyExecutionSettings; portfolio and log come from the
                    // settings the results record as used.
                    resultView.Initialize(
                        ParentView.Backtester.Settings.InitialAccountSize,
                        ((StrategyExecutionSettings)ParentView.Backtester.Settings).Strategies,
                        results,
                        results.SettingsUsed.Portfolio,
                        results.SettingsUsed.Log);

                    // For example, the third Start click produces the header "RESULTS 3".
                    var itemHeader = $@"RESULTS {Iteration.ToString()}";

                    var item = new TabItem { Header = itemHeader, Content = resultView };
                    ParentView.BacktesterTabs.Items.Add(item);

                    LblMessage.Text = "Backtest executed successfully. Results tabs are available for investigation.";
                    ProgressBar.Value = 100;
                }
                else
                {
                    LblMessage.Text = "Backtesting was canceled by user";
                    ProgressBar.Value = 0;

                }

                // Restores the Start/Stop buttons for both outcomes, because the completed handler
                // only handles cancelled and failed runs.
                BtnStop.Visibility = Visibility.Hidden;
                BtnStart.Visibility = Visibility.Visible;

                windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
            });
        }

        /// <summary>
        /// Only acts on cancellation or failure. Successful runs reset the buttons and indicator at
        /// the end of DoWork.
        /// </summary>
        private void ExecutorWorkerOnRunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // A plain success reaches neither branch, so nothing is reset twice.
            if (runWorkerCompletedEventArgs.Cancelled || runWorkerCompletedEventArgs.Error != null)
            {
                BtnStop.Visibility = Visibility.Hidden;
                BtnStart.Visibility = Visibility.Visible;

                windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
            }
        }

        private void BtnStop_OnClick(object sender, RoutedEventArgs e)
        {
            // CancelAsync only requests cancellation; the buttons are swapped back later, by
            // DoWork or by the completed handler.
            BacktesterWorker.CancelAsync();

            // Disabled so the request cannot be sent again while the run winds down.
            BtnStop.IsEnabled = false;

            windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
        }

        private BacktesterSettings CollectSettings()
        {
            // Falls back to m30 when nothing is selected.
            var timeframe = CbxTimeframe.SelectedItem != null
                ? (Timeframes)CbxTimeframe.SelectedItem
                : Timeframes.m30;

            //
            // Collect portfolio copy cuz we gonna be modifying it, and it will effectively affect all subsequent backtests.
            // Therefor, we have to create a copy and collect from there

            var originalPortfolio = windowManipulator.GetPortfolioById((Guid)CbxPortfolio.SelectedValue);
            var portfolio = originalPortfolio.Copy();

            var strategies = new List<VelteTec>();
            // The selected vendor clone gathers its own settings first, before it is attached to
            // each strategy and to the run.
            var strategyVendor = CbxStrategyVendor.SelectedItem as IStrategyVendor;

            strategyVendor.CollectSettings();

            // Only checked rows contribute, in list order.
            foreach (SelectableViewModel item in ListStrategies.Items)
                if (item.IsSelected)
                {
                    // Taken from the displayed clone (matched by Id), whose settings control the user
                    // edited; SupportedStrategies is only a fallback. Their collected settings and
                    // vendor are overwritten on each run.
                    VelteTec strategy;
                    // A missing key or a null entry, for example a clone that did not convert to
                    // VelteTec, falls back to the prototype in SupportedStrategies.
                    if (displayedStrategies.TryGetValue(item.IdString, out strategy) == false || strategy == null)
                        strategy = SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                    strategy.CollectSettings();
                    strategy.StrategyVendor = strategyVendor;
                    strategies.Add(strategy);
                }

            // Spread, slippage, account size and margin are parsed with the invariant culture, so
            // "1.5" reads as 1.5 under any locale. AccountSize and InitialAccountSize both start
            // from the same text. The two date casts need both dates to be set. Each run gets its
            // own LogMessenger.
            var settings = new BacktesterSettings
            {
                IncludeSuspiciousTrades = TglEnableSusipiciousTrades.IsChecked ?? false,
                Portfolio = portfolio,
                EqualizeDates = TglDatesEqualize.IsChecked ?? false,
                Strategies = strategies,
                Spread = double.Parse(TbxSpread.Text, CultureInfo.InvariantCulture),
                Slippage = double.Parse(TbxSlippage.Text, CultureInfo.InvariantCulture),
                AccountSize = decimal.Parse(TbxAccSize.Text, CultureInfo.InvariantCulture),
                InitialAccountSize = decimal.Parse(TbxAccSize.Text, CultureInfo.InvariantCulture),
                MainTimeframe = timeframe,
                EdgeATRLength = int.Parse(TbxEdgeATR.Text),
                MarginMaintenanceBalance = double.Parse(TbxMarginMaintenanceBalance.Text, CultureInfo.InvariantCulture),
                Log = new LogMessenger("portfoliooptimizer"),
                StartDate = (DateTime)DateFrom.SelectedDate,
                EndDate = (DateTime)DateTo.SelectedDate,
                StrategyVendor = strategyVendor,

                UseCachedPortfolioData = TglUseCachedData.IsChecked ?? false,
                CacheFile = (string)CbxCacheFile.SelectedValue
            };

            return settings;
        }

        /// <summary>
        /// Lists backtester portfolios first, then regular ones. ItemsSource is cleared first so a
        /// rebind replaces the old list. Selecting index 0 raises the portfolio selection handler,
        /// which loads that portfolio's cache files. With no portfolios, the combo is left unbound
        /// and disabled.
        /// </summary>
        public void PopulatePortfolios()
        {
            var portfolios = windowManipulator.GetBacktesterPortfolios().Concat(windowManipulator.GetPortfolios());
            CbxPortfolio.ItemsSource = null;

            if (portfolios.Any())
            {
                CbxPortfolio.ItemsSource = portfolios;
                CbxPortfolio.DisplayMemberPath = "Description";
                CbxPortfolio.SelectedValuePath = "Id";
                CbxPortfolio.SelectedIndex = 0;

                CbxPortfolio.IsEnabled = true;
            }
            else
            {
                CbxPortfolio.IsEnabled = false;
            }
        }

        /// <summary>
        /// The combo shows clones of the vendors, but SupportedStrategies is filled from the
        /// strategies of a fresh GetStrategyVendors call. Because AddRange appends and lookups use
        /// SingleOrDefault, each Id must appear only once in SupportedStrategies.
        /// </summary>
        public void PopulateStrategyVendors()
        {
            //
            // `IStrategyVendor.Clone()` returns types we need but which lack data. Calling it here and
            // passing it to related components so that it can use its initialization, results in
            // having a viable vendor copy in backtesting code. It won't contain backtesting settings,
            // but will contain all other tings that would happen during backtesting to hook it up properly / er.
            //
            var strategyVendors = windowManipulator.GetStrategyVendors();
            var clonedVendors = new List<IStrategyVendor>();

            foreach (var sv in strategyVendors) clonedVendors.Add(sv.Clone());

            CbxStrategyVendor.ItemsSource = clonedVendors;
            CbxStrategyVendor.DisplayMemberPath = "DisplayName";
            CbxStrategyVendor.SelectedValuePath = "DisplayName";

            // Selecting index 0 raises CbxStrategyVendor_OnSelectionChanged, which fills the
            // vendor settings and the strategy list.
            CbxStrategyVendor.SelectedIndex = 0;

            // Collect all support strategies for 'prototyping' (i.e. clones)
            foreach (var vendor in windowManipulator.GetStrategyVendors()) SupportedStrategies.AddRange(vendor.Strategies);
        }

        /// <summary>
        /// Observer callback for main data refreshes. It re-runs PopulatePortfolios, which selects
        /// the first portfolio again.
        /// </summary>
        public void Update()
        {
            PopulatePortfolios();
        }

        #region Control Handlers

        //
        // Control handlers!
        //

        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects the typed text if it holds any character other than a digit, '.' or '-'. For
            // example, "a" is blocked while "-", "1" and "." each pass.
            var regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        ///     Call this after every control change that might be crucial for backtest, prevent
        ///     obvious mistakes.
        /// </summary>
        private void TryEnableStart()
        {
            // If either value fails to parse, none of the checks below runs and the Start button
            // keeps its current state.
            var accBalance = Common.TryParseDoubleNullable(TbxAccSize.Text);
            var marginBalance = Common.TryParseDoubleNullable(TbxMarginMaintenanceBalance.Text);

            if (accBalance.HasValue && marginBalance.HasValue)
            {
                // For example, an account of 1000 against a margin of 2000 turns both labels red
                // and disables Start.
                if (accBalance < marginBalance)
                {
                    LblAccBalance.Foreground = Brushes.Red;
                    LblMarginBalance.Foreground = Brushes.Red;

                    LblMessage.Text = @"Starting balance must be higher than margin maintenance balance.";
                    LblMessage.Visibility = Visibility.Visible;

                    BtnStart.IsEnabled = false;
                }
                else
                {
                    // Start stays disabled when either date is empty or the start date falls after
                    // the end date.
                    if (DateTo.SelectedDate.HasValue == false || DateFrom.SelectedDate.HasValue == false ||
                        DateFrom.SelectedDate > DateTo.SelectedDate) // problem!
                    {
                        LblMessage.Text = "Start or end date set incorrectly";
                        LblMessage.Visibility = Visibility.Visible;

                        BtnStart.IsEnabled = false;
                    }
                    else
                    {
                        LblAccBalance.Foreground = new SolidColorBrush(Colors.LightGreyFontColor);
                        LblMarginBalance.Foreground = new SolidColorBrush(Colors.LightGreyFontColor);

                        LblMessage.Text = string.Empty;
                        LblMessage.Visibility = Visibility.Hidden;

                        // With balances and dates valid, Start is enabled only when spread,
                        // slippage and account size are all non-empty.
                        if (string.IsNullOrEmpty(TbxSpread.Text) == false &&
                            string.IsNullOrEmpty(TbxSlippage.Text) == false &&
                            string.IsNullOrEmpty(TbxAccSize.Text) == false)
                            BtnStart.IsEnabled = true;
                        else
                            BtnStart.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Key handler that re-runs the Start checks after each key.
        /// </summary>
        private void Validate(object sender, KeyEventArgs e)
        {
            TryEnableStart();
        }

        private void DateFrom_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // valid min-max mechanism, one shouldn't be before other
            if (DateFrom.SelectedDate != null)
            {
                // If the new start date is on or after the current end date, the end date is
                // cleared. For example, From 1 Mar with To 1 Feb empties To, and the blackout then
                // blocks every day through 1 Mar.
                if (DateTo.SelectedDate != null && DateTo.SelectedDate <= DateFrom.SelectedDate)
                    DateTo.SelectedDate = null;

                DateTo.BlackoutDates.Clear();
                DateTo.BlackoutDates.Add(
                    new CalendarDateRange(DateTime.MinValue, (DateTime)DateFrom.SelectedDate));
            }
            else
            {
                // With no start date, the end date has no lower limit.
                DateTo.BlackoutDates.Clear();
            }

            TryEnableStart();
        }

        private void DateTo_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableStart();
        }

        private void Strategy_OnChecked(object sender, RoutedEventArgs e)
        {
            /*
             * All strategy types are copies of *first* initialized strategy vendors in the base backtester view model.
             */
            StrategySettings.Items.Clear();
            // Every check change rebuilds all shown settings from fresh clones, so edits made in
            // earlier settings controls are dropped.
            displayedStrategies.Clear();

            foreach (SelectableViewModel item in ListStrategies.Items)
                if (item.IsSelected)
                {
                    var allStrategiesAvailable =
                        SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString).Clone();
                    StrategySettings.Items.Add(allStrategiesAvailable.StrategySettingsControl);
                    // Stored with an as-cast; a null entry here makes CollectSettings use the
                    // SupportedStrategies prototype instead.
                    displayedStrategies[item.IdString] = allStrategiesAvailable as VelteTec;
                }
        }

        private void CbxStrategyVendor_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vendor = CbxStrategyVendor.SelectedItem as IStrategyVendor;

            // The previous vendor's global settings control is replaced by this vendor's control.
            VendorSettings.Items.Clear();
            VendorSettings.Items.Add(vendor.GlobalStrategySettingsControl);

            // Every strategy starts unchecked, and Code is the first character of its name.
            var items = new List<SelectableViewModel>();
            foreach (var s in vendor.Strategies)
                items.Add(new SelectableViewModel
                {
                    IsSelected = false,
                    Name = s.StrategyName,
                    Description = "VelteTec",
                    IdString = s.Id,
                    Code = s.StrategyName.First()
                });

            ListStrategies.ItemsSource = items;
        }

        private void CbxPortfolio_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Prepare cache file, initialize control to reflect availability of the target
            CbxCacheFile.ItemsSource = null;

            var portf = CbxPortfolio.SelectedItem as Portfolio;

            if (portf != null)
            {
                // The broker is matched by the portfolio's Broker id, and that broker is passed
                // along with the portfolio to find its cache files.
                var selectedBroker = windowManipulator.GetSupportedBrokers().SingleOrDefault(x => x.BrokerId == portf.Broker);
                var files = CachingService.GetPortfolioCacheFiles(selectedBroker, portf);

                CbxCacheFile.ItemsSource = files;
                CbxCacheFile.DisplayMemberPath = "DisplayName";
                // FileName is what CollectSettings reads as CacheFile, while DisplayName is only
                // what the list shows.
                CbxCacheFile.SelectedValuePath = "FileName";
            }
        }

        #endregion
    }
}
