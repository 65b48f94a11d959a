/*
 * Turns an entry result of one of six kinds (buy limit, buy stop, long market, sell limit, sell
 * stop, short market) into one object with a single set of fields. The constructor reads
 * ResultType, casts the result to the class that matches that kind, and copies its stops, targets,
 * volume, trailing-stop flag, origin, timeframe and instrument into the properties below. Only the
 * two market cases also carry a ParentTrade. All work happens in the constructor. The properties
 * stay publicly settable afterwards, and the class keeps no state beyond them.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.StrategyExecution.Results
{
    // ReSharper disable StyleCop.SA1600 
    // ReSharper disable StyleCop.SA1300 

    internal class DiamondResultLongShort
    {
        /// <summary>
        /// Flattened copy of a buy or sell result, giving one shape for both directions.
        /// </summary>
        public VelteTecExecResultType ResultType { get; set; }
        /// <summary>
        /// Set only in the GoLongMarket and GoShortMarket cases. For limit and stop entries, and
        /// for any non-entry ResultType, it stays null.
        /// </summary>
        public ITrade ParentTrade { get; set; }
        /// <summary>
        /// Holds the source's array reference, not a copy, so changes to the elements through
        /// either object are seen by both. Example: a source with Targets holding two entries gives
        /// a Targets here that is that same two-entry array.
        /// </summary>
        public LimitClose[] Stops { get; set; }
        public LimitClose[] Targets { get; set; }
        /// <summary>
        /// Taken as-is from the source in every entry case, with no check of range or sign.
        /// </summary>
        public double Volume { get; set; }


        /// <summary>
        /// Every entry case overwrites this from the source. The false default survives only when
        /// ResultType is not one of the six entry kinds.
        /// </summary>
        public bool UseTrailingStop { get; set; } = false;

        // who created that signal and with what timeframe
        public VelteTec TriggerStrategy { get; set; }
        /// <summary>
        /// Typed as object, so it passes through whatever the source holds without any conversion.
        /// </summary>
        public object TriggerSubStrategy { get; set; }
        /// <summary>
        /// Assigned in each entry case with no null guard, unlike TriggerStrategy,
        /// TriggerSubStrategy and Instrument. It keeps its default only for non-entry kinds.
        /// </summary>
        public Timeframes ExecutionTf { get; set; }
        public IInstrument Instrument { get; set; }

        /// <summary>
        /// Only the six entry types (buy/sell limit, buy/sell stop, long/short market) are copied.
        /// Any other ResultType, such as ModifyPosition or NoSignal, leaves every field at its
        /// default. Each case casts with "as" according to ResultType, so a result whose ResultType
        /// does not match its class gives null and the next member access throws.
        /// </summary>
        public DiamondResultLongShort(VelteTecResult result)
        {
            // A null result throws here, because ResultType is read before any cast. There is no
            // default branch, so an unmatched kind simply leaves the object empty.
            switch (result.ResultType)
            {
                // Buy limit: copies everything except ParentTrade.
                case VelteTecExecResultType.BuyLimit:
                    var resBuyLimit = result as DiamondResultBuyLimit;

                    // Null stops or targets from the source leave these properties null here too,
                    // because nothing else assigns them.
                    if (resBuyLimit.Stops != null)
                    {
                        this.Stops = resBuyLimit.Stops;
                    }
                    if (resBuyLimit.Targets != null)
                    {
                        this.Targets = resBuyLimit.Targets;
                    }

                    // These null-guarded copies are repeated without a guard further down, so a
                    // null source value still ends up here as null.
                    if (resBuyLimit.TriggerStrategy != null)
                        TriggerStrategy = resBuyLimit.TriggerStrategy;
                    if (resBuyLimit.TriggerSubStrategy != null)
                        TriggerSubStrategy = resBuyLimit.TriggerSubStrategy;
                    if (resBuyLimit.Instrument != null)
                        Instrument = resBuyLimit.Instrument;

                    // Written as a constant equal to the case label, so it always matches the
                    // source's ResultType in each handled case.
                    this.ResultType = VelteTecExecResultType.BuyLimit;
                    Volume = resBuyLimit.Volume;
                    UseTrailingStop = resBuyLimit.UseTrailingStop;

                    // Plain copies run after the guarded ones and take the source value whatever
                    // it is.
                    TriggerStrategy = resBuyLimit.TriggerStrategy;
                    TriggerSubStrategy = resBuyLimit.TriggerSubStrategy;
                    // Copied in the same block as the origin fields. ExecutionTf appears nowhere
                    // else in this case.
                    ExecutionTf = resBuyLimit.ExecutionTf;
                    Instrument = resBuyLimit.Instrument;
                    break;
                // Buy stop follows the same steps as buy limit, also without ParentTrade.
                case VelteTecExecResultType.BuyStop:
                    var resBuyStop = result as DiamondResultBuyStop;

                    if (resBuyStop.Stops != null)
                    {
                        this.Stops = resBuyStop.Stops;
                    }
                    if (resBuyStop.Targets != null)
                    {
                        this.Targets = resBuyStop.Targets;
                    }
                    if (resBuyStop.TriggerStrategy != null)
                        TriggerStrategy = resBuyStop.TriggerStrategy;
                    if (resBuyStop.TriggerSubStrategy != null)
                        TriggerSubStrategy = resBuyStop.TriggerSubStrategy;
                    if (resBuyStop.Instrument != null)
                        Instrument = resBuyStop.Instrument;

                    // The constant again equals the case label, so the copied kind cannot differ
                    // from the one used to pick the cast.
                    this.ResultType = VelteTecExecResultType.BuyStop;
                    Volume = resBuyStop.Volume;
                    UseTrailingStop = resBuyStop.UseTrailingStop;


                    TriggerStrategy = resBuyStop.TriggerStrategy;
                    TriggerSubStrategy = resBuyStop.TriggerSubStrategy;
                    ExecutionTf = resBuyStop.ExecutionTf;
                    Instrument = resBuyStop.Instrument;
                    break;
                // Long market is the first case that also copies ParentTrade, in addition to the
                // common fields.
                case VelteTecExecResultType.GoLongMarket:
                    var resGoLongMarket = result as DiamondResultGoLongMarket;

                    if (resGoLongMarket.Stops != null)
                    {
                        this.Stops = resGoLongMarket.Stops;
                    }
                    if (resGoLongMarket.Targets != null)
                    {
                        this.Targets = resGoLongMarket.Targets;
                    }
                    if (resGoLongMarket.TriggerStrategy != null)
                        TriggerStrategy = resGoLongMarket.TriggerStrategy;
                    if (resGoLongMarket.TriggerSubStrategy != null)
                        TriggerSubStrategy = resGoLongMarket.TriggerSubStrategy;
                    if (resGoLongMarket.Instrument != null)
                        Instrument = resGoLongMarket.Instrument;

                    this.ResultType = VelteTecExecResultType.GoLongMarket;

                    Volume = resGoLongMarket.Volume;
                    UseTrailingStop = resGoLongMarket.UseTrailingStop;
                    // The only plain copy with no guarded twin above it. A null ParentTrade on the
                    // source stays null here.
                    ParentTrade = resGoLongMarket.ParentTrade;
                    TriggerStrategy = resGoLongMarket.TriggerStrategy;
                    TriggerSubStrategy = resGoLongMarket.TriggerSubStrategy;
                    ExecutionTf = resGoLongMarket.ExecutionTf;
                    Instrument = resGoLongMarket.Instrument;
                    break;
                // Sell limit mirrors buy limit field for field. Direction is recorded only through
                // ResultType, not through the sign of Volume or any other field.
                case VelteTecExecResultType.SellLimit:
                    var resSellLimit = result as DiamondResultSellLimit;

                    if (resSellLimit.Stops != null)
                    {
                        this.Stops = resSellLimit.Stops;
                    }
                    if (resSellLimit.Targets != null)
                    {
                        this.Targets = resSellLimit.Targets;
                    }
                    if (resSellLimit.TriggerStrategy != null)
                        TriggerStrategy = resSellLimit.TriggerStrategy;
                    if (resSellLimit.TriggerSubStrategy != null)
                        TriggerSubStrategy = resSellLimit.TriggerSubStrategy;
                    if (resSellLimit.Instrument != null)
                        Instrument = resSellLimit.Instrument;

                    // SellLimit is stored as the kind, and this is the only field in the case that
                    // tells it apart from a buy limit.
                    this.ResultType = VelteTecExecResultType.SellLimit;

                    Volume = resSellLimit.Volume;
                    UseTrailingStop = resSellLimit.UseTrailingStop;


                    TriggerStrategy = resSellLimit.TriggerStrategy;
                    TriggerSubStrategy = resSellLimit.TriggerSubStrategy;
                    ExecutionTf = resSellLimit.ExecutionTf;
                    Instrument = resSellLimit.Instrument;
                    break;
                // Sell stop mirrors buy stop, so ParentTrade is not copied.
                case VelteTecExecResultType.SellStop:
                    var resSellStop = result as DiamondResultSellStop;

                    if (resSellStop.Stops != null)
                    {
                        this.Stops = resSellStop.Stops;
                    }
                    if (resSellStop.Targets != null)
                    {
                        this.Targets = resSellStop.Targets;
                    }
                    if (resSellStop.TriggerStrategy != null)
                        TriggerStrategy = resSellStop.TriggerStrategy;
                    if (resSellStop.TriggerSubStrategy != null)
                        TriggerSubStrategy = resSellStop.TriggerSubStrategy;

                    if (resSellStop.Instrument != null)
                        Instrument = resSellStop.Instrument;


                    this.ResultType = VelteTecExecResultType.SellStop;

                    Volume = resSellStop.Volume;
                    UseTrailingStop = resSellStop.UseTrailingStop;
                    // As in the other cases, these unguarded copies replace whatever the guarded
                    // copies set. So the final values always equal the source's, null included.
                    TriggerStrategy = resSellStop.TriggerStrategy;
                    TriggerSubStrategy = resSellStop.TriggerSubStrategy;
                    ExecutionTf = resSellStop.ExecutionTf;
                    Instrument = resSellStop.Instrument;
                    break;
                // Short market mirrors long market, including the ParentTrade copy.
                case VelteTecExecResultType.GoShortMarket:
                    var resGoShortMarket = result as DiamondResultGoShortMarket;


                    if (resGoShortMarket.Stops != null)
                    {
                        this.Stops = resGoShortMarket.Stops;
                    }
                    if (resGoShortMarket.Targets != null)
                    {
                        this.Targets = resGoShortMarket.Targets;
                    }
                    if (resGoShortMarket.TriggerStrategy != null)
                        TriggerStrategy = resGoShortMarket.TriggerStrategy;
                    if (resGoShortMarket.TriggerSubStrategy != null)
                        TriggerSubStrategy = resGoShortMarket.TriggerSubStrategy;

                    if (resGoShortMarket.Instrument != null)
                        Instrument = resGoShortMarket.Instrument;


                    this.ResultType = VelteTecExecResultType.GoShortMarket;

                    Volume = resGoShortMarket.Volume;
                    UseTrailingStop = resGoShortMarket.UseTrailingStop;
                    // Together with the long market case, this is one of only two places that set
                    // ParentTrade.
                    ParentTrade = resGoShortMarket.ParentTrade;

                    TriggerStrategy = resGoShortMarket.TriggerStrategy;
                    TriggerSubStrategy = resGoShortMarket.TriggerSubStrategy;
                    ExecutionTf = resGoShortMarket.ExecutionTf;
                    Instrument = resGoShortMarket.Instrument;
                    // After any case, the properties hold the source's references directly. Later
                    // changes to the shared arrays or objects on either side show up on both.
                    break;
            }
        }
    }

    // ReSharper restore StyleCop.SA1600 
    // ReSharper restore StyleCop.SA1300 

}
