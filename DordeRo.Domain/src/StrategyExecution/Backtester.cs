/*
 * Runs a bar-by-bar simulation of trading strategies over historical price data and returns the
 * resulting trades. Execute first loads the data, either from a cached portfolio file or through
 * CollectData, which reads local data sets or downloads and caches broker candles. It then walks
 * every distinct main-timeframe date in ascending order. For each date it gathers signals from the
 * strategies via GetSignals and from the strategy vendor, and turns them into trades through
 * ExecuteTrades. Every trade lives in the shared AllTrades dictionary, which is also handed to the
 * settings so strategies and trades see the same set. UI progress and labels are updated through
 * the WPF dispatcher because the run happens on the view's background worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DordeRo.Domain.StrategyExecution
{
    using Brokers.UnifiedData;
    using Data;
    using Enums;
    using Helpers;
    using Inheritance;
    using StrategyExecution.Results;

    /// <summary>
    /// Simulated account that plays strategies against historical bars. The balance and trade lists
    /// are views over Settings and AllTrades, so both must be set up by Execute before those
    /// members are read.
    /// </summary>
    public class Backtester : IAccount
    {
        public Backtester(LogMessenger log) : base(log)
        {
        }

        public Backtester()
        {
        }

        /// <summary>
        /// Window-level hooks used during a run to switch the backtester state and to look up
        /// brokers and instruments; set at the start of Execute.
        /// </summary>
        public IMainWindowManipulator MainWindowManipulator { get; set; }

        /// <summary>
        /// Settings view that owns the progress bar, info label and the background worker whose
        /// CancellationPending flag is polled throughout a run.
        /// </summary>
        public BacktesterSettingsControl ParentView { get; set; }

        /// <summary>
        /// Settings of the current run; Execute assigns it, and its AccountSize is both the
        /// reported balance and the loop's stop condition.
        /// </summary>
        public BacktesterSettings Settings { get; set; }

        /// <summary>
        /// Reports the simulated balance straight from Settings.AccountSize, so it throws if read
        /// before Execute has assigned Settings.
        /// </summary>
        public override decimal Balance => Settings.AccountSize;

        /// <summary>
        /// Trades still able to act: open ones and pending orders not yet filled. A new list sorted
        /// by LimitEntryPrice is built on every read, so callers can modify AllTrades while
        /// iterating the result.
        /// </summary>
        public override List<ITrade> ActiveTrades =>
            AllTrades.Where(x => x.Value.State == TradeStates.Open || x.Value.State == TradeStates.PendingExecution)
                .OrderBy(x => x.Value.LimitEntryPrice).Select(x => x.Value).ToList();

        /// <summary>
        /// Trades that are finished for any reason: canceled, closed by hand, or stopped out or hit
        /// their target. Sorted by LimitEntryPrice and rebuilt on every read.
        /// </summary>
        public override List<ITrade> ClosedTrades => AllTrades.Where(x =>
                x.Value.State == TradeStates.Canceled || x.Value.State == TradeStates.Closed ||
                x.Value.State == TradeStates.StopHit || x.Value.State == TradeStates.TargetHit)
            .OrderBy(x => x.Value.LimitEntryPrice).Select(x => x.Value).ToList();

        /// <summary>
        /// Runs a full backtest and returns its results, or null when the data could not be
        /// collected or the worker was cancelled. Per date the order is: intraday monitor signals,
        /// a fill pass over active trades, strategy and vendor signals, then a second fill pass.
        /// The run ends when the dates run out or AccountSize drops to zero or below.
        /// </summary>
        public virtual async Task<BacktesterResults> Execute(IMainWindowManipulator manipulator,
            BacktesterSettingsControl view, BacktesterSettings settings, LogMessenger messages)
        {
            this.MainWindowManipulator = manipulator;

            // Every run starts with an empty trade store, so trades from an earlier run never leak
            // into this one.
            this.AllTrades = new ConcurrentDictionary<string, ITrade>();
            this.AllTrades.Clear();

            this.ParentView = view;
            this.Settings = settings;

            // Margin maintenance balance from the settings is kept aside as the non-tradeable part
            // of the account.
            this.NonTradeableMarginBalance = this.Settings.MarginMaintenanceBalance;
            string strategies = string.Empty;

            // The vendor and each strategy are initialized before any data is read; strategy names
            // are also collected for the settings summary logged below.
            this.Settings.StrategyVendor.Initialize();
            foreach (VelteTec strategy in settings.Strategies)
            {
                strategies += strategy.StrategyName + "\r\n";
                strategy.Initialize();
            }

            messages.AppendInfo(string.Format("Settings used for this backtesting:\r\nDates equalized: {0}\r\n" +
                                              "Portfolio used: {1}\r\n" +
                                              "Strategies tested:\r\n{2}",
                settings.EqualizeDates,
                settings.Portfolio.Name,
                strategies));

            // Progress starts at 1 and the backtester is marked as running. UI elements may only
            // be touched on the dispatcher thread, hence Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.ParentView.Progress.Value = 1;
                this.MainWindowManipulator.SetBacktesterState(true);
            });

            List<Instrument> dataSets;

            // The cached portfolio file is used only for broker portfolios; portfolios built from
            // local data sets always go through CollectData.
            if (settings.UseCachedPortfolioData && !settings.Portfolio.PortfolioBacktester)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ParentView.InfoLabel.Text =
                        string.Format("Loading Data from Cache");
                });
                Broker broker = null;
                var portf = settings.Portfolio;
                // The broker list is read on the dispatcher thread. The broker whose BrokerId
                // matches the portfolio's is chosen, or null when none matches.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    broker = this.MainWindowManipulator.GetSupportedBrokers().SingleOrDefault(x =>
                        x.BrokerId == portf.Broker);
                });
                // Instruments, benchmark, portfolio indicators and additional instruments from the
                // cache replace those on the settings' portfolio object, so later code sees the
                // cached data.
                Portfolio cachedPortf = CachingService.LoadCachedPortfolioData(broker, settings.CacheFile);
                portf.Instruments = cachedPortf.Instruments;
                portf.BenchmarkInstrument = cachedPortf.BenchmarkInstrument;
                portf.PortfolioIndicators = cachedPortf.PortfolioIndicators;
                portf.AdditionalInstruments = cachedPortf.AdditionalInstruments;
                // Indicators are rebuilt for every data list of the cached instruments and
                // additional instruments, since they are recomputed from the loaded bars.
                foreach (Instrument instrument in portf.Instruments)
                {
                    foreach (OHLCDataList datalist in instrument.DataLists)
                    {
                        instrument.ReinitIndicators(datalist);
                    }
                }

                foreach (Instrument instrument in portf.AdditionalInstruments)
                {
                    foreach (OHLCDataList datalist in instrument.DataLists)
                    {
                        instrument.ReinitIndicators(datalist);
                    }
                }

                // The vendor holds its own instrument objects, so the cached bar lists are copied
                // onto them by matching Id; the vendor then reads data from its own instances.
                foreach (Instrument instrument in settings.StrategyVendor.AdditionalInstrumentsNeeded)
                {
                    Instrument cachedInstrument =
                        portf.AdditionalInstruments.SingleOrDefault(x => x.Id == instrument.Id);
                    foreach (OHLCDataList data in cachedInstrument.DataLists)
                    {
                        instrument.AddOrUpdateDataList(data);
                    }
                }

                // Only the portfolio's main instruments are simulated; the benchmark and
                // additional instruments serve as reference data.
                dataSets = portf.Instruments;
            }
            else
            {
                dataSets = await this.CollectData(settings);
            }

            // Loading data always ends at 50 percent; the date loop fills the other half.
            System.Windows.Application.Current.Dispatcher.Invoke(() => { this.ParentView.Progress.Value = 50; });

            // A null from CollectData means the worker was cancelled during loading, so the run
            // stops without results.
            if (dataSets == null)
            {
                return null;
            }

            // Instruments without main-timeframe bars are dropped, so every remaining data set has
            // at least one main bar to walk.
            dataSets = dataSets.Where(x => x.MainTFData != null).Where(x => x.MainTFData.Data != null)
                .Where(x => x.MainTFData.Data.Count > 0).ToList();

            // The timeline is the union of all instruments' main-timeframe bar dates,
            // de-duplicated and sorted. With instrument A on days 1, 2, 3 and B on days 2, 3, 4,
            // the loop visits days 1, 2, 3 and 4; on day 1 only A has a bar.
            List<DateTime> datesListToProcess = new List<DateTime>();
            dataSets.ForEach(x => datesListToProcess.AddRange(x.MainTFData.Data.Select(y => y.Date)));
            datesListToProcess = datesListToProcess.Distinct().OrderBy(x => x).ToList();
            // The count of timeline dates sizes each step of the progress bar.
            double barsToTest = datesListToProcess.Count;

            // The vendor, the strategies and the trades all reach the run through these settings,
            // so they are wired before the first bar.
            settings.StrategyVendor.CurrentExecutionSettings = settings;
            settings.AllTrades = this.AllTrades;
            settings.Backtester = this;

            // AccountSize doubles as a stop flag: a fatal strategy error sets it to -1, and the
            // loop then ends after the current date.
            while (datesListToProcess.Any() && this.Settings.AccountSize > 0)
            {
                DateTime date = datesListToProcess.First();

                // The current date is published on the settings so anything holding them knows
                // which bar is being processed.
                settings.CurrentBarDate = date;

                // Cancelling mid-run returns null right away and drops any trades collected so
                // far.
                if (this.ParentView.BacktesterWorker.CancellationPending)
                {
                    return null;
                }

                var signals = new List<VelteTecResult>();
                // Intraday monitor signals are waited on synchronously and executed before the
                // bar's fill pass, so the orders they produce can be filled on this bar.
                List<VelteTecResult> intradayMonitorSignals =
                    this.Settings.StrategyVendor.IntradayMonitorSignals(this, this.Settings).Result;
                signals.AddRange(intradayMonitorSignals);
                this.ExecuteTrades(signals, settings, messages);

                // First fill pass: each open or pending trade is checked against its instrument's
                // bar for this date. Trades whose instrument has no bar on this date are left
                // untouched.
                foreach (Data.BacktesterTrade activeTrade in this.ActiveTrades.OrderBy(x => x.LimitEntryPrice))
                {
                    // Instruments are matched by Id; duplicates are logged and only the first
                    // match is used.
                    var sets = dataSets.Where(x => x.Id == activeTrade.Instrument.Id).ToList();
                    if (sets.Count > 1)
                    {
                        this.Log.AppendError("More than one dataset found for instrument " +
                                             activeTrade.Instrument.Id);
                    }

                    IInstrument dataSet = sets.FirstOrDefault();
                    OHLCEntry entry = dataSet.GetExactBarByDate(date, dataSet.MainTFData);

                    if (entry != null)
                    {
                        settings.AllTrades = this.AllTrades;
                        // AllTrades is reassigned before every TryExecute so the trade always sees
                        // the current store through the settings.
                        activeTrade.TryExecute(entry.BarIndex, settings);
                    }
                }

                signals = new List<VelteTecResult>();
                // The info label shows the running balance and the bar date being processed.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ParentView.InfoLabel.Text =
                        string.Format("Executing strategies. " + "Balance: {0}; Date: {1};", settings.AccountSize,
                            date.ToString());
                });

                // Strategy signals for all instruments are computed in parallel. Each worker fills
                // its own list, and the lists are merged into this synchronized collection at the
                // end, so the order of signals across instruments varies from run to run.
                var parallelSignals = new SynchronizedCollection<VelteTecResult>();

                Parallel.ForEach<Instrument, List<VelteTecResult>>(dataSets,
                    () => new List<VelteTecResult>(),
                    (dataSet, loop, sigs) =>
                    {
                        // Strategies run only for instruments that have a bar exactly on this
                        // date; the bar's index is what the strategies receive.
                        OHLCEntry o = dataSet.GetExactBarByDate(date, dataSet.MainTFData);

                        if (o != null)
                        {
                            sigs.AddRange(this.GetSignals(o, dataSet, settings));
                        }

                        return sigs;
                    }, finalResult =>
                    {
                        foreach (VelteTecResult r in finalResult)
                        {
                            parallelSignals.Add(r);
                        }
                    });

                // Vendor signals are computed for the whole portfolio at this date and appended
                // after the per-instrument strategy signals.
                var vendorSignals = this.Settings.StrategyVendor.VendorExecute(this, this.Settings, date).Result;
                signals = parallelSignals.ToList();
                signals.AddRange(vendorSignals);
                // The vendor post-processes the combined list, and only what it returns is turned
                // into trades.
                List<VelteTecResult> processedSignals =
                    this.Settings.StrategyVendor.ProcessSignals(signals, settings);
                this.ExecuteTrades(processedSignals, settings, messages);

                // Second fill pass over the active trades, which now include trades and orders
                // opened by this bar's signals, so they may fill or exit on the same bar.
                foreach (Data.BacktesterTrade activeTrade in this.ActiveTrades)
                {
                    var sets = dataSets.Where(x => x.Id == activeTrade.Instrument.Id).ToList();
                    if (sets.Count > 1)
                    {
                        this.Log.AppendError("More than one dataset found for instrument " +
                                             activeTrade.Instrument.Id);
                    }

                    IInstrument dataSet = sets.FirstOrDefault();
                    OHLCEntry entry = dataSet.GetExactBarByDate(date, dataSet.MainTFData);

                    if (entry != null)
                    {
                        settings.AllTrades = this.AllTrades;
                        activeTrade.TryExecute(entry.BarIndex, settings);
                    }
                }

                // The processed date is always the head of the sorted, distinct list, so removing
                // it moves the loop to the next date.
                datesListToProcess.Remove(date);
                // Each date adds an equal share of the remaining 50 percent; with 200 dates each
                // step adds 0.25.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { this.ParentView.Progress.Value += 50 / barsToTest; });
            }

            // Every stored trade is returned, in any state. The cast assumes each entry in
            // AllTrades is a BacktesterTrade.
            var resultTrades =
                this.AllTrades.Select(x => x.Value).Cast<BacktesterTrade>()
                    .ToList();
            // Trades marked suspicious are dropped unless the settings ask to keep them.
            if (!this.Settings.IncludeSuspiciousTrades)
            {
                resultTrades = resultTrades.Where(x => !x.SuspiciousTrade).ToList();
            }

            // The running state is reset only on normal completion; the cancel and null-data
            // returns above leave it as it is.
            System.Windows.Application.Current.Dispatcher.Invoke(() => { this.MainWindowManipulator.SetBacktesterState(false); });
            return new BacktesterResults(resultTrades, settings);
        }

        /// <summary>
        /// Builds the list of instruments to simulate, with bars limited to the settings' start and
        /// end dates. Returns null if the worker is cancelled during loading. Data comes from local
        /// data sets or from the broker, with a disk cache in front of the broker.
        /// </summary>
        internal async Task<List<Instrument>> CollectData(BacktesterSettings settings)
        {
            var dataSets = new List<Instrument>();
            Portfolio portfolio = settings.Portfolio;
            // Local data sets are fetched by id from the main window on the dispatcher thread.
            if (portfolio.PortfolioBacktester)
            {
                foreach (string dataSetId in portfolio.DataSets)
                {
                    if (this.ParentView.BacktesterWorker.CancellationPending)
                    {
                        return null;
                    }

                    Instrument dataSet = null;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.ParentView.InfoLabel.Text = string.Format("Reading Data: {0}", dataSetId);
                        dataSet = this.MainWindowManipulator.GetInstrumentById(dataSetId);
                    });
                    // Bars outside the start and end dates are removed from the fetched
                    // instrument's own main-timeframe list, and the bars are indexed again
                    // afterwards.
                    dataSet.MainTFData.Data.RemoveAll(x => x.Date < settings.StartDate || x.Date > settings.EndDate);
                    dataSet.IndexBars();
                    // A new Instrument is set up from the fetched symbol, lot size and tick, and
                    // its precision is derived from the tick size. The fetched instrument's data
                    // lists and main timeframe are then attached to it.
                    var data = new Instrument();
                    data.Initialize(dataSet.Symbol, dataSet.Symbol, dataSet.FullLotSize, dataSet.Tick,
                        Common.GetDecimals(dataSet.Tick, 0));
                    data.Id = dataSet.Id;
                    data.DataLists = dataSet.DataLists;
                    data.MainTimeframe = dataSet.MainTimeframe;
                    dataSets.Add(data);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Each data set adds an equal share of 49 percent, so a full load nearly
                        // reaches the 50 set by Execute.
                        this.ParentView.Progress.Value += 49d / portfolio.DataSets.Count;
                    });
                }
            }
            // Broker path: required timeframes are gathered, then benchmark, vendor and portfolio
            // data are taken from the cache or downloaded.
            if (!portfolio.PortfolioBacktester)
            {
                Portfolio portf = portfolio;
                Broker broker = null;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    broker = this.MainWindowManipulator.GetSupportedBrokers().SingleOrDefault(x =>
                        x.BrokerId == portf.Broker);
                });
                // The timeframes to load are the main timeframe plus the ones the vendor and every
                // strategy declare; Distinct removes repeats that come from the vendor's own list.
                var tfList = new List<Timeframes>();
                tfList.Add(settings.MainTimeframe);
                tfList.AddRange(settings.StrategyVendor.RequiredTimeframes);

                foreach (VelteTec strategy in settings.Strategies)
                {
                    foreach (Timeframes timeframe in strategy.RequiredTimeframes)
                    {
                        if (!tfList.Contains(timeframe))
                        {
                            tfList.Add(timeframe);
                        }
                    }
                }

                tfList = tfList.Distinct().ToList();
                if (portf.BenchmarkInstrument != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.ParentView.InfoLabel.Text = string.Format("Downloading Benchmark Data: {0}",
                            portf.BenchmarkInstrument.DisplayName);
                    });
                }

                // Per timeframe, the benchmark and each vendor-required instrument are loaded
                // before the portfolio instruments.
                foreach (Timeframes tf in tfList)
                {
                    if (this.ParentView.BacktesterWorker.CancellationPending)
                    {
                        return null;
                    }

                    if (portf.BenchmarkInstrument != null)
                    {
                        List<OHLCEntry> ohlcList;
                        // Cached candles are used when the cache covers the requested range for
                        // this symbol and timeframe. Otherwise candles are downloaded for the
                        // range and written to the cache for the next run.
                        if (CachingService.IsCached(broker, portf.BenchmarkInstrument.Symbol, tf, settings.StartDate,
                            settings.EndDate))
                        {
                            ohlcList = CachingService.LoadCachedHistoricalData(broker,
                                portf.BenchmarkInstrument.Symbol, tf);
                        }
                        else
                        {
                            ohlcList = await broker.APIInterface.GetCandles(portf.BenchmarkInstrument, tf,
                                settings.StartDate, settings.EndDate);
                            CachingService.CacheHistoricalData(broker, ohlcList, portf.BenchmarkInstrument.Symbol,
                                tf);
                        }

                        // Each candle list becomes a data list for its timeframe and is added to
                        // the instrument, or replaces the existing list for that timeframe.
                        var dataList = new OHLCDataList();
                        dataList.Initialize(tf, ohlcList, this.Log);
                        portf.BenchmarkInstrument.AddOrUpdateDataList(dataList);
                    }

                    // Vendor-required instruments are loaded the same way as the benchmark, so the
                    // vendor has data for every timeframe in the list.
                    foreach (Instrument instrument in settings.StrategyVendor.AdditionalInstrumentsNeeded)
                    {
                        List<OHLCEntry> ohlcListInstrument;
                        if (CachingService.IsCached(broker, instrument.Symbol, tf, settings.StartDate,
                            settings.EndDate))
                        {
                            ohlcListInstrument =
                                CachingService.LoadCachedHistoricalData(broker, instrument.Symbol, tf);
                        }
                        else
                        {
                            ohlcListInstrument = await broker.APIInterface.GetCandles(instrument, tf,
                                settings.StartDate, settings.EndDate);
                            CachingService.CacheHistoricalData(broker, ohlcListInstrument, instrument.Symbol, tf);
                        }

                        var dataListInstrument = new OHLCDataList();
                        dataListInstrument.Initialize(tf, ohlcListInstrument, this.Log);
                        instrument.AddOrUpdateDataList(dataListInstrument);
                    }
                }

                // The vendor's instruments are stored on the portfolio as its additional
                // instruments, so they are saved with the cached portfolio below.
                portf.AdditionalInstruments = settings.StrategyVendor.AdditionalInstrumentsNeeded;

                foreach (Instrument instrument in portf.Instruments)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.ParentView.InfoLabel.Text =
                            string.Format("Downloading Data: {0}", instrument.DisplayName);
                    });
                    // Each instrument takes the run's main timeframe, plus the benchmark when one
                    // exists, before its data is loaded.
                    instrument.MainTimeframe = settings.MainTimeframe;

                    if (portf.BenchmarkInstrument != null)
                    {
                        instrument.BenchmarkInstrument = portf.BenchmarkInstrument;
                    }

                    foreach (Timeframes tf in tfList)
                    {
                        if (this.ParentView.BacktesterWorker.CancellationPending)
                        {
                            return null;
                        }

                        List<OHLCEntry> ohlcList;
                        if (CachingService.IsCached(broker, instrument.Symbol, tf, settings.StartDate,
                            settings.EndDate))
                        {
                            ohlcList = CachingService.LoadCachedHistoricalData(broker, instrument.Symbol, tf);
                            // Unlike the benchmark and vendor data, cached candles for portfolio
                            // instruments are trimmed to the start and end dates, since a cache
                            // entry may span more than the requested range.
                            ohlcList.RemoveAll(x => x.Date < settings.StartDate || x.Date > settings.EndDate);
                        }
                        else
                        {
                            ohlcList = await broker.APIInterface.GetCandles(instrument, tf, settings.StartDate,
                                settings.EndDate);
                            CachingService.CacheHistoricalData(broker, ohlcList, instrument.Symbol, tf);
                        }

                        var dataList = new OHLCDataList();
                        dataList.Initialize(tf, ohlcList, this.Log);
                        instrument.AddOrUpdateDataList(dataList);
                    }

                    dataSets.Add(instrument);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Each instrument adds an equal share of 49 percent to the progress bar.
                        this.ParentView.Progress.Value += 49d / portf.Instruments.Count;
                    });
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ParentView.InfoLabel.Text = "Initializing portfolios indicators";
                });
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ParentView.InfoLabel.Text = "Caching portfolio data";
                });
                // The assembled portfolio is written to the cache with its timeframes and date
                // range; a later run can reload it through the cached-data branch of Execute.
                CachingService.CachePortfolioData(broker, portf, dataSets, tfList, settings.StartDate, settings.EndDate);
            }

            // Equalizing dates cuts every instrument to the latest first bar found among them. If
            // A starts on day 3 and B on day 10, both start on day 10 and their bars are indexed
            // again.
            if (settings.EqualizeDates)
            {
                DateTime youngestDate = dataSets.Max(x => x.MainTFData.Data.First().Date);
                foreach (Instrument dataSet in dataSets)
                {
                    dataSet.MainTFData.Data.RemoveAll(x => x.Date < youngestDate);
                    dataSet.IndexBars(dataSet.MainTFData);
                }
            }

            return dataSets;
        }

        /// <summary>
        /// Runs every strategy on one instrument at one bar and returns all their signals.
        /// Strategies run in ascending StrategyTrumpLevel order, and the signals come back in that
        /// order.
        /// </summary>
        internal List<VelteTecResult> GetSignals(OHLCEntry entry, Instrument dataSet,
            BacktesterSettings settings)
        {
            int index = entry.BarIndex;
            var results = new List<VelteTecResult>();
            List<VelteTec> strategies =
                settings.Strategies.OrderBy(x => x.StrategyTrumpLevel).ToList();
            foreach (VelteTec strategy in strategies)
            {
                // Each call works on its own clone, so the parallel calls from Execute for
                // different instruments never share one strategy instance. The vendor and settings
                // are then reassigned from the original.
                VelteTec localVelteTec = strategy.Clone();

                localVelteTec.StrategyVendor = strategy.StrategyVendor;
                localVelteTec.StrategySettings = strategy.StrategySettings;
                List<VelteTecResult> signals = localVelteTec.Execute(this, dataSet, index);
                results.AddRange(signals);
            }

            return results;
        }

        /// <summary>
        /// Turns signals into changes of the trade store, in list order. Open signals create
        /// trades, while close, partial close, modify and cancel signals act on an active trade
        /// found by id. Errors are written to messages, and a fatal error stops the run by setting
        /// AccountSize to -1. A null list does nothing.
        /// </summary>
        internal void ExecuteTrades(List<VelteTecResult> signals, BacktesterSettings settings,
            LogMessenger messages)
        {
            if (signals != null)
            {
                foreach (VelteTecResult actualResult in signals)
                {
                    switch (actualResult.ResultType)
                    {
                        // Market entries pass the parent trade and no price. A trade is stored
                        // only when its constructor reports no message; otherwise the message is
                        // logged and the trade is discarded.
                        case VelteTecExecResultType.GoLongMarket:
                            var messageGoLongMarket = string.Empty;
                            var goLongResult =
                                actualResult as DordeRo.Domain.StrategyExecution.Results
                                    .DiamondResultGoLongMarket;
                            var newGoLong = new BacktesterTrade(settings, goLongResult.BarIndex,
                                goLongResult.Instrument, goLongResult.TriggerStrategy,
                                goLongResult.TriggerSubStrategy == null ? string.Empty : goLongResult.TriggerSubStrategy.ToString(),
                                goLongResult.ParentTrade as BacktesterTrade,
                                TradeTypes.Market,
                                TradeSides.Long,
                                goLongResult.Volume,
                                null,
                                goLongResult.Stops,
                                goLongResult.Targets,
                                out messageGoLongMarket);

                            newGoLong.CustomStrategyProps = goLongResult.CustomStrategyProps;

                            if (string.IsNullOrEmpty(messageGoLongMarket))
                            {
                                // Trades are keyed by their Id as a string, and TryAdd leaves an
                                // existing entry with the same key in place.
                                this.AllTrades.TryAdd(newGoLong.Id.ToString(), newGoLong);
                            }
                            else
                            {
                                messages.AppendError(messageGoLongMarket);
                            }

                            break;
                        // Limit entries pass the signal's Price as the entry price and no parent
                        // trade.
                        case VelteTecExecResultType.BuyLimit:
                            var messageResult = string.Empty;
                            var buyLimitResult =
                                actualResult as DordeRo.Domain.StrategyExecution.Results
                                    .DiamondResultBuyLimit;
                            var newBuyLimit = new BacktesterTrade(settings, buyLimitResult.BarIndex,
                                buyLimitResult.Instrument, buyLimitResult.TriggerStrategy,
                                buyLimitResult.TriggerSubStrategy == null ? string.Empty : buyLimitResult.TriggerSubStrategy.ToString(),
                                TradeTypes.Limit,
                                TradeSides.Long,
                                buyLimitResult.Volume,
                                buyLimitResult.Price,
                                buyLimitResult.Stops,
                                buyLimitResult.Targets,
                                out messageResult);

                            newBuyLimit.CustomStrategyProps = buyLimitResult.CustomStrategyProps;

                            if (string.IsNullOrEmpty(messageResult))
                            {
                                this.AllTrades.TryAdd(newBuyLimit.Id.ToString(), newBuyLimit);
                            }
                            else
                            {
                                messages.AppendError(messageResult);
                            }

                            break;
                        // Buy stop signals are built the same way as buy limits: a long Limit-type
                        // trade at the signal's Price.
                        case VelteTecExecResultType.BuyStop:
                            var messageBuyStop = string.Empty;
                            var buyStopResult =
                                actualResult as DordeRo.Domain.StrategyExecution.Results
                                    .DiamondResultBuyStop;
                            var newBuyStop = new BacktesterTrade(settings, buyStopResult.BarIndex,
                                buyStopResult.Instrument, buyStopResult.TriggerStrategy,
                                buyStopResult.TriggerSubStrategy == null ? string.Empty : buyStopResult.TriggerSubStrategy.ToString(),
                                TradeTypes.Limit,
                                TradeSides.Long,
                                buyStopResult.Volume,
                                buyStopResult.Price,
                                buyStopResult.Stops,
                                buyStopResult.Targets,
                                out messageBuyStop);

                            newBuyStop.CustomStrategyProps = buyStopResult.CustomStrategyProps;

                            if (string.IsNullOrEmpty(messageBuyStop))
                            {
                                this.AllTrades.TryAdd(newBuyStop.Id.ToString(), newBuyStop);
                            }
                            else
                            {
                                messages.AppendError(messageBuyStop);
                            }

                            break;
                        // Short market entries mirror the long market case, with the Short side.
                        case VelteTecExecResultType.GoShortMarket:
                            var messageGoShortMarket = string.Empty;
                            var goShortResult =
                                actualResult as DordeRo.Domain.StrategyExecution.Results
                                    .DiamondResultGoShortMarket;
                            var newGoShortMarket = new BacktesterTrade(settings, goShortResult.BarIndex,
                                goShortResult.Instrument, goShortResult.TriggerStrategy,
                                goShortResult.TriggerSubStrategy == null ? string.Empty : goShortResult.TriggerSubStrategy.ToString(),
                                goShortResult.ParentTrade as BacktesterTrade,
                                TradeTypes.Market,
                                TradeSides.Short,
                                goShortResult.Volume,
                                null,
                                goShortResult.Stops,
                                goShortResult.Targets,
                                out messageGoShortMarket);
                            newGoShortMarket.CustomStrategyProps = goShortResult.CustomStrategyProps;

                            if (string.IsNullOrEmpty(messageGoShortMarket))
                            {
                                this.AllTrades.TryAdd(newGoShortMarket.Id.ToString(), newGoShortMarket);
                            }
                            else
                            {
                                messages.AppendError(messageGoShortMarket);
                            }

                            break;
                        // Sell limit signals create a short Limit-type trade at the signal's
                        // Price.
                        case VelteTecExecResultType.SellLimit:
                            var messageSellLimit = string.Empty;
                            var sellLimitResult =
                                actualResult as DordeRo.Domain.StrategyExecution.Results
                                    .DiamondResultSellLimit;
                            var newSellLimit = new BacktesterTrade(settings, sellLimitResult.BarIndex,
                                sellLimitResult.Instrument, sellLimitResult.TriggerStrategy,
                                sellLimitResult.TriggerSubStrategy == null ? string.Empty : sellLimitResult.TriggerSubStrategy.ToString(),
                                TradeTypes.Limit,
                                TradeSides.Short,
                                sellLimitResult.Volume,
                                sellLimitResult.Price,
                                sellLimitResult.Stops,
                                sellLimitResult.Targets,
                                out messageSellLimit);
                            newSellLimit.CustomStrategyProps = sellLimitResult.CustomStrategyProps;

                            if (string.IsNullOrEmpty(messageSellLimit))
                            {
                                this.AllTrades.TryAdd(newSellLimit.Id.ToString(), newSellLimit);
                            }
                            else
                            {
                                messages.AppendError(messageSellLimit);
                            }

                            break;
                        // Sell stop signals are built the same way as sell limits, as a short
                        // Limit-type trade at the signal's Price.
                        case VelteTecExecResultType.SellStop:
                            var messageSellStop = string.Empty;
                            var sellStopResult =
                                actualResult as DordeRo.Domain.StrategyExecution.Results
                                    .DiamondResultSellStop;
                            var newSellStop = new BacktesterTrade(settings, sellStopResult.BarIndex,
                                sellStopResult.Instrument, sellStopResult.TriggerStrategy,
                                sellStopResult.TriggerSubStrategy == null ? string.Empty : sellStopResult.TriggerSubStrategy.ToString(),
                                TradeTypes.Limit,
                                TradeSides.Short,
                                sellStopResult.Volume,
                                sellStopResult.Price,
                                sellStopResult.Stops,
                                sellStopResult.Targets,
                                out messageSellStop);
                            newSellStop.CustomStrategyProps = sellStopResult.CustomStrategyProps;

                            if (string.IsNullOrEmpty(messageSellStop))
                            {
                                this.AllTrades.TryAdd(newSellStop.Id.ToString(), newSellStop);
                            }
                            else
                            {
                                messages.AppendError(messageSellStop);
                            }

                            break;
                        case VelteTecExecResultType.Close:
                            var closeResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultClose;
                            // Only open or pending trades can be targeted; a closed or unknown id
                            // is logged as an error and skipped.
                            BacktesterTrade activeTradeToClose = this.ActiveTrades.SingleOrDefault(x =>
                                Equals(x.Id, closeResult.TradeId)) as BacktesterTrade;
                            if (activeTradeToClose != null)
                            {
                                // Custom strategy properties on the trade are replaced only when
                                // the signal carries a non-empty set.
                                if (closeResult.CustomStrategyProps != null &&
                                    closeResult.CustomStrategyProps.Any())
                                {
                                    activeTradeToClose.CustomStrategyProps = closeResult.CustomStrategyProps;
                                }

                                // The close happens at the signal's bar index.
                                activeTradeToClose.FullClose(closeResult.BarIndex, settings);
                            }
                            else
                            {
                                messages.AppendError(string.Format("No active trade with id {0} was found \r\n",
                                    closeResult.TradeId));
                            }

                            break;
                        case VelteTecExecResultType.ClosePartial:
                            var partialCloseResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultClosePartial;
                            BacktesterTrade activeTradeToPartialClose = this.ActiveTrades.SingleOrDefault(x =>
                                Equals(x.Id, partialCloseResult.TradeId)) as BacktesterTrade;
                            if (activeTradeToPartialClose != null)
                            {
                                if (partialCloseResult.CustomStrategyProps != null &&
                                    partialCloseResult.CustomStrategyProps.Any())
                                {
                                    activeTradeToPartialClose.CustomStrategyProps =
                                        partialCloseResult.CustomStrategyProps;
                                }

                                // A partial close may return a new trade for the remaining part;
                                // it is stored beside the original when it is not null.
                                var newReduced = activeTradeToPartialClose.PartialClose(partialCloseResult.BarIndex,
                                    partialCloseResult.Volume, settings);
                                if (newReduced != null)
                                {
                                    this.AllTrades.TryAdd(newReduced.Id.ToString(), newReduced);
                                }
                            }
                            else
                            {
                                messages.AppendError(string.Format("No active trade with id {0} was found \r\n",
                                    partialCloseResult.TradeId));
                            }

                            break;
                        case VelteTecExecResultType.ModifyPosition:
                            var modifyResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultModify;
                            BacktesterTrade activeTradeToModify = this.ActiveTrades.SingleOrDefault(x =>
                                Equals(x.Id, modifyResult.TradeId)) as BacktesterTrade;
                            if (activeTradeToModify != null)
                            {
                                if (modifyResult.CustomStrategyProps != null &&
                                    modifyResult.CustomStrategyProps.Any())
                                {
                                    activeTradeToModify.CustomStrategyProps = modifyResult.CustomStrategyProps;
                                }

                                string errorMessage = string.Empty;
                                // The new target and stop are applied at the signal's bar; a
                                // rejected change is reported through errorMessage and logged.
                                activeTradeToModify.Modify(settings, modifyResult.BarIndex, modifyResult.Target,
                                    modifyResult.Stop, out errorMessage);
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    messages.AppendError(errorMessage);
                                }
                            }
                            else
                            {
                                messages.AppendError(string.Format("No active trade with id {0} was found \r\n",
                                    modifyResult.TradeId));
                            }

                            break;
                        case VelteTecExecResultType.Cancel:
                            var cancelResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultCancel;
                            BacktesterTrade activeTradeToCancel = this.ActiveTrades.SingleOrDefault(x =>
                                Equals(x.Id, cancelResult.TradeId)) as BacktesterTrade;
                            if (activeTradeToCancel != null)
                            {
                                if (cancelResult.CustomStrategyProps != null &&
                                    cancelResult.CustomStrategyProps.Any())
                                {
                                    activeTradeToCancel.CustomStrategyProps = cancelResult.CustomStrategyProps;
                                }

                                string error = string.Empty;
                                // Cancelling goes through CancelLimitOrder, and any error it
                                // reports is logged.
                                activeTradeToCancel.CancelLimitOrder(cancelResult.BarIndex, settings, out error);
                                if (!string.IsNullOrEmpty(error))
                                {
                                    messages.AppendError(error);
                                }
                            }
                            else
                            {
                                messages.AppendError(string.Format("No active trade with id {0} was found \r\n",
                                    cancelResult.TradeId));
                            }

                            break;
                        // No-signal results leave the trades unchanged.
                        case VelteTecExecResultType.NoSignal:
                            var noSignalResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultNoSignal;
                            break;
                        // Non-fatal errors are logged and the run goes on.
                        case VelteTecExecResultType.ERROR:
                            var errorResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultErrorNonFatal;
                            messages.AppendError(errorResult.Message);
                            break;
                        case VelteTecExecResultType.ERRORFATAL:
                            var errorFatalResult =
                                actualResult as
                                    DordeRo.Domain.StrategyExecution.Results
                                        .DiamondResultErrorFatal;
                            messages.AppendError(errorFatalResult.Message);
                            messages.AppendError("Backtest stopped due to an ERROR above.");
                            // -1 fails the AccountSize > 0 check in Execute, so the loop ends once
                            // the current date is finished.
                            settings.AccountSize = -1;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Estimates how many bars of a timeframe fit between the start date and the local current
        /// time, counting calendar time including closed market hours. With a start two days ago on
        /// h4, 48 hours / 4 gives 12.
        /// </summary>
        internal double GetBarsToTest(Timeframes backtestTF, DateTime startDate)
        {
            double bars = 0d;
            // Timeframes without a case, for example anything above D, leave the count at 0.
            switch (backtestTF)
            {
                case Timeframes.m1:
                    bars = DateTime.Now.Subtract(startDate).TotalMinutes;
                    break;
                case Timeframes.m5:
                    bars = DateTime.Now.Subtract(startDate).TotalMinutes / 5;
                    break;
                case Timeframes.m15:
                    bars = DateTime.Now.Subtract(startDate).TotalMinutes / 15;
                    break;
                case Timeframes.m30:
                    bars = DateTime.Now.Subtract(startDate).TotalMinutes / 30;
                    break;
                case Timeframes.h1:
                    bars = DateTime.Now.Subtract(startDate).TotalHours;
                    break;
                case Timeframes.h4:
                    bars = DateTime.Now.Subtract(startDate).TotalHours / 4;
                    break;
                case Timeframes.D:
                    bars = DateTime.Now.Subtract(startDate).TotalDays;
                    break;
            }

            return bars;
        }
    }
}
