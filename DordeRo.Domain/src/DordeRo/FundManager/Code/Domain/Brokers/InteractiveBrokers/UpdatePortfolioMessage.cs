/*
 * Holds one portfolio update for an account: an IBApi Contract with its position, market price and
 * value, average cost, and unrealized and realized profit and loss. The constructor sets every
 * value through the public properties, which only read and write the private fields, so an
 * instance stays open to change after it is built.
 */
using IBApi;

namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    class UpdatePortfolioMessage
    {
        /// <summary>
        /// Backing fields for the properties below; the constructor fills them through those
        /// properties, never directly.
        /// </summary>
        Contract contract;
        double position;
        double marketPrice;
        double marketValue;
        double averageCost;
        double unrealizedPNL;
        double realizedPNL;
        string accountName;
        public UpdatePortfolioMessage(Contract contract, double position, double marketPrice, double marketValue, double averageCost, double unrealizedPNL, double realizedPNL, string accountName)
        {
            this.Contract = contract;
            this.Position = position;
            this.MarketPrice = marketPrice;
            this.MarketValue = marketValue;
            this.AverageCost = averageCost;
            this.UnrealizedPNL = unrealizedPNL;
            this.RealizedPNL = realizedPNL;
            this.AccountName = accountName;
        }

        public Contract Contract { get => contract; set => contract = value; }
        public double Position { get => position; set => position = value; }
        public double MarketPrice { get => marketPrice; set => marketPrice = value; }
        public double MarketValue { get => marketValue; set => marketValue = value; }
        public double AverageCost { get => averageCost; set => averageCost = value; }
        public double UnrealizedPNL { get => unrealizedPNL; set => unrealizedPNL = value; }
        public double RealizedPNL { get => realizedPNL; set => realizedPNL = value; }
        public string AccountName { get => accountName; set => accountName = value; }
    }
}
