namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    /// <summary>
    /// A pending order as the service describes it, such as the take profit or stop loss of a
    /// trade.
    /// </summary>
    public class Order
    {
        public double price { get; set; }
    }
}
