/*
 * Simulates one trade in a bar-by-bar backtest over an instrument's main-timeframe bars. The trade
 * is created as pending, becomes Open when a market or limit entry fills, and is later closed in
 * whole or in part when stop or target levels are touched. TryExecute is the per-bar driver: it
 * fills entries, then for open trades scans StopOrders before TargetOrders. Each hit goes either
 * to PartialClose, which spawns a separate closed child trade for the closed volume, or to
 * FullClose. Closing adds ClosedPL to the shared settings.AccountSize, records stop/target history
 * and calls the TradeAnalysis hooks; FullClose also asks settings.StrategyVendor for follow-up
 * orders and passes them to settings.Backtester. Prices are shifted by half of settings.Spread
 * percent, and the initiating strategy's ExecuteOnBarOpen flag moves fills and closes one bar
 * back.
 */
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Data
{
    /// <summary>
    /// Implements ITrade for the backtester; FloatingPL and ClosedPL override base members, and
    /// state such as State, Volume, ExecutionPrice, ClosePrice, StopOrders and TargetOrders is
    /// driven by the constructors, TryExecute, the close methods and Modify below.
    /// </summary>
    public class BacktesterTrade : ITrade
    {
        /// <summary>
        /// Index of the bar the trade was executed in.
        /// </summary>
        public int? ExecutionBarIndex { get; set; }

        /// <summary>
        /// True only when both bar indexes are set and equal, i.e. the trade was entered and exited
        /// inside one bar, where the bar's OHLC values alone do not show which came first. The
        /// setter discards assigned values, so the flag is recomputed from the indexes on every
        /// read.
        /// </summary>
        public bool SuspiciousTrade
        {
            get
            {
                var result = false;

                if (ExecutionBarIndex.HasValue && CloseBarIndex.HasValue && ExecutionBarIndex.Value == CloseBarIndex.Value)
                {
                    result = true;
                }

                return result;
            }

            set
            {

            }
        }

        /// <summary>
        /// Index of the bar the trade was closed in.
        /// </summary>
        public int? CloseBarIndex { get; set; }

        /// <summary>
        /// Copy of settings.AccountSize taken at the moment the entry fills in TryExecute, before
        /// any P/L from this trade is applied.
        /// </summary>
        public decimal? AccountSizeOnOpen { get; set; }

        /// <summary>
        /// Chosen from TradeAnalysis.Excursions by SetActiveExcursion; null when no matching
        /// excursion exists.
        /// </summary>
        public TradeExcursions ActiveExcursions { get; set; }

        public TradeAnalysis TradeAnalysis { get; set; }

        /// <summary>
        /// Rebuilds the balance as it stood just before this trade's P/L was booked, e.g.
        /// AccountSizeOnClose 10,500 and ClosedPL 500 give 10,000. Null if either input is missing,
        /// which is the case for any trade that is not in a closed state.
        /// </summary>
        public decimal? AccountSizeBeforeClose
        {
            get
            {
                if (AccountSizeOnClose.HasValue && ClosedPL.HasValue)
                {
                    return AccountSizeOnClose.Value - ClosedPL.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Return relative to the pre-close balance: ClosedPL 500 on AccountSizeBeforeClose 10,000
        /// gives 500 / 10,000 * 100 = 5. A pre-close balance of exactly zero makes the decimal
        /// division throw DivideByZeroException.
        /// </summary>
        public decimal? ClosedPLPercentage
        {
            get
            {
                if (AccountSizeBeforeClose.HasValue && ClosedPL.HasValue)
                {
                    return (ClosedPL.Value / AccountSizeBeforeClose.Value) * 100;
                }
                return null;
            }
        }

        /// <summary>
        /// Value of settings.AccountSize right after this trade's ClosedPL was added to it, written
        /// by FullClose or by the partial-close constructor.
        /// </summary>
        public decimal? AccountSizeOnClose { get; set; }

        /// <summary>
        /// Unrealized P/L, only for State Open; every other state gives null. The setter discards
        /// values, so the figure is always computed on read.
        /// </summary>
        public override double? FloatingPL
        {
            get
            {
                if (State == TradeStates.Open)
                {
                    // Number of units held, e.g. FullLotSize 100,000 and Volume 0.1 give 10,000.
                    var contractSize = Instrument.FullLotSize * Volume;

                    // Marks the position to the Close of the last bar in MainTFData.Data, not to a
                    // bar chosen by index, and applies no spread, which is why ask and bid below
                    // are the same number.
                    var lastBar = Instrument.MainTFData.Data.Last();

                    var normalizedPrice = lastBar.Close;

                    var ask = normalizedPrice;
                    var bid = normalizedPrice;

                    double exit = 0;

                    if (Side == TradeSides.Long)
                    {
                        exit = bid;
                    }

                    if (Side == TradeSides.Short)
                    {
                        exit = ask;
                    }

                    double? result = null;

                    if (ExecutionPrice.HasValue)
                    {
                        // Long example: 10,000 units, ExecutionPrice 1.1000, last Close 1.1050
                        // give 10,000 * 0.0050 = 50; the short branch below turns that into -50,
                        // since a short gains when price falls.
                        result = (contractSize * exit) - (contractSize * ExecutionPrice.Value);

                        if (Side == TradeSides.Short)
                        {
                            result = -result.Value;
                        }


                        // Rounded to two decimals, so sub-cent amounts are dropped from the
                        // reported figure.
                        result = Math.Round(result.Value, 2);
                    }
                    return result;
                }
                return null;
            }
            set
            {

            }
        }

        /// <summary>
        /// Realized P/L, computed on every read for the Closed, TargetHit and StopHit states and
        /// null otherwise. That is why the close methods set State before reading it. Futures
        /// (ContractInformation.Type "FUT" or "CONTFUT") are valued per point, all other
        /// instruments by units times price difference.
        /// </summary>
        public override decimal? ClosedPL
        {
            get
            {
                if (State == TradeStates.Closed || State == TradeStates.TargetHit || State == TradeStates.StopHit)
                {
                    var contractSize = Instrument.FullLotSize * Volume;

                    double? result = null;

                    if (ExecutionPrice.HasValue && ClosePrice.HasValue)
                    {
                        if (Side == TradeSides.Long)
                        {
                            if (Instrument.ContractInformation != null && (Instrument.ContractInformation.Type == "FUT" || Instrument.ContractInformation.Type == "CONTFUT"))
                            {
                                // Futures example: ExecutionPrice 4000, ClosePrice 4010, Point
                                // 0.25, PricePerPoint 12.5, contractSize 1 give (10 / 0.25) * 12.5
                                // * 1 = 500.
                                result = ((ClosePrice.Value - ExecutionPrice.Value) / (double)Instrument.Point) * Instrument.PricePerPoint * contractSize;
                            }
                            else
                            {
                                // Non-futures example: contractSize 100, ExecutionPrice 50,
                                // ClosePrice 52 give 5,200 - 5,000 = 200.
                                result = contractSize * ClosePrice.Value - (contractSize) * ExecutionPrice.Value;

                            }

                        }

                        // If short trade
                        if (Side == TradeSides.Short)
                        {
                            if (Instrument.ContractInformation != null && (Instrument.ContractInformation.Type == "FUT" || Instrument.ContractInformation.Type == "CONTFUT"))
                            {
                                // Same point arithmetic with the operands swapped, so a short from
                                // 4010 down to 4000 also yields +500.
                                result = ((ExecutionPrice.Value - ClosePrice.Value) / (double)Instrument.Point) * Instrument.PricePerPoint * contractSize;
                            }
                            else
                            {
                                result = contractSize * ExecutionPrice.Value - (contractSize) * ClosePrice.Value;

                            }


                        }

                        result = Math.Round(result.Value, 2);
                    }

                    return Convert.ToDecimal(Math.Round(result.Value, 2));
                }

                return null;
            }
        }

        /// <summary>
        /// TryExecute only acts in these two states, so canceled, closed, stop-hit and target-hit
        /// trades are left untouched by later bars.
        /// </summary>
        private bool NeedsExecution => State == TradeStates.Open || State == TradeStates.PendingExecution;

        /// <summary>
        /// Base state for every other constructor and for Clone: a fresh Guid, PendingExecution, a
        /// new TradeAnalysis and empty order lists, so later Any() and Add calls find non-null
        /// lists.
        /// </summary>
        public BacktesterTrade()
        {
            Id = Guid.NewGuid();
            State = TradeStates.PendingExecution;
            this.TradeAnalysis = new TradeAnalysis();
            TargetOrders = new List<LimitClose>();
            StopOrders = new List<LimitClose>();
            this.InitialStops = new List<LimitClose>();
            this.InitialTargets = new List<LimitClose>();
        }

        /// <summary>
        /// Shortcut that creates the trade on bar 0. A market trade built this way does not fill
        /// here, because TryExecute returns without doing anything when barIndex is below 1.
        /// </summary>
        public BacktesterTrade(BacktesterSettings settings, IInstrument instrument, VelteTec initiatorStrategy, string triggerSubStrategy, TradeTypes type, TradeSides side, double volume, double? entryPrice, LimitClose[] stops, LimitClose[] profitTargets, out string error) : this(settings, 0, instrument, initiatorStrategy, triggerSubStrategy, type, side, volume, entryPrice, stops, profitTargets, out error)
        { }

        /// <summary>
        /// Main constructor. It stamps CreationDate and CreationBarIndex from the bar at barIndex
        /// and fills market orders immediately. It then returns the validation text through error,
        /// which is empty when the stops and targets pass. Validation runs after the fill attempt,
        /// so a trade with rejected levels may already be open, or even closed on this bar. The
        /// caller has to act on error itself.
        /// </summary>
        public BacktesterTrade(BacktesterSettings settings, int barIndex, IInstrument instrument, VelteTec initiatorStrategy, string triggerSubStrategy, TradeTypes type, TradeSides side, double volume, double? entryPrice, LimitClose[] stops, LimitClose[] profitTargets, out string error) : this()
        {
            Instrument = instrument;
            Symbol = Instrument.Symbol;
            InitiatorStrategy = initiatorStrategy;
            InitiatorStrategyId = initiatorStrategy.Id;
            InitiatorSubStrategyType = triggerSubStrategy;
            Type = type;
            Side = side;
            Volume = volume;
            LimitEntryPrice = entryPrice;
            // Null arrays become empty lists, so ValidateTradeValues and TryExecute can call Any()
            // on them without a null check.
            this.TargetOrders = profitTargets == null ? new List<LimitClose>() : profitTargets.ToList();
            StopOrders = stops == null ? new List<LimitClose>() : stops.ToList();
            InitialStops = new List<LimitClose>();
            InitialTargets = new List<LimitClose>();

            var currentBar = Instrument.MainTFData.Data[barIndex];

            CreationDate = currentBar.Date;
            CreationBarIndex = barIndex;


            // Only market orders fill during construction; limit orders wait for later TryExecute
            // calls that find LimitEntryPrice inside a bar's range.
            if (Type == TradeTypes.Market)
            {
                TryExecute(barIndex, settings);
            }

            error = ValidateTradeValues(settings, barIndex);
        }

        /// <summary>
        /// Child-trade constructor. It first runs the main constructor with the given arrays, so a
        /// market child may already fill, check those levels and get its error text from them. It
        /// then links ParentTrade and empties all four order lists, leaving the child with no stops
        /// or targets afterwards.
        /// </summary>
        public BacktesterTrade(BacktesterSettings settings, int barIndex, IInstrument instrument, VelteTec initiatorStrategy, string triggerSubStrategy, BacktesterTrade parentTrade, TradeTypes type, TradeSides side, double volume, double? entryPrice, LimitClose[] stops, LimitClose[] profitTargets, out string error) : this(settings, barIndex, instrument, initiatorStrategy, triggerSubStrategy, type, side, volume, entryPrice, stops, profitTargets, out error)
        {
            ParentTrade = parentTrade;
            this.TargetOrders = new List<LimitClose>();
            StopOrders = new List<LimitClose>();
            InitialStops = new List<LimitClose>();
            InitialTargets = new List<LimitClose>();
        }

        /// <summary>
        /// Builds the closed record for a slice of a parent trade that PartialClose has already
        /// reduced. The slice inherits the parent's entry data, books its P/L into
        /// settings.AccountSize and runs close analysis. The date argument is only used when
        /// ExecuteOnBarOpen is off.
        /// </summary>
        public BacktesterTrade(BacktesterSettings settings, int barIndex, BacktesterTrade trade, double volumeClosed, double closedPrice, DateTime date) : this()
        {
            Instrument = trade.Instrument;
            Symbol = Instrument.Symbol;
            InitiatorStrategy = trade.InitiatorStrategy;
            InitiatorStrategyId = trade.InitiatorStrategy.Id;
            Type = trade.Type;
            Side = trade.Side;

            // Only the closed slice's size; the parent keeps the remainder in its own Volume.
            Volume = volumeClosed;
            ExecutionBarIndex = trade.ExecutionBarIndex;
            ExecutionPrice = trade.ExecutionPrice;
            ExecutionDate = trade.ExecutionDate;
            LimitEntryPrice = trade.LimitEntryPrice;

            // The parent's profit target and stop price are copied only when they are set.
            if (trade.ProfitTargetPrice.HasValue)
            {
                AddTarget(new LimitClose(trade.ProfitTargetPrice.Value, Volume));
            }
            if (trade.StopPrice.HasValue)
            {
                AddStop(new LimitClose(trade.StopPrice.Value, Volume));
            }

            ClosePrice = closedPrice;

            // State must be Closed before ClosedPL is read below, because ClosedPL returns null
            // for any other state and no P/L would be booked.
            State = TradeStates.Closed;

            ParentTrade = trade;
            this.CustomStrategyProps = trade.CustomStrategyProps;
            this.InitialStops = new List<LimitClose>();
            this.InitialTargets = new List<LimitClose>();


            // With ExecuteOnBarOpen the decision was taken on the previous bar, so the close is
            // stamped on barIndex - 1 and that bar's date. This requires barIndex of at least 1.
            if (InitiatorStrategy.ExecuteOnBarOpen)
            {
                this.CloseBarIndex = barIndex - 1;
                var closeBarAsset = Instrument.MainTFData.Data[barIndex - 1];
                this.CloseDate = closeBarAsset.Date;
            }
            else
            {
                this.CloseBarIndex = barIndex;
                this.CloseDate = date;
            }

            if (ClosedPL.HasValue)
            {
                // settings.AccountSize is shared by all trades; booking the slice here means the
                // parent's later close adds only the P/L of its remaining volume.
                settings.AccountSize += ClosedPL.Value;
                this.AccountSizeOnClose = settings.AccountSize;
            }
            var currentBar = Instrument.MainTFData.Data[barIndex];

            // Takes over the parent's TradeAnalysis in place of the fresh one from the default
            // constructor, so close analysis for the slice runs against the parent's analysis
            // object.
            this.TradeAnalysis = trade.TradeAnalysis;
            this.TradeAnalysis.PerformTradeAnalysisAfterClose(this, currentBar, settings);
        }

        /// <summary>
        /// Per-bar step. It fills a pending entry, or checks stops and then targets for an open
        /// trade, wrapped in the before/after TradeAnalysis hooks. It needs a previous bar, so it
        /// does nothing for barIndex 0 or for an index at or past the end of the data.
        /// </summary>
        public void TryExecute(int barIndex, BacktesterSettings settings)
        {
            if (NeedsExecution)
            {
                // Count() is the LINQ extension, so the bound is checked against however many bars
                // Data holds.
                if (barIndex >= Instrument.MainTFData.Data.Count()) return;

                // Bar 0 has no predecessor for prevBar, so the trade stays as it is on that bar.
                if (barIndex < 1)
                {
                    return;
                }


                var currentBar = Instrument.MainTFData.Data[barIndex];
                var prevBar = Instrument.MainTFData.Data[barIndex - 1];

                this.TradeAnalysis.PerformTradeAnalysisBeforeTryExecute(this, currentBar, settings);

                double askPrice, bidPrice;

                // Reference price is the bar Open with ExecuteOnBarOpen, else the Close, shifted
                // by half the spread in percent. Example: Spread 0.2 and Open 100 give a factor of
                // 0.2 / 2 / 100 = 0.001, so askPrice 99.9 and bidPrice 100.1.
                if (this.InitiatorStrategy.ExecuteOnBarOpen)
                {
                    askPrice = currentBar.Open - (currentBar.Open * (settings.Spread / 2 / 100));
                    bidPrice = currentBar.Open + (currentBar.Open * (settings.Spread / 2 / 100));
                }
                else
                {
                    askPrice = currentBar.Close - (currentBar.Close * (settings.Spread / 2 / 100));
                    bidPrice = currentBar.Close + (currentBar.Close * (settings.Spread / 2 / 100));
                }


                // The same half-spread shift applied to bar extremes: currentBarhighAsk and
                // currentBarlow are lowered, currentBarlowBid and currentBarhigh are raised. The
                // previous-bar values below follow the same pattern, plus a lowered prevBaropen
                // and a raised prevBaropenBid.
                var currentBarhighAsk = currentBar.High - (currentBar.High * (settings.Spread / 2 / 100));
                var currentBarlow = currentBar.Low - (currentBar.Low * (settings.Spread / 2 / 100));
                var currentBarlowBid = currentBar.Low + (currentBar.Low * (settings.Spread / 2 / 100));
                var currentBarhigh = currentBar.High + (currentBar.High * (settings.Spread / 2 / 100));

                var prevBarhighAsk = prevBar.High - (prevBar.High * (settings.Spread / 2 / 100));
                var prevBarlow = prevBar.Low - (prevBar.Low * (settings.Spread / 2 / 100));
                var prevBarlowBid = prevBar.Low + (prevBar.Low * (settings.Spread / 2 / 100));
                var prevBarhigh = prevBar.High + (prevBar.High * (settings.Spread / 2 / 100));
                var prevBaropen = prevBar.Open - (prevBar.Open * (settings.Spread / 2 / 100));
                var prevBaropenBid = prevBar.Open + (prevBar.Open * (settings.Spread / 2 / 100));

                switch (State)
                {
                    // Pending execution of trade
                    case TradeStates.PendingExecution:
                        switch (Type)
                        {
                            //If trade is a limit trade, check if it can be entered in the last bar close
                            case TradeTypes.Limit:
                                //If trade is still valid
                                if (TradeExpiryDate.HasValue == false || TradeExpiryDate.Value >= currentBar.Date)
                                {
                                    switch (Side)
                                    {
                                        case TradeSides.Long:

                                            // The fill test is the same for both sides. With
                                            // ExecuteOnBarOpen, only bars after the creation bar
                                            // count, and LimitEntryPrice must lie within the
                                            // previous bar's prevBarlow..prevBarhighAsk. Otherwise
                                            // it must lie within the current bar's
                                            // currentBarlow..currentBarhighAsk. Example: limit
                                            // 99.5, low 99.3, high 100.2 fills at exactly 99.5,
                                            // with no spread or slippage. A null LimitEntryPrice
                                            // makes every lifted comparison false, so such a trade
                                            // never fills.
                                            if ((this.InitiatorStrategy.ExecuteOnBarOpen && (this.CreationBarIndex < barIndex && prevBarlow <= LimitEntryPrice && prevBarhighAsk >= LimitEntryPrice) || (!InitiatorStrategy.ExecuteOnBarOpen && currentBarlow <= LimitEntryPrice && currentBarhighAsk >= LimitEntryPrice)))
                                            {
                                                ExecutionPrice = LimitEntryPrice;
                                                State = TradeStates.Open;



                                                // An open-mode fill is attributed to the previous
                                                // bar, where the limit price was actually reached.
                                                if (this.InitiatorStrategy.ExecuteOnBarOpen)
                                                {
                                                    ExecutionBarIndex = barIndex - 1;
                                                    ExecutionDate = prevBar.Date;
                                                }
                                                else
                                                {
                                                    ExecutionBarIndex = barIndex;
                                                    ExecutionDate = currentBar.Date;
                                                }

                                                AccountSizeOnOpen = settings.AccountSize;

                                                TradeAnalysis.PerformTradeAnalysisAfterOpen(this, currentBar, settings);
                                            }
                                            break;
                                        case TradeSides.Short:

                                            // Uses the same range test as the long case, so only
                                            // the stored LimitEntryPrice decides whether a short
                                            // limit fills.
                                            if ((this.InitiatorStrategy.ExecuteOnBarOpen && (this.CreationBarIndex < barIndex && prevBarlow <= LimitEntryPrice && prevBarhighAsk >= LimitEntryPrice) || (!InitiatorStrategy.ExecuteOnBarOpen && currentBarlow <= LimitEntryPrice && currentBarhighAsk >= LimitEntryPrice)))
                                            {
                                                ExecutionPrice = LimitEntryPrice;
                                                State = TradeStates.Open;

                                                if (this.InitiatorStrategy.ExecuteOnBarOpen)
                                                {
                                                    ExecutionBarIndex = barIndex - 1;
                                                    ExecutionDate = prevBar.Date;
                                                }
                                                else
                                                {
                                                    ExecutionBarIndex = barIndex;
                                                    ExecutionDate = currentBar.Date;
                                                }


                                                AccountSizeOnOpen = settings.AccountSize;
                                                TradeAnalysis.PerformTradeAnalysisAfterOpen(this, currentBar, settings);
                                            }
                                            break;
                                    }
                                }

                                break;
                            case TradeTypes.Market:
                                switch (Side)
                                {
                                    case TradeSides.Long:
                                        // Long market fill: bidPrice raised by Slippage percent,
                                        // e.g. 100.1 with Slippage 0.05 gives 100.1 + 0.05005 =
                                        // 100.15005. Market fills are stamped on barIndex in both
                                        // execution modes.
                                        ExecutionPrice = bidPrice + (bidPrice * (settings.Slippage / 100));
                                        State = TradeStates.Open;

                                        ExecutionBarIndex = barIndex;
                                        ExecutionDate = currentBar.Date;
                                        AccountSizeOnOpen = settings.AccountSize;
                                        TradeAnalysis.PerformTradeAnalysisAfterOpen(this, currentBar, settings);

                                        break;
                                    case TradeSides.Short:
                                        // Short market fill: askPrice minus Slippage percent of
                                        // bidPrice, e.g. 99.9 - 100.1 * 0.0005 = 99.84995.
                                        ExecutionPrice = askPrice - (bidPrice * (settings.Slippage / 100));
                                        State = TradeStates.Open;

                                        ExecutionBarIndex = barIndex;
                                        ExecutionDate = currentBar.Date;
                                        AccountSizeOnOpen = settings.AccountSize;
                                        TradeAnalysis.PerformTradeAnalysisAfterOpen(this, currentBar, settings);


                                        break;
                                }
                                break;
                        }

                        // execute again now that Execution price and state have been reset.
                        if (State == TradeStates.Open)
                        {
                            // The nested call takes the Open branch on the same bar, so stops and
                            // targets are checked on the fill bar. It cannot recurse further
                            // because the Open branch never calls TryExecute. As a result, the
                            // before and after hooks run twice for this bar.
                            TryExecute(barIndex, settings);
                        }
                        break;
                    case TradeStates.Open:

                        //Stops
                        var hasExecutedExit = false;

                        switch (Side)
                        {
                            case TradeSides.Long:

                                if (State == TradeStates.Open && StopOrders != null && StopOrders.Any())
                                {
                                    List<LimitClose> hitStops = new List<LimitClose>();
                                    foreach (var item in StopOrders)
                                    {
                                        // A long stop is hit when StopPrice is set and, in open
                                        // mode, the previous bar is at or after the execution bar
                                        // and its lowered open or low reaches down to the level.
                                        // In close mode, askPrice or currentBarlow must reach down
                                        // to it. Example: stop 98 and currentBarlow 97.9 is a hit.
                                        if (StopPrice != null && ((InitiatorStrategy.ExecuteOnBarOpen && prevBar.BarIndex >= ExecutionBarIndex && (prevBaropen <= item.ClosePrice || prevBarlow <= item.ClosePrice)) || (!InitiatorStrategy.ExecuteOnBarOpen && (askPrice <= item.ClosePrice || currentBarlow <= item.ClosePrice))))
                                        {
                                            hasExecutedExit = true;

                                            // An order smaller than the position takes a partial
                                            // close, and the closed slice is registered in
                                            // settings.AllTrades under its Id string. An order at
                                            // or above the remaining Volume closes everything at
                                            // this level.
                                            if (Volume > item.CloseVolume)
                                            {
                                                BacktesterTrade t = PartialClose(barIndex, (double)item.ClosePrice, item.CloseVolume, settings, TradeStates.StopHit);
                                                if (t != null)
                                                {
                                                    settings.AllTrades.TryAdd(t.Id.ToString(), t);
                                                }

                                            }
                                            else
                                            {
                                                // After a full close State is no longer Open, so any
                                                // further hits in this loop produce no new fill from
                                                // PartialClose or from the inner FullClose.
                                                FullClose(barIndex, settings, TradeStates.StopHit, item);
                                            }
                                            hitStops.Add(item);
                                        }
                                        // Reassigning StopOrders does not disturb the running
                                        // foreach, which keeps enumerating the list it started
                                        // with. Except also collapses duplicate entries in the
                                        // remaining list.
                                        StopOrders = StopOrders.ToList().Except(hitStops).ToList();
                                    }


                                }
                                if (hasExecutedExit)
                                {
                                    break;
                                }


                                if (State == TradeStates.Open && TargetOrders != null && TargetOrders.Any())
                                {
                                    List<LimitClose> hitTargets = new List<LimitClose>();
                                    foreach (var item in TargetOrders)
                                    {
                                        // A long target is hit when the lowered open or
                                        // prevBarhighAsk of the previous bar (open mode), or
                                        // askPrice or currentBarhighAsk (close mode), reaches up
                                        // to the level. Example: target 102 and currentBarhighAsk
                                        // 102.1 is a hit.
                                        if ((InitiatorStrategy.ExecuteOnBarOpen && prevBar.BarIndex >= ExecutionBarIndex && (prevBaropen >= item.ClosePrice || prevBarhighAsk >= item.ClosePrice)) || (!InitiatorStrategy.ExecuteOnBarOpen && (askPrice >= item.ClosePrice || currentBarhighAsk >= item.ClosePrice)))
                                        {
                                            if (Volume > item.CloseVolume)
                                            {
                                                BacktesterTrade t = PartialClose(barIndex, (double)item.ClosePrice, item.CloseVolume, settings, TradeStates.TargetHit);
                                                if (t != null)
                                                {
                                                    settings.AllTrades.TryAdd(t.Id.ToString(), t);
                                                }
                                            }
                                            else
                                            {
                                                FullClose(barIndex, settings, TradeStates.TargetHit, item);
                                            }
                                            hitTargets.Add(item);
                                        }

                                    }
                                    // Hit targets are removed once after the loop, so every target
                                    // in the list is tested against this bar before removal.
                                    TargetOrders = TargetOrders.ToList().Except(hitTargets).ToList();

                                }

                                break;
                            case TradeSides.Short:


                                if (State == TradeStates.Open && StopOrders != null && StopOrders.Any())
                                {
                                    List<LimitClose> hitStops = new List<LimitClose>();
                                    foreach (var item in StopOrders)
                                    {
                                        // Mirror of the long stop test using the raised values: a
                                        // short stop is hit when price reaches up to the level.
                                        if (StopPrice != null && ((InitiatorStrategy.ExecuteOnBarOpen && prevBar.BarIndex >= ExecutionBarIndex && (prevBaropenBid >= item.ClosePrice || prevBarhigh >= item.ClosePrice)) || (!InitiatorStrategy.ExecuteOnBarOpen && (bidPrice >= item.ClosePrice || currentBarhigh >= item.ClosePrice))))
                                        {
                                            hasExecutedExit = true;

                                            if (Volume > item.CloseVolume)
                                            {
                                                BacktesterTrade t = PartialClose(barIndex, (double)item.ClosePrice, item.CloseVolume, settings, TradeStates.StopHit);
                                                if (t != null)
                                                {
                                                    settings.AllTrades.TryAdd(t.Id.ToString(), t);
                                                }
                                            }
                                            else
                                            {
                                                FullClose(barIndex, settings, TradeStates.StopHit, item);
                                            }
                                            hitStops.Add(item);

                                        }

                                        // Same in-loop rebuild as the long stop list; the loop
                                        // still walks the original list.
                                        StopOrders = StopOrders.ToList().Except(hitStops).ToList();

                                    }


                                }
                                if (hasExecutedExit)
                                {
                                    break;
                                }


                                if (State == TradeStates.Open && TargetOrders != null && TargetOrders.Any())
                                {
                                    List<LimitClose> hitTargets = new List<LimitClose>();

                                    foreach (var item in TargetOrders)
                                    {
                                        // A short target is hit when the raised open or low of the
                                        // previous bar (open mode), or bidPrice or
                                        // currentBarlowBid (close mode), reaches down to the
                                        // level.
                                        if ((InitiatorStrategy.ExecuteOnBarOpen && prevBar.BarIndex >= ExecutionBarIndex && (prevBaropenBid <= item.ClosePrice || prevBarlowBid <= item.ClosePrice)) || (!InitiatorStrategy.ExecuteOnBarOpen && (bidPrice <= item.ClosePrice || currentBarlowBid <= item.ClosePrice)))
                                        {
                                            if (Volume > item.CloseVolume)
                                            {
                                                BacktesterTrade t = PartialClose(barIndex, (double)item.ClosePrice, item.CloseVolume, settings, TradeStates.TargetHit);
                                                if (t != null)
                                                {
                                                    settings.AllTrades.TryAdd(t.Id.ToString(), t);
                                                }
                                            }
                                            else
                                            {
                                                FullClose(barIndex, settings, TradeStates.TargetHit, item);
                                            }
                                            hitTargets.Add(item);

                                        }
                                    }
                                    // Hit short targets are dropped after every target has been
                                    // checked against this bar.
                                    TargetOrders = TargetOrders.ToList().Except(hitTargets).ToList();

                                }

                                break;
                        }


                        break;
                }

                // Runs only when the trade needed execution at the start of the call, even if
                // nothing filled or closed.
                this.TradeAnalysis.PerformTradeAnalysisAfterTryExecute(this, currentBar, settings);
            }
        }

        /// <summary>
        /// Market close at the current bar's Open (open mode) or Close, shifted by half the spread.
        /// In open mode it afterwards restamps the close onto barIndex and its date. The inner call
        /// had stamped barIndex - 1, and the history entry it wrote keeps that earlier date.
        /// </summary>
        public void FullClose(int barIndex, BacktesterSettings settings)
        {
            var currentBar = Instrument.MainTFData.Data[barIndex];


            double askPrice, bidPrice;
            if (this.InitiatorStrategy.ExecuteOnBarOpen)
            {
                askPrice = currentBar.Open - (currentBar.Open * (settings.Spread / 2 / 100));
                bidPrice = currentBar.Open + (currentBar.Open * (settings.Spread / 2 / 100));

            }
            else
            {
                askPrice = currentBar.Close - (currentBar.Close * (settings.Spread / 2 / 100));
                bidPrice = currentBar.Close + (currentBar.Close * (settings.Spread / 2 / 100));
            }

            FullClose(barIndex, settings, askPrice, bidPrice);

            if (this.InitiatorStrategy.ExecuteOnBarOpen)
            {
                this.CloseBarIndex = barIndex;
                this.CloseDate = currentBar.Date;
            }


        }

        /// <summary>
        /// Core close, effective only for Open trades: longs exit at askPrice, shorts at bidPrice.
        /// State is set to Closed first so ClosedPL can be read and booked. Close analysis runs
        /// next, then the strategy's follow-up orders are executed, and finally the stop/target
        /// history segment is written.
        /// </summary>
        public void FullClose(int barIndex, BacktesterSettings settings, double askPrice, double bidPrice)
        {
            if (State == TradeStates.Open)
            {
                var currentBar = Instrument.MainTFData.Data[barIndex];

                var oldOfficialTime = currentBar.Date;

                switch (Side)
                {
                    case TradeSides.Long:
                        ClosePrice = askPrice;
                        State = TradeStates.Closed;

                        // Open mode attributes the close to the previous bar, so barIndex must be
                        // at least 1 here.
                        if (InitiatorStrategy.ExecuteOnBarOpen)
                        {
                            this.CloseBarIndex = barIndex - 1;
                            var closeBarAsset = Instrument.MainTFData.Data[barIndex - 1];
                            this.CloseDate = closeBarAsset.Date;
                        }
                        else
                        {
                            this.CloseBarIndex = barIndex;
                            this.CloseDate = oldOfficialTime;
                        }

                        if (ClosedPL.HasValue)
                        {
                            settings.AccountSize += ClosedPL.Value;
                            this.AccountSizeOnClose = settings.AccountSize;
                        }

                        this.TradeAnalysis.PerformTradeAnalysisAfterClose(this, currentBar, settings);

                        // .Result blocks until the strategy's OnPositionClosed task finishes, and
                        // the returned orders are executed immediately, so new trades can open
                        // while this close is still in progress.
                        var result = settings.StrategyVendor.OnPositionClosed(Symbol, settings).Result;

                        settings.Backtester.ExecuteTrades(result, settings, settings.Log);
                        break;
                    case TradeSides.Short:
                        ClosePrice = bidPrice;
                        State = TradeStates.Closed;

                        if (InitiatorStrategy.ExecuteOnBarOpen)
                        {
                            this.CloseBarIndex = barIndex - 1;
                            var closeBarAsset = Instrument.MainTFData.Data[barIndex - 1];
                            this.CloseDate = closeBarAsset.Date;

                        }
                        else
                        {
                            this.CloseBarIndex = barIndex;
                            this.CloseDate = oldOfficialTime;
                        }
                        if (ClosedPL.HasValue)
                        {
                            settings.AccountSize += ClosedPL.Value;
                            this.AccountSizeOnClose = settings.AccountSize;
                        }
                        this.TradeAnalysis.PerformTradeAnalysisAfterClose(this, currentBar, settings);
                        var result2 = settings.StrategyVendor.OnPositionClosed(Symbol, settings).Result;

                        settings.Backtester.ExecuteTrades(result2, settings, settings.Log);
                        break;
                }

                // set stop/target historical values
                DateTime startOfStopDate;
                // History entries form back-to-back spans: the first starts at ExecutionDate, each
                // later one starts at the previous EndDate, and this one ends at CloseDate with
                // the StopPrice that held during it.
                if (HistoricalStops == null || !HistoricalStops.Any())
                {
                    HistoricalStops = new List<HistoricalValue>();
                    startOfStopDate = this.ExecutionDate;
                }
                else
                {
                    startOfStopDate = HistoricalStops.Last().EndDate;
                }

                // CloseDate has just been set in both side branches above, so Value is present
                // here.
                HistoricalStops.Add(new HistoricalValue(startOfStopDate, this.CloseDate.Value, StopPrice));


                DateTime startOfTargetDate;
                if (HistoricalTargets == null || !HistoricalTargets.Any())
                {
                    HistoricalTargets = new List<HistoricalValue>();
                    startOfTargetDate = this.ExecutionDate;
                }
                else
                {
                    startOfTargetDate = HistoricalTargets.Last().EndDate;
                }


                // set stop target and target historical values
                HistoricalTargets.Add(new HistoricalValue(startOfTargetDate, this.CloseDate.Value, ProfitTargetPrice));


            }
        }

        /// <summary>
        /// Closes at a specific stop or target level while modelling gaps. If the level lies
        /// strictly between the previous bar's Close and the execution bar's Open, price jumped
        /// over it, so the exit uses that Open. Otherwise the exit uses the level itself, except
        /// when a long level is above the execution bar's High or a short level is below its Low.
        /// State ends as closeReason rather than Closed.
        /// </summary>
        public void FullClose(int barIndex, BacktesterSettings settings, TradeStates closeReason, LimitClose limitHit)
        {
            double askPrice;
            double bidPrice;

            OHLCEntry prevbar;
            OHLCEntry execbar;
            if (InitiatorStrategy.ExecuteOnBarOpen)
            {
                // In open mode the execution bar is barIndex - 1 and its predecessor is barIndex -
                // 2, so this path needs barIndex of at least 2.
                execbar = Instrument.MainTFData.Data[barIndex - 1];
                prevbar = Instrument.MainTFData.Data[barIndex - 2];
            }
            else
            {
                execbar = Instrument.MainTFData.Data[barIndex];
                prevbar = Instrument.MainTFData.Data[barIndex - 1];
            }

            // Gap example: long stop 98, previous Close 99, execution Open 97 give 98 < 99 and 98
            // > 97, so the exit is based on 97 rather than 98.
            if (limitHit.ClosePrice > prevbar.Close && limitHit.ClosePrice < execbar.Open || (limitHit.ClosePrice < prevbar.Close && limitHit.ClosePrice > execbar.Open))
            {


                askPrice = execbar.Open - (execbar.Open * (settings.Spread / 2 / 100));
                bidPrice = execbar.Open + (execbar.Open * (settings.Spread / 2 / 100));
            }
            else
            {
                double costclose = (double)limitHit.ClosePrice;
                switch (this.Side)
                {
                    case TradeSides.Long:
                        if (limitHit.ClosePrice > execbar.High)
                        {
                            costclose = execbar.Open;
                        }
                        break;
                    case TradeSides.Short:
                        if (limitHit.ClosePrice < execbar.Low)
                        {
                            costclose = execbar.Open;
                        }
                        break;
                }
                askPrice = costclose - (costclose * (settings.Spread / 2 / 100));
                bidPrice = costclose + (costclose * (settings.Spread / 2 / 100));
            }



            FullClose(barIndex, settings, askPrice, bidPrice);
            // Overrides the Closed state set inside the core close with StopHit or TargetHit;
            // ClosedPL still returns a value for both.
            State = closeReason;
        }

        /// <summary>
        /// Market partial close at the current bar's Open in open mode, otherwise at its Close.
        /// </summary>
        public BacktesterTrade PartialClose(int barIndex, double volToClose, BacktesterSettings settings)
        {
            var currentBar = Instrument.MainTFData.Data[barIndex];
            if (this.InitiatorStrategy.ExecuteOnBarOpen)
            {
                return PartialClose(barIndex, currentBar.Open, volToClose, settings);
            }

            return PartialClose(barIndex, currentBar.Close, volToClose, settings);
        }

        /// <summary>
        /// Only acts on Open trades. When volToClose is below Volume, it shrinks this trade and
        /// returns a closed child for the slice, priced at ask for longs or bid for shorts.
        /// Example: Volume 1.0 and close 0.4 leave 0.6 here and a 0.4 child. Otherwise it fully
        /// closes at market, ignoring closePrice, and returns null.
        /// </summary>
        public BacktesterTrade PartialClose(int barIndex, double closePrice, double volToClose, BacktesterSettings settings)
        {
            if (State == TradeStates.Open)
            {
                var currentBar = Instrument.MainTFData.Data[barIndex];

                var oldOfficialTime = currentBar.Date;

                var askPrice = closePrice - (closePrice * (settings.Spread / 2 / 100));
                var bidPrice = closePrice + (closePrice * (settings.Spread / 2 / 100));

                switch (Side)
                {
                    case TradeSides.Long:
                        if (volToClose < Volume)
                        {
                            // Volume is reduced before the child is built, so the parent's later
                            // P/L covers only what remains open.
                            Volume -= volToClose;
                            return new BacktesterTrade(settings, barIndex, this, volToClose, (double)askPrice, oldOfficialTime);
                        }
                        FullClose(barIndex, settings);



                        return null;
                    case TradeSides.Short:
                        if (volToClose < Volume)
                        {
                            Volume -= volToClose;
                            return new BacktesterTrade(settings, barIndex, this, volToClose, (double)bidPrice, oldOfficialTime);
                        }
                        FullClose(barIndex, settings);


                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Same as the overload above, but labels the returned child with closeReason (StopHit or
        /// TargetHit). When null comes back, no label is applied anywhere by this method.
        /// </summary>
        public BacktesterTrade PartialClose(int barIndex, double closePrice, double volToClose, BacktesterSettings settings, TradeStates closeReason)
        {
            var trade = PartialClose(barIndex, closePrice, volToClose, settings);
            if (trade != null)
            {
                trade.State = closeReason;
            }

            return trade;
        }

        /// <summary>
        /// Only a PendingExecution order can be canceled; the Canceled state then keeps TryExecute
        /// from touching it again. message stays empty on success.
        /// </summary>
        public void CancelLimitOrder(int barIndex, BacktesterSettings settings, out string message)
        {
            message = "";
            if (State == TradeStates.PendingExecution)
            {
                var currentBar = Common.GetBarAtIndex(Instrument.MainTFData, barIndex);
                State = TradeStates.Canceled;

                CloseDate = currentBar.Date;
            }
            else
            {
                message = "Trade state is not Pending execution, therefore trade is not or is no longer a limit trade and cannot be canceled";
            }
        }

        /// <summary>
        /// Validates first and changes nothing if ValidateModify returns text. Before applying the
        /// change it closes the current history span at this bar's date with the old StopPrice and
        /// ProfitTargetPrice, so the history keeps the values that held until now. A null newTarget
        /// or newStop leaves that side unchanged.
        /// </summary>
        public void Modify(BacktesterSettings settings, int barIndex, LimitClose newTarget, LimitClose newStop, out string message)
        {
            message = ValidateModify(settings, barIndex, newTarget, newStop);
            if (string.IsNullOrEmpty(message))
            {


                var currentBar = Common.GetBarAtIndex(Instrument.MainTFData, barIndex);

                // set stop/target historical values
                DateTime startOfStopDate;
                if (HistoricalStops == null || !HistoricalStops.Any())
                {
                    HistoricalStops = new List<HistoricalValue>();
                    startOfStopDate = this.ExecutionDate;
                }
                else
                {
                    startOfStopDate = HistoricalStops.Last().EndDate;
                }

                HistoricalStops.Add(new HistoricalValue(startOfStopDate, currentBar.Date, StopPrice));


                DateTime startOfTargetDate;
                if (HistoricalTargets == null || !HistoricalTargets.Any())
                {
                    HistoricalTargets = new List<HistoricalValue>();
                    startOfTargetDate = this.ExecutionDate;
                }
                else
                {
                    startOfTargetDate = HistoricalTargets.Last().EndDate;
                }


                // set stop target and target historical values
                HistoricalTargets.Add(new HistoricalValue(startOfTargetDate, currentBar.Date, ProfitTargetPrice));


                if (TargetOrders != null && newTarget != null)
                {
                    // Matched by Id; an existing order only gets the new ClosePrice and keeps its
                    // CloseVolume, while an unknown Id is added as a new order. SingleOrDefault
                    // throws if two orders share the Id.
                    var thisTarget =
                        TargetOrders.SingleOrDefault(x => x.Id == newTarget.Id);
                    if (thisTarget != null)
                    {
                        thisTarget.ClosePrice = newTarget.ClosePrice;
                    }
                    else
                    {
                        this.AddTarget(newTarget);
                    }
                }

                if (StopOrders != null && newStop != null)
                {
                    var thisStop = StopOrders.SingleOrDefault(x => x.Id == newStop.Id);
                    if (thisStop != null)
                    {
                        thisStop.ClosePrice = newStop.ClosePrice;
                    }
                    else
                    {
                        this.AddStop(newStop);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every problem found, concatenated, or an empty string when valid. Market orders
        /// are checked against this bar's spread-shifted price (bidPrice for longs, askPrice for
        /// shorts), limit orders against LimitEntryPrice. Equal prices count as invalid: a long
        /// market trade with bidPrice 100.1 and a stop at 100.1 is rejected. A null LimitEntryPrice
        /// lets every limit check pass, since the lifted comparisons return false.
        /// </summary>
        private string ValidateTradeValues(BacktesterSettings settings, int barIndex)
        {
            double bidPrice;
            double askPrice;

            string result = string.Empty;

            OHLCEntry currentBar = Common.GetBarAtIndex(Instrument.MainTFData, barIndex);

            if (this.InitiatorStrategy.ExecuteOnBarOpen)
            {
                askPrice = currentBar.Open - (currentBar.Open * (settings.Spread / 2 / 100));
                bidPrice = currentBar.Open + (currentBar.Open * (settings.Spread / 2 / 100));
            }
            else
            {
                askPrice = currentBar.Close - (currentBar.Close * (settings.Spread / 2 / 100));
                bidPrice = currentBar.Close + (currentBar.Close * (settings.Spread / 2 / 100));
            }

            switch (Side)
            {
                case TradeSides.Long:
                    //Validate stops and targets
                    switch (Type)
                    {

                        case TradeTypes.Market:
                            if (StopOrders.Any(x => x.ClosePrice >= bidPrice))
                            {
                                result += $"Stop price cannot be greater than entry price of a long trade: TradeInfo \r\n {ToString()} \r\n";
                            }

                            if (TargetOrders.Any(x => x.ClosePrice <= bidPrice))
                            {
                                result += $"Target price cannot be less than entry price of a long trade: TradeInfo \r\n {ToString()} \r\n";
                            }

                            break;
                        case TradeTypes.Limit:
                            if (StopOrders.Any(x => x.ClosePrice >= LimitEntryPrice))
                            {
                                result += $"Stop price cannot be greater than entry price of a long trade: TradeInfo \r\n {ToString()} \r\n";
                            }

                            if (TargetOrders.Any(x => x.ClosePrice <= LimitEntryPrice))
                            {
                                result += $"Target price cannot be less than entry price of a long trade: TradeInfo \r\n {ToString()} \r\n";
                            }

                            break;

                    }

                    break;
                case TradeSides.Short:
                    switch (Type)
                    {
                        case TradeTypes.Market:
                            if (StopOrders.Any(x => x.ClosePrice <= askPrice))
                            {
                                result += $"Stop price cannot be less than entry price of a short trade: TradeInfo \r\n {ToString()} \r\n";
                            }

                            if (TargetOrders.Any(x => x.ClosePrice >= askPrice))
                            {
                                result += $"Target price cannot be greater than entry price of a short trade: TradeInfo \r\n {ToString()} \r\n";
                            }


                            break;
                        case TradeTypes.Limit:
                            if (StopOrders.Any(x => x.ClosePrice <= LimitEntryPrice))
                            {
                                result += $"Stop price cannot be less than entry price of a short trade: TradeInfo \r\n {ToString()} \r\n";
                            }

                            if (TargetOrders.Any(x => x.ClosePrice >= LimitEntryPrice))
                            {
                                result += $"Target price cannot be greater than entry price of a short trade: TradeInfo \r\n {ToString()} \r\n";
                            }
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns concatenated problems for a modification, or an empty string. Only Open or
        /// PendingExecution trades may be modified. A new long stop may not be above askPrice and a
        /// new long target not below it; shorts are checked the other way against bidPrice. The
        /// comparisons are strict, so a level equal to the current price is accepted, unlike in
        /// ValidateTradeValues.
        /// </summary>
        private string ValidateModify(BacktesterSettings settings, int barIndex, LimitClose newTarget, LimitClose newStop)
        {
            string result = string.Empty;

            // Validate Bar assets
            OHLCEntry currentBar = Common.GetBarAtIndex(Instrument.MainTFData, barIndex);

            //Ask and bid only relevant for Long and Short trades respectively 

            double askPrice;
            double bidPrice;

            if (this.InitiatorStrategy.ExecuteOnBarOpen)
            {
                askPrice = currentBar.Open - (currentBar.Open * (settings.Spread / 2 / 100));
                bidPrice = currentBar.Open + (currentBar.Open * (settings.Spread / 2 / 100));
            }
            else
            {
                askPrice = currentBar.Close - (currentBar.Close * (settings.Spread / 2 / 100));
                bidPrice = currentBar.Close + (currentBar.Close * (settings.Spread / 2 / 100));
            }


            // validate position are still open
            if (State != TradeStates.Open && State != TradeStates.PendingExecution)
            {
                result += $"Trade cannot be modified, because it is not open  \r\n";
            }

            if (currentBar == null)
            {
                result += string.Format("Bar at index {0} does not exist\n", barIndex);
            }
            else
            {
                switch (Side)
                {
                    case TradeSides.Long:
                        if (newStop != null && newStop.ClosePrice > askPrice)
                        {
                            result += $"Stop price is larger than current market price for a long position: TradeInfo \r\n {ToString()} \r\n";
                        }

                        if (newTarget != null && newTarget.ClosePrice < askPrice)
                        {
                            result += $"Target price is less than current market price for a long position: TradeInfo \r\n {ToString()} \r\n";
                        }
                        break;
                    case TradeSides.Short:
                        if (newStop != null && newStop.ClosePrice < bidPrice)
                        {
                            result += $"Stop price is less than current market price for a short position: TradeInfo \r\n {ToString()} \r\n";
                        }

                        if (newTarget != null && newTarget.ClosePrice > bidPrice)
                        {
                            result += $"Target price is larger than current market price for a short position: TradeInfo \r\n {ToString()} \r\n";
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Treats index as one-based: index 3 selects the excursion whose Index is 2, provided
        /// Excursions has at least 2 items. It leaves null when none matches, and SingleOrDefault
        /// throws if several share that Index.
        /// </summary>
        public void SetActiveExcursion(int index)
        {
            this.ActiveExcursions = null;
            if (this.TradeAnalysis.Excursions.Count >= index - 1)
            {
                var excursion = this.TradeAnalysis.Excursions.SingleOrDefault(x => x.Index == (index - 1));
                this.ActiveExcursions = excursion;
            }

        }


        /// <summary>
        /// Copies the members onto a new instance after the default constructor has run, so that
        /// constructor's fresh Id and lists are overwritten. Lists such as TargetOrders, StopOrders
        /// and HistoricalStops end up as the same list objects, so changes made through the clone
        /// appear in the original. The FloatingPL assignment is discarded by its setter, and the
        /// clone recomputes that value.
        /// </summary>
        public BacktesterTrade Clone()
        {
            var clone = new BacktesterTrade
            {
                ExecutionBarIndex = this.ExecutionBarIndex,
                LimitEntryPrice = this.LimitEntryPrice,
                CloseBarIndex = this.CloseBarIndex,
                AccountSizeOnOpen = this.AccountSizeOnOpen,
                ActiveExcursions = this.ActiveExcursions,
                TradeAnalysis = this.TradeAnalysis,
                AccountSizeOnClose = this.AccountSizeOnClose,
                FloatingPL = this.FloatingPL,
                Instrument = this.Instrument,
                Id = this.Id,
                Side = this.Side,
                State = this.State,
                ClosedPL = this.ClosedPL,
                ExecutionPrice = this.ExecutionPrice,
                CloseDate = this.CloseDate,
                ExecutionDate = this.ExecutionDate,
                LastUpdateDate = this.LastUpdateDate,
                CreationDate = this.CreationDate,
                ClosePrice = this.ClosePrice,
                Volume = this.Volume,
                TargetOrders = this.TargetOrders,
                StopOrders = this.StopOrders,
                InitialTargets = this.InitialTargets,
                InitialStops = this.InitialStops,
                HistoricalStops = this.HistoricalStops,
                HistoricalTargets = this.HistoricalTargets,
                ParentTrade = this.ParentTrade,
                Type = this.Type,
                TradeExpiryDate = this.TradeExpiryDate,
                InitiatorStrategyId = this.InitiatorStrategyId,
                InitiatorSubStrategyType = this.InitiatorSubStrategyType,
                IsMargin = this.IsMargin,
                CustomStrategyProps = this.CustomStrategyProps,
                InitiatorStrategy = this.InitiatorStrategy
            };

            return clone;
        }
    }
}
