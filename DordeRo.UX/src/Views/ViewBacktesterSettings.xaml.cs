/*
 * Lets the user configure a backtest, run it on a background worker, and show each result as a new
 * tab in the parent view, while writing a report and a reloadable results file. Initialize must
 * run first: it creates the window helper every handler relies on, fills the portfolio, vendor and
 * timeframe lists, and registers the view as an observer whose Update refills the portfolios. A
 * start click validates the inputs, builds a BacktesterSettings through CollectSettings, may wait
 * for an Interactive Brokers connection, and hands the settings to the worker. The worker runs the
 * backtest synchronously and does every UI change through the dispatcher. Iteration numbers the
 * result tabs, and Canceled carries the answer of the Interactive Brokers prompt back to the start
 * handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.CustomControls.Cards;
using DordeRo.UX.Domain;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Brokers = DordeRo.Domain.Brokers;
using Colors = DordeRo.Domain.Helpers.Constants.Colors;

namespace DordeRo.UX.Views
{
	/// <summary>
	/// Interaction logic for ViewBacktesterSettings.xaml
	/// </summary>
	public partial class ViewBacktesterSettings : BacktesterSettingsControl, IObserver
	{
		/// <summary>
		/// Set by Initialize. It supplies the Backtester that runs each job and the BacktesterTabs
		/// control where result and import tabs are added.
		/// </summary>
		public ViewBacktester ParentView { get; set; }

        /// <summary>
        /// Holds a clone of every strategy of every cloned vendor and is rebuilt by
        /// PopulateStrategyVendors. CollectSettings and Strategy_OnChecked find entries by Id with
        /// SingleOrDefault, which throws InvalidOperationException when two entries share an Id.
        /// </summary>
        public List<VelteTec> SupportedStrategies { get; set; }

        /// <summary>
        /// Counts started runs. It is raised only in BtnStart_OnClick, but import tabs also use its
        /// current value, so an import made after the second run is titled "IMPORT 2".
        /// </summary>
        private int Iteration;
        /// <summary>
        /// Stays null until Initialize runs, so the handlers that call it assume Initialize has
        /// already been called.
        /// </summary>
        private Helpers.MainWindowManipulator windowManipulator;
        /// <summary>
        /// Written only by the "No" callback of the Interactive Brokers prompt. BtnStart_OnClick
        /// clears it before showing the prompt so an earlier refusal does not cancel a later run.
        /// </summary>
        private bool Canceled;

		public ViewBacktesterSettings()
		{
			InitializeComponent();
            Iteration = 0;
            
            // Points Progress and InfoLabel at this view's progress bar and message label, so any
            // code that reports through those members updates this view.
            Progress = ProgressBar;
            InfoLabel = LblMessage;

            SupportedStrategies = new List<VelteTec>();
        }

        /// <summary>
        /// Wires the view to the main window and sets the defaults. windowManipulator is created
        /// before the Populate calls because both of them read from it. TryEnableStart then sets
        /// the start button's state from the default field values.
        /// </summary>
        internal void Initialize(ViewBacktester parent)
        {
            windowManipulator = new Helpers.MainWindowManipulator();
            ParentView = parent;

            PopulatePortfolios();
            PopulateStrategyVendors();

            DateTo.SelectedDate = DateTime.Now;
            // Setting the start date raises DateFrom_OnSelectedDateChanged, which blacks out every
            // day up to that date in the end-date picker.
            DateFrom.SelectedDate = new DateTime(2012, 1, 1);

            CbxTimeframe.ItemsSource = Common.GetSupportedBacktestingTimeframesList();
            // Selecting D raises CbxTimeframe_SelectionChanged. For D that handler removes any
            // lower limit on the start-date calendar and leaves the dates as they are.
            CbxTimeframe.SelectedValue = Timeframes.D;

            TbxOutputLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), @"DordeRo\Backtests");
            TryEnableStart();

            BtnStop.Visibility = Visibility.Collapsed;
            windowManipulator.ObserverMainData(this);
        }

        /// <summary>
        /// The checks run in a fixed order: edge ATR format, portfolio size, at least one strategy,
        /// then the Interactive Brokers connection. Each rejection returns before the worker is
        /// created. The edge ATR text is parsed here only to validate it. CollectSettings parses it
        /// again with int.Parse.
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

            var settings = CollectSettings();

            // Compares the instrument count with the configured account limit. With a limit of 10,
            // a portfolio of 11 instruments shows the dialog and nothing starts.
            if (settings.Portfolio.Instruments.Count > windowManipulator.GetConfig().MaxPortfolioSize)
            {
                var card = new CardConfirmation("Portfolio size limit reached.",
                    $"Only {windowManipulator.GetConfig().MaxPortfolioSize} instrument portfolio is allowed for your account. Remove some instruments from the portfolio and try again.", true);
                await DialogHost.Show(card, "RootDialog");
                return;
            }

            if (!settings.Strategies.Any())
            {
                var card = new CardConfirmation("No strategies selected...", "OOPSIE did you forget to select a strategy?", true);
                await DialogHost.Show(card, "RootDialog");

                BtnStop.Visibility = Visibility.Collapsed;
                BtnStart.Visibility = Visibility.Visible;
                LblMessage.Visibility = Visibility.Collapsed;

                return;
            }

            BtnStop.IsEnabled = true;
            BtnStop.Visibility = Visibility.Visible;

            LblMessage.Text = @"Backtest preparing to start...";

            BtnStart.Visibility = Visibility.Collapsed;
            LblMessage.Visibility = Visibility.Visible;

            ProgressBar.Value = 0;

            // Raised only after validation passes but before the Interactive Brokers prompt, so a
            // run canceled at that prompt still uses up a tab number.
            Iteration++;

            // Only an Interactive Brokers portfolio that loads data live needs the terminal. Runs
            // that use cached data skip this block.
            if (settings.Portfolio.Broker == BrokerIds.InteractiveBrokers && !settings.UseCachedPortfolioData)
            {
                var api =
                    (windowManipulator.GetSupportedBrokers().FirstOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers)
                        .APIInterface as Brokers.APIConnectors.APIConnector.InteractiveBrokers);
                if (!api.IsConnected())
                {
                    Canceled = false;
                    var card = new CardConfirmation(@"Interactive Brokers connection not established...",
                        @"Seems like you are attempting to execute on an Interactive Brokers portfolio with dynamic historical data load. Would you like to start Interactive Brokers terminal?",
                        StartIBTerminalYes, StartIBTerminalNo);
                    // The card calls StartIBTerminalYes or StartIBTerminalNo. Once the dialog
                    // closes, Canceled shows which one ran. Choosing yes continues, and the worker
                    // then waits for the connection.
                    await DialogHost.Show(card, "RootDialog");

                    if (Canceled)
                    {
                        BtnStop.Visibility = Visibility.Collapsed;
                        BtnStart.Visibility = Visibility.Visible;
                        LblMessage.Visibility = Visibility.Collapsed;
                        return;
                    }

                    LblMessage.Text = @"Waiting for Interactive Brokers connection";
                }
            }

            // A new worker is created for each run so that handlers from an earlier worker are not
            // attached twice. The settings object goes to DoWork as its argument.
            BacktesterWorker = new AbortableBackgroundWorker();
            BacktesterWorker.DoWork += BacktesterWorkerOnDoWork;

            BacktesterWorker.WorkerSupportsCancellation = true;
            BacktesterWorker.RunWorkerCompleted += ExecutorWorkerOnRunWorkerCompleted;

            BacktesterWorker.RunWorkerAsync(settings);
        }

        /// <summary>
        /// Starts the TWS executable from a fixed path. Only the exact "file not found" message is
        /// swapped for a friendlier text. Any other failure is shown with its own message, and the
        /// run still continues.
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
            catch (Exception e)
            {
                var errorMessage = e.Message;
                if (e.Message == @"The system cannot find the file specified")
                {
                    errorMessage = @"It appears the IB TWS executable is missing...";
                }
                MessageBox.Show(errorMessage, "Error starting Interactive Brokers TWS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void StartIBTerminalNo()
        {
            Canceled = true;
        }

        /// <summary>
        /// Runs on the worker thread, so each touch of a control goes through Dispatcher.Invoke.
        /// The backtester indicator turns green here and goes back to red when the run ends,
        /// whether it produced results or not.
        /// </summary>
        private void BacktesterWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightGreen);
            }));

            var settings = doWorkEventArgs.Argument as BacktesterSettings;

            if (settings.Portfolio.Broker == BrokerIds.InteractiveBrokers && !settings.UseCachedPortfolioData)
            {
                Brokers.APIConnectors.APIConnector.InteractiveBrokers api = null;
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    api = (windowManipulator.GetSupportedBrokers().FirstOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers).APIInterface as Brokers.APIConnectors.APIConnector.InteractiveBrokers);
                }));

                // Polls once per second and shows the elapsed count in the label. The loop has no
                // upper bound and exits only when IsConnected returns true.
                int second = 1;
                while (!api.IsConnected())
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        LblMessage.Text = $"Waiting for Interactive Brokers connection {second}";
                    }));
                    second++;
                    Thread.Sleep(1000);
                }
            }

            // Blocks the worker thread until Execute finishes. GetResult rethrows an exception
            // without wrapping it, so a failure ends DoWork and reaches
            // ExecutorWorkerOnRunWorkerCompleted through Error. A null result is treated as a user
            // cancel further down.
            var results = ParentView.Backtester.Execute(windowManipulator, this, settings, settings.Log).GetAwaiter().GetResult();

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // 99 marks the backtest as done but the results not yet rendered. The bar reaches
                // 100 only after the result tab is added.
                ProgressBar.Value = 99;
                if (results != null)
                {
                    LblMessage.Text = $"Rendering results";
                }
            }));
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (results != null)
                {
                    var resultView = new ViewBacktesterResults();
                    // The account size and strategy list come from the Backtester's own Settings,
                    // while the analysis below uses the settings built for this run.
                    resultView.Initialize(ParentView.Backtester.Settings.InitialAccountSize,
                        ParentView.Backtester.Settings.Strategies,
                        results,
                        results.SettingsUsed.Portfolio,
                        results.SettingsUsed.Log);

                    var analysis =
                        new BacktestAnalysisResult(results.ClosedTrades,
                            settings.InitialAccountSize, results.SettingsUsed.Log);

                    LblMessage.Text = @"Backtest executed successfully. Generating report files.";

                    var card = new CardStrategyResultOverview();
                    card.Initialize(true, analysis);

                    var riskCard = new CardStrategyResultsRiskAnalysis();
                    riskCard.Initialize(analysis);

                    var returnCard = new CardStrategyResultsReturnsAnalysis();
                    returnCard.Initialize(analysis);

                    // The report is generated first, then the results file is saved, and only then
                    // is the tab added. If either step throws inside Invoke, the exception
                    // propagates out of DoWork and no tab appears.
                    var docFact = new DocumentGenerationServiceNew();
                    docFact.GenerateBacktestReport(settings, analysis, card, riskCard, returnCard);
                    SaveBacktestToFile(settings, results);

                    var header = $"RESULTS {Iteration.ToString()}";
                    var item = new TabItem()
                    {
                        Header = header,
                        Content = resultView,
                    };

                    ParentView.BacktesterTabs.Items.Add(item);
                    LblMessage.Text = @"Backtest executed successfully. Results tabs are available for investigation.";
                    ProgressBar.Value = 100;
                }
                else
                {
                    LblMessage.Text = @"Backtesting was canceled by user";
                    ProgressBar.Value = 0;
                }

                BtnStop.Visibility = Visibility.Collapsed;
                BtnStart.Visibility = Visibility.Visible;
                windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
            }));
        }

        /// <summary>
        /// A saved run holds each object once, so the trades point at the portfolio's
        /// instruments, and its lists are read back whole.
        /// </summary>
        private static readonly JsonSerializerSettings BacktestFileSettings = new JsonSerializerSettings
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// Builds the folder OutputDir\vendor display name\yyyy-MM-dd\yyyy-MM-dd HH-mm-ss\strategy
        /// names joined with underscores. For example, vendor V with strategies A and B gives
        /// ...\V\day\day 14-05-09\A_B. The seconds in the name keep runs apart, and CreateDirectory
        /// builds every missing level.
        /// </summary>
        private void SaveBacktestToFile(BacktesterSettings settings, BacktesterResults results)
        {
            var json = JsonConvert.SerializeObject(results, BacktestFileSettings);

            var filePath = settings.StrategyVendor.DisplayName + '\\' + DateTime.Now.ToString("yyyy-MM-dd") + '\\' + DateTime.Now.ToString("yyyy-MM-dd HH'-'mm'-'ss") + '\\' + string.Join("_", settings.Strategies.Select(x => x.StrategyName).ToArray());
            var outputLocation = Path.Combine(settings.OutputDir, filePath);

            if (!Directory.Exists(outputLocation))
            {
                Directory.CreateDirectory(outputLocation);
            }

            // Path.Combine with one argument returns the string unchanged. File.Create makes or
            // empties the file and is closed at once, and the append-mode writer then writes onto
            // that empty file, so the file ends up holding only this run's text.
            var configLocation = Path.Combine(outputLocation + "\\Config used.txt");
            File.Create(configLocation).Close();
            using (TextWriter tw = new StreamWriter(configLocation, true))
            {
                tw.Write(settings.ToString());
                tw.Close();
            }

            // Written with BacktestFileSettings, the same settings BtnImport_Click uses to read
            // it, so shared object references survive the round trip.
            var outputFileLocation = Path.Combine(outputLocation + "\\Results.backtest");
            File.Create(outputFileLocation).Close();
            using (TextWriter tw = new StreamWriter(outputFileLocation, true))
            {
                tw.Write(json);
                tw.Close();
            }
        }

        /// <summary>
        /// Only the canceled or failed case is handled here. On normal completion, DoWork has
        /// already restored the buttons and indicator through the dispatcher.
        /// </summary>
        private void ExecutorWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // The exception in Error is neither shown nor logged here. Only the buttons and the
            // indicator are reset.
            if (runWorkerCompletedEventArgs.Cancelled || runWorkerCompletedEventArgs.Error != null)
            {
                BtnStop.Visibility = Visibility.Collapsed;
                BtnStart.Visibility = Visibility.Visible;
                windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
            }
        }

        /// <summary>
        /// Resets the controls right away without waiting for the worker to finish. The stop button
        /// is disabled first so it cannot be clicked again while the worker is stopped.
        /// </summary>
        private void BtnStop_OnClick(object sender, RoutedEventArgs e)
        {
            BtnStop.IsEnabled = false;
            LblMessage.Text = @"Backtesting was canceled by user";
            ProgressBar.Value = 0;
            BacktesterWorker.CancelAsync();
            BacktesterWorker.Abort();
            BacktesterWorker.Dispose();
            BtnStop.Visibility = Visibility.Collapsed;
            BtnStart.Visibility = Visibility.Visible;
            windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
        }

        /// <summary>
        /// Turns the current control values into a new BacktesterSettings. The spread, slippage,
        /// account and margin fields are parsed with the invariant culture, so '.' is the decimal
        /// separator. Empty or malformed text makes Parse throw FormatException. The account text
        /// feeds both AccountSize and InitialAccountSize.
        /// </summary>
        private BacktesterSettings CollectSettings()
        {
            // With no timeframe selected, the run falls back to D, the same default Initialize
            // selects.
            var tf = CbxTimeframe.SelectedItem != null ? (Timeframes)CbxTimeframe.SelectedItem : Timeframes.D;
            // A portfolio must be selected, because the cast unboxes SelectedValue to Guid. The
            // run then works on the result of Copy rather than on the stored portfolio.
            var selectedPortfolio = (Portfolio)windowManipulator.GetPortfolioById((Guid)CbxPortfolio.SelectedValue);

            var portfolio = selectedPortfolio.Copy();

            var strtg = new List<VelteTec>();

            var vendor = CbxStrategyVendor.SelectedItem as IStrategyVendor;

            // When no vendor is selected, this call is skipped and StrategyVendor ends up null.
            vendor?.CollectSettings();

            // Each checked row is matched by IdString to its clone in SupportedStrategies. The
            // same clone objects are returned on every run, with their settings read fresh by
            // CollectSettings. A missing Id gives null from SingleOrDefault, and a duplicated Id
            // throws.
            foreach (SelectableViewModel item in ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    {
                        var strategy = SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                        strategy.CollectSettings();
                        strategy.StrategyVendor = vendor;
                        strtg.Add(strategy);
                    }
                }
            }

            var settings = new BacktesterSettings {IncludeSuspiciousTrades = TglEnableSusipiciousTrades.IsChecked ?? false};

            settings.Portfolio = portfolio;
            settings.EqualizeDates = TglDatesEqualize.IsChecked ?? false;
            settings.Strategies = strtg;
            settings.Spread = double.Parse(TbxSpread.Text, CultureInfo.InvariantCulture);
            settings.Slippage = double.Parse(TbxSlippage.Text, CultureInfo.InvariantCulture);
            settings.AccountSize = decimal.Parse(TbxAccSize.Text, CultureInfo.InvariantCulture);
            settings.InitialAccountSize = decimal.Parse(TbxAccSize.Text, CultureInfo.InvariantCulture);
            settings.MainTimeframe = tf;
            settings.EdgeATRLength = int.Parse(TbxEdgeATR.Text);
            settings.MarginMaintenanceBalance = double.Parse(TbxMarginMaintenanceBalance.Text, CultureInfo.InvariantCulture);
            settings.OutputDir = TbxOutputLocation.Text;
            // Each run gets its own log, which goes with the results and is passed to the results
            // view and the analysis.
            settings.Log = new LogMessenger("Backtest");
            // TryEnableStart disables Start when either date is empty, but only once both balance
            // fields parse.
            settings.StartDate = DateFrom.SelectedDate.Value;
            settings.EndDate = DateTo.SelectedDate.Value;
            settings.StrategyVendor = vendor;
            settings.UseCachedPortfolioData = TglUseCachedData.IsChecked ?? false;
            // This is the FileName of the selected cache entry, or null when none is selected.
            settings.CacheFile = (string)CbxCacheFile.SelectedValue;
            return settings;
        }

        /// <summary>
        /// ItemsSource is cleared first so the list rebinds even when the same collection comes
        /// back. Selecting index 0 raises CbxPortfolio_OnSelectionChanged, which reloads the cache
        /// files. With no portfolios, the box is only disabled.
        /// </summary>
        public void PopulatePortfolios()
        {
            var portfolios = windowManipulator.GetPortfolios();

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
        /// The view works on vendor clones. Selecting index 0 raises
        /// CbxStrategyVendor_OnSelectionChanged, which lists that vendor's strategies.
        /// SupportedStrategies takes a further clone of each strategy, and those clones are the
        /// objects whose settings controls are shown and read.
        /// </summary>
        public void PopulateStrategyVendors()
        {
            var vendors = windowManipulator.GetStrategyVendors();

            var clones = new List<IStrategyVendor>();

            foreach (var vendor in vendors)
            {
                clones.Add(vendor.Clone());
            }

            CbxStrategyVendor.ItemsSource = clones;
            CbxStrategyVendor.DisplayMemberPath = "DisplayName";
            CbxStrategyVendor.SelectedValuePath = "DisplayName";
            CbxStrategyVendor.SelectedIndex = 0;

            SupportedStrategies.Clear();
            foreach (var foundSupStrat in clones)
            {
                foreach (var strategy in foundSupStrat.Strategies)
                {
                    SupportedStrategies.Add(strategy.Clone());
                }
            }
        }

        /// <summary>
        /// The observer callback refreshes only the portfolio list and leaves the vendor, strategy
        /// and date choices unchanged.
        /// </summary>
        public void Update()
        {
            PopulatePortfolios();
        }

        #region Events

        /// <summary>
        /// Checks each piece of typed text on its own and blocks it if it holds any character other
        /// than a digit, '.' or '-'. The order of those characters in the field is not checked.
        /// </summary>
        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Does nothing when either balance field fails to parse, so the button keeps its previous
        /// state. A balance below the maintenance value, for example 1000 against 2000, disables
        /// Start. Equal values pass. Next, missing dates or a start date after the end date disable
        /// Start. Otherwise the colors and message are reset, and Start is enabled once spread,
        /// slippage and account size are non-empty.
        /// </summary>
        private void TryEnableStart()
        {
            var balance = Common.TryParseDoubleNullable(TbxAccSize.Text);
            var maintenance = Common.TryParseDoubleNullable(TbxMarginMaintenanceBalance.Text);
            if (balance != null && maintenance != null)
            {
                if (balance < maintenance)
                {
                    LblAccBalance.Foreground = Brushes.Red;
                    LblMarginBalance.Foreground = Brushes.Red;
                    LblMessage.Text = "Starting balance must be higher than margin maintenance balance.";
                    LblMessage.Visibility = Visibility.Visible;
                    BtnStart.IsEnabled = false;
                }
                else
                {
                    if (!DateTo.SelectedDate.HasValue || !DateFrom.SelectedDate.HasValue || DateFrom.SelectedDate.Value > DateTo.SelectedDate.Value)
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
                        LblMessage.Visibility = Visibility.Collapsed;
                        // The edge ATR field is not checked here; BtnStart_OnClick rejects a
                        // non-integer value before CollectSettings parses it.
                        if (!string.IsNullOrEmpty(TbxSpread.Text) && !string.IsNullOrEmpty(TbxSlippage.Text) && !string.IsNullOrEmpty(TbxAccSize.Text))
                        {
                            BtnStart.IsEnabled = true;
                        }
                        else
                        {
                            BtnStart.IsEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Key handler shared by the input fields. It re-runs the start-button checks after each
        /// key.
        /// </summary>
        private void Validate(object sender, KeyEventArgs e)
        {
            TryEnableStart();
        }

        /// <summary>
        /// The end date is cleared before the blackout range is added because WPF's Calendar throws
        /// when a blackout range covers the selected date. The range is inclusive, so a start date
        /// on the 10th leaves the 11th as the first end date that can be picked. Clearing the end
        /// date also raises DateTo_OnSelectedDateChanged.
        /// </summary>
        private void DateFrom_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DateFrom.SelectedDate != null)
            {
                if (DateTo.SelectedDate != null && DateTo.SelectedDate.Value <= DateFrom.SelectedDate.Value)
                {
                    DateTo.SelectedDate = null;
                }

                DateTo.BlackoutDates.Clear();
                DateTo.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateFrom.SelectedDate.Value));
            }
            else
            {
                DateTo.BlackoutDates.Clear();
            }

            TryEnableStart();
        }

        private void DateTo_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableStart();
        }

        /// <summary>
        /// Rebuilds the strategy settings panel from scratch on each check, adding one control for
        /// each selected row. A duplicated Id makes SingleOrDefault throw, which is caught to show
        /// an error card without awaiting it.
        /// </summary>
        private void Strategy_OnChecked(object sender, RoutedEventArgs e)
        {
            StrategySettings.Items.Clear();

            foreach (SelectableViewModel item in ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    try
                    {
                        var foundStrategy = SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                        StrategySettings.Items.Add(foundStrategy.StrategySettingsControl);
                    }
                    catch (InvalidOperationException)
                    {
                        var errorCardDuplicateStrategy = new CardConfirmation(@"Multiple strategies with the same ID", 
                            $"Cannot load strategy settings veiw. Seems like you have multiple strategies loaded that use the same ID: {item.IdString}. Please change the ID of the strategy so that it would be UNIQUE and relaunch DordeRo.", true);
                        DialogHost.Show(errorCardDuplicateStrategy, "RootDialog");
                    }
                }
            }
        }

        /// <summary>
        /// Shows the vendor's global settings and replaces the strategy list with new unchecked
        /// rows. Earlier checks are therefore dropped when the vendor changes. IdString ties each
        /// row to its entry in SupportedStrategies. Code takes the first character of the name,
        /// which throws when the name is empty.
        /// </summary>
        private void CbxStrategyVendor_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vendor = CbxStrategyVendor.SelectedItem as IStrategyVendor;
            if (vendor != null)
            {
                VendorSettings.Items.Clear();
                VendorSettings.Items.Add(vendor.GlobalStrategySettingsControl);

                var items = new List<SelectableViewModel>();

                foreach (var strategy in vendor.Strategies)
                {
                    items.Add(new SelectableViewModel()
                    {
                        IsSelected = false,
                        Name = strategy.StrategyName,
                        Description = "VelteTec",
                        IdString = strategy.Id,
                        Code = strategy.StrategyName.First(),
                    });
                }

                ListStrategies.ItemsSource = items;
            }
        }

        /// <summary>
        /// The broker list is read on the UI thread before the thread starts, and the cache lookup
        /// runs off the UI thread. Files are sorted newest first and bound through the dispatcher.
        /// The cached-data toggle is switched off so a choice made for the previous portfolio does
        /// not carry over.
        /// </summary>
        private void CbxPortfolio_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CbxCacheFile.ItemsSource = null;
            var portf = (CbxPortfolio.SelectedItem as Portfolio);
            var brokers = windowManipulator.GetSupportedBrokers();
            Thread t1 = new Thread(() =>
            {
                if (portf != null)
                {
                    Broker broker = brokers.SingleOrDefault(x => x.BrokerId == portf.Broker);

                    var files = CachingService.GetPortfolioCacheFiles(broker, portf);
                    if (files != null) files = files.OrderByDescending(x => x.Date).ToList();
                    Application.Current.Dispatcher.Invoke((Action) (() =>
                    {
                        CbxCacheFile.ItemsSource = files;
                        CbxCacheFile.DisplayMemberPath = "DisplayName";
                        CbxCacheFile.SelectedValuePath = "FileName";
                        TglUseCachedData.IsChecked = false;
                    }));
                }
            });

            t1.Start();
        }

        /// <summary>
        /// Whatever the dialog returns is written to the field, and the caret is placed just before
        /// its last character.
        /// </summary>
        private void TbxOutputLocation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var folder = Common.OpenFolderSelectorDlg();
            TbxOutputLocation.Text = folder;
            TbxOutputLocation.CaretIndex = folder.Length - 1;
        }

        /// <summary>
        /// Runs on the UI thread, so each Dispatcher.Invoke below executes inline one after
        /// another. Any exception while deserializing or building the view is caught, logged and
        /// shown as a corrupt-file message.
        /// </summary>
        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            var fileLocation = TbxImportLocation.Text;
            if (!string.IsNullOrEmpty(fileLocation) && File.Exists(fileLocation))
            {
                var text = File.ReadAllText(fileLocation);
                try
                {
                    // Uses the same reference-preserving settings as SaveBacktestToFile so the
                    // restored trades and portfolio share objects. A file that deserializes to
                    // null takes the "canceled" branch.
                    var results = JsonConvert.DeserializeObject<BacktesterResults>(text, BacktestFileSettings);

                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        ProgressBar.Value = 30;
                        if (results != null)
                        {
                            LblMessage.Text = $"Parsing results";
                        }
                    }));
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        ProgressBar.Value = 60;
                        if (results != null)
                        {
                            LblMessage.Text = $"Rendering results";
                        }
                    }));
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (results != null)
                        {
                            var resultView = new ViewBacktesterResults();
                            // The strategies themselves are not saved, so an import shows all
                            // strategies together.
                            resultView.Initialize(results.SettingsUsed.InitialAccountSize,
                                results.SettingsUsed.Strategies ?? new List<VelteTec>(),
                                results,
                                results.SettingsUsed.Portfolio,
                                results.SettingsUsed.Log);

                            // Iteration is read here but not raised, so an import shares its
                            // number with the most recent run.
                            var header = $"IMPORT {Iteration.ToString()}";
                            var item = new TabItem()
                            {
                                Header = header,
                                Content = resultView,
                            };

                            ParentView.BacktesterTabs.Items.Add(item);
                            LblMessage.Text = @"Backtest results successfully imported. Results tabs are available for investigation."; ProgressBar.Value = 100;
                        }
                        else
                        {
                            LblMessage.Text = @"Backtesting was canceled by user";
                            ProgressBar.Value = 0;
                        }

                        // Resets the buttons and indicator the same way the end of a run does,
                        // though an import never starts the worker.
                        BtnStop.Visibility = Visibility.Collapsed;
                        BtnStart.Visibility = Visibility.Visible;
                        windowManipulator.GetMainWindow().ConnectionBacktester.Foreground = new SolidColorBrush(Colors.LightRed);
                    }));
                }
                catch (Exception exception)
                {
                    windowManipulator.GetLog().AppendError("Importing backtest failed:\r\n" + exception);
                    LblMessage.Text = $"Import failed. Import file corrupt. Reason: {exception.Message}";
                    ProgressBar.Value = 0;
                }
            }
        }

        /// <summary>
        /// Offers .backtest files first. The field changes only when a file was actually chosen.
        /// </summary>
        private void TbxImportLocation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            const string types = @"DS Backtest files (*.backtest)|*.backtest|All files (*.*)|*.*";
            const string ext = @".backtest";
            var file = Common.OpenFileSelectorDlg(types, ext, string.Empty);
            if (!string.IsNullOrEmpty(file))
            {
                TbxImportLocation.Text = file;
                TbxImportLocation.CaretIndex = file.Length - 1;
            }
        }

        #endregion

        /// <summary>
        /// The end calendar never shows days after today. Setting DateFrom.SelectedDate below
        /// raises DateFrom_OnSelectedDateChanged, which may clear the end date and resets its
        /// blackout range.
        /// </summary>
        private void CbxTimeframe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTo.DisplayDateEnd = DateTime.Today;

            if (CbxTimeframe.SelectedItem != null)
            {
                Timeframes selectedTimeframe = (Timeframes)CbxTimeframe.SelectedItem;
                switch (selectedTimeframe)
                {
                    case Timeframes.m1:
                        // m1 moves the start to 14 days back and m5 to two years back. Setting
                        // DisplayDateStart also keeps the calendar from showing earlier days.
                        // Other timeframes lift that limit and leave the dates unchanged.
                        DateFrom.DisplayDateStart = DateTime.Today.AddDays(-14);
                        DateFrom.SelectedDate = DateTime.Today.AddDays(-14);
                        break;
                    case Timeframes.m5:
                        DateFrom.DisplayDateStart = DateTime.Today.AddYears(-2);
                        DateFrom.SelectedDate = DateTime.Today.AddYears(-2);
                        break;
                    default:
                        DateFrom.DisplayDateStart = null;
                        break;
                }
            }
        }
    }
}
