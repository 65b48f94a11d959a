/*
 * Wraps the list of Position entries returned for an account.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class PositionsResponse
    {
        public List<Position> positions { get; set; }
    }
}
