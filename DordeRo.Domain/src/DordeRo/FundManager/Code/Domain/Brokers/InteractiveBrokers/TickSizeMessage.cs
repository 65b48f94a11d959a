namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// A size tick of a market data subscription; Field is the TWS tick type (5 last size,
    /// 8 volume, ...).
    /// </summary>
    public class TickSizeMessage
    {
        public TickSizeMessage(int requestId, int field, int size)
        {
            this.RequestId = requestId;
            this.Field = field;
            this.Size = size;
        }

        public int RequestId { get; set; }
        public int Field { get; set; }
        public int Size { get; set; }
    }
}
