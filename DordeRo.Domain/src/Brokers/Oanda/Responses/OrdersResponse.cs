/*
 * Holds one page of Order entries plus a nextPage string for fetching more.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class OrdersResponse
    {
        public List<Order> orders { get; set; }
        public string nextPage { get; set; }
    }
}
