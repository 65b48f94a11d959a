namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// One tag of an account summary; the value stays text as TWS sends it.
    /// </summary>
    public class AccountSummaryMessage
    {
        public AccountSummaryMessage(int requestId, string account, string tag, string value, string currency)
        {
            this.RequestId = requestId;
            this.Account = account;
            this.Tag = tag;
            this.Value = value;
            this.Currency = currency;
        }

        public int RequestId { get; set; }
        public string Account { get; set; }
        public string Tag { get; set; }
        public string Value { get; set; }
        public string Currency { get; set; }
    }
}
