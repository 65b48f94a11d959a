/*
 * Holds four double prices; Candle uses it for its mid, bid and ask sets.
 */
namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class OHLCPrices
    {
        public double o { get; set; }
        public double h { get; set; }
        public double l { get; set; }
        public double c { get; set; }
    }
}
