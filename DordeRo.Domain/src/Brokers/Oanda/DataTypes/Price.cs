/*
 * Pairs an instrument's bid and ask with their time; PricesResponse lists these.
 */
using System;

namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    internal class Price
    {
        public DateTime time;

        public string instrument { get; set; }

        public double bid { get; set; }

        public double ask { get; set; }
    }
}
