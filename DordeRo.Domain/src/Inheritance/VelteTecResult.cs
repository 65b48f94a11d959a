/*
 * Abstract record of what a strategy produced at one bar. It stores the log text, execution
 * timeframe, instrument, bar index and triggering strategy, plus a CloneEnum copy of that
 * strategy's InitiatorSignal when one is set. Subclasses define ResultType and UniqueId. ToString
 * lists the public properties by reflection and expands any collection of LimitClose into the
 * properties of each limit.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.StrategyExecution;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DordeRo.Domain.Inheritance
{
    public abstract class VelteTecResult
    {
        public abstract VelteTecExecResultType ResultType { get; }
        public abstract string UniqueId { get; }
        public IInstrument Instrument { get; set; }
        public int BarIndex { get; set; }
        public VelteTec TriggerStrategy { get; set; }
        public object TriggerSubStrategy { get; set; }
        public List<object> CustomStrategyProps { get; set; }
        public Timeframes ExecutionTf { get; set; }

        public string Log { get; set; }

        public DateTime ExecutionDate { get; set; }

        /// <summary>
        /// Defaults to 0 and is not set in this class.
        /// </summary>
        public int ResultIndexInBatch = 0;

        /// <summary>
        /// Internal, so only code in this assembly can mark a result as executed.
        /// </summary>
        internal bool IsExecuted = false;
        /// <summary>
        /// The executionTf argument is stored in ExecutionTf.
        /// </summary>
        protected VelteTecResult(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, params object[] optionalArgs)
        {
            Log = log;
            ExecutionTf = executionTf;
            Instrument = instrument;
            BarIndex = barIndex;
            TriggerStrategy = triggerStrategy;
            // TriggerSubStrategy is set only when both the strategy and its InitiatorSignal are
            // non-null; otherwise it stays null.
            if (TriggerStrategy != null && TriggerStrategy.InitiatorSignal != null)
            {
                TriggerSubStrategy = DordeRo.Domain.Helpers.Common.CloneEnum(TriggerStrategy.InitiatorSignal);
            }
            // When a caller passes no optional arguments, C# prefers the overload below, which
            // leaves CustomStrategyProps null rather than empty.
            CustomStrategyProps = optionalArgs.ToList<object>();
        }
        /// <summary>
        /// Chosen for calls with exactly five arguments; CustomStrategyProps stays null.
        /// </summary>
        protected VelteTecResult(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex)
        {
            Log = log;
            ExecutionTf = executionTf;
            Instrument = instrument;
            BarIndex = barIndex;
            TriggerStrategy = triggerStrategy;
            if (TriggerStrategy != null && TriggerStrategy.InitiatorSignal != null)
            {
                TriggerSubStrategy = DordeRo.Domain.Helpers.Common.CloneEnum(TriggerStrategy.InitiatorSignal);
            }
        }

        /// <summary>
        /// Null or empty input gives "N/A", and null entries are skipped. Limits priced 1.2 for 100
        /// and 1.3 for 50 give "1.2:100,1.3:50". An array holding only nulls gives an empty string,
        /// not "N/A".
        /// </summary>
        public string LimitsPrintable(LimitClose[] limits)
        {
            if(limits != null && limits.Count() > 0)
            {
                return string.Join(",", limits.Where(x => x != null).Select(x => x.ClosePrice + ":" + x.CloseVolume));
            }
            else return "N/A";
        }

        /// <summary>
        /// A null limit becomes a one-element array holding null, so the result is an empty string
        /// rather than "N/A".
        /// </summary>
        public string LimitsPrintable(LimitClose limit)
        {
            return LimitsPrintable(new LimitClose[] { limit });
        }

        /// <summary>
        /// Emits one "Name: value" line per public property of the runtime type. Null values skip
        /// the block below and print as "Name: " with nothing after the colon.
        /// </summary>
        public override string ToString()
        {
            PropertyInfo[] myPropertyInfo = this.GetType().GetProperties();
            StringBuilder strOutput = new StringBuilder();
            foreach (var item in myPropertyInfo)
            {
                var val = item.GetValue(this);
                if (val != null)
                {
                    strOutput.AppendLine(item.Name + ": " + (val != null ? val.ToString() : null));
                    // LimitClose arrays also pass this check. Each non-null limit's properties
                    // follow the collection line, with a blank line after each limit.
                    if (val is IEnumerable<LimitClose>)
                    {
                        foreach (var limit in (val as IEnumerable<LimitClose>).Where(x => x != null))
                        {
                            PropertyInfo[] myLimitPropertyInfo = limit.GetType().GetProperties();
                            foreach (var prop in myLimitPropertyInfo)
                            {
                                var lmtVal = prop.GetValue(limit);
                                strOutput.AppendLine(prop.Name + ": " + (lmtVal != null ? lmtVal.ToString() : null));
                            }
                            strOutput.AppendLine();
                        }
                    }
                    continue;
                }
                strOutput.AppendLine(item.Name + ": " + (val != null ? val.ToString() : null));
            }
            return strOutput.ToString();
        }
    }
}
