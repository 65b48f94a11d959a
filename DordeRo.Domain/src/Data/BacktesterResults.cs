/*
 * Pairs the settings a backtest ran with and its trade list, and derives active and closed subsets
 * from that list by trade state on each read.
 */
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Data
{
    public class BacktesterResults
    {
        public BacktesterSettings SettingsUsed { get; set; }
        public List<BacktesterTrade> AllTrades { get; set; }
        /// <summary>
        /// Each read builds a new list from AllTrades, so it reflects the current states; AllTrades
        /// left null by the parameterless constructor makes this throw.
        /// </summary>
        public List<BacktesterTrade> ActiveTrades { get { return AllTrades.Where(x => x.State == TradeStates.Open || x.State == TradeStates.PendingExecution).ToList(); } }
        /// <summary>
        /// Stop and target exits count as closed; a trade in any state not named here or above
        /// appears in neither subset.
        /// </summary>
        public List<BacktesterTrade> ClosedTrades { get { return AllTrades.Where(x => x.State == TradeStates.Closed || x.State == TradeStates.StopHit  || x.State == TradeStates.TargetHit).ToList(); } }

        public BacktesterResults()
        {

        }
        public BacktesterResults(List<BacktesterTrade> allTrades, BacktesterSettings settingsUsed)
        {
            this.AllTrades = allTrades;
            this.SettingsUsed = settingsUsed;
        }
    }
}
