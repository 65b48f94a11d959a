/*
 * Pairs a trade ID with the units a transaction applied to it.
 */
namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class TransactionTrade
    {
        public string tradeID { get; set; }
        public double units { get; set; }
    }
}
