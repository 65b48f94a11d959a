using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DordeRo.Domain.Brokers.InteractiveBrokers;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers;
using JackLeitch.RateGate;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        public partial class InteractiveBrokers : BrokerAPI
        {
            #region Fields

            private IMainWindowManipulator windowManipulator;
            private IBClient Client;
            public LogMessenger LogMessenger { get; set; }
            internal SQLService Database { get; set; }
            internal ExecutorSettings Settings { get; set; }
            private RateGate RateGate { get; set; }
            private ExecutorAccount Account;
            private ExecutorTrade submittedTrade;

            /// <summary>
            /// Trades known to the connector across all executors, keyed by symbol, contract type
            /// and id.
            /// </summary>
            private ConcurrentDictionary<string, ExecutorTrade> trades = new ConcurrentDictionary<string, ExecutorTrade>();
            /// <summary>
            /// Child orders whose parent trade is not known yet, parked until
            /// ProcessOrphanOrdersAsync finds it.
            /// </summary>
            private ConcurrentDictionary<string, OpenOrderMessage> orphanTrades = new ConcurrentDictionary<string, OpenOrderMessage>();
            private ConcurrentDictionary<string, PositionMessage> OpenPositions = new ConcurrentDictionary<string, PositionMessage>();
            private ConcurrentDictionary<int, OpenOrderMessage> OpenOrders = new ConcurrentDictionary<int, OpenOrderMessage>();
            private ConcurrentBag<ContractDetailsRequest> ContractDetailsRequests = new ConcurrentBag<ContractDetailsRequest>();
            private Action<ExecutorTrade> AppendTrades;
            private Action<ExecutorTrade> RemoveTrades;

            private bool processingPosition;
            private bool requestInProgress;
            private bool allOrdersReceived;
            private bool accInfoReceived;
            private int pnlRequestId;
            private int accSummaryReqId;
            private int CurrentlyActiveRequests;

            #endregion

            #region Connection

            public InteractiveBrokers(IMainWindowManipulator windowManipulator)
            {
                this.windowManipulator = windowManipulator;
                this.LogMessenger = this.windowManipulator.GetLog();
                this.Random = new Random();
                this.DataRequests = new ConcurrentDictionary<string, HistoricalDataRequest>();
                this.RealtimeSubscriptions = new ConcurrentBag<HistoricalDataRequest>();

                Client = new IBClient();
                Client.Error += OnError;
                Client.Position += OnPosition;
                Client.OpenOrder += OnOpenOrder;
                Client.OpenOrderEnd += OnOpenOrderEnd;
                Client.AccountSummary += OnGetAccountInfo;
                Client.AccountSummaryEnd += OnGetAccountInfoEnd;
                Client.HistoricalData += OnHistoricalDataReceived;
                Client.HistoricalDataUpdate += OnHistoricalDataUpdated;
                Client.HistoricalDataEnd += OnHistoricalDataReceivalFinished;
                Client.TickPrice += OnTickPrice;
                Client.TickSize += OnTickSize;
                Client.TickGeneric += OnTickGeneric;
                Client.TickString += OnTickString;
                Client.ContractDetails += OnContractDetails;
                Client.ContractDetailsEnd += OnContractDetailsFinished;
            }

            /// <summary>
            /// Connects to TWS / IB Gateway on this machine at the given port.
            /// </summary>
            public void Connect(int port)
            {
                Client.Connect("127.0.0.1", port, 0);
            }

            public bool IsConnected()
            {
                return Client.IsConnected();
            }

            private void OnError(int id, int errorCode, string errorMessage)
            {
                LogMessenger.AppendSilentBroker($"Interactive Brokers message {errorCode} (id {id}): {errorMessage}");
            }

            /// <summary>
            /// Positions are kept for the initial trade request; once it is done each update is
            /// handled as it comes.
            /// </summary>
            private void OnPosition(PositionMessage message)
            {
                OpenPositions.AddOrUpdate(message.Account + message.Contract.SecType + message.Contract.Symbol + message.Contract.LocalSymbol, message, (key, oldValue) => message);
                if (InitialRequestDone)
                {
                    Task.Run(() => HandlePosition(message));
                }
            }

            /// <summary>
            /// Open orders are kept for the initial trade request; once it is done each update is
            /// handled as it comes.
            /// </summary>
            private void OnOpenOrder(OpenOrderMessage message)
            {
                OpenOrders.AddOrUpdate(message.OrderId, message, (key, oldValue) => message);
                if (InitialRequestDone)
                {
                    Task.Run(() => HandleOpenOrder(message));
                }
            }

            private void OnOpenOrderEnd()
            {
                allOrdersReceived = true;
            }

            /// <summary>
            /// Handles every parked child order again; one whose parent trade is still unknown is
            /// parked again by HandleOpenOrder.
            /// </summary>
            private async Task ProcessOrphanOrdersAsync()
            {
                await Task.Run(() =>
                {
                    foreach (var orphan in orphanTrades.ToArray())
                    {
                        orphanTrades.TryRemove(orphan.Key, out _);
                        HandleOpenOrder(orphan.Value);
                    }
                });
            }

            #endregion

            #region Instruments and data

            /// <summary>
            /// TWS lists no instruments; these are the ones the connector already knows.
            /// </summary>
            public override List<Instrument> GetInstruments()
            {
                return Instruments.Values.ToList();
            }

            /// <summary>
            /// Asks TWS for the stock contracts with the query as symbol and passes them as
            /// instruments to the callback, on the caller's synchronization context when it has
            /// one. Waits for the answer or an error at most 20 seconds.
            /// </summary>
            public override void SearchInstruments(Action<List<Instrument>> searchCallBack, string query)
            {
                SynchronizationContext context = SynchronizationContext.Current;
                int reqId = Random.Next();
                List<IBApi.ContractDetails> found = new List<IBApi.ContractDetails>();
                bool finished = false;
                Action<ContractDetailsMessage> onDetails = message =>
                {
                    if (message.RequestId == reqId)
                    {
                        lock (found)
                        {
                            found.Add(message.ContractDetails);
                        }
                    }
                };
                Action<int> onEnd = id =>
                {
                    if (id == reqId)
                    {
                        finished = true;
                    }
                };
                // TWS answers a symbol it does not know with an error for the request.
                Action<int, int, string> onError = (id, errorCode, errorMessage) => onEnd(id);
                Client.ContractDetails += onDetails;
                Client.ContractDetailsEnd += onEnd;
                Client.Error += onError;
                Client.ReqContractDetails(new IBApi.Contract { Symbol = query.ToUpper(), SecType = "STK" }, reqId);

                Task.Run(() =>
                {
                    DateTime waitStartTime = DateTime.Now;
                    while (!finished && DateTime.Now < waitStartTime.AddSeconds(20))
                    {
                        Thread.Sleep(100);
                    }
                    Client.ContractDetails -= onDetails;
                    Client.ContractDetailsEnd -= onEnd;
                    Client.Error -= onError;

                    List<Instrument> result = new List<Instrument>();
                    lock (found)
                    {
                        foreach (var details in found)
                        {
                            Instrument instrument = new Instrument();
                            instrument.Initialize(details.Summary.Symbol, details.LongName ?? details.Summary.Symbol, 1, 0.01m, 2,
                                details.Summary.PrimaryExch ?? details.Summary.Exchange, details.Summary.SecType, details.Summary.Currency);
                            result.Add(instrument);
                        }
                    }
                    if (context != null)
                    {
                        context.Post(x => searchCallBack(result), null);
                    }
                    else
                    {
                        searchCallBack(result);
                    }
                });
            }

            /// <summary>
            /// Bars between from and to (now when null): as many bars as the span holds are asked
            /// for, and those outside it are dropped.
            /// </summary>
            public override async Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, DateTime from, DateTime? to)
            {
                int barCount = (int)Math.Ceiling(Common.GetBarCountBetweenDates(timeframe, from, to ?? DateTime.Now));
                List<OHLCEntry> candles = await GetCandles(instrument, timeframe, barCount, to);
                candles.RemoveAll(x => x.Date < from || (to != null && x.Date > to));
                return candles;
            }

            public override void TryAddDataRequest(string id, HistoricalDataRequest req)
            {
                DataRequests.TryAdd(id, req);
            }

            /// <summary>
            /// PlaceBracketOrder numbers the orders: the trade takes the parent's id, and the
            /// targets and stops, whose orders follow the parent in that order, take theirs.
            /// </summary>
            private void TakePlacedIds(ExecutorTrade trade, List<IBApi.Order> bracketOrder, LimitClose[] targets, LimitClose[] stops)
            {
                trade.Id = bracketOrder[0].OrderId;
                List<LimitClose> closes = (targets ?? new LimitClose[0]).Concat(stops ?? new LimitClose[0]).ToList();
                for (int i = 0; i < closes.Count; i++)
                {
                    closes[i].Id = bracketOrder[i + 1].OrderId;
                }
            }

            /// <summary>
            /// TWS bar sizes; a timeframe TWS has no bar for gives an empty string.
            /// </summary>
            public override string TimeframeToBrokerTF(Timeframes tf)
            {
                switch (tf)
                {
                    case Timeframes.M:
                        return "1 month";
                    case Timeframes.W:
                        return "1 week";
                    case Timeframes.D:
                        return "1 day";
                    case Timeframes.h4:
                        return "4 hours";
                    case Timeframes.h1:
                        return "1 hour";
                    case Timeframes.m30:
                        return "30 mins";
                    case Timeframes.m15:
                        return "15 mins";
                    case Timeframes.m5:
                        return "5 mins";
                    case Timeframes.m1:
                        return "1 min";
                    default:
                        return string.Empty;
                }
            }

            #endregion
        }
    }
}
