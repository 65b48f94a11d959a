/*
 * Reports a non-fatal error from a strategy run as a result object with a message, plus the common
 * result data handed to the VelteTecResult base. The overloads vary only in whether a signal log
 * and optional arguments are given; a missing log becomes string.Empty. ResultType reports ERROR,
 * which separates this type from the fatal error result.
 */
using System;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultErrorNonFatal : VelteTecResult
    {
        public string Message { get; set; }

        public override string UniqueId
        {
            // Uses the ERROR_ prefix and a fresh Guid on each read, so the returned string is
            // different every time the property is read, even on one object. Instrument must be
            // non-null here.
            get { return "ERROR_" + Instrument.Symbol + "_" + (this.TriggerStrategy == null ? "undefinedstrat" : this.TriggerStrategy.ToString().Split('.').Last()) + "_" + (this.TriggerSubStrategy == null ? "undefinedsubstrat" : this.TriggerSubStrategy.ToString().Split('.').Last()) + "_" + Guid.NewGuid().ToString() + "_" + this.ResultIndexInBatch; }
        }

        public DiamondResultErrorNonFatal(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message, object[] optionalArgs)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            // The message is kept as passed, with no null or empty check.
            Message = message;
        }

        public DiamondResultErrorNonFatal(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            Message = message;
        }

        public override VelteTecExecResultType ResultType
        {
            get
            {
                return VelteTecExecResultType.ERROR;
            }
        }



        public DiamondResultErrorNonFatal(String signalLog, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message, object[] optionalArgs)
            : base(signalLog, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            Message = message;
        }

        public DiamondResultErrorNonFatal(String signalLog, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message)
            : base(signalLog, executionTf, triggerStrategy, instrument, barIndex)
        {
            Message = message;
        }
    }
}
