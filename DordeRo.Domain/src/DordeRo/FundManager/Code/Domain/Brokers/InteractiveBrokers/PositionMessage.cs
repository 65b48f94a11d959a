using IBApi;

namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// One position of an account as TWS reports it: signed size (negative for short) and
    /// average cost.
    /// </summary>
    public class PositionMessage
    {
        public PositionMessage(string account, Contract contract, double position, double averageCost)
        {
            this.Account = account;
            this.Contract = contract;
            this.Position = position;
            this.AverageCost = averageCost;
        }

        public string Account { get; set; }
        public Contract Contract { get; set; }
        public double Position { get; set; }
        public double AverageCost { get; set; }
    }
}
