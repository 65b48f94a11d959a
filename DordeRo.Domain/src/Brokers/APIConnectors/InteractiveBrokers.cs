/*
 * Builds Interactive Brokers orders for a broker-neutral trade and sends them as one bracket. Each
 * entry method maps the Instrument to an IBApi Contract, or to the contract FillOptionContract
 * returns for options. It then creates a parent entry order with one child per target (limit) and
 * per stop (stop or trailing), and passes them to Client.PlaceBracketOrder. The trade record lives
 * in the shared submittedTrade field, which each entry call overwrites and returns in
 * PendingExecution. TakePlacedIds then receives that trade, the order list and the closes.
 * FullClose reverses a trade at market and cancels its closes by the Id held on each LimitClose,
 * so the entry must leave usable ids there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordeRo.Domain.Brokers.InteractiveBrokers;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using IBApi;
using Instrument = DordeRo.Domain.Brokers.UnifiedData.Instrument;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        #region Interactive Brokers
        //https://ibkb.interactivebrokers.com/article/2165
        //http://interactivebrokers.github.io/tws-api/order_submission.html
        public partial class InteractiveBrokers : BrokerAPI
        {
            #region Methods

            /// <summary>
            /// Opens a short position at market through the broker's Adaptive algo and attaches the
            /// given targets and stops as BUY child orders of one bracket. It returns the trade in
            /// PendingExecution state, with the ids its orders were placed under.
            /// </summary>
            public override async Task<ExecutorTrade> OrderMarketShort(ExecutorAccount account, Domain.Brokers.UnifiedData.Instrument instrument, double volume, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                // Price precision for every LmtPrice and AuxPrice in this call is 2 places, except
                // for CASH, which uses the instrument's PairDecimals. Any other type, OPT
                // included, keeps 2. For example, a CASH pair with PairDecimals 5 and a target of
                // 1.234567 is sent as 1.23457.
                int decimals = 2;

                if (instrument.ContractInformation.Type == "STK") //actually it is somewhat fine to just always use decimals = 2
                {
                    decimals = 2;
                }

                if (instrument.ContractInformation.Type == "CASH")
                {
                    decimals = instrument.PairDecimals;
                }

                // This is assigned to the shared field before any return. Even the option-lookup
                // failure path therefore returns a PendingExecution trade, and leaves it in the
                // field, with nothing placed at the broker.
                submittedTrade = new ExecutorTrade
                {
                    State = TradeStates.PendingExecution,
                    Instrument = instrument,
                    Volume = volume,
                    Side = TradeSides.Short
                };

                // The closes are attached before the option lookup so that the early-return trade
                // still lists them. The same lists are assigned again after the child loops, once
                // each LimitClose carries its Id.
                if (targets != null)
                    submittedTrade.TargetOrders = targets.ToList();

                if (stops != null)
                    submittedTrade.StopOrders = stops.ToList();

                // Orders use SMART routing, with the instrument's own exchange as PrimaryExch. For
                // OPT, FillOptionContract's result replaces this contract entirely.
                var contract = new Contract
                {
                    Symbol = instrument.Symbol,
                    Currency = instrument.ContractInformation.Currency,
                    SecType = instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = instrument.ContractInformation.Exchange,
                    LocalSymbol = instrument.ContractInformation.LocalSymbol
                };

                //NOTE: only 1 type of option contract is supported per trade

                //if type is Option use that to find best contract
                if (instrument.ContractInformation.Type == "OPT")
                {
                    // This is the only awaited step. A null result ends the call: the log reports
                    // the right, strike and expiry-day window from ContractInformation, and no
                    // order is sent.
                    contract = await FillOptionContract(instrument.ContractInformation);
                    if (contract == null)
                    {
                        LogMessenger.AppendInfo($"Could not find valid {instrument.Symbol} {instrument.ContractInformation.OptionRight} option contract with strike price {instrument.ContractInformation.OptionStrike} that expires in {instrument.ContractInformation.OptionExpirationDateRangeFrom}-{instrument.ContractInformation.OptionExpirationDateRangeTo} days" + "\r\n");
                        return submittedTrade;
                    }
                }

                var bracketOrder = new List<Order>();

                // This is the parent entry. OrderId 1 is the literal id that every child points at
                // through ParentId. Convert.ToInt32 rounds half to even, so a volume of 2.5 sends
                // 2 and 3.5 sends 4. A value beyond int range throws OverflowException before
                // anything is placed.
                var order = new Order()
                {
                    OrderId = 1,
                    Action = "SELL",
                    TotalQuantity = System.Convert.ToInt32(volume),
                    AlgoStrategy = "Adaptive",
                    AlgoParams = new List<TagValue>()
                    {
                        new TagValue("adaptivePriority", "Normal")
                    }
                };//Orders are MKT because of adaptive algos being used

                order.OrderType = "MKT";
                // The same account lookup is repeated for every child, so all legs of the bracket
                // book to one account.
                order.Account = GetAccountId(account.ExecutorId);

                // The parent goes first. The Transmit step below relies on the list order: parent,
                // then targets, then stops.
                bracketOrder.Add(order);

                if (targets != null)
                {
                    // Each target becomes a GTC BUY limit child that closes its own CloseVolume at
                    // ClosePrice. ClosePrice.Value throws InvalidOperationException when the
                    // nullable is empty, which aborts the whole call before PlaceBracketOrder.
                    foreach (var target in targets)
                    {
                        var orderTarget = new Order()
                        {
                            OrderId = 0,
                            Action = "BUY",
                            TotalQuantity = Convert.ToInt32(target.CloseVolume),
                            LmtPrice = Math.Round(target.ClosePrice.Value, decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };

                        // The close takes its order's id once the bracket is placed. FullClose
                        // later cancels by this Id.
                        target.Id = orderTarget.OrderId;
                        // ParentId is read from the parent as it stands now (1), so the link is
                        // fixed at build time.
                        orderTarget.ParentId = order.OrderId;
                        bracketOrder.Add(orderTarget);
                    }

                    submittedTrade.TargetOrders = targets.ToList();
                }

                if (stops != null)
                {
                    // Each stop becomes a BUY child with its trigger price in AuxPrice. Its
                    // OrderType is chosen next from useTrailingStop.
                    foreach (var stop in stops)
                    {
                        var orderStop = new Order()
                        {
                            OrderId = 0,
                            Action = "BUY",
                            TotalQuantity = Convert.ToInt32(stop.CloseVolume),
                            AuxPrice = Math.Round(stop.ClosePrice.Value, decimals),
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

                        // The LimitClose is tagged with the child's current OrderId, which is 0
                        // here. FullClose later cancels by stop.Id, so whatever this field holds
                        // after TakePlacedIds is what a close will try to cancel.
                        stop.Id = orderStop.OrderId;
                        orderStop.ParentId = order.OrderId;
                        bracketOrder.Add(orderStop);
                    }

                    submittedTrade.StopOrders = stops.ToList();
                }

                // This follows the IB API bracket pattern. Every leg is held with Transmit false,
                // and only the last one in the list is sent with Transmit true, so the parent and
                // its children reach the broker together and an entry cannot fill before its
                // closes exist. With a trailing stop, the flags are left as each Order was
                // constructed.
                if (!useTrailingStop)
                {
                    foreach (var o in bracketOrder)
                    {
                        o.Transmit = false;
                    }

                    // Count is at least 1 because the parent is always added, so this index is
                    // never out of range. With no targets or stops, the parent itself is
                    // transmitted.
                    bracketOrder[bracketOrder.Count - 1].Transmit = true;
                }

                // The whole list goes to the client in one call with one contract. TakePlacedIds
                // then receives the same Order objects, along with the trade and the caller's
                // original arrays.
                Client.PlaceBracketOrder(contract, bracketOrder);
                TakePlacedIds(submittedTrade, bracketOrder, targets, stops);

                return submittedTrade;
            }

            /// <summary>
            /// Opens a long position with a GTC limit entry at the given price and attaches SELL
            /// target and stop children.
            /// </summary>
            public override async Task<ExecutorTrade> OrderBuyLimit(ExecutorAccount account, Domain.Brokers.UnifiedData.Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                // The same precision rule applies as for the market short: anything but CASH
                // rounds to 2 places, so a limit of 101.2345 is sent as 101.23.
                int decimals = 2;

                if (instrument.ContractInformation.Type == "STK") //actually it is somewhat fine to just always use decimals = 2
                {
                    decimals = 2;
                }

                if (instrument.ContractInformation.Type == "CASH")
                {
                    decimals = instrument.PairDecimals;
                }

                // LimitEntryPrice keeps the caller's unrounded price. Only the Order below sees
                // the rounded value.
                submittedTrade = new ExecutorTrade
                {
                    State = TradeStates.PendingExecution,
                    Instrument = instrument,
                    Volume = volume,
                    LimitEntryPrice = price,
                    Side = TradeSides.Long
                };

                if (targets != null)
                    submittedTrade.TargetOrders = targets.ToList();

                if (stops != null)
                    submittedTrade.StopOrders = stops.ToList();

                var contract = new Contract
                {
                    Symbol = instrument.Symbol,
                    Currency = instrument.ContractInformation.Currency,
                    SecType = instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = instrument.ContractInformation.Exchange,
                    LocalSymbol = instrument.ContractInformation.LocalSymbol
                };

                //NOTE: only 1 type of option contract is supported per trade

                //if type is Option use that to find best contract
                if (instrument.ContractInformation.Type == "OPT")
                {
                    // For OPT, the contract comes from FillOptionContract. A null result logs the
                    // requested option and returns the pending trade with nothing placed.
                    contract = await FillOptionContract(instrument.ContractInformation);
                    if (contract == null)
                    {
                        LogMessenger.AppendInfo($"Could not find valid {instrument.Symbol} {instrument.ContractInformation.OptionRight} option contract with strike price {instrument.ContractInformation.OptionStrike} that expires in {instrument.ContractInformation.OptionExpirationDateRangeFrom}-{instrument.ContractInformation.OptionExpirationDateRangeTo} days" + "\r\n");
                        return submittedTrade;
                    }
                }

                var bracketOrder = new List<Order>();

                // The parent is a GTC BUY limit at the rounded price. Its OrderId of 1 is the
                // value every child copies into ParentId.
                var order = new Order()
                {
                    OrderId = 1,
                    Action = "BUY",
                    TotalQuantity = Convert.ToInt32(volume),
                    LmtPrice = Math.Round(price, decimals),
                    OrderType = "LMT",
                    Account = GetAccountId(account.ExecutorId),
                    Tif = "GTC"
                };

                // The trade Id becomes the parent's placed id after submission.
                submittedTrade.Id = order.OrderId;

                bracketOrder.Add(order);

                if (targets != null)
                {
                    // Targets close the long position with SELL limits. Each one carries its own
                    // CloseVolume, so several targets can split a position, for example volume 100
                    // with targets of 60 and 40.
                    foreach (var target in targets)
                    {
                        var orderTarget = new Order()
                        {
                            OrderId = 0,
                            Action = "SELL",
                            TotalQuantity = Convert.ToInt32(target.CloseVolume),
                            LmtPrice = Math.Round(target.ClosePrice.Value, decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };

                        target.Id = orderTarget.OrderId;
                        orderTarget.ParentId = order.OrderId;
                        bracketOrder.Add(orderTarget);
                    }

                    submittedTrade.TargetOrders = targets.ToList();
                }

                // Stops also SELL. useTrailingStop switches every stop in the call between TRAIL
                // and STP at once, not stop by stop.
                if (stops != null)
                {
                    foreach (var stop in stops)
                    {
                        var orderStop = new Order()
                        {
                            OrderId = 0,
                            Action = "SELL",
                            TotalQuantity = Convert.ToInt32(stop.CloseVolume),
                            AuxPrice = Math.Round(stop.ClosePrice.Value, decimals),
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

                // This uses the same transmit gating as the other entries. The send is carried by
                // the last stop, or the last target when there are no stops, or the parent when no
                // closes are given.
                if (!useTrailingStop)
                {
                    foreach (var o in bracketOrder)
                    {
                        o.Transmit = false;
                    }

                    bracketOrder[bracketOrder.Count - 1].Transmit = true;
                }

                // Placement and id handling match the market short: one bracket call, then
                // TakePlacedIds with the same list.
                Client.PlaceBracketOrder(contract, bracketOrder);
                TakePlacedIds(submittedTrade, bracketOrder, targets, stops);

                return submittedTrade;
            }

            /// <summary>
            /// Opens a short position with a GTC SELL limit entry at the given price. Its targets
            /// and stops are BUY children, built and transmitted as in the buy-limit path with the
            /// actions reversed.
            /// </summary>
            public override async Task<ExecutorTrade> OrderSellLimit(ExecutorAccount account, Domain.Brokers.UnifiedData.Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                // CASH pairs use PairDecimals, so a limit of 1.10004 with PairDecimals 4 goes out
                // as 1.1.
                int decimals = 2;

                if (instrument.ContractInformation.Type == "STK") //actually it is somewhat fine to just always use decimals = 2
                {
                    decimals = 2;
                }

                if (instrument.ContractInformation.Type == "CASH")
                {
                    decimals = instrument.PairDecimals;
                }

                // The side is Short with LimitEntryPrice set. As with the buy limit, the closes
                // are attached before the option lookup, so a failed lookup still returns them.
                submittedTrade = new ExecutorTrade
                {
                    State = TradeStates.PendingExecution,
                    Instrument = instrument,
                    Volume = volume,
                    LimitEntryPrice = price,
                    Side = TradeSides.Short
                };

                if (targets != null)
                    submittedTrade.TargetOrders = targets.ToList();

                if (stops != null)
                    submittedTrade.StopOrders = stops.ToList();

                var contract = new Contract
                {
                    Symbol = instrument.Symbol,
                    Currency = instrument.ContractInformation.Currency,
                    SecType = instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = instrument.ContractInformation.Exchange,
                    LocalSymbol = instrument.ContractInformation.LocalSymbol
                };

                //NOTE: only 1 type of option contract is supported per trade

                //if type is Option use that to find best contract
                if (instrument.ContractInformation.Type == "OPT")
                {
                    // A null option contract ends the call here, with the trade left pending and
                    // no order sent.
                    contract = await FillOptionContract(instrument.ContractInformation);
                    if (contract == null)
                    {
                        LogMessenger.AppendInfo($"Could not find valid {instrument.Symbol} {instrument.ContractInformation.OptionRight} option contract with strike price {instrument.ContractInformation.OptionStrike} that expires in {instrument.ContractInformation.OptionExpirationDateRangeFrom}-{instrument.ContractInformation.OptionExpirationDateRangeTo} days" + "\r\n");
                        return submittedTrade;
                    }
                }

                var bracketOrder = new List<Order>();

                // The parent is a SELL limit. Convert.ToInt32 rounds fractional sizes, so a volume
                // of 99.6 becomes 100 shares or units.
                var order = new Order()
                {
                    OrderId = 1,
                    Action = "SELL",
                    TotalQuantity = Convert.ToInt32(volume),
                    LmtPrice = Math.Round(price, decimals),
                    OrderType = "LMT",
                    Account = GetAccountId(account.ExecutorId),
                    Tif = "GTC"
                };

                // The trade takes the parent's build-time OrderId, which is 1.
                submittedTrade.Id = order.OrderId;

                bracketOrder.Add(order);

                if (targets != null)
                {
                    foreach (var target in targets)
                    {
                        // Each target buys back its CloseVolume at a limit, rounded with the same
                        // decimals as the entry.
                        var orderTarget = new Order()
                        {
                            OrderId = 0,
                            Action = "BUY",
                            TotalQuantity = Convert.ToInt32(target.CloseVolume),
                            LmtPrice = Math.Round(target.ClosePrice.Value, decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };

                        target.Id = orderTarget.OrderId;
                        orderTarget.ParentId = order.OrderId;
                        bracketOrder.Add(orderTarget);
                    }

                    submittedTrade.TargetOrders = targets.ToList();
                }

                if (stops != null)
                {
                    foreach (var stop in stops)
                    {
                        // Each stop child buys back at its AuxPrice trigger. A trailing stop
                        // carries the same rounded value in that field.
                        var orderStop = new Order()
                        {
                            OrderId = 0,
                            Action = "BUY",
                            TotalQuantity = Convert.ToInt32(stop.CloseVolume),
                            AuxPrice = Math.Round(stop.ClosePrice.Value, decimals),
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

                        stop.Id = orderStop.OrderId;
                        orderStop.ParentId = order.OrderId;
                        bracketOrder.Add(orderStop);
                    }

                    submittedTrade.StopOrders = stops.ToList();
                }

                // Transmit is false on all legs and true on the last only, unless trailing stops
                // are used.
                if (!useTrailingStop)
                {
                    foreach (var o in bracketOrder)
                    {
                        o.Transmit = false;
                    }

                    bracketOrder[bracketOrder.Count - 1].Transmit = true;
                }

                Client.PlaceBracketOrder(contract, bracketOrder);
                TakePlacedIds(submittedTrade, bracketOrder, targets, stops);

                return submittedTrade;
            }

            /// <summary>
            /// Opens a short position with a GTC SELL stop entry whose trigger price is sent in
            /// AuxPrice. BUY target and stop children follow the same bracket layout as the limit
            /// entries.
            /// </summary>
            public override async Task<ExecutorTrade> OrderSellStop(ExecutorAccount account, Domain.Brokers.UnifiedData.Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                int decimals = 2;

                if (instrument.ContractInformation.Type == "STK") //actually it is somewhat fine to just always use decimals = 2
                {
                    decimals = 2;
                }

                if (instrument.ContractInformation.Type == "CASH")
                {
                    decimals = instrument.PairDecimals;
                }

                // LimitEntryPrice holds the stop trigger here. Unlike the limit entries,
                // TargetOrders and StopOrders are assigned only after the child loops, so an
                // option-lookup failure returns a trade without the caller's closes attached.
                submittedTrade = new ExecutorTrade
                {
                    State = TradeStates.PendingExecution,
                    Instrument = instrument,
                    Volume = volume,
                    LimitEntryPrice = price,
                    Side = TradeSides.Short
                };

                var contract = new Contract
                {
                    Symbol = instrument.Symbol,
                    Currency = instrument.ContractInformation.Currency,
                    SecType = instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = instrument.ContractInformation.Exchange,
                    LocalSymbol = instrument.ContractInformation.LocalSymbol
                };

                //NOTE: only 1 type of option contract is supported per trade

                //if type is Option use that to find best contract
                if (instrument.ContractInformation.Type == "OPT")
                {
                    // A null option contract returns the bare pending trade, as in the other entry
                    // methods.
                    contract = await FillOptionContract(instrument.ContractInformation);
                    if (contract == null)
                    {
                        LogMessenger.AppendInfo($"Could not find valid {instrument.Symbol} {instrument.ContractInformation.OptionRight} option contract with strike price {instrument.ContractInformation.OptionStrike} that expires in {instrument.ContractInformation.OptionExpirationDateRangeFrom}-{instrument.ContractInformation.OptionExpirationDateRangeTo} days" + "\r\n");
                        return submittedTrade;
                    }
                }

                var bracketOrder = new List<Order>();

                // The stop entry has OrderType STP with the rounded trigger in AuxPrice and no
                // LmtPrice, so the broker turns it into a market order once the trigger trades.
                var order = new Order()
                {
                    OrderId = 1,
                    Action = "SELL",
                    TotalQuantity = Convert.ToInt32(volume),
                    AuxPrice = Math.Round(price, decimals),
                    OrderType = "STP",
                    Account = GetAccountId(account.ExecutorId),
                    Tif = "GTC"
                };

                // The trade Id is set to the parent's literal OrderId, 1, before placement.
                submittedTrade.Id = order.OrderId;

                bracketOrder.Add(order);

                if (targets != null)
                {
                    foreach (var target in targets)
                    {
                        // Targets are BUY limits that close the short. A null ClosePrice throws
                        // here, before any order is sent.
                        var orderTarget = new Order()
                        {
                            OrderId = 0,
                            Action = "BUY",
                            TotalQuantity = Convert.ToInt32(target.CloseVolume),
                            LmtPrice = Math.Round(target.ClosePrice.Value, decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };

                        target.Id = orderTarget.OrderId;
                        orderTarget.ParentId = order.OrderId;
                        bracketOrder.Add(orderTarget);
                    }

                    submittedTrade.TargetOrders = targets.ToList();
                }

                if (stops != null)
                {
                    foreach (var stop in stops)
                    {
                        var orderStop = new Order()
                        {
                            OrderId = 0,
                            Action = "BUY",
                            TotalQuantity = Convert.ToInt32(stop.CloseVolume),
                            AuxPrice = Math.Round(stop.ClosePrice.Value, decimals),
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

                        stop.Id = orderStop.OrderId;
                        orderStop.ParentId = order.OrderId;
                        bracketOrder.Add(orderStop);
                    }

                    submittedTrade.StopOrders = stops.ToList();
                }

                // For a single-leg call with no closes, the lone STP entry is the last element and
                // goes out transmitted.
                if (!useTrailingStop)
                {
                    foreach (var o in bracketOrder)
                    {
                        o.Transmit = false;
                    }

                    bracketOrder[bracketOrder.Count - 1].Transmit = true;
                }

                Client.PlaceBracketOrder(contract, bracketOrder);
                TakePlacedIds(submittedTrade, bracketOrder, targets, stops);

                return submittedTrade;
            }

            /// <summary>
            /// Opens a long position with a GTC BUY stop entry triggered at the given price. SELL
            /// target and stop children form the rest of the bracket.
            /// </summary>
            public override async Task<ExecutorTrade> OrderBuyStop(ExecutorAccount account, Domain.Brokers.UnifiedData.Instrument instrument, double volume, double price, LimitClose[] targets, LimitClose[] stops, bool useTrailingStop = false)
            {
                int decimals = 2;

                if (instrument.ContractInformation.Type == "STK") //actually it is somewhat fine to just always use decimals = 2
                {
                    decimals = 2;
                }

                if (instrument.ContractInformation.Type == "CASH")
                {
                    decimals = instrument.PairDecimals;
                }

                // Side is Long and LimitEntryPrice holds the stop trigger. The closes are attached
                // only after the child loops below.
                submittedTrade = new ExecutorTrade
                {
                    State = TradeStates.PendingExecution,
                    Instrument = instrument,
                    Volume = volume,
                    LimitEntryPrice = price,
                    Side = TradeSides.Long
                };

                var contract = new Contract
                {
                    Symbol = instrument.Symbol,
                    Currency = instrument.ContractInformation.Currency,
                    SecType = instrument.ContractInformation.Type,
                    Exchange = "SMART",
                    PrimaryExch = instrument.ContractInformation.Exchange,
                    LocalSymbol = instrument.ContractInformation.LocalSymbol
                };

                //NOTE: only 1 type of option contract is supported per trade

                //if type is Option use that to find best contract
                if (instrument.ContractInformation.Type == "OPT")
                {
                    contract = await FillOptionContract(instrument.ContractInformation);
                    if (contract == null)
                    {
                        LogMessenger.AppendInfo($"Could not find valid {instrument.Symbol} {instrument.ContractInformation.OptionRight} option contract with strike price {instrument.ContractInformation.OptionStrike} that expires in {instrument.ContractInformation.OptionExpirationDateRangeFrom}-{instrument.ContractInformation.OptionExpirationDateRangeTo} days" + "\r\n");
                        return submittedTrade;
                    }
                }

                var bracketOrder = new List<Order>();

                // A BUY STP parent: the rounded trigger goes in AuxPrice, so for STK a trigger of
                // 50.005 is rounded to 2 places before sending.
                var order = new Order()
                {
                    OrderId = 1,
                    Action = "BUY",
                    TotalQuantity = Convert.ToInt32(volume),
                    AuxPrice = Math.Round(price, decimals),
                    OrderType = "STP",
                    Account = GetAccountId(account.ExecutorId),
                    Tif = "GTC"
                };

                submittedTrade.Id = order.OrderId;

                bracketOrder.Add(order);

                if (targets != null)
                {
                    // Targets are SELL limits above the entry. Each one takes its CloseVolume,
                    // rounded to a whole number by Convert.ToInt32.
                    foreach (var target in targets)
                    {
                        var orderTarget = new Order()
                        {
                            OrderId = 0,
                            Action = "SELL",
                            TotalQuantity = Convert.ToInt32(target.CloseVolume),
                            LmtPrice = Math.Round(target.ClosePrice.Value, decimals),
                            OrderType = "LMT",
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };

                        target.Id = orderTarget.OrderId;
                        orderTarget.ParentId = order.OrderId;
                        bracketOrder.Add(orderTarget);
                    }

                    submittedTrade.TargetOrders = targets.ToList();
                }

                if (stops != null)
                {
                    foreach (var stop in stops)
                    {
                        var orderStop = new Order()
                        {
                            OrderId = 0,
                            Action = "SELL",
                            TotalQuantity = Convert.ToInt32(stop.CloseVolume),
                            AuxPrice = Math.Round(stop.ClosePrice.Value, decimals),
                            Account = GetAccountId(account.ExecutorId),
                            Tif = "GTC"
                        };

                        // One flag drives every stop's type. With TRAIL, the later Transmit loop
                        // is skipped for the whole bracket.
                        if (useTrailingStop)
                        {
                            orderStop.OrderType = "TRAIL";
                        }
                        else
                        {
                            orderStop.OrderType = "STP";
                        }

                        stop.Id = orderStop.OrderId;
                        orderStop.ParentId = order.OrderId;
                        bracketOrder.Add(orderStop);
                    }

                    submittedTrade.StopOrders = stops.ToList();
                }

                if (!useTrailingStop)
                {
                    foreach (var o in bracketOrder)
                    {
                        o.Transmit = false;
                    }

                    bracketOrder[bracketOrder.Count - 1].Transmit = true;
                }

                // Sends the bracket and then hands the same Order objects to TakePlacedIds.
                Client.PlaceBracketOrder(contract, bracketOrder);
                TakePlacedIds(submittedTrade, bracketOrder, targets, stops);

                return submittedTrade;
            }

            /// <summary>
            /// Closes a trade at market through the Adaptive algo, then cancels every stop and
            /// target recorded on it. It logs each step and returns the same trade marked Closed.
            /// </summary>
            public override async Task<ExecutorTrade> FullClose(ExecutorAccount account, ExecutorTrade trade)
            {
                // The contract is rebuilt from the stored instrument. For OPT, the strike, expiry
                // and right saved in ContractInformation pin the exact contract, instead of
                // repeating the option search.
                var contract = new Contract
                {
                    Symbol = trade.Instrument.Symbol,
                    Currency = trade.Instrument.ContractInformation.Currency,
                    SecType = trade.Instrument.ContractInformation.Type,
                    LocalSymbol = trade.Instrument.ContractInformation.LocalSymbol,
                    Exchange = "SMART",
                    PrimaryExch = trade.Instrument.ContractInformation.Exchange
                };

                contract.LocalSymbol = trade.Instrument.ContractInformation.LocalSymbol;

                if (trade.Instrument.ContractInformation.Type == "OPT")
                {
                    contract.Strike = trade.Instrument.ContractInformation.OptionStrike;
                    contract.LastTradeDateOrContractMonth = trade.Instrument.ContractInformation.OptionExpirationDate;
                    contract.Right = trade.Instrument.ContractInformation.OptionRight;
                }

                // Quantity is the trade's full Volume, rounded by Convert.ToInt32 as at entry, so
                // the close size matches the entry size. For example, 150.5 becomes 150 both
                // times.
                var order = new Order()
                {
                    OrderId = 0,
                    TotalQuantity = Convert.ToInt32(trade.Volume),
                    OrderType = "MKT", //("LMT" not recommended with this type of trade)
                    Account = GetAccountId(account.ExecutorId),
                    AlgoStrategy = "Adaptive",
                    AlgoParams = new List<TagValue>()
                    {
                        new TagValue("adaptivePriority", "Normal")
                    }
                };

                var msg = "\r\n";
                msg = msg + contract.Symbol + " Full Close trade.Id " + trade.Id + "\r\n";

                // The action is the opposite of the trade side: a Long trade sells and a Short
                // trade buys. A side that is neither leaves Action unset on the order that is
                // sent.
                if (trade.Side == TradeSides.Long)
                {
                    order.Action = "SELL";
                }

                if (trade.Side == TradeSides.Short)
                {
                    order.Action = "BUY";
                }

                // The closing order goes out before the cancels, so the stop and target children
                // stay live until their cancel requests follow.
                Client.PlaceOrder(contract, order);

                // StopOrders and TargetOrders must be non-null. A foreach over a null list throws
                // NullReferenceException after the closing order has already been placed. Each
                // cancel passes the LimitClose's Id as a string to CancelOrder.
                foreach (var stop in trade.StopOrders)
                {
                    msg = msg + "Canceling Stop Order ID " + stop.Id + "\r\n";
                    CancelOrder(account, stop.Id.ToString());
                }

                foreach (var target in trade.TargetOrders)
                {
                    msg = msg + "Canceling Target Order ID " + target.Id + "\r\n";
                    CancelOrder(account, target.Id.ToString());
                }

                // The log lists the symbol, the trade Id and every cancelled Id, in the order the
                // requests were made.
                LogMessenger.AppendInfo(msg);

                // State becomes Closed as soon as the requests are issued. This method does not
                // wait for a fill or for any cancel acknowledgement.
                trade.State = TradeStates.Closed;

                return trade;
            }

            #endregion
        }

        #endregion
    }
}
