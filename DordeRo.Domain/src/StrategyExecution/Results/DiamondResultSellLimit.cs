/*
 * Holds a sell-limit order request from a strategy run: volume, entry price, stop and target
 * closes, and a trailing-stop flag, plus the common result data handed to the VelteTecResult base.
 * The overloads differ only in whether a log text, optional arguments or the trailing-stop flag is
 * supplied. A missing log becomes String.Empty and a missing flag stays false. UniqueId derives a
 * text key from these values, and ResultType reports the SellLimit kind.
 */
using System;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultSellLimit : VelteTecResult
    {
        public double Volume { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// The given array reference is stored directly, so the caller's later element changes are
        /// seen here and in UniqueId; null is not rejected.
        /// </summary>
        public LimitClose[] Stops { get; set; }
        public LimitClose[] Targets { get; set; }
        public bool UseTrailingStop { get; set; } = false;
        
        public override string UniqueId
        {
            get { return "SELLLIMIT_" + Instrument.Symbol + "@" + Price.ToString() + "_V-(" + Volume.ToString() + ")_S-(" + LimitsPrintable(Stops) + ")_T-(" + LimitsPrintable(Targets) + ")_" + (this.TriggerStrategy == null ? "undefinedstrat" : this.TriggerStrategy.ToString().Split('.').Last()) + "_" + (this.TriggerSubStrategy == null ? "undefinedsubstrat" : this.TriggerSubStrategy.ToString().Split('.').Last()) + "_" + this.ResultIndexInBatch; }
        }

        public DiamondResultSellLimit(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(String.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            // Set after the base constructor has run, so the executionTf passed here is the value
            // held.
            ExecutionTf = executionTf;
        }

        public DiamondResultSellLimit(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets)
            : base(String.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultSellLimit(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }


        public DiamondResultSellLimit(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, bool useTrailingStop, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
            // No other overload sets the trailing-stop flag; all of them leave it false.
            this.UseTrailingStop = useTrailingStop;
        }

        public DiamondResultSellLimit(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets)
            : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }
        public override VelteTecExecResultType ResultType
        {
            get
            {
                return VelteTecExecResultType.SellLimit;
            }
        }
    }
}
