/*
 * Changes a trade's stop-loss and take-profit, loads trades, cancels pending orders, searches
 * instruments and keeps historical data requests for the Oanda broker. Each broker call builds its
 * URL from APIRoot and the account id, adds a bearer Authorization header made from APIKey, sends
 * it through GetRequest or PutRequest with LogMessenger, and reads the JSON reply with
 * JavaScriptSerializer. GetTrades merges the account's full trade list with the open trades from
 * GetAllOpenTrades, which adds fields read from Database, and stores the result in
 * account.AllTrades. ModifyTrade calls GetTrades after each change so that store shows the new
 * orders.
 */
using DordeRo.Domain.Brokers.Oanda;
using DordeRo.Domain.Brokers.Oanda.Responses;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using MoreLinq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        public partial class Oanda : BrokerAPI
        {
            /// <summary>
            /// Replaces the trade's stop and target with one PUT to the trade's orders endpoint,
            /// copies the accepted prices back onto trade and refreshes account.AllTrades. The
            /// trade is changed in place and returned, and newStop and newTarget are changed too,
            /// because their ClosePrice is overwritten with the rounded value.
            /// </summary>
            public override async Task<ExecutorTrade> ModifyTrade(ExecutorAccount account, ExecutorTrade trade, LimitClose newTarget, LimitClose newStop, bool closeOrdersIfNull)
            {
                string api = string.Format("accounts/{0}/trades/{1}/orders", account.AccId, trade.Id);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                var orderVal = new Dictionary<Object, Object>();
                // A null stop or target leaves that key out of the body, unless closeOrdersIfNull
                // is true: then it is sent as null, which cancels that order.
                if (newStop != null)
                {
                    // Rounds to the instrument's PairDecimals, e.g. 1.123456 with 5 decimals
                    // becomes 1.12346. ClosePrice must be set, since .Value is read without a
                    // check.
                    newStop.ClosePrice = Math.Round(newStop.ClosePrice.Value, trade.Instrument.PairDecimals);
                    // The price is sent as an invariant-culture string so the decimal separator is
                    // a dot under any machine locale.
                    orderVal.Add("stopLoss", new { price = newStop.ClosePrice.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture), timeInForce = "GTC" });
                }
                else if (closeOrdersIfNull)
                {
                    orderVal.Add("stopLoss", null);
                }
                if (newTarget != null)
                {
                    newTarget.ClosePrice = Math.Round(newTarget.ClosePrice.Value, trade.Instrument.PairDecimals);
                    orderVal.Add("takeProfit", new { price = newTarget.ClosePrice.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture), timeInForce = "GTC" });
                }
                else if (closeOrdersIfNull)
                {
                    orderVal.Add("takeProfit", null);
                }
                // With both prices set, the body reads
                // {"stopLoss":{"price":...,"timeInForce":"GTC"},"takeProfit":{...}}. With both
                // null and closeOrdersIfNull, both keys hold null; with both null otherwise, the
                // body is {}.
                var serializer = new JavaScriptSerializer();
                var data = serializer.Serialize(orderVal);

                var headers = new WebHeaderCollection
                {
                    {"Authorization", $"Bearer {APIKey}"}
                };

                string response = PutRequest(LogMessenger, requestUrl, headers, data);

                serializer = new JavaScriptSerializer();
                var orderResponse = serializer.Deserialize<Brokers.Oanda.Responses.NewOrderResponse>(response);
                // A rejection only records errorMessage on the trade, and the method carries on
                // with the checks below.
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }

                if (orderResponse.stopLossOrderTransaction != null)
                {
                    // A modify reply carries no fill, so the stop covers the trade's volume.
                    trade.AddStop(new Data.LimitClose(orderResponse.stopLossOrderTransaction.price, trade.Volume));
                    trade.InfoMessage = "Trade succesfully modified. \r\n" + trade.ToString();
                }
                if (orderResponse.takeProfitOrderTransaction != null)
                {
                    trade.AddTarget(new Data.LimitClose(orderResponse.takeProfitOrderTransaction.price, trade.Volume));
                    // The stop sets InfoMessage and the target appends to it, so when both change
                    // the message holds the success text and trade summary twice.
                    trade.InfoMessage += ("Trade succesfully modified. \r\n" + trade.ToString());
                }
                // GetTrades contains no await, so this call finishes its requests and updates
                // account.AllTrades before the trade is returned.
                GetTrades(account);
                return trade;
            }

            /// <summary>
            /// Loads up to 500 trades in any state plus all open trades, and writes each into
            /// account.AllTrades under its Id. Entries already stored that neither reply returns
            /// stay as they are. The result lives in AllTrades; the returned string is always
            /// empty.
            /// </summary>
            public override async Task<string> GetTrades(ExecutorAccount account, List<Instrument> additionalInstruments = null)
            {
                string api = string.Format("accounts/{0}/trades?state=ALL&count=500", account.AccId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);

                var headers = new WebHeaderCollection
                {
                    {"Authorization", $"Bearer {APIKey}"}
                };

                string response = GetRequest(LogMessenger, requestUrl, headers);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var orderResponse = serializer.Deserialize<Brokers.Oanda.Responses.TradesResponse>(response);
                var trades = new List<ExecutorTrade>();
                foreach (var trade in orderResponse.trades)
                {
                    trades.Add(new ExecutorTrade(trade, Instruments));
                }
                var openTrades = GetAllOpenTrades(account.AccId);
                trades.InsertRange(0, openTrades);
                // DistinctBy keeps the first item for each Id. Because the open trades are put
                // first, their copy, which carries the extra fields loaded from the database,
                // wins over the state=ALL copy.
                trades = trades.DistinctBy(x => x.Id).ToList();
                foreach (var trade in trades)
                {
                    // The update delegate returns the new trade, so a reload replaces the stored
                    // object rather than merging into it.
                    account.AllTrades.AddOrUpdate(trade.Id.ToString(), trade, (key, oldValue) => trade);
                }
                return string.Empty;
            }

            /// <summary>
            /// Fills each open trade with the strategy, sub-strategy, execution date, custom
            /// properties and initial stops and targets held in Database. Every GetTrades call
            /// therefore makes six database reads per open trade.
            /// </summary>
            internal List<ExecutorTrade> GetAllOpenTrades(string accId)
            {
                string api = string.Format("accounts/{0}/openTrades", accId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);

                var headers = new WebHeaderCollection
                {
                    {"Authorization", $"Bearer {APIKey}"}
                };

                string response = GetRequest(LogMessenger, requestUrl, headers);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var orderResponse = serializer.Deserialize<Brokers.Oanda.Responses.TradesResponse>(response);
                var trades = new List<ExecutorTrade>();
                foreach (var trade in orderResponse.trades)
                {
                    var exTrade = new ExecutorTrade(trade, Instruments);
                    exTrade.InitiatorStrategyId = Database.GetTradeInitiatorStrategyFromDB(exTrade);
                    exTrade.InitiatorSubStrategyType = Database.GetTradeInitiatorSubStrategyFromDB(exTrade);
                    exTrade.ExecutionDate = Database.GetTradeDateFromDB(exTrade);
                    exTrade.CustomStrategyProps = Database.GetCustomStrategyProps(exTrade);
                    exTrade.InitialStops = Database.GetTradeInitialCloses(exTrade, true);
                    exTrade.InitialTargets = Database.GetTradeInitialCloses(exTrade, false, true);
                    trades.Add(exTrade);
                }
                return trades;
            }

            /// <summary>
            /// Matching is a case-insensitive substring test on Symbol or DisplayName, e.g. "usd"
            /// matches "EUR_USD". An empty query matches every instrument, and the callback runs
            /// synchronously.
            /// </summary>
            public override void SearchInstruments(Action<List<Instrument>> searchCallback, string query)
            {
                var filter = Instruments;
                filter = filter.Where(x => x.Symbol.ToLower().Contains(query.ToLower()) || x.DisplayName.ToLower().Contains(query.ToLower())).ToList();
                searchCallback(filter);
            }

            /// <summary>
            /// Only a PendingExecution trade triggers a request, because &amp;&amp; stops before
            /// CancelOrder otherwise. The trade becomes Canceled only when the cancel is confirmed;
            /// in every other case it comes back unchanged.
            /// </summary>
            public override async Task<ExecutorTrade> CancelLimitOrder(ExecutorAccount account, ExecutorTrade trade)
            {
                // A pending trade's Id is the broker's order id.
                if (trade.State == TradeStates.PendingExecution && await CancelOrder(account, trade.Id.ToString()))
                {
                    trade.State = TradeStates.Canceled;
                }
                return trade;
            }

            /// <summary>
            /// Sends a PUT to cancel one pending order of the account; true when the reply holds
            /// the cancel transaction.
            /// </summary>
            public override async Task<bool> CancelOrder(ExecutorAccount account, string orderId)
            {
                string api = string.Format("accounts/{0}/orders/{1}/cancel", account.AccId, orderId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);

                var headers = new WebHeaderCollection
                {
                    {"Authorization", $"Bearer {APIKey}"}
                };

                string response = PutRequest(LogMessenger, requestUrl, headers, string.Empty);
                // A null reply counts as a failed cancel and is not parsed.
                if (response == null)
                {
                    return false;
                }

                var orderResponse = new JavaScriptSerializer().Deserialize<Brokers.Oanda.Responses.NewOrderResponse>(response);
                return orderResponse.orderCancelTransaction != null;
            }

            /// <summary>
            /// Keeps at most one request per DisplayName and Timeframe pair: every entry with the
            /// same pair is removed, whatever its key, before req is added under id. ToArray takes
            /// a snapshot so entries can be removed during the loop. If id is still held by a
            /// request for a different pair, TryAdd returns false and req is not stored.
            /// </summary>
            public override void TryAddDataRequest(string id, HistoricalDataRequest req)
            {
                var sameReqs = DataRequests.ToArray().Where(x => x.Value != null && x.Value.DisplayName == req.DisplayName && x.Value.Timeframe == req.Timeframe);
                foreach (var sr in sameReqs)
                {
                    HistoricalDataRequest tmp;
                    DataRequests.TryRemove(sr.Key, out tmp);
                }
                DataRequests.TryAdd(id, req);

            }

            public override void SubscribeRealtimeUpdates(HistoricalDataRequest req)
            {
            }

            public override void UnsubscribePnL()
            {
                return; //unsupported
            }

            public override void ReconnectRealtimeUpdate(HistoricalDataRequest req)
            {
                return; //unsupported   
            }
        }
    }
}
