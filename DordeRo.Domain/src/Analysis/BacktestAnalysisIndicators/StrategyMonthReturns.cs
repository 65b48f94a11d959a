/*
 * Holds one month's return, where a null Value means no return is known; both constructors start
 * Rank at zero, and the one-argument form leaves Value null.
 */
namespace DordeRo.Domain.Analysis.BacktestAnalysisIndicators
{
    public class StrategyMonthReturns
    {
        public double? Value { get; set; }

        public int Month { get; set; }

        public double Rank { get; set; }

        public StrategyMonthReturns(int month)
        {
            Month = month;
            Value = null;
            Rank = 0;
        }

        public StrategyMonthReturns(int month, double? value)
        {
            Month = month;
            Value = value;
            Rank = 0;
        }
    }
}
