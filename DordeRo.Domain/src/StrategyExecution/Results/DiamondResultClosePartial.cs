/*
 * Represents a request from a VelteTec strategy to close only part of the trade named by TradeId,
 * the amount given by Volume. Its UniqueId adds the volume to the usual layout of prefix, symbol,
 * trade id, strategy parts and batch index. As a result, two partial closes of the same trade with
 * different volumes get distinct ids.
 */
using System.Linq;
using System.Security.Cryptography;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultClosePartial : VelteTecResult
    {
        public object TradeId { get; set; }

        public double Volume { get; set; }

        /// <summary>
        /// Example: EURUSD, TradeId 42, Volume 0.5, strategy text A.B.Swing, no sub-strategy, index
        /// 0 gives CLOSEPART_EURUSD@42_V-(0.5)_Swing_undefinedsubstrat_0. The volume text follows
        /// the current culture, so its decimal separator can differ between machines.
        /// </summary>
        public override string UniqueId => $"CLOSEPART_{Instrument.Symbol}@{TradeId}_V-({Volume})_{(TriggerStrategy == null ? "undefinedstrat" : TriggerStrategy.ToString().Split('.').Last())}_{(TriggerSubStrategy == null ? "undefinedsubstrat" : TriggerSubStrategy.ToString().Split('.').Last())}_{ResultIndexInBatch}";
        public override VelteTecExecResultType ResultType => VelteTecExecResultType.ClosePartial;

        public DiamondResultClosePartial(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, double volume, object[] optionalArgs) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
            Volume = volume;
            // Assigned after the base constructor has run, so this value is the one the object
            // keeps.
            ExecutionTf = executionTf;
        }
        public DiamondResultClosePartial(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, double volume) : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
            Volume = volume;
            ExecutionTf = executionTf;
        }

        /// <summary>
        /// Overloads without a log message pass string.Empty to the base, and otherwise set the
        /// same three properties.
        /// </summary>
        public DiamondResultClosePartial(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, double volume, object[] optionalArgs) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
            Volume = volume;
            ExecutionTf = executionTf;
        }
        public DiamondResultClosePartial(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, double volume) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
            Volume = volume;
            ExecutionTf = executionTf;
        }
    }
}
