namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// Marks that every bar of a historical data request has been sent, with the span covered.
    /// </summary>
    public class HistoricalDataEndMessage
    {
        public HistoricalDataEndMessage(int requestId, string startDate, string endDate)
        {
            this.RequestId = requestId;
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public int RequestId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
