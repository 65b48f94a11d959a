using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers;
using Instrument = DordeRo.Domain.Brokers.UnifiedData.Instrument;
using Thread = System.Threading.Thread;
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;

namespace DordeRo.Domain.Brokers.APIConnectors
{
	public static partial class APIConnector
	{
		public partial class InteractiveBrokers : BrokerAPI
		{
			/// <summary>
			/// Matches an incoming open-order message to the account's tracked trades. The order is
			/// treated as a stop or target of an existing trade, as a new pending entry trade, or
			/// is parked in orphanTrades. It returns true when the message is fully settled here (a
			/// market order, a closed stop or target, or a processed cancellation); otherwise it
			/// returns updateDatabase.
			/// </summary>
			private bool HandleOpenOrder(OpenOrderMessage message)
			{
					
				// Stays null unless an executor of the order's account lists the symbol in
				// Portfolio.Instruments or AdditionalInstruments; while null, nothing below runs
				// and the method returns false.
				Executor executorUpToDate = null;
				var executorsList = GetExecutorsByAccountId(message.Order.Account);
				// appendTrade makes the order a new tracked trade, appendSilentTrade stores the
				// raw message in orphanTrades, and updateDatabase becomes the return value.
				bool appendTrade = (false);
				bool appendSilentTrade = false;
				bool updateDatabase = (false);

				LogMessenger.AppendSilentBroker($"Open order message received: {message.Order.Action} {message.Order.TotalQuantity} shares of {message.Contract.Symbol}. Order state: {message.OrderState} Order Id: {message.OrderId}");

				// A sole executor must still hold the symbol; with several executors the list is
				// filtered and the first match wins, so the order returned by
				// GetExecutorsByAccountId decides ties.
				if (executorsList.Count == 1 && (executorsList.First().Portfolio.Instruments.Any(y => y.Symbol == message.Contract.Symbol) || executorsList.First().AdditionalInstruments.Any(y => y.Symbol == message.Contract.Symbol)))
                {
					executorUpToDate = executorsList.First();
				}
				else if (executorsList.Count > 1)
                {
					executorsList = executorsList.Where(x => x.Portfolio.Instruments.Any(y => y.Symbol == message.Contract.Symbol) || x.AdditionalInstruments.Any(z => z.Symbol == message.Contract.Symbol)).ToList();
					if (executorsList.Count > 0)
                    {
						executorUpToDate = executorsList.First();
					}
				}

				if (executorUpToDate != null && executorUpToDate.ExecutorAccount.AllTrades != null)
				{ 
					// Market orders return true before any matching, so nothing about them is
					// recorded.
					if (message.Order.OrderType == "MKT")
                    {
						return true;
                    }
					// Candidates are the tracked trades of this order's account on the same symbol
					// and security type.
					List<ExecutorTrade> executorsPendingOpenedTrades = trades.Values.Where(x =>x.Symbol == message.Contract.Symbol && x.Instrument.ContractInformation.Type == message.Contract.SecType && x.AccountId == message.Order.Account).ToList();
					// Any action other than "SELL", such as "BUY", is taken as Long.
					TradeSides orderSide = message.Order.Action == "SELL" ? TradeSides.Short : TradeSides.Long;
					ExecutorTrade trade = null;

					// A child order is matched to its parent trade by comparing ids as strings, so
					// ParentId 1201 matches a trade whose Id prints as "1201". If there is no such
					// parent, it falls back to the open trade on the opposite side.
					if (message.Order.ParentId != 0)
                    {
						// Until the initial request is done, child orders are not matched and go
						// straight to orphanTrades.
						if (InitialRequestDone)
                        {
							trade = executorsPendingOpenedTrades.SingleOrDefault(x => x.Id.ToString() == message.Order.ParentId.ToString());
							if (trade == null)
							{
								// SingleOrDefault throws InvalidOperationException if more than
								// one open opposite-side trade exists for the symbol and account.
								trade = executorsPendingOpenedTrades.SingleOrDefault(x => x.State == TradeStates.Open && x.Side != orderSide); ;
							}
							if (trade == null)
							{
								appendSilentTrade = true;
							}
						}
						else
                        {
							appendSilentTrade = true;
						}

					}
					else
                    {
						// Without a parent, an open opposite-side trade means this order closes
						// it; if there is none, the order is treated as a new entry.
						trade = executorsPendingOpenedTrades.SingleOrDefault(x => x.State == TradeStates.Open && x.Side != orderSide);
						if (trade == null)
                        {
							appendTrade = true;
                        }
					}

					if (trade != null)
					{
						if (message.OrderState.Status == "Filled")
						{
							// The logged price is LmtPrice for limit orders and AuxPrice, the
							// trigger price, for every other order type.
							Database.LogTargetStopExecution(trade, message.OrderId, message.Order.OrderType == "LMT" ? message.Order.LmtPrice : message.Order.AuxPrice);
						}
						// The order id is removed from both the stop and target lists because
						// either list may hold it. Once persisted, the message is settled.
						if (message.OrderState.Status == "PendingCancel" || message.OrderState.Status == "Canceled" || message.OrderState.Status == "Cancelled" || message.OrderState.Status == "ApiCancelled" || message.OrderState.Status == "Filled" || message.OrderState.Status == "Inactive")
						{
							trade.RemoveStopById(message.OrderId);
							trade.RemoveTargetById(message.OrderId);

							Database.UpdateTrade(trade, message.Order.Account);
							return true;
						}

						switch (message.Order.OrderType)
                        {
							case "STP":
								if (!trade.StopOrders.Any(x => (int)x.Id == message.OrderId))
                                {
									// A new stop is accepted only if it fits the uncovered volume.
									// For example, with Volume 100 and TotalStopVolume 60, a
									// 40-share stop is added, while a 50-share stop goes to
									// orphanTrades.
									if (!trade.IsVolumeCoveredByStops && trade.Volume - trade.TotalStopVolume >= message.Order.TotalQuantity)
									{
										LimitClose addedStop = new LimitClose(message.Order.OrderId, message.Order.AuxPrice, message.Order.TotalQuantity, message.Order.OcaGroup);
										addedStop.ParentId = message.Order.ParentId;
										trade.AddStop(addedStop);
										Database.UpdateTrade(trade, message.Order.Account);
										updateDatabase = true;
									}
									else
                                    {
										appendSilentTrade = true;
									}
								}
								else
                                {
									// A known stop id means the order was modified, so its price
									// and quantity are overwritten from the message.
									LimitClose stop = trade.StopOrders.SingleOrDefault(x => (int)x.Id == message.OrderId);
									stop.ClosePrice = message.Order.AuxPrice;
									stop.CloseVolume = message.Order.TotalQuantity;
									Database.UpdateTrade(trade, message.Order.Account);
									updateDatabase = true;
								}
								break;
							case "LMT":
								if (!trade.TargetOrders.Any(x => (int)x.Id == message.OrderId))
								{
									// A target must be on the side opposite the trade, so a Long
									// trade needs a SELL order, and it must fit the uncovered
									// volume the same way stops do.
									if ((trade.Side == TradeSides.Short ? TradeSides.Long : TradeSides.Short) == orderSide && !trade.IsVolumeCoveredByTargets && trade.Volume - trade.TotalTargetVolume >= message.Order.TotalQuantity)
									{
										LimitClose addedTarget = new LimitClose(message.Order.OrderId, message.Order.LmtPrice, message.Order.TotalQuantity, message.Order.OcaGroup);
										addedTarget.ParentId = message.Order.ParentId;
										trade.AddTarget(addedTarget);
										Database.UpdateTrade(trade, message.Order.Account);
										updateDatabase = true;
									}
									else
                                    {
										// A rejected limit order without a parent is taken as a
										// new entry trade; one with a parent is parked as an
										// orphan.
										if (message.Order.ParentId == 0)
                                        {
											appendTrade = true;
                                        }
										else
										{
											appendSilentTrade = true;
										}
									}
								}
								else
                                {
									// A known target id is refreshed in place, just as a known
									// stop is.
									LimitClose target = trade.TargetOrders.SingleOrDefault(x => (int)x.Id == message.OrderId);
									target.ClosePrice = message.Order.LmtPrice;
									target.CloseVolume = message.Order.TotalQuantity;
									Database.UpdateTrade(trade, message.Order.Account);
									updateDatabase = true;
								}
								break;
							default:
								break;
						}
					}
					else
					{
						// With no matching trade, a cancellation may concern a pending entry that
						// is itself tracked as a trade whose Id equals the OrderId. That trade is
						// marked Canceled and removed, and the method returns true whether or not
						// it was found.
						if (message.OrderState.Status == "PendingCancel" || message.OrderState.Status == "Canceled" || message.OrderState.Status == "Cancelled" || message.OrderState.Status == "ApiCancelled")
						{
							var tr = trades.SingleOrDefault(x => x.Value.Id != null && x.Value.Id.ToString() == message.Order.OrderId.ToString()).Value;
							if (tr != null)
							{
								LogMessenger.AppendInfo("\r\nCanceled order ID: " + message.Order.OrderId.ToString() + " " + message.Order.Action + " " + message.Order.TotalQuantity.ToString() + " " + message.Contract.Symbol + "\r\n");
								tr.State = TradeStates.Canceled;
								RemoveTrades(tr);
							}
							return true;
						}
					}

					// A new trade is created only when the status is not one of the listed final
					// states.
					if (appendTrade && (!(message.OrderState.Status == "PendingCancel") && !(message.OrderState.Status == "Canceled") && !(message.OrderState.Status == "ApiCancelled") && !(message.OrderState.Status == "Filled") && !(message.OrderState.Status == "Inactive")))
					{
						LogMessenger.AppendSilentBroker($"New limit trade. Msg status {message.OrderState.Status} {message.Contract.Symbol} {message.Contract.SecType} {message.Order.TotalQuantity} shares @ {message.Order.LmtPrice} parent id {message.Order.ParentId.ToString()}");
						ExecutorTrade newTrade = new ExecutorTrade();
						newTrade.Id = message.Order.OrderId;
						newTrade.Symbol = message.Contract.Symbol;
						// Quantities and the limit price are stored as absolute values; the
						// direction is carried only by Side.
						newTrade.InitialTradeSize = Math.Abs(message.Order.TotalQuantity);
						newTrade.State = TradeStates.PendingExecution;
						newTrade.Volume = Math.Abs(message.Order.TotalQuantity);
						newTrade.LimitEntryPrice = Math.Abs(message.Order.LmtPrice);
						newTrade.AccountId = message.Order.Account;
						newTrade.Side = orderSide;
						// The instrument is looked up first in the executor's portfolio, then in
						// its additional instruments, then in the global Instruments map. For
						// options, the global lookup also requires the strike, expiry and right to
						// match.
						newTrade.Instrument = executorUpToDate.Portfolio.Instruments.SingleOrDefault(x => x.Symbol == message.Contract.Symbol && x.ContractInformation.Type == message.Contract.SecType);
						if (newTrade.Instrument == null)
						{
							newTrade.Instrument = executorUpToDate.AdditionalInstruments.SingleOrDefault(x => x.Symbol == message.Contract.Symbol && x.ContractInformation.Type == message.Contract.SecType);
						}
						if (newTrade.Instrument == null)
						{
							newTrade.Instrument = Instruments.SingleOrDefault(x => x.Value.Symbol == message.Contract.Symbol && x.Value.ContractInformation.Type == message.Contract.SecType && (message.Contract.SecType != "OPT" || (x.Value.ContractInformation.OptionStrike == message.Contract.Strike && x.Value.ContractInformation.OptionExpirationDate == message.Contract.LastTradeDateOrContractMonth && x.Value.ContractInformation.OptionRight == message.Contract.Right))).Value;
						}
						// If no option instrument is known, an instrument with the same symbol is
						// cloned and given the option's contract fields, then registered under
						// Symbol + "_OPT". TryAdd keeps any existing entry under that key, but the
						// trade still uses the new clone.
						if (message.Contract.SecType == "OPT" && newTrade.Instrument == null)
						{
							Instrument parentInstrument = Instruments.SingleOrDefault(x => x.Value.Symbol == message.Contract.Symbol).Value;
							Instrument optioneInstrument = parentInstrument.Clone();
							optioneInstrument.ContractInformation.Type = message.Contract.SecType;
							optioneInstrument.ContractInformation.OptionExpirationDate = message.Contract.LastTradeDateOrContractMonth;
							optioneInstrument.ContractInformation.OptionRight = message.Contract.Right;
							optioneInstrument.ContractInformation.OptionStrike = message.Contract.Strike;
							optioneInstrument.Id = newTrade.Symbol + "_OPT";
							Instruments.TryAdd(optioneInstrument.Id, optioneInstrument);
							newTrade.Instrument = optioneInstrument;
						}
						// Strategy, sub-strategy, execution date, custom properties and initial
						// stops and targets are all read back from the database for this trade's
						// id.
						newTrade.InitiatorStrategyId = Database.GetTradeInitiatorStrategyFromDB(newTrade);
						newTrade.InitiatorSubStrategyType = Database.GetTradeInitiatorSubStrategyFromDB(newTrade);
						newTrade.ExecutionDate = Database.GetTradeDateFromDB(newTrade);
						newTrade.CustomStrategyProps = Database.GetCustomStrategyProps(newTrade);

						newTrade.InitialStops = Database.GetTradeInitialCloses(newTrade, true, false);
						newTrade.InitialTargets = Database.GetTradeInitialCloses(newTrade, false, true);

						AppendTrades(newTrade);
						updateDatabase = true;
					}

					else if (appendSilentTrade)
					{
						// Orphans are keyed by fresh Guids, so this OrderId check is what keeps
						// repeated messages for the same order from being stored twice.
						if (!orphanTrades.Values.Any(x => x.OrderId == message.OrderId))
						{
							orphanTrades.TryAdd(Guid.NewGuid().ToString(), message);
						}
					}
					
				}
				return updateDatabase;
			}

			private void OnContractDetails(ContractDetailsMessage message)
			{
                // Replies whose RequestId matches no pending request are ignored.
                ContractDetailsRequest contractDetailsRequestEntry = ContractDetailsRequests.SingleOrDefault(x => x.ReqId.Equals(message.RequestId));
				if (contractDetailsRequestEntry != null)
				{
					// Each details reply adds one contract to the request, so a single request can
					// collect several contracts, for example several option expirations. Symbol,
					// currency, type, exchange, local symbol and right come from the original
					// request; expiry, strike and multiplier come from the reply.
					IBApi.Contract contract = new IBApi.Contract();
					contract.Symbol = contractDetailsRequestEntry.InitialContract.Symbol;
					contract.Currency = contractDetailsRequestEntry.InitialContract.Currency;
					contract.SecType = contractDetailsRequestEntry.InitialContract.SecType;
					contract.Exchange = contractDetailsRequestEntry.InitialContract.Exchange;
					// PrimaryExch is filled with the same Exchange value as the original request.
					contract.PrimaryExch = contractDetailsRequestEntry.InitialContract.Exchange;
					contract.LocalSymbol = contractDetailsRequestEntry.InitialContract.LocalSymbol;
					contract.Right = contractDetailsRequestEntry.InitialContract.Right;
					contract.LastTradeDateOrContractMonth = message.ContractDetails.Summary.LastTradeDateOrContractMonth;
					contract.Strike = message.ContractDetails.Summary.Strike;
					contract.Multiplier = message.ContractDetails.Summary.Multiplier;
					contractDetailsRequestEntry.Contracts.Add(contract);
				}
			}

			private void OnContractDetailsFinished(int reqId)
			{
				ContractDetailsRequest contractDetailsRequestEntry = ContractDetailsRequests.SingleOrDefault(x => x.ReqId.Equals(reqId));
				if (contractDetailsRequestEntry != null)
				{
					// The request's Contracts list should be read only after this flag is set,
					// since the end notification follows all of its details replies.
					contractDetailsRequestEntry.ReceivalFinished = true;
				}
			}

		}
	}
}
