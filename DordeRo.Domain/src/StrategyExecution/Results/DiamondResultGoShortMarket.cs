/*
 * Represents a result of kind GoShortMarket. On top of the shared VelteTecResult data it records a
 * volume, stop and target LimitClose arrays, an optional parent trade and a trailing-stop flag.
 * The eight constructors differ only in whether a log text, optional arguments, a parent trade or
 * the trailing-stop flag is supplied. Each forwards the common values to the base and assigns the
 * rest. UniqueId builds a descriptive key from these values every time it is read.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System.Linq;

namespace DordeRo.Domain.StrategyExecution.Results
{
    public class DiamondResultGoShortMarket : VelteTecResult
    {
        /// <summary>
        /// Recomputed on every read, so changing Volume, Stops or Targets later changes the id.
        /// Each strategy name is the last dot-separated segment of its ToString text. Example:
        /// symbol EURUSD, volume 2, strategy text "Ns.Breakout", no sub-strategy and index 3 give
        /// SHORTMARKET_EURUSD_V-(2)_S-(…)_T-(…)_Breakout_undefinedsubstrat_3. The brackets hold
        /// LimitsPrintable output, and Volume is formatted with the current culture.
        /// </summary>
        public override string UniqueId => "SHORTMARKET_" + Instrument.Symbol + "_V-(" + Volume + ")_S-(" + LimitsPrintable(Stops) +
               ")_T-(" + LimitsPrintable(Targets) + ")_" + (TriggerStrategy == null ? "undefinedstrat" : TriggerStrategy.ToString().Split('.').Last()) + "_" +
               (TriggerSubStrategy == null ? "undefinedsubstrat" : TriggerSubStrategy.ToString().Split('.').Last()) + "_" +
               ResultIndexInBatch;

        /// <summary>
        /// Fixed per class, so every instance reports GoShortMarket whichever constructor built it.
        /// </summary>
        public override VelteTecExecResultType ResultType => VelteTecExecResultType.GoShortMarket;
        /// <summary>
        /// Stays null unless a constructor taking a parent trade is used.
        /// </summary>
        public ITrade ParentTrade { get; set; }

        /// <summary>
        /// Stored as passed; no sign or range rule is applied here.
        /// </summary>
        public double Volume { get; set; }
        /// <summary>
        /// Arrays are kept by reference, so later changes to the caller's array show up here and in
        /// UniqueId.
        /// </summary>
        public LimitClose[] Stops { get; set; }
        public LimitClose[] Targets { get; set; }
        public bool UseTrailingStop { get; set; } = false;


        /// <summary>
        /// Overloads without a log pass string.Empty to the base; those without optionalArgs call
        /// the shorter base constructor.
        /// </summary>
        public DiamondResultGoShortMarket(Timeframes executionTf,
            VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets, object[] optionalArgs) :
            base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoShortMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops,
            LimitClose[] targets, object[] optionalArgs, ITrade parentTrade) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            ParentTrade = parentTrade;
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoShortMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets) :
            base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoShortMarket(Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops, LimitClose[] targets,
            ITrade parentTrade) : base(string.Empty, executionTf, triggerStrategy, instrument, barIndex)
        {
            ParentTrade = parentTrade;
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }


        /// <summary>
        /// The log-taking overloads mirror the earlier ones and pass the log text through to the
        /// base.
        /// </summary>
        public DiamondResultGoShortMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops,
            LimitClose[] targets, object[] optionalArgs) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }

        /// <summary>
        /// This is the only overload that sets UseTrailingStop, and it has no parent-trade variant.
        /// </summary>
        public DiamondResultGoShortMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops,
    LimitClose[] targets, bool useTrailingStop, object[] optionalArgs) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
            UseTrailingStop = useTrailingStop;
        }

        public DiamondResultGoShortMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops,
            LimitClose[] targets, object[] optionalArgs, ITrade parentTrade) : base(log, executionTf, triggerStrategy, instrument, barIndex, optionalArgs)
        {
            ParentTrade = parentTrade;
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoShortMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops,
            LimitClose[] targets) : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }

        public DiamondResultGoShortMarket(string log, Timeframes executionTf, VelteTec triggerStrategy, IInstrument instrument, int barIndex, double volume, LimitClose[] stops,
            LimitClose[] targets, ITrade parentTrade) : base(log, executionTf, triggerStrategy, instrument, barIndex)
        {
            ParentTrade = parentTrade;
            Volume = volume;
            Stops = stops;
            Targets = targets;
            ExecutionTf = executionTf;
        }
    }
}
