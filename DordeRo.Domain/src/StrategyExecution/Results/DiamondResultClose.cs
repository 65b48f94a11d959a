/*
 * Represents a request from a VelteTec strategy to fully close the trade named by TradeId on one
 * instrument at a given bar index. UniqueId follows the cancel result's layout but uses the CLOSE
 * prefix, so a close and a cancel for the same trade never share an id.
 */
using System.Linq;
using System.Security.Cryptography;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultClose : VelteTecResult
    {
        public object TradeId { get; set; }

        /// <summary>
        /// Example: symbol GBPUSD, TradeId 7, strategy text X.Trend, sub-strategy text X.Exit,
        /// index 1 gives CLOSE_GBPUSD@7_Trend_Exit_1.
        /// </summary>
        public override string UniqueId => $"CLOSE_{Instrument.Symbol}@{TradeId}_{(TriggerStrategy == null ? "undefinedstrat" : TriggerStrategy.ToString().Split('.').Last())}_{(TriggerSubStrategy == null ? "undefinedsubstrat" : TriggerSubStrategy.ToString().Split('.').Last())}_{ResultIndexInBatch}";
        public override VelteTecExecResultType ResultType => VelteTecExecResultType.Close;

        public DiamondResultClose(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, object[] optionalArgs) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
        }

        public DiamondResultClose(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId) : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
        }

        /// <summary>
        /// Without a log message, string.Empty is passed to the base constructor.
        /// </summary>
        public DiamondResultClose(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, object[] optionalArgs) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
        }
        public DiamondResultClose(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
        }
    }
}
