/*
 * Holds one broker trade as received, with its unit counts, side, prices, attached take-profit and
 * stop-loss orders and P/L; ExecutorTrade's constructor turns it into the unified trade model.
 */
using System;

namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class TradeData
    {
        public string id { get; set; }
        [System.ComponentModel.DisplayName("Initil Units")]
        public decimal initialUnits { get; set; }
        [System.ComponentModel.DisplayName("Side")]
        public string side { get; set; }
        [System.ComponentModel.DisplayName("Instrument")]
        public string instrument { get; set; }
        [System.ComponentModel.DisplayName("Execution Price")]
        public double price { get; set; }
        [System.ComponentModel.DisplayName("Take Profit")]
        public Order takeProfitOrder { get; set; }
        [System.ComponentModel.DisplayName("Stop Loss")]
        public Order stopLossOrder { get; set; }
        [System.ComponentModel.DisplayName("Trailing Stop")]
        public int trailingStop { get; set; }
        public DateTime openTime { get; set; }
        /// <summary>
        /// ExecutorTrade maps "OPEN" to open and "CLOSED" or "CLOSE_WHEN_TRADEABLE" to closed; any
        /// other value leaves its State unset.
        /// </summary>
        public string state { get; set; }
        public decimal currentUnits { get; set; }
        public double realizedPL { get; set; }

        public double unrealizedPL { get; set; }
        public double averageClosePrice { get; set; }
        public DateTime closeTime { get; set; }
    }
}
