/*
 * Holds the state of one trade: its instrument, side, prices, dates, and its lists of stop and
 * target close orders, with the initial orders kept in separate lists. The order-list properties
 * hand out copies that drop nulls and keep one entry per Id. AddTarget, AddStop and the Remove
 * methods change the stored lists under static locks, while the Historical and Initial adders
 * append directly. StopPrice and ProfitTargetPrice average those copies. When no instrument has
 * been assigned, reading Instrument searches the local database, then an Interactive Brokers
 * connection, then Kraken assets, and caches the first hit.
 */
using static DordeRo.Domain.Brokers.APIConnectors.APIConnector;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace DordeRo.Domain.Inheritance
{
    public abstract class ITrade
    {
        /// <summary>
        /// These backing lists start null and are created on the first read of their property.
        /// Outside code only sees them as filtered copies.
        /// </summary>
        private List<LimitClose> stopOrders;
        private List<LimitClose> targetOrders;
        private List<LimitClose> initialStops;
        private List<LimitClose> initialTargets;
        /// <summary>
        /// Cache for the lazy lookup in Instrument. Once it is non-null, the search is skipped, and
        /// the setter can also fill it directly.
        /// </summary>
        private IInstrument instrument;
        public IInstrument Instrument
        {
            // The search runs on the thread that reads the property, and it can block that thread
            // for up to 15 seconds while waiting for Interactive Brokers. Each stage returns as
            // soon as it assigns the cache, so later stages only run after earlier ones find
            // nothing.
            get
            {
                if (instrument == null)
                {
                    try
                    {
                        LogMessenger log = new LogMessenger("Main");

                        try
                        {
                            log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Instrument data for trade {Id} {Symbol} not set. Attempting to find instrument automatically.");

                            log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Looking for instrument matches in local database.");
                            SQLService sqlService = new SQLService(log); // instantiate without a broker so we can do an instrument search on all. 
                            // Matching is by ticker only, so the same symbol on different venues
                            // comes back as several rows.
                            List<DordeRo.Domain.Brokers.UnifiedData.Instrument> results = sqlService.FindInstrumentsByTicker(Symbol);
                            if (results.Any())
                            {
                                if (results.Count == 1) // a clean single match, use it
                                {
                                    log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Found a single match in local database. Using result as instrument for trade.");
                                    instrument = results.First();
                                    return instrument;
                                }
                                else
                                {
                                    log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Found multiple matches in local database. Using first result as instrument for trade.");
                                    instrument = results.First();
                                    return instrument;
                                }
                            }
                            else
                            {
                                log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: No matches found in local database.");

                                log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Attempting lookup via Interactive Brokers connection.");
                                // This cast requires the running WPF application to be an
                                // ApplicationDS. The broker list it supplies serves both the
                                // Interactive Brokers and Kraken stages.
                                List<Broker> brokers = ((ApplicationDS)Application.Current).GlobalData.WindowManipulator.GetSupportedBrokers();

                                InteractiveBrokers iBConnection = brokers.FirstOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers).APIInterface as InteractiveBrokers;

                                if (iBConnection.IsConnected())
                                {
                                    bool queryFinished = false;
                                    // The callback sets queryFinished, and the polling loop below
                                    // waits on it. Every path through the callback sets it,
                                    // whether or not a match is found.
                                    iBConnection.SearchInstruments((result) =>
                                    {
                                        // The USD pass runs before the non-USD pass, so a USD
                                        // listing wins even if it comes later in the results. For
                                        // example, with results [AAPL in EUR, AAPL in USD] and
                                        // Symbol "aapl", the USD entry is chosen. Symbols are
                                        // compared after ToUpper on both sides.
                                        foreach (Instrument r in result.Where(x => x.ContractInformation.Currency == "USD"))
                                        {
                                            if (r.Symbol.ToUpper() == Symbol.ToUpper())
                                            {
                                                log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Found a US traded match on IB. Using result as instrument for trade.");
                                                instrument = r;
                                                queryFinished = true;
                                                return;
                                            }
                                        }

                                        log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: No US traded matches located on IB. Searching for NON-US mathces");
                                        foreach (Instrument r in result.Where(x => x.ContractInformation.Currency != "USD"))
                                        {
                                            if (r.Symbol.ToUpper() == Symbol.ToUpper())
                                            {
                                                log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Found a NON-US traded match on IB. Using result as instrument for trade.");
                                                instrument = r;
                                                queryFinished = true;
                                                return;
                                            }
                                        }

                                        log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: No symbol matches located on IB.");
                                        queryFinished = true;
                                    }, Symbol);

                                    // The loop polls every 100 ms, so a silent connection ends the
                                    // wait after about 150 polls (15 seconds). A timeout leaves
                                    // instrument null, and the lookup falls through to Kraken.
                                    int maxResponseWaitSeconds = 15;
                                    DateTime queryStart = DateTime.Now;
                                    while (!queryFinished)
                                    {
                                        Thread.Sleep(100);
                                        if (DateTime.Now > queryStart.AddSeconds(maxResponseWaitSeconds))
                                        {
                                            queryFinished = true;
                                        }
                                    }

                                    if (instrument != null)
                                    {
                                        return instrument;
                                    }
                                }
                                else
                                {
                                    log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Interactive Brokers connection not established. Insturment lookup on IB failed.");
                                }

                                // This stage is reached when Interactive Brokers is not connected,
                                // times out, or returns no symbol match.
                                log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Attempting lookup via Kraken connection.");

                                Kraken kraken = brokers.FirstOrDefault(x => x.BrokerId == BrokerIds.Kraken).APIInterface as Kraken;

                                // Kraken assets are matched by a case-insensitive symbol
                                // comparison only, with no currency preference. With several
                                // matches, the first in asset order is used.
                                IEnumerable<Instrument> krakenResults = kraken.Assets.Where(x => x.Symbol.ToUpper() == Symbol.ToUpper());
                                if (krakenResults.Any())
                                {
                                    if (krakenResults.Count() == 1) // a clean single match, use it
                                    {
                                        log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Found a single match on Kraken. Using result as instrument for trade.");
                                        instrument = krakenResults.First();
                                        return instrument;
                                    }
                                    else
                                    {
                                        log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Found multiple matches on Kraken. Using first result as instrument for trade.");
                                        instrument = krakenResults.First();
                                        return instrument;
                                    }
                                }
                                else
                                {
                                    log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: No symbol matches located on Kraken.");
                                }

                                log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: Dynamic instrument load failed. Instrument match not found in local database or with any of the supported brokers.");
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception in the chain lands here and ends the lookup with
                            // instrument left null. A short message goes to the data log, and the
                            // full exception text goes to the error log.
                            log.AppendDataUpdate($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: FAILED. ERROR: {e.Message}");
                            log.AppendError($"DYNAMIC INSTRUMENT LOAD {Id} {Symbol}: FAILED. ERROR: {e.ToString()}");
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                // Returns null when every stage fails. Nothing records the failure, so the next
                // read runs the whole search again.
                return instrument;
            }
            set { instrument = value; }
        }
        public object Id { get; set; }
        public string Symbol { get; set; }
        public TradeSides Side { get; set; }
        public TradeStates State { get; set; }
        public virtual double? FloatingPL { get; set; }
        public virtual decimal? ClosedPL { get; set; }
        public double? LimitEntryPrice { get; set; }
        public double? ExecutionPrice { get; set; }
        public DateTime? CloseDate { get; set; }
        public DateTime ExecutionDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public int? CreationBarIndex { get; set; }
        public DateTime CreationDate { get; set; }
        public double? ClosePrice { get; set; }
        public double Volume { get; set; }
        /// <summary>
        /// These locks are static, so a single lock for targets and a single lock for stops is
        /// shared by every trade instance.
        /// </summary>
        private static object targetLock = new object();
        private static object stopLock = new object();
        /// <summary>
        /// Each read builds a new list, keeping the first entry for each Id, so changing the
        /// returned list does not change the stored one. The entries themselves are the stored
        /// objects, so editing an entry's fields does change the trade.
        /// </summary>
        public List<LimitClose> TargetOrders
        {
            get
            {
                if (targetOrders == null)
                {
                    targetOrders = new List<LimitClose>();
                }
                // The lock is on targetLock, so it also excludes AddTarget and RemoveTarget.
                lock (targetLock)
                {
                    return targetOrders.Where(x => x != null).DistinctBy(x => x.Id).ToList();
                }
            }
            // The setter replaces the stored list without taking targetLock.
            set => targetOrders = value;
        }
        public List<LimitClose> StopOrders
        {
            get
            {
                if (stopOrders == null)
                {
                    stopOrders = new List<LimitClose>();
                }
                lock (stopLock)
                {
                    return stopOrders.Where(x => x != null).DistinctBy(x => x.Id).ToList();
                }
            }
            set => stopOrders = value;
        }
        /// <summary>
        /// Produces entries formatted as Id:ClosePrice:CloseVolume, joined by commas. For example,
        /// two targets give "7:101.5:100,8:102:50". TargetOrders is read again at each use, so each
        /// use gets a fresh copy.
        /// </summary>
        public string TargetOrdersPrintable
        {
            get
            {
                lock (TargetOrders)
                {
                    if (TargetOrders != null && TargetOrders.Count() > 0)
                    {
                        return string.Join(",", TargetOrders.Select(x => x.Id?.ToString() + ":" + x.ClosePrice.ToString() + ":" + x.CloseVolume.ToString()));
                    }
                    else
                        return "No Targets";
                }
            }
        }
        public string StopOrdersPrintable
        {
            get
            {
                lock (StopOrders)
                {
                    if (StopOrders != null && StopOrders.Count() > 0)
                    {
                        return string.Join(",", StopOrders.Select(x => x.Id?.ToString() + ":" + x.ClosePrice.ToString() + ":" + x.CloseVolume.ToString()));
                    }
                    else
                        return "No Stops";
                }
            }
        }
        /// <summary>
        /// Unlike TargetOrders, this getter locks on the stored list of this instance rather than
        /// on a static lock.
        /// </summary>
        public List<LimitClose> InitialTargets
        {
            get
            {
                if (initialTargets == null)
                {
                    initialTargets = new List<LimitClose>();
                }
                lock (initialTargets)
                {
                    return initialTargets.Where(x => x != null).DistinctBy(x => x.Id).ToList();
                }
            }
            set => initialTargets = value;
        }
        public List<LimitClose> InitialStops
        {
            get
            {
                if (initialStops == null)
                {
                    initialStops = new List<LimitClose>();
                }
                lock (initialStops)
                {
                    return initialStops.Where(x => x != null).DistinctBy(x => x.Id).ToList();
                }
            }
            set => initialStops = value;
        }
        public List<HistoricalValue> HistoricalStops { get; set; }
        public List<HistoricalValue> HistoricalTargets { get; set; }

        internal void RemoveTarget(LimitClose target)
        {
            lock (targetLock)
            {
                // The search runs on the deduplicated copy, but the removal is from the stored
                // list. Duplicate Ids in the stored list leave later copies behind. Ids are
                // compared with Equals, so boxed numbers with equal values match.
                LimitClose item = TargetOrders.SingleOrDefault(x => Equals(x.Id, target.Id));
                if (item != null)
                {
                    targetOrders.Remove(item);
                }
            }
        }
        /// <summary>
        /// Mirrors RemoveTarget for the stop list. The match uses Equals on Id, and the lookup runs
        /// on the deduplicated copy, so SingleOrDefault can find at most one match.
        /// </summary>
        internal void RemoveStop(LimitClose stop)
        {
            lock (stopLock)
            {
                LimitClose item = StopOrders.SingleOrDefault(x => Equals(x.Id, stop.Id));
                if (item != null)
                {
                    stopOrders.Remove(item);
                }
            }
        }
        /// <summary>
        /// The cast unboxes each stored Id, so every entry must hold a boxed int. Any other type,
        /// or a null Id, throws before a match is found.
        /// </summary>
        internal void RemoveTargetById(int id)
        {
            lock (targetLock)
            {
                LimitClose item = TargetOrders.SingleOrDefault(x => (int)x.Id == id);
                if (item != null)
                {
                    targetOrders.Remove(item);
                }
            }
        }
        internal void RemoveStopById(int id)
        {
            lock (stopLock)
            {
                LimitClose item = StopOrders.SingleOrDefault(x => (int)x.Id == id);
                if (item != null)
                {
                    stopOrders.Remove(item);
                }
            }
        }
        /// <summary>
        /// Adds a new order, or updates one that already exists. Ids are compared by their ToString
        /// text, so a boxed 5 matches the string "5". Because the copy shares entries with the
        /// stored list, updating the found item changes the stored order in place. For example, a
        /// stored order {Id 5, 100, 10} given {Id "5", 105, 20} becomes 105 and 20, and the count
        /// does not change. A null Id on the argument throws.
        /// </summary>
        public void AddTarget(LimitClose target)
        {
            lock (targetLock)
            {
                LimitClose item = TargetOrders.SingleOrDefault(x => x.Id.ToString() == target.Id.ToString());
                if (item != null)
                {
                    item.ClosePrice = target.ClosePrice;
                    item.CloseVolume = target.CloseVolume;
                }
                else
                {
                    targetOrders.Add(target);
                }
            }
        }
        /// <summary>
        /// Same upsert as AddTarget, applied to stops under stopLock.
        /// </summary>
        public void AddStop(LimitClose stop)
        {
            lock (stopLock)
            {
                LimitClose item = StopOrders.SingleOrDefault(x => x.Id.ToString() == stop.Id.ToString());
                if (item != null)
                {
                    item.ClosePrice = stop.ClosePrice;
                    item.CloseVolume = stop.CloseVolume;
                }
                else
                {
                    stopOrders.Add(stop);
                }
            }
        }
        /// <summary>
        /// Appends with no lock and no Id match. The stored list must already exist, either
        /// assigned through StopOrders or created by a read of it. A duplicate Id stays in storage
        /// but is hidden by the getter.
        /// </summary>
        internal void AddStopHistorical(LimitClose stop)
        {
            stopOrders.Add(stop);
        }
        internal void AddTargetHistorical(LimitClose target)
        {
            targetOrders.Add(target);
        }
        /// <summary>
        /// Appends directly to initialTargets, which must already exist through InitialTargets. No
        /// lock and no Id check are applied.
        /// </summary>
        internal void AddInitialTarget(LimitClose target)
        {
            initialTargets.Add(target);
        }
        internal void AddInitialStop(LimitClose stop)
        {
            initialStops.Add(stop);
        }
        /// <summary>
        /// Returns the mean close price of the deduplicated stops. For example, stops at 95 and 97
        /// give 96. With no stops it returns null.
        /// </summary>
        public double? StopPrice
        {
            get
            {
                if (StopOrders.Any())
                {
                    return StopOrders.Average(x => x == null ? -1 : x.ClosePrice);
                }
                else
                    return null;
            }

        }
        /// <summary>
        /// Returns the mean close price of the deduplicated targets, or null when there are none,
        /// in the same way as StopPrice.
        /// </summary>
        public double? ProfitTargetPrice
        {
            get
            {
                if (TargetOrders.Any())
                {
                    return TargetOrders.Average(x => x == null ? -1 : x.ClosePrice);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Newtonsoft serialization leaves out ParentTrade and InitiatorStrategy, so writing a
        /// trade does not also write the parent trade or strategy object.
        /// </summary>
        [JsonIgnore]
        public ITrade ParentTrade { get; set; }
        public TradeTypes Type { get; set; }
        public DateTime? TradeExpiryDate { get; set; }
        public string InitiatorStrategyId { get; set; }
        public string InitiatorSubStrategyType { get; set; }
        [JsonIgnore]
        public VelteTec InitiatorStrategy { get; set; }
        public bool IsMargin { get; set; }
        public List<object> CustomStrategyProps { get; set; }

        /// <summary>
        /// Lists every public property of the runtime type as "Name: value". Each order in a
        /// LimitClose collection is then expanded property by property, followed by a blank line.
        /// Reading Instrument through reflection here starts the full lookup for a trade that has
        /// no instrument yet.
        /// </summary>
        public override string ToString()
        {
            PropertyInfo[] props = GetType().GetProperties();
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            foreach (var pi in props)
            {
                var value = pi.GetValue(this, null);
                if (value != null)
                {
                    output.AppendLine(pi.Name + ": " + value);
                    if (value is IEnumerable<LimitClose>)
                    {
                        foreach (LimitClose c in value as IEnumerable<LimitClose>)
                        {
                            PropertyInfo[] closeProps = c.GetType().GetProperties();
                            foreach (var pic in closeProps)
                            {
                                var closevalue = pic.GetValue(c, null);
                                output.AppendLine(pic.Name + ": " + closevalue);
                            }
                            output.AppendLine();
                        }
                    }

                }
                else
                    output.AppendLine(pi.Name + ": " + value);
            }
            return output.ToString();
        }
    }
}
