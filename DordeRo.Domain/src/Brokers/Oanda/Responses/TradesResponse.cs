/*
 * Lists TradeData entries with the last transaction ID as a string, unlike AccountResponse's int.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class TradesResponse
    {
        public List<TradeData> trades { get; set; }
        public string lastTransactionID { get; set; }
    }
}
