namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// Marks that every bar of a historical data request has been sent.
    /// </summary>
    public class HistoricalDataEndMessage
    {
        public HistoricalDataEndMessage(int requestId)
        {
            this.RequestId = requestId;
        }

        public int RequestId { get; set; }
    }
}
