namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// One tag of an account summary; the value stays text as TWS sends it.
    /// </summary>
    public class AccountSummaryMessage
    {
        public AccountSummaryMessage(string account, string tag, string value)
        {
            this.Account = account;
            this.Tag = tag;
            this.Value = value;
        }

        public string Account { get; set; }
        public string Tag { get; set; }
        public string Value { get; set; }
    }
}
