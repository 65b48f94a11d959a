/*
 * Tracks a fund's total, its profit or loss and its disposable balance, and calls Notify after
 * each successful deposit or withdrawal. Withdraw succeeds only when the disposable balance covers
 * the amount; otherwise it returns false with a message and changes nothing.
 */
using DordeRo.Domain.Inheritance;
using System;

namespace DordeRo.Domain.Data
{
    [Serializable()]
    public class FundAssets : IObservable
    {
        #region Properties
        public double TotalFunds { get; set; }
        public double ProfitLoss { get; set; }
        public double DisposableFunds { get; set; }

        /// <summary>
        /// Only the second constructor sets this; the parameterless one leaves it null.
        /// </summary>
        private IMainWindowManipulator WindowManipulator { get; set; }
        #endregion

        #region Constructors
        public FundAssets() { }
        public FundAssets(IMainWindowManipulator windowManipulator)
        {
            this.TotalFunds = 0;
            this.ProfitLoss = 0;
            this.DisposableFunds = 0;

            this.WindowManipulator = windowManipulator;
        }
        #endregion

        #region Methods
        public void AddFunds(double amount) 
        {
            this.TotalFunds += amount;
            this.DisposableFunds += amount;
            Notify();
        }
        public bool Withdraw(double amount, out string message)
        {
            message = string.Empty;
            if (this.DisposableFunds >= amount)
            {
                // Total and profit or loss shrink by the same share, while disposable funds drop
                // by the full amount. Example: total 1000, profit 200, disposable 600, withdraw
                // 300 gives a ratio of 0.3, then total 700, profit 140 and disposable 300.
                double ratio = amount / this.TotalFunds;
                this.TotalFunds -= this.TotalFunds * ratio;
                this.ProfitLoss -= this.ProfitLoss * ratio;
                this.DisposableFunds -= amount;
                Notify();
                return true;
            }
            else 
            {
                message = "Withdrawal amount is greater than currently disposable amount of funds.";
                return false;
            }
        }
        #endregion
    }
}
