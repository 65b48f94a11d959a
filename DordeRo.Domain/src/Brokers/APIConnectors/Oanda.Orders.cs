using DordeRo.Domain.Brokers.Oanda.Responses;
using System;
using System.Net;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordeRo.Domain.Brokers.UnifiedData;
using System.Web.Script.Serialization;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Data;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    /// <summary>
    /// Connector between the trading framework and the native broker API
    /// </summary>
    public static partial class APIConnector
    {
        /// <summary>
        /// Oanda API handler and connector.
        /// </summary>
        public partial class Oanda : Inheritance.BrokerAPI
        {
            /// <summary>
            /// Sends a request to place an order using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade should be placed in <see cref="ExecutorAccount"/></param>
            /// <param name="instrument">Instrument to be traded <see cref="Instrument"/></param>
            /// <param name="volume">Trading volume - number of units</param>
            /// <param name="targets">Targets to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="stops">Stops to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="useTrailingStop">NotImplemented - identifies whether or not a trailing stop shoud be used in this trade</param>
            /// <returns>Returns information to identify the trade <see cref="ExecutorTrade"/></returns>
            public override async Task<ExecutorTrade> OrderMarketLong(ExecutorAccount account, Instrument instrument,
                double volume, LimitClose[] targets = null, LimitClose[] stops = null, bool useTrailingStop = false)
            {
                // Request setup
                var api = string.Format("accounts/{0}/orders", account.AccId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                // The caller passes volume in lots, and the API expects units. For example, 0.5
                // lots with a FullLotSize of 100000 gives 50000 units. That figure is then rounded
                // down to the instrument's volume step, so 1.23456 lots becomes 123456 units with
                // 0 step decimals.
                volume = volume * instrument.FullLotSize;
                // Rounding down rather than to nearest keeps the order from ever exceeding the
                // requested size. For example, 123456.7 becomes 123456.
                volume = Common.RoundDown(volume, instrument.TradeVolumeStepDecimals);
                // A volume below the broker minimum is not rejected here. It is set to zero and
                // the request is still sent.
                if (volume < instrument.MinTradeVolume)
                {
                    volume = 0;
                }
                // A volume above the broker maximum is capped to the maximum rather than split.
                // The caller then receives a trade smaller than requested.
                if (volume > instrument.MaxTradeVolume)
                {
                    volume = instrument.MaxTradeVolume;
                }
                // This is a Fill-or-Kill market order: the broker either fills it at once or
                // cancels it. That is why the response is read as fill, cancel or the fallback
                // branch below.
                var orderVal = new Dictionary<object, object>
                {
                    { "units", volume },
                    { "instrument", instrument.Symbol },
                    { "timeInForce", "FOK" },
                    { "type", "MARKET" }
                };

                // Only the first target and the first stop are sent, and the rest of each array is
                // ignored. The null-conditional lets either array be null here, which results in
                // no take profit or stop loss.
                var target = targets?.FirstOrDefault();
                var stop = stops?.FirstOrDefault();

                if (target != null)
                {
                    // The rounded price is written back into the caller's LimitClose object. This
                    // keeps the target recorded on the trade equal to the price that was sent.
                    // ClosePrice must have a value, or reading .Value throws.
                    target.ClosePrice = Math.Round(target.ClosePrice.Value, instrument.PairDecimals);
                    // "R" gives the round-trip representation of the rounded double. The price
                    // goes out as a string so the serializer does not reformat the number. The
                    // take profit is GTC, so it stays active until hit or cancelled.
                    orderVal.Add("takeProfitOnFill", new { price = target.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });

                }
                if (stop != null)
                {
                    // This works the same way as the target: the caller's stop is rounded in place
                    // to the pair's decimals before being sent.
                    stop.ClosePrice = Math.Round(stop.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("stopLossOnFill", new { price = stop.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The dictionary is wrapped under an "order" key because the request body must
                // nest the order fields inside that object.
                string data = serializer.Serialize(new { order = orderVal });

                WebHeaderCollection headers = new WebHeaderCollection { { "Authorization", $"Bearer {APIKey}" } };

                // Get Reaults
                string response = PostRequest(LogMessenger, requestUrl, headers, data, "application/json");

                // Deserialize response
                NewOrderResponse orderResponse = serializer.Deserialize<NewOrderResponse>(response);

                var trade = new ExecutorTrade();
                // The reject check and the create check are independent, not else-if. A response
                // carrying both would set the reject message and could then still be overwritten
                // below.
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }
                // When no create transaction is returned, the trade is returned with no Id and no
                // state. Only a reject message is set, and only if the response had one.
                if (orderResponse.orderCreateTransaction != null)
                {
                    if (orderResponse.orderFillTransaction != null)
                    {
                        // If a fill both opens and reduces trades, the reduced trade's id is
                        // checked second and wins. The returned Id then points at the pre-existing
                        // trade that was reduced.
                        if (orderResponse.orderFillTransaction.tradeOpened != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeOpened.tradeID;
                        if (orderResponse.orderFillTransaction.tradeReduced != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeReduced.tradeID;
                        trade.Side = TradeSides.Long;
                        trade.State = TradeStates.Open;
                        trade.Symbol = orderResponse.orderFillTransaction.instrument;
                        trade.Instrument = instrument;
                        trade.ExecutionPrice = orderResponse.orderFillTransaction.price;
                        trade.ExecutionDate = orderResponse.orderFillTransaction.time;
                        // Units come from the fill, not the requested volume, so the recorded size
                        // is what the broker actually executed.
                        trade.InitialTradeSize = orderResponse.orderFillTransaction.units;
                        trade.Volume = orderResponse.orderFillTransaction.units;
                        // The target and stop passed here are the same objects that were rounded
                        // above. They may be null when none were supplied.
                        trade.AddTarget(target);
                        trade.AddStop(stop);
                        trade.InfoMessage = "Trade succesfully filled. \r\n" + trade.ToString();
                    }
                    else if (orderResponse.orderCancelTransaction != null)
                    {
                        // The reported volume is in units after lot conversion and clamping, not
                        // the lots the caller passed.
                        trade.ErrorMessage = string.Format("Order was canceled" +
                                                        "\r\nDetails: {0}" +
                                                        "\r\nSymbol: {1}" +
                                                        "\r\nVolume: {2}" +
                                                        "\r\n\r\n", orderResponse.orderCancelTransaction.reason, instrument.Symbol, volume);
                    }
                    else
                    {
                        // This is reached when the order was created with neither a fill nor a
                        // cancel transaction. For a Fill-or-Kill order, the message treats that as
                        // a kill.
                        trade.ErrorMessage = string.Format("Order was created but not filled right away. " +
                                                            "Since this is a Fill or Kill market trade it is " +
                                                            "most likely that the trade was killed." +
                                                        "\r\nSymbol: {0}" +
                                                        "\r\nVolume: {1}" +
                                                        "\r\n\r\n", instrument.Symbol, volume);

                    }
                }

                // The account's trade list is refreshed after every order attempt, including
                // rejected ones, before the result is returned.
                await GetTrades(account);

                return trade;
            }

            /// <summary>
            /// Sends a request to place an order using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade should be placed in <see cref="ExecutorAccount"/></param>
            /// <param name="instrument">Instrument to be traded <see cref="Instrument"/></param>
            /// <param name="volume">Trading volume - number of units</param>
            /// <param name="targets">Targets to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="stops">Stops to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="useTrailingStop">NotImplemented - identifies whether or not a trailing stop shoud be used in this trade</param>
            /// <returns>Returns information to identify the trade <see cref="ExecutorTrade"/></returns>
            public override async Task<ExecutorTrade> OrderMarketShort(ExecutorAccount account, Instrument instrument,
                double volume, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                // Request setup
                var api = string.Format("accounts/{0}/orders", account.AccId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                volume = volume * instrument.FullLotSize;
                volume = Common.RoundDown(volume, instrument.TradeVolumeStepDecimals);
                if (volume < instrument.MinTradeVolume)
                {
                    volume = 0;
                }
                if (volume > instrument.MaxTradeVolume)
                {
                    volume = instrument.MaxTradeVolume;
                }
                // Negative units mark a sell; the API has no separate side field. For example,
                // 50000 units to sell is sent as -50000.
                var orderVal = new Dictionary<object, object>
                {
                    { "units", (volume * -1) },
                    { "instrument", instrument.Symbol },
                    { "timeInForce", "FOK" },
                    { "type", "MARKET" }
                };

                // Both arrays must be non-null here, because there is no null-conditional as in
                // the long method. An empty array simply gives no target or stop.
                var target = targets.FirstOrDefault();
                var stop = stops.FirstOrDefault();

                if (target != null)
                {
                    // The caller's target is rounded in place so the stored value matches the
                    // request.
                    target.ClosePrice = Math.Round(target.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("takeProfitOnFill", new { price = target.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });

                }
                if (stop != null)
                {
                    // The caller's stop is rounded in place to the pair's decimals.
                    stop.ClosePrice = Math.Round(stop.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("stopLossOnFill", new { price = stop.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string data = serializer.Serialize(new { order = orderVal });

                WebHeaderCollection headers = new WebHeaderCollection { { "Authorization", $"Bearer {APIKey}" } };

                // Get Reaults
                string response = PostRequest(LogMessenger, requestUrl, headers, data, "application/json");

                // Deserialize response
                NewOrderResponse orderResponse = serializer.Deserialize<NewOrderResponse>(response);

                var trade = new ExecutorTrade();
                // As in the long path, reject and create are evaluated separately.
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }
                if (orderResponse.orderCreateTransaction != null)
                {
                    if (orderResponse.orderFillTransaction != null)
                    {
                        if (orderResponse.orderFillTransaction.tradeOpened != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeOpened.tradeID;
                        // A short fill may reduce an existing long trade. In that case the reduced
                        // trade's id replaces the opened one.
                        if (orderResponse.orderFillTransaction.tradeReduced != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeReduced.tradeID;
                        trade.Side = TradeSides.Short;
                        trade.State = TradeStates.Open;
                        trade.Symbol = orderResponse.orderFillTransaction.instrument;
                        trade.Instrument = instrument;
                        trade.ExecutionPrice = orderResponse.orderFillTransaction.price;
                        trade.ExecutionDate = orderResponse.orderFillTransaction.time;
                        // The fill units are stored as the broker reports them, which for a sell
                        // may carry a negative sign.
                        trade.InitialTradeSize = orderResponse.orderFillTransaction.units;
                        trade.Volume = orderResponse.orderFillTransaction.units;
                        trade.AddTarget(target);
                        trade.AddStop(stop);
                        trade.InfoMessage = "Trade succesfully filled. \r\n" + trade.ToString();

                    }
                    else if (orderResponse.orderCancelTransaction != null)
                    {
                        trade.ErrorMessage = string.Format("Order was canceled" +
                                                        "\r\nDetails: {0}" +
                                                        "\r\nSymbol: {1}" +
                                                        "\r\nVolume: {2}" +
                                                        "\r\n\r\n", orderResponse.orderCancelTransaction.reason, instrument.Symbol, volume);
                    }
                    else
                    {
                        // The message here reflects the Fill-or-Kill policy: a created order with
                        // no fill is treated as killed.
                        trade.ErrorMessage = string.Format("Order was created but not filled right away. " +
                                                            "Since this is a Fill or Kill market trade it is " +
                                                            "most likely that the trade was killed." +
                                                        "\r\nSymbol: {0}" +
                                                        "\r\nVolume: {1}" +
                                                        "\r\n\r\n", instrument.Symbol, volume);

                    }
                }

                GetTrades(account);

                return trade;
            }

            /// <summary>
            /// Sends a request to place an order using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade should be placed in <see cref="ExecutorAccount"/></param>
            /// <param name="instrument">Instrument to be traded <see cref="Instrument"/></param>
            /// <param name="volume">Trading volume - number of units</param>
            /// <param name="price">Price to be entered</param>
            /// <param name="targets">Targets to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="stops">Stops to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="useTrailingStop">NotImplemented - identifies whether or not a trailing stop shoud be used in this trade</param>
            /// <returns>Returns information to identify the trade <see cref="ExecutorTrade"/></returns>
            public override async Task<ExecutorTrade> OrderBuyLimit(ExecutorAccount account, Instrument instrument,
                double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                return await OrderBuyPending(account, instrument, volume, price, targets, stops, "LIMIT");
            }

            /// <summary>
            /// The buy order that waits at the price: a LIMIT or a STOP order.
            /// </summary>
            private async Task<ExecutorTrade> OrderBuyPending(ExecutorAccount account, Instrument instrument,
                double volume, double price, LimitClose[] targets, LimitClose[] stops, string orderType)
            {
                // Request setup
                var api = string.Format("accounts/{0}/orders", account.AccId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                volume = volume * instrument.FullLotSize;
                volume = Common.RoundDown(volume, instrument.TradeVolumeStepDecimals);
                if (volume < instrument.MinTradeVolume)
                {
                    volume = 0;
                }
                if (volume > instrument.MaxTradeVolume)
                {
                    volume = instrument.MaxTradeVolume;
                }
                // The limit price is rounded to the pair's decimals before sending. The same
                // rounded value is later stored as the pending trade's price.
                price = Math.Round(price, instrument.PairDecimals);
                // A GTC limit order stays on the book until filled or cancelled. That is why an
                // unfilled response is treated as pending, not as a failure.
                var orderVal = new Dictionary<object, object>
                {
                    { "units", volume },
                    { "instrument", instrument.Symbol },
                    { "timeInForce", "GTC" },
                    { "type", orderType },
                    { "triggerCondition", "DEFAULT" },
                    { "positionFill", "DEFAULT" },
                    { "price", price.ToString("R", CultureInfo.InvariantCulture)}
                };

                // Only the first element of each array is used. Both arrays must be non-null.
                var target = targets.FirstOrDefault();
                var stop = stops.FirstOrDefault();

                if (target != null)
                {
                    // The caller's target is rounded in place, so the pending order and the
                    // request agree on its price.
                    target.ClosePrice = Math.Round(target.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("takeProfitOnFill", new { price = target.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });

                }
                if (stop != null)
                {
                    stop.ClosePrice = Math.Round(stop.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("stopLossOnFill", new { price = stop.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string data = serializer.Serialize(new { order = orderVal });

                WebHeaderCollection headers = new WebHeaderCollection { { "Authorization", $"Bearer {APIKey}" } };

                // Get Reaults
                string response = PostRequest(LogMessenger, requestUrl, headers, data, "application/json");

                // Deserialize response
                NewOrderResponse orderResponse = serializer.Deserialize<NewOrderResponse>(response);

                var trade = new ExecutorTrade();
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }
                if (orderResponse.orderCreateTransaction != null)
                {
                    if (orderResponse.orderFillTransaction != null)
                    {
                        // An immediate limit fill may open a new trade or reduce an existing
                        // one; the reduced trade's id wins when present.
                        if (orderResponse.orderFillTransaction.tradeOpened != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeOpened.tradeID;
                        if (orderResponse.orderFillTransaction.tradeReduced != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeReduced.tradeID;
                        trade.Side = TradeSides.Long;
                        trade.State = TradeStates.Open;
                        trade.Symbol = orderResponse.orderFillTransaction.instrument;
                        trade.Instrument = instrument;
                        trade.ExecutionPrice = orderResponse.orderFillTransaction.price;
                        trade.ExecutionDate = orderResponse.orderFillTransaction.time;
                        trade.InitialTradeSize = orderResponse.orderFillTransaction.units;
                        trade.Volume = orderResponse.orderFillTransaction.units;
                        trade.AddTarget(target);
                        trade.AddStop(stop);
                        trade.InfoMessage = "Trade succesfully filled. \r\n" + trade.ToString();

                    }
                    else if (orderResponse.orderCancelTransaction != null)
                    {
                        // The volume shown is the converted and clamped unit count.
                        trade.ErrorMessage = string.Format("Order was canceled" +
                                                        "\r\nDetails: {0}" +
                                                        "\r\nSymbol: {1}" +
                                                        "\r\nVolume: {2}" +
                                                        "\r\n\r\n", orderResponse.orderCancelTransaction.reason, instrument.Symbol, volume);
                    }
                    else
                    {
                        // For a pending order the Id is the broker's order id, not a trade id.
                        // Anything later matching this trade by Id must expect an order id until
                        // it fills.
                        trade.Id = orderResponse.orderCreateTransaction.orderID;
                        trade.Side = TradeSides.Long;
                        trade.State = TradeStates.PendingExecution;
                        trade.Symbol = orderResponse.orderCreateTransaction.instrument;
                        trade.Instrument = instrument;
                        // No fill price exists yet, so the rounded limit price stands in as the
                        // expected execution price.
                        trade.ExecutionPrice = price;
                        // Sizes are the clamped unit count that was sent, since there are no fill
                        // units to read.
                        trade.InitialTradeSize = volume;
                        trade.Volume = volume;
                        trade.AddTarget(target);
                        trade.AddStop(stop);
                        trade.InfoMessage = "Order succesfully created, waiting to be filled. Order details: \r\n" + trade.ToString();
                    }
                }

                // The trade list is refreshed after the order attempt whatever the outcome.
                await GetTrades(account);

                return trade;
            }

            /// <summary>
            /// Sends a request to place an order using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade should be placed in <see cref="ExecutorAccount"/></param>
            /// <param name="instrument">Instrument to be traded <see cref="Instrument"/></param>
            /// <param name="volume">Trading volume - number of units</param>
            /// <param name="price">Price to be entered</param>
            /// <param name="targets">Targets to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="stops">Stops to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="useTrailingStop">NotImplemented - identifies whether or not a trailing stop shoud be used in this trade</param>
            /// <returns>Returns information to identify the trade <see cref="ExecutorTrade"/></returns>
            public override async Task<ExecutorTrade> OrderSellLimit(ExecutorAccount account, Instrument instrument,
                double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                return await OrderSellPending(account, instrument, volume, price, targets, stops, "LIMIT");
            }

            /// <summary>
            /// The sell order that waits at the price: a LIMIT or a STOP order.
            /// </summary>
            private async Task<ExecutorTrade> OrderSellPending(ExecutorAccount account, Instrument instrument,
                double volume, double price, LimitClose[] targets, LimitClose[] stops, string orderType)
            {
                // Request setup
                var api = string.Format("accounts/{0}/orders", account.AccId);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                volume = volume * instrument.FullLotSize;
                volume = Common.RoundDown(volume, instrument.TradeVolumeStepDecimals);
                if (volume < instrument.MinTradeVolume)
                {
                    volume = 0;
                }
                if (volume > instrument.MaxTradeVolume)
                {
                    volume = instrument.MaxTradeVolume;
                }
                // The limit price is rounded before sending and reused below as the pending
                // trade's price.
                price = Math.Round(price, instrument.PairDecimals);
                // Negative units make this a sell limit. For example, 20000 units to sell is sent
                // as -20000.
                var orderVal = new Dictionary<object, object>
                {
                    { "units", (volume * -1) },
                    { "instrument", instrument.Symbol },
                    { "timeInForce", "GTC" },
                    { "type", orderType },
                    { "triggerCondition", "DEFAULT" },
                    { "positionFill", "DEFAULT" },
                    { "price", price.ToString("R", CultureInfo.InvariantCulture)}
                };

                // Only the first target and stop are used, and both arrays must be non-null.
                var target = targets.FirstOrDefault();
                var stop = stops.FirstOrDefault();

                if (target != null)
                {
                    // The caller's target is rounded in place to the pair's decimals.
                    target.ClosePrice = Math.Round(target.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("takeProfitOnFill", new { price = target.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });

                }
                if (stop != null)
                {
                    // The caller's stop is rounded in place to the pair's decimals.
                    stop.ClosePrice = Math.Round(stop.ClosePrice.Value, instrument.PairDecimals);
                    orderVal.Add("stopLossOnFill", new { price = stop.ClosePrice.Value.ToString("R", CultureInfo.InvariantCulture), timeInForce = "GTC" });
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string data = serializer.Serialize(new { order = orderVal });

                WebHeaderCollection headers = new WebHeaderCollection { { "Authorization", $"Bearer {APIKey}" } };

                // Get Reaults
                string response = PostRequest(LogMessenger, requestUrl, headers, data, "application/json");

                // Deserialize response
                NewOrderResponse orderResponse = serializer.Deserialize<NewOrderResponse>(response);

                var trade = new ExecutorTrade();
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }
                if (orderResponse.orderCreateTransaction != null)
                {
                    if (orderResponse.orderFillTransaction != null)
                    {
                        // An immediate fill may open a new short trade or reduce an existing
                        // one; the reduced trade's id wins when present.
                        if (orderResponse.orderFillTransaction.tradeOpened != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeOpened.tradeID;
                        if (orderResponse.orderFillTransaction.tradeReduced != null)
                            trade.Id = orderResponse.orderFillTransaction.tradeReduced.tradeID;
                        trade.Side = TradeSides.Short;
                        trade.State = TradeStates.Open;
                        trade.Symbol = orderResponse.orderFillTransaction.instrument;
                        trade.Instrument = instrument;
                        trade.ExecutionPrice = orderResponse.orderFillTransaction.price;
                        trade.ExecutionDate = orderResponse.orderFillTransaction.time;
                        trade.InitialTradeSize = orderResponse.orderFillTransaction.units;
                        trade.Volume = orderResponse.orderFillTransaction.units;
                        trade.AddTarget(target);
                        trade.AddStop(stop);
                        trade.InfoMessage = "Trade succesfully filled. \r\n" + trade.ToString();

                    }
                    else if (orderResponse.orderCancelTransaction != null)
                    {
                        trade.ErrorMessage = string.Format("Order was canceled" +
                                                        "\r\nDetails: {0}" +
                                                        "\r\nSymbol: {1}" +
                                                        "\r\nVolume: {2}" +
                                                        "\r\n\r\n", orderResponse.orderCancelTransaction.reason, instrument.Symbol, volume);
                    }
                    else
                    {
                        // While unfilled, Id holds the order id from the create transaction rather
                        // than a trade id.
                        trade.Id = orderResponse.orderCreateTransaction.orderID;
                        trade.Side = TradeSides.Short;
                        trade.State = TradeStates.PendingExecution;
                        trade.Symbol = orderResponse.orderCreateTransaction.instrument;
                        trade.Instrument = instrument;
                        // The rounded limit price is recorded as the expected execution price
                        // until a fill is known.
                        trade.ExecutionPrice = price;
                        // The size is the positive unit count after clamping. The sign only
                        // appears in the request body.
                        trade.InitialTradeSize = volume;
                        trade.Volume = volume;
                        trade.AddTarget(target);
                        trade.AddStop(stop);
                        trade.InfoMessage = "Order succesfully created, waiting to be filled. Order details: \r\n" + trade.ToString();
                    }
                }

                GetTrades(account);

                return trade;
            }

            /// <summary>
            /// Sends a request to place an order using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade should be placed in <see cref="ExecutorAccount"/></param>
            /// <param name="instrument">Instrument to be traded <see cref="Instrument"/></param>
            /// <param name="volume">Trading volume - number of units</param>
            /// <param name="price">Price to be entered</param>
            /// <param name="targets">Targets to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="stops">Stops to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="useTrailingStop">NotImplemented - identifies whether or not a trailing stop shoud be used in this trade</param>
            /// <returns>Returns information to identify the trade <see cref="ExecutorTrade"/></returns>
            public override async Task<ExecutorTrade> OrderSellStop(ExecutorAccount account, Instrument instrument,
                double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                return await OrderSellPending(account, instrument, volume, price, targets, stops, "STOP");
            }

            /// <summary>
            /// Sends a request to place an order using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade should be placed in <see cref="ExecutorAccount"/></param>
            /// <param name="instrument">Instrument to be traded <see cref="Instrument"/></param>
            /// <param name="volume">Trading volume - number of units</param>
            /// <param name="price">Price to be entered</param>
            /// <param name="targets">Targets to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="stops">Stops to close the trade at
            /// <seealso cref="LimitClose"/></param>
            /// <param name="useTrailingStop">NotImplemented - identifies whether or not a trailing stop shoud be used in this trade</param>
            /// <returns>Returns information to identify the trade <see cref="ExecutorTrade"/></returns>
            public override async Task<ExecutorTrade> OrderBuyStop(ExecutorAccount account, Instrument instrument,
                double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                return await OrderBuyPending(account, instrument, volume, price, targets, stops, "STOP");
            }

            /// <summary>
            /// Sends a request to close all units of an open trade using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade is placed in <see cref="ExecutorAccount"/></param>
            /// <param name="tradeToClose">Trade to be closed <see cref="ExecutorTrade"/></param>
            /// <returns></returns>
            public override async Task<ExecutorTrade> FullClose(ExecutorAccount account, ExecutorTrade tradeToClose)
            {
                // Request setup
                var api = string.Format("accounts/{0}/trades/{1}/close", account.AccId, tradeToClose.Id);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                // "ALL" asks the broker to close every open unit of the trade, so no volume
                // conversion is needed.
                var orderVal = new Dictionary<object, object>
                {
                    { "units", "ALL" }
                };

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The close body uses the same "order" wrapper as the order requests.
                string data = serializer.Serialize(new { order = orderVal });

                WebHeaderCollection headers = new WebHeaderCollection { { "Authorization", $"Bearer {APIKey}" } };

                // Get Reaults
                string response = PutRequest(LogMessenger, requestUrl, headers, data);

                // Deserialize response
                NewOrderResponse orderResponse = serializer.Deserialize<NewOrderResponse>(response);

                var trade = new ExecutorTrade();
                // A reject sets only the message; the returned trade then has no Id or state.
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }
                if (orderResponse.orderCreateTransaction != null)
                {
                    if (orderResponse.orderFillTransaction != null)
                    {
                        // The first entry of tradesClosed is taken as the closed trade. The list
                        // must hold at least one entry when a fill is present.
                        trade.Id = orderResponse.orderFillTransaction.tradesClosed[0].tradeID;
                        trade.Side = tradeToClose.Side;
                        trade.State = TradeStates.Closed;
                        // Instrument is copied from the trade being closed, because the response
                        // only carries the symbol.
                        trade.Instrument = tradeToClose.Instrument;
                        trade.Symbol = orderResponse.orderFillTransaction.instrument;
                        trade.ExecutionPrice = orderResponse.orderFillTransaction.price;
                        trade.ClosePrice = orderResponse.orderFillTransaction.price;
                        trade.ExecutionDate = orderResponse.orderFillTransaction.time;
                        // The sizes are the fill units of the closing transaction, not the trade's
                        // original opening size.
                        trade.InitialTradeSize = orderResponse.orderFillTransaction.units;
                        trade.Volume = orderResponse.orderFillTransaction.units;
                        // CloseDate is the local clock at the time the response is handled, while
                        // ExecutionDate is the broker's fill time.
                        trade.CloseDate = DateTime.Now;
                        // The realised profit or loss is converted to decimal for storage on the
                        // trade.
                        trade.ClosedPL = (decimal)orderResponse.orderFillTransaction.pl;
                        trade.InfoMessage = "Trade succesfully closed. \r\n" + trade.ToString();

                    }
                    else
                    {
                        // A close that was created but not filled leaves the trade open at the
                        // broker. Only the message reports it.
                        trade.ErrorMessage = "Close order was created but not filled right away.";
                    }
                }

                GetTrades(account);

                return trade;
            }

            /// <summary>
            /// Sends a request to close a specified number of units open trade using the Oanda API
            /// </summary>
            /// <param name="account">Account the trade is placed in <see cref="ExecutorAccount"/></param>
            /// <param name="tradeToClose">Trade to be closed <see cref="ExecutorTrade"/></param>
            /// <param name="volumeToClose">Number of units to be closed</param>
            /// <returns></returns>
            public async override Task<ExecutorTrade> PartialClose(ExecutorAccount account, ExecutorTrade tradeToClose, double volumeToClose)
            {
                // Request setup
                var api = string.Format("accounts/{0}/trades/{1}/close", account.AccId, tradeToClose.Id);
                string requestUrl = string.Format("{0}/{1}", APIRoot, api);
                // The requested close is given in lots and converted to units. For example, 0.25
                // lots with a FullLotSize of 100000 gives 25000 units.
                volumeToClose = volumeToClose * tradeToClose.Instrument.FullLotSize;
                // Rounding down to the volume step never closes more than asked. For example,
                // 25000.9 becomes 25000.
                volumeToClose = Common.RoundDown(volumeToClose, tradeToClose.Instrument.TradeVolumeStepDecimals);
                // An amount below the broker minimum is set to zero and still sent.
                if (volumeToClose < tradeToClose.Instrument.MinTradeVolume)
                {
                    volumeToClose = 0;
                }
                // An amount above the broker maximum is capped to that maximum.
                if (volumeToClose > tradeToClose.Instrument.MaxTradeVolume)
                {
                    volumeToClose = tradeToClose.Instrument.MaxTradeVolume;
                }
                // Units are sent as a round-trip string. For example, 25000 becomes "25000".
                var orderVal = new Dictionary<object, object>
                {
                    { "units", volumeToClose.ToString("R", CultureInfo.InvariantCulture) }
                };

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string data = serializer.Serialize(new { order = orderVal });

                WebHeaderCollection headers = new WebHeaderCollection { { "Authorization", $"Bearer {APIKey}" } };

                // Get Reaults
                string response = PutRequest(LogMessenger, requestUrl, headers, data);

                // Deserialize response
                NewOrderResponse orderResponse = serializer.Deserialize<NewOrderResponse>(response);

                var trade = new ExecutorTrade();
                // Reject and create are checked independently, as in the order methods.
                if (orderResponse.orderRejectTransaction != null)
                {
                    trade.ErrorMessage = orderResponse.errorMessage;
                }
                if (orderResponse.orderCreateTransaction != null)
                {
                    if (orderResponse.orderFillTransaction != null)
                    {
                        // The reduced trade's id, or else the first closed trade's id, is used
                        // as the result's Id.
                        bool reduced = orderResponse.orderFillTransaction.tradeReduced != null;
                        trade.Id = reduced ? orderResponse.orderFillTransaction.tradeReduced.tradeID : orderResponse.orderFillTransaction.tradesClosed[0].tradeID;
                        trade.Side = tradeToClose.Side;
                        trade.State = reduced ? TradeStates.Open : TradeStates.Closed;
                        trade.Symbol = orderResponse.orderFillTransaction.instrument;
                        trade.ExecutionPrice = orderResponse.orderFillTransaction.price;
                        trade.ClosePrice = orderResponse.orderFillTransaction.price;
                        trade.ExecutionDate = orderResponse.orderFillTransaction.time;
                        // The sizes are the units actually closed by this fill, not what remains
                        // open.
                        trade.InitialTradeSize = orderResponse.orderFillTransaction.units;
                        trade.Volume = orderResponse.orderFillTransaction.units;
                        // CloseDate is local time at response handling.
                        trade.CloseDate = DateTime.Now;
                        // The realised profit or loss of this partial close is converted to
                        // decimal.
                        trade.ClosedPL = (decimal)orderResponse.orderFillTransaction.pl;
                        trade.InfoMessage = "Trade succesfully closed. \r\n" + trade.ToString();

                    }
                    else
                    {
                        // An unfilled partial close leaves the full position open at the broker.
                        trade.ErrorMessage = "Close order was created but not filled right away.";
                    }
                }

                GetTrades(account);

                return trade;
            }
        }
    }
}
