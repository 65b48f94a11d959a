/*
 * Wraps the list of Instrument entries returned by an instruments request.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class InstrumentsResponse
    {
        public List<Instrument> instruments { get; set; }
    }
}
