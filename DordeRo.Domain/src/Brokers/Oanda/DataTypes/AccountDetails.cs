/*
 * Holds an account's balance, realized and unrealized P/L, margin figures, its counts of open
 * trades, positions and pending orders, and its trades as TradeData; AccountResponse wraps it.
 */
namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class AccountDetails
    {
        public string id;
        public string alias;
        public double balance { get; set; }
        public double unrealizedPl { get; set; }
        public double realizedPl { get; set; }
        public double marginUsed { get; set; }
        public double marginAvailable { get; set; }
        public int openTradeCount;
        public int openPositionCount;
        public int pendingOrderCount;
        public double marginRate;
        public string currency;
        

        public TradeData[] trades;

    }
}
