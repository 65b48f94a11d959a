/*
 * A ledger entry of type, amount and date. The two-argument constructor stamps DateTime.Now, while
 * the three-argument one takes the given date; Investor.DeleteTransaction finds entries by
 * matching all three fields.
 */
using DordeRo.Domain.Enums;
using System;

namespace DordeRo.Domain.Data
{
    [Serializable]
    public class Transaction
    {
        public TransactionTypes Type { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }

        public Transaction()
        {

        }
        public Transaction(TransactionTypes type, double amount)
        {
            this.Type = type;
            this.Amount = amount;
            this.Date = DateTime.Now;
        }
        public Transaction(TransactionTypes type, double amount, DateTime date)
        {
            this.Type = type;
            this.Amount = amount;
            this.Date = date;
        }
    }
}
