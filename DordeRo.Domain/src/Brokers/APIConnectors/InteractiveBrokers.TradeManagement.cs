/*
 * Sends trade changes to the broker through `Client` and keeps per-request candle data current
 * from the broker's callbacks. `PartialClose` and `ModifyTrade` each build an `IBApi.Contract`
 * from the trade's instrument and send orders with `Client.PlaceOrder`. Both store the result in
 * the shared `submittedTrade` field and log one combined message at the end. Market data arrives
 * in three stages that all work on the `DataRequests` entry whose `RequestId` matches the message.
 * Historical bars are appended first; the end message then marks the request finished and starts
 * its realtime subscription; bar updates and ticks then edit that request's `Candles`.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Data.SqlClient;
using IBApi;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.Brokers.InteractiveBrokers;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Data;
using DordeRo.Domain.Brokers;
using System.Globalization;
using DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers;
using MoreLinq;
using JackLeitch.RateGate;
using System.Collections.Concurrent;

namespace DordeRo.Domain.Brokers.APIConnectors {
    public static partial class APIConnector {
        public partial class InteractiveBrokers : BrokerAPI {

            #region Connection

            /// <summary>
            /// Closes `volumeToClose` units with a market order in the opposite direction. It
            /// cancels or shrinks the trade's stop and target orders so they cover only what stays
            /// open, then lowers `trade.Volume` by the closed amount. The returned `submittedTrade`
            /// is a copy holding only the closed volume, with `ParentTrade` pointing at the
            /// original, already reduced trade.
            /// </summary>
            public override async Task<ExecutorTrade> PartialClose(ExecutorAccount account, ExecutorTrade trade, double volumeToClose) {
                var decimals = 2;
                if (trade.Instrument.ContractInformation.Type == "STK") decimals = 2;
                // Price precision for the stop and limit prices sent below: currency pairs use the
                // instrument's `PairDecimals`, and every other type keeps 2.
                if (trade.Instrument.ContractInformation.Type == "CASH") decimals = trade.Instrument.PairDecimals;

                //Set
                submittedTrade = new ExecutorTrade(trade) {
                    Volume = volumeToClose,
                    ParentTrade = trade
                };

                string action = (trade.Side == TradeSides.Long) ? "SELL" : "BUY";
                var msg = "\r\n";

                // Orders are routed through `SMART` while the primary exchange and local symbol
                // come from the instrument. The same contract is used for the close order and for
                // every stop or target that is resent.
                var contract = new IBApi.Contract() {
                    Symbol = trade.Instrument.Symbol,
                    Currency = trade.Instrument.ContractInformation.Currency,
                    SecType = trade.Instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = trade.Instrument.ContractInformation.Exchange,
                    LocalSymbol = trade.Instrument.ContractInformation.LocalSymbol,
                };

                // Options also need strike, expiry and right set, or the contract does not name a
                // single option.
                if (trade.Instrument.ContractInformation.Type == "OPT") {
                    contract.Strike = trade.Instrument.ContractInformation.OptionStrike;
                    contract.LastTradeDateOrContractMonth = trade.Instrument.ContractInformation.OptionExpirationDate;
                    contract.Right = trade.Instrument.ContractInformation.OptionRight;
                }

                //Create close order
                var order = new IBApi.Order() {
                    OrderId = 0,
                    TotalQuantity = Convert.ToInt32(volumeToClose),
                    OrderType = "MKT",
                    Account = GetAccountId(account.ExecutorId),
                    Action = action
                };
                // The market close order goes first in this list. Modified stops and targets are
                // appended after it and sent in that order.
                var orders = new List<IBApi.Order>() { order };
                // This line is logged before the reduction further down, so it shows the trade's
                // full volume.
                msg = msg + $"Executing partial close for trade: {action} {contract.Symbol} {trade.Volume.ToString()} shares id: {order.OrderId.ToString()}\r\n";
                msg = msg + $"Closing {order.TotalQuantity.ToString()} of {trade.Volume.ToString()} shares\r\n";

                //Handle Stop Orders
                if (trade.StopOrders != null)
                {
                    // Stops and targets each keep their own counters, both starting from the full
                    // `volumeToClose`. Each side is therefore trimmed by the whole closed amount
                    // on its own.
                    double stopsVolumeClosed = 0;
                    double volumeToCloseLeft = volumeToClose;

                    // Sorting on a bool puts false first, so stops whose `ParentId` is not 0 are
                    // handled before those with `ParentId` 0. Those with 0 are the first to be
                    // left as they are once the volume runs out.
                    foreach (var stop in trade.StopOrders.OrderBy(x => x.ParentId == 0))
                    {
                        // A stop whose whole volume fits in what remains is cancelled outright.
                        // Example: closing 150 against stops of 100 and 100 cancels the first and
                        // leaves 50. The second then falls to the else branch and is resent for
                        // 100 - 50 = 50, which matches the 50 units still open.
                        if (volumeToCloseLeft >= stop.CloseVolume) {       
                            //Cancel Stop Order
                            CancelOrder(account, stop.Id.ToString());
                            stopsVolumeClosed += stop.CloseVolume;
                            volumeToCloseLeft -= stop.CloseVolume;
                            msg = msg + $"Partial Close: canceling {trade.Symbol} trade stop id {stop.Id.ToString()}.\r\n";
                        }
                        else {
                            // This only holds once the volume has been used up, which stops the
                            // loop before any more stops are touched. A stop with `CloseVolume` 0
                            // passes the check above even when nothing is left, and is cancelled.
                            if (stopsVolumeClosed >= volumeToClose || volumeToCloseLeft == 0) break;

                            //Modify Stop Order
                            var orderStop = new IBApi.Order() {
                                OrderId = (int)stop.Id,
                                Action = action,
                                TotalQuantity = Convert.ToInt32(stop.CloseVolume - volumeToCloseLeft),
                                AuxPrice = Math.Round(stop.ClosePrice.Value, decimals),
                                OrderType = "STP",
                                Account = GetAccountId(account.ExecutorId),
                                Tif = "GTC",
                                OcaGroup = stop.OCAGroup,
                                OcaType = 1
                            };
                            // The stop is resent under its existing id, which the broker API
                            // treats as a change to that order rather than a new one. Its price
                            // and OCA group stay as they were.
                            orders.Add(orderStop);
                            msg = msg + $"Partial Close: adjusting stop order id {orderStop.OrderId.ToString()} volume to {orderStop.TotalQuantity }\r\n";
                            // `TotalQuantity` is already a whole number here. `Convert.ToInt32`
                            // rounds to the nearest integer, so fractional volumes can make this
                            // total differ slightly from `volumeToClose`.
                            stopsVolumeClosed += orderStop.TotalQuantity;
                            // The reduced stop takes up all that was left, so the loop ends on the
                            // next pass and later stops are left untouched.
                            volumeToCloseLeft = 0;
                        }
                    }
                }

                //Handle Target Orders
                if (trade.TargetOrders != null) {
                    double targetsVolumeClosed = 0;
                    double volumeToCloseLeft = volumeToClose;

                    // Targets are taken in list order with no sorting, using the same rule as the
                    // stops: cancel if they fit wholly in what remains, otherwise resend the one
                    // that straddles the remainder at the reduced size.
                    foreach (var target in trade.TargetOrders) {
                        if (volumeToCloseLeft >= target.CloseVolume) {       
                            //Cancel Target Order
                            CancelOrder(account, target.Id.ToString());
                            targetsVolumeClosed += target.CloseVolume;
                            volumeToCloseLeft -= target.CloseVolume;
                            msg = msg + $"Partial Close: canceling {trade.Symbol} trade target order id {target.Id.ToString()}.\r\n";
                        }
                        else {
                            // Reached on a later pass after one target was shrunk, because
                            // `volumeToCloseLeft` is then 0.
                            if (targetsVolumeClosed >= volumeToClose || volumeToCloseLeft == 0) break;

                            //Modify Target Order
                            var orderTarget = new IBApi.Order() {
                                OrderId = (int)target.Id,
                                Action = action,
                                TotalQuantity = Convert.ToInt32(target.CloseVolume - volumeToCloseLeft),
                                LmtPrice = Math.Round(target.ClosePrice.Value, decimals),
                                OrderType = "LMT",
                                Account = GetAccountId(account.ExecutorId),
                                Tif = "GTC",
                                OcaGroup = target.OCAGroup,
                                OcaType = 1
                            };
                            // Same id as the existing limit order, so sending it changes that
                            // order's quantity and keeps its limit price.
                            orders.Add(orderTarget);
                            msg = msg + $"Partial Close: adjusting target order id {orderTarget.OrderId.ToString()} volume to {orderTarget.TotalQuantity}\r\n";
                            targetsVolumeClosed += orderTarget.TotalQuantity;
                            volumeToCloseLeft = 0;
                        }
                    }
                }

                //Execute orders
                foreach (var o in orders) Client.PlaceOrder(contract, o);
                // Logged only after every order has gone to `Client`. The cancellations above are
                // logged by `CancelOrder` on their own.
                LogMessenger.AppendInfo(msg);

                //Update existing trade
                trade.Volume -= volumeToClose;

                // The caller's `trade` has already been reduced by `volumeToClose` in place. The
                // returned object is the separate closed portion.
                return submittedTrade;
            }

            /// <summary>
            /// Resends an existing stop and/or target with new price and volume, or cancels them
            /// all when the new value is null and `closeOrdersIfNull` is set. A new stop or target
            /// is sent only if an order with the same `Id` already sits on the trade; nothing new
            /// is created.
            /// </summary>
            public override async Task<ExecutorTrade> ModifyTrade(ExecutorAccount account, ExecutorTrade trade, LimitClose newTarget, LimitClose newStop, bool closeOrdersIfNull) {
                //Define stuff
                var decimals = 2;
                if (trade.Instrument.ContractInformation.Type == "STK") decimals = 2;
                // Same precision rule as in `PartialClose`: pairs use `PairDecimals`, everything
                // else 2.
                if (trade.Instrument.ContractInformation.Type == "CASH") decimals = trade.Instrument.PairDecimals;
                // Unlike `PartialClose`, no copy is made: the returned trade is the caller's own
                // object.
                submittedTrade = trade;
                var msg = "\r\n";

                var contract = new IBApi.Contract() {
                    Symbol = trade.Instrument.Symbol,
                    Currency = trade.Instrument.ContractInformation.Currency,
                    SecType = trade.Instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = trade.Instrument.ContractInformation.Exchange,
                    LocalSymbol = trade.Instrument.ContractInformation.LocalSymbol
                };

                //Create side
                string action = (trade.Side == TradeSides.Long) ? "SELL" : "BUY";
                // A trade without an id gets the string "undefined". It is then used in the log
                // line and in the OCA group name below, instead of failing on `ToString`.
                if (trade.Id == null) trade.Id = "undefined";
                msg = msg + $"Executing modify trade for trade: {trade.Side.ToString()} {contract.Symbol} {trade.Volume.ToString()} shares id: {trade.Id.ToString()}\r\n";

                //Create order stop
                if (newStop != null)
                {
                    // `Equals` compares the boxed ids, so they must be the same type and value to
                    // match. `SingleOrDefault` throws if two stops share the id. `StopOrders` must
                    // be non-null whenever `newStop` is given.
                    var stop = trade.StopOrders.SingleOrDefault(x => Equals(x.Id, newStop.Id));
                    if (stop != null)
                    {
                        // Volume and price come from `newStop`, and the OCA group is rebuilt as
                        // symbol plus trade id. Any other group the stop was in is replaced by
                        // this one.
                        var orderStop = new IBApi.Order()
                        {
                            OrderId = (int)newStop.Id,
                            Action = action,
                            TotalQuantity = Convert.ToInt32(newStop.CloseVolume),
                            AuxPrice = Math.Round(newStop.ClosePrice.Value, decimals),
                            OrderType = "STP",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC",
                            OcaGroup = trade.Symbol + trade.Id.ToString(),
                            OcaType = 1
                        };
                        // Copying the existing stop's parent keeps the resent order attached to
                        // the same parent order.
                        if (stop.ParentId != null) orderStop.ParentId = stop.ParentId.Value;

                        Client.PlaceOrder(contract, orderStop);
                        msg = msg + $"Adjusting stop order id {orderStop.OrderId.ToString()} limit price to {orderStop.AuxPrice.ToString()}\r\n";
                    }
                } else if (closeOrdersIfNull) {
                    // Only when no new stop was given and the caller asked for it: every stop on
                    // the trade is cancelled by id.
                    foreach (var stop in trade.StopOrders) {
                        Client.CancelOrder((int)stop.Id);
                        msg = msg + $"Canceling Stop Order ID {stop.Id.ToString()}\r\n";
                    }
                }

                //Create order target
                if (newTarget != null)
                {
                    // Same matching rule as for stops: the target must already exist with this id,
                    // and `TargetOrders` must be non-null.
                    var target = trade.TargetOrders.SingleOrDefault(x => Equals(x.Id, newTarget.Id));
                    if (target != null) {
                        var orderTarget = new IBApi.Order() {
                            OrderId = (int)newTarget.Id,
                            Action = action,
                            TotalQuantity = Convert.ToInt32(newTarget.CloseVolume),
                            LmtPrice = Math.Round(newTarget.ClosePrice.Value, decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC",
                            OcaGroup = trade.Symbol + trade.Id.ToString(),
                            OcaType = 1
                        };
                        // Keeps the target attached to its parent order, as for the stop.
                        if (target.ParentId != null) orderTarget.ParentId = target.ParentId.Value;

                        Client.PlaceOrder(contract, orderTarget);
                        msg = msg + $"Adjusting target order id {orderTarget.OrderId.ToString()} limit price to {orderTarget.LmtPrice.ToString()}\r\n";
                    }
                } else if (closeOrdersIfNull) {
                    // Cancels every target when no new target was given and `closeOrdersIfNull` is
                    // set.
                    foreach (var target in trade.TargetOrders) {
                        Client.CancelOrder((int)target.Id);
                        msg = msg + $"Canceling Target Order ID {target.Id.ToString()}\r\n";
                    }
                }

                LogMessenger.AppendInfo(msg);

                return submittedTrade;
            }

            #region Configuration
            /// <summary>
            /// `properties[0]` must be a `BrokerSettingsIB`. Index 1 may hold `ExecutorSettings`
            /// and index 2 a `SQLService`. Because of `as`, a value of another type is stored as
            /// null.
            /// </summary>
            public override void Initialize(object[] properties)
            {
                var cfg = properties[0] as BrokerSettingsIB;
                // `TryAdd` keeps the first settings registered for an `ExecutorId`, so a later
                // call with the same id does not replace them.
                BrokerConfigs.TryAdd(cfg.ExecutorId, cfg);
                // Allows one occurrence per 200 ms, at most five per second, for code that waits
                // on `RateGate`.
                RateGate = new RateGate(1, TimeSpan.FromMilliseconds(200));

                #region Optional properties
                if (properties.Length > 1)
                {
                    var settings = properties[1] as ExecutorSettings;
                    Settings = settings;
                }
                if (properties.Length > 2)
                {
                    var sql = properties[2] as SQLService;
                    Database = sql;
                }
                #endregion

            }

            #endregion

            /// <summary>
            /// Cancels the order only while the trade is still pending execution. In every state
            /// the same trade object is returned unchanged, and it is also stored in
            /// `submittedTrade`.
            /// </summary>
            public override async Task<ExecutorTrade> CancelLimitOrder(ExecutorAccount account, ExecutorTrade trade)
            {
                submittedTrade = trade;
                if (trade.State == TradeStates.PendingExecution)
                {
                    Client.CancelOrder((int)trade.Id);
                    LogMessenger.AppendInfo("\r\nCanceling Limit Order ID " + trade.Id.ToString());
                }
                return trade;
            }

            /// <summary>
            /// `orderId` must parse as an int or `int.Parse` throws. Otherwise the result is always
            /// true, whether or not the broker knew the order.
            /// </summary>
            public override async Task<bool> CancelOrder(ExecutorAccount account, string orderId)
            {
                Client.CancelOrder(int.Parse(orderId));
                LogMessenger.AppendInfo("\r\nCanceling Limit Order ID " + orderId);
                return true;
            }



            #endregion

            #region Data Market Subscriptions
            /// <summary>
            /// Requests already subscribed for realtime data. Only `SubscribeRealtimeUpdates` adds
            /// to it; nothing in these methods removes entries.
            /// </summary>
            ConcurrentBag<HistoricalDataRequest> RealtimeSubscriptions { get; set; }
            /// <summary>
            /// Does nothing while `Settings` is null. A request is subscribed only after its
            /// historical download finished, and only once per contract.
            /// </summary>
            public override void SubscribeRealtimeUpdates(HistoricalDataRequest req)
            {
                if (Settings != null)
                {
                    if (req != null)
                        if (req.ReceivalFinished) {
                            // Two requests count as the same subscription when symbol, exchange
                            // and currency all match. A second timeframe of the same contract is
                            // therefore not subscribed again.
                            var isSubscribed = RealtimeSubscriptions.Where(x => x != null && (x.Contract.Symbol == req.Contract.Symbol && x.Contract.Exchange == req.Contract.Exchange && x.Contract.Currency == req.Contract.Currency)).ToList();
                            if (isSubscribed.Count == 0) {
                                Client.SubscribeRealTimeUpdates(int.Parse(req.RequestId), req.Contract);
                                RealtimeSubscriptions.Add(req);
                            }
                        } else LogMessenger.AppendError($"Cannot subscribe realtime data while historical data download not finished: {req.Contract.Symbol}");
                    else LogMessenger.AppendError("Request to subscribe became null");

                }
            }

            /// <summary>
            /// Restarts the stream for a finished request. It unsubscribes first if any contract
            /// with the same symbol, exchange and currency is recorded, then subscribes under this
            /// request's id. `RealtimeSubscriptions` is not changed.
            /// </summary>
            public override void ReconnectRealtimeUpdate(HistoricalDataRequest req)
            {
                var isSubscribed = RealtimeSubscriptions.Where(x => x != null && (x.Contract.Symbol == req.Contract.Symbol && x.Contract.Exchange == req.Contract.Exchange && x.Contract.Currency == req.Contract.Currency)).ToList();
                if (req != null)
                    if (req.ReceivalFinished) {
                        // The unsubscribe uses this request's id, which may differ from the id the
                        // recorded subscription was made with.
                        if (isSubscribed.Count > 0) Client.UnsubscribeRealTimeUpdates(int.Parse(req.RequestId));
                        Client.SubscribeRealTimeUpdates(int.Parse(req.RequestId), req.Contract);
                    }
            }
            /// <summary>
            /// Runs as `async void`, so callers cannot await it or see its exceptions. The
            /// positions request is sent before the streams are restarted.
            /// </summary>
            public async void ReconnectAllRealtimeUpdates() {
                LogMessenger.AppendError("Resubscribing market tick streams, this may take a while...");
                Client.ReqPositions();

                // One request per symbol is reconnected: the first entry of each group in
                // dictionary order.
                var symbols = DataRequests.GroupBy(x => x.Value.Symbol);
                foreach (var group in symbols) {
                    var req = group.First();
                    ReconnectRealtimeUpdate(req.Value);
                    // Waits 50 ms between symbols on a pool thread, so the calling context is not
                    // blocked while the streams are restarted.
                    await Task.Run(() => { System.Threading.Thread.Sleep(50); });
                }

                LogMessenger.AppendError("Resubscribing market tick streams finished...");
            }

            /// <summary>
            /// Handles each summary value on a background worker. Only messages for the current
            /// `Account.AccId` are used, and only three tags change it: net liquidation sets
            /// `Balance`, unrealized P&amp;L sets `FloatingPL`, and real currency sets `Currency`.
            /// All other listed tags are ignored.
            /// </summary>
            private void OnGetAccountInfo(AccountSummaryMessage msg)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (object s, DoWorkEventArgs e) =>
                {
                    if (Account.AccId == msg.Account)
                    {
                        switch (msg.Tag)
                        {

                            case "Currency":
                                break;
                            case "CashBalance":
                                break;
                            case "TotalCashBalance":
                                break;
                            case "AccruedCash":
                                break;
                            case "StockMarketValue":
                                break;
                            case "OptionMarketValue":
                                break;
                            case "FutureOptionValue":
                                break;
                            case "FuturesPNL":
                                break;
                            case "NetLiquidationByCurrency":
                                // Parsed with the invariant culture, so the broker's '.' decimal
                                // separator is read the same on any machine locale.
                                Account.Balance = decimal.Parse(msg.Value, CultureInfo.InvariantCulture);
                                break;
                            case "UnrealizedPnL":
                                Account.FloatingPL = double.Parse(msg.Value, CultureInfo.InvariantCulture);
                                break;
                            case "RealizedPnL":
                                break;
                            case "ExchangeRate":
                                break;
                            case "FundValue":
                                break;
                            case "NetDividend":
                                break;
                            case "MutualFundValue":
                                break;
                            case "MoneyMarketFundValue":
                                break;
                            case "CorporateBondValue":
                                break;
                            case "TBondValue":
                                break;
                            case "TBillValue":
                                break;
                            case "WarrantValue":
                                break;
                            case "FxCashBalance":
                                break;
                            case "AccountOrGroup":
                                break;
                            case "RealCurrency":
                                Account.Currency = msg.Value;
                                break;
                            case "IssuerOptionValue":
                                break;

                        }
                    }
                };
                worker.RunWorkerAsync();
            }
            private void OnGetAccountInfoEnd(AccountSummaryEndMessage msg)
            {
                // Set once the summary end message arrives, marking that the account values above
                // have been sent.
                accInfoReceived = true;
            }

            /// <summary>
            /// Runs when a request's historical download ends. `ReceivalFinished` has to be set
            /// before `SubscribeRealtimeUpdates` is called, because that method refuses unfinished
            /// requests.
            /// </summary>
            private void OnHistoricalDataReceivalFinished(HistoricalDataEndMessage historicalDataEndMessage)
            {

                var currentReq = DataRequests.SingleOrDefault(x => x.Value != null && x.Value.RequestId.Equals(historicalDataEndMessage.RequestId.ToString())).Value;

                if (currentReq != null)
                {
                    currentReq.ReceivalFinished = true;
                    SubscribeRealtimeUpdates(currentReq);
                }
                // Decremented even when no matching request is found, so every end message frees
                // one active slot.
                CurrentlyActiveRequests--;
            }

            /// <summary>
            /// Converts one historical bar into an `OHLCEntry` on a background worker and appends
            /// it to the request with the matching id.
            /// </summary>
            private void OnHistoricalDataReceived(HistoricalDataMessage historicalDataMessage)
            {
                //Make worker
                var worker = new BackgroundWorker();

                //Define worker
                worker.DoWork += delegate (object s, DoWorkEventArgs e)
                {

                    var currentReq = DataRequests.SingleOrDefault(x => x.Value != null && x.Value.RequestId.Equals(historicalDataMessage.RequestId.ToString())).Value;

                    DateTime dt;
                    // Intraday bars carry a time after two spaces, and daily or longer bars carry
                    // the date only. The presence of ':' picks the format.
                    if (historicalDataMessage.Date.Contains(":")) dt = DateTime.ParseExact(historicalDataMessage.Date, "yyyyMMdd  HH:mm:ss", null);
                    else dt = DateTime.ParseExact(historicalDataMessage.Date, "yyyyMMdd", null);

                    if (currentReq != null)
                    {
                        // Weekly bars are keyed by the Monday of their week. A bar dated on a
                        // Friday moves back four days.
                        if (currentReq.Timeframe == Timeframes.W) {
                            while (dt.DayOfWeek != DayOfWeek.Monday) dt = dt.AddDays(-1);
                        }

                        var entry = new OHLCEntry();
                        entry.Initialize(dt, historicalDataMessage.Open, historicalDataMessage.High, historicalDataMessage.Low, historicalDataMessage.Close, historicalDataMessage.Volume);
                        currentReq.AppendCandles(entry);
                    }
                    else LogMessenger.AppendError($"Request with ID: {historicalDataMessage.RequestId} became null");

                };

                //Run
                worker.RunWorkerAsync();
            }
            /// <summary>
            /// Applies a live bar update on the calling thread. It either adds a new bar or
            /// replaces one already held.
            /// </summary>
            private void OnHistoricalDataUpdated(HistoricalDataMessage historicalDataMessage)
            {
                var currentReq = DataRequests.SingleOrDefault(x => x.Value != null && x.Value.RequestId.Equals(historicalDataMessage.RequestId.ToString())).Value;

                DateTime dt;
                if (historicalDataMessage.Date.Contains(":")) dt = DateTime.ParseExact(historicalDataMessage.Date, "yyyyMMdd  HH:mm:ss", null);
                else dt = DateTime.ParseExact(historicalDataMessage.Date, "yyyyMMdd", null);
                var entry = new OHLCEntry();
                entry.Initialize(dt, historicalDataMessage.Open, historicalDataMessage.High, historicalDataMessage.Low, historicalDataMessage.Close, historicalDataMessage.Volume);

                if (currentReq != null) {


                    // `Keys.Max()` picks the latest bar whatever the dictionary's order. The
                    // request must already hold at least one candle.
                    var lastBar = currentReq.Candles[currentReq.Candles.Keys.Max()];
                    var isNew = false;
                    // Example on `m5`: with the last bar at 10:00, an update at 10:05 is 5 minutes
                    // later, counts as new and is added under 10:05. An update stamped 10:00 is
                    // not new and replaces the 10:00 bar. Timeframes not listed leave `isNew`
                    // false.
                    switch (currentReq.Timeframe) {
                        case Timeframes.m1:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromMinutes(1);
                            break;
                        case Timeframes.m5:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromMinutes(5);
                            break;
                        case Timeframes.m15:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromMinutes(15);
                            break;
                        case Timeframes.m30:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromMinutes(30);
                            break;
                        case Timeframes.h1:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromHours(1);
                            break;
                        case Timeframes.h4:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromHours(4);
                            break;
                        case Timeframes.D:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromDays(1);
                            break;
                        case Timeframes.W:
                            isNew = entry.Date.Subtract(lastBar.Date) >= TimeSpan.FromDays(7);
                            break;
                    }

                    // An update that continues the last bar replaces it. One dated before it, as
                    // when a tick has already opened the next bar, replaces the bar of its own
                    // date and leaves the last bar in place.
                    if (!isNew) {
                        var existingOld = currentReq.Candles.Keys.Where(x => x == lastBar.Date && x <= entry.Date).ToList();
                        existingOld.ForEach(x => currentReq.Candles.TryRemove(x, out var d));
                        currentReq.Candles.OrderBy(x => x.Key);
                    }
                    // Writing by date both adds a new bar and overwrites an existing bar with the
                    // same date.
                    currentReq.Candles[entry.Date] = entry;

                }
                else LogMessenger.AppendError($"Request with ID: {historicalDataMessage.RequestId} became null");
            }

            /// <summary>
            /// Generic ticks pass their `double` through as `object`, so the `(double)` casts in
            /// `ProcessTick` succeed for them.
            /// </summary>
            private void OnTickGeneric(int reqId, int field, double value) {
                ProcessTick(reqId, field, value);
            }
            private void OnTickString(int reqId, int type, string value) {
                ProcessTick(reqId, type, value);
            }
            /// <summary>
            /// Price and size ticks go to `ReceiveTickData`, not to `ProcessTick`.
            /// </summary>
            private void OnTickPrice(TickPriceMessage msg)
            {
                ReceiveTickData(msg.RequestId, msg.Field, msg.Price);
            }
            private void OnTickSize(TickSizeMessage msg)
            {
                ReceiveTickData(msg.RequestId, msg.Field, msg.Size);
            }
            /// <summary>
            /// Field numbers follow the TWS tick types. Only 4 and 8 change candles; all other
            /// fields are ignored.
            /// </summary>
            private void ProcessTick(int reqId, int type, object value)
            {
                // Each tick is handled on its own background worker, so ticks for one request can
                // be applied in any order.
                var worker = new BackgroundWorker();

                worker.DoWork += (object s, DoWorkEventArgs e) => {
                    // If no request has this id, `dr` is the default pair and its `Value` is null.
                    var dr = DataRequests.SingleOrDefault(x => int.Parse(x.Value.RequestId) == reqId);

                    switch (type)
                    {
                        case 1:
                            return;
                        case 2:
                            return;
                        case 3:
                            return;
                        case 4:
                            // A last-price tick builds a bar from the most recent one, with close
                            // and high both set to the price. If a bar with that date already
                            // exists, only its close and high are overwritten and its low stays.
                            var candidate = dr.Value.Candles.LastOrDefault();
                            var newCandle = OHLCEntry.PrepareFromRecentBar(candidate.Value);

                            newCandle.Close = (double)value;
                            newCandle.High = (double)value;
                            dr.Value.Candles.AddOrUpdate(newCandle.Date, newCandle, ((x, y) => { y.Close = (double)value; y.High = (double)value; return y; }));
                            break;
                        case 5:
                            // The last trade's size, not a price: no bar value follows from it.
                            return;
                        case 8:
                            // A volume tick either builds a new bar with this volume or, if that
                            // date already exists, sets the volume on the existing bar.
                            var candidate2 = dr.Value.Candles.LastOrDefault();
                            var newCandle2 = OHLCEntry.PrepareFromRecentBar(candidate2.Value);
                            newCandle2.Volume = Convert.ToInt64(value);
                            dr.Value.Candles.AddOrUpdate(newCandle2.Date, newCandle2, ((x, y) => { y.Volume = Convert.ToInt64(value); return y; }));
                            break;
                        default:
                            return;
                    }
                };
                worker.RunWorkerAsync();
            }

            /// <summary>
            /// The week starts on the Monday on or before `date2` and keeps `date2`'s time of day.
            /// For a `date2` of Wednesday 12:00, the window runs from Monday 12:00 to Sunday 12:00,
            /// so a `date1` of Monday 09:00 returns false.
            /// </summary>
            public static bool DatesAreInTheSameWeek(DateTime date1, DateTime date2) {
                while (date2.DayOfWeek != DayOfWeek.Monday) date2 = date2.AddDays(-1);

                var cal = date2.AddDays(6);
                return date1 >= date2 && date1 <= cal;
            }
            #endregion

        }
    }
}
