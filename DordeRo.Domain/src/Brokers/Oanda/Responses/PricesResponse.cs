/*
 * Holds Price entries together with a response time kept as a long.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class PricesResponse
    {
        public long time { get; set; }
        public List<Price> prices { get; set; }
    }
}
