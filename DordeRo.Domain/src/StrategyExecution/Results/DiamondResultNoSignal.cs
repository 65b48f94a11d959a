/*
 * Result of kind NoSignal. It carries only the shared VelteTecResult data, and its four
 * constructors differ only in log text and optional arguments.
 */
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System;
using System.Linq;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultNoSignal : VelteTecResult
    {
        /// <summary>
        /// Contains Guid.NewGuid(), so each read of the same instance yields a new string. The
        /// value cannot be compared across reads or used as a stable key.
        /// </summary>
        public override string UniqueId =>
            "NOSIGNAL_" + Instrument.Symbol + "_" +
            (TriggerStrategy == null ? "undefinedstrat" : TriggerStrategy.ToString().Split('.').Last()) + "_" +
            (TriggerSubStrategy == null ? "undefinedsubstrat" : TriggerSubStrategy.ToString().Split('.').Last()) +
            "_" + Guid.NewGuid() + "_" + ResultIndexInBatch;

        public override VelteTecExecResultType ResultType => VelteTecExecResultType.NoSignal;

        /// <summary>
        /// Overloads without a log pass string.Empty to the base; those without optionalArgs call
        /// the shorter base constructor.
        /// </summary>
        public DiamondResultNoSignal(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object[] optionalArgs) : base(string.Empty, executionTf,
            triggerStrategy, instrument, barIndex, optionalArgs)
        { }

        public DiamondResultNoSignal(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex) : base(string.Empty, executionTf, triggerStrategy,
            instrument, barIndex)
        { }

        public DiamondResultNoSignal(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, object[] optionalArgs) : base(log, executionTf,
            triggerStrategy, instrument, barIndex, optionalArgs)
        { }

        public DiamondResultNoSignal(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex) : base(log, executionTf, triggerStrategy,
            instrument, barIndex)
        { }
    }
}
