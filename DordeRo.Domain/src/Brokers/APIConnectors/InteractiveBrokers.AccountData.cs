/*
 * Fetches historical candles, positions and open orders, account summaries and option contracts
 * through the Interactive Brokers client, and places market-long bracket orders. GetCandles,
 * GetTrades, GetAccInfo and FillOptionContract send a request through Client under a fresh random
 * id. They then poll a completion flag or request object every 100 ms inside Task.Run, and force
 * it to true after a timeout so the caller continues with whatever has arrived. Flags, request
 * ids, the trades dictionary, Account and submittedTrade are instance fields, so overlapping calls
 * of the same method share them. GetTrades builds the trades dictionary on its first call, and
 * SetAllTrades copies it into the executor account on every call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DordeRo.Domain.Data;
using DordeRo.Domain.Brokers.InteractiveBrokers;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using IBApi;
using MoreLinq;
using Order = IBApi.Order;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        /// <summary>
        ///     TWS/GateWay data Collector
        /// </summary>
        public partial class InteractiveBrokers : BrokerAPI
        {
            /// <summary>
            /// Reuses a running request for the same display name and timeframe, or starts a new
            /// one, and waits up to 60 s for it to finish. When nothing matches, FirstOrDefault
            /// yields a default KeyValuePair whose Value is null, so existingReq is null and a new
            /// request is started.
            /// </summary>
            public override async Task<List<OHLCEntry>> GetCandles(Instrument instrument, 
                Timeframes timeframe, int barCount, DateTime? to)
            {
                // Find Existing Data Receivals for the same validity period and Symbol:
                HistoricalDataRequest existingReq = DataRequests.ToArray().Where(x => x.Value !=null && x.Value.DisplayName == instrument.DisplayName && x.Value.Timeframe == timeframe).FirstOrDefault().Value;
                if (existingReq == null || existingReq.ReceivalFinished)
                {
                    // Set up new Data Receival
                    int reqId = Random.Next() + Helpers.Common.StringToNumber(instrument.Symbol);
                    
                    // An empty currency, security type or exchange falls back to USD, STK and
                    // SMART, so an instrument that has only a symbol is requested as a USD stock
                    // on SMART.
                    Contract contract = new Contract
                    {
                        Symbol = instrument.Symbol,
                        Currency = (!string.IsNullOrEmpty(instrument.ContractInformation.Currency) ? instrument.ContractInformation.Currency : "USD"),
                        SecType = (!string.IsNullOrEmpty(instrument.ContractInformation.Type) ? instrument.ContractInformation.Type : "STK"),
                        Exchange = (!string.IsNullOrEmpty(instrument.ContractInformation.Exchange) ? instrument.ContractInformation.Exchange : "SMART"),
                    };
                    // LocalSymbol is copied only when contract information exists; otherwise it
                    // stays unset.
                    if (instrument.ContractInformation != null)
                    {
                        contract.LocalSymbol = instrument.ContractInformation.LocalSymbol;
                    }
                    
                    if (existingReq != null && !existingReq.ReceivalFinished)
                    {
                        // A finished request is replaced below, so its cached candles are not
                        // returned here.
                        return existingReq.Candles.Values.ToList();
                    }
                    
                    // The request is registered before the fetch starts. A concurrent call for the
                    // same instrument and timeframe then finds it unfinished and waits on it
                    // instead of sending a duplicate.
                    var request = new HistoricalDataRequest(reqId.ToString(), instrument.DisplayName, contract, timeframe);
                    TryAddDataRequest(request.RequestId.ToString(), request);
                    
                    
                    // Adjust total bar count so it makes sense for IBs large timespans
                    switch (timeframe)
                    {
                        // The bar count becomes a number of days: the minutes covered, divided by
                        // 1440 minutes per day and rounded up. For example, 500 m5 bars cover 2500
                        // minutes, and 2500 / 1440 = 1.74, which rounds up to 2 days. Timeframes
                        // not listed here keep barCount unchanged.
                        case Timeframes.m1:
                            barCount = (int)Math.Ceiling(barCount / 1440.0);
                            break;
                        case Timeframes.m5:
                            barCount = (int)Math.Ceiling((barCount * 5.0) / 1440.0);
                            break;
                        case Timeframes.m15:
                            barCount = (int)Math.Ceiling((barCount * 15.0) / 1440.0);
                            break;
                        case Timeframes.m30:
                            barCount = (int)Math.Ceiling((barCount * 30.0) / 1440.0);
                            break;
                        case Timeframes.h1:
                            barCount = (int)Math.Ceiling((barCount * 60.0) / 1440.0);
                            break;
                        case Timeframes.h4:
                            barCount = (int) Math.Ceiling((barCount * 240.0) / 1440.0);
                            break;
                        
                    }

                    // One extra day is added, so the 500 m5 bars become 3 days. A barCount of 0
                    // becomes 1.
                    barCount += 1;

                    // The history call runs on a BackgroundWorker thread, with Client passed as
                    // the worker argument, so this method goes straight on to the wait loop below.
                    BackgroundWorker worker = new BackgroundWorker();

                    worker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs args) =>
                    {
                        string tf = TimeframeToBrokerTF(timeframe);

                        IBClient client = args.Argument as IBClient;

                        // Without an end time, the history ends at the local current time.
                        if (to != null)
                        {
                            client.GetHistoricalCandles(reqId, contract, tf, to.Value, barCount);
                        }
                        else
                        {
                            client.GetHistoricalCandles(reqId, contract, tf, DateTime.Now, barCount);
                        }

                        // The active-request counter is raised only after GetHistoricalCandles has
                        // returned on the worker thread.
                        CurrentlyActiveRequests++;
                    });
                    worker.RunWorkerAsync(Client);
                    

                    // After 60 s the request is marked finished here. That also releases any other
                    // caller waiting on the same request, and the candles received so far are
                    // returned.
                    const int maxWaitTime = 60;
                    DateTime waitStartTime = DateTime.Now;

                    await Task.Run(() =>
                    {
                        while (!request.ReceivalFinished)
                        {
                            Thread.Sleep(100);
                            if (DateTime.Now > waitStartTime.AddSeconds(maxWaitTime))
                            {
                                request.ReceivalFinished = true;
                            }
                        }
                    });

                    // The candles are returned in the order of the Candles collection, without the
                    // date sort done in the waiting branch.
                    return request.Candles.Values.ToList();
                }
                
                // Reached when another call's request for the same instrument and timeframe is
                // still running. This call waits on it with its own 60 s limit, counted from now,
                // instead of sending a new request.
                if (existingReq != null)
                {
                    const int maxWaitTime = 60;
                    DateTime waitStartTime = DateTime.Now;

                    await Task.Run(() =>
                    {
                        while (!existingReq.ReceivalFinished)
                        {
                            Thread.Sleep(100);
                            if (DateTime.Now > waitStartTime.AddSeconds(maxWaitTime))
                            {
                                existingReq.ReceivalFinished = true;
                            }
                        }
                    });



                    // Each candle is copied into a new OHLCEntry through Initialize, so the
                    // returned list does not hold the objects kept in the shared request.
                    List<OHLCEntry> data = new List<OHLCEntry>();

                    // Why add new entries ?? hm..
                    foreach (var q in existingReq.Candles.Values)
                    {
                        OHLCEntry newEntry = new OHLCEntry();
                        newEntry.Initialize(q.Date, q.Open, q.High, q.Low, q.Close, q.Volume);
                        data.Add(newEntry);
                    }

                    // Oldest candle first.
                    data = data.OrderBy(x => x.Date).ToList();

                    return data;
                }

                return null;
            }
            
            /// <summary>
            /// The first call, made while no initial request is done or running, builds the trade
            /// cache from the broker's positions and open orders. Later calls, and calls made while
            /// that first one is still running, only process orphan trades and copy the cache into
            /// the account. Both paths return an empty string.
            /// </summary>
            public override async Task<string> GetTrades(ExecutorAccount account, List<Instrument> additionalInsturments)
            {
                if (!InitialRequestDone && !requestInProgress) //initial burst of trade requests
                {
                    // Set before any await, so a second call arriving during the waits takes the
                    // short path instead of rebuilding the cache.
                    requestInProgress = true;

                    trades = new ConcurrentDictionary<string, ExecutorTrade>();
                    // Trades are keyed by symbol, contract type and id joined together; for
                    // example, XYZ, STK and id 12 give XYZSTK12. A null id adds nothing to the
                    // key. A trade without an instrument is dropped, because the key needs its
                    // contract type. A trade with an existing key replaces the stored one.
                    AppendTrades = data =>
                    {
                        data.LastUpdateDate = DateTime.Now;
                        if (data.Instrument != null)
                        {
                            trades.AddOrUpdate(data.Symbol + data.Instrument.ContractInformation.Type + data.Id?.ToString(), data,
                                (key, oldValue) => data);
                        }
                    };

                    // Removal builds the same key, so it needs the symbol, type and id the trade
                    // was stored with.
                    RemoveTrades = oldTrade =>
                    {
                        trades.TryRemove(oldTrade.Symbol + oldTrade.Instrument.ContractInformation.Type+oldTrade.Id?.ToString(), out _);
                    };

                    // Positions and all open orders are requested together. The loop below waits
                    // up to 2 minutes for allOrdersReceived, then forces it to true and continues
                    // with whatever has arrived.
                    Client.ReqPositions();
                    Client.ReqAllOpenOrders();

                    const int maxWaitTime = 2;
                    DateTime waitStartTime = DateTime.Now;

                    await Task.Run(() =>
                    {
                        while (!allOrdersReceived)
                        {
                            Thread.Sleep(100);
                            if (DateTime.Now > waitStartTime.AddMinutes(maxWaitTime))
                            {
                                allOrdersReceived = true;
                            }
                        }
                    });
                    await Task.Run(() =>
                    {
                        Thread.Sleep(5000); //wait for connected osciallators to revalidate (If they receive new Open Orders after taking Position, which is probably the case here)
                    });
                    //HandlePositions:
                    foreach (var position in OpenPositions.Values)
                    {
                        // Every position is handled before any open order.
                        HandlePosition(position);
                    }
                    //Also handle Unowned open orders:

                    foreach (var openOrder in OpenOrders.Values)
                    {
                        HandleOpenOrder(openOrder);
                    }

                    // The cache counts as ready only after positions and orders have been handled.
                    InitialRequestDone = true;
                    requestInProgress = false;
                    
                    // Pending orphan trades are processed before the trades are copied into the
                    // account.
                    if (orphanTrades.Count > 0)
                    {
                        await ProcessOrphanOrdersAsync();
                    }
                    //set open positions in algo.
                    SetAllTrades(account);
                    return "";
                }


                // On later calls, orphan trades are processed again each time, and then the
                // account is refreshed from the cache.
                if (orphanTrades != null && orphanTrades.Count > 0)
                {
                    await ProcessOrphanOrdersAsync();
                }

                //set open positions in algo.
                SetAllTrades(account);

                return "";
            }

            /// <summary>
            /// Collapses open trades that share symbol, contract type and account into one entry
            /// each. It then mirrors the cache into the account: keys the cache no longer holds are
            /// removed, and trades for this account's instruments are added or replaced.
            /// </summary>
            private void SetAllTrades(ExecutorAccount account)
            {
                // Open trades are grouped by symbol, contract type and account so each keeps only
                // one entry.
                var openTradeGroups = trades.Where(x => x.Value.State == TradeStates.Open).GroupBy(
                    x => new { x.Value.Symbol, x.Value.Instrument.ContractInformation.Type, x.Value.AccountId });
                    

                // Every group has at least one member, so each group of open trades is processed,
                // not only real duplicates. A group of one is removed and re-added unchanged under
                // the same key.
                var possibleDoubles = openTradeGroups.Where(x => x.Count() > 0);
                foreach (var t in possibleDoubles)
                {
                    // The most recently updated trade is kept. MoreLinq's MaxBy can yield several
                    // tied maxima, and First picks one of them. For example, two open XYZ STK
                    // trades on one account, updated 5 s apart, leave only the newer one.
                    var lastUpdated = t.MaxBy(x => x.Value.LastUpdateDate).First().Value;
                    foreach (var pair in t)
                    {
                        // All members are removed and only the winner is re-added under its own
                        // key, so group members with other ids drop out of the cache.
                        trades.TryRemove(pair.Key, out _);
                    }

                    trades.AddOrUpdate(lastUpdated.Symbol + lastUpdated.Instrument.ContractInformation.Type + lastUpdated.Id?.ToString(), lastUpdated,
                        (key, oldValue) => lastUpdated);
                }

                // Account trades whose keys are missing from the cache are removed. These include
                // collapsed duplicates and trades taken out through RemoveTrades.
                foreach (var oldTrade in account.AllTrades)
                {
                    if (!trades.ContainsKey(oldTrade.Key))
                    {
                        account.AllTrades.TryRemove(oldTrade.Key, out _);
                    }
                }

                foreach (var trade in trades)
                {
                    // A trade is copied only if it belongs to this account and its symbol is in
                    // the portfolio or the additional instruments. The symbol match ignores
                    // contract type.
                    if (trade.Value.AccountId == account.AccId &&
                        ((account.ExecutionSettings.Portfolio.Instruments.Any(x => x.Symbol == trade.Value.Symbol)) ||
                         account.ExecutionSettings.AdditionalInstruments.Any(x => x.Symbol == trade.Value.Symbol)))
                    {
                        account.AllTrades.AddOrUpdate(trade.Key, trade.Value,
                            (key, oldValue) => trade.Value);
                    }
                }
            }

            /// <summary>
            /// retrieves the account id from the broker settings of the calling executor
            /// </summary>
            private string GetAccountId(string executorId)
            {
                // An unknown executor logs an error and yields null. Callers pass that null on,
                // for example as an order's account or as the PnL subscription's account.
                if (!BrokerConfigs.ContainsKey(executorId))
                {
                    LogMessenger.AppendError("Cannot find calling executor.");
                    return null;
                }
                   
                BrokerSettingsIB bsIB = BrokerConfigs[executorId] as BrokerSettingsIB;

                var accountId = bsIB.AccountId;
                return accountId;
            }

            /// <summary>
            /// Collects the calling executor of each broker config whose executor account has the
            /// given account id. The list is empty when nothing matches.
            /// </summary>
            private List<Executor> GetExecutorsByAccountId(string accountId)
            {
                List<Executor> executors = new List<Executor>();

                foreach (var bsConfig in BrokerConfigs)
                {
                    BrokerSettingsIB bsIB = bsConfig.Value as BrokerSettingsIB;


                    if (bsIB.CallingExecutor.ExecutorAccount != null && bsIB.CallingExecutor.ExecutorAccount.AccId == accountId)
                    {
                        executors.Add(bsIB.CallingExecutor);
                    }
                }

                return executors;
            }

            /// <summary>
            /// Stores the account in the shared Account field, fills in its account id from the
            /// broker config and requests the account summary under a new random id, which
            /// UnsubscribePnL later cancels. It waits up to 2 minutes for accInfoReceived, then
            /// returns whatever Account holds, whether or not data arrived.
            /// </summary>
            public override async Task<ExecutorAccount> GetAccInfo(ExecutorAccount account)
            {
                // Reset before the request, so the wait below cannot be satisfied by an earlier
                // call's flag.
                accInfoReceived = false;
                Account = account;

                Account.AccId = GetAccountId(account.ExecutorId);
                accSummaryReqId = Random.Next();
                Client.GetAccountInfo(accSummaryReqId);

                const int maxWaitTime = 2;
                DateTime waitStartTime = DateTime.Now;

                await Task.Run(() =>
                {
                    while (!accInfoReceived)
                    {
                        Thread.Sleep(100);
                        if (DateTime.Now > waitStartTime.AddMinutes(maxWaitTime))
                        {
                            accInfoReceived = true;
                        }
                    }
                });
                account = Account;


                return account;
            }
            
            public void SubscribePnL(ExecutorAccount account)
            {
                // The id is kept in a field so UnsubscribePnL can cancel the subscription; a
                // second subscribe overwrites it.
                pnlRequestId = Random.Next();
                Client.SubscribePnL(pnlRequestId, GetAccountId(account.ExecutorId));
            }
            
            public override void UnsubscribePnL()
            {
                // Uses the ids from the most recent SubscribePnL and GetAccInfo calls.
                Client.CancelPnL(pnlRequestId);
                Client.CancelAccountInfoSubscription(accSummaryReqId);
            }

            /// <summary>
            /// Find the option of the defined type with the strike closest to the specified one that expires within the specified range:
            /// </summary>
            private async Task<Contract> FillOptionContract(ContractInformation contractInfo)
            {
                ContractDetailsRequest request;
                // A stored request matches on symbol, currency, primary exchange, expiry and
                // right. SingleOrDefault throws InvalidOperationException if more than one stored
                // request matches.
                var existingReq =
                    ContractDetailsRequests.SingleOrDefault(x =>
                        x.InitialContract.Symbol == contractInfo.Symbol &&
                        x.InitialContract.Currency == contractInfo.Currency &&
                        x.InitialContract.PrimaryExch == contractInfo.Exchange &&
                        x.InitialContract.LastTradeDateOrContractMonth == contractInfo.OptionExpirationDate &&
                        x.InitialContract.Right == contractInfo.OptionRight);

                List<Contract> contracts = new List<Contract>();
                double initialStrike = contractInfo.OptionStrike;

                int reqId;
                // With no running request for these terms, contracts from a finished earlier
                // request are reused if it found any. Otherwise new requests are sent.
                if (existingReq == null || existingReq.ReceivalFinished)
                {
                    if (existingReq != null && existingReq.Contracts.Count > 0)
                    {
                        contracts = existingReq.Contracts;
                    }
                    else
                    {
                        // Candidate expiries are the Fridays between today plus
                        // OptionExpirationDateRangeFrom days and today plus
                        // OptionExpirationDateRangeTo days, tried nearest first.
                        var fridays = Helpers.Common.GetDaysBetween(DateTime.Now.AddDays(contractInfo.OptionExpirationDateRangeFrom), DateTime.Now.AddDays(contractInfo.OptionExpirationDateRangeTo))
                            .Where(x => x.DayOfWeek == DayOfWeek.Friday).ToList();
                        fridays = fridays.OrderBy(x => x.Date).ToList();
                        
                        
                        // Strike is 0 rather than the wanted strike; the closest strike is picked
                        // from the returned contracts at the end.
                        Contract contract = new Contract
                        {
                            Symbol = contractInfo.Symbol,
                            Currency = contractInfo.Currency,
                            SecType = contractInfo.Type,
                            Exchange = "SMART",
                            PrimaryExch = "SMART",
                            LocalSymbol = contractInfo.LocalSymbol,
                            Right = contractInfo.OptionRight,
                            Strike = 0,
                        };
                        // One contract object is reused, and only its expiry changes for each
                        // Friday. The loop stops at the first Friday whose request returned any
                        // contracts, so the nearest expiry with listed contracts is used.
                        foreach (DateTime friday in fridays)
                        {
                            reqId = Random.Next() + Helpers.Common.StringToNumber(contractInfo.Symbol);
                            contract.LastTradeDateOrContractMonth = friday.ToString("yyyyMMdd"); 
                            request = new ContractDetailsRequest(contract, reqId);
                            ContractDetailsRequests.Add(request);

                            Client.ReqContractDetails(contract, reqId);

                            // Each request is waited on for up to 20 s, and then a further fixed 3
                            // s passes before its contracts are read.
                            const int maxWaitTime = 20;
                            DateTime waitStartTime = DateTime.Now;

                            await Task.Run(() =>
                            {
                                while (!request.ReceivalFinished)
                                {
                                    Thread.Sleep(100);
                                    if (DateTime.Now > waitStartTime.AddSeconds(maxWaitTime))
                                    {
                                        request.ReceivalFinished = true;
                                    }
                                }

                                Thread.Sleep(3000);
                            });

                            contracts.AddRange(request.Contracts);

                            if (contracts.Count > 0)
                            {
                                break;
                            } 
                        }


                    }
                }
                else
                {
                    // Another call's request for these terms is still running, so this call waits
                    // on it with the same 20 s plus 3 s instead of sending its own.
                    if (existingReq != null)
                    {
                        const int maxWaitTime = 20;
                        DateTime waitStartTime = DateTime.Now;

                        await Task.Run(() =>
                        {
                            while (!existingReq.ReceivalFinished)
                            {
                                Thread.Sleep(100);
                                if (DateTime.Now > waitStartTime.AddSeconds(maxWaitTime))
                                {
                                    existingReq.ReceivalFinished = true;
                                }
                            }

                            Thread.Sleep(3000);
                        });

                        request = existingReq;
                    }

                    contracts = existingReq.Contracts;
                }

                if (contracts.Count > 0)
                {
                    // Keeps the contract whose strike is closest to the wanted one. On a tie the
                    // later contract wins, because the comparison is strict. For example, with a
                    // wanted strike of 102, strikes 95, 100 and 105 give 100. With a wanted strike
                    // of 102.5, strikes 100 and 105 are equally far, and 105 is kept.
                    var closestStrikeContract = contracts.Aggregate((x, y) => Math.Abs(x.Strike - initialStrike) < Math.Abs(y.Strike - initialStrike) ? x : y);
                    return closestStrikeContract;
                }

                // Null when no Friday in range produced contracts; OrderMarketLong then logs a
                // message and sends nothing.
                return null;
            }

            // Orders:

            public override async Task<ExecutorTrade> OrderMarketLong(
                ExecutorAccount account,
                Instrument instrument,
                double volume,
                LimitClose[] targets = null,
                LimitClose[] stops = null, bool useTrailingStop = false)
            {
                // Prices are rounded to 2 decimals, except for CASH contracts, which use the
                // instrument's pair decimals.
                int decimals = 2;
                if (instrument.ContractInformation.Type == "STK")
                {
                    decimals = 2;
                }

                if (instrument.ContractInformation.Type == "CASH")
                {
                    decimals = instrument.PairDecimals;
                }

                // The trade is kept in the shared submittedTrade field and starts as
                // PendingExecution. It is returned in that state if no option contract is found.
                submittedTrade = new ExecutorTrade() { State = TradeStates.PendingExecution, Instrument = instrument, Volume = volume, Side = TradeSides.Long };


                Contract contract = new Contract
                {
                    Symbol = instrument.Symbol,
                    Currency = instrument.ContractInformation.Currency,
                    SecType = instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = instrument.ContractInformation.Exchange,
                    LocalSymbol = instrument.ContractInformation.LocalSymbol
                };

                // For options, the whole contract is replaced by the one FillOptionContract finds,
                // so the routing fields set above do not apply.
                if (instrument.ContractInformation.Type == "OPT")
                {
                    contract = await FillOptionContract(instrument.ContractInformation);
                    if (contract == null)
                    {
                        LogMessenger.AppendInfo(
                            $"Could not find valid {instrument.Symbol} {instrument.ContractInformation.OptionRight} option contract with strike price {instrument.ContractInformation.OptionStrike} that expires in {instrument.ContractInformation.OptionExpirationDateRangeFrom}-{instrument.ContractInformation.OptionExpirationDateRangeTo} days" +
                            "\r\n");
                        return submittedTrade;
                    }
                }


                // Map Independent Order to Bracketorder:
                List<Order> bracketOrder = new List<Order>();

                //main order
                var order = new Order
                {
                    OrderId = 1,
                    Action = "BUY",
                    TotalQuantity = Convert.ToInt32(volume),
                    OrderType = "MKT",
                    AlgoStrategy = "Adaptive",
                    AlgoParams = new List<TagValue>()
                };
                
                // The main order is a market buy routed through the Adaptive algo at normal
                // priority. Its quantity comes from Convert.ToInt32, which rounds to the nearest
                // integer with ties to even, so a volume of 2.5 buys 2 and 3.5 buys 4.
                order.AlgoParams.Add(new TagValue("adaptivePriority", "Normal"));
                
                order.Account = GetAccountId(account.ExecutorId);
                bracketOrder.Add(order);
                // The trade id, and the ParentId of every child below, take the main order's
                // placeholder id of 1.
                submittedTrade.Id = order.OrderId;

                //end order

                //Targetprofits
                if (targets != null)
                {
                    foreach (var target in targets)
                    {
                        // Each target becomes a good-till-cancelled limit sell for its own close
                        // volume, priced at its close price rounded to the decimals above.
                        // ClosePrice.Value throws if the price is null.
                        var orderTarget = new Order
                        {
                            OrderId = 0,
                            Action = "SELL",
                            TotalQuantity = Convert.ToInt32(target.CloseVolume),
                            LmtPrice = Math.Round(target.ClosePrice.Value,decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                            
                        };

                        // The target's id takes the child's placeholder OrderId of 0.
                        target.Id = orderTarget.OrderId;
                        orderTarget.ParentId = order.OrderId;
                        bracketOrder.Add(orderTarget);
                    }

                    submittedTrade.TargetOrders = targets.ToList();
                }
                //end targetProfits

                //StopLosses
                if (stops != null)
                {
                    foreach (var stop in stops)
                    {
                        int targetsAmt = 0;
                        if (targets != null)
                        {
                            targetsAmt = targets.Length;
                        }
                        // Each stop is a good-till-cancelled sell that uses its rounded close
                        // price as AuxPrice. It is a plain stop, or a trailing stop when
                        // useTrailingStop is set.
                        var orderStop = new Order
                        {
                            OrderId = 0,
                            Action = "SELL",
                            TotalQuantity = Convert.ToInt32(stop.CloseVolume),
                            AuxPrice = Math.Round(stop.ClosePrice.Value,
                                decimals),
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };
                        if (useTrailingStop)
                        {
                            orderStop.OrderType = "TRAIL";
                        }
                        else
                        {
                            orderStop.OrderType = "STP";
                        }
                        orderStop.ParentId = order.OrderId;
                        stop.Id = orderStop.OrderId;
                        bracketOrder.Add(orderStop);
                    }

                    submittedTrade.StopOrders = stops.ToList();
                }
                //end stopLosses

                if (!useTrailingStop)
                {
                    // Without a trailing stop, every order is held and only the last one in the
                    // list transmits, so the main order and all its children go out together. For
                    // a main order with two targets and one stop, only the fourth order has
                    // Transmit set. With a trailing stop, the Transmit flags keep their Order
                    // defaults.
                    foreach (var o in bracketOrder)
                    {
                        o.Transmit = false;
                    }

                    bracketOrder[bracketOrder.Count - 1].Transmit = true;
                }
                //end of bracketOrder

                Client.PlaceBracketOrder(contract, bracketOrder);
                TakePlacedIds(submittedTrade, bracketOrder, targets, stops);





                // Returned straight after placement, without waiting for a fill.
                return submittedTrade;

            }
        
        }
        
    }

}
