/*
 * Rebuilds an account's open trades from three private queries made in a fixed order. Nonzero
 * balances become non-margin trades, and open positions become margin trades merged by symbol and
 * side. Open orders then become pending limit trades, or stops and targets attached to trades
 * already collected. Everything gathers in the shared OpenTrades store under the account's
 * ExecutorId, then replaces account.AllTrades, fires trade events against the previous set and is
 * written to the log. HandleStops must run after positions and limit orders are loaded, because it
 * searches OpenTrades for the trade each stop belongs to.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;

namespace DordeRo.Domain.Brokers.APIConnectors {
	public static partial class APIConnector {

		public partial class Kraken : BrokerAPI, IMsgSubscriber {

			/// <summary>
			/// Returns an empty string on success and also when any query comes back null, but
			/// returns the error text when the positions or orders query reports errors. Each of
			/// these early returns clears this executor's OpenTrades first, so a failed sync leaves
			/// account.AllTrades unchanged. A trade whose Id is in ClosedTradesIds gets
			/// CloseButtonEnabled set to false.
			/// </summary>
			public async override Task<string> GetTrades(ExecutorAccount account, List<Instrument> additionalInsturments) {
				// Keyed by the trade Id as a string; TryAdd keeps the first trade when two share
				// an Id.
				ConcurrentDictionary<string, ITrade> syncTrades = new ConcurrentDictionary<string, ITrade>();

				const string api = "private/Balance";
				string requestUrl = string.Format("{0}/{1}",APIRoot, api);
				var json = QueryPrivate(account.ExecutorId, requestUrl);
				if(json == null) {
					OpenTrades.Clear(account.ExecutorId);
					return string.Empty;
				};

				// The cast to JArray is used directly below through error.Count.
				var error = Common.JSONSafeJToken(json, "error") as JArray;
				var result = Common.JSONSafeJToken(json, "result") as JObject;

				// Balances under these two keys or under "Z" plus BaseCurrency are skipped, as are
				// zero balances. Every other balance becomes an open non-margin trade whose Id is
				// the balance key.
				var supportedBaseCurrs = new List<string>() { "ZEUR", "ZUSD"};

				// A balance error is only logged; unlike the later two queries, the method goes on
				// to positions.
				if(error.Count > 0) {
					this.LogMessenger.AppendError(error.ToString());
				} else {
					foreach (var position in result) {
						if (!supportedBaseCurrs.Contains(position.Key) 
							&& position.Key != "Z" + BaseCurrency 
							&& double.Parse(position.Value.ToString()) != 0
							) {
							ExecutorTrade trade = new ExecutorTrade();
							trade.Id = position.Key;
							trade.Symbol = position.Key;
							trade.Volume = double.Parse(position.Value.ToString());
							trade.State = TradeStates.Open;
							trade.IsMargin = false;
							trade.AccountId = account.AccId;
							trade.InitialOrderId = "";
							if (ClosedTradesIds.Contains(trade.Id)) {
								trade.CloseButtonEnabled = false;
							}


							// Zero balances never get here, so Side is always set: a positive
							// balance is Long and a negative one is Short.
							if (trade.Volume > 0) {
								trade.Side = TradeSides.Long;
							}

							if (trade.Volume < 0) {
								trade.Side = TradeSides.Short;
							}

							trade.Instrument = GetInstrumentForNonMarginTrade(trade);
							// A balance with no pair against the base currency is left out, as a
							// position with no single instrument is below.
							if (trade.Instrument == null) {
								LogMessenger.AppendSilentWarning("Found no instrument for " + trade.Symbol);
								continue;
							}
							// Symbol moves from the balance key to the instrument symbol, while Id
							// keeps the balance key.
							trade.Symbol = trade.Instrument.Symbol;

							trade = LoadTradePropsFromDB(trade);
							OpenTrades.Add(account.ExecutorId, trade);
						}
					}
				}

				// Sent as extra arguments with the positions query.
				string args = "&docalcs=true";
				const string api2 = "private/OpenPositions";
				 requestUrl =string.Format("{0}/{1}", APIRoot, api2);
				 json = QueryPrivate(account.ExecutorId, requestUrl, args);

				if(json == null) {
					OpenTrades.Clear(account.ExecutorId);
					return string.Empty;
				}

				error = Common.JSONSafeJToken(json, "error") as JArray;
				var results = Common.JSONSafeJToken(json, "result") as JObject;
				if(error.Count > 0 ||results==null) {
					OpenTrades.Clear(account.ExecutorId);
					if (error.Count > 0)
					{
						this.LogMessenger.AppendError(error.ToString());
						return error.ToString();
					}
					return "Kraken API failed returning open positions list";
					
				}

				// Each position becomes a margin trade whose Id is the position key and whose side
				// is Short only for type "sell".
				foreach (var position in results) {
					JToken trade = position.Value;

					ExecutorTrade newTrade = new ExecutorTrade();

					newTrade.Id = position.Key;
					newTrade.Symbol = Common.JSONSafeString(trade, "pair");
					newTrade.Volume = double.Parse(trade["vol"].ToString());
					newTrade.Side = Common.JSONSafeString(trade, "type") == "sell" ? TradeSides.Short : TradeSides.Long;
					newTrade.IsMargin = true;
					newTrade.InitialOrderId = Common.JSONSafeString(trade, "ordertxid");
					newTrade.AccountId = account.AccId;


					if (ClosedTradesIds.Contains(newTrade.Id)) {
						newTrade.CloseButtonEnabled = false;
					}


					// Instruments whose symbol ends in ".d" are ignored. A position is kept only
					// when exactly one instrument matches; with zero or several, it is logged and
					// dropped.
					var sameSymbolInstruments = Assets.Where(x => x.Symbol == newTrade.Symbol
					&& !x.Symbol.EndsWith(".d")
					).ToList();

					if (sameSymbolInstruments.Count == 1) {
						newTrade.Instrument = sameSymbolInstruments.First();
						newTrade = LoadTradePropsFromDB(newTrade);

						// Check for item with same symbol and side
						var sameSymTradeSameSide = OpenTrades.GetTrade(account.ExecutorId, newTrade.Symbol, newTrade.Side);
						// Check for item same symbol opposite side
						var opositeSite = newTrade.Side == TradeSides.Long ? TradeSides.Short : TradeSides.Long;
						var sameSymTradeOpositeSide = OpenTrades.GetTrade(account.ExecutorId, newTrade.Symbol, opositeSite);
						// Positions on one symbol fold into a single trade. For example, a stored
						// long of 1 (order A) plus a new long of 0.5 (order B) becomes 1.5 with
						// InitialOrderId "A;B", while a new short of 0.4 against that long would
						// lower it to 1.1. The Id check stops a trade from merging with itself.
						if (sameSymTradeSameSide != null && !sameSymTradeSameSide.Id.ToString().Equals(newTrade.Id.ToString())) {
							// Comulate volume in the case of same side
							sameSymTradeSameSide.Volume += newTrade.Volume;
							sameSymTradeSameSide.InitialOrderId += ";" + newTrade.InitialOrderId;
						} else if (sameSymTradeOpositeSide != null && !sameSymTradeOpositeSide.Id.ToString().Equals(newTrade.Id.ToString())) {

							// Decrease volume
							sameSymTradeOpositeSide.Volume -= newTrade.Volume;
							sameSymTradeOpositeSide.InitialOrderId += ";" + newTrade.InitialOrderId;
						}

						// no same symbol trade found
						if (sameSymTradeSameSide == null && sameSymTradeOpositeSide == null) {
							// A position is added only when no trade on either side of its symbol
							// is stored; otherwise it lives on only through the merge above.
							OpenTrades.Add(account.ExecutorId, newTrade);
						}

					} else {
						LogMessenger.AppendSilentWarning("Found " + sameSymbolInstruments.Count + " instruments with same quote and currency for " + newTrade.Symbol);
					}
				}

				// Get stops and limit orders

				args = "&trades=true";

				// Open orders, sent with the extra argument "&trades=true".
				const string api3 = "private/OpenOrders";
				 requestUrl = string.Format("{0}/{1}", APIRoot, api3);
				 json = QueryPrivate(account.ExecutorId, requestUrl, args);

				if(json == null) {
					OpenTrades.Clear(account.ExecutorId);
					return string.Empty;
				}

				error = Common.JSONSafeJToken(json, "error") as JArray;
				var tradesResult = Common.JSONSafeJToken(json, "result");
				// Open orders sit under result.open.
				var trades = Common.JSONSafeJToken(tradesResult, "open") as JObject;

				if (error.Count > 0) {
					OpenTrades.Clear(account.ExecutorId);
					this.LogMessenger.AppendError(error.ToString());
					return error.ToString();
				}

				// Orders are sorted by descr.ordertype into five lists; any other order type is
				// ignored. Stops and targets are further split by whether refid is non-empty.
				List<KeyValuePair<string, JToken>> limitTrades = new List<KeyValuePair<string, JToken>>();

				List<KeyValuePair<string, JToken>> stopTradesWithRefId = new List<KeyValuePair<string, JToken>>();

				List<KeyValuePair<string, JToken>> stopTradesWithoutRefId = new List<KeyValuePair<string, JToken>>();

				// Take profit
				List<KeyValuePair<string, JToken>> targetTradesWithRefId = new List<KeyValuePair<string, JToken>>();

				List<KeyValuePair<string, JToken>> targetTradesWithoutRefId = new List<KeyValuePair<string, JToken>>();

				foreach (var trade in trades) {
					JToken description = trade.Value["descr"];

					string orderType = Common.JSONSafeString(description, "ordertype");
					switch (orderType) {
						case "limit":
							limitTrades.Add(trade);
							break;
						case "stop-loss":
							if (trade.Value["refid"].ToString().Length > 0) {
								stopTradesWithRefId.Add(trade);
							} else {
								stopTradesWithoutRefId.Add(trade);
							}
							break;
						case "take-profit":
							if (trade.Value["refid"].ToString().Length > 0) {
								targetTradesWithRefId.Add(trade);
							} else {
								targetTradesWithoutRefId.Add(trade);
							}
							break;
					}
				}

				// Each limit order becomes a pending trade whose LimitEntryPrice is the order
				// price.
				foreach (var trade in limitTrades) {

					JToken description = trade.Value["descr"];

					string symbol = Common.JSONSafeString(description, "pair");
					string side = Common.JSONSafeString(description, "type");
					string close = Common.JSONSafeString(description, "close");
					double price = double.Parse(Common.JSONSafeString(description, "price"));
					double volume = double.Parse(trade.Value["vol"].ToString());
					string orderType = Common.JSONSafeString(description, "ordertype");
					string leverage = Common.JSONSafeString(description, "leverage");
					// Any leverage other than "none" marks the order as margin.
					bool marginTrade = leverage != "none";

					ExecutorTrade newTrade = new ExecutorTrade();
					newTrade.LimitEntryPrice = price;
					newTrade.Volume = volume;
					newTrade.Id = trade.Key;
					newTrade.Side = side == "buy" ? TradeSides.Long : side == "sell" ? TradeSides.Short : TradeSides.Undefined;

					// SingleOrDefault throws when two assets share an InnerSymbol. When none
					// matches, a margin order tries the fallback, and an order still without an
					// instrument is left out, as a position with no single instrument is above.
					newTrade.Instrument= Assets.SingleOrDefault(x => x.InnerSymbol == symbol);
					newTrade.State = TradeStates.PendingExecution;
					newTrade.IsMargin = marginTrade;
					if (newTrade.Instrument == null && newTrade.IsMargin) {
						newTrade.Instrument = GetInstrumentForNonMarginTrade(newTrade);
					}
					if (newTrade.Instrument == null) {
						LogMessenger.AppendSilentWarning("Found no instrument for " + symbol);
						continue;
					}
					newTrade.Symbol = newTrade.Instrument.Symbol;
					newTrade.AccountId = account.AccId;
					newTrade = LoadTradePropsFromDB(newTrade);
					newTrade.InitialOrderId = "";
					if (ClosedTradesIds.Contains(newTrade.Id)) {
						newTrade.CloseButtonEnabled = false;
					}

					// 1. Check for TP
					if (close.Length > 0 && close.Contains("take profit")) {
						double closePrice = double.Parse(close.Split(' ').Last());
						LimitClose target = new LimitClose(closePrice, volume);
						target.Id = DateTime.Now.Ticks.ToString();
						newTrade.AddTarget(target);
					}

					// 2. Check for Stop
					if (close.Length > 0 && close.Contains("stop loss")) {
						double closePrice = double.Parse(close.Split(' ').Last());
						LimitClose stop = new LimitClose(closePrice, volume);
						stop.Id = DateTime.Now.Ticks.ToString();
						newTrade.AddStop(stop);
					}

					OpenTrades.Add(account.ExecutorId, newTrade);

				}

				// Stops carrying a refid are matched before those without one, so they get first
				// claim on a trade's volume not yet covered by stops.
				HandleStops(stopTradesWithRefId, account);
				HandleStops(stopTradesWithoutRefId, account);

				HandleTargets(targetTradesWithRefId, account);
				HandleTargets(targetTradesWithoutRefId, account);

				// Snapshot of the trades from the previous sync, taken before AllTrades is
				// replaced below. Each one is cast to ExecutorTrade.
				var previousTrades = account.AllTrades.Select(x => x.Value).ToList().ConvertAll(x => (ExecutorTrade)x);
				// The first call only clears FirstRun and fires no events; accounts whose
				// ExecutorId starts with "fake" never fire events.
				if (FirstRun==false  && !account.ExecutorId.StartsWith("fake")) {
					TriggerEvents(OpenTrades.GetTrades(account.ExecutorId), previousTrades);
				} else {
					FirstRun = false;
				}

				foreach (var trade in OpenTrades.GetTrades(account.ExecutorId)) {
					syncTrades.TryAdd(trade.Id.ToString(), trade);
				}

				// Entries absent from this sync are removed and the rest are overwritten, so
				// AllTrades ends up equal to syncTrades; an empty sync empties it.
				var tradesToRemove = account.AllTrades.Where(x => !syncTrades.Any(y => y.Key == x.Key)).Select(x => x.Key).ToList();
				ITrade on;
				foreach (var trade in tradesToRemove) {
					account.AllTrades.TryRemove(trade, out on);
				}

				foreach (var trade in syncTrades) {
					account.AllTrades.AddOrUpdate(trade.Key, trade.Value, (key, oldValue) => trade.Value);
				}

				string msg = string.Empty;
				foreach (ExecutorTrade trade in OpenTrades.GetTrades(account.ExecutorId)) {
					// Stops and targets close the trade, so they are shown on the side opposite to
					// the trade.
					string stopSide =  trade.Side == TradeSides.Long ? "sell" : "buy";
					msg += "Symbol: " + trade.Symbol + "\r\n";
					msg += "Side: " + trade.Side + "\r\n";
					msg += string.Format("Volume: {0}", trade.Volume) + "\r\n";
					// The leverage shown is the instrument's MaxBuyLeverage, whichever side the
					// trade is on.
					msg += "Leverage: " + trade.Instrument.MaxBuyLeverage + ":1\r\n";

					if (trade.StopOrders.Count() > 0) {
						foreach (var stop in trade.StopOrders)
							msg += "Stop: " + stopSide + " " + stop.CloseVolume + " " + trade.Symbol + " @ " + stop.ClosePrice + "\r\n";
					}

					if (trade.TargetOrders.Count() > 0) {
						foreach (var target in trade.TargetOrders)
							msg += "Target: " + stopSide + " " + target.CloseVolume + " " + trade.Symbol + " @ " + target.ClosePrice + "\r\n";
					}

					msg += Environment.NewLine;
				}

				if (!string.IsNullOrEmpty(msg)) {
					this.LogMessenger.AppendTrade("Open trades", msg);
				}



				// The store is cleared so the next call starts empty; the trades live on in
				// account.AllTrades.
				OpenTrades.Clear(account.ExecutorId);

				return string.Empty;
			}

			/// <summary>
			/// A stop order whose close text contains "stop loss" becomes its own pending trade,
			/// with a stop at the price parsed from that text. Any other stop order is attached to
			/// an existing trade in OpenTrades that matches its symbol and margin flag. When no
			/// such trade has room for it, the order becomes a pending trade with no stop attached.
			/// </summary>
			void HandleStops(List<KeyValuePair<string, JToken>> stopTrades,ExecutorAccount account) {
				foreach (var trade in stopTrades) {

					JToken description = trade.Value["descr"];

					string symbol = Common.JSONSafeString(description, "pair");
					string side = Common.JSONSafeString(description, "type");
					string close = Common.JSONSafeString(description, "close");
					double price = double.Parse(Common.JSONSafeString(description, "price"));
					double volume = double.Parse(trade.Value["vol"].ToString());
					string orderType = Common.JSONSafeString(description, "ordertype");
					string leverage = Common.JSONSafeString(description, "leverage");
					bool marginTrade = leverage != "none";
					string refId = trade.Value["refid"].ToString();

					if (close.Length > 0 && close.Contains("stop loss")) {
						ExecutorTrade newTrade = new ExecutorTrade();
						newTrade.LimitEntryPrice = price;
						newTrade.Volume = volume;
						newTrade.Id = trade.Key;
						newTrade.Side = side == "buy" ? TradeSides.Long : side == "sell" ? TradeSides.Short : TradeSides.Undefined;

						newTrade.Instrument = Assets.SingleOrDefault(x => x.InnerSymbol == symbol);
						newTrade.State = TradeStates.PendingExecution;
						newTrade.IsMargin = marginTrade;
						if (newTrade.Instrument == null && newTrade.IsMargin) {
							newTrade.Instrument = GetInstrumentForNonMarginTrade(newTrade);
						}
						if (newTrade.Instrument == null) {
							LogMessenger.AppendSilentWarning("Found no instrument for " + symbol);
							continue;
						}
						newTrade.Symbol = newTrade.Instrument.Symbol;
						newTrade.AccountId = account.AccId;
						newTrade = LoadTradePropsFromDB(newTrade);
						newTrade.InitialOrderId = "";
						if (ClosedTradesIds.Contains(newTrade.Id)) {
							newTrade.CloseButtonEnabled = false;
						}


						double closePrice = double.Parse(close.Split(' ').Last());
						LimitClose stop = new LimitClose(closePrice, volume);
						stop.Id = DateTime.Now.Ticks.ToString();
						newTrade.AddStop(stop);
						OpenTrades.Add(account.ExecutorId, newTrade);

					} else {
						// The lookup uses the order's pair string, not an instrument symbol.
						var trades = OpenTrades.GetSameSymbolTrades(account.ExecutorId, symbol, marginTrade);
						ExecutorTrade selectedTrade = null;

						if (refId.Length > 0) {
							// Contains also finds merged ids such as "A;B". Otherwise the single
							// open non-margin trade is used. SingleOrDefault throws when more than
							// one trade matches.
							selectedTrade = trades.SingleOrDefault(x => x.InitialOrderId.Contains(refId));
							if (selectedTrade == null) {
								selectedTrade = trades.SingleOrDefault(x => x.State == TradeStates.Open && !x.IsMargin);
							}

						} else {
							// With several candidates, the first trade whose volume not yet
							// covered by stops is at least the order volume is taken. For example,
							// a trade of 2 with stops of 1.5 leaves 0.5, which fits a stop of 0.5
							// but not 0.6. The decimal casts make that subtraction exact: with
							// doubles, 0.3 - 0.1 gives 0.19999999999999998.
							if (trades.Count > 1) {

								foreach (ExecutorTrade tr in trades) {
									double stopSum = tr.StopOrders.Sum(x => x.CloseVolume);
									decimal volDiff = (decimal)tr.Volume - (decimal)stopSum;

									if (tr.Volume > tr.StopOrders.Sum(x => x.CloseVolume)
										&& volDiff >= (decimal)volume
										) {

										selectedTrade = tr;
										break;

									}
								}
							} else {
								// With one candidate or none, the result is the single trade in
								// Open or PendingExecution state, or null.
								selectedTrade = trades.SingleOrDefault(x => x.State == TradeStates.Open || x.State == TradeStates.PendingExecution);

							}

						}




						bool tradeFound = false;
						// The volume check is repeated here because the refid path picks a trade
						// without checking it. The attached stop uses the order's own price and
						// takes the order key as its Id.
						if (selectedTrade != null) {
							double stopSum = selectedTrade.StopOrders.Sum(x => x.CloseVolume);
							decimal volDiff = (decimal)selectedTrade.Volume - (decimal)stopSum;

							if (selectedTrade.Volume > selectedTrade.StopOrders.Sum(x => x.CloseVolume)
								&& volDiff >= (decimal)volume
								) {

								LimitClose stop1 = new LimitClose(price, volume);
								stop1.Id = trade.Key;
								selectedTrade.AddStop(stop1);
								tradeFound = true;

							}

						}

						// if missing open trades create one based on stop order
						if (!tradeFound) {
							ExecutorTrade newTrade = new ExecutorTrade();

							newTrade.LimitEntryPrice = price;
							newTrade.Volume = volume;
							newTrade.Id = trade.Key;
							newTrade.InitialOrderId = trade.Key;
							newTrade.Side = side == "buy" ? TradeSides.Long : side == "sell" ? TradeSides.Short : TradeSides.Undefined;

							newTrade.Instrument = Assets.SingleOrDefault(x => x.InnerSymbol == symbol);
							newTrade.State = TradeStates.PendingExecution;
							newTrade.IsMargin = marginTrade;
							if (newTrade.Instrument == null && newTrade.IsMargin) {
								newTrade.Instrument = GetInstrumentForNonMarginTrade(newTrade);
							}
							if (newTrade.Instrument == null) {
								LogMessenger.AppendSilentWarning("Found no instrument for " + symbol);
								continue;
							}
							newTrade.Symbol = newTrade.Instrument.Symbol;
							newTrade.AccountId = account.AccId;
							newTrade.InitialOrderId = "";
							newTrade = LoadTradePropsFromDB(newTrade);

							if (ClosedTradesIds.Contains(newTrade.Id)) {
								newTrade.CloseButtonEnabled = false;
							}

							OpenTrades.Add(account.ExecutorId, newTrade);
						}

					}

				}
			}

		}

	}
}
