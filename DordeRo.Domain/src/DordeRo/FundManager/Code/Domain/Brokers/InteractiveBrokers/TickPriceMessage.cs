namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// A price tick of a market data subscription; Field is the TWS tick type (1 bid, 2 ask,
    /// 4 last, ...).
    /// </summary>
    public class TickPriceMessage
    {
        public TickPriceMessage(int requestId, int field, double price)
        {
            this.RequestId = requestId;
            this.Field = field;
            this.Price = price;
        }

        public int RequestId { get; set; }
        public int Field { get; set; }
        public double Price { get; set; }
    }
}
