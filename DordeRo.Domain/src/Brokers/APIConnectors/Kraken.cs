using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Brokers.Kraken;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Helpers.Websockets;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        /// <summary>
        /// Kraken REST (api.kraken.com/0) and websocket (ws.kraken.com) connector. Keys come per
        /// executor from BrokerSettingsKraken; the account id of a Kraken account is its API key.
        /// </summary>
        public partial class Kraken : BrokerAPI, IMsgSubscriber
        {
            private const string APIRoot = "https://api.kraken.com/0";
            private const string WSRoot = "ws.kraken.com";

            public LogMessenger LogMessenger { get; set; }
            internal SQLService Database { get; set; }

            /// <summary>
            /// Scratch list of the trades GetTrades builds, per executor id.
            /// </summary>
            private TradeDictionary OpenTrades { get; set; } = new TradeDictionary();
            /// <summary>
            /// Ids of trades closed or cancelled from here; GetTrades keeps showing them until
            /// Kraken drops them, with the close button off.
            /// </summary>
            private List<object> ClosedTradesIds { get; set; } = new List<object>();
            /// <summary>
            /// Fiat currency of the account without Kraken's "Z" prefix, e.g. "EUR" for ZEUR.
            /// </summary>
            private string BaseCurrency { get; set; } = "EUR";
            private bool FirstRun { get; set; } = true;

            private List<Instrument> assets = null;
            /// <summary>
            /// Every Kraken pair, loaded from public/AssetPairs on first use and loaded again
            /// while empty.
            /// </summary>
            public IEnumerable<Instrument> Assets
            {
                get
                {
                    if (assets == null || !assets.Any())
                    {
                        assets = LoadAssets();
                    }
                    return assets;
                }
            }

            private WSCommon Socket { get; set; }
            private readonly object socketLock = new object();
            private bool connecting = false;
            /// <summary>
            /// One request per websocket symbol and timeframe, asked for again after a reconnect.
            /// </summary>
            private ConcurrentBag<HistoricalDataRequest> RealtimeSubscriptions { get; set; } = new ConcurrentBag<HistoricalDataRequest>();

            public List<Type> SubscribedMsgs { get; } = new List<Type> { typeof(JArray), typeof(JObject) };

            public Kraken(IMainWindowManipulator windowManipulator)
            {
                this.LogMessenger = windowManipulator.GetLog();
                this.Random = new Random();
                this.DataRequests = new ConcurrentDictionary<string, HistoricalDataRequest>();
            }

            /// <summary>
            /// Element 0 must be a BrokerSettingsKraken, stored under its executor id; 1 is the
            /// executor settings (base currency) and 2 the SQL service, both optional.
            /// </summary>
            public override void Initialize(object[] properties)
            {
                var cfg = properties[0] as BrokerSettingsKraken;
                BrokerConfigs[cfg.ExecutorId] = cfg;
                if (properties.Length > 1)
                {
                    BaseCurrency = (properties[1] as ExecutorSettings)?.KrakenBaseCurrency ?? BaseCurrency;
                }
                if (properties.Length > 2)
                {
                    Database = properties[2] as SQLService;
                }
            }

            #region Queries
            /// <summary>
            /// Signed POST to a private endpoint with the key and secret of the executor:
            /// API-Sign = base64(HMAC-SHA512(base64-decoded secret, path + SHA256(nonce + post data))).
            /// postArgs start with '&amp;'. Null when the executor has no key or the call fails.
            /// </summary>
            public JToken QueryPrivate(string executorId, string url, string postArgs = null)
            {
                try
                {
                    BrokerSettings cfg;
                    BrokerSettingsKraken settings = BrokerConfigs.TryGetValue(executorId, out cfg) ? cfg as BrokerSettingsKraken : null;
                    if (settings == null)
                    {
                        LogMessenger.AppendError("Kraken: no API key for executor " + executorId);
                        return null;
                    }

                    // The nonce must grow with every call on the same key.
                    string nonce = DateTime.UtcNow.Ticks.ToString();
                    string postData = "nonce=" + nonce + postArgs;
                    byte[] hash;
                    using (SHA256 sha = SHA256.Create())
                    {
                        hash = sha.ComputeHash(Encoding.UTF8.GetBytes(nonce + postData));
                    }
                    byte[] message = Encoding.UTF8.GetBytes(new Uri(url).AbsolutePath).Concat(hash).ToArray();
                    string signature;
                    using (HMACSHA512 hmac = new HMACSHA512(Convert.FromBase64String(settings.APISecret)))
                    {
                        signature = Convert.ToBase64String(hmac.ComputeHash(message));
                    }

                    WebHeaderCollection headers = new WebHeaderCollection
                    {
                        { "API-Key", settings.APIKey },
                        { "API-Sign", signature }
                    };
                    string answer = PostRequest(LogMessenger, url, headers, postData, "application/x-www-form-urlencoded");
                    return answer != null ? JToken.Parse(answer) : null;
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError("Kraken: " + ex.Message);
                    return null;
                }
            }

            private JToken QueryPublic(string url)
            {
                string answer = GetRequest(LogMessenger, url);
                return answer != null ? JToken.Parse(answer) : null;
            }

            /// <summary>
            /// The "result" of a reply; null, with the errors logged, when the reply is missing or
            /// carries errors.
            /// </summary>
            private JToken GetResult(JToken json, string call)
            {
                JArray error = Common.JSONSafeJToken(json, "error") as JArray;
                if (json == null || (error != null && error.Count > 0))
                {
                    LogMessenger.AppendError($"Kraken {call} failed: {error}");
                    return null;
                }
                return Common.JSONSafeJToken(json, "result");
            }
            #endregion

            #region Instruments
            private List<Instrument> LoadAssets()
            {
                List<Instrument> instruments = new List<Instrument>();
                JObject pairs = GetResult(QueryPublic($"{APIRoot}/public/AssetPairs"), "AssetPairs") as JObject;
                if (pairs == null)
                {
                    return instruments;
                }

                foreach (var pair in pairs)
                {
                    JToken p = pair.Value;
                    int pairDecimals = (int)p["pair_decimals"];
                    // Pairs are named as the editor's presets: Symbol "XXBTZUSD", InnerSymbol
                    // (altname) "XBTUSD", websocket symbol "XBT/USD", base "XXBT", quote "ZUSD".
                    instruments.Add(new Instrument
                    {
                        Id = pair.Key,
                        Symbol = pair.Key,
                        DisplayName = pair.Key,
                        FullLotSize = 1,
                        Tick = (decimal)Math.Pow(10, -pairDecimals),
                        PairDecimals = pairDecimals,
                        LotDecimals = (int)p["lot_decimals"],
                        DataLists = new List<OHLCDataList>(),
                        // No leverage gives 0, which the instrument reads as 1.
                        MaxBuyLeverage = p["leverage_buy"].Select(x => (int)x).DefaultIfEmpty().Max(),
                        MaxSellLeverage = p["leverage_sell"].Select(x => (int)x).DefaultIfEmpty().Max(),
                        KrakenQuote = Common.JSONSafeString(p, "base"),
                        KrakenCurrency = Common.JSONSafeString(p, "quote"),
                        KrakenWSSymbol = Common.JSONSafeString(p, "wsname"),
                        InnerSymbol = Common.JSONSafeString(p, "altname"),
                        ContractInformation = new ContractInformation
                        {
                            Currency = Common.JSONSafeString(p, "base"),
                            Exchange = "kraken",
                            LocalSymbol = Common.JSONSafeString(p, "wsname"),
                            Symbol = pair.Key,
                            Type = "cryptocurrency",
                            SectorETF = string.Empty,
                            Capitalization = -1
                        }
                    });
                }
                return instruments;
            }

            public override List<Instrument> GetInstruments()
            {
                return Assets.ToList();
            }

            public override void SearchInstruments(Action<List<Instrument>> searchCallback, string query)
            {
                searchCallback(Assets.Where(x => x.Symbol.ToLower().Contains(query.ToLower()) || x.DisplayName.ToLower().Contains(query.ToLower())).ToList());
            }

            /// <summary>
            /// A spot balance is an asset, e.g. XXBT; it is shown as its pair against the base
            /// currency, e.g. XXBTZEUR.
            /// </summary>
            private Instrument GetInstrumentForNonMarginTrade(ExecutorTrade trade)
            {
                return Assets.FirstOrDefault(x => x.KrakenQuote == trade.Symbol && x.KrakenCurrency == "Z" + BaseCurrency);
            }
            #endregion

            #region Data
            /// <summary>
            /// Kraken's interval in minutes.
            /// </summary>
            public override string TimeframeToBrokerTF(Timeframes tf)
            {
                switch (tf)
                {
                    case Timeframes.m1:
                        return "1";
                    case Timeframes.m5:
                        return "5";
                    case Timeframes.m15:
                        return "15";
                    case Timeframes.m30:
                        return "30";
                    case Timeframes.h1:
                        return "60";
                    case Timeframes.h4:
                        return "240";
                    case Timeframes.D:
                        return "1440";
                    case Timeframes.W:
                        return "10080";
                }
                return string.Empty;
            }

            /// <summary>
            /// Kraken sends at most the 720 latest bars after the start. The bars are kept in a
            /// request that the websocket then keeps current; the returned bars are its own.
            /// </summary>
            public override async Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, DateTime from, DateTime? to)
            {
                string url = $"{APIRoot}/public/OHLC?pair={instrument.Symbol}&interval={TimeframeToBrokerTF(timeframe)}&since={new DateTimeOffset(from).ToUnixTimeSeconds()}";
                JObject result = GetResult(QueryPublic(url), "OHLC " + instrument.Symbol) as JObject;
                if (result == null)
                {
                    return null;
                }

                var request = new HistoricalDataRequest(Random.Next().ToString(), instrument.DisplayName, instrument, timeframe);
                // The bars are under the pair's Kraken name, beside "last".
                foreach (JToken bar in result.Properties().First(x => x.Name != "last").Value)
                {
                    OHLCEntry entry = new OHLCEntry();
                    entry.Initialize(DateTimeOffset.FromUnixTimeSeconds((long)bar[0]).LocalDateTime, Number(bar[1]), Number(bar[2]), Number(bar[3]), Number(bar[4]), (long)Number(bar[6]));
                    if (to == null || entry.Date <= to)
                    {
                        request.AppendCandles(entry);
                    }
                }
                request.ReceivalFinished = true;
                TryAddDataRequest(request.RequestId, request);
                SubscribeRealtimeUpdates(request);
                return request.Candles.Values.OrderBy(x => x.Date).ToList();
            }

            public override async Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, int barCount, DateTime? to)
            {
                DateTime end = to ?? DateTime.Now;
                return await GetCandles(instrument, timeframe, end.AddMinutes(-barCount * int.Parse(TimeframeToBrokerTF(timeframe))), to);
            }

            public override void TryAddDataRequest(string id, HistoricalDataRequest req)
            {
                // One request per chart and timeframe: an earlier one is replaced.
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
                if (RealtimeSubscriptions.Any(x => x.Instrument.KrakenWSSymbol == req.Instrument.KrakenWSSymbol && x.Timeframe == req.Timeframe))
                {
                    return;
                }
                RealtimeSubscriptions.Add(req);
                if (WSCommon.IsConnected(Socket?.WSSenderSocket))
                {
                    ReconnectRealtimeUpdate(req);
                }
                else
                {
                    ConnectSocket();
                }
            }

            /// <summary>
            /// Asks the open socket for the request's OHLC stream.
            /// </summary>
            public override void ReconnectRealtimeUpdate(HistoricalDataRequest req)
            {
                Socket.WSSendDataJSON(new JObject
                {
                    { "event", "subscribe" },
                    { "pair", new JArray(req.Instrument.KrakenWSSymbol) },
                    { "subscription", new JObject { { "name", "ohlc" }, { "interval", int.Parse(TimeframeToBrokerTF(req.Timeframe)) } } }
                }.ToString(Formatting.None));
            }

            /// <summary>
            /// Opens the websocket in the background (one attempt at a time), waits up to 10 s for
            /// it and asks for every subscribed stream.
            /// </summary>
            private void ConnectSocket()
            {
                lock (socketLock)
                {
                    if (connecting)
                    {
                        return;
                    }
                    connecting = true;
                }

                Task.Run(() =>
                {
                    if (Socket == null)
                    {
                        MessageHandler handler = new MessageHandler();
                        handler.AddSubscriber(this);
                        Socket = new WSCommon(LogMessenger, handler, new WSConnectionManager(LogMessenger), OnSocketClosed);
                    }
                    Socket.ConnectWSS(WSRoot);
                    DateTime start = DateTime.Now;
                    while (!WSCommon.IsConnected(Socket.WSSenderSocket) && DateTime.Now < start.AddSeconds(10))
                    {
                        Thread.Sleep(100);
                    }
                    connecting = false;
                    if (WSCommon.IsConnected(Socket.WSSenderSocket))
                    {
                        foreach (HistoricalDataRequest req in RealtimeSubscriptions)
                        {
                            ReconnectRealtimeUpdate(req);
                        }
                    }
                });
            }

            /// <summary>
            /// A lost socket is opened again after 5 s.
            /// </summary>
            private void OnSocketClosed()
            {
                Task.Delay(5000).ContinueWith(x => ConnectSocket());
            }

            /// <summary>
            /// OHLC updates come as [channelID, [time, etime, open, high, low, close, vwap, volume,
            /// count], "ohlc-&lt;minutes&gt;", "&lt;pair&gt;"], etime being the bar's end; they update
            /// or add the bar in every request of that pair and interval. Event objects are only
            /// read for errors.
            /// </summary>
            public void OnMessageReceived(object msg)
            {
                object message = ((ConnectionMessagePair)msg).Message;
                JObject evt = message as JObject;
                if (evt != null)
                {
                    if (Common.JSONSafeString(evt, "status") == "error")
                    {
                        LogMessenger.AppendError("Kraken websocket: " + Common.JSONSafeString(evt, "errorMessage"));
                    }
                    return;
                }

                JArray update = (JArray)message;
                string channel = update[update.Count - 2].ToString();
                if (!channel.StartsWith("ohlc-"))
                {
                    return;
                }
                string interval = channel.Substring(5);
                string pair = update[update.Count - 1].ToString();
                JToken bar = update[1];
                DateTime end = DateTimeOffset.FromUnixTimeSeconds((long)Number(bar[1])).LocalDateTime;

                OHLCEntry entry = new OHLCEntry();
                entry.Initialize(end.AddMinutes(-int.Parse(interval)), Number(bar[2]), Number(bar[3]), Number(bar[4]), Number(bar[5]), (long)Number(bar[7]));
                entry.LastUpdated = DateTime.Now;
                foreach (HistoricalDataRequest req in DataRequests.Values.Where(x => x != null && x.Instrument?.KrakenWSSymbol == pair && TimeframeToBrokerTF(x.Timeframe) == interval))
                {
                    req.AppendOrUpdateCandles(entry);
                }
            }

            private static double Number(JToken value)
            {
                return double.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            #endregion

            #region Account
            /// <summary>
            /// Fills the account from private/TradeBalance in the base currency; its id is the
            /// executor's API key.
            /// </summary>
            public override async Task<ExecutorAccount> GetAccInfo(ExecutorAccount account)
            {
                JToken result = GetResult(QueryPrivate(account.ExecutorId, $"{APIRoot}/private/TradeBalance", "&asset=Z" + BaseCurrency), "TradeBalance");
                if (result != null)
                {
                    account.AccId = ((BrokerSettingsKraken)BrokerConfigs[account.ExecutorId]).APIKey;
                    account.Currency = BaseCurrency;
                    account.Balance = (decimal)Number(result["eb"]);
                    account.Equity = Number(result["e"]);
                    account.FloatingPL = Number(result["n"]);
                    account.MarginUsed = Number(result["m"]);
                    account.MarginAvailable = Number(result["mf"]);
                }
                return account;
            }

            public override void UnsubscribePnL()
            {
                return; // Kraken has no PnL stream; the account is read by GetAccInfo.
            }

            /// <summary>
            /// Strategy, date, custom properties and initial closes of the trade, from the journal.
            /// </summary>
            private ExecutorTrade LoadTradePropsFromDB(ExecutorTrade trade)
            {
                trade.InitiatorStrategyId = Database.GetTradeInitiatorStrategyFromDB(trade);
                trade.InitiatorSubStrategyType = Database.GetTradeInitiatorSubStrategyFromDB(trade);
                trade.ExecutionDate = Database.GetTradeDateFromDB(trade);
                trade.CustomStrategyProps = Database.GetCustomStrategyProps(trade);
                trade.InitialStops = Database.GetTradeInitialCloses(trade, true, false);
                trade.InitialTargets = Database.GetTradeInitialCloses(trade, false, true);
                return trade;
            }
            #endregion

            #region Orders
            public override async Task<ExecutorTrade> OrderMarketLong(ExecutorAccount account, Instrument instrument, double volume, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop)
            {
                return PlaceEntry(account, instrument, TradeSides.Long, "market", volume, null, targets, stops);
            }

            public override async Task<ExecutorTrade> OrderMarketShort(ExecutorAccount account, Instrument instrument, double volume, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop)
            {
                return PlaceEntry(account, instrument, TradeSides.Short, "market", volume, null, targets, stops);
            }

            public override async Task<ExecutorTrade> OrderBuyLimit(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop)
            {
                return PlaceEntry(account, instrument, TradeSides.Long, "limit", volume, price, targets, stops);
            }

            public override async Task<ExecutorTrade> OrderSellLimit(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop)
            {
                return PlaceEntry(account, instrument, TradeSides.Short, "limit", volume, price, targets, stops);
            }

            public override async Task<ExecutorTrade> OrderBuyStop(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop)
            {
                return PlaceEntry(account, instrument, TradeSides.Long, "stop-loss", volume, price, targets, stops);
            }

            public override async Task<ExecutorTrade> OrderSellStop(ExecutorAccount account, Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop)
            {
                return PlaceEntry(account, instrument, TradeSides.Short, "stop-loss", volume, price, targets, stops);
            }

            /// <summary>
            /// Enters with the instrument's full leverage for the side (spot when it has none).
            /// Kraken attaches one conditional close to an order and places it on the fill: the
            /// first stop, else the first target. A market entry gets its other closes at once;
            /// a pending one gets them only by ModifyTrade after the fill. Trailing stops are
            /// not sent: Kraken takes an offset for them, and the closes hold prices.
            /// </summary>
            private ExecutorTrade PlaceEntry(ExecutorAccount account, Instrument instrument, TradeSides side, string orderType, double volume, double? price, LimitClose[] targets, LimitClose[] stops)
            {
                int leverage = side == TradeSides.Long ? instrument.MaxBuyLeverage : instrument.MaxSellLeverage;
                List<LimitClose> closeStops = stops?.ToList() ?? new List<LimitClose>();
                List<LimitClose> closeTargets = targets?.ToList() ?? new List<LimitClose>();
                LimitClose attached = closeStops.FirstOrDefault() ?? closeTargets.FirstOrDefault();
                string closeArgs = string.Empty;
                if (attached != null)
                {
                    // close[ordertype] and close[price], url-encoded
                    closeArgs = $"&close%5Bordertype%5D={(closeStops.Contains(attached) ? "stop-loss" : "take-profit")}&close%5Bprice%5D={Price(attached.ClosePrice.Value, instrument)}";
                }

                ExecutorTrade trade = new ExecutorTrade
                {
                    Instrument = instrument,
                    Symbol = instrument.Symbol,
                    Side = side,
                    Volume = volume,
                    LimitEntryPrice = price,
                    IsMargin = leverage > 1,
                    AccountId = account.AccId,
                    State = orderType == "market" ? TradeStates.Open : TradeStates.PendingExecution
                };
                JToken result = SendOrder(account, instrument, side, orderType, volume, price, leverage, closeArgs);
                if (result == null)
                {
                    trade.ErrorMessage = $"Kraken refused the {orderType} {side} order on {instrument.Symbol}.";
                    return trade;
                }
                trade.Id = result["txid"][0].ToString();
                trade.InitialOrderId = trade.Id.ToString();

                foreach (LimitClose stop in closeStops)
                {
                    object id = stop == attached ? trade.Id : (orderType == "market" ? SendClose(account, trade, "stop-loss", stop) : null);
                    if (id != null)
                    {
                        stop.Id = id;
                        trade.AddStop(stop);
                    }
                }
                foreach (LimitClose target in closeTargets)
                {
                    object id = target == attached ? trade.Id : (orderType == "market" ? SendClose(account, trade, "take-profit", target) : null);
                    if (id != null)
                    {
                        target.Id = id;
                        trade.AddTarget(target);
                    }
                }
                if (orderType != "market" && closeStops.Count + closeTargets.Count > 1)
                {
                    trade.WarningMessage = "Kraken attaches one close to a pending order; the others are to be set by ModifyTrade after the fill.";
                }
                return trade;
            }

            /// <summary>
            /// Sends one AddOrder; leverage 1 is a spot order. Returns the result (txid, descr) or
            /// null.
            /// </summary>
            private JToken SendOrder(ExecutorAccount account, IInstrument instrument, TradeSides side, string orderType, double volume, double? price, int leverage, string closeArgs = "")
            {
                string args = $"&pair={instrument.Symbol}&type={(side == TradeSides.Long ? "buy" : "sell")}&ordertype={orderType}&volume={volume.ToString(CultureInfo.InvariantCulture)}";
                if (price != null)
                {
                    args += "&price=" + Price(price.Value, instrument);
                }
                if (leverage > 1)
                {
                    args += "&leverage=" + leverage;
                }
                JToken result = GetResult(QueryPrivate(account.ExecutorId, $"{APIRoot}/private/AddOrder", args + closeArgs), "AddOrder");
                if (result != null)
                {
                    LogMessenger.AppendInfo($"Kraken order {result["txid"][0]}: {result["descr"]?["order"]} {result["descr"]?["close"]}");
                }
                return result;
            }

            /// <summary>
            /// Places a stop or target of an open trade: the opposite side, with the leverage
            /// the trade was opened with. Returns the order id or null.
            /// </summary>
            private string SendClose(ExecutorAccount account, ExecutorTrade trade, string orderType, LimitClose close)
            {
                JToken result = SendOrder(account, trade.Instrument, Opposite(trade.Side), orderType, close.CloseVolume, close.ClosePrice, Leverage(trade));
                return result?["txid"][0].ToString();
            }

            private static TradeSides Opposite(TradeSides side)
            {
                return side == TradeSides.Long ? TradeSides.Short : TradeSides.Long;
            }

            private static int Leverage(ExecutorTrade trade)
            {
                if (!trade.IsMargin)
                {
                    return 1;
                }
                return trade.Side == TradeSides.Long ? trade.Instrument.MaxBuyLeverage : trade.Instrument.MaxSellLeverage;
            }

            private static string Price(double price, IInstrument instrument)
            {
                return Math.Round(price, instrument.PairDecimals).ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Cancels the trade's stops and targets (on margin they would open a new position)
            /// and closes its whole volume at market.
            /// </summary>
            public override async Task<ExecutorTrade> FullClose(ExecutorAccount account, ExecutorTrade trade)
            {
                foreach (LimitClose close in trade.StopOrders.Concat(trade.TargetOrders))
                {
                    await CancelOrder(account, close.Id.ToString());
                }
                if (SendOrder(account, trade.Instrument, Opposite(trade.Side), "market", trade.Volume, null, Leverage(trade)) != null)
                {
                    trade.State = TradeStates.Closed;
                    trade.CloseDate = DateTime.Now;
                    ClosedTradesIds.Add(trade.Id);
                }
                return trade;
            }

            /// <summary>
            /// Closes part of the volume at market; stops and targets larger than what is left
            /// are cut down to it.
            /// </summary>
            public override async Task<ExecutorTrade> PartialClose(ExecutorAccount account, ExecutorTrade trade, double volumeToClose)
            {
                if (SendOrder(account, trade.Instrument, Opposite(trade.Side), "market", volumeToClose, null, Leverage(trade)) != null)
                {
                    trade.Volume -= volumeToClose;
                    foreach (LimitClose close in trade.StopOrders.Concat(trade.TargetOrders).Where(x => x.CloseVolume > trade.Volume))
                    {
                        EditClose(account, trade, close, close.ClosePrice.Value, trade.Volume);
                    }
                }
                return trade;
            }

            /// <summary>
            /// A new stop or target with the id of an existing one edits it; one with another id
            /// is placed. A null one cancels the existing ones when closeOrdersIfNull is set.
            /// </summary>
            public override async Task<ExecutorTrade> ModifyTrade(ExecutorAccount account, ExecutorTrade trade, LimitClose newTarget, LimitClose newStop, bool closeOrdersIfNull)
            {
                await ModifyCloses(account, trade, trade.StopOrders, newStop, "stop-loss", trade.AddStop, closeOrdersIfNull);
                await ModifyCloses(account, trade, trade.TargetOrders, newTarget, "take-profit", trade.AddTarget, closeOrdersIfNull);
                return trade;
            }

            private async Task ModifyCloses(ExecutorAccount account, ExecutorTrade trade, List<LimitClose> closes, LimitClose newClose, string orderType, Action<LimitClose> add, bool closeOrdersIfNull)
            {
                if (newClose == null)
                {
                    if (closeOrdersIfNull)
                    {
                        foreach (LimitClose close in closes)
                        {
                            await CancelOrder(account, close.Id.ToString());
                        }
                    }
                    return;
                }

                LimitClose existing = closes.FirstOrDefault(x => x.Id?.ToString() == newClose.Id?.ToString());
                if (existing != null)
                {
                    EditClose(account, trade, existing, newClose.ClosePrice.Value, newClose.CloseVolume);
                }
                else
                {
                    newClose.Id = SendClose(account, trade, orderType, newClose);
                    if (newClose.Id != null)
                    {
                        add(newClose);
                    }
                }
            }

            /// <summary>
            /// Changes price and volume of a stop or target order; Kraken gives the edited order a
            /// new id.
            /// </summary>
            private void EditClose(ExecutorAccount account, ExecutorTrade trade, LimitClose close, double price, double volume)
            {
                string args = $"&txid={close.Id}&pair={trade.Instrument.Symbol}&volume={volume.ToString(CultureInfo.InvariantCulture)}&price={Price(price, trade.Instrument)}";
                JToken result = GetResult(QueryPrivate(account.ExecutorId, $"{APIRoot}/private/EditOrder", args), "EditOrder");
                if (result != null)
                {
                    close.Id = result["txid"].ToString();
                    close.ClosePrice = price;
                    close.CloseVolume = volume;
                }
            }

            public override async Task<ExecutorTrade> CancelLimitOrder(ExecutorAccount account, ExecutorTrade trade)
            {
                // Only a pending order can be cancelled; any other trade comes back unchanged.
                if (trade.State == TradeStates.PendingExecution && await CancelOrder(account, trade.Id.ToString()))
                {
                    trade.State = TradeStates.Canceled;
                    ClosedTradesIds.Add(trade.Id);
                }
                return trade;
            }

            public override async Task<bool> CancelOrder(ExecutorAccount account, string orderId)
            {
                bool cancelled = GetResult(QueryPrivate(account.ExecutorId, $"{APIRoot}/private/CancelOrder", "&txid=" + orderId), "CancelOrder " + orderId) != null;
                if (cancelled)
                {
                    LogMessenger.AppendInfo("\r\nCanceling Kraken order ID " + orderId);
                }
                return cancelled;
            }
            #endregion

            #region Trades
            /// <summary>
            /// The mirror of HandleStops for take-profit orders: each becomes a target on a
            /// matching trade, or a pending trade of its own when no trade has enough free volume.
            /// </summary>
            void HandleTargets(List<KeyValuePair<string, JToken>> targetTrades, ExecutorAccount account)
            {
                foreach (var trade in targetTrades)
                {
                    JToken description = trade.Value["descr"];

                    string symbol = Common.JSONSafeString(description, "pair");
                    string side = Common.JSONSafeString(description, "type");
                    string close = Common.JSONSafeString(description, "close");
                    double price = double.Parse(Common.JSONSafeString(description, "price"));
                    double volume = double.Parse(trade.Value["vol"].ToString());
                    string leverage = Common.JSONSafeString(description, "leverage");
                    bool marginTrade = leverage != "none";
                    string refId = trade.Value["refid"].ToString();

                    ExecutorTrade selectedTrade = null;
                    // A target that carries its own conditional close is a pending entry with an
                    // attached target.
                    if (!(close.Length > 0 && close.Contains("take profit")))
                    {
                        var trades = OpenTrades.GetSameSymbolTrades(account.ExecutorId, symbol, marginTrade);
                        if (refId.Length > 0)
                        {
                            // Linked target: the parent is found by the referenced order id,
                            // failing that the only open spot trade on the symbol is used.
                            selectedTrade = trades.SingleOrDefault(x => x.InitialOrderId.Contains(refId))
                                ?? trades.SingleOrDefault(x => x.State == TradeStates.Open && !x.IsMargin);
                        }
                        else if (trades.Count > 1)
                        {
                            // The first trade whose free volume (volume minus targets) covers
                            // this target is taken.
                            selectedTrade = trades.FirstOrDefault(x => (decimal)x.Volume - (decimal)x.TargetOrders.Sum(y => y.CloseVolume) >= (decimal)volume);
                        }
                        else
                        {
                            selectedTrade = trades.SingleOrDefault(x => x.State == TradeStates.Open || x.State == TradeStates.PendingExecution);
                        }
                    }

                    if (selectedTrade != null && (decimal)selectedTrade.Volume - (decimal)selectedTrade.TargetOrders.Sum(x => x.CloseVolume) >= (decimal)volume)
                    {
                        selectedTrade.AddTarget(new LimitClose(trade.Key, price, volume));
                        continue;
                    }

                    // No trade takes it: a pending trade is made from the order.
                    ExecutorTrade newTrade = new ExecutorTrade();
                    newTrade.LimitEntryPrice = price;
                    newTrade.Volume = volume;
                    newTrade.Id = trade.Key;
                    newTrade.Side = side == "buy" ? TradeSides.Long : side == "sell" ? TradeSides.Short : TradeSides.Undefined;
                    newTrade.Instrument = Assets.SingleOrDefault(x => x.InnerSymbol == symbol);
                    newTrade.State = TradeStates.PendingExecution;
                    newTrade.IsMargin = marginTrade;
                    if (newTrade.Instrument == null && newTrade.IsMargin)
                    {
                        newTrade.Instrument = GetInstrumentForNonMarginTrade(newTrade);
                    }
                    if (newTrade.Instrument == null)
                    {
                        LogMessenger.AppendSilentWarning("Found no instrument for " + symbol);
                        continue;
                    }
                    newTrade.Symbol = newTrade.Instrument.Symbol;
                    newTrade.AccountId = account.AccId;
                    newTrade.InitialOrderId = "";
                    newTrade = LoadTradePropsFromDB(newTrade);
                    if (ClosedTradesIds.Contains(newTrade.Id))
                    {
                        newTrade.CloseButtonEnabled = false;
                    }
                    if (close.Length > 0 && close.Contains("take profit"))
                    {
                        LimitClose target = new LimitClose(double.Parse(close.Split(' ').Last()), volume);
                        target.Id = DateTime.Now.Ticks.ToString();
                        newTrade.AddTarget(target);
                    }
                    OpenTrades.Add(account.ExecutorId, newTrade);
                }
            }

            /// <summary>
            /// Compares this pass with the previous one and tells the executor holding the symbol
            /// what changed: a position opened, a pending order filled (gone, and a position opened
            /// by it), a volume cut or changed, a position closed.
            /// </summary>
            void TriggerEvents(List<ExecutorTrade> now, List<ExecutorTrade> before)
            {
                foreach (ExecutorTrade trade in now.Where(x => x.State == TradeStates.Open))
                {
                    Executor executor = GetExecutor(trade);
                    ExecutorTrade old = before.FirstOrDefault(x => x.Id.ToString() == trade.Id.ToString());
                    if (executor == null)
                    {
                        continue;
                    }
                    if (old == null)
                    {
                        ExecutorTrade filled = before.FirstOrDefault(x => x.State == TradeStates.PendingExecution
                            && !now.Any(y => y.Id.ToString() == x.Id.ToString())
                            && trade.InitialOrderId?.Contains(x.Id.ToString()) == true);
                        if (filled != null)
                        {
                            executor.OnLimitTradeFilled(filled.Id.ToString(), trade.Symbol, trade.Volume, filled.LimitEntryPrice ?? 0);
                        }
                        else
                        {
                            executor.OnPositionAdded(-1, trade.Symbol, trade.Volume);
                        }
                    }
                    else if (trade.Volume < old.Volume)
                    {
                        executor.OnPositionPartiallyClosed(-1, trade.Symbol, trade.Volume);
                    }
                    else if (trade.Volume != old.Volume)
                    {
                        executor.OnPositionModified(-1, trade.Symbol, trade.Volume);
                    }
                }

                foreach (ExecutorTrade old in before.Where(x => x.State == TradeStates.Open && !now.Any(y => y.Id.ToString() == x.Id.ToString())))
                {
                    GetExecutor(old)?.OnPositionClosed(-1, old.Symbol, old.Volume, old.ClosePrice ?? 0);
                }
            }

            /// <summary>
            /// As with IB: the first executor on the trade's account whose portfolio or additional
            /// instruments hold the symbol.
            /// </summary>
            private Executor GetExecutor(ExecutorTrade trade)
            {
                return BrokerConfigs.Values.Select(x => x.CallingExecutor).FirstOrDefault(x => x.ExecutorAccount != null && x.ExecutorAccount.AccId == trade.AccountId
                    && (x.Portfolio.Instruments.Any(y => y.Symbol == trade.Symbol) || x.AdditionalInstruments.Any(y => y.Symbol == trade.Symbol)));
            }
            #endregion
        }
    }
}
