/*
 * Extends backtest results with the one property and value an optimizer run used, plus an analysis
 * computed once in the constructor from the closed trades and initial account size.
 */
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Helpers;
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class BacktesterOptimizerResults : BacktesterResults
    {
        public string DisplayName { get { return $"{PropertyName} = {PropertyValue}"; } }
        public string PropertyName { get; set; }
        public double PropertyValue { get; set; }
        public BacktestAnalysisResult Analysis { get; set; }

        public BacktesterOptimizerResults():base()
        {
        }
        public BacktesterOptimizerResults(LogMessenger log, string property, double value, List<BacktesterTrade> allTrades, BacktesterSettings settingsUsed) : base(allTrades, settingsUsed)
        {
            this.PropertyName = property;
            this.PropertyValue = value;
            // ClosedTrades is filtered at this moment, so trades changed afterwards do not update
            // Analysis; the parameterless constructor leaves Analysis null.
            this.Analysis = new BacktestAnalysisResult(ClosedTrades, SettingsUsed.InitialAccountSize, log);
        }
    }
}
