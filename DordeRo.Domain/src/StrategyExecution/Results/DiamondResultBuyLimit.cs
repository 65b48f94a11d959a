/*
 * Holds a buy-limit order request produced by a strategy run: volume, entry price, stop and target
 * closes, and a trailing-stop flag, along with the common result data passed to the VelteTecResult
 * base. The constructor overloads differ only in whether a log text, optional arguments or the
 * trailing-stop flag is supplied. A missing log becomes String.Empty and a missing flag stays
 * false. UniqueId turns these fields into a text key, and ResultType reports the BuyLimit kind.
 */
using System;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultBuyLimit : VelteTecResult
    {
        public double Volume { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// The array reference is stored as passed, without a copy, so later changes the caller
        /// makes to its elements show up here and in UniqueId; null is not rejected.
        /// </summary>
        public LimitClose[] Stops { get; set; }
        public LimitClose[] Targets { get; set; }
        public bool UseTrailingStop { get; set; } = false;
        
        public override string UniqueId
        {
            get { return "BUYLIMIT_" + Instrument.Symbol + "@" + Price.ToString() + "_V-("+Volume.ToString()+")_S-(" +LimitsPrintable(Stops) + ")_T-(" +LimitsPrintable(Targets) + ")_" + (this.TriggerStrategy == null ? "undefinedstrat" : this.TriggerStrategy.ToString().Split('.').Last()) + "_" + (this.TriggerSubStrategy == null ? "undefinedsubstrat" : this.TriggerSubStrategy.ToString().Split('.').Last()) + "_" + this.ResultIndexInBatch; }
        }

        public DiamondResultBuyLimit(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            // Assigned after the base constructor runs, so the executionTf given here is the value
            // the object ends up holding.
            ExecutionTf = executionTf;
        }

        public DiamondResultBuyLimit(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, bool useTrailingStop, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
            // This is the only overload that sets the flag; every other overload leaves it false.
            this.UseTrailingStop = useTrailingStop;
        }

        public DiamondResultBuyLimit(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets)
            : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultBuyLimit(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(String.Empty, executionTf, triggerStrategy, instrument, barIndex,optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultBuyLimit(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets)
            : base(String.Empty, executionTf, triggerStrategy, instrument, barIndex)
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
                return VelteTecExecResultType.BuyLimit;
            }
        }
    }
}
