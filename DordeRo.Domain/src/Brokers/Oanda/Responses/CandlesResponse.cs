/*
 * Carries the candles returned for one instrument at one granularity, both given as strings.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class CandlesResponse
    {
        public string instrument { get; set; }
        public string granularity { get; set; }
        public List<Candle> candles { get; set; }       
    }
}
