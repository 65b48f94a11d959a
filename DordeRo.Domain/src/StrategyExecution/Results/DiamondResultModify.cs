/*
 * Represents a result of kind ModifyPosition for one trade. It stores the trade id as an untyped
 * object, a single stop and a single target LimitClose, and a CloseOrdersIfNull flag. The four
 * constructors vary only in log text and optional arguments, and all assign the same fields.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System.Linq;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultModify : VelteTecResult
    {
        /// <summary>
        /// Built on each read from the symbol, trade id, stop, target, strategy names and batch
        /// index. TradeId goes in through string concatenation, so a null id adds an empty segment,
        /// for example MODIFY_EURUSD__S-(…)_T-(…)_Breakout_undefinedsubstrat_0.
        /// </summary>
        public override string UniqueId => "MODIFY_" + Instrument.Symbol + "_" + TradeId + "_S-(" + LimitsPrintable(Stop) +
                                           ")_T-(" + LimitsPrintable(Target) + ")_" +
                                          (TriggerStrategy == null ? "undefinedstrat" : TriggerStrategy.ToString().Split('.').Last()) + "_" +
                                          (TriggerSubStrategy == null ? "undefinedsubstrat" : TriggerSubStrategy.ToString().Split('.').Last()) + "_" + ResultIndexInBatch;
        public override VelteTecExecResultType ResultType => VelteTecExecResultType.ModifyPosition;
        /// <summary>
        /// Typed as object, so ids of any type are accepted; nothing here checks the type.
        /// </summary>
        public object TradeId { get; set; }
        public LimitClose Target { get; set; }
        public LimitClose Stop { get; set; }
        /// <summary>
        /// Every constructor stores this flag as given. UniqueId omits it, so two results differing
        /// only in this flag share the same id.
        /// </summary>
        public bool CloseOrdersIfNull { get; set; }

        public DiamondResultModify(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, LimitClose target, LimitClose stop, bool closeOrdersIfNull,
           object[] optionalArgs) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
            Target = target;
            Stop = stop;
            CloseOrdersIfNull = closeOrdersIfNull;
            ExecutionTf = executionTf;
        }

        public DiamondResultModify(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, LimitClose target, LimitClose stop, bool closeOrdersIfNull) : base(string.Empty, executionTf,
            triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
            Target = target;
            Stop = stop;
            CloseOrdersIfNull = closeOrdersIfNull;
            ExecutionTf = executionTf;
        }

        public DiamondResultModify(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, LimitClose target, LimitClose stop, bool closeOrdersIfNull,
              object[] optionalArgs) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            TradeId = tradeId;
            Target = target;
            Stop = stop;
            CloseOrdersIfNull = closeOrdersIfNull;
            ExecutionTf = executionTf;
        }

        public DiamondResultModify(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object tradeId, LimitClose target, LimitClose stop, bool closeOrdersIfNull) : base(log, executionTf,
            triggerStrategy, instrument, barIndex)
        {
            TradeId = tradeId;
            Target = target;
            Stop = stop;
            CloseOrdersIfNull = closeOrdersIfNull;
            ExecutionTf = executionTf;
        }
    }
}
