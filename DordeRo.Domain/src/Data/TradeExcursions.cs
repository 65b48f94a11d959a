/*
 * Holds MFE and MAE for the entry at Index; the three-argument constructor rounds both to two
 * decimals, so 3.14159 becomes 3.14.
 */
using System;

namespace DordeRo.Domain.Data
{
    public class TradeExcursions
    {
        public double MFE { get; set; }
        public double MAE { get; set; }
        public int Index { get; set; }

        public TradeExcursions()
        {
        }
        public TradeExcursions(int index, double mfe, double mae)
        {
            this.Index = index;
            this.MFE = Math.Round(mfe, 2);
            this.MAE = Math.Round(mae, 2);
        }
    }
}
