namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// One bar of a historical data request. Date is "yyyyMMdd" for daily and longer bars and
    /// "yyyyMMdd  HH:mm:ss" (two spaces) for intraday bars.
    /// </summary>
    public class HistoricalDataMessage
    {
        public HistoricalDataMessage(int requestId, string date, double open, double high, double low, double close, long volume)
        {
            this.RequestId = requestId;
            this.Date = date;
            this.Open = open;
            this.High = high;
            this.Low = low;
            this.Close = close;
            this.Volume = volume;
        }

        public int RequestId { get; set; }
        public string Date { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
    }
}
