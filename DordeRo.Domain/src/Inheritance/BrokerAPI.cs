/*
 * Abstract base that each broker integration derives from. It declares the members a broker must
 * supply: instrument lookup and search, candle history, account and trade queries, order
 * placement, closing and cancelling, and realtime data subscriptions. Subclasses share state
 * through string-keyed concurrent dictionaries of instruments, broker settings and historical data
 * requests. Only TimeframeToBrokerTF and ReceiveTickData have bodies here; every other member is
 * abstract.
 */
using DordeRo.Domain.Brokers;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DordeRo.Domain.Inheritance
{
    public abstract class BrokerAPI
    {
        /// <summary>
        /// No initializer, so this stays null until a subclass or caller assigns it.
        /// </summary>
        public Random Random;
        public ConcurrentDictionary<string, Instrument> Instruments { get; set; } = new ConcurrentDictionary<string, Instrument>();
        public ConcurrentDictionary<string, BrokerSettings> BrokerConfigs { get; set; } = new ConcurrentDictionary<string, BrokerSettings>();
        /// <summary>
        /// Unlike Instruments and BrokerConfigs this has no initializer, so it is null until
        /// something assigns it; TryAddDataRequest implementations cannot assume it exists.
        /// </summary>
        public ConcurrentDictionary<string, HistoricalDataRequest> DataRequests;
        /// <summary>
        /// Starts false; nothing in this base class ever sets it.
        /// </summary>
        public bool InitialRequestDone { get; set; } = false;

        /// <summary>
        /// Takes untyped arguments; each subclass decides how many it expects and in what order.
        /// </summary>
        public abstract void Initialize(params object[] properties);

        public abstract List<Instrument> GetInstruments();

        /// <summary>
        /// Results arrive through the callback rather than as a return value, so the search may
        /// complete after this call returns.
        /// </summary>
        public abstract void SearchInstruments(Action<List<Instrument>> searchCallBack, string query);

        /// <summary>
        /// Range form: candles from a start date up to the optional end date.
        /// </summary>
        public abstract Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, DateTime from, DateTime? to);

        /// <summary>
        /// Count form: a fixed number of bars ending at the optional end date.
        /// </summary>
        public abstract Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, int barCount, DateTime? to);

        public abstract Task<ExecutorAccount> GetAccInfo(ExecutorAccount account);
        public abstract Task<string> GetTrades(ExecutorAccount account, List<Instrument> additionalInstruments);

        /// <summary>
        /// useTrailingStop defaults to false here but has no default on OrderMarketShort, so short
        /// orders must always pass it.
        /// </summary>
        public abstract Task<ExecutorTrade> OrderMarketLong(ExecutorAccount account, Instrument instrument, double volume, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false);

        public abstract Task<ExecutorTrade> OrderMarketShort(ExecutorAccount account, Instrument instrument, double volume, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop);

        /// <summary>
        /// As with the market orders, only the buy side gives useTrailingStop a default value.
        /// </summary>
        public abstract Task<ExecutorTrade> OrderBuyLimit(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false);

        public abstract Task<ExecutorTrade> OrderSellLimit(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop);

        public abstract Task<ExecutorTrade> OrderSellStop(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop);

        public abstract Task<ExecutorTrade> OrderBuyStop(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop);

        public abstract Task<ExecutorTrade> FullClose(ExecutorAccount account, ExecutorTrade trade);

        public abstract Task<ExecutorTrade> PartialClose(ExecutorAccount account, ExecutorTrade trade, double volumeToClose);
        public abstract Task<ExecutorTrade> CancelLimitOrder(ExecutorAccount account, ExecutorTrade trade);

        public abstract Task<bool> CancelOrder(ExecutorAccount account, string orderId);

        /// <summary>
        /// Maps each of nine Timeframes members to a short code, with hours written as an
        /// upper-case H; for example Timeframes.h4 gives "H4" and Timeframes.m30 gives "M30".
        /// Virtual, so a broker with different codes can override it.
        /// </summary>
        public virtual string TimeframeToBrokerTF(Timeframes tf)
        {
            switch (tf)
            {
                case Timeframes.M:
                    return "M";
                case Timeframes.W:
                    return "W";
                case Timeframes.D:
                    return "D";
                case Timeframes.h4:
                    return "H4";
                case Timeframes.h1:
                    return "H1";
                case Timeframes.m30:
                    return "M30";
                case Timeframes.m15:
                    return "M15";
                case Timeframes.m5:
                    return "M5";
                case Timeframes.m1:
                    return "M1";
                // Any other enum value leaves the switch and gets string.Empty, so callers should
                // treat an empty result as unsupported.
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// How closeOrdersIfNull treats a null newTarget or newStop is left to each broker's
        /// implementation.
        /// </summary>
        public abstract Task<ExecutorTrade> ModifyTrade(ExecutorAccount account, ExecutorTrade trade, LimitClose newTarget, LimitClose newStop, bool closeOrdersIfNull);

        public abstract void TryAddDataRequest(string id, HistoricalDataRequest req);

        public abstract void SubscribeRealtimeUpdates(HistoricalDataRequest req);

        public abstract void ReconnectRealtimeUpdate(HistoricalDataRequest req);

        public abstract void UnsubscribePnL();

        /// <summary>
        /// A realtime tick for the request reqId: type is the broker's tick field, value the price
        /// or size. Brokers that build bars from ticks override this; the base does nothing.
        /// </summary>
        public virtual void ReceiveTickData(int reqId, int type, double value)
        {
        }
    }
}
