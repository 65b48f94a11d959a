/*
 * Records one broker transaction: the ids linking it to account, batch, request and order, the
 * instrument, units and prices, its P/L, financing and resulting balance, and the trades it
 * opened, closed or reduced.
 */
using System;
using DordeRo.Domain.Brokers.Oanda.Responses;
namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class Transaction
    {
        public string id { get; set; }
        public DateTime time { get; set; }
        public int userId { get; set; }
        public string accountID { get; set; }
        public string type { get; set; }
        public string batchID { get; set; }
        public string requestID { get; set; }
        public string orderID { get; set; }
        public string clientOrderID { get; set; }
        public string instrument { get; set; }
        public double units { get; set; }
        public double price { get; set; }
        public double fullPrice { get; set; }
        public string reason { get; set; }
        public double pl { get; set; }
        public double financing { get; set; }
        public double commision { get; set; }
        public double accountBalance { get; set; }
        public TransactionTrade tradeOpened { get; set; }
        /// <summary>
        /// Closed trades come as an array, whereas the opened and reduced trades are single
        /// TransactionTrade values.
        /// </summary>
        public TransactionTrade[] tradesClosed { get; set; }
        public TransactionTrade tradeReduced { get; set; }
    }
}
