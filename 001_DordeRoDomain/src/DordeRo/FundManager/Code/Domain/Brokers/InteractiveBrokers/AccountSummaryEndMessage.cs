namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// Marks that every tag of the account summary request has been sent.
    /// </summary>
    public class AccountSummaryEndMessage
    {
        public AccountSummaryEndMessage(int requestId)
        {
            this.RequestId = requestId;
        }

        public int RequestId { get; set; }
    }
}
