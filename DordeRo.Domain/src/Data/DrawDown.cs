/*
 * Holds one drawdown as its duration, its percentage and its amount; the constructor sets all
 * three, and the public setters leave them mutable.
 */
using System;

namespace DordeRo.Domain.Data
{
    public class DrawDown
    {
        #region Properties
        public TimeSpan Lenght { get; set; }
        public double Percentage { get; set; }
        public double Amount { get; set; }
        #endregion

        #region Constructors
        public DrawDown(TimeSpan lenght, double percentage, double amount)
        {
            Lenght = lenght;
            this.Percentage = percentage;
            this.Amount = amount;
        }
        #endregion
    }
}
