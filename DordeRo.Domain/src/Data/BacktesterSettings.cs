/*
 * Settings for a backtest run: account size, spread, slippage, date range, caching and output
 * options on top of the shared execution settings, with a Clone that builds a new copy for a
 * separate run.
 */
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class BacktesterSettings : StrategyExecutionSettings
    {
        /// <summary>
        /// Left out of JSON, so settings read back from JSON have a null Backtester until one is
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public Backtester Backtester { get; set; }
        public bool EqualizeDates { get; set; }
        public decimal InitialAccountSize { get; set; }
        public decimal AccountSize { get; set; }
        public double Spread { get; set; }
        public double Slippage { get; set; }
        public int EdgeATRLength { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool UseCachedPortfolioData { get; set; }
        public string CacheFile { get; set; }
        public string OutputDir { get; set; }
        public bool IncludeSuspiciousTrades { get; set; }
        public BacktesterSettings() : base()
        {

        }
        /// <summary>
        /// Hides the base Clone; the vendor and strategies are cloned, while Portfolio, Log,
        /// AllTrades and Backtester stay shared with the source, so a trade added through one
        /// copy's list shows in the other's.
        /// </summary>
        public new BacktesterSettings Clone()
        {
            // The derived optimizer settings repeat this member list in their own Clone, so a
            // property added here must be added there too or optimizer clones lose it.
            var clone = new BacktesterSettings()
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
                IncludeSuspiciousTrades = IncludeSuspiciousTrades
            };
            // Strategies must be non-null, or the foreach throws.
            clone.Strategies = new List<VelteTec>();
            foreach (var strategy in Strategies)
            {
                clone.Strategies.Add(strategy.Clone());
            }
            return clone;
        }
    }
}
