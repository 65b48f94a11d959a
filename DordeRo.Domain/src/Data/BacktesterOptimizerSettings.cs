/*
 * Backtest settings plus the property to optimize and its min, max and step values. Clone copies
 * everything into a new instance: the strategy vendor and each strategy are cloned, while other
 * reference members are shared.
 */
using DordeRo.Domain.Inheritance;
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class BacktesterOptimizerSettings : BacktesterSettings
    {
        public OptimizationProperty PropertyToOptimize { get; set; }
        public double PopertyMinVal { get; set; }
        public double PopertyMaxVal { get; set; }
        public double PopertyStepVal { get; set; }
        public BacktesterOptimizerSettings() : base()
        {

        }
        /// <summary>
        /// Because this hides the base Clone with new, a call through a BacktesterSettings-typed
        /// reference runs the base version and returns a plain BacktesterSettings without the four
        /// optimizer values.
        /// </summary>
        public new BacktesterOptimizerSettings Clone()
        {
            var clone = new BacktesterOptimizerSettings()
            {
                CurrentBarDate = CurrentBarDate,
                StrategyVendor = StrategyVendor.Clone(),
                Portfolio = Portfolio,
                MarginMaintenanceBalance = MarginMaintenanceBalance,
                Log = Log,
                MainTimeframe = MainTimeframe,
                AllTrades = AllTrades,
                Backtester = Backtester,
                EqualizeDates = EqualizeDates,
                InitialAccountSize = InitialAccountSize,
                AccountSize = AccountSize,
                Spread = Spread,
                Slippage = Slippage,
                EdgeATRLength = EdgeATRLength,
                StartDate = StartDate,
                EndDate = EndDate,
                UseCachedPortfolioData = UseCachedPortfolioData,
                CacheFile = CacheFile,
                OutputDir = OutputDir,
                IncludeSuspiciousTrades = IncludeSuspiciousTrades,
                PropertyToOptimize = PropertyToOptimize,
                PopertyMinVal = PopertyMinVal,
                PopertyMaxVal = PopertyMaxVal,
                PopertyStepVal = PopertyStepVal
            };
            // Each strategy gets its own clone so runs do not share strategy state; Strategies
            // must be non-null here or the foreach throws.
            clone.Strategies = new List<VelteTec>();
            foreach (var strategy in Strategies)
            {
                clone.Strategies.Add(strategy.Clone());
            }
            return clone;
        }
    }
}
