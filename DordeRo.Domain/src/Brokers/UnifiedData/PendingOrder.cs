/*
 * Describes a pending order with its parent ID, symbol, volume, side and order type; the internal
 * setters let only this assembly assign them.
 */
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Brokers.UnifiedData
{
    public class PendingOrder
    {
        public int Id { get; internal set; }
        public int ParentId { get; internal set; }
        public string Symbol { get; internal set; }
        public double Volume { get; internal set; }
        public TradeSides Side { get; internal set; }
        public TradeTypes OrderType { get; internal set; }
    }
}
