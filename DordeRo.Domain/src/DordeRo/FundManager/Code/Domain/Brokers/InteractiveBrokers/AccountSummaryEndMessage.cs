namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// Marks that every tag of the account summary request has been sent.
    /// </summary>
    public class AccountSummaryEndMessage
    {
    }
}
