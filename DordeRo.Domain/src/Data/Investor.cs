using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Data
{
    /// <summary>
    /// Investor holding a share of the fund; its ledger of deposits and withdrawals is kept in
    /// Transactions and mirrored to the database.
    /// </summary>
    [Serializable]
    public class Investor : IObservable
    {
        public Guid Id { get; set; }
        public string DisplayName => string.Format("{0} {1}", FirstName, LastName);
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public double TotalInvestment { get; set; }
        public double InvestmentPL { get; set; }
        public double DisposableInvestment { get; set; }
        public List<Transaction> Transactions { get; set; }

        public List<string> InvestedInAlgos { get; set; }
        public IMainWindowManipulator WindowManipulator { get; set; }

        public Investor()
        {

        }

        /// <summary>
        /// WindowManipulator is required here because deposits, withdrawals and deletions reach the
        /// database and fund assets through it.
        /// </summary>
        public Investor(string firstName, string lastName, List<string> algos, IMainWindowManipulator windowManipulator)
        {
            Id = Guid.NewGuid();
            FirstName = firstName;
            LastName = lastName;
            InvestedInAlgos = algos;
            TotalInvestment = 0;
            Transactions = new List<Transaction>();
            WindowManipulator = windowManipulator;
        }

        /// <summary>
        /// Deletes an existing transaction.
        /// Corrects investment data.
        /// </summary>
        public void DeleteTransaction(Transaction transaction)
        {
            // Matches by type, amount and date rather than by reference, so a copy of a stored
            // transaction can be deleted; with duplicates only the first match goes.
            Transaction tr = Transactions.FirstOrDefault(x => x.Type == transaction.Type && x.Amount == transaction.Amount && x.Date == transaction.Date);

            if (tr != null)
            {
                Transactions.Remove(tr);

                // Reverses the transaction's effect on TotalInvestment and DisposableInvestment;
                // InvestmentPL is left as it is.
                if (tr.Type == TransactionTypes.Deposit)
                {
                    TotalInvestment -= tr.Amount;
                    DisposableInvestment -= tr.Amount;
                }
                else if (tr.Type == TransactionTypes.Withdrawal)
                {
                    TotalInvestment += tr.Amount;
                    DisposableInvestment += tr.Amount;
                }

                // The database row is removed only when an in-memory match was found.
                WindowManipulator.GetDatabase().DeleteTransaction(this, tr);
            }
        }

        /// <summary>
        /// Deposits new funds to the total fund.
        /// </summary>
        public void AddFunds(double amount, DateTime date)
        {
            // The ledger, totals, database and fund assets are all updated in the same call, so
            // they stay in step only if none of these calls throws.
            Transactions.Add(new Transaction(TransactionTypes.Deposit, amount, date));
            TotalInvestment += amount;
            DisposableInvestment += amount;
            Notify();
            WindowManipulator.GetDatabase().Deposit(this, amount, date);

            WindowManipulator.GetFundAssets().AddFunds(amount);
        }
        /// <summary>
        /// Withdrawals fund based on the given factor.
        /// If the disposable investment for this investor that is not currently bound to open positions is greater than amount,
        /// the investment is correctly withdrawn from the total fund.
        /// </summary>
        public bool Withdraw(double amount, out string message)
        {
            message = string.Empty;

            // Only money not bound to open positions can leave; an amount equal to
            // DisposableInvestment is allowed.
            if (this.DisposableInvestment >= amount)
            {  
                // The fund's own withdrawal is tried first, so a refusal leaves the investor's
                // figures, ledger and database as they were.
                if (!WindowManipulator.GetFundAssets().Withdraw(amount, out message))
                {
                    return false;
                }

                // Fraction of the stake being withdrawn, used to shrink total and P/L
                // proportionally. Example: 1000 invested, P/L 200, withdraw 250 gives factor 0.25,
                // so total 750 and P/L 150. A zero TotalInvestment makes the factor infinite or
                // NaN.
                double factor = amount / this.TotalInvestment;
                this.TotalInvestment -= this.TotalInvestment * factor;
                this.InvestmentPL -= this.InvestmentPL * factor;
                this.DisposableInvestment -= amount;
                // Dated now, because this overload stamps DateTime.Now. The database row takes the
                // same date, so deleting the transaction later finds its row.
                Transactions.Add(new Transaction(TransactionTypes.Withdrawal, amount));
                WindowManipulator.GetDatabase().Withdraw(this, amount, Transactions.Last().Date);
                Notify();

                return true;
            }
            else
            {
                message = "Withdrawal amount is greater than currently disposable investment for this investor, please close a portion of open positions to increase disposable investment to be payed out to this investor.";
                return false;
            }
        }
    }
}
