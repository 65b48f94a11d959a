/*
 * Reconciles one broker position report with the locally held trades for the same symbol, security
 * type and account. The local book is made to match the broker by syncing, replacing, filling,
 * creating or removing a trade. HandlePosition first waits on the shared processingPosition flag
 * and drops anything but stock and option contracts. It then picks the executor whose portfolio or
 * additional instruments contain the symbol. A nonzero position may sync an open trade's volume,
 * replace an opposite-side trade, fill a pending trade or create a new one, while a zero position
 * removes an open trade. The flag is set once a position passes the type filter and is cleared
 * before each later return.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        public partial class InteractiveBrokers : BrokerAPI
        {
			/// <summary>
			/// Runs once per position message, and its steps must keep this order: wait for the
			/// flag, filter by type, set the flag, pick an executor, then reconcile against local
			/// trades.
			/// </summary>
			void HandlePosition(FundManager.Code.Domain.Brokers.InteractiveBrokers.PositionMessage position)
			{
                // Polls every 100 ms until processingPosition is clear; after about 10 seconds it
                // clears the flag itself and goes on, so a stuck earlier call cannot block later
                // messages for good.
                int timeout = 10;
                DateTime start = DateTime.Now;
                while (processingPosition)
                {
                    Thread.Sleep(100);
                    if (DateTime.Now > start.AddSeconds(timeout))
                    {
                        processingPosition = false;
                        break;
                    }
                }
                // Only STK and OPT contracts go on; any other type returns here before the flag is
                // set.
                List<string> types = new List<string>() { "STK", "OPT"};
                if (!types.Contains(position.Contract.SecType))
                    return;
                processingPosition = true;
                Executor relatedExecutor = null;
                // With one executor for the account, it is used only if the symbol is in its
                // portfolio or additional instruments; with several, the first match in list order
                // wins; with none, relatedExecutor stays null.
                var relatedExecutors = GetExecutorsByAccountId(position.Account);
                if (relatedExecutors.Count == 1 && (relatedExecutors.First().Portfolio.Instruments.Any(y => y.Symbol == position.Contract.Symbol) || (relatedExecutors.First().AdditionalInstruments.Any(y => y.Symbol == position.Contract.Symbol))))
                    relatedExecutor = relatedExecutors.First();
                if (relatedExecutors.Count > 1)
                {
                    relatedExecutors = relatedExecutors.Where(x => x.Portfolio.Instruments.Any(y => y.Symbol == position.Contract.Symbol) || (x.AdditionalInstruments.Any(z => z.Symbol == position.Contract.Symbol))).ToList();
                    if (relatedExecutors.Count > 0)
                        relatedExecutor = relatedExecutors.First();
                }
                // No matching executor, or one whose account has no AllTrades list, ends
                // processing here, and the flag is released first so the next message is not made
                // to wait.
                if (relatedExecutor == null || relatedExecutor.ExecutorAccount.AllTrades == null)
                {
                    processingPosition = false;
                    return;
                }
                // Local trades are matched on symbol, security type and account, so a stock and an
                // option on the same symbol, or two accounts holding it, stay separate.
                List<ExecutorTrade> localTrades = trades.Where(x => x.Value.Symbol == position.Contract.Symbol && x.Value.Instrument.ContractInformation.Type == position.Contract.SecType && x.Value.AccountId == position.Account).Select(x => x.Value).ToList();
                bool tradeAdded = false;
                bool newPosition = false;
                LogMessenger.AppendSilentBroker("\r\n" + string.Format("Received position message: \r\n Symbol: {0} \r\n Volume: {1} \r\n Average Cost: {2} \r\n \r\n", position.Contract.Symbol, position.Position, position.AverageCost));
                // A nonzero position means the broker still holds the contract: the sign gives the
                // side (negative is short) and the absolute value is the volume.
                if (position.Position != 0)
                {
                    if (localTrades.Count < 1)
                        newPosition = true;
                    else
                    {
                        // The loop stops at the start of the next pass once one local trade has
                        // reconciled the position, so at most one trade is changed per message.
                        foreach (var localTrade in localTrades)
                        {
                            if (tradeAdded)
                                break;
                            if (localTrade.State == TradeStates.Open)
                            {
                                TradeSides tradeSide = position.Position < 0 ? TradeSides.Short : TradeSides.Long;
                                // If the side and volume already match the broker's position, the
                                // trade counts as reconciled and nothing changes.
                                if (localTrade.Volume == Math.Abs(position.Position) && localTrade.Side == tradeSide)
                                    tradeAdded = true;
                                else
                                {
                                    // Opposite side means the position flipped. A replacement is
                                    // built with the broker's side, volume and average cost but
                                    // keeps the old Id, creation date and initial size. For
                                    // example, a local long of 100 against a broker position of
                                    // -50 becomes a short of 50 under the same Id.
                                    if (localTrade.Side != tradeSide)
                                    {
                                        ExecutorTrade newTrade = new ExecutorTrade() {
                                            Symbol = position.Contract.Symbol,
                                            ExecutionPrice = position.AverageCost,
                                            State = TradeStates.Open,
                                            Volume = Math.Abs(position.Position),
                                            CreationDate = localTrade.CreationDate,
                                            InitialTradeSize = localTrade.InitialTradeSize,
                                            Id = localTrade.Id,
                                            AccountId = position.Account,
                                            Side = tradeSide,
                                            Instrument = relatedExecutor.Portfolio.Instruments.SingleOrDefault(x => x.Symbol == position.Contract.Symbol && x.ContractInformation.Type == position.Contract.SecType)
                                        };
                                        // Instrument lookup falls back in turn from the executor's
                                        // portfolio to its additional instruments and then to the
                                        // shared Instruments dictionary. SingleOrDefault throws if
                                        // more than one entry matches.
                                        if (newTrade.Instrument == null)
                                            newTrade.Instrument = relatedExecutor.AdditionalInstruments.SingleOrDefault(x => x.Symbol == position.Contract.Symbol && x.ContractInformation.Type == position.Contract.SecType);
                                        // In the dictionary an option must also match strike,
                                        // expiry and right. With no match, SingleOrDefault yields
                                        // a default pair whose Value is null, which sends options
                                        // on to the cloning step.
                                        if (newTrade.Instrument == null)
                                            newTrade.Instrument = Instruments.SingleOrDefault(x => x.Value.Symbol == position.Contract.Symbol && x.Value.ContractInformation.Type == position.Contract.SecType && (position.Contract.SecType != "OPT" || (x.Value.ContractInformation.OptionStrike == position.Contract.Strike && x.Value.ContractInformation.OptionExpirationDate == position.Contract.LastTradeDateOrContractMonth && x.Value.ContractInformation.OptionRight == position.Contract.Right))).Value;
                                        // An unknown option gets an instrument cloned from the one
                                        // found by symbol alone, with its option fields
                                        // overwritten from the contract. It is registered under
                                        // symbol plus "_OPT", for example "XYZ_OPT". TryAdd keeps
                                        // an existing entry under that Id, but the trade still
                                        // gets the new clone.
                                        if (position.Contract.SecType == "OPT" && newTrade.Instrument == null)
                                        {
                                            var baseInstrument = Instruments.SingleOrDefault(x => x.Value.Symbol == position.Contract.Symbol).Value;
                                            var cloned = baseInstrument.Clone();
                                            cloned.ContractInformation.Type = position.Contract.SecType;
                                            cloned.ContractInformation.OptionExpirationDate = position.Contract.LastTradeDateOrContractMonth;
                                            cloned.ContractInformation.OptionRight = position.Contract.Right;
                                            cloned.ContractInformation.OptionStrike = position.Contract.Strike;
                                            cloned.Id = localTrade.Symbol + "_OPT";
                                            Instruments.TryAdd(cloned.Id, cloned);
                                            newTrade.Instrument = cloned;
                                        }
                                        // Database metadata is read using the old trade, so the
                                        // replacement inherits its strategy, sub-strategy,
                                        // execution date and custom properties. It also gets the
                                        // initial stops (true, false) and initial targets (false,
                                        // true).
                                        newTrade.InitiatorStrategyId = Database.GetTradeInitiatorStrategyFromDB(localTrade);
                                        newTrade.InitiatorSubStrategyType = Database.GetTradeInitiatorSubStrategyFromDB(localTrade);
                                        newTrade.ExecutionDate = Database.GetTradeDateFromDB(localTrade);
                                        newTrade.CustomStrategyProps = Database.GetCustomStrategyProps(localTrade);
                                        newTrade.InitialStops = Database.GetTradeInitialCloses(localTrade, true, false);
                                        newTrade.InitialTargets = Database.GetTradeInitialCloses(localTrade, false, true);
                                        // The old trade is removed before the replacement, which
                                        // carries the same Id, is appended.
                                        RemoveTrades(localTrade);
                                        AppendTrades(newTrade);
                                        // Before InitialRequestDone is set, trades are updated
                                        // without notifying the executor.
                                        if (relatedExecutor != null && InitialRequestDone)
                                            relatedExecutor.OnPositionModified(-1, newTrade.Symbol, newTrade.Volume);
                                        tradeAdded = true;
                                    }
                                    else
                                    {
                                        // Same side but a different volume. A smaller broker
                                        // volume is reported as a partial close, and that call is
                                        // made without the InitialRequestDone check; it receives
                                        // the remaining volume, not the amount closed. For
                                        // example, local 100 against broker 60 reports 60 and sets
                                        // the volume to 60, while 100 against 150 only reports a
                                        // modification.
                                        if (localTrade.Volume > Math.Abs(position.Position))
                                            relatedExecutor.OnPositionPartiallyClosed(-1, localTrade.Symbol, Math.Abs(position.Position));
                                        localTrade.Volume = Math.Abs(position.Position);
                                        if (relatedExecutor != null && InitialRequestDone)
                                            relatedExecutor.OnPositionModified(-1, localTrade.Symbol, localTrade.Volume);
                                        tradeAdded = true;
                                    }
                                }
                            }
                            // A pending trade is filled only when its side matches the sign of the
                            // broker position; a pending trade on the other side is left as it is.
                            if (localTrade.State == TradeStates.PendingExecution)
                            {
                                if (position.Position < 0)
                                {
                                    if (localTrade.Side == TradeSides.Short)
                                    {
                                        // The fill takes the broker's average cost and uses the
                                        // absolute volume as both initial size and current volume,
                                        // then logs a limit execution.
                                        localTrade.ExecutionPrice = position.AverageCost;
                                        localTrade.InitialTradeSize = Math.Abs(position.Position);
                                        localTrade.State = TradeStates.Open;
                                        localTrade.Volume = Math.Abs(position.Position);
                                        localTrade.Side = TradeSides.Short;
                                        localTrade.AccountId = position.Account;
                                        Database.LogLimitExecution(localTrade);
                                        if (relatedExecutor != null && InitialRequestDone)
                                            relatedExecutor.OnLimitTradeFilled("", position.Contract.Symbol, position.Position, position.AverageCost);
                                        tradeAdded = true;
                                    }
                                }
                                else if (position.Position > 0)
                                {
                                    if (localTrade.Side == TradeSides.Long)
                                    {
                                        localTrade.ExecutionPrice = position.AverageCost;
                                        localTrade.InitialTradeSize = Math.Abs(position.Position);
                                        localTrade.State = TradeStates.Open;
                                        localTrade.Volume = Math.Abs(position.Position);
                                        localTrade.Side = TradeSides.Long;
                                        localTrade.AccountId = position.Account;
                                        Database.LogLimitExecution(localTrade);
                                        if (relatedExecutor != null && InitialRequestDone)
                                            relatedExecutor.OnLimitTradeFilled("", position.Contract.Symbol, position.Position, position.AverageCost);
                                        tradeAdded = true;
                                    }
                                }
                            }                            
                        }
                        // If no local trade reconciled the position, for example when the only
                        // pending trade is on the other side, a new trade is created below.
                        if (!tradeAdded)
                            newPosition = true;
                    }
                    if(newPosition)
                    {
                        ExecutorTrade localTrade = new ExecutorTrade();
                        // The Id is built from contract fields and the account. For example, STK,
                        // XYZ, USD and SMART on account U1 give "STK_XYZ_USD_SMART_U1".
                        localTrade.Id = position.Contract.SecType + "_" + position.Contract.Symbol + "_" + position.Contract.Currency + "_" + position.Contract.Exchange + "_" + position.Account;
                        localTrade.Symbol = position.Contract.Symbol;
                        localTrade.ExecutionPrice = position.AverageCost;
                        localTrade.InitialTradeSize = Math.Abs(position.Position);
                        localTrade.State = TradeStates.Open;
                        localTrade.Volume = Math.Abs(position.Position);
                        localTrade.AccountId = position.Account;
                        localTrade.Side = position.Position < 0 ? TradeSides.Short : TradeSides.Long;
                        // This is the same instrument lookup and option cloning as for a flipped
                        // trade, keyed on the new trade's symbol.
                        localTrade.Instrument = relatedExecutor.Portfolio.Instruments.SingleOrDefault(x => x.Symbol == position.Contract.Symbol && x.ContractInformation.Type == position.Contract.SecType);
                        if (localTrade.Instrument == null)
                            localTrade.Instrument = relatedExecutor.AdditionalInstruments.SingleOrDefault(x => x.Symbol == position.Contract.Symbol && x.ContractInformation.Type == position.Contract.SecType);
                        if (localTrade.Instrument == null)
                            localTrade.Instrument = Instruments.SingleOrDefault(x => x.Value.Symbol == position.Contract.Symbol && x.Value.ContractInformation.Type == position.Contract.SecType && (position.Contract.SecType != "OPT" || (x.Value.ContractInformation.OptionStrike == position.Contract.Strike && x.Value.ContractInformation.OptionExpirationDate == position.Contract.LastTradeDateOrContractMonth && x.Value.ContractInformation.OptionRight == position.Contract.Right))).Value;
                        if (position.Contract.SecType == "OPT" && localTrade.Instrument == null)
                        {
                            var baseInstrument = Instruments.SingleOrDefault(x => x.Value.Symbol == position.Contract.Symbol).Value;
                            var cloned = baseInstrument.Clone();
                            cloned.ContractInformation.Type = position.Contract.SecType;
                            cloned.ContractInformation.OptionExpirationDate = position.Contract.LastTradeDateOrContractMonth;
                            cloned.ContractInformation.OptionRight = position.Contract.Right;
                            cloned.ContractInformation.OptionStrike = position.Contract.Strike;
                            cloned.Id = localTrade.Symbol + "_OPT";
                            Instruments.TryAdd(cloned.Id, cloned);
                            localTrade.Instrument = cloned;
                        }
                        // Metadata is looked up using the new trade, whose Id was built from the
                        // contract fields and account above.
                        localTrade.InitiatorStrategyId = Database.GetTradeInitiatorStrategyFromDB(localTrade);
                        localTrade.InitiatorSubStrategyType = Database.GetTradeInitiatorSubStrategyFromDB(localTrade);
                        localTrade.ExecutionDate = Database.GetTradeDateFromDB(localTrade);
                        localTrade.CustomStrategyProps = Database.GetCustomStrategyProps(localTrade);
                        localTrade.InitialStops = Database.GetTradeInitialCloses(localTrade, true, false);
                        localTrade.InitialTargets = Database.GetTradeInitialCloses(localTrade, false, true);
                        AppendTrades(localTrade);
                        if (relatedExecutor != null && InitialRequestDone)
                            relatedExecutor.OnPositionAdded(-1, position.Contract.Symbol, position.Position);
                        tradeAdded = true;
                    }
                }
                else
                {
                    // A zero position means the broker holds none, so an open local trade is
                    // removed; with no local trades nothing happens.
                    if (localTrades.Count >= 1)
                    {
                        foreach (var localTrade in localTrades)
                        {
                            if (tradeAdded)
                                break;
                            // A trade executed less than 5 seconds ago ends the whole loop with
                            // break, so the trades after it in the list are also left alone for
                            // this message.
                            if (localTrade.ExecutionDate.AddSeconds(5) > DateTime.Now)
                                break;
                            if (localTrade.State == TradeStates.Open)
                            {
                                // The 3-second pause runs while processingPosition is still set,
                                // so other position messages wait in the polling loop at the top
                                // until it finishes.
                                Thread.Sleep(3000);
                                RemoveTrades(localTrade);
                                if (relatedExecutor != null && InitialRequestDone)
                                    relatedExecutor.OnPositionClosed(-1, localTrade.Symbol, localTrade.Volume, position.AverageCost);
                                tradeAdded = true;
                            }
                        }
                    }
                }
                // Releasing the flag lets the next waiting call leave its polling loop.
                processingPosition = false;
            }
		}        
	}
}
