/*
 * Debug panel whose button handlers each run one broker or service call by hand: Twitter lookups,
 * a test e-mail, instrument lists, market and limit orders, candles, balances, trades and a trade
 * modification. Initialize must run before any click, because it builds the SQL service, the
 * shared Executor with a fresh GUID id and a first ExecutorAccount, and the handlers use these.
 * Each broker handler re-reads settings from the settings control. It then initializes the
 * selected broker's API interface with settings of that broker's type, usually makes a fresh
 * ExecutorAccount, and calls the API with fixed test instruments, volumes and prices.
 */
using DordeRo.Domain.Brokers;
using DordeRo.Domain.Brokers.APIConnectors;
using DordeRo.Domain.Brokers.InteractiveBrokers;
using DordeRo.Domain.Brokers.Kraken;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.UX.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Tweetinvi;
using Tweetinvi.Models;
using System.Windows;
using DordeRo.Domain.StrategyExecution;
using DordeRo.Domain.Inheritance;
using System.Threading.Tasks;
using Twitter = DordeRo.Domain.Brokers.APIConnectors.APIConnector.Twitter;

namespace DordeRo.UX.Views
{
	/// <summary>
	/// Interaction logic for ViewDebug.xaml
	/// </summary>
	public partial class ViewDebug
	{
		private MainWindowManipulator Manipulator { get; set; }
		public LogMessenger Log { get; set; }
		private SQLService Database { get; set; }
		internal ExecutorSettingsControl ExecutorSettingsView { get; set; }

		/// <summary>
		/// Replaced on every click by what ExecutorSettingsView collects, so each handler acts on
		/// the values the control shows at that moment.
		/// </summary>
		public ExecutorSettings? Settings { get; set; }
		public ExecutorAccount? ExecutorAccount { get; set; }
		/// <summary>
		/// Created in Initialize; handlers pass it with ! into broker settings, so they depend on
		/// Initialize having run.
		/// </summary>
		public Executor? Executor { get; set; }
		public ViewDebug ()
		{
			InitializeComponent();
			Manipulator = new MainWindowManipulator();
		}
		/// <summary>
		/// The Executor built here gets a new GUID id, and the ExecutorAccount is keyed on that
		/// same id.
		/// </summary>
		public void Initialize (LogMessenger log, ExecutorSettingsControl executorSettings)
		{
			Log = log;
			Settings = new ExecutorSettings();
			Database = new SQLService(Log);

			ExecutorSettingsView = executorSettings;
			Executor = new Executor(ExecutorSettingsView); 
			Executor.ExecutorId = Guid.NewGuid().ToString();
			ExecutorAccount = new ExecutorAccount(Log, Executor.ExecutorId);
		}
		/// <summary>
		/// async void lets the click await the Twitter calls; ConfigureAwait(true) resumes each
		/// continuation on the UI context. The results are kept only in locals.
		/// </summary>
		private async void BtnTwitter_Click (object sender, RoutedEventArgs e)
		{
			Twitter twit = new Twitter(Log);
			ITweet[]? tweets = await twit.GetTweets("btc").ConfigureAwait(true);
			string desc = await twit.GetUserDescription("elonmusk").ConfigureAwait(true);
			ITweet[]? asdasd = await twit.GetUserTweets("elonmusk").ConfigureAwait(true);
		}
		private void BtnCreateTrlStp_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);
			// Always uses Interactive Brokers settings, whatever broker the control selects.
			Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);
			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			Instrument appl = new Instrument(); appl.Initialize("AAPL", "Apple", 1, 0.01M, 2, "NYSE", "STK", "USD");
			// First order: 10 units with one target at 210 and one stop at 190, each closing all
			// 10.
			int vol = 10; LimitClose[] trailings = new LimitClose[] { new LimitClose(210, vol) }; LimitClose[] stops = new LimitClose[] { new LimitClose(190, vol) };
			// Discarding the result with _ lets the handler return without waiting for the order
			// call.
			_ = Settings.Broker.APIInterface.OrderMarketLong(ExecutorAccount, appl, vol, trailings, stops);
			// Second order: 11 units with no targets and one stop at 1 for all 11; the call also
			// passes true as an extra final argument.
			int volOption = 11; LimitClose[] trailingsOption = new LimitClose[0]; LimitClose[] stopsOption = new LimitClose[] { new LimitClose(1, volOption) };
			_ = Settings.Broker.APIInterface.OrderMarketLong(ExecutorAccount, appl, volOption, trailingsOption, stopsOption, true);
		}
		private void BtnSendEmail_Click (object sender, RoutedEventArgs e)
		{
			string title = "TEST ALERT";
			// The body carries the machine name and local IP address, so a received message shows
			// which server sent it.
			string body = $"ACCOUNT P&L :\r\n \r\n" + $"Server: {System.Environment.MachineName} @ {Common.GetLocalIPAddress()}";
			MailerService.SendTradeNotification("DiamondCrypto", title, body);
		}
		private void BtnGetAssets_Click (object sender, RoutedEventArgs e)
		{
			// Unlike the order buttons, this handler serves every broker: each gets the settings its
			// Initialize takes, as Executor.InitializeBroker gives them.
			Settings = ExecutorSettingsView.CollectSettings(Log);
			// Interactive Brokers and Kraken get their own settings objects; any other broker
			// receives the bare account id string.
			object brokerSettings = Settings.Broker.BrokerId switch
			{
				BrokerIds.InteractiveBrokers => new BrokerSettingsIB(Settings.AccountId!, Executor!),
				BrokerIds.Kraken => new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!),
				_ => Settings.AccountId!
			};
			Settings.Broker.APIInterface.Initialize(brokerSettings, Settings, Database);
			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			Settings.Broker.APIInterface.GetInstruments();
		}
		private void BtnOrderMktLong_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			// Only Interactive Brokers is initialized here; other brokers keep their API interface
			// as CollectSettings returned it.
			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				ExecutorAccount.AccId = Settings.AccountId;
				BrokerSettingsIB brokerSettings = new BrokerSettingsIB(Settings.AccountId!, Executor!);
				Settings.Broker.APIInterface.Initialize(brokerSettings, Settings, Database);
			}
			
			// The order is placed under a new account keyed on a fresh GUID.
			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());


			Instrument appl = new Instrument(); appl.Initialize("AAPL", "Apple", 1, 0.01M, 2, "NYSE", "STK", "USD");
			// vol / 2 is integer division, so 100 / 2 = 50 units are ordered, with a target at
			// 3000 and a stop at 1, each for 50.
			int vol = 100; LimitClose[] trailings = new LimitClose[] { new LimitClose(3000, vol / 2) }; LimitClose[] stops = new LimitClose[] { new LimitClose(1, vol / 2) };
			_ = Settings.Broker.APIInterface.OrderMarketLong(ExecutorAccount, appl, vol / 2, trailings, stops);
		}
		private void BtnTestOption_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				ExecutorAccount.AccId = Settings.AccountId;
				BrokerSettingsIB brokerSettings = new BrokerSettingsIB(Settings.AccountId!, Executor!);
				Settings.Broker.APIInterface.Initialize(brokerSettings, Settings, Database);
			}
			
			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());

			Instrument appl = new Instrument(); appl.Initialize("AAL", "AAL", 1, 0.01M, 2, "SMART", "OPT", "USD");
			appl.ContractInformation.OptionRight = "C"; appl.ContractInformation.OptionStrike = 289; appl.ContractInformation.OptionExpirationDateRangeFrom = 7; appl.ContractInformation.OptionExpirationDateRangeTo = 14;
			// One contract with empty target and stop arrays, so no closing levels are passed.
			int vol = 1; LimitClose[] trailings = new LimitClose[0]; LimitClose[] stops = new LimitClose[0];
			_ = Settings.Broker.APIInterface.OrderMarketLong(ExecutorAccount, appl, vol, trailings, stops);
		}
		private void BtnOrderLmtLong_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				ExecutorAccount.AccId = Settings.AccountId;
				// This branch builds a separate Executor from the same settings view instead of
				// passing the shared one.
				BrokerSettingsIB brokerSettings = new BrokerSettingsIB(Settings.AccountId!, new Executor(ExecutorSettingsView));
				Settings.Broker.APIInterface.Initialize(brokerSettings, Settings, Database);
			}
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!), Settings, Database);
			}
			// No new account is made here: the order uses the account from Initialize or an
			// earlier click, with AccId just set for Interactive Brokers.
			Instrument appl = new Instrument(); appl.Initialize("AAPL", "Apple", 1, 0.01M, 2, "NYSE", "STK", "USD");
			int vol = 10; LimitClose[] trailings = new LimitClose[] { new LimitClose(3000, vol) }; LimitClose[] stops = new LimitClose[] { new LimitClose(1, vol) };
			// Buy limit for 10 units at 200, with a target at 3000 and a stop at 1, each closing
			// all 10.
			_ = Settings.Broker.APIInterface.OrderBuyLimit(ExecutorAccount, appl, vol, 200, trailings, stops);
		}

		private void BtnTestKraken_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			// Only Kraken is initialized; for it the account's AccId takes the API key.
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{
				ExecutorAccount.AccId = Settings.APIKey;
				BrokerSettingsKraken brokerSettings = new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!);
				Settings.Broker.APIInterface.Initialize(brokerSettings, Settings, Database);
			}
										
			// Keyed on the shared Executor's id rather than on a new GUID as in most other
			// handlers.
			ExecutorAccount = new ExecutorAccount(Log, Executor!.ExecutorId);			

			List<Instrument> instruments = Settings.Broker.APIInterface.GetInstruments();
			// SingleOrDefault returns null when no instrument has this symbol and throws when
			// several do; ! only silences the nullable warning, so a null goes on to the order
			// call.
			Instrument instrument = instruments.SingleOrDefault(x => x.Symbol == "XETHZEUR")!;
			// Market long of 0.1 with one target at 400 and one stop at 100, each for the full
			// 0.1.
			double volume = 0.1; double priceEntry = 300; LimitClose[] trailings = new LimitClose[] { new LimitClose(400, volume) }; LimitClose[] stops = new LimitClose[] { new LimitClose(100, volume) };
			_ = Settings.Broker.APIInterface.OrderMarketLong(ExecutorAccount, instrument, volume, trailings, stops);
						
		}

		/// <summary>
		/// Handles both brokers; the daily candles span the last 300 days up to now.
		/// </summary>
		private async void BtnTestKrakenGetCandles_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);

			}
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{				
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!), Settings, Database);
			}
			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			List<Instrument> instruments = Settings.Broker.APIInterface.GetInstruments();
			Instrument instrument = instruments.SingleOrDefault(x => x.Symbol == "XXBT")!;
			// Awaited, so the candle list is fetched before the handler ends; the list stays in a
			// local.
			List<OHLCEntry> candles = await Settings.Broker.APIInterface.GetCandles(instrument, Timeframes.D, DateTime.Now.AddDays(-300), DateTime.Now);
		}
		private void BtnKrakenGetBalance_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);
			}
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!), Settings, Database);
			}

			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			List<Instrument> instruments = Settings.Broker.APIInterface.GetInstruments();
			Instrument instrument = instruments.SingleOrDefault(x => x.Symbol == "XXBT")!;
			// Account info is requested for the new account; the instrument looked up above is not
			// passed.
			Settings.Broker.APIInterface.GetAccInfo(ExecutorAccount);
		}

		private void BtnKrakenGetTrades_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);
			}
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!), Settings, Database);
			}

			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			List<Instrument> instruments = Settings.Broker.APIInterface.GetInstruments();
			// Trades are requested across the whole instrument list returned by the broker.
			Settings.Broker.APIInterface.GetTrades(ExecutorAccount, instruments);
		}
		private void BtnKrakenCancelOrder_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);
			}
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!), Settings, Database);
			}

			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			List<Instrument> instruments = Settings.Broker.APIInterface.GetInstruments();
		}
		private void BtnKrakenModifyTrade_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			if(Settings.Broker.BrokerId == BrokerIds.InteractiveBrokers)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);
			}
			if(Settings.Broker.BrokerId == BrokerIds.Kraken)
			{
				Settings.Broker.APIInterface.Initialize(new BrokerSettingsKraken(Settings.APIKey!, Settings.APISecret!, Executor!), Settings, Database);
			}

			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());
			List<Instrument> instruments = Settings.Broker.APIInterface.GetInstruments();
			Instrument instrument = instruments.SingleOrDefault(x => x.Symbol == "XREPZEUR")!;
			double volume = 10;

			// Builds an open long trade in memory: entry limit 10, target 20 and stop 5, all for
			// volume 10, with fixed Ids.
			ExecutorTrade trade = new ExecutorTrade();
			trade.Instrument = instrument;
			trade.Symbol = instrument.Symbol;
			trade.Volume = volume;
			trade.Side = TradeSides.Long;
			trade.State = TradeStates.Open;
			trade.Id = "OZALIP-23J7Z-2QWRK5";
			trade.LimitEntryPrice = 10;
			LimitClose target = new LimitClose(20, volume);		target.Id = "OU6OMT-WNFDC-RFFSQX";
			LimitClose stop = new LimitClose(5, volume);		stop.Id = "OQMWVJ-7375O-OLR7D5";
			trade.AddTarget(target);
			trade.AddStop(stop);

			// The replacements keep the same Ids as the target and stop added above, moving the
			// target from 20 to 19 and the stop from 5 to 3.
			LimitClose newTarget = new LimitClose(19, volume);		newTarget.Id = "OU6OMT-WNFDC-RFFSQX";
			LimitClose newStop = new LimitClose(3, volume);			newStop.Id = "OQMWVJ-7375O-OLR7D5";

			Settings.Broker.APIInterface.ModifyTrade(ExecutorAccount, trade, newTarget, newStop, false);
		}
		private void BtnIBGetOptionPrice_Click (object sender, RoutedEventArgs e)
		{
			Settings = ExecutorSettingsView.CollectSettings(Log);

			// Always initializes Interactive Brokers, whatever broker is selected.
			Settings.Broker.APIInterface.Initialize(new BrokerSettingsIB(Settings.AccountId!, Executor!), Settings, Database);
			ExecutorAccount = new ExecutorAccount(Log, Guid.NewGuid().ToString());

			Instrument contractOption = new Instrument(); contractOption.Initialize("AAPL", "Apple", 1, 0.01M, 2, "NYSE", "OPT", "USD");
			// A second, longer Initialize call on the same instance follows the first, passing
			// another identifier string and further numeric fields.
			contractOption.Initialize("AAPL", "AAPL191206C00277500", "AAPL opt", 1, 0.01M, 1M, 2, "SMART", "OPT", "USD", 1, 1, 0, 1, 1);
			// Requests m15 candles covering the past day; the result is discarded, so the handler
			// does not wait for it.
			_ = Settings.Broker.APIInterface.GetCandles(contractOption, Timeframes.m15, DateTime.Now.AddDays(-1), DateTime.Now);
		}
	}
}
