/*
 * Holds a length, a computed value and a trade count; the parameterless constructor leaves all
 * three at zero.
 */
namespace DordeRo.Domain.Analysis.BacktestAnalysisIndicators
{
    public class ERatio
    {
        public int Length { get; set; }

        public int TradeCount { get; set; }

        public double Value { get; set; }

        public ERatio()
        {

        }

        public ERatio(int length, double value, int tradeCount)
        {
            Length = length;
            Value = value;
            TradeCount = tradeCount;
        }
    }
}
