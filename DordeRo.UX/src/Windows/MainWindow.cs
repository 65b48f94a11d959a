/*
 * Hosts the main window. The constructor blocks a second running instance, applies dark-mode
 * brushes, loads the shared application data, clears the temp folder and hides three tabs.
 * Initialize registers the brokers on the calling thread while a background thread loads custom
 * strategy vendor DLLs, initializes each view through the dispatcher, starts the connection
 * checker and only then shows the window. The checker polls network and Interactive Brokers status
 * every ten seconds and recolors the indicators. On close, the global config is written and the
 * window waits briefly for any save in progress before the application shuts down.
 */
using DordeRo.Domain.Brokers.APIConnectors;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.FundManager;
using DordeRo.UX.Helpers;
using DordeRo.UX.Views;
using Dragablz;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DordeRo.UX.Windows
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IObserver
	{
		#region .: GLOBAL VARS :.
		/// <summary>
		/// Also published as GlobalData on the application object, and this window is attached to
		/// it as an observer.
		/// </summary>
		internal MainApplicationData Data { get; set; }
		/// <summary>
		/// Filled on the background thread in Initialize, with one instance for each
		/// IStrategyVendor type found in the custom vendor DLLs.
		/// </summary>
		internal List<IStrategyVendor> StrategyVendors { get; set; }
		/// <summary>
		/// Set in Initialize; the connection checker and ReconnectIB look up the Interactive
		/// Brokers entry here.
		/// </summary>
		internal List<Broker> SupportedBrokers { get; set; }
		internal LogMessenger Log { get; set; }
		internal SQLService Database { get; set; }
		public AppConfig Config { get; set; }

		internal BackgroundWorker ConnectionChecker = new BackgroundWorker();

		/// <summary>
		/// While this is true at close, OnApplicationClosed waits for it to clear, for at most ten
		/// seconds.
		/// </summary>
		public bool SavingInProgress { get; set; } = false;

		/// <summary>
		/// Number of the newest executor tab; the built-in executor view is initialized with 1, and
		/// each new tab increments this before using it.
		/// </summary>
		public int ExecutorIndex = 1;
		/// <summary>
		/// Set only when the constructor finishes all of its setup; it stays false for a duplicate
		/// instance or a startup error.
		/// </summary>
		public bool InitSuccess = false;
		public bool ExecutorIsRunning { get; set; } = false;
		public bool BacktesterIsRunning { get; set; } = false;
		#endregion

		#region .: INITIALIZER :.
		public MainWindow(LogMessenger log, AppConfig config)
		{
			Config = config;
			Log = log;

			try
			{
				ContentRendered += OnContentRendered;
				Closed += OnApplicationClosed;

				AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

				// warn and shut down if already running
				var processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
				// The list includes the current process, so a count above one means another copy
				// is running.
				var processes = System.Diagnostics.Process.GetProcessesByName(processName);
				if (processes.Length > 1)
				{
					MessageBox.Show("Another instance of the application is already already running", "DORDERO ALREADY RUNNING", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
					Application.Current.Shutdown();
					// Returning here skips InitializeComponent and every later step.
					return;
				};

				// A failed connection check only warns, and startup continues.
				if (!Common.CheckForInternetConnection())
				{
					MessageBox.Show("No internet connection. Please connect to the internet and relaunch the program.", "OFFLINE", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
				}

				InitializeComponent();
				// Dark mode replaces window-level brushes looked up by these resource keys.
				if (App.Config.IsDarkMode)
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						this.Resources["MaterialDesignPaper"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333337"));
						this.Resources["FontColorDark"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cfcfcf"));
						this.Resources["FontColorLight"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cfcfcf"));
						this.Resources["MaterialDesignBody"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cfcfcf"));
						this.Resources["PrimaryHueMidBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#516783"));
						this.Resources["PrimaryHueLightBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#516783"));
						this.Resources["GlyphColor"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cfcfcf"));
					}));
				}

				// All four indicators start red; the connection checker only ever updates the
				// network and Interactive Brokers ones.
				ConnectionIB.Foreground = new SolidColorBrush(Constants.Colors.LightRed);
				ConnectionExecutor.Foreground = new SolidColorBrush(Constants.Colors.LightRed);
				ConnectionBacktester.Foreground = new SolidColorBrush(Constants.Colors.LightRed);
				ConnectionNetwork.Foreground = new SolidColorBrush(Constants.Colors.LightRed);

				App.SplashScreen.AddMessage("Initializing Application Data");
				Data = new MainApplicationData(new MainWindowManipulator(), Log);
				Data.Config = Config;
				// The data is loaded before the window attaches as an observer and before it is
				// shared through the application object.
				Data.LoadDataFromDatabase();

				Data.Attach(this);
				((ApplicationDS)Application.Current).GlobalData = Data;

				PopulateData();

				// Clears the temp folder before Initialize copies the custom vendor DLLs into it.
				if (Directory.Exists(Constants.Paths.TempDir))
				{
					var dirInfo = new DirectoryInfo(Constants.Paths.TempDir);
					foreach (var file in dirInfo.GetFiles()) { file.Delete(); }
					foreach (var dir in dirInfo.GetDirectories()) { dir.Delete(true); }
				}

				App.SplashScreen.AddMessage("Initializing Database");
				Database = new SQLService(Log);

				// The tab objects are captured before any removal because removing by index shifts
				// later items: dropping item 7 first would move the former items 9 and 10 to
				// positions 8 and 9.
				var removeTabsByTitle = new List<object>()
				{
					Tabs.Items[7],	// FUND MANAGER
					Tabs.Items[9],	// CHARTING
					Tabs.Items[10],	// P2P LENDING
				};
				foreach (var tab in removeTabsByTitle) { Tabs.Items.Remove(tab); }

				InitSuccess = true;

			}
			catch (Exception exception)
			{
				// Any startup failure is logged in full, shown to the user and followed by a
				// shutdown; LoadComplete is still called so the splash screen finishes.
				App.SplashScreen.AddMessage("Error Starting DordeRo");
				Log.AppendError(exception.ToString());
				MessageBox.Show("Error starting DordeRo:\r\n" + exception.Message + "\r\n\r\nCheck the log file for details", "ERROR STARTING THE PROGRAM", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
				App.SplashScreen.AddMessage("Shutting Down");
				Application.Current.Shutdown();
				App.SplashScreen.LoadComplete();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// base.OnClosed raises Closed, so OnApplicationClosed saves the config before shutdown
			// is requested here.
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Starts monitoring connections to APIs on a background worker
		/// Not all brokers require an active connection for this to work
		/// </summary>
		private void ConnectionCheckerDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
		{
			// Runs for the life of the process, once every ten seconds; each UI change goes
			// through the dispatcher because this code runs on the worker thread.
			while (true)
			{
				try
				{
					if (Common.CheckForInternetConnection())
					{
						Application.Current?.Dispatcher.Invoke(new Action(() =>
						{
							ConnectionNetwork.Foreground = new SolidColorBrush(Constants.Colors.LightGreen);
						}));
					}
					else
					{
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							ConnectionNetwork.Foreground = new SolidColorBrush(Constants.Colors.LightRed);
						}));
					}

					// If SupportedBrokers is not set yet or has no Interactive Brokers entry, the
					// exception is caught below, logged and retried on the next pass.
					var broker = SupportedBrokers.SingleOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers);
					var ibInterface = broker.APIInterface as APIConnector.InteractiveBrokers;

					// A live connection hides the reconnect button; a lost one turns the indicator
					// red and shows the button.
					if (ibInterface.IsConnected())
					{
						Application.Current?.Dispatcher.Invoke(new Action(() =>
						{
							ConnectionIB.Foreground = new SolidColorBrush(Constants.Colors.LightGreen);
							BtnReconnectIB.Visibility = Visibility.Collapsed;
						}));
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(new Action(() =>
						{
							ConnectionIB.Foreground = new SolidColorBrush(Constants.Colors.LightRed);
							BtnReconnectIB.Visibility = Visibility.Visible;
						}));
					}
				}
				catch (Exception exception)
				{
					// Errors are logged and the loop keeps running.
					Log.AppendError(string.Format("Connection checker worker error \r\n{0}", exception));
				}
				Thread.Sleep(10000);
			}
		}

		private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			Log.AppendError(unhandledExceptionEventArgs.ExceptionObject.ToString());
		}

		private void OnContentRendered(object sender, EventArgs eventArgs)
		{
		}

		private void OnApplicationClosed(object sender, EventArgs eventArgs)
		{
			// Saves the global config first, then checks SavingInProgress once a second, giving up
			// after ten tries, so the wait is about ten seconds at most.
			int counter = 0;
			SettingsService.OverwriteConfig<AppConfig>("DSGlobalConfig", App.Config);
			while (SavingInProgress && counter < 10)
			{
				Thread.Sleep(1000);
				counter++;
			}
		}

		/// <summary>
		/// Initializes the form
		/// </summary>
		public void Initialize()
		{

			#region .: LAUNCHERS, ASYNC TASKS, :.
			// The background thread does the slow loading: vendors, then views, then the
			// connection checker, and only then does it show and activate the window and complete
			// the splash screen. Every UI access goes through the dispatcher.
			var thread = new Thread(async () =>
			{
				App.SplashScreen.AddMessage("Initializing Log");
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					ViewLog.Initialize(Log);
				}));
				StrategyVendors = new List<IStrategyVendor>();

				#region .: Load Custom Strategy Library :.
				App.SplashScreen.AddMessage("Initializing Custom Strategy Vendors");
				FileService.TryCreateDir(Constants.Paths.CustomVendorsDir);
				var customVendorDlls = FileService.GetAllFilesInDir(Constants.Paths.CustomVendorsDir, new[] { ".dll" }, SearchOption.TopDirectoryOnly);

				// Adds the vendor folder to the assembly probing path so references of the custom
				// DLLs can be found there.
				AppDomain.CurrentDomain.AppendPrivatePath(Constants.Paths.CustomVendorsDir);
				
				if (!Directory.Exists(Constants.Paths.TempDir))
				{
					Directory.CreateDirectory(Constants.Paths.TempDir);
				}

				// Copy custom vendors to the temp folder
				foreach (var customDll in customVendorDlls)
				{
					try
					{
						// Each copy overwrites a file of the same name; a failed copy is logged
						// and the other copies continue.
						var target = Path.Combine(Constants.Paths.TempDir, Path.GetFileName(customDll));
						File.Copy(customDll, target, true);
					}
					catch (Exception e)
					{
						Log.AppendError("Error moving custom vendor or its reference to the temp folder: " + e.ToString());
					}
				}

				foreach (var customDll in customVendorDlls)
				{
					try
					{
						// Loads from the vendors folder path, not the temp copy; a failure in one
						// DLL is logged and the next DLL is tried.
						var assembly = Common.LoadAssembly(customDll);
						var vendors = Common.FindTypeInAssembly(assembly, typeof(IStrategyVendor), Log);

						foreach (var v in vendors)
						{
							Application.Current.Dispatcher.Invoke(new Action(() =>
							{
								// Each matching type is created with its parameterless constructor
								// on the UI thread and tagged with the path of the DLL it came
								// from.
								var instance = Activator.CreateInstance(v);
								var customStrategyVendor = instance as IStrategyVendor;
								customStrategyVendor.DllPath = customDll;
								StrategyVendors.Add(customStrategyVendor);
							}));	
						}
					}
					catch (Exception e)
					{
						Log.AppendError("Error loading custom strategy vendor library at " + customDll + "\r\nCannot load assembly: " + e.Message);
						Log.AppendSilentError(e.ToString());
					}
				}
				#endregion

				App.SplashScreen.AddMessage("Initializing UI");
				// The debug tabs below read the first executor's settings, so ViewExecutor must be
				// initialized before them.
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					App.SplashScreen.AddMessage("Initializing UI - Portfolios");
					ViewPortfolioManager.Initialize();

					App.SplashScreen.AddMessage("Initializing UI - Charting");
					ViewChart.Initialize();

					App.SplashScreen.AddMessage("Initializing UI - Backtester");
					ViewBacktester.Initialize(Log);

					App.SplashScreen.AddMessage("Initializing UI - Optimizer");
					ViewOptimizer.Initialize(Log);

					App.SplashScreen.AddMessage("Initializing UI - Asset Manager");
					ViewAssets.Initialiaze(Log);

					App.SplashScreen.AddMessage("Initializing UI - Executor");
					// Index 1 matches the starting value of ExecutorIndex.
					ViewExecutor.Initialize(1);

					// The DEBUG and KRAKEN DEBUG tabs read the first executor's settings.
					ViewDebug.Initialize(Log, ViewExecutor.ViewSettings);
					ViewKrakenDebug.Initialize(Log, ViewExecutor.ViewSettings);

					ViewP2P.Initialize();

					ViewStrategyManager.Initialize();
				}));

				App.SplashScreen.AddMessage("Starting application");

				// start monitoring connections
				ConnectionChecker.DoWork += ConnectionCheckerDoWork;
				// Started only after every view has been initialized.
				ConnectionChecker.RunWorkerAsync();

				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					Show();
					Activate();
				}));
				App.SplashScreen.LoadComplete();
			});

			thread.Start();
			#endregion

			#region .: Supported Brokers :.
			// Built on the calling thread while the background thread runs; each connector gets
			// its own MainWindowManipulator.
			SupportedBrokers = new List<Broker>();
			LblVersion.Text = Common.GetVersion();

			// hide ib checker if it hasn't loaded
			ConnectionIBPanel.Visibility = Visibility.Collapsed;
			BtnReconnectIB.Visibility = Visibility.Collapsed;

			ConnectionIBPanel.Visibility = Visibility.Visible;
			BtnReconnectIB.Visibility = Visibility.Visible;

			SupportedBrokers.Add(new Broker(BrokerIds.InteractiveBrokers, "Interactive Brokers", new APIConnector.InteractiveBrokers(new MainWindowManipulator())));
			SupportedBrokers.Add(new Broker(BrokerIds.Kraken, "Kraken", new APIConnector.Kraken(new MainWindowManipulator())));
			SupportedBrokers.Add(new Broker(BrokerIds.OANDA, "OANDA", 
				new APIConnector.Oanda(new MainWindowManipulator())));

			#endregion
		}

		public void Update()
		{
		}

		private void PopulateData()
		{
		}
		#endregion

		private void ReconnectIB(object sender, RoutedEventArgs e)
		{
			// Throws if there is no Interactive Brokers entry; it calls Connect with 7496 and then
			// reads the state once to set the indicator.
			var brokerIb = (APIConnector.InteractiveBrokers)SupportedBrokers.SingleOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers).APIInterface;
			brokerIb.Connect(7496);

			if (brokerIb.IsConnected())
			{
				ConnectionIB.Foreground = new SolidColorBrush(Constants.Colors.LightGreen);
				BtnReconnectIB.Visibility = Visibility.Collapsed;
			}
			else
			{
				// On failure the reconnect button stays visible for another try.
				ConnectionIB.Foreground = new SolidColorBrush(Constants.Colors.LightRed);
			}
		}

		private void TabablzControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{

		}

		private void BtnNewExecutor_Click(object sender, RoutedEventArgs e)
		{
			// Incremented before naming, so the first added tab is EXECUTOR 2, after the built-in
			// executor 1.
			ExecutorIndex++;
			string execName = $"EXECUTOR {ExecutorIndex}";
			var newView = new ViewExecutor();
			var newTab = new TabItem()
			{
				Header = execName,
				Content = newView
			};
			ExecutorTabs.Items.Add(newTab);
			// The view is placed in its tab before it is initialized with its index.
			newView.Initialize(ExecutorIndex);
		}

		private void BtnLogReader_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var process = new System.Diagnostics.Process();
				// Starts the log reader executable from the application's base directory,
				// maximized.
				process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"DordeRo.LogReader.exe";
				process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
				process.Start();
			}
			catch (Exception ex)
			{
				var msg = ex.Message;
				// Only this exact message text is replaced; any other error message is shown as it
				// is.
				if (ex.Message == "The system cannot find the file specified") { msg = "It appears the DordeRo Log Reader executable is missing..."; }
				MessageBox.Show(msg, "Error starting strategy log reader", MessageBoxButton.OK, MessageBoxImage.Error);
			};
		}
	}
}
