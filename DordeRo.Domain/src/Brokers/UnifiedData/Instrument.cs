/*
 * Describes one tradable symbol on top of the IInstrument base: its identity, lot and tick sizing,
 * leverage caps, contract details and the OHLC data lists it holds. One of several Initialize
 * overloads is called after the parameterless constructor, each filling the fields its data source
 * provides; every overload sets both leverage caps, and all but the first set them to 1. The quote
 * properties read the bar returned by GetLastBar. Indicator recalculation is guarded by a flag so
 * that a call made during a calculation does not start another, and Clone assigns the original's
 * data lists to the copy instead of building new ones.
 */
using DordeRo.Domain.Brokers.Oanda.Config;
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZeroFormatter;

namespace DordeRo.Domain.Brokers.UnifiedData
{
    [ZeroFormattable]
    public class Instrument : IInstrument
    {
        #region Informative properties
        internal object Tag { get; set; }
        internal virtual string IBChartFrom { get; set; }
        public virtual string KrakenQuote { get; set; }
        public virtual Currencies BaseCurrency { get; set; }
        public virtual string KrakenCurrency { get; set; }
        public virtual string KrakenWSSymbol { get; set; }
        /// <summary>
        /// Built from Symbol and DisplayName on every read, so Symbol "XYZ" with DisplayName "Xyz
        /// Corp" reads as "XYZ - Xyz Corp"; the setter discards the assigned value.
        /// </summary>
        public virtual string FullTitle
        {
            get
            {
                return $"{this.Symbol} - {this.DisplayName}";
            }
            set
            {

            }
        }

        /// <summary>
        /// Close of the bar from GetLastBar, or 0 when there is no bar, so callers get 0 rather
        /// than an exception.
        /// </summary>
        public double Last
        {
            get
            {
                OHLCEntry bar = GetLastBar();
                if (bar != null)
                {
                    return bar.Close;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Same pattern as Last: the latest bar's Bid, or 0 with no bar.
        /// </summary>
        public double Bid
        {
            get
            {
                OHLCEntry bar = GetLastBar();
                if (bar != null)
                {
                    return bar.Bid;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Same pattern as Last: the latest bar's Ask, or 0 with no bar.
        /// </summary>
        public double Ask
        {
            get
            {
                OHLCEntry bar = GetLastBar();
                if (bar != null)
                {
                    return bar.Ask;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Returns null rather than a default date when no bar exists.
        /// </summary>
        public DateTime? LastUpdated
        {
            get
            {
                OHLCEntry bar = GetLastBar();
                if (bar != null)
                {
                    return bar.LastUpdated;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Set only while base.CalculateIndicators runs inside the override below; while it is
        /// true, further calls to that override return without calculating.
        /// </summary>
        private bool reinitingIndis = false;

        #endregion


        #region Constructors
        public Instrument()
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The only overload that gives the instrument a new random Guid as Id; the others use the
        /// symbol. The given leverage is used for both directions. Bars are indexed and indicators
        /// rebuilt on MainTFData only when the list is non-empty, and a null data list throws on
        /// Count.
        /// </summary>
        public void Initialize(string symbol, Timeframes mainTimeframe,
            int fullLotSize, decimal pointSize, double pricePerPoint, Currencies baseCurrency,
            List<OHLCDataList> data, int leverage)
        {
            this.Id = Guid.NewGuid().ToString();
            this.Symbol = symbol;
            this.DisplayName = symbol;
            this.MainTimeframe = mainTimeframe;
            this.FullLotSize = fullLotSize;
            this.PricePerPoint = pricePerPoint;
            this.PointSize = pointSize;
            this.BaseCurrency = baseCurrency;
            this.MaxBuyLeverage = leverage;
            this.MaxSellLeverage = leverage;
            this.DataLists = data;
            if (this.DataLists.Count > 0)
            {
                this.IndexBars(MainTFData);
                this.ReinitIndicators(MainTFData);
            }
        }
        /// <summary>
        /// Minimal overload: Id equals the symbol, the pip is stored as Tick, the data list starts
        /// empty and leverage is 1 both ways; ContractInformation is not set here.
        /// </summary>
        public void Initialize(string symbol, string displayName, int fullLotSize, decimal pip, int decimals)
        {
            Id = symbol;
            Symbol = symbol;
            DisplayName = displayName;
            FullLotSize = fullLotSize;
            Tick = pip;
            PairDecimals = decimals;

            this.DataLists = new List<OHLCDataList>();
            this.MaxBuyLeverage = 1;
            this.MaxSellLeverage = 1;
        }
        /// <summary>
        /// Also builds contract details. ContractInformation.Initialize takes currency before type,
        /// the reverse of this method's parameter order.
        /// </summary>
        public void Initialize(string symbol, string displayName, int fullLotSize, decimal tick, int decimals,
            string ibExchange, string ibType, string currency)
        {
            Id = symbol;
            Symbol = symbol;
            DisplayName = displayName;
            FullLotSize = fullLotSize;
            Tick = tick;
            PairDecimals = decimals;

            this.DataLists = new List<OHLCDataList>();
            this.MaxBuyLeverage = 1;
            this.MaxSellLeverage = 1;

            ContractInformation ci = new ContractInformation();
            ci.Initialize(symbol, ibExchange, currency, ibType, 0, string.Empty);
            this.ContractInformation = ci;
        }
        /// <summary>
        /// Same as the previous overload, and additionally stores chartFrom in IBChartFrom.
        /// </summary>
        public void Initialize(string symbol, string displayName, int fullLotSize, decimal tick, int decimals, string ibExchange, string ibType, string currency, string chartFrom)
        {
            Id = symbol;
            Symbol = symbol;
            DisplayName = displayName;
            FullLotSize = fullLotSize;
            Tick = tick;
            PairDecimals = decimals;

            this.DataLists = new List<OHLCDataList>();
            this.IBChartFrom = chartFrom;

            this.MaxBuyLeverage = 1;
            this.MaxSellLeverage = 1;

            ContractInformation ci = new ContractInformation();
            ci.Initialize(symbol, ibExchange, currency, ibType, 0, string.Empty);
            this.ContractInformation = ci;
        }
        /// <summary>
        /// Adds point, multiplier, margin multiplier and trade volume limits to the contract
        /// details; MaxTradeVolume is not set by this overload.
        /// </summary>
        public void Initialize(string symbol, string displayName, int fullLotSize, decimal tick, decimal point, int decimals, string ibExchange, string ibType, string currency, int multiplier, int maintenanceMarginMultiplier, int tradeVolumeStepDecimals, int tradeVolumeStep, int minTradeVolume)
        {
            Id = symbol;
            Symbol = symbol;
            DisplayName = displayName;
            FullLotSize = fullLotSize;
            Tick = tick;
            PairDecimals = decimals;

            this.DataLists = new List<OHLCDataList>();

            this.Point = point;
            this.Multiplier = multiplier;
            this.MaintenanceMarginMultiplier = maintenanceMarginMultiplier;

            // Derived rather than passed in: a point of 0.25 with a multiplier of 50 gives 12.5
            // per point.
            this.PricePerPoint = (double)this.Point * this.Multiplier;
            this.TradeVolumeStepDecimals = tradeVolumeStepDecimals;
            this.TradeVolumeStep = tradeVolumeStep;
            this.MinTradeVolume = minTradeVolume;

            this.MaxBuyLeverage = 1;
            this.MaxSellLeverage = 1;

            ContractInformation ci = new ContractInformation();
            ci.Initialize(symbol, ibExchange, currency, ibType, 0, string.Empty);
            this.ContractInformation = ci;
        }
        /// <summary>
        /// Same as the overload above, except that localSymbol is also passed on, through the
        /// longer ContractInformation.Initialize.
        /// </summary>
        public void Initialize(string symbol, string localSymbol, string displayName, int fullLotSize, decimal tick, decimal point, int decimals, string ibExchange, string ibType, string currency, int multiplier, int maintenanceMarginMultiplier, int tradeVolumeStepDecimals, int tradeVolumeStep, int minTradeVolume)
        {
            Id = symbol;
            Symbol = symbol;
            DisplayName = displayName;
            FullLotSize = fullLotSize;
            Tick = tick;
            PairDecimals = decimals;

            this.DataLists = new List<OHLCDataList>();

            this.Point = point;
            this.Multiplier = multiplier;
            this.MaintenanceMarginMultiplier = maintenanceMarginMultiplier;

            this.PricePerPoint = (double)this.Point * this.Multiplier;
            this.TradeVolumeStepDecimals = tradeVolumeStepDecimals;
            this.TradeVolumeStep = tradeVolumeStep;
            this.MinTradeVolume = minTradeVolume;

            this.MaxBuyLeverage = 1;
            this.MaxSellLeverage = 1;

            ContractInformation ci = new ContractInformation();
            ci.Initialize(symbol, localSymbol, ibExchange, currency, ibType, 0, string.Empty);
            this.ContractInformation = ci;
        }

        /// <summary>
        /// Fills fields from an Oanda instrument record. FullLotSize and the Metatrader volume
        /// fields are set only by the table lookup, so with no match they keep their earlier
        /// values.
        /// </summary>
        internal void Initialize(DordeRo.Domain.Brokers.Oanda.DataTypes.Instrument instrument)
        {
            Id = instrument.name;
            Symbol = instrument.name;
            DisplayName = instrument.displayName;
            GetOandaMetatraderConfig(instrument);
            // pipLocation is a power of ten: -4 gives a Tick of 0.0001.
            Tick = Convert.ToDecimal(Math.Pow(10, instrument.pipLocation));
            PairDecimals = instrument.displayPrecision;
            MinTradeVolume = instrument.minimumTradeSize;
            MaxTradeVolume = instrument.maximumOrderUnits;
            // tradeUnitsPrecision is a string giving a number of decimal places: "0" gives a step
            // of 1 and "2" gives 0.01. int.Parse throws if the text is not an integer.
            TradeVolumeStep = Math.Pow(10, -int.Parse(instrument.tradeUnitsPrecision));
            this.MaxBuyLeverage = 1;
            this.MaxSellLeverage = 1;
        }
        #endregion

        #region Sourced from Oanda Metatrader
        /// <summary>
        /// Looks up the symbol in the static InstrumentMetaTraderConfig list; SingleOrDefault
        /// throws if the symbol appears more than once, and with no match nothing is changed.
        /// </summary>
        private void GetOandaMetatraderConfig(DordeRo.Domain.Brokers.Oanda.DataTypes.Instrument instrument)
        {
            InstrumentMetaTraderConfig mt4conf = DordeRo.Domain.Brokers.Oanda.Config.InstrumentMetaTraderConfig.DataList.SingleOrDefault(x => x.Symbol == instrument.name);
            if (mt4conf != null)
            {
                this.FullLotSize = mt4conf.ContractSize;
                this.MetatraderMinTradeVolume = mt4conf.MinTradeVolume;
                this.MetatraderMaxTradeVolume = mt4conf.MaxTradeVolume;
                this.MetatraderTradeVolumeStep = mt4conf.StepTradeVolume;
            }
        }
        #endregion


        #region Internal methods
        /// <summary>
        /// A call made while reinitingIndis is set skips the base calculation. The flag is cleared
        /// when the base calculation ends, so a nested call leaves it set.
        /// </summary>
        internal override void CalculateIndicators(OHLCDataList data)
        {
            if (!reinitingIndis)
            {
                this.reinitingIndis = true;
                base.CalculateIndicators(data);
                reinitingIndis = false;
            }
        }
        #endregion

        #region Clonable
        /// <summary>
        /// Copies identity, sizing, leverage, main timeframe and the data references.
        /// ContractInformation is rebuilt from the original's fields, so the original must have
        /// one, or the call throws; instruments set up by the minimal or Oanda overloads have none
        /// set there. PointSize, Point, Multiplier, PricePerPoint, trade volume limits,
        /// BaseCurrency, IBChartFrom and the Kraken fields are not copied.
        /// </summary>
        public Instrument Clone()
        {
            Instrument instr = new Instrument();
            instr.Id = this.Id;
            instr.Symbol = this.Symbol;
            instr.DisplayName = this.DisplayName;
            instr.FullLotSize = this.FullLotSize;
            instr.Tick = this.Tick;
            instr.PairDecimals = this.PairDecimals;
            instr.DataLists = this.DataLists;
            instr.MainTimeframe = this.MainTimeframe;
            instr.MainTFData = this.MainTFData;
            instr.MaxBuyLeverage = this.MaxBuyLeverage;
            instr.MaxSellLeverage = this.MaxSellLeverage;
            instr.ContractInformation = new ContractInformation();
            instr.ContractInformation.Initialize(this.Symbol, this.ContractInformation.LocalSymbol, this.ContractInformation.Exchange, this.ContractInformation.Currency, this.ContractInformation.Type, 0, string.Empty);
            

            return instr;            
        }
        #endregion

    
    }
}
