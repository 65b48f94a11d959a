/*
 * Describes one candle: its time, three OHLCPrices sets for mid, bid and ask, a volume and a
 * completion flag.
 */
using System;

namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class Candle
    {
        public DateTime time { get; set; }
        public OHLCPrices mid { get; set; }

        public OHLCPrices bid { get; set; }
        public OHLCPrices ask { get; set; }
        public long volume { get; set; }
        public bool complete { get; set; }
    }
}
