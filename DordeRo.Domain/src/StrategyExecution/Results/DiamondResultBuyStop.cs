/*
 * Holds a buy-stop order request from a strategy run: volume, trigger price, stop and target
 * closes, and a trailing-stop flag, plus the common result data handed to the VelteTecResult base.
 * The overloads vary only in whether a log text, optional arguments or the trailing-stop flag is
 * given. A missing log becomes String.Empty and a missing flag stays false. UniqueId builds a text
 * key from these values, and ResultType reports the BuyStop kind.
 */
using System;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultBuyStop : VelteTecResult
    {
        public double Volume { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Kept by reference, not copied; element changes made later by the caller are visible here
        /// and in UniqueId, and a null array is accepted.
        /// </summary>
        public LimitClose[] Stops { get; set; }
        public LimitClose[] Targets { get; set; }
        public bool UseTrailingStop { get; set; } = false;

        public override string UniqueId
        {
            get { return "BUYSTOP_" + Instrument.Symbol + "@" + Price.ToString() + "_V-(" + Volume.ToString() + ")_S-(" + LimitsPrintable(Stops) + ")_T-(" + LimitsPrintable(Targets) + ")_" + (this.TriggerStrategy == null ? "undefinedstrat" : this.TriggerStrategy.ToString().Split('.').Last()) + "_" + (this.TriggerSubStrategy == null ? "undefinedsubstrat" : this.TriggerSubStrategy.ToString().Split('.').Last()) + "_" + this.ResultIndexInBatch; }
        }

        public DiamondResultBuyStop(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(String.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            // Set after the base call completes, so the value passed here is what the object
            // holds.
            ExecutionTf = executionTf;
        }

        public DiamondResultBuyStop(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets)
            : base(String.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultBuyStop(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultBuyStop(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets, bool useTrailingStop, object[] optionalArgs)
            : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            this.Volume = volume;
            this.Price = price;
            this.Stops = stops;
            this.Targets = targets;
            ExecutionTf = executionTf;
            // The trailing-stop flag is accepted only by this overload; all other overloads keep
            // the false default.
            this.UseTrailingStop = useTrailingStop;
        }


        public DiamondResultBuyStop(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, double price, LimitClose[] stops, LimitClose[] targets)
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
                return VelteTecExecResultType.BuyStop;
            }
        }
    }
}
