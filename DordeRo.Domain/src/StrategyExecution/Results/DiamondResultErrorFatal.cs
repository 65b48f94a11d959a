/*
 * Reports a fatal error from a strategy run as a result object carrying a message text, along with
 * the common result data passed to the VelteTecResult base. The overloads differ only in whether a
 * signal log and optional arguments are supplied; a missing log becomes string.Empty. UniqueId
 * gives a key that is new on every read, and ResultType reports ERRORFATAL.
 */
using System;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultErrorFatal : VelteTecResult
    {
        public string Message { get; set; }

        public override string UniqueId
        {
            // Guid.NewGuid() runs on every read, so two reads on the same object return different
            // strings. This key therefore cannot be used to match an error with itself later.
            // Instrument is dereferenced, so it must be set.
            get { return "ERRORFATAL_" + Instrument.Symbol + "_" + (this.TriggerStrategy == null ? "undefinedstrat" : this.TriggerStrategy.ToString().Split('.').Last()) + "_" + (this.TriggerSubStrategy == null ? "undefinedsubstrat" : this.TriggerSubStrategy.ToString().Split('.').Last()) + "_" + Guid.NewGuid().ToString() + "_" + this.ResultIndexInBatch; }
        }

        public DiamondResultErrorFatal(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message, object[] optionalArgs)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            // Stored as given; null or empty text is not checked.
            Message = message;
        }

        public DiamondResultErrorFatal(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            Message = message;
        }

        public override VelteTecExecResultType ResultType
        {
            get
            {
                return VelteTecExecResultType.ERRORFATAL;
            }
        }



        public DiamondResultErrorFatal(String signalLog, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message, object[] optionalArgs)
            : base(signalLog, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            Message = message;
        }

        public DiamondResultErrorFatal(String signalLog, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, string message)
            : base(signalLog, executionTf, triggerStrategy, instrument, barIndex)
        {
            Message = message;
        }
    }
}
