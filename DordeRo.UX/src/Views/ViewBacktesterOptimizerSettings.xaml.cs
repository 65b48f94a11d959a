/*
 * Drives the optimizer's settings panel. It fills the portfolio, strategy-vendor, strategy and
 * cache-file choices through a MainWindowManipulator, restores saved values through
 * SettingsService, and re-checks input as dates and numbers change to enable or disable Start. On
 * Start, the form is gathered into a BacktesterOptimizerSettings and checked against
 * portfolio-size, strategy-selection, broker-connection and batch-size rules, each shown as a
 * dialog, and then handed to a new AbortableBackgroundWorker. The worker waits for the broker
 * connection when needed, runs the parent view's optimizer synchronously on its own thread, and
 * sends its UI changes back through the dispatcher. Non-empty results become a new results tab and
 * a generated report; Stop requests cancellation, and the completion handler restores the buttons
 * after a cancel or an error.
 */
namespace DordeRo.UX.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using static DordeRo.Domain.Brokers.APIConnectors.APIConnector;
    using DordeRo.Domain.Data;
    using DordeRo.Domain.Enums;
    using DordeRo.Domain.Helpers;
    using static DordeRo.Domain.Helpers.Constants;
    using DordeRo.Domain.Inheritance;
    using DordeRo.UX.CustomControls.Cards;
    using DordeRo.UX.Domain;
    using DordeRo.UX.Helpers;
    using MaterialDesignThemes.Wpf;
    using Colors = DordeRo.Domain.Helpers.Constants.Colors;

    /// <summary>
    /// ViewBacktesterOptimizerSettings.xaml Interaction logic.
    /// </summary>
    public partial class ViewBacktesterOptimizerSettings : BacktesterSettingsControl, IObserver
    {
        /// <summary>
        /// Gets or sets the parent view.
        /// </summary>
        /// <value>
        /// The parent view.
        /// </value>
        public ViewOptimizer ParentView { get; set; }

        /// <summary>
        /// Gets or sets the supported strategies.
        /// </summary>
        /// <value>
        /// The supported strategies.
        /// </value>
        public List<VelteTec> SupportedStrategies { get; set; }

        /// <summary>
        /// Counts Start clicks that get past the empty-strategy check; it numbers the results tab
        /// headers, so the second run's tab reads "OPTIMIZER RESULTS 2". It is incremented before
        /// the connection and batch-size dialogs, so a run cancelled there still uses up a number.
        /// </summary>
        private int Iteration;

        /// <summary>
        /// Set to true only by StartIBTerminalNo, the "no" callback of the confirmation cards.
        /// BtnStart_OnClick resets it to false before showing a card and reads it after the awaited
        /// dialog closes.
        /// </summary>
        private bool Canceled;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewBacktesterOptimizerSettings"/> class.
        /// </summary>
        public ViewBacktesterOptimizerSettings()
        {
            this.InitializeComponent();
            this.Iteration = 0;
            // Exposes the XAML progress bar and message label through the base class's Progress
            // and InfoLabel members; this control is passed to ExecuteOptimizer as an argument.
            this.Progress = this.ProgressBar;
            this.InfoLabel = this.LblMessage;
            this.SupportedStrategies = new List<VelteTec>();
        }

        /// <summary>
        /// Created in Initialize and used by almost every handler here, so Initialize must run
        /// before the control's selection or button handlers do any work.
        /// </summary>
        private MainWindowManipulator windowManipulator;

        /// <summary>
        /// Initializes the specified parent.
        /// </summary>
        /// <param name="parent">The parent view.</param>
        internal void Initialize(ViewOptimizer parent)
        {
            // Must exist before PopulatePortfolios and PopulateStrategyVendors, which read
            // portfolios and vendors through it.
            this.windowManipulator = new MainWindowManipulator();
            this.ParentView = parent;

            // Setting SelectedIndex inside these two calls raises the portfolio and vendor
            // selection handlers, which fill the cache-file list and the strategy list.
            this.PopulatePortfolios();
            this.PopulateStrategyVendors();

            this.DateTo.SelectedDate = DateTime.Now;
            this.DateFrom.SelectedDate = new DateTime(2012, 1, 1);

            this.CbxTimeframe.ItemsSource = Common.GetSupportedBacktestingTimeframesList();
            this.CbxTimeframe.SelectedValue = Timeframes.D;

            // The default output folder sits under the current user's Desktop; the saved settings
            // loaded below may replace it.
            this.TbxOutputLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $@"DordeRo\Optimizations");

            // This runs before PopulateSettings fills the number boxes, so the enabled state of
            // Start reflects whatever the boxes hold at this point.
            this.TryEnableStart();

            this.BtnStop.Visibility = Visibility.Hidden;
            // Registers this control as an observer of the main data; Update is its IObserver
            // callback and rebuilds the portfolio list.
            this.windowManipulator.ObserverMainData(this);

            // Defaults are the dates and folder the UI just showed, and zeros for the empty number
            // boxes; CollectSettings cannot run here, as those boxes are still empty and there may
            // be no portfolio.
            BacktesterOptimizerSettings defaults = new BacktesterOptimizerSettings()
            {
                OutputDir = this.TbxOutputLocation.Text,
                StartDate = (DateTime)this.DateFrom.SelectedDate,
                EndDate = (DateTime)this.DateTo.SelectedDate
            };
            // The "optimizer" key selects the stored settings; when nothing is stored, the
            // defaults object built above is returned.
            BacktesterOptimizerSettings settings = SettingsService.LoadSettingsConfig<BacktesterOptimizerSettings>("optimizer", defaults);

            this.PopulateSettings(settings);
        }

        /// <summary>
        /// Restores only the output folder, the two toggles, the four cost and account numbers and
        /// the dates; portfolio, timeframe, strategies, cache choice and the optimization range are
        /// left as they are.
        /// </summary>
        private void PopulateSettings(BacktesterOptimizerSettings settings)
        {
            this.TbxOutputLocation.Text = settings.OutputDir;
            this.TglEnableSusipiciousTrades.IsChecked = settings.IncludeSuspiciousTrades;
            this.TglDatesEqualize.IsChecked = settings.EqualizeDates;
            // Numbers are written with the invariant culture, so the dot-decimal text reads back
            // under the invariant-culture double.Parse and decimal.Parse in CollectSettings.
            this.TbxSpread.Text = settings.Spread.ToString(CultureInfo.InvariantCulture);
            this.TbxSlippage.Text = settings.Slippage.ToString(CultureInfo.InvariantCulture);
            this.TbxAccSize.Text = settings.InitialAccountSize.ToString(CultureInfo.InvariantCulture);
            this.TbxMarginMaintenanceBalance.Text = settings.MarginMaintenanceBalance.ToString(CultureInfo.InvariantCulture);
            this.DateFrom.SelectedDate = settings.StartDate;
            this.DateTo.SelectedDate = settings.EndDate;
        }

        /// <summary>
        /// Start handler. It collects settings, runs checks that can each end the click through a
        /// dialog, and only then creates and starts the background worker. It is async void so it
        /// can await the MaterialDesign dialogs hosted in "RootDialog".
        /// </summary>
        private async void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            BacktesterOptimizerSettings settings = this.CollectSettings();
            // With a MaxPortfolioSize of 20, a 25-instrument portfolio stops here and the worker
            // is never created.
            if (settings.Portfolio.Instruments.Count > this.windowManipulator.GetConfig().MaxPortfolioSize)
            {
                CardConfirmation card = new CardConfirmation("Portfolio size limit reached.", $"Only {this.windowManipulator.GetConfig().MaxPortfolioSize} instrument portfolio is allowed for your account. Remove some instruments from the portfolio and try again.", true);
                await DialogHost.Show(card, "RootDialog");
                return;
            }

            // An empty strategy list ends the click and puts back the idle button layout: Start
            // visible, Stop and the message hidden.
            if (!settings.Strategies.Any())
            {
                CardConfirmation card = new CardConfirmation("No strategies selected...", "OOPSIE did you forget to select a strategy?", true);
                await DialogHost.Show(card, "RootDialog");

                this.BtnStop.Visibility = Visibility.Hidden;
                this.BtnStart.Visibility = Visibility.Visible;
                this.LblMessage.Visibility = Visibility.Hidden;
                return;
            }

            // Switches to the running layout: Stop enabled and shown, Start hidden, the message
            // shown and progress reset to zero.
            this.BtnStop.IsEnabled = true;
            this.BtnStop.Visibility = Visibility.Visible;
            this.BtnStart.Visibility = Visibility.Hidden;
            this.LblMessage.Visibility = Visibility.Visible;
            this.ProgressBar.Value = 0d;
            this.Iteration++;

            // The connection check applies only to an InteractiveBrokers portfolio that loads data
            // live; cached data needs no terminal.
            if (settings.Portfolio.Broker == BrokerIds.InteractiveBrokers && !settings.UseCachedPortfolioData)
            {
                // First we need to see if IB TWS is open
                InteractiveBrokers api = this.windowManipulator.GetSupportedBrokers().FirstOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers).APIInterface as InteractiveBrokers;
                // When the connector is already connected, no dialog appears and the run goes
                // straight on to the batch-size check.
                if (!api.IsConnected())
                {
                    this.Canceled = false;
                    // StartIBTerminalYes tries to launch the terminal and leaves Canceled false,
                    // so the run continues and DoWork waits for the connection; StartIBTerminalNo
                    // sets Canceled and the layout is reset below.
                    CardConfirmation card = new CardConfirmation("Interactive Brokers connection not established...", "Seems like you are attempting to execute on an Interactive Brokers portfolio with dynamic historical data load. Would you like to start Interactive Brokers terminal?", this.StartIBTerminalYes, this.StartIBTerminalNo);
                    await DialogHost.Show(card, "RootDialog");
                    if (this.Canceled == true)
                    {
                        this.BtnStop.Visibility = Visibility.Hidden;
                        this.BtnStart.Visibility = Visibility.Visible;
                        this.LblMessage.Visibility = Visibility.Hidden;
                        return;
                    }

                    this.LblMessage.Text = "Waiting for Interactive Brokers connection";
                }
            }

            // Cleared again so the batch-size card below starts from a known state whatever
            // happened in the connection dialog.
            this.Canceled = false;

            // The number of values tried for the chosen property: min 10, max 50, step 2 gives (50
            // - 10) / 2 = 20.
            double stepCount = (settings.PopertyMaxVal - settings.PopertyMinVal) / settings.PopertyStepVal;
            // The budget of 1500 is shared across all instruments, additional ones included: 100
            // instruments and 0 additional allow 1500 / 100 = 15 steps.
            double maxSimultaniousThreads = 1500D / (settings.Portfolio.Instruments.Count() + settings.Portfolio.AdditionalInstruments.Count());

            // With the numbers above, 20 > 15, so the warning is shown; with 10 steps it would be
            // skipped.
            if (stepCount > maxSimultaniousThreads)
            {
                // The card has no "yes" callback; only its "no" path runs StartIBTerminalNo and
                // sets Canceled, which ends the click below.
                CardConfirmation card = new CardConfirmation("Slow optimization warning", "You are attempting to optimize a very large portfolio (instruments in portfolio X optimization iterations count > 1500). This will result in thread batching during optimization which will take longer than optimizing smaller portfolios and less iterations. Do you want to proceed?", null, this.StartIBTerminalNo);
                await DialogHost.Show(card, "RootDialog");

                if (this.Canceled == true)
                {
                    this.BtnStop.Visibility = Visibility.Hidden;
                    this.BtnStart.Visibility = Visibility.Visible;
                    this.LblMessage.Visibility = Visibility.Hidden;
                    return;
                }
            }

            // A new worker is built for every run and replaces the base class's BacktesterWorker,
            // so Stop always cancels the latest run and each worker has its handlers attached
            // exactly once.
            this.BacktesterWorker = new AbortableBackgroundWorker();
            this.BacktesterWorker.DoWork += this.BacktesterWorkerOnDoWork;
            this.BacktesterWorker.WorkerSupportsCancellation = true;
            this.BacktesterWorker.RunWorkerCompleted += this.ExecutorWorkerOnRunWorkerCompleted;

            // The collected settings travel to DoWork as the worker argument, not through a field.
            this.BacktesterWorker.RunWorkerAsync(settings);
        }

        /// <summary>
        /// "Yes" callback of the connection card. It starts the terminal executable at its fixed
        /// install path; it does not wait for the terminal or the connection.
        /// </summary>
        private void StartIBTerminalYes()
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = @"C:\Jts\tws.exe";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                proc.Start();
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // Compares the exception text with the system's file-not-found message and swaps
                // in a shorter one; any other failure shows its own message.
                if (ex.Message == "The system cannot find the file specified")
                {
                    msg = "It appears the IB TWS executable is missing...";
                }

                MessageBox.Show(msg, "Error starting Interactive Brokers TWS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shared "no" callback of the connection and batch-size cards; BtnStart_OnClick checks the
        /// flag after the dialog closes.
        /// </summary>
        private void StartIBTerminalNo()
        {
            this.Canceled = true;
        }

        /// <summary>
        /// Runs on the worker thread. Every control access goes through
        /// Application.Current.Dispatcher.Invoke, which blocks until the UI thread has run the
        /// delegate.
        /// </summary>
        private void BacktesterWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Marks the main window's backtester indicator as busy; the end of this method, the
            // completion handler after a cancel or error, and Stop set it back to LightRed.
            Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                this.windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightGreen);
            }));

            // Always the BacktesterOptimizerSettings passed to RunWorkerAsync in BtnStart_OnClick.
            BacktesterOptimizerSettings settings = doWorkEventArgs.Argument as BacktesterOptimizerSettings;

            if (settings.Portfolio.Broker == BrokerIds.InteractiveBrokers && !settings.UseCachedPortfolioData)
            {
                InteractiveBrokers api = null;
                // The supported-broker list is read on the UI thread, and the connector is kept in
                // a local so the loop below can poll it off that thread.
                Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    // IB checks
                    api = this.windowManipulator.GetSupportedBrokers().FirstOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers).APIInterface as InteractiveBrokers;
                }));

                // Polls once a second and shows the elapsed count. The wait continues until
                // IsConnected returns true or the run is stopped.
                int second = 1;
                while (!api.IsConnected())
                {
                    if (((BackgroundWorker)sender).CancellationPending)
                    {
                        doWorkEventArgs.Cancel = true;
                        return;
                    }

                    Application.Current.Dispatcher.Invoke((System.Action)(() =>
                    {
                        this.LblMessage.Text = $"Waiting for Interactive Brokers connection {second}";
                    }));

                    second++;
                    Thread.Sleep(1000);
                }
            }

            // A null result means the run was canceled by the user or failed. An empty list means
            // it finished without results.
            List<BacktesterOptimizerResults> results = this.ParentView.BacktesterOptimizer.ExecuteOptimizer(this.windowManipulator, this, settings, settings.Log).GetAwaiter().GetResult();

            // Sets progress to 99 in its own dispatcher call ahead of the slower report generation
            // below; the message changes only when results exist.
            Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                this.ProgressBar.Value = 99d;

                if (results != null)
                {
                    this.LblMessage.Text = $"Rendering results";
                }
            }));

            // Three outcomes: a non-empty list adds a tab and a report and ends at 100, an empty
            // list ends at 100 with a notice, and null resets progress to 0 with the cancel
            // message.
            Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                if (results != null)
                {
                    if (results.Count > 0)
                    {
                        ViewBacktesterOptimizerResults bpt = new ViewBacktesterOptimizerResults();
                        bpt.Initialize(this.ParentView.BacktesterOptimizer, results);

                        this.LblMessage.Text = $"Optimization executed successfully. Generating report files.";

                        DocumentGenerationServiceNew reportService = new DocumentGenerationServiceNew();
                        reportService.GenerateOptimizationReport(settings, results, bpt);

                        // Uses the Iteration value captured at this point, so the tab name follows
                        // the click that started this run.
                        string name = String.Format("OPTIMIZER RESULTS {0}", this.Iteration.ToString());
                        TabItem item = new TabItem() { Header = name, Content = bpt };
                        this.ParentView.BacktesterTabs.Items.Add(item);

                        this.LblMessage.Text = $"Optimization executed successfully. Results tabs are available for investigation.";
                        this.ProgressBar.Value = 100d;
                    }
                    else
                    {
                        this.LblMessage.Text = $"Optimization executed successfully, results list was returned empty...";
                        this.ProgressBar.Value = 100d;
                    }
                }
                else
                {
                    this.LblMessage.Text = $"Optimization was canceled by user";
                    this.ProgressBar.Value = 0d;
                }

                this.BtnStop.Visibility = Visibility.Hidden;
                this.BtnStart.Visibility = Visibility.Visible;
                // This idle layout and red indicator are set at the end of every DoWork that
                // reaches the optimizer; the completion handler covers early cancel and
                // exceptions.
                this.windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
            }));
        }

        /// <summary>
        /// Runs on the UI thread, since the worker was started from it. Cancelled is true when
        /// DoWork set Cancel during the connection wait; Error is set when DoWork threw.
        /// </summary>
        private void ExecutorWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // Only a cancelled or failed completion resets the buttons here. Normal completion is
            // handled at the end of DoWork.
            if (runWorkerCompletedEventArgs.Cancelled || runWorkerCompletedEventArgs.Error != null)
            {
                this.BtnStop.Visibility = Visibility.Hidden;
                this.BtnStart.Visibility = Visibility.Visible;
                this.windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
            }
        }

        /// <summary>
        /// CancelAsync only raises CancellationPending; the connection wait loop in DoWork observes
        /// it, and DoWork itself does not check it after that loop. Stop is disabled so it cannot
        /// be pressed twice.
        /// </summary>
        private void BtnStop_OnClick(object sender, RoutedEventArgs e)
        {
            this.BacktesterWorker.CancelAsync();
            this.BtnStop.IsEnabled = false;
            this.windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
        }

        /// <summary>
        /// Reads the whole form into a new BacktesterOptimizerSettings. Every numeric box must hold
        /// an invariant-culture number when this runs, since double.Parse and decimal.Parse throw
        /// otherwise, and a portfolio must be selected for the Guid cast.
        /// </summary>
        private BacktesterOptimizerSettings CollectSettings()
        {
            Timeframes tf = Timeframes.D;
            if (this.CbxTimeframe.SelectedItem != null)
            {
                tf = (Timeframes)this.CbxTimeframe.SelectedItem;
            }

            // The timeframe falls back to D when nothing is selected, but the portfolio has no
            // fallback.
            Portfolio portf = this.windowManipulator.GetPortfolioById((Guid)this.CbxPortfolio.SelectedValue);
            // The settings get the result of Copy rather than the object returned by the lookup.
            portf = portf.Copy();

            // Check to see load the strategy based on what has been selected...
            List<VelteTec> strategies = new List<VelteTec>();

            IStrategyVendor strategyVendor = this.CbxStrategyVendor.SelectedItem as IStrategyVendor;
            // The vendor gathers its own settings first; every selected strategy then gets this
            // same vendor assigned.
            strategyVendor?.CollectSettings();

            foreach (SelectableViewModel item in this.ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    // Strategies are matched by Id across all vendors; SingleOrDefault throws
                    // InvalidOperationException if two loaded strategies share an Id.
                    VelteTec strategy = this.SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                    strategy.CollectSettings();
                    strategy.StrategyVendor = strategyVendor;

                    strategies.Add(strategy);
                }
            }

            // AccountSize and InitialAccountSize are both parsed from the same account-size box.
            BacktesterOptimizerSettings settings = new BacktesterOptimizerSettings()
            {
                OutputDir = this.TbxOutputLocation.Text,

                IncludeSuspiciousTrades = this.TglEnableSusipiciousTrades.IsChecked.HasValue && (bool)this.TglEnableSusipiciousTrades.IsChecked,
                Portfolio = portf,
                EqualizeDates = this.TglDatesEqualize.IsChecked.HasValue && (bool)this.TglDatesEqualize.IsChecked,
                Strategies = strategies,
                Spread = double.Parse(this.TbxSpread.Text, CultureInfo.InvariantCulture),
                Slippage = double.Parse(this.TbxSlippage.Text, CultureInfo.InvariantCulture),
                AccountSize = decimal.Parse(this.TbxAccSize.Text, CultureInfo.InvariantCulture),
                InitialAccountSize = decimal.Parse(this.TbxAccSize.Text, CultureInfo.InvariantCulture),
                MainTimeframe = tf,
                MarginMaintenanceBalance = double.Parse(this.TbxMarginMaintenanceBalance.Text, CultureInfo.InvariantCulture),

                Log = new LogMessenger("Optimization"),
                StartDate = (DateTime)this.DateFrom.SelectedDate,
                EndDate = (DateTime)this.DateTo.SelectedDate,
                StrategyVendor = strategyVendor,

                UseCachedPortfolioData = this.TglUseCachedData.IsChecked.HasValue && (bool)this.TglUseCachedData.IsChecked,
                CacheFile = (string)this.CbxCacheFile.SelectedValue,

                // Optimizer settings
                PropertyToOptimize = this.CbxProperty.SelectedValue as OptimizationProperty,
                PopertyMinVal = double.Parse(this.TbxMin.Text, CultureInfo.InvariantCulture),
                PopertyMaxVal = double.Parse(this.TbxMax.Text, CultureInfo.InvariantCulture),
                PopertyStepVal = double.Parse(this.TbxStep.Text, CultureInfo.InvariantCulture)
            };

            return settings;
        }

        /// <summary>
        /// Populates the portfolios.
        /// </summary>
        public void PopulatePortfolios()
        {
            // Clearing ItemsSource first drops the old binding, so an empty portfolio list leaves
            // the combo empty and disabled instead of showing stale entries.
            IEnumerable<Portfolio> portfolios = this.windowManipulator.GetPortfolios();
            this.CbxPortfolio.ItemsSource = null;

            if (portfolios.Any())
            {
                this.CbxPortfolio.ItemsSource = portfolios;
                this.CbxPortfolio.DisplayMemberPath = "Description";
                this.CbxPortfolio.SelectedValuePath = "Id";
                // Selecting the first portfolio raises CbxPortfolio_OnSelectionChanged, which
                // loads that portfolio's cache files.
                this.CbxPortfolio.SelectedIndex = 0;
                this.CbxPortfolio.IsEnabled = true;
            }
            else
            {
                this.CbxPortfolio.IsEnabled = false;
            }
        }

        /// <summary>
        /// Populates the strategy vendors.
        /// </summary>
        public void PopulateStrategyVendors()
        {
            this.CbxStrategyVendor.ItemsSource = this.windowManipulator.GetStrategyVendors();
            this.CbxStrategyVendor.DisplayMemberPath = "DisplayName";
            this.CbxStrategyVendor.SelectedValuePath = "DisplayName";
            // Selecting the first vendor raises CbxStrategyVendor_OnSelectionChanged, which shows
            // its settings control and lists its strategies.
            this.CbxStrategyVendor.SelectedIndex = 0;

            // Holds every strategy of every vendor, not just the selected vendor's, so Id lookups
            // work whichever vendor is shown; clearing first avoids duplicates when this runs
            // again.
            this.SupportedStrategies.Clear();
            foreach (IStrategyVendor vendor in this.windowManipulator.GetStrategyVendors())
            {
                this.SupportedStrategies.AddRange(vendor.Strategies);
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            // Re-reads only the portfolios; strategies and vendors stay as loaded.
            this.PopulatePortfolios();
        }

        /// <summary>
        /// Blocks typed text containing anything but digits, dot or minus: "1.5" and "-2" pass,
        /// "1,5" and "a" are rejected. Input is filtered one composition at a time, so text like
        /// "1.2.3" still gets through.
        /// </summary>
        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Recomputes Start's enabled state and the message label. When either the account or the
        /// margin box does not parse, nothing here changes and Start keeps its previous state.
        /// </summary>
        private void TryEnableStart()
        {
            double? acc = Common.TryParseDoubleNullable(this.TbxAccSize.Text);
            double? margin = Common.TryParseDoubleNullable(this.TbxMarginMaintenanceBalance.Text);
            if (acc != null && margin != null)
            {
                // With account 1000 and margin 2000, both labels turn red and Start is disabled;
                // with 2000 and 1000, checking moves on to the dates.
                if (acc < margin)
                {
                    this.LblAccBalance.Foreground = Brushes.Red;
                    this.LblMarginBalance.Foreground = Brushes.Red;
                    this.LblMessage.Text = "Starting balance must be higher than margin maintenance balance.";
                    this.LblMessage.Visibility = Visibility.Visible;
                    this.BtnStart.IsEnabled = false;
                }
                else
                {
                    // A missing date or a start after the end disables Start; equal dates pass
                    // this check.
                    if (this.DateTo.SelectedDate == null || this.DateFrom.SelectedDate == null || this.DateFrom.SelectedDate > this.DateTo.SelectedDate)
                    {
                        this.LblMessage.Text = $"Start or end date set incorrectly";
                        this.LblMessage.Visibility = Visibility.Visible;
                        this.BtnStart.IsEnabled = false;
                    }
                    else
                    {
                        this.LblAccBalance.Foreground = new SolidColorBrush(Colors.LightGreyFontColor);
                        this.LblMarginBalance.Foreground = new SolidColorBrush(Colors.LightGreyFontColor);
                        this.LblMessage.Text = string.Empty;
                        this.LblMessage.Visibility = Visibility.Hidden;

                        // Margin needs no emptiness check here, as it already parsed above; spread
                        // and slippage must also be non-empty for Start to turn on.
                        if (!string.IsNullOrEmpty(this.TbxSpread.Text) && !string.IsNullOrEmpty(this.TbxSlippage.Text) && !string.IsNullOrEmpty(this.TbxAccSize.Text))
                        {
                            this.BtnStart.IsEnabled = true;
                        }
                        else
                        {
                            this.BtnStart.IsEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Key handler that re-runs the Start check as the user edits a box.
        /// </summary>
        private void Validate(object sender, KeyEventArgs e)
        {
            this.TryEnableStart();
        }

        /// <summary>
        /// Keeps the end date after the start date. An end date on or before the new start is
        /// cleared, and the end picker blacks out every day up to and including the start.
        /// </summary>
        private void DateFrom_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DateFrom.SelectedDate != null)
            {
                if (this.DateTo.SelectedDate != null && this.DateTo.SelectedDate <= this.DateFrom.SelectedDate)
                {
                    this.DateTo.SelectedDate = null;
                }

                // The blackout runs from DateTime.MinValue to the start date inclusive, so picking
                // the start day as the end is impossible.
                CalendarDateRange blacked = new CalendarDateRange(DateTime.MinValue, (DateTime)this.DateFrom.SelectedDate);
                this.DateTo.BlackoutDates.Clear();
                this.DateTo.BlackoutDates.Add(blacked);
            }
            else
            {
                this.DateTo.BlackoutDates.Clear();
            }

            this.TryEnableStart();
        }

        private void DateTo_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryEnableStart();
        }

        /// <summary>
        /// Rebuilds the list of optimizable properties from every selected strategy and from the
        /// current vendor's global settings, then shows the selected strategies' settings controls.
        /// </summary>
        private void Strategy_OnChecked(object sender, RoutedEventArgs e)
        {
            this.CbxProperty.ItemsSource = null;
            List<OptimizationProperty> listOfProps = new List<OptimizationProperty>();
            foreach (SelectableViewModel item in this.ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    VelteTec strategy = this.SupportedStrategies.FirstOrDefault(x => x.Id == item.IdString);
                    // Reflection takes only public double properties of the strategy's settings
                    // object. The display group is the last segment of the declaring type's full
                    // name, so a type named A.B.Settings gives "Settings".
                    List<OptimizationProperty> result = ((object)strategy.StrategySettings).GetType().GetProperties().Where(x => x.PropertyType == typeof(double)).Select(x => new OptimizationProperty(strategy.Id, x.Name, x.DeclaringType.ToString().Split('.').Last())).ToList();
                    listOfProps.AddRange(result);
                }
            }

            IStrategyVendor vendor = this.CbxStrategyVendor.SelectedItem as IStrategyVendor;
            // Vendor-wide properties are added after the strategy ones and use the constructor
            // without a strategy Id.
            List<OptimizationProperty> resultVendor = ((object)vendor.GlobalStrategySettings).GetType().GetProperties().Where(x => x.PropertyType == typeof(double)).Select(x => new OptimizationProperty(x.Name, x.DeclaringType.ToString().Split('.').Last())).ToList();
            listOfProps.AddRange(resultVendor);

            this.CbxProperty.ItemsSource = listOfProps;
            this.CbxProperty.DisplayMemberPath = nameof(OptimizationProperty.DisplayName);
            // Selects the first property after each rebuild, so an earlier choice is not kept.
            this.CbxProperty.SelectedIndex = 0;

            // The settings panel is emptied and refilled in list order with one control per
            // selected strategy.
            this.StrategySettings.Items.Clear();
            foreach (SelectableViewModel item in this.ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    try
                    {
                        // SingleOrDefault throws InvalidOperationException when two strategies
                        // share this Id; the catch below reports it and moves on to the next item.
                        VelteTec strategy = this.SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                        this.StrategySettings.Items.Add(strategy.StrategySettingsControl);
                    }
                    catch (InvalidOperationException)
                    {
                        // The dialog is not awaited, so the loop continues while it is open.
                        CardConfirmation card = new CardConfirmation("Multiple strategies with the same ID", $"Cannot load strategy settings veiw. Seems like you have multiple strategies loaded that use the same ID: {item.IdString}. Please change the ID of the strategy so that it would be UNIQUE and relaunch DordeRo.", true);
                        DialogHost.Show(card, "RootDialog");
                    }
                }
            }
        }

        /// <summary>
        /// Shows the chosen vendor's global settings control and replaces the strategy list with
        /// that vendor's strategies, all unselected.
        /// </summary>
        private void CbxStrategyVendor_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IStrategyVendor vendor = this.CbxStrategyVendor.SelectedItem as IStrategyVendor;
            this.VendorSettings.Items.Clear();
            this.VendorSettings.Items.Add(vendor.GlobalStrategySettingsControl);

            List<SelectableViewModel> svm = new List<SelectableViewModel>();
            foreach (VelteTec strategy in vendor.Strategies)
            {
                // Code is the first character of the strategy name, so "Trend" gives 'T'; an empty
                // name would make First throw.
                svm.Add(new SelectableViewModel()
                {
                    IsSelected = false,
                    Name = strategy.StrategyName,
                    Description = "VelteTec",
                    IdString = strategy.Id,
                    Code = strategy.StrategyName.First(),
                });
            }

            this.ListStrategies.ItemsSource = svm;
        }

        /// <summary>
        /// Reloads cache-file choices for the newly selected portfolio and turns the use-cached
        /// toggle off, so a cache file from the previous portfolio is never used by default.
        /// </summary>
        private void CbxPortfolio_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CbxCacheFile.ItemsSource = null;

            Portfolio portf = this.CbxPortfolio.SelectedItem as Portfolio;
            if (portf != null)
            {
                // SingleOrDefault matches the one supported broker with the portfolio's broker Id;
                // it throws if two entries share that Id.
                Broker broker = this.windowManipulator.GetSupportedBrokers().SingleOrDefault(x => x.BrokerId == portf.Broker);
                List<PortfolioCacheFile> cacheFiles = CachingService.GetPortfolioCacheFiles(broker, portf);

                this.CbxCacheFile.ItemsSource = cacheFiles;
                this.CbxCacheFile.DisplayMemberPath = "DisplayName";
                this.CbxCacheFile.SelectedValuePath = "FileName";

                this.TglUseCachedData.IsChecked = false;
            }
        }

        /// <summary>
        /// Picks the output folder with a folder dialog on mouse-up. Any exception from the dialog
        /// or from the caret step is swallowed, and no message is shown.
        /// </summary>
        private void TbxOutputLocation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string dir = Common.OpenFolderSelectorDlg();
                this.TbxOutputLocation.Text = dir;
                this.TbxOutputLocation.CaretIndex = dir.Length - 1; // Move it to the end of the text, so that shown is the end folder
            }
            catch (Exception)
            {
            }
        }
    }
}
