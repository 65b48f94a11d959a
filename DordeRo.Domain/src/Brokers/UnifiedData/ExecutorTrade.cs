/*
 * Builds the unified trade model from broker trade data and adds volume checks on its stop and
 * target orders. The TradeData constructor copies ids, sizes, prices, dates and P/L, turns the
 * attached take-profit and stop-loss orders into LimitClose entries, derives side and state, and
 * looks up the instrument by symbol. ExtractBacktesterTrade copies the ITrade properties onto a
 * new BacktesterTrade by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Brokers.UnifiedData
{
    public class ExecutorTrade : ITrade
    {
        /// <summary>
        /// The TradeData constructor fills this from the same symbol lookup as Instrument, so both
        /// refer to the same object.
        /// </summary>
        public Instrument UnifiedInstrument { get; set; }
        public double InitialTradeSize { get; set; }
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }
        public string InfoMessage { get; set; }
        public bool CloseButtonEnabled { get; set; } = true;
        public string InitialOrderId { get; set; }
        public string AccountId { get; set; }
        public string ContractPrintable
        {
            get
            {
                // A null contract type becomes an empty string; only "OPT" gets the option details
                // appended, as "OPT_<expiry>_<strike>_<right>", and any other type is returned
                // alone.
                string contract = this.Instrument.ContractInformation.Type ?? "";
                if (this.Instrument.ContractInformation.Type == "OPT")
                {                    
                    contract += $"_{this.Instrument.ContractInformation.OptionExpirationDate}_{this.Instrument.ContractInformation.OptionStrike}_{this.Instrument.ContractInformation.OptionRight}";
                }
                return contract;
            }
        }

        public double TotalStopVolume
        {
            get
            {
                // Sums CloseVolume over all stop orders; an empty list gives 0, and stops of 2 and
                // 3 give 5.
                if (StopOrders.Count > 0)
                {
                    return StopOrders.Sum(x => x.CloseVolume);
                }
                else
                    return 0;
            }
        }
        public double TotalTargetVolume
        {
            get
            {
                if (TargetOrders.Count > 0)
                {
                    return TargetOrders.Sum(x => x.CloseVolume);
                }
                else
                    return 0;
            }
        }
        public bool IsVolumeCoveredByStops
        {
            get
            {
                // Covered when stop volumes reach or exceed the trade volume: stops totalling 5
                // cover a volume of 5 but not 6.
                if (TotalStopVolume >= this.Volume)
                    return true;
                else
                    return false;
            }
        }
        public bool IsVolumeCoveredByTargets
        {
            get
            {
                if (TotalTargetVolume >= this.Volume)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Maps a broker TradeData onto the unified fields; unit counts convert from decimal to
        /// double and realized P/L from double to decimal.
        /// </summary>
        public ExecutorTrade(TradeData trade, List<Instrument> allInstruments)
        {
            Id = trade.id;
            InitialTradeSize = Convert.ToDouble(trade.initialUnits);
            Volume = Convert.ToDouble(trade.currentUnits);
            FloatingPL = trade.unrealizedPL;
            ClosedPL = Convert.ToDecimal(trade.realizedPL);
            Symbol = trade.instrument;
            ExecutionPrice = trade.price;
            ExecutionDate = trade.openTime;
            CloseDate = trade.closeTime;
            if (trade.takeProfitOrder != null)
            {
                // Each broker take-profit or stop-loss becomes one LimitClose at that order's
                // price and is passed the current Volume, which is why Volume is assigned above
                // first.
                AddTarget(new LimitClose(trade.takeProfitOrder.price, Volume));
            }
            if (trade.stopLossOrder != null)
            {
                AddStop(new LimitClose(trade.stopLossOrder.price, Volume));
            }
            ClosePrice = trade.averageClosePrice;
            // Side comes from the sign of initialUnits: 10 gives Long, -10 gives Short, and 0
            // leaves Side unchanged.
            if (trade.initialUnits > 0)
            {
                Side = TradeSides.Long;
            }

            if (trade.initialUnits < 0)
            {
                Side = TradeSides.Short;
            }
            // "CLOSE_WHEN_TRADEABLE" counts as closed; any other state string leaves State
            // unchanged.
            if (trade.state == "OPEN")
            {
                State = TradeStates.Open;
            }
            if (trade.state == "CLOSED" || trade.state == "CLOSE_WHEN_TRADEABLE")
            {
                State = TradeStates.Closed;
            }

            // SingleOrDefault yields null when no instrument has this symbol and throws
            // InvalidOperationException when more than one does.
            this.Instrument = allInstruments.SingleOrDefault(x => x.Symbol == this.Symbol);
            this.UnifiedInstrument = allInstruments.SingleOrDefault(x => x.Symbol == this.Symbol);
        }
        /// <summary>
        /// Creates empty target, stop, initial stop and initial target lists so the volume totals
        /// can be read on a fresh trade.
        /// </summary>
        public ExecutorTrade()
        {
            TargetOrders = new List<LimitClose>();
            StopOrders = new List<LimitClose>();
            InitialStops = new List<LimitClose>();
            InitialTargets = new List<LimitClose>();
        }
        /// <summary>
        /// The order lists are assigned by reference, so a change to one trade's stops or targets
        /// also shows in the copy.
        /// </summary>
        public ExecutorTrade(ExecutorTrade trade)
        {
            this.Instrument = trade.Instrument;
            this.InitialTradeSize = trade.InitialTradeSize;
            this.ErrorMessage = trade.ErrorMessage;
            this.WarningMessage = trade.WarningMessage;
            this.InfoMessage = trade.InfoMessage;
            this.Id = trade.Id;
            this.Symbol = trade.Symbol;
            this.Side = trade.Side;
            this.State = trade.State;
            this.FloatingPL = trade.FloatingPL;
            this.ClosedPL = trade.ClosedPL;
            this.LimitEntryPrice = trade.LimitEntryPrice;
            this.ExecutionPrice = trade.ExecutionPrice;
            this.CloseDate = trade.CloseDate;
            this.ExecutionDate = trade.ExecutionDate;
            this.CreationDate = trade.CreationDate;
            this.ClosePrice = trade.ClosePrice;
            this.Volume = trade.Volume;
            this.TargetOrders = trade.TargetOrders;
            this.StopOrders = trade.StopOrders;
            this.HistoricalStops = trade.HistoricalStops;
            this.HistoricalTargets = trade.HistoricalTargets;
            this.InitialStops = trade.InitialStops;
            this.InitialTargets= trade.InitialTargets;
            this.ParentTrade = trade.ParentTrade;
            this.Type = trade.Type;
            this.TradeExpiryDate = trade.TradeExpiryDate;

        }

        /// <summary>
        /// Reads each writable public property that ITrade exposes from this trade and writes it to
        /// a new BacktesterTrade; list values stay shared between the two trades.
        /// </summary>
        public BacktesterTrade ExtractBacktesterTrade()
        {
            BacktesterTrade newTrade = new BacktesterTrade();
            var tradeProps = typeof(ITrade).GetProperties();

            foreach (var prop in tradeProps)
            {
                if (prop.CanWrite)
                {
                    prop.SetValue(newTrade, prop.GetValue(this));
                }
            }

            return newTrade;
        }
    }
}
