/*
 * Holds a request to open a long position at market: volume, stop and target closes, a
 * trailing-stop flag and an optional parent trade, along with the common result data given to the
 * VelteTecResult base. Unlike the pending-order results, it has no price. The overloads differ in
 * whether a log text, optional arguments, the parent trade or the trailing-stop flag is supplied.
 * Values that are not supplied stay at their defaults: a null parent trade, a false flag, and
 * String.Empty for the log. UniqueId builds a text key and ResultType reports GoLongMarket.
 */
using System;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultGoLongMarket : VelteTecResult
    {
        /// <summary>
        /// Only the overloads that take parentTrade set this; the rest leave it null. It does not
        /// take part in UniqueId, so two results differing only in parent trade get the same key.
        /// </summary>
        public ITrade ParentTrade { get; set; }
        /// <summary>
        /// Stored by reference without copying; the caller's later element changes appear here and
        /// in UniqueId, and null is accepted.
        /// </summary>
        public LimitClose[] Stops { get; set; }
        public LimitClose[] Targets { get; set; }
        public double Volume { get; set; }

        public bool UseTrailingStop { get; set; } = false;

        public override string UniqueId
        {
            // No @price part, because a market entry has no price. Example: symbol SYM, Volume 3,
            // strategy ToString() P.Q.Trend, no sub-strategy and index 1 give
            // LONGMARKET_SYM_V-(3)_S-(...)_T-(...)_Trend_undefinedsubstrat_1. Volume uses the
            // current culture's number format, and Instrument must be set before this is read.
            get { return "LONGMARKET_" + Instrument.Symbol + "_V-(" + Volume.ToString() + ")_S-(" + LimitsPrintable(Stops) + ")_T-(" + LimitsPrintable(Targets) + ")_" + (this.TriggerStrategy == null ? "undefinedstrat" : this.TriggerStrategy.ToString().Split('.').Last()) + "_" + (this.TriggerSubStrategy == null ? "undefinedsubstrat" : this.TriggerSubStrategy.ToString().Split('.').Last()) + "_" + this.ResultIndexInBatch; }
        }

        public DiamondResultGoLongMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            // Assigned after the base constructor, so the executionTf passed here is the held
            // value.
            ExecutionTf = executionTf;
        }

        /// <summary>
        /// parentTrade comes after optionalArgs in this signature, so callers that add a parent
        /// trade append it at the end of the argument list.
        /// </summary>
        public DiamondResultGoLongMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs, ITrade parentTrade)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.ParentTrade = parentTrade;
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoLongMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        /// <summary>
        /// Same as the overload above but without optional arguments, so the base overload without
        /// them is called.
        /// </summary>
        public DiamondResultGoLongMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, ITrade parentTrade)
            : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.ParentTrade = parentTrade;
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoLongMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoLongMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, bool useTrailingStop, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
            // Only this overload accepts the trailing-stop flag, and it has no parentTrade
            // parameter. A trailing long entry therefore always has a null ParentTrade.
            this.UseTrailingStop = useTrailingStop;
        }

        public DiamondResultGoLongMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs, ITrade parentTrade)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.ParentTrade = parentTrade;
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoLongMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets)
            : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }


        /// <summary>
        /// Takes a log text and a parent trade but no optional arguments; the trailing-stop flag
        /// stays false.
        /// </summary>
        public DiamondResultGoLongMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, ITrade parentTrade)
            : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.ParentTrade = parentTrade;
            this.Volume = volume;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }
        public override VelteTecExecResultType ResultType
        {
            get
            {
                return VelteTecExecResultType.GoLongMarket;
            }
        }



    }
}
