/*
 * Represents a request, raised by a VelteTec strategy for one instrument and bar index, to cancel
 * the trade named by TradeId. Its UniqueId combines the CANCEL prefix, the symbol, the trade id,
 * the last dot-separated part of the strategy and sub-strategy text, and the result's index in its
 * batch.
 */
using System.Linq;
using System.Security.Cryptography;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultCancel : VelteTecResult
    {
        public object TradeId { get; set; }

        /// <summary>
        /// Example: symbol EURUSD, TradeId 42, strategy text A.B.Swing, no sub-strategy, index 0
        /// gives CANCEL_EURUSD@42_Swing_undefinedsubstrat_0; TradeId is an object, so its ToString
        /// decides that part.
        /// </summary>
        public override string UniqueId => $"CANCEL_{Instrument.Symbol}@{TradeId}_{(TriggerStrategy == null ? "undefinedstrat" : TriggerStrategy.ToString().Split('.').Last())}_{(TriggerSubStrategy == null ? "undefinedsubstrat" : TriggerSubStrategy.ToString().Split('.').Last())}_{ResultIndexInBatch}";
        public override VelteTecExecResultType ResultType => VelteTecExecResultType.Cancel;

        public DiamondResultCancel(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, object[] optionalArgs) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
        }

        public DiamondResultCancel(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId) : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
        }

        /// <summary>
        /// Overloads without a log message pass string.Empty to the base constructor.
        /// </summary>
        public DiamondResultCancel(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, object[] optionalArgs) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
        }
        public DiamondResultCancel(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
        }
    }
}
