/*
 * Runs a parameter sweep: one backtest for each value of a single strategy or vendor setting, from
 * a minimum to a maximum in fixed steps. ExecuteOptimizer loads the data through LoadData, then
 * starts one thread per value, each with cloned settings, a fresh Backtester and its own
 * instrument objects, and replays every bar date in order. Each run reports by adding to a shared
 * results list on the UI thread, and comparing that list's count with the count of started runs
 * drives throttling, progress and the final wait. A cancel or any failed run makes the sweep
 * return null; otherwise results come back ordered by value.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.Domain.StrategyExecution
{
    public class BacktesterOptimizer : Backtester
    {
        public BacktesterOptimizer(LogMessenger log) : base(log) {}

        /// <summary>
        /// Returns one result per tested value, sorted by value, or null when no data loads, the
        /// worker is cancelled or a run throws. The progress bar covers loading in its first half
        /// and bars processed across all runs in its second.
        /// </summary>
        public async Task<List<BacktesterOptimizerResults>> ExecuteOptimizer(IMainWindowManipulator manipulator, BacktesterSettingsControl view, BacktesterOptimizerSettings settings, LogMessenger messages)
        {
            MainWindowManipulator = manipulator;
            ParentView = view;
            Settings = settings;

            this.NonTradeableMarginBalance = Settings.MarginMaintenanceBalance;

            string strategies = string.Empty;

            // The vendor and each strategy are initialized once here; each run initializes its
            // cloned strategies again.
            Settings.StrategyVendor.Initialize();

            foreach (var strategy in settings.Strategies)
            {
                strategies += strategy.StrategyName + "\r\n";
                strategy.Initialize();
            }

            messages.AppendInfo("Settings used for this optimization:\r\n" + settings.ToString());

            // Make sure the progress bar is active:
            Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.Progress.Value = 1; }));

            List<Instrument> dataSets = await LoadData(settings);

            Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.Progress.Value = 50; }));

            // Null from the load ends the optimization before any thread is started.
            if (dataSets == null)
            {
                return null;
            }

            List<BacktesterOptimizerResults> resultsList = new List<BacktesterOptimizerResults>();

            // Counts the values the loop below visits; the division is rounded to ten places first
            // so that, e.g., min 1, max 2, step 0.25 gives exactly 4 steps, plus the starting
            // value for 5 runs.
            int iterationsNeeded = Convert.ToInt32(Common.RoundDown(Math.Round((settings.PopertyMaxVal - settings.PopertyMinVal) / settings.PopertyStepVal, 10) + 1, 0));

            // Instruments without main timeframe bars are dropped, so neither the date list nor
            // the runs see them.
            dataSets = dataSets.Where(x => x.MainTFData != null && x.MainTFData.Data != null && x.MainTFData.Data.Count > 0).ToList();

            List<DateTime> datesListToProcessGlobal = new List<DateTime>();
            // The union of all instruments' bar dates, deduplicated and ascending, is the timeline
            // every run replays.
            dataSets.ForEach(x => datesListToProcessGlobal.AddRange(x.MainTFData.Data.Select(y => y.Date)));
            datesListToProcessGlobal = datesListToProcessGlobal.Distinct().OrderBy(x => x).ToList();

            // Total work is dates times runs; e.g. 200 dates and 5 runs give 1000 bars, a step of
            // 0.05, and after 400 bars the bar shows 50 + 400 * 0.05 = 70.
            double barsToTest = datesListToProcessGlobal.Count * iterationsNeeded;
            double totalBarsTested = barsToTest;
            double progressBarStep = 50.0 / barsToTest;

            Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.InfoLabel.Text = string.Format("Performing optimization"); }));

            Settings.StrategyVendor.CurrentExecutionSettings = settings;

            int threadStarted = 0;
            double stepCount = (settings.PopertyMaxVal - settings.PopertyMinVal) / settings.PopertyStepVal;

            // Caps how many runs may be in flight; the division is integer, so 3 instruments plus
            // 2 additional ones allow 300 runs at once.
            double maxSimultaniousThreads = 1500 / (settings.Portfolio.Instruments.Count() + settings.Portfolio.AdditionalInstruments.Count());

            // Progress poller, started without being awaited; the check on zero keeps it polling
            // until the first run is counted, after which it stops once every started run has
            // reported or a cancel is pending.
            Task.Run(() =>
            {
                while ((threadStarted == 0) || (resultsList.Count != threadStarted && !ParentView.BacktesterWorker.CancellationPending))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.Progress.Value = 50 + (totalBarsTested - barsToTest) * progressBarStep; }));
                    Thread.Sleep(100);
                }

                Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.Progress.Value = 50 + (totalBarsTested - barsToTest) * progressBarStep; }));
            });

            // Each value is rounded as it is stepped, so a step such as 0.1 does not drift past
            // the maximum and skip the last value.
            for (double propVal = settings.PopertyMinVal; propVal <= settings.PopertyMaxVal; propVal = Math.Round(propVal + settings.PopertyStepVal, 10))
            {
                // Counted before the thread starts, so the wait loops never see all runs finished
                // while one is still being set up.
                threadStarted++;

                // Each run gets its own list of new Instrument objects built by Initialize from
                // the loaded ones, rather than the shared dataSets list.
                List<Instrument> dataSetsThread = new List<Instrument>();
                foreach (Instrument instrument in dataSets)
                {
                    Instrument instrumentThread = new Instrument();
                    instrumentThread.Initialize(instrument);
                    dataSetsThread.Add(instrumentThread);
                }
                object[] paramsToThread = new object[] { propVal, dataSetsThread };

                // Create a thread:
                Thread optimizationThread = new Thread(new ParameterizedThreadStart(async (object args) =>
                {
                    #region Thread
                    try
                    {
                        object[] threadParams = (object[])args;
                        double propValInThread = (double)threadParams[0];
                        List<Instrument> dataSetsInThread = (List<Instrument>)threadParams[1];

                        Application.Current.Dispatcher.Invoke(new Action(() => { MainWindowManipulator.GetLog().AppendSilentError(dataSetsInThread.Sum(x => x.DataLists.Sum(y => y.Data.Count())).ToString()); }));

                        List<DateTime> datesListToProcess = new List<DateTime>(datesListToProcessGlobal);

                        BacktesterOptimizerSettings settingsClone = null;
                        // The clone is made on the UI thread; the run then works only on its
                        // clone, and the account size is reset so every value starts from the same
                        // capital.
                        Application.Current.Dispatcher.Invoke(new Action(() => { settingsClone = settings.Clone(); }));
                        settingsClone.AccountSize = settingsClone.InitialAccountSize;
                        Backtester threadBacktester = new Backtester(Log);
                        threadBacktester.Settings = settingsClone;
                        ConcurrentDictionary<string, ITrade> allTrades = new ConcurrentDictionary<string, ITrade>();
                        // "Vendor" means the optimized property lives on the vendor's global
                        // settings; any other id picks the strategy with that Id. The value is set
                        // by reflection as a double, so a missing or differently typed property
                        // throws and ends the sweep through the catch below.
                        if (settingsClone.PropertyToOptimize.StrategyId == "Vendor")
                        {
                            settingsClone.StrategyVendor.GlobalStrategySettings.GetType().GetProperty(settingsClone.PropertyToOptimize.PropertyName).SetValue(settingsClone.StrategyVendor.GlobalStrategySettings, propValInThread);
                        }
                        else
                        {
                            VelteTec strategyToOptimize = settingsClone.Strategies.SingleOrDefault(x => x.Id == settingsClone.PropertyToOptimize.StrategyId);
                            strategyToOptimize.StrategySettings.GetType().GetProperty(settingsClone.PropertyToOptimize.PropertyName).SetValue(strategyToOptimize.StrategySettings, propValInThread);
                        }

                        foreach (VelteTec strategy in settingsClone.Strategies)
                        {
                            strategy.Initialize();
                            strategy.StrategyVendor = settingsClone.StrategyVendor;
                        }

                        settingsClone.AllTrades = allTrades;
                        settingsClone.Backtester = threadBacktester;

                        // Dates are taken oldest first; a run stops early once its account size
                        // falls to zero or below.
                        while (datesListToProcess.Any() && settingsClone.AccountSize > 0)
                        {
                            DateTime date = datesListToProcess.First();
                            settingsClone.CurrentBarDate = date;

                            // Returning here adds no result, so the wait loops rely on the pending
                            // cancel, not the count, to finish.
                            if (ParentView.BacktesterWorker.CancellationPending)
                                return;

                            List<VelteTecResult> signals = new List<VelteTecResult>();

                            // Within a bar the order is fixed: vendor intraday signals are
                            // executed first, then open trades are tried on this bar, then new
                            // signals are gathered, processed and executed.
                            signals.AddRange(await settingsClone.StrategyVendor.IntradayMonitorSignals(threadBacktester, settingsClone));
                            threadBacktester.ExecuteTrades(signals, settingsClone, messages);

                            // Open trades advance only on instruments that have a bar at exactly
                            // this date; the rest wait for a later date.
                            foreach (BacktesterTrade activeTrade in threadBacktester.ActiveTrades)
                            {
                                List<Instrument> sets = dataSetsInThread.Where(x => x.Id == activeTrade.Instrument.Id).ToList();
                                if (sets.Count > 1)
                                {
                                    Log.AppendError("More than one dataset found for instrument " + activeTrade.Instrument.Id);
                                }

                                Instrument dataSet = sets.FirstOrDefault();
                                OHLCEntry entry = dataSet.GetExactBarByDate(date, dataSet.MainTFData);

                                if (entry != null)
                                {
                                    settingsClone.AllTrades = threadBacktester.AllTrades;
                                    activeTrade.TryExecute(entry.BarIndex, settingsClone);
                                }
                            }

                            // Every instrument with a bar at this date contributes its strategy
                            // signals, and the vendor's own signals are added before the vendor
                            // filters the combined list.
                            signals = new List<VelteTecResult>();
                            foreach (Instrument dataSet in dataSetsInThread)
                            {
                                OHLCEntry entry = dataSet.GetExactBarByDate(date, dataSet.MainTFData);
                                if (entry != null)
                                {
                                    var dateToDebug = new DateTime(2016, 5, 26, 21, 30, 0);
                                    var symbolToDebug = "CGC";
                                    List<VelteTecResult> symbolSignals = threadBacktester.GetSignals(entry, dataSet, settingsClone);
                                    signals.AddRange(symbolSignals);
                                }
                            }

                            // The vendor call is waited on synchronously, blocking this run until
                            // its signals are ready.
                            List<VelteTecResult> vendorSignals = settingsClone.StrategyVendor.VendorExecute(threadBacktester, settingsClone, date).Result;
                            signals.AddRange(vendorSignals);

                            List<VelteTecResult> processedSignals = settingsClone.StrategyVendor.ProcessSignals(signals, settingsClone);

                            threadBacktester.ExecuteTrades(processedSignals, settingsClone, messages);

                            // Removes the date just taken, which is the first in the list since
                            // the list is ascending and deduplicated.
                            datesListToProcess.Remove(date);
                            double barsLeft = datesListToProcess.Count;
                            // The shared counter the progress poller reads; it falls by one for
                            // each date any run finishes.
                            barsToTest--;
                        }

                        // All trades the run opened, including ones still open; trades marked
                        // suspicious are dropped unless the settings ask to keep them.
                        List<BacktesterTrade> resultTrades = threadBacktester.AllTrades.Select(x => x.Value).Cast<BacktesterTrade>().ToList();
                        if (!settingsClone.IncludeSuspiciousTrades)
                        {
                            resultTrades = resultTrades.Where(x => x.SuspiciousTrade == false).ToList();
                        }
                        // Results are added on the UI thread, so adds from different runs happen
                        // one at a time; this add is what marks the run as finished for the waits.
                        Application.Current.Dispatcher.Invoke(new Action(() => { resultsList.Add(new BacktesterOptimizerResults(Log, settingsClone.PropertyToOptimize.DisplayName, propValInThread, resultTrades, settingsClone)); }));
                    }
                    catch (Exception x)
                    {
                        // A failed run ends the whole optimization as a cancel does, so the
                        // waiting loops stop; the cause goes to the log.
                        Log.AppendError(x.Message);
                        // Setting the cancel stops the throttle, the final wait and every run at
                        // its next date.
                        ParentView.BacktesterWorker.CancelAsync();
                    }
                    #endregion Thread
                }));

                // Throttle: waits until fewer than the cap of started runs have reported, or a
                // cancel is pending, before starting the next thread.
                await Task.Run(() =>
                {
                    while (threadStarted - resultsList.Count >= maxSimultaniousThreads && !ParentView.BacktesterWorker.CancellationPending)
                    {
                        Thread.Sleep(100);
                    }
                });

                optimizationThread.Start(paramsToThread);
            }

            // Waits for every started run to report or for a cancel, then updates the progress bar
            // one last time.
            await Task.Run(() =>
            {
                while (resultsList.Count != threadStarted && !ParentView.BacktesterWorker.CancellationPending)
                {
                    Thread.Sleep(100);
                }

                Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.Progress.Value = 50 + (totalBarsTested - barsToTest) * progressBarStep; }));
            });

            // Cancellation returns null, as a failed data load or a failed run does.
            if (ParentView.BacktesterWorker.CancellationPending)
            {
                return null;
            }

            // Runs finish in any order, so results are sorted by the tested value.
            return resultsList.OrderBy(x => x.PropertyValue).ToList();
        }

        /// <summary>
        /// Returns the portfolio's main instruments, either from the cache file or from
        /// CollectData; additional instruments are not in the returned list.
        /// </summary>
        private async Task<List<Instrument>> LoadData(BacktesterOptimizerSettings settings)
        {
            List<Instrument> dataSets;
            // The cache path writes into settings.Portfolio itself, replacing its instruments,
            // indicators and additional instruments; the benchmark is replaced only when the cache
            // holds one.
            if (settings.UseCachedPortfolioData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { ParentView.InfoLabel.Text = string.Format("Loading Data from Cache"); }));

                Broker broker = null;
                Portfolio portf = settings.Portfolio;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The broker is looked up on the UI thread by the portfolio's broker id; with
                    // no match it stays null.
                    broker = MainWindowManipulator.GetSupportedBrokers().SingleOrDefault(x => x.BrokerId == portf.Broker);
                }));

                Portfolio cachedPortf = CachingService.LoadCachedPortfolioData(broker, settings.CacheFile);
                portf.Instruments = cachedPortf.Instruments;
                portf.PortfolioIndicators = cachedPortf.PortfolioIndicators;
                portf.AdditionalInstruments = cachedPortf.AdditionalInstruments;
                if (cachedPortf.BenchmarkInstrument != null)
                {
                    portf.BenchmarkInstrument = cachedPortf.BenchmarkInstrument;
                }

                // Indicators are rebuilt for every data list of every main and additional
                // instrument.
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

                // The vendor's additional instruments take the cached data lists of the additional
                // instrument with the same Id; SingleOrDefault throws if more than one matches.
                foreach (Instrument instrument in settings.StrategyVendor.AdditionalInstrumentsNeeded)
                {
                    Instrument cachedInstrument = portf.AdditionalInstruments.SingleOrDefault(x => x.Id == instrument.Id);
                    foreach (OHLCDataList data in cachedInstrument.DataLists)
                    {
                        instrument.AddOrUpdateDataList(data);
                    }
                }

                dataSets = portf.Instruments;
            }
            else
            {
                dataSets = await CollectData(settings);
            }

            return dataSets;
        }
    }
}
