/*
 * Runs strategies against a live broker account. Execute reads the settings from the view,
 * initializes the broker and the views, then starts Run on a worker task. Run prepares the vendor,
 * strategies, account and candles, then loops once a second: it refreshes bars from the broker's
 * data requests, fires the market open/close and daily action hooks, runs ExecuteStrategies when a
 * trigger fires, and syncs trades. Results from the loop and from broker callbacks all pass
 * through ExecuteTrades, which places them via PlaceResult under one lock and journals them in the
 * database. Settings, ExecutorAccount and Portfolio are shared by all of these, and only Execute
 * sets them up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DordeRo.Domain.StrategyExecution
{
    using Brokers.InteractiveBrokers;
    using Brokers.Kraken;
    using Brokers.UnifiedData;
    using Data;
    using Enums;
    using Helpers;
    using Inheritance;
    using StrategyExecution.Results;

    /// <summary>
    /// Live-trading loop: runs the vendor's strategies on a broker account the way the Backtester
    /// runs them on history, turns their results into broker orders and journals them.
    /// </summary>
    public class Executor
    {
        /// <summary>
        /// Supplies the settings, the window manipulator for the state indicators, the dispatcher
        /// for UI work and the stop button raised on a fatal result.
        /// </summary>
        private ExecutorSettingsControl SettingsView { get; set; }
        private ExecutorSettings Settings { get; set; }
        private LogMessenger Log { get; set; }
        private SQLService Database { get; set; }
        private ExecutorChartsControl Chart { get; set; }
        private ExecutorPositionsControl Positions { get; set; }
        /// <summary>
        /// A new source is made by each Execute; StopExecution cancels it, ending the loop at its
        /// next check or delay.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Serializes ExecuteTrades between the loop and the hook tasks started by RunHook, so
        /// their orders and journal entries do not interleave.
        /// </summary>
        private readonly object executionLock = new object();

        /// <summary>
        /// A fresh GUID per Executor, handed to the ExecutorAccount.
        /// </summary>
        public string ExecutorId { get; set; } = Guid.NewGuid().ToString();
        public ExecutorAccount ExecutorAccount { get; set; }
        public Portfolio Portfolio { get; set; }
        public List<Instrument> AdditionalInstruments { get; set; } = new List<Instrument>();

        /// <summary>
        /// Read through whatever Settings currently holds, so after ReinitSettings the broker of
        /// the new settings is used.
        /// </summary>
        private BrokerAPI BrokerAPI => Settings.Broker.APIInterface;

        public Executor(ExecutorSettingsControl settingsView)
        {
            SettingsView = settingsView;
        }

        /// <summary>
        /// Collects the settings from the view, connects the broker, loads the data and starts the
        /// loop on a worker thread; returns at once.
        /// </summary>
        public void Execute(LogMessenger log, ExecutorChartsControl chart, ExecutorPositionsControl positions)
        {
            Log = log;
            Chart = chart;
            Positions = positions;
            // On a null result the executor stays unstarted, although Log, Chart and Positions are
            // already assigned.
            Settings = SettingsView.CollectSettings(log);
            if (Settings == null)
            {
                return;
            }

            Settings.PositionsView = positions;
            Database = SettingsView.WindowManipulator.GetDatabase();
            Portfolio = Settings.Portfolio;
            // An empty list stands in when there is no vendor or it needs nothing extra.
            AdditionalInstruments = Settings.StrategyVendor?.AdditionalInstrumentsNeeded ?? new List<Instrument>();
            Settings.AdditionalInstruments = AdditionalInstruments;
            ExecutorAccount = new ExecutorAccount(log, ExecutorId) { ExecutionSettings = Settings };
            ExecutorAccount.NonTradeableMarginBalance = Settings.MarginMaintenanceBalance;
            // Settings gets the account's own trades collection, so strategies reading it see what
            // the broker sync writes.
            Settings.AllTrades = ExecutorAccount.AllTrades;

            // The broker is initialized before the views and the loop make BrokerAPI calls.
            InitializeBroker();
            SettingsView.WindowManipulator.SetExecutorState(true);
            SettingsView.WindowManipulator.SetConnectionExecutorColor(new SolidColorBrush(Constants.Colors.LightGreen));
            Positions.InitPositions(ExecutorAccount, Settings.Broker);
            Positions.InitWatchlist(AdditionalInstruments, Portfolio, BrokerAPI);

            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            // The token also goes to Task.Run, so a source cancelled before the task starts keeps
            // Run from running.
            Task.Run(() => Run(token), token);
        }

        public void StopExecution()
        {
            // With Settings null the executor was never started, so only the cancellation happens.
            cancellation?.Cancel();
            if (Settings != null)
            {
                BrokerAPI.UnsubscribePnL();
                SettingsView.WindowManipulator.SetExecutorState(false);
                SettingsView.WindowManipulator.SetConnectionExecutorColor(new SolidColorBrush(Constants.Colors.LightRed));
                Log.AppendInfo("Execution stopped.");
            }
        }

        /// <summary>
        /// Reads the settings from the view again; with transmit the running strategies get them.
        /// </summary>
        public void ReinitSettings(bool transmit)
        {
            // Without a started log a temporary "Executor" channel takes the view's messages.
            ExecutorSettings newSettings = SettingsView.CollectSettings(Log ?? new LogMessenger("Executor"));
            // Nothing changes when the view rejects the settings or execution was never started.
            if (newSettings == null || Settings == null)
            {
                return;
            }

            // Execute sets these runtime objects after collecting, so a freshly collected object
            // needs them carried over; Portfolio and Database stay those from the start.
            newSettings.Log = Settings.Log;
            newSettings.PositionsView = Settings.PositionsView;
            newSettings.AdditionalInstruments = Settings.AdditionalInstruments;
            newSettings.AllTrades = ExecutorAccount.AllTrades;
            Settings = newSettings;
            // Without transmit the vendor keeps its old CurrentExecutionSettings, while the loop
            // and hooks pass the new Settings directly.
            ExecutorAccount.ExecutionSettings = newSettings;
            if (transmit)
            {
                Settings.StrategyVendor.CurrentExecutionSettings = Settings;
                Log.AppendInfo("Settings transmitted to the running strategies.");
            }
        }

        public void PerformCustomVendorAction()
        {
            if (Settings == null)
            {
                Log = Log ?? new LogMessenger("Executor");
                Log.AppendError("Start the execution before the custom vendor action.");
                return;
            }

            // Fire-and-forget: the action's results are placed on a worker task.
            RunHook(Settings.StrategyVendor.CustomVendorAction(Settings));
        }

        #region Broker callbacks
        /// <summary>
        /// The broker calls these because InitializeBroker passes this executor to it; each
        /// forwards to the vendor hook and places the resulting orders off the caller's thread.
        /// They expect Settings to be set.
        /// </summary>
        public void OnPositionModified(int reqId, string symbol, double volume)
        {
            RunHook(Settings.StrategyVendor.OnPositionModified(symbol, Settings));
        }

        public void OnPositionPartiallyClosed(int reqId, string symbol, double volume)
        {
            RunHook(Settings.StrategyVendor.OnPositionPartiallyClosed(symbol, Settings));
        }

        public void OnLimitTradeFilled(string orderId, string symbol, double position, double averageCost)
        {
            RunHook(Settings.StrategyVendor.OnLimitTradeFilled(Settings));
        }

        public void OnPositionAdded(int reqId, string symbol, double volume)
        {
            RunHook(Settings.StrategyVendor.OnPositionAdded(symbol, Settings));
        }

        public void OnPositionClosed(int reqId, string symbol, double volume, double price)
        {
            RunHook(Settings.StrategyVendor.OnPositionClosed(symbol, Settings));
        }
        #endregion

        private void InitializeBroker()
        {
            // IB gets the account id and Kraken the API key and secret, both with this executor
            // for callbacks; any other broker gets only the account id.
            switch (Settings.Broker.BrokerId)
            {
                case BrokerIds.InteractiveBrokers:
                    BrokerAPI.Initialize(new BrokerSettingsIB(Settings.AccountId, this), Settings, Database);
                    break;
                case BrokerIds.Kraken:
                    BrokerAPI.Initialize(new BrokerSettingsKraken(Settings.APIKey, Settings.APISecret, this), Settings, Database);
                    break;
                default:
                    BrokerAPI.Initialize(Settings.AccountId, Settings, Database);
                    break;
            }
        }

        private async Task Run(CancellationToken token)
        {
            try
            {
                // Vendor and strategies are initialized before the settings reach the vendor and
                // before any data is loaded.
                Settings.StrategyVendor.Initialize();
                Settings.Strategies.ForEach(x => x.Initialize());
                Settings.StrategyVendor.CurrentExecutionSettings = Settings;

                await BrokerAPI.GetAccInfo(ExecutorAccount);
                await LoadData();
                await SyncTrades();
                Log.AppendInfo($"Execution started on {Portfolio.Instruments.Count} instruments.");

                // MinValue lets the every-X-seconds trigger and both daily action checks pass on
                // the first loop; lastSync starts now because SyncTrades just ran.
                DateTime lastRun = DateTime.MinValue;
                DateTime lastSync = DateTime.Now;
                DateTime lastGivenTimeRun = DateTime.MinValue;
                DateTime lastOpenActions = DateTime.MinValue;
                DateTime lastCloseActions = DateTime.MinValue;
                Dictionary<string, OHLCEntry> lastBars = new Dictionary<string, OHLCEntry>();
                // The state at start fires no hook; only a later change does.
                bool wasOpen = Settings.IsMarketOpen;

                while (!token.IsCancellationRequested)
                {
                    DateTime now = DateTime.Now;
                    RefreshData();
                    // A 24-hour market counts as always open and never gets open or close hooks.
                    bool open = Settings.MarketOpen24Hours || Settings.IsMarketOpen;

                    if (!Settings.MarketOpen24Hours && open != wasOpen)
                    {
                        RunHook(open ? Settings.StrategyVendor.OnMarketOpen(Settings) : Settings.StrategyVendor.OnMarketClose(Settings));
                        wasOpen = open;
                    }

                    // Both action times are times of day.
                    if (Settings.AfterMarketOpenActionsEnabled && lastOpenActions.Date != now.Date && now.TimeOfDay >= Settings.TimeAfterMarketOpenToExecActions)
                    {
                        // Runs once per calendar day. With the time set to 09:45 it fires on the
                        // first pass at or after 09:45 and not again that day; started at 14:00,
                        // it fires on the first pass. It does not depend on the market being open.
                        lastOpenActions = now;
                        RunHook(Settings.StrategyVendor.AfterMarketOpenActions(Settings));
                    }

                    if (Settings.BeforeMarketCloseActionsEnabled && lastCloseActions.Date != now.Date && now.TimeOfDay >= Settings.TimeBeforeMarketCloseToExecActions)
                    {
                        // Same once-a-day rule as the open actions, using its own date.
                        lastCloseActions = now;
                        RunHook(Settings.StrategyVendor.PreMarketCloseActions(Settings));
                    }

                    bool newBar = false;
                    bool newData = false;
                    foreach (Instrument instrument in Portfolio.Instruments)
                    {
                        // An instrument with no main-timeframe bars is skipped and adds nothing to
                        // either flag.
                        OHLCEntry last = instrument.MainTFData?.Data.LastOrDefault();
                        if (last == null)
                        {
                            continue;
                        }

                        // On the first pass nothing is known, so every instrument with data counts
                        // as both a new bar and new data.
                        lastBars.TryGetValue(instrument.Id, out OHLCEntry known);
                        newBar |= known == null || known.Date != last.Date;
                        newData |= known == null || known.Close != last.Close || known.Volume != last.Volume;
                        // What PrepareFromRecentBar makes of the bar becomes the reference for the
                        // next pass.
                        lastBars[instrument.Id] = OHLCEntry.PrepareFromRecentBar(last);
                    }

                    // Only the time of day is compared: with a start of 09:30, a pass at 09:29
                    // does not trade and one at 09:30 does.
                    bool tradingStarted = Settings.MarketOpen24Hours || !Settings.TradingStartTime.HasValue || now.TimeOfDay >= Settings.TradingStartTime.Value.TimeOfDay;
                    // Any enabled trigger suffices. For example, with ExecuteEverySecs at 60 a run
                    // at 10:00:00 allows the next at 10:01:00 or later; the given-time trigger
                    // fires once per day at or after ExecTime.
                    bool execute = (Settings.ExecuteOnNewBar && newBar)
                        || (Settings.ExecuteOnNewData && newData)
                        || (Settings.ExecuteEveryXSecs && (now - lastRun).TotalSeconds >= Settings.ExecuteEverySecs)
                        || (Settings.ExecuteAtGivenTime && Settings.ExecTime.HasValue && lastGivenTimeRun.Date != now.Date && now.TimeOfDay >= Settings.ExecTime.Value.TimeOfDay);

                    // A trigger blocked here is retried each second, since lastRun and
                    // lastGivenTimeRun change only when strategies run.
                    if (execute && tradingStarted && (open || Settings.AfterHoursSignalGenEnabled))
                    {
                        lastRun = now;
                        if (Settings.ExecuteAtGivenTime)
                        {
                            lastGivenTimeRun = now;
                        }

                        ExecuteStrategies(now);
                    }

                    // Private broker calls are rate limited, so trades are synced after each
                    // execution and otherwise every 30 seconds.
                    if (lastRun == now || (now - lastSync).TotalSeconds >= 30)
                    {
                        // now is taken fresh each pass, so lastRun equals it only when strategies
                        // ran in this pass.
                        lastSync = now;
                        await SyncTrades();
                    }

                    // On cancellation the delay throws TaskCanceledException, which ends the loop
                    // quietly.
                    await Task.Delay(1000, token);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other exception ends the loop; the log gets the full exception and the
                // indicators are reset on the UI thread.
                Log.AppendError("Execution stopped by an error: " + e);
                SettingsView.Dispatcher.Invoke(() =>
                {
                    SettingsView.WindowManipulator.SetExecutorState(false);
                    SettingsView.WindowManipulator.SetConnectionExecutorColor(new SolidColorBrush(Constants.Colors.LightRed));
                });
            }
        }

        /// <summary>
        /// Gets the bars of every timeframe the strategies need, for the portfolio and the
        /// vendor's additional instruments; RefreshData then brings in the broker's realtime
        /// updates.
        /// </summary>
        private async Task LoadData()
        {
            // The union of the main, vendor and strategy timeframes: main H1 with a vendor needing
            // H1 and D1 gives H1 and D1.
            List<Timeframes> timeframes = new List<Timeframes> { Settings.MainTimeframe };
            timeframes.AddRange(Settings.StrategyVendor.RequiredTimeframes);
            Settings.Strategies.ForEach(x => timeframes.AddRange(x.RequiredTimeframes));
            timeframes = timeframes.Distinct().ToList();

            foreach (Instrument instrument in Portfolio.Instruments.Concat(AdditionalInstruments))
            {
                instrument.MainTimeframe = Settings.MainTimeframe;
                foreach (Timeframes tf in timeframes)
                {
                    // 500 bars per timeframe; a null answer is logged and the remaining timeframes
                    // and instruments still load.
                    List<OHLCEntry> bars = await BrokerAPI.GetCandles(instrument, tf, 500, null);
                    if (bars == null)
                    {
                        Log.AppendError($"No data received for {instrument.Symbol} {tf}.");
                        continue;
                    }

                    OHLCDataList dataList = new OHLCDataList();
                    dataList.Initialize(tf, bars, Log);
                    instrument.AddOrUpdateDataList(dataList);
                }

                // Invoke blocks until the chart has shown the instrument on the UI thread.
                Chart.Dispatcher.Invoke(() => Chart.UpdateInstrment(instrument));
            }
        }

        /// <summary>
        /// The broker's realtime updates land in its data requests (one per instrument and
        /// timeframe); a list whose last bar is no longer the request's latest takes its bars.
        /// </summary>
        private void RefreshData()
        {
            foreach (Instrument instrument in Portfolio.Instruments.Concat(AdditionalInstruments))
            {
                // Walks a copy so the instrument's lists may change while refreshed ones are
                // added.
                foreach (OHLCDataList dataList in instrument.DataLists.ToList())
                {
                    // Matches the request by display name and timeframe, then orders its candles
                    // by date.
                    List<OHLCEntry> bars = BrokerAPI.DataRequests.Values.FirstOrDefault(x => x != null && x.DisplayName == instrument.DisplayName && x.Timeframe == dataList.Timeframe)?.Candles.Values.OrderBy(x => x.Date).ToList();
                    // The list is rebuilt only when the request's last candle differs from the
                    // list's last entry.
                    if (bars != null && bars.Any() && bars.Last() != dataList.Data.LastOrDefault())
                    {
                        OHLCDataList refreshed = new OHLCDataList();
                        refreshed.Initialize(dataList.Timeframe, bars, Log);
                        instrument.AddOrUpdateDataList(refreshed);
                    }
                }
            }
        }

        private async Task SyncTrades()
        {
            // The broker fills the account first; only ExecutorTrade entries reach the views, each
            // updated by a blocking Invoke on its own dispatcher.
            await BrokerAPI.GetTrades(ExecutorAccount, AdditionalInstruments);
            List<ExecutorTrade> trades = ExecutorAccount.AllTrades.Values.OfType<ExecutorTrade>().ToList();
            Positions.Dispatcher.Invoke(() => Positions.UpdatePositions(trades));
            Chart.Dispatcher.Invoke(() => Chart.UpdateTradesList(trades));
        }

        /// <summary>
        /// One pass of the strategies, as the Backtester runs a bar: the vendor's monitor signals,
        /// each strategy on each instrument, the vendor's own signals, then its processing.
        /// </summary>
        private void ExecuteStrategies(DateTime date)
        {
            Settings.CurrentBarDate = date;
            // .Result blocks the loop thread until the vendor's monitor signals are placed.
            ExecuteTrades(Settings.StrategyVendor.IntradayMonitorSignals(ExecutorAccount, Settings).Result);

            List<VelteTecResult> signals = new List<VelteTecResult>();
            List<SymbolLogEntry> symbolLogs = new List<SymbolLogEntry>();
            // At least two main-timeframe bars are needed so the index below is never negative.
            foreach (Instrument instrument in Portfolio.Instruments.Where(x => x.MainTFData != null && x.MainTFData.Data.Count > 1))
            {
                // With 100 bars the index is 99, the newest bar, when UseCurrentBarAs0Index is
                // set, and 98, the one before it, otherwise.
                int index = instrument.MainTFData.Data.Count - (Settings.UseCurrentBarAs0Index ? 1 : 2);
                foreach (VelteTec strategy in Settings.Strategies.OrderBy(x => x.StrategyTrumpLevel))
                {
                    // Each instrument gets its own clone, ordered by ascending trump level, with
                    // the vendor and settings set back to the originals'.
                    VelteTec localVelteTec = strategy.Clone();
                    localVelteTec.StrategyVendor = strategy.StrategyVendor;
                    localVelteTec.StrategySettings = strategy.StrategySettings;
                    List<VelteTecResult> results = localVelteTec.Execute(ExecutorAccount, instrument, index);
                    signals.AddRange(results);
                    if (Settings.DetailedSymbolLogsEnabled)
                    {
                        symbolLogs.AddRange(results.Select(x => new SymbolLogEntry
                        {
                            Date = date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                            Symbol = instrument.Symbol,
                            Strategy = strategy.Id,
                            Message = x.ResultType + " " + x.Log
                        }));
                    }
                }
            }

            // The vendor's own signals join the strategies', and ProcessSignals sees all of them
            // before anything is placed.
            signals.AddRange(Settings.StrategyVendor.VendorExecute(ExecutorAccount, Settings, date).Result);
            ExecuteTrades(Settings.StrategyVendor.ProcessSignals(signals, Settings));
            // Called on every pass, also with an empty list when detailed logs are off.
            Database.LogSymbolExecution(symbolLogs);
        }

        private void RunHook(Task<List<VelteTecResult>> hook)
        {
            // Not awaited: the caller returns at once, and an exception in the hook or in placing
            // ends only that task.
            Task.Run(async () => ExecuteTrades(await hook));
        }

        /// <summary>
        /// Turns results into broker orders, closes, modifies and cancels, and journals them.
        /// </summary>
        private void ExecuteTrades(List<VelteTecResult> results)
        {
            // Hooks and vendor calls may return null, which places nothing.
            if (results == null)
            {
                return;
            }

            lock (executionLock)
            {
                string accountId = ExecutorAccount.AccId;
                foreach (VelteTecResult result in results)
                {
                    if (result.ResultType == VelteTecExecResultType.NoSignal)
                    {
                        continue;
                    }

                    // Checked before placing, so a duplicate never reaches the broker.
                    if (Settings.DuplicateTradeCheckEnabled && Database.IsDuplicateTrade(result, accountId))
                    {
                        Log.AppendInfo("Duplicate signal skipped: " + result.UniqueId);
                        continue;
                    }

                    // .Result blocks inside the lock, so results are placed one at a time in list
                    // order.
                    ExecutorTrade trade = PlaceResult(result).Result;
                    // Null comes from error results, unmatched result types and trades not found.
                    if (trade == null)
                    {
                        continue;
                    }

                    // A broker-side failure is logged only; nothing is journaled or mailed.
                    if (!string.IsNullOrEmpty(trade.ErrorMessage))
                    {
                        Log.AppendError(trade.ErrorMessage);
                        continue;
                    }

                    string title = $"{result.ResultType} {result.Instrument.Symbol}";
                    Log.AppendTrade(title, result.ToString());
                    if (result.ResultType == VelteTecExecResultType.Close || result.ResultType == VelteTecExecResultType.ClosePartial)
                    {
                        // IB and Kraken close at market and get no fill price back, so the last price stands for it.
                        Database.LogTradeClose(trade.Symbol, trade.ClosePrice ?? ((Instrument)result.Instrument).Last, result.ResultType.ToString(), result.Instrument.ContractInformation.Type);
                    }
                    else if (result.ResultType == VelteTecExecResultType.ModifyPosition || result.ResultType == VelteTecExecResultType.Cancel)
                    {
                        // Modifications and cancels are journaled as results; everything else
                        // counts as a new trade.
                        Database.LogResult(result, accountId);
                    }
                    else
                    {
                        Database.LogTrade(result, trade, accountId);
                    }

                    if (Settings.SendNotificationEmails)
                    {
                        // One mail per placed result; MailerService logs and drops a failed send.
                        MailerService.SendTradeNotification(accountId, title, result.ToString());
                    }
                }
            }
        }

        private async Task<ExecutorTrade> PlaceResult(VelteTecResult result)
        {
            // Null when the result's instrument is not an Instrument.
            Instrument instrument = result.Instrument as Instrument;
            // The first matching case wins, so a result type deriving from another listed type
            // takes the earlier case.
            switch (result)
            {
                case DiamondResultGoLongMarket r:
                    return await BrokerAPI.OrderMarketLong(ExecutorAccount, instrument, r.Volume, r.Targets, r.Stops, r.UseTrailingStop);
                case DiamondResultGoShortMarket r:
                    return await BrokerAPI.OrderMarketShort(ExecutorAccount, instrument, r.Volume, r.Targets, r.Stops, r.UseTrailingStop);
                case DiamondResultBuyLimit r:
                    return await BrokerAPI.OrderBuyLimit(ExecutorAccount, instrument, r.Volume, r.Price, r.Targets, r.Stops, r.UseTrailingStop);
                case DiamondResultSellLimit r:
                    return await BrokerAPI.OrderSellLimit(ExecutorAccount, instrument, r.Volume, r.Price, r.Targets, r.Stops, r.UseTrailingStop);
                case DiamondResultBuyStop r:
                    return await BrokerAPI.OrderBuyStop(ExecutorAccount, instrument, r.Volume, r.Price, r.Targets, r.Stops, r.UseTrailingStop);
                case DiamondResultSellStop r:
                    return await BrokerAPI.OrderSellStop(ExecutorAccount, instrument, r.Volume, r.Price, r.Targets, r.Stops, r.UseTrailingStop);
                case DiamondResultClose r:
                    return await WithTrade(r.TradeId, t => BrokerAPI.FullClose(ExecutorAccount, t));
                case DiamondResultClosePartial r:
                    return await WithTrade(r.TradeId, t => BrokerAPI.PartialClose(ExecutorAccount, t, r.Volume));
                case DiamondResultModify r:
                    return await WithTrade(r.TradeId, t => BrokerAPI.ModifyTrade(ExecutorAccount, t, r.Target, r.Stop, r.CloseOrdersIfNull));
                case DiamondResultCancel r:
                    return await WithTrade(r.TradeId, t => BrokerAPI.CancelLimitOrder(ExecutorAccount, t));
                case DiamondResultErrorNonFatal r:
                    Log.AppendError(r.Message);
                    return null;
                case DiamondResultErrorFatal r:
                    Log.AppendError(r.Message);
                    Log.AppendError("Execution stopped due to an ERROR above.");
                    // Raises a click on the view's stop button on the UI thread, as the user
                    // would.
                    SettingsView.Dispatcher.Invoke(() => SettingsView.StopButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)));
                    return null;
            }

            // Any other result type places nothing.
            return null;
        }

        private async Task<ExecutorTrade> WithTrade(object tradeId, Func<ExecutorTrade, Task<ExecutorTrade>> action)
        {
            // Ids are compared by their string form, so 5 and "5" match; two active trades with
            // the same string id make SingleOrDefault throw.
            ExecutorTrade trade = ExecutorAccount.ActiveTrades.OfType<ExecutorTrade>().SingleOrDefault(x => x.Id?.ToString() == tradeId?.ToString());
            if (trade == null)
            {
                // The result is dropped, and ExecuteTrades skips it as it does any null trade.
                Log.AppendError($"No active trade with id {tradeId} was found");
                return null;
            }

            return await action(trade);
        }
    }
}
